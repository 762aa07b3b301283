/*
 * Fills a tooltip with a localized heading, an icon and a caller-supplied body text with a chosen
 * alignment, then sizes the panel to its text, places it by the mouse and keeps it shown, using
 * the TooltipBase helpers.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipAvailabilityCheck : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_icon;

    public void UpdateData(string nameText, int icon, string availabilityText, TextAnchor textAlignment)
    {
        m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(nameText);
        UIManager.UpdateFont(m_textHeading);
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(icon);

        // The availability text is shown as passed; only the heading goes through the string
        // table.
        m_textMain.GetComponent<Text>().text = availabilityText;
        m_textMain.GetComponent<Text>().alignment = textAlignment;

        RectTransform tooltipRectTransform = gameObject.GetComponent<RectTransform>();
        // Height is both preferred text heights plus 45, e.g. 20 + 60 + 45 = 125; it is set before
        // SetPositionToMouse, which clamps using this height.
        tooltipRectTransform.sizeDelta = new Vector2(
            tooltipRectTransform.sizeDelta.x,
            m_textHeading.GetComponent<Text>().preferredHeight +
            m_textMain.GetComponent<Text>().preferredHeight + 45
        );

        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
