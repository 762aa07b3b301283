/*
 * Fills the static examination legend with a localized heading, five localized labels and five
 * icons tinted from the shared UISettings colors, then positions it at the mouse and keeps it
 * alive. Nothing depends on caller data, and the panel size is left as built.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipExaminationLegend : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_availableIcon;
    public GameObject m_notAvailableIcon;
    public GameObject m_inProgress;
    public GameObject m_finishedNothing;
    public GameObject m_finishedFound;
    public GameObject m_availableText;
    public GameObject m_notAvailableText;
    public GameObject m_inProgressText;
    public GameObject m_finishedNothingText;
    public GameObject m_finishedFoundText;

    public void UpdateData()
    {
        m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_LEGEND");
        UIManager.UpdateFont(m_textHeading);

        m_availableText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_AVAILABLE_TEXT");
        m_notAvailableText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_NOT_AVAILABLE_TEXT");
        m_inProgressText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_IN_PROGRESS_TEXT");
        m_finishedNothingText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_FINISHED_NOTHING_TEXT");
        m_finishedFoundText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_FINISHED_FOUND_TEXT");

        // Colors come in pairs: available and finished-found share the successful color,
        // not-available and finished-nothing share dark gray, and in-progress uses the collapse
        // hazard color; changing one UISettings constant changes both icons of its pair.
        m_availableIcon.GetComponent<Image>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        m_notAvailableIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
        m_inProgress.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
        m_finishedNothing.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
        m_finishedFound.GetComponent<Image>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;

        SetPositionToMouse();

        KeepActive();
        // Placing the panel last among its siblings draws it over them.
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
