/*
 * Fills a patient tooltip from one entity's components: name, diagnosis, worst known hazard,
 * gender, age, department, insurance, money spent, satisfaction and portrait. It then positions
 * the tooltip and raises it above its siblings. The diagnosis text and icon come from a three-way
 * choice: a confirmed diagnosis first, then the first possible diagnosis, then a "none" entry. The
 * worst known hazard is read twice, once to index the localization table and once to pick an icon
 * in a switch.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

public class TooltipPatient : TooltipBase
{
    public GameObject m_textPatientName;
    public GameObject m_textDiagnosis;
    public GameObject m_textHazard;
    public GameObject m_textGender;
    public GameObject m_textAge;
    public GameObject m_textDepartementName;
    public GameObject m_textInsurance;
    public GameObject m_textCost;
    
    public GameObject m_patientIcon;
    public GameObject m_diagnosisIcon;
    public GameObject m_hazardIcon;
    public GameObject m_departementsIcon;
    
    public GameObject m_gaugeSatisfaction;
    
    /// <summary>
    /// The patient must carry CharacterPersonalInfoComponent, BehaviorPatient and MoodComponent,
    /// because each is used directly. The patient must also belong to a department, since
    /// GetDepartment() is dereferenced twice.
    /// </summary>
    public void UpdateData(Entity patient)
    {
        var personalInfo = patient.GetComponent<CharacterPersonalInfoComponent>();
        var behaviorPatient = patient.GetComponent<BehaviorPatient>();
        // Only the first entry of m_possibleDiagnoses is used. An empty list gives null, which
        // lets the chain below fall through to the "none" branch.
        var medicalCondition = behaviorPatient.m_state.m_medicalCondition.m_possibleDiagnoses.Count > 0 ? behaviorPatient.m_state.m_medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry : null;
        var diagnosedMedicalCondition = behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry;

        m_textPatientName.GetComponent<Text>().text = personalInfo.m_personalInfo.GetFullName();
        UIManager.UpdateFont(m_textPatientName);

        // A confirmed diagnosis takes precedence, even when the possible-diagnosis list is not
        // empty.
        if (diagnosedMedicalCondition != null)
        {
            m_textDiagnosis.GetComponent<Text>().text =
                StringTable.GetInstance().GetLocalizedText(diagnosedMedicalCondition);
            // Database icon indexes are shifted by one before lookup, as for the department icon
            // below. For example, an IconIndex of 4 requests icon 5.
            m_diagnosisIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosedMedicalCondition.IconIndex + 1);
        }
        else if (diagnosedMedicalCondition == null && medicalCondition != null)
        {
            m_textDiagnosis.GetComponent<Text>().text =
               StringTable.GetInstance().GetLocalizedText(medicalCondition);

            m_diagnosisIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(medicalCondition.IconIndex + 1);
        }
        else
        {
            m_textDiagnosis.GetComponent<Text>().text =
             StringTable.GetInstance().GetLocalizedText("DESC_NONE");
            // The "none" case uses the fixed icon 212, the same index the hazard switch uses for
            // SymptomHazard.None.
            m_diagnosisIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(212);
        }

        // The enum value cast to int indexes sm_hazardLocalizationIDs, so that table's order must
        // follow the order of SymptomHazard.
        m_textHazard.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(
                                                                Symptom.sm_hazardLocalizationIDs[(int)(behaviorPatient.GetWorstKnownHazard())]);
        m_textGender.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(personalInfo.m_personalInfo.m_gender.Entry);
        m_textAge.GetComponent<Text>().text = personalInfo.m_personalInfo.m_age.ToString();
        m_textDepartementName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(behaviorPatient.GetDepartment().GetDepartmentType());
        m_textInsurance.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(personalInfo.m_personalInfo.m_insuranceCompany.Entry);
        // The amount is appended with its default string conversion, so a value of 1250 shows as
        // "$ 1250".
        m_textCost.GetComponent<Text>().text = "$ " + behaviorPatient.m_state.m_moneySpent;

        // Satisfaction is passed with a maximum of 100, so GetTotalSatisfaction is shown on a 0 to
        // 100 scale.
        m_gaugeSatisfaction.GetComponent<GaugeIconsController>().SetValues(patient.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);
        m_patientIcon.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(patient).GetTexture();
        m_departementsIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.GetDepartment().GetDepartmentType().IconID + 1);

        var hazardIcon = 0;
        // Any value outside the five listed cases throws ArgumentOutOfRangeException. A new
        // SymptomHazard member therefore needs a case here and an entry in
        // sm_hazardLocalizationIDs.
        switch (behaviorPatient.GetWorstKnownHazard())
        {
            case SymptomHazard.Unknown:
                hazardIcon = 191;
                break;
            case SymptomHazard.None:
                hazardIcon = 212;
                break;
            case SymptomHazard.Low:
                hazardIcon = 167;
                break;
            case SymptomHazard.Medium:
                hazardIcon = 169;
                break;
            case SymptomHazard.High:
                hazardIcon = 170;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
        m_hazardIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(hazardIcon);


        // Positioning and raising happen only after all content is set. SetSiblingIndex with
        // childCount - 1 makes the tooltip its parent's last child, which Unity UI draws over
        // earlier siblings.
        SetPositionToMouse();
        KeepActive();
        gameObject.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
