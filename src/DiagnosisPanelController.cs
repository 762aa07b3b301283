/*
 * Shows a patient's assigned doctor, the possible diagnoses with their weighted probabilities, and
 * the final diagnosis, in three segments of a five-segment panel created in Awake. UpdateDiagnoses
 * is called repeatedly. It re-lays out the segments and attaches button listeners only when the
 * diagnosis count, doctor presence or final-diagnosis presence has changed since the previous
 * call, or when the diagnoses segment is dirty. On every call it refreshes texts, colours,
 * tooltips and hover scaling. The doctor button opens a selection panel that reports back through
 * SelectDoctor. Clicks on possible diagnoses go to the delegate set by
 * SetDelegateOnPossibleClicked.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;


public class DiagnosisPanelController : MonoBehaviour
{
    public GameObject m_doctorSegmentStatic;
    public GameObject m_finalDiagnosisSegmentStatic;
    public GameObject m_possibleDiagnosesSegmentStatic;
    public GameObject m_tableDoctors;
    public GameObject m_buttonGoToDoctor;

    /// <summary>
    /// State saved at the end of the previous UpdateDiagnoses call and compared with the current
    /// patient to decide whether to rebuild. A list count is never negative, so the initial -1
    /// forces a rebuild on the first call.
    /// </summary>
    int m_possibleDiagnosesCount = -1;
    bool m_hasFinalDiagnosis = false;
    bool m_hasDoctor = false;

    /// <summary>
    /// Selection panel that the doctor button opens; its SelectCharacterFloatingController is
    /// reconfigured on every click.
    /// </summary>
    public GameObject m_selectDoctorPanel;

    public delegate void DiagnosisPanelControllerDelegate(int index);
    /// <summary>
    /// Receives the index of the clicked entry in condition.m_possibleDiagnoses. While null, clicks
    /// on possible diagnoses do nothing.
    /// </summary>
    DiagnosisPanelControllerDelegate m_delegateOnPossibleClicked;

    /// <summary>
    /// Held as an ID pointer and resolved with GetEntity() inside the click handlers, so every
    /// handler, old or new, acts on the patient most recently passed to UpdateDiagnoses.
    /// </summary>
    private GLib.EntityIDPointer<GLib.Entity> m_patient;

    public void Awake()
    {
        // The segmented panel is added at runtime rather than expected on the prefab.
        // UpdateDiagnoses later finds it again with GetComponent.
        var segmentedPanel = gameObject.AddComponent<SegmentedPanelController>();
        segmentedPanel.Init();
        segmentedPanel.SetSegmentCount(5);
        segmentedPanel.UpdateSegments();

        // Acts only when the patient still resolves and has a doctor. The character panel is taken
        // to be this object's grandparent; it is pointed at the doctor entity, shown and brought
        // to the front.
        m_buttonGoToDoctor.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate()
            {
                if (m_patient.GetEntity() != null && m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor != null)
                {
                    // Depends on the hierarchy: if this panel is moved under a different parent
                    // chain, another object's CharacterPanelController would be looked up.
                    GameObject character = gameObject.transform.parent.parent.gameObject;
                    character.GetComponent<CharacterPanelController>().Character =
                        m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity();
                    character.SetActive(true);
                    character.GetComponent<DraggablePanelController>().MoveToFront();
                }
            }
            );
    }

    public void ResetPages()
    {
        if (m_possibleDiagnosesSegmentStatic != null)
        {
            m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().ResetPage();
        }
    }

    public void UpdateDiagnoses(GLib.Entity patient)
    {
        m_patient = patient;
        BehaviorPatient patientComponent = patient.GetComponent<BehaviorPatient>();
        MedicalCondition condition = patientComponent.m_state.m_medicalCondition;
        // Taken here so the doctor hover code near the end has a button even on calls that skip
        // the rebuild. After SetLayout below it is fetched again so it matches the new layout.
        Button doctorButton = m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0);

        bool hasDoctor = patientComponent.m_state.m_doctor != null;
        bool hasFinalDiagnosis = condition.m_diagnosedMedicalCondition != null;
        int insuranceIconIndex = patientComponent.m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.IconIndex;

        // Percentage shown in the final-diagnosis tooltip. It stays 100 unless the final diagnosis
        // also appears among the possible diagnoses, in which case that entry's truncated
        // probability replaces it.
        int diagnosticHighest = 100;

        // Rebuild only on a structural change. For example, assigning a doctor flips hasDoctor
        // against the saved m_hasDoctor, which triggers one rebuild; the next call matches again
        // and skips this block.
        if (m_possibleDiagnosesCount != condition.m_possibleDiagnoses.Count || m_hasDoctor != hasDoctor || m_hasFinalDiagnosis != hasFinalDiagnosis || m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().m_dirty)
        {
            // Cleared before relayout so that a segment marking itself dirty during the rebuild is
            // caught on the next call.
            m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().m_dirty = false;

            m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().m_itemCount = condition.m_possibleDiagnoses.Count;
            // The doctor and final-diagnosis segments each hold one item when their value exists
            // and none otherwise.
            m_doctorSegmentStatic.GetComponent<SegmentController>().SetLayout(hasDoctor ? 1 : 0, (int)(SegmentLayout.SEGMENT_LAYOUT_RIGHT));
            doctorButton = m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0);

            m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().SetLayout(condition.m_possibleDiagnoses.Count, (int)(SegmentLayout.SEGMENT_LAYOUT_LEFT));
            m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().SetLayout(hasFinalDiagnosis ? 1 : 0, (int)(SegmentLayout.SEGMENT_LAYOUT_RIGHT));

            Button diagnosisButton = m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0);

            if (diagnosisButton != null)
            {
                // Clicking the final diagnosis clears it and its wrong-diagnosis flag. The next
                // call then sees hasFinalDiagnosis as false and rebuilds.
                diagnosisButton.onClick.AddListener(delegate()
                    {
                        if (m_patient.GetEntity() != null)
                        {
                            m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition = null;
                            m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_wrongDiagnosisDiscovered = false;
                        }
                    }
                ); 
            }

            gameObject.GetComponent<SegmentedPanelController>().UpdateSegments();

            if (doctorButton != null)
            {
                // Before opening the selection panel, sets the doctors table, the patient's
                // department and the doctor type for hospitalized or clinic patients. SelectDoctor
                // is registered last so the chosen index comes back here.
                doctorButton.onClick.AddListener(delegate()
                    {
                        m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().m_table = m_tableDoctors;
                        m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().m_department =
                            m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment();
                        m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().m_characterType =
                            m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized() ? 
                            DisplayedCharacterType.DOCTOR_HOSPITALIZATION : DisplayedCharacterType.DOCTOR_CLINIC;
                        m_selectDoctorPanel.SetActive(true);
                        m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().SetOnClickedDelegate(SelectDoctor);
                    }
                );
            }

            for (int possibleDiagnosisIndex = 0; possibleDiagnosisIndex < condition.m_possibleDiagnoses.Count; possibleDiagnosisIndex++)
            {
                if (m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().IsInRange(possibleDiagnosisIndex))
                {
                    Button possibleButton = m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(possibleDiagnosisIndex);
                    if (possibleButton != null)
                    {
                        // A C# for loop shares one variable across iterations, so copying it gives
                        // each closure its own index instead of the final loop value.
                        int indexForCallback = possibleDiagnosisIndex;
                        possibleButton.onClick.AddListener(delegate()
                        {
                            if (m_delegateOnPossibleClicked != null)
                            {
                                m_delegateOnPossibleClicked(indexForCallback);
                            }
                        }
                        );
                    }
                }
            }
        }

        // Doctor details are refreshed on every call: name, portrait, a level gauge out of 5, and
        // the staff tooltip while it is hovered long enough.
        if (patientComponent.m_state.m_doctor != null)
        {
            m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = 
                patientComponent.m_state.m_doctor.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

            m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0).texture = 
                PortraitManager.Instance.GetSlot(patientComponent.m_state.m_doctor.GetEntity()).GetTexture();

            m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues(
                patientComponent.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level, 5);

            if (m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
            {
                GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipStaff>();
                tooltip.GetComponent<TooltipStaff>().UpdateData(patientComponent.m_state.m_doctor.GetEntity());
            }
        }

        for (int possibleDiagnosisIndex = 0; possibleDiagnosisIndex < condition.m_possibleDiagnoses.Count; possibleDiagnosisIndex++)
        {
            // Only items on the segment's current page exist, so off-page diagnoses are skipped
            // but keep their absolute index.
            if (m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().IsInRange(possibleDiagnosisIndex))
            {
                // Adding 0.5 before the int cast rounds non-negative values to the nearest whole
                // number: 42.6 becomes 43% and 42.4 becomes 42%.
                string percentString = ((int)(condition.m_possibleDiagnoses[possibleDiagnosisIndex].m_probabilityWeighted + 0.5f)) + "%";
                string text = StringTable.GetInstance().GetLocalizedText(condition.m_possibleDiagnoses[possibleDiagnosisIndex].m_diagnosis.Entry);

                GameDBMedicalCondition diagnosis = condition.m_possibleDiagnoses[possibleDiagnosisIndex].m_diagnosis.Entry;

                Color selectedColor = Color.white;
                // Reads the field, which at this point still holds the value saved by the previous
                // call (it is assigned at the end of this method). Once a final diagnosis exists,
                // entries turn dark grey and the fifth argument below is false.
                if (m_hasFinalDiagnosis)
                {
                    selectedColor = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                }
                else
                {
                    selectedColor = Symptom.GetSymptomColor(diagnosis.GetMainSymptom());
                }

                m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SegmentItemPercentageController>(possibleDiagnosisIndex).UpdateData(
                    text, percentString, diagnosis.IconIndex, selectedColor, !m_hasFinalDiagnosis,
                    m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().m_segmentSize == SegmentSize.MEDIUM);

                // Here the probability is truncated, not rounded, so 42.6 shows as 43% in the list
                // but as 42% in the final-diagnosis tooltip.
                if (condition.m_diagnosedMedicalCondition != null && condition.m_diagnosedMedicalCondition.Entry == diagnosis)
                {
                    diagnosticHighest = (int)(condition.m_possibleDiagnoses[possibleDiagnosisIndex].m_probabilityWeighted);
                }

                HoverTooltipDelay hover = m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(possibleDiagnosisIndex);

                if (hover.ShouldShowToolTip())
                {
                    GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipDiagnosis>();
                    // The last argument is the insurer's CoverCostPercent offset by 100; for
                    // example, 20 is passed as 120.
                    tooltip.GetComponent<TooltipDiagnosis>().UpdateData(condition.m_possibleDiagnoses[possibleDiagnosisIndex].m_diagnosis.Entry,
                        ((int)(condition.m_possibleDiagnoses[possibleDiagnosisIndex].m_probabilityWeighted + 0.5f)) + "%",
                        insuranceIconIndex,
                        (patientComponent.m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.CoverCostPercent + 100));
                }

                Image diagnosisIcon = m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemImageComponent(possibleDiagnosisIndex, 1);

                // Enlarges the hovered icon by 10% only while no final diagnosis is set.
                if (hover.IsMouseOver() && !m_hasFinalDiagnosis)
                {
                    diagnosisIcon.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
                }
                else
                {
                    diagnosisIcon.gameObject.transform.localScale = Vector3.one;
                }
            }
        }

        m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().UpdateVisibility();

        // The name is shown plainly unless the diagnosis is wrong and that has been discovered
        // (m_correctlyDiagnosed false and m_wrongDiagnosisDiscovered true). In that case the
        // localized wrong-diagnosis text is prefixed.
        if (hasFinalDiagnosis)
        {
            m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().SetItem(0, 
                condition.m_diagnosedMedicalCondition.Entry.IconIndex,
                SegmentItemInteractivity.INTERACTIVE,
                (condition.m_correctlyDiagnosed || !condition.m_wrongDiagnosisDiscovered) 
                ? StringTable.GetInstance().GetLocalizedText(condition.m_diagnosedMedicalCondition.Entry) 
                : StringTable.GetInstance().GetLocalizedText("PATIENT_CARD_WRONG_DIAGNOSIS") + StringTable.GetInstance().GetLocalizedText(condition.m_diagnosedMedicalCondition.Entry),
                true);

            // The final-diagnosis icon takes the colour of its main symptom, the same rule used
            // for undecided possible diagnoses.
            Color diagnosisColor = Symptom.GetSymptomColor(condition.m_diagnosedMedicalCondition.Entry.GetMainSymptom());

            m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().GetItemImageComponent(0, 1).color = diagnosisColor;

            HoverTooltipDelay hover = m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0);

            if (hover.ShouldShowToolTip())
            {
                GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipDiagnosis>();
                tooltip.GetComponent<TooltipDiagnosis>().UpdateData(
                    condition.m_diagnosedMedicalCondition.Entry,
                    diagnosticHighest + "%",
                    insuranceIconIndex,
                    (patientComponent.m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.CoverCostPercent + 100));
            }

            Image diagnosticIcon = m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().GetItemImageComponent(0, 1);

            if (hover.IsMouseOver())
            {
                diagnosticIcon.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
            }
            else
            {
                diagnosticIcon.gameObject.transform.localScale = Vector3.one;
            }
        }

        // Enlarges the doctor portrait by 10% while hovered; this is skipped when no button or
        // image is present.
        if (doctorButton != null)
        {
            HoverTooltipDelay hover = m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0);

            RawImage doctorIcon = m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0);

            if (doctorIcon != null)
            {
                if (hover.IsMouseOver())
                {
                    doctorIcon.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
                }
                else
                {
                    doctorIcon.gameObject.transform.localScale = Vector3.one;
                }
            }
        }  

        // Saved for the change test at the start of the next call.
        m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().UpdateVisibility();
        m_possibleDiagnosesCount = condition.m_possibleDiagnoses.Count;
        m_hasDoctor = hasDoctor;
        m_hasFinalDiagnosis = hasFinalDiagnosis;
    }

    /// <summary>
    /// The value is an index into the department's m_doctors list. No bounds or null check is made,
    /// so the caller must pass a valid index while the patient entity still resolves.
    /// </summary>
    public void SelectDoctor(int value)
    {
        m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor =
            m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_doctors[value].GetEntity();
    }

    /// <summary>
    /// Replaces any earlier delegate; passing null turns off forwarding.
    /// </summary>
    public void SetDelegateOnPossibleClicked(DiagnosisPanelControllerDelegate delegateOnClicked)
    {
        m_delegateOnPossibleClicked = delegateOnClicked;
    }
}
