/*
 * Shows a heading, an icon chosen by index and a body text with a chosen alignment, sizing the
 * panel to both texts before positioning it at the mouse and keeping it alive.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipHeadingIconSmallTextController : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_icon;

    public void UpdateData(string headingLocalizationId, string text, int iconIndex, TextAnchor textAlignment)
    {
        // The heading argument is displayed as passed, with no string table lookup here.
        m_textHeading.GetComponent<Text>().text = headingLocalizationId;
        UIManager.UpdateFont(m_textHeading);
        m_textMain.GetComponent<Text>().text = text;
        m_textMain.GetComponent<Text>().alignment = textAlignment;
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);


        RectTransform tooltipRectTransform = gameObject.GetComponent<RectTransform>();
        // Height is both preferred heights plus 58, e.g. 20 + 40 + 58 = 118; it must be set before
        // SetPositionToMouse reads it.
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
