/*
 * Fills a fixed legend tooltip with localized labels for each symptom hazard level and tints its
 * icons with the matching colors from UISettings. It then places the tooltip at the mouse, keeps
 * it active and raises it above its siblings. UpdateData takes no input: every label and color
 * comes from the string table and the settings, so calling it again just refreshes the same
 * content.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipSymptomLegend : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_hiddenIcon;
    public GameObject m_collapseIcon;
    public GameObject m_highIcon;
    public GameObject m_mediumIcon;
    public GameObject m_lowIcon;
    public GameObject m_suppressedIcon;
    public GameObject m_hiddenText;
    public GameObject m_collapseText;
    public GameObject m_highText;
    public GameObject m_mediumText;
    public GameObject m_lowIconText;
    public GameObject m_suppressedText;

    /// <summary>
    /// The hidden row only gets its label, because m_hiddenIcon is not tinted here and keeps
    /// whatever color it already has. The suppressed icon reuses the dark gray symptom color.
    /// </summary>
    public void UpdateData()
    {
        m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_LEGEND");
        UIManager.UpdateFont(m_textHeading);

        m_hiddenText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_HIDDEN");
        m_collapseText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_COLLAPSE");
        m_highText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_HIGH");
        m_mediumText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_MEDIUM");
        m_lowIconText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_LOW");
        m_suppressedText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_SUPPRESSED");

        m_collapseIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
        m_highIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_HIGH;
        m_mediumIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_MEDIUM;
        m_lowIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
        m_suppressedIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;

        SetPositionToMouse();

        KeepActive();
        // Setting the sibling index to the last slot makes the tooltip render over the other
        // children of the same parent.
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
