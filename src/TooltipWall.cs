/*
 * Shows a tooltip for a wall type, with its localized name as the heading and its cost and
 * localized description below, sized to fit that text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipWall : TooltipBase
{
    public GameObject m_wallName;
    public GameObject m_textMain;

    public void UpdateData(GameDBWall wallType)
    {
        m_wallName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(wallType);
        UIManager.UpdateFont(m_wallName);

        m_textMain.GetComponent<Text>().text = "$ " + wallType.Cost + "\n" + StringTable.GetInstance().GetLocalizedText(wallType.AbbreviationLocID.ToString());

        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        // Height is the main text's preferred height plus 70, so 40 gives 110.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 70);

        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
