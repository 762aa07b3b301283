/*
 * Shows a door type's localized name, its cost after a dollar sign and its localized abbreviation
 * text, then sizes, positions and keeps the panel alive as the other TooltipBase panels do.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipDoor : TooltipBase
{
    public GameObject m_doorName;
    public GameObject m_textMain;

    public void UpdateData(GameDBDoor doorType)
    {
        m_doorName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(doorType);
        UIManager.UpdateFont(m_doorName);
        m_textMain.GetComponent<Text>().text =
            "$ " + doorType.Cost + "\n" +
            StringTable.GetInstance().GetLocalizedText(doorType.AbbreviationLocID.ToString());

        RectTransform tooltipRectTransform = gameObject.GetComponent<RectTransform>();
        // Height is the body's preferred height plus a fixed 70; the name text is not measured.
        tooltipRectTransform.sizeDelta = new Vector2(
            tooltipRectTransform.sizeDelta.x,
            m_textMain.GetComponent<Text>().preferredHeight + 70
        );

        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
