/*
 * Fills a symptom tooltip with the name, hazard text, mobility text, description, one examination,
 * the first treatment and their icons. It then sizes the panel from the description's height. The
 * hazard text follows a fixed order: killed patient first, then the given hazard ID when not
 * suppressed, then the suppressed text. The caller supplies the hazard icon index and the hazard
 * and mobility localization IDs.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;
using Updater = UnityEngine.Events.UnityAction;

public class TooltipSymptom : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_textHazard;
    public GameObject m_mobilityText;
    public GameObject m_textExamination;
    public GameObject m_textTreatement;
    
    public GameObject m_symptomIcon;
    public GameObject m_hazardIcon;
    public GameObject m_examinationIcon;
    public GameObject m_treatementIcon;
    
    public void UpdateData(GameDBSymptom symptom, int hazardIcon, string hazardLocalizationID, string mobilityLocalizationID, bool suppressedSymptom, bool symptomKilledPatient, Color color)
    {
        m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(symptom);
        UIManager.UpdateFont(m_textHeading);

        // The killed-patient text wins even when suppressedSymptom is also true.
        if (symptomKilledPatient)
        {
            m_textHazard.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("HAZARD_KILLED_PATIENT");
        }
        else if (!suppressedSymptom)
        {
            m_textHazard.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(hazardLocalizationID);
        }
        else
        {
            m_textHazard.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("HAZARD_SUPPRESSED");
        }

        m_mobilityText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(mobilityLocalizationID);
        m_textMain.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(symptom.DescriptionLocID);

        // With two or more examinations, the second one (index 1) is shown; with exactly one, the
        // first is shown. Examinations is not checked for null or empty, unlike Treatments below.
        if (symptom.Examinations.Length >= 2)
        {
            m_textExamination.GetComponent<Text>().text =
           StringTable.GetInstance().GetLocalizedText(symptom.Examinations[1].Entry);
            m_examinationIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.Examinations[1].Entry.IconIndex + 1);
        }
        else
        {
            m_textExamination.GetComponent<Text>().text =
            StringTable.GetInstance().GetLocalizedText(symptom.Examinations[0].Entry);
            m_examinationIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.Examinations[0].Entry.IconIndex + 1);
        }

        if (symptom.Treatments != null && symptom.Treatments.Length > 0)
        {
            m_textTreatement.GetComponent<Text>().text =
             StringTable.GetInstance().GetLocalizedText(symptom.Treatments[0].Entry);
            m_treatementIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.Treatments[0].Entry.IconIndex + 1);

        }
        else
        {
            m_textTreatement.GetComponent<Text>().text =
             StringTable.GetInstance().GetLocalizedText("DESC_NONE");
            // No treatments gives the "none" text with icon 212, matching the patient tooltip's
            // "none" case.
            m_treatementIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(212);

        }

        // The symptom icon uses IconIndex without the +1 offset applied to examination and
        // treatment icons.
        m_symptomIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.IconIndex);
        m_hazardIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(hazardIcon);

        // A description with a preferredHeight under 30 fixes the panel at 210 and the text rect
        // at 25. Otherwise the text rect takes the preferredHeight and the panel adds 185. For
        // example, 29 gives 210, 30 gives 215 and 60 gives 245.
        if(m_textMain.GetComponent<Text>().preferredHeight < 30.0f)
        {
            var rect = gameObject.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, 210.0f);
            m_textMain.GetComponent<RectTransform>().sizeDelta = new Vector2(m_textMain.GetComponent<RectTransform>().sizeDelta.x, 25.0f);
        }
        else
        {
            m_textMain.GetComponent<RectTransform>().sizeDelta = new Vector2(m_textMain.GetComponent<RectTransform>().sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight);
            var rect = gameObject.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 185.0f);
        }

        SetPositionToMouse();
        KeepActive();
        gameObject.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
