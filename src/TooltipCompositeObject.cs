/*
 * Shows a composite object's localized name, then its cost and localized abbreviation text, sizes
 * the panel to that text, and positions and keeps it alive like the other TooltipBase panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipCompositeObject : TooltipBase
{
    public GameObject m_compositeObjectName;
    public GameObject m_textMain;

    public void UpdateData(GameDBCompositeObject compositeObjectType)
    {
        m_compositeObjectName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(compositeObjectType);
        UIManager.UpdateFont(m_compositeObjectName);
        m_textMain.GetComponent<Text>().text =
            "$ " + compositeObjectType.Cost + "\n" +
            StringTable.GetInstance().GetLocalizedText(compositeObjectType.AbbreviationLocID.ToString());

        RectTransform tooltipRectTransform = gameObject.GetComponent<RectTransform>();
        // Only the body height is measured; a fixed 70 is added, so a 40-high body gives a
        // 110-high panel.
        tooltipRectTransform.sizeDelta = new Vector2(
            tooltipRectTransform.sizeDelta.x,
            m_textMain.GetComponent<Text>().preferredHeight + 70
        );

        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
