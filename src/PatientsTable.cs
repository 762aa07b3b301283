/*
 * Builds and refreshes a patient list table. Start creates a TableController with eleven columns,
 * wires five category buttons and registers itself for row clicks. Update then runs each frame: it
 * recounts the rows for the current filter, resizes the table only when the visible row count
 * changes, and refills it. Three pieces of state pick the source list, checked in this order: an
 * explicit character list, then a chosen doctor (current patients followed by released ones), then
 * a category. Every category reads the active department's patients except untreated, which scans
 * every hospital character. FillData and OnRowSelected rebuild the same ordered list, so a row's
 * data index maps back to the same patient.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class PatientsTable : MonoBehaviour, TableSelectionListener
{
    private Department m_currentDepartment = null;

    /// <summary>
    /// Panel that OnRowSelected points at the clicked patient, activates and brings to the front;
    /// when null, a row click opens nothing.
    /// </summary>
    public GameObject m_characterPanelController;

    /// <summary>
    /// Doctor filter. When set and m_characters is null, the rows are that doctor's current
    /// patients followed by released ones, and m_category is ignored.
    /// </summary>
    private EntityIDPointer<Entity> m_doctor;
    /// <summary>
    /// Category filter, used only when both m_characters and m_doctor are null. DEPARTMENT means
    /// the active department's non-hidden patients.
    /// </summary>
    private PatientsTableCategory m_category = PatientsTableCategory.DEPARTMENT;
    /// <summary>
    /// Explicit list shown as-is, hidden patients included. When non-null it overrides both other
    /// filters in Update, FillData and OnRowSelected.
    /// </summary>
    public List<EntityIDPointer<Entity>> m_characters;

    public GameObject m_buttonHospitalized;
    public GameObject m_buttonClinicPatients;
    public GameObject m_buttonBookedMarked;
    public GameObject m_buttonUntreated;
    public GameObject m_buttonAll;

    public void Start()
    {
        gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_PATIENTS_HEADING");
        // Added at runtime, so every later GetComponent<TableController> lookup relies on this
        // step. The arrays below line up by index (header key, column width, item type) for
        // columns 0 to 10, matching the column numbers DisplayPatient writes to.
        gameObject.AddComponent<TableController>();
        // The initial row count passed here is the number of departments; the direct Update call
        // below replaces it with the count for the current filter.
        gameObject.GetComponent<TableController>().Init(Hospital.Instance.m_departments.Count, new[]
        {
            "TABLE_PATIENTS_PATIENT",
            "TABLE_PATIENTS_DIAGNOSIS", 
            "TABLE_PATIENTS_HAZARD", 
            "TABLE_PATIENTS_DEPARTMENT",
            "TABLE_PATIENTS_DOCTOR", 
            "TABLE_PATIENTS_STATE",
            "TABLE_PATIENTS_GENDER",
            "TABLE_PATIENTS_OCCUPATION",
            "TABLE_PATIENTS_INSURANCE",
            "TABLE_PATIENTS_BALANCE",
            "TABLE_PATIENTS_SATISFACTION",
        }, new[] { 120, 100, 90, 100, 90, 100, 100, 80, 90, 80, 90 }, new[]
        {
            TableItemType.BUTTON_PORTRAIT, 
            TableItemType.ICON_TEXT_SMALL,
            TableItemType.ICON_TEXT_SMALL,
            TableItemType.ICON_TEXT_SMALL,
            TableItemType.ICON_TEXT_SMALL,
            TableItemType.TEXT,
            TableItemType.TEXT,
            TableItemType.TEXT,
            TableItemType.TEXT,
            TableItemType.TEXT,
            TableItemType.STARS
        }, 15);
        // Sizes and fills the table right away instead of waiting for the frame loop.
        Update();

        // Each button only changes m_category, and the next Update recounts and refills. While
        // m_characters or m_doctor is set the buttons change nothing on screen, because those
        // filters are checked first.
        m_buttonAll.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_category = PatientsTableCategory.DEPARTMENT;
        });
        m_buttonUntreated.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_category = PatientsTableCategory.UNTREATED;
        });

        m_buttonHospitalized.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_category = PatientsTableCategory.HOSPITALIZED;
        });

        m_buttonClinicPatients.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_category = PatientsTableCategory.CLINIC;
        });

        m_buttonBookedMarked.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_category = PatientsTableCategory.BOOKMARKED;
        });
        // Row clicks arrive in OnRowSelected, which maps the clicked index back to a patient.
        gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
    }

    /// <summary>
    /// Counts the rows the current filter yields, then sizes the table to at most MaxRowCount
    /// visible rows while DataCount keeps the full total. For example, with 40 matching patients
    /// and a MaxRowCount of 15, 15 row objects exist and DataCount is 40. These counting rules must
    /// stay in step with the Get...Patients methods and the hidden check in FillData, or DataCount
    /// and the filled rows disagree.
    /// </summary>
    public void Update()
    {
        var rows = 0;

        if (m_characters != null)
        {
            rows = m_characters.Count;
        }
        else if (m_doctor == null)
        {
            if (m_category == PatientsTableCategory.DEPARTMENT)
            {
                // Hidden patients are not counted, matching the skip in FillData and OnRowSelected
                // for this category.
                foreach (
                    var patient in
                    Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
                {
                    var behaviorPatient = patient.GetEntity().GetComponent<BehaviorPatient>();

                    if (!behaviorPatient.IsHidden())
                    {
                        rows++;
                    }
                }
            }
            else if (m_category == PatientsTableCategory.UNTREATED)
            {
                // Untreated scans all hospital characters, not just the active department, and
                // skips characters without a BehaviorPatient component.
                foreach (EntityIDPointer<Entity> t  in Hospital.Instance.m_characters)
                {
                    var behaviorPatient = t.GetEntity().GetComponent<BehaviorPatient>();

                    if (behaviorPatient != null)
                    {
                        if (behaviorPatient.m_state.m_untreated)
                        {
                            rows++;
                        }
                    }
                }
            }
            else if (m_category == PatientsTableCategory.HOSPITALIZED)
            {
                foreach (var t in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
                {
                    var behaviorPatient = t.GetEntity().GetComponent<BehaviorPatient>();
                    var hospitalizationComponent = t.GetEntity().GetComponent<HospitalizationComponent>();
                    // Patients lacking either component are not counted.
                    if (behaviorPatient != null && hospitalizationComponent != null)
                    {
                        if (hospitalizationComponent.IsHospitalized())
                        {
                            rows++;
                        }
                    }
                }
            }
            else if (m_category == PatientsTableCategory.CLINIC)
            {
                foreach (var t in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
                {
                    var behaviorPatient = t.GetEntity().GetComponent<BehaviorPatient>();
                    var hospitalizationComponent = t.GetEntity().GetComponent<HospitalizationComponent>();
                    if (behaviorPatient != null)
                    {
                        if (!hospitalizationComponent.IsHospitalized())
                        {
                            rows++;
                        }
                    }
                }
            }
            else if (m_category == PatientsTableCategory.BOOKMARKED)
            {
                foreach (var t in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
                {
                    var behaviorPatient = t.GetEntity().GetComponent<BehaviorPatient>();
                    if (behaviorPatient != null)
                    {
                        if (behaviorPatient.m_state.m_bookmarked)
                        {
                            rows++;
                        }
                    }
                }
            }
        }
        else
        {
            var patientsOfADoctor = Hospital.Instance.GetPatientsOfADoctor(m_doctor.GetEntity());

            // Doctor rows are current plus released patients, e.g. 3 current and 2 released give 5
            // rows.
            rows = patientsOfADoctor.m_releasedPatients.Count + patientsOfADoctor.m_currentPatients.Count;
        }

        var tableComponent = gameObject.GetComponent<TableController>();
        if (tableComponent != null)
        {
            var maxRows = Math.Min(rows, tableComponent.MaxRowCount);
            // Rows are torn down and rebuilt only when the visible count changes, so an unchanged
            // count costs only the refill below.
            if (maxRows != gameObject.GetComponent<TableController>().RowCount)
            {
                // Old rows are destroyed before the new count is set and the rows are created
                // again.
                gameObject.GetComponent<TableController>().Destroy();
                gameObject.GetComponent<TableController>().RowCount = maxRows;
                gameObject.GetComponent<TableController>().CreateRows();
            }
            // Set after resizing and before FillData, which asks the controller which visible row
            // each data row lands on.
            tableComponent.DataCount = rows;

            FillData();
        }
    }

    /// <summary>
    /// Keeps every hospital character that has a BehaviorPatient flagged untreated, in the order of
    /// Hospital.Instance.m_characters; a new list is built on each call.
    /// </summary>
    private List<EntityIDPointer<Entity>> GetUntreatedPatients()
    {
        var untreatedPatients = new List<EntityIDPointer<Entity>>();

        foreach (EntityIDPointer<Entity> t in Hospital.Instance.m_characters)
        {
            var behaviorPatient = t.GetEntity().GetComponent<BehaviorPatient>();

            if (behaviorPatient != null)
            {
                if (behaviorPatient.m_state.m_untreated)
                {
                    untreatedPatients.Add(t);
                }
            }
        }
        return untreatedPatients;
    }

    /// <summary>
    /// Active-department patients that have both components and report being hospitalized, in
    /// department order.
    /// </summary>
    private List<EntityIDPointer<Entity>> GetHospitalizedPatients()
    {
        var hospitalizedPatients = new List<EntityIDPointer<Entity>>();

        foreach (var t in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
        {
            var behaviorPatient = t.GetEntity().GetComponent<BehaviorPatient>();
            var hospitalizationComponent = t.GetEntity().GetComponent<HospitalizationComponent>();
            if (behaviorPatient != null && hospitalizationComponent != null)
            {
                if (hospitalizationComponent.IsHospitalized())
                {
                    hospitalizedPatients.Add(t);
                }
            }
        }
        return hospitalizedPatients;
    }

    /// <summary>
    /// Active-department patients with a BehaviorPatient whose hospitalization component reports
    /// not hospitalized, in department order.
    /// </summary>
    private List<EntityIDPointer<Entity>> GetClinicPatients()
    {
        var clinicPatients = new List<EntityIDPointer<Entity>>();

        foreach (var t in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
        {
            var behaviorPatient = t.GetEntity().GetComponent<BehaviorPatient>();
            var hospitalizationComponent = t.GetEntity().GetComponent<HospitalizationComponent>();
            if (behaviorPatient != null)
            {
                if (!hospitalizationComponent.IsHospitalized())
                {
                    clinicPatients.Add(t);
                }
            }
        }
        return clinicPatients;
    }
    
    /// <summary>
    /// Active-department patients whose state is bookmarked, in department order.
    /// </summary>
    private List<EntityIDPointer<Entity>> GetBookedMarkedPatients()
    {
        var bookedMarkedPatients = new List<EntityIDPointer<Entity>>();

        foreach (var t in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
        {
            var behaviorPatient = t.GetEntity().GetComponent<BehaviorPatient>();
            if (behaviorPatient != null)
            {
                if (behaviorPatient.m_state.m_bookmarked)
                {
                    bookedMarkedPatients.Add(t);
                }
            }
        }
        return bookedMarkedPatients;
    }

    /// <summary>
    /// Walks the same ordered list the row count came from and advances actualRowsFilled for every
    /// patient that counts as a data row, visible or not, so data indices stay aligned with the
    /// controller's scrolling. Only patients whose data row maps to a visible row are written.
    /// </summary>
    private void FillData()
    {
        var tableComponent = GetComponent<TableController>();
        var actualRowsFilled = 0;

        // if no doctor is chosen, get all patients
        if (m_doctor == null)
        {
            // An explicit list wins when set; otherwise the category picks the list.
            var patients = m_characters ?? CheckPatientCategory();

            foreach (var t in patients)
            {
                var patient = t.GetEntity();
                var behaviorPatient = patient.GetComponent<BehaviorPatient>();
                // Hidden patients take no data index only for the department category without an
                // explicit list, mirroring the count in Update.
                if (behaviorPatient.IsHidden() && m_characters == null && m_category == PatientsTableCategory.DEPARTMENT)
                    continue;

                var displayedRowIndex = tableComponent.GetRowIndexForDataRow(actualRowsFilled);

                // -1 means this data row has no visible row. The counter still advances, so if
                // data rows 0 to 9 are scrolled past, the next patient still asks for data row 10.
                if (displayedRowIndex == -1)
                {
                    actualRowsFilled++;
                    continue;
                }

                DisplayPatient(tableComponent, displayedRowIndex, patient, behaviorPatient);
                actualRowsFilled++;
            }
        }
        else // if a doctor is chosen, only get his patients
        {
            var patientsOfADoctor = Hospital.Instance.GetPatientsOfADoctor(m_doctor.GetEntity());

            // Current patients fill the first data rows and released patients follow;
            // OnRowSelected splits the index on this order.
            foreach (EntityIDPointer<Entity> t in patientsOfADoctor.m_currentPatients)
            {
                var patient = t.GetEntity();
                var behaviorPatient = patient.GetComponent<BehaviorPatient>();

                var displayedRowIndex = tableComponent.GetRowIndexForDataRow(actualRowsFilled);
                if (displayedRowIndex == -1)
                {
                    actualRowsFilled++;
                    continue;
                }

                DisplayPatient(tableComponent, displayedRowIndex, patient, behaviorPatient);
                actualRowsFilled++;
            }

            foreach (EntityIDPointer<Entity> t in patientsOfADoctor.m_releasedPatients)
            {
                var patient = t.GetEntity();
                var behaviorPatient = patient.GetComponent<BehaviorPatient>();

                var displayedRowIndex = tableComponent.GetRowIndexForDataRow(actualRowsFilled);
                if (displayedRowIndex == -1)
                {
                    actualRowsFilled++;
                    continue;
                }

                DisplayPatient(tableComponent, displayedRowIndex, patient, behaviorPatient);
                actualRowsFilled++;
            }
        }
    }

    /// <summary>
    /// Returns the list for m_category. DEPARTMENT, and any value not listed, falls through to the
    /// active department's unfiltered patient list, whose hidden entries FillData skips.
    /// </summary>
    private List<EntityIDPointer<Entity>> CheckPatientCategory()
    {
        if (m_category == PatientsTableCategory.UNTREATED)
        {
            return GetUntreatedPatients();
        }
        if (m_category == PatientsTableCategory.HOSPITALIZED)
        {
            return GetHospitalizedPatients();
        }
        if (m_category == PatientsTableCategory.CLINIC)
        {
            return GetClinicPatients();
        }
        if (m_category == PatientsTableCategory.BOOKMARKED)
        {
            return GetBookedMarkedPatients();
        }
        return Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients;
    }

    /// <summary>
    /// Writes one patient into visible row displayedRowIndex, column by column in the header order
    /// set in Start. Each cell is reached through the item's GameObject and a child Text, Image,
    /// RawImage or gauge component, so the item types passed to Init must provide those children.
    /// </summary>
    private void DisplayPatient(TableController tableController, int displayedRowIndex, Entity patient, BehaviorPatient behaviorPatient)
    {
        // name
        tableController.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<Text>().text = patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        // portrait
        tableController.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(patient).GetTexture();

        // diagnosis
        tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Text>().text = behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : StringTable.GetInstance().GetLocalizedText(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
        // The icon is tinted below with the main symptom colour of the diagnosis, via GetColor,
        // only when a diagnosis exists.
        tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().sprite = behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE) : IconManager.Instance.GetIcon(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.IconIndex);
        if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
        {
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().color = GetColor(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
        }

        // worst known hazard
        tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(Symptom.sm_hazardLocalizationIDs[(int)behaviorPatient.GetWorstKnownHazard()]);
        // The icon index is the hazard enum value offset from 166, e.g. a hazard value of 2 gives
        // icon 168. The text uses the same value as an index into
        // Symptom.sm_hazardLocalizationIDs.
        tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(166 + (int)behaviorPatient.GetWorstKnownHazard());

        // department
        tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<Text>().text = behaviorPatient.m_state.m_department == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : StringTable.GetInstance().GetLocalizedText(behaviorPatient.GetDepartment().m_departmentPersistentData.m_departmentType.Entry);
        // The icon is the none icon both with no department and when the department type is the
        // DPT_DEFAULT entry; otherwise it is the type's IconID plus 2. The text above shows none
        // only for a missing department.
        tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<Image>().sprite = behaviorPatient.m_state.m_department == null || behaviorPatient.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType.Entry == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT") ? IconManager.Instance.GetIcon(IconManager.ICON_NONE) : IconManager.Instance.GetIcon(behaviorPatient.GetDepartment().GetDepartmentType().IconID + 2);

        // doctor
        if (behaviorPatient.m_state.m_doctor.GetEntity() != null)
        {
            // Reached only while the doctor pointer still resolves to an entity; otherwise the
            // branch below shows the none text and icon.
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<Text>().text = behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(130);
        }
        else
        {
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE");
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE);
        }

        // state
        tableController.GetItem(displayedRowIndex, 5).m_gameObject.GetComponentInChildren<Text>().text = behaviorPatient.GetStateDescription();

        // gender
        tableController.GetItem(displayedRowIndex, 6).m_gameObject.GetComponentInChildren<Text>().text = patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetGendrage();

        // occupation
        tableController.GetItem(displayedRowIndex, 7).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry);

        // insurance
        tableController.GetItem(displayedRowIndex, 8).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry);

        // balance
        tableController.GetItem(displayedRowIndex, 9).m_gameObject.GetComponentInChildren<Text>().text = behaviorPatient.m_state.m_moneySpent.ToString();

        // satisfaction
        tableController.GetItem(displayedRowIndex, 10).m_gameObject.GetComponentInChildren<GaugeIconsController>().SetValues(patient.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);
    }

    /// <summary>
    /// Shows only this doctor's patients. Clears the explicit list and resets the category, so the
    /// three filters never combine.
    /// </summary>
    public void SetFilter(Entity doctor)
    {
        m_doctor = doctor;
        m_characters = null;
        m_category = PatientsTableCategory.DEPARTMENT;
    }

    /// <summary>
    /// Shows exactly these characters in list order, hidden ones included. Clears the doctor and
    /// resets the category.
    /// </summary>
    public void SetFilter(List<EntityIDPointer<Entity>> characters)
    {
        m_doctor = null;
        m_characters = characters;
        m_category = PatientsTableCategory.DEPARTMENT;
    }

    /// <summary>
    /// Returns to the active department's non-hidden patients.
    /// </summary>
    public void ResetFilter()
    {
        m_doctor = null;
        m_characters = null;
        m_category = PatientsTableCategory.DEPARTMENT;
    }

    /// <summary>
    /// Only the category changes; an explicit list or doctor filter set earlier still takes
    /// precedence.
    /// </summary>
    public void SetUntreatedPatientCategory()
    {
        m_category = PatientsTableCategory.UNTREATED; 
    }

    /// <summary>
    /// Maps the clicked data index back to a patient by rebuilding the list FillData walks and
    /// counting the same way, then points the character panel at that patient. For the other
    /// categories the index is used directly as a position in the list returned by the matching
    /// Get... method.
    /// </summary>
    public void OnRowSelected(int index)
    {
        if (m_doctor == null)
        {

            Entity character = null;
            if (m_characters != null || m_category == PatientsTableCategory.DEPARTMENT)
            {
                var patients = m_characters ?? Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients;
                var counter = 0;
                foreach (var t in patients)
                {
                    var patient = t.GetEntity();
                    var behaviorPatient = patient.GetComponent<BehaviorPatient>();

                    // Hidden patients take no index only when no explicit list is set, the same
                    // rule as in FillData, so counter matches the data index.
                    if (behaviorPatient.IsHidden() && m_characters == null)
                        continue;

                    if (counter == index)
                    {
                        character = patient;
                        break;
                    }

                    counter++;
                }
            }
            else if(m_category == PatientsTableCategory.UNTREATED)
            {
                var untreat = GetUntreatedPatients();
                character = untreat[index].GetEntity();
            }
            else if (m_category == PatientsTableCategory.HOSPITALIZED)
            {
                var hospitalized = GetHospitalizedPatients();
                character = hospitalized[index].GetEntity();
            }
            else if (m_category == PatientsTableCategory.CLINIC)
            {
                var clinicPatients = GetClinicPatients();
                character = clinicPatients[index].GetEntity();
            }
            else if (m_category == PatientsTableCategory.BOOKMARKED)
            {
                var bookedMarked = GetBookedMarkedPatients();
                character = bookedMarked[index].GetEntity();
            }
            if (m_characterPanelController != null)
            {
                m_characterPanelController.GetComponent<CharacterPanelController>().Character = character;

                m_characterPanelController.SetActive(true);
                m_characterPanelController.GetComponent<DraggablePanelController>().MoveToFront();
            }
        }
        else
        {
            var patientsOfADoctor = Hospital.Instance.GetPatientsOfADoctor(m_doctor.GetEntity());

            Entity character;
            // Indices below the current-patient count pick a current patient; larger ones shift
            // into the released list, e.g. with 3 current patients index 4 becomes released index
            // 1.
            if (index < patientsOfADoctor.m_currentPatients.Count)
            {
                character = patientsOfADoctor.m_currentPatients[index];
            }
            else
            {
                index -= patientsOfADoctor.m_currentPatients.Count;
                character = patientsOfADoctor.m_releasedPatients[index];
            }

            if (m_characterPanelController != null && character != null)
            {
                m_characterPanelController.GetComponent<CharacterPanelController>().Character = character;

                m_characterPanelController.SetActive(true);
                m_characterPanelController.GetComponent<DraggablePanelController>().MoveToFront();
            }
        }
    }

    // get the color of the possible diagnosis
    public Color GetColor(GameDBMedicalCondition possibleDiagnosis)
    {
        // The colour is that of the condition's main symptom.
        return (Symptom.GetSymptomColor(possibleDiagnosis.GetMainSymptom()));
    }
}
