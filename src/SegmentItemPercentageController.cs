/*
 * Fills a percentage segment item with its value and percentage strings and an icon tinted with
 * the given colour. It also sets a background sprite that shows whether the item is interactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class SegmentItemPercentageController : MonoBehaviour
{
    public GameObject m_textValue;
    public GameObject m_textPercentage;
    public GameObject m_icon;

    public void UpdateData(string textValue, string textPercentage, int iconIndex, Color color, bool interactive,
        bool medium)
    {
        var textValueComp = m_textValue.GetComponent<Text>();
        var textPercentageComp = m_textPercentage.GetComponent<Text>();
        var iconComp = m_icon.GetComponent<Image>();

        textValueComp.text = textValue;
        textPercentageComp.text = textPercentage;
        // The medium variant uses the sprite at the next index: iconIndex 10 with medium true
        // loads icon 11.
        iconComp.sprite = IconManager.Instance.GetIcon(iconIndex + (medium ? 1 : 0));
        iconComp.color = color;
        if (interactive)
        {
            // GetComponentsInChildren also returns this object's own Image if it has one, so the
            // first match gets the visible or hidden button sprite.
            GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON);
        }
        else
        {
            GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON_HIDDEN);
        }
    }
}
