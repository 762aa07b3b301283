/*
 * Fills a fixed legend tooltip explaining treatment states, with localized labels for available,
 * not available, in progress and finished, and a color on each state's icon. It then shows the
 * tooltip at the mouse, on top of its siblings. It takes no input and does not resize the tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipTreatmentLegend : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_availableIcon;
    public GameObject m_notAvailableIcon;
    public GameObject m_inProgress;
    public GameObject m_finished;
    public GameObject m_availableText;
    public GameObject m_notAvailableText;
    public GameObject m_inProgressText;
    public GameObject m_finishedText;

    public void UpdateData()
    {
        m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TREATMENT_LEGEND");
        UIManager.UpdateFont(m_textHeading);

        m_availableText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TREATMENT_AVAILABLE_TEXT");
        m_notAvailableText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TREATMENT_NOT_AVAILABLE_TEXT");
        m_inProgressText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TREATMENT_IN_PROGRESS_TEXT");
        m_finishedText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TREATMENT_FINISHED");
        
        // Available and finished share the successful treatment color, so only their labels tell
        // them apart. Not available borrows the dark gray from the symptom palette, and in
        // progress borrows the collapse color.
        m_availableIcon.GetComponent<Image>().color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;
        m_notAvailableIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
        m_inProgress.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
        m_finished.GetComponent<Image>().color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;

        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
