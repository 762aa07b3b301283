/*
 * Fills a tooltip made of a heading, a main text, a list text and an icon. It sizes the tooltip to
 * fit all three texts before positioning it and raising it over its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipTextList : TooltipBase {

    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_textList;
    public GameObject m_icon;
    
    /// <summary>
    /// Despite the parameter names, the three strings are shown exactly as given, with no string
    /// table lookup, and iconIndex goes straight to IconManager.
    /// </summary>
    public void UpdateData(string headingLocalizationId, string textLocalizationID, string textListLocalizationID, int iconIndex, TextAnchor textAlignment)
    {
        m_textHeading.GetComponent<Text>().text = headingLocalizationId;
        UIManager.UpdateFont(m_textHeading);

        m_textMain.GetComponent<Text>().text = textLocalizationID;
        m_textMain.GetComponent<Text>().alignment = textAlignment;
        RectTransform textMainRectTransform = m_textMain.GetComponent<RectTransform>();
        // The main text box is stretched to its own preferred height before the tooltip's total
        // height is worked out.
        textMainRectTransform.sizeDelta = new Vector2(textMainRectTransform.sizeDelta.x, textMainRectTransform.GetComponent<Text>().preferredHeight);

        m_textList.GetComponent<Text>().text = textListLocalizationID;
        m_textList.GetComponent<Text>().alignment = textAlignment;
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);

        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        // Total height is the sum of the three preferred heights plus 70, so 20 + 60 + 40 + 70 =
        // 190.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, ( m_textHeading.GetComponent<Text>().preferredHeight + m_textMain.GetComponent<Text>().preferredHeight + m_textList.GetComponent<Text>().preferredHeight ) + 70 );

        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
