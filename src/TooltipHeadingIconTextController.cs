/*
 * Shows a heading, an icon chosen by index and a body text with a chosen alignment, then grows the
 * panel to fit both texts, places it at the mouse and keeps it alive for the frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipHeadingIconTextController : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_icon;

    public void UpdateData(string headingLocalizationId, string textLocalizationID, int iconIndex, TextAnchor textAlignment)
    {
        // Both text arguments are displayed as passed; no string table lookup happens in this
        // method.
        m_textHeading.GetComponent<Text>().text = headingLocalizationId;
        UIManager.UpdateFont(m_textHeading);
        m_textMain.GetComponent<Text>().text = textLocalizationID;
        m_textMain.GetComponent<Text>().alignment = textAlignment;
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);


        RectTransform tooltipRectTransform = gameObject.GetComponent<RectTransform>();
        // Height is the heading and body preferred heights plus 58, so 24 + 50 gives 132.
        tooltipRectTransform.sizeDelta = new Vector2(
            tooltipRectTransform.sizeDelta.x,
            m_textHeading.GetComponent<Text>().preferredHeight +
            m_textMain.GetComponent<Text>().preferredHeight + 58
        );

        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
