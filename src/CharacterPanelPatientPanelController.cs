/*
 * Drives the patient section of a character panel. Init wires the buttons and sub-panels, adds the
 * symptom, examination and treatment controllers at runtime, and gives them index-based click
 * delegates that call into the patient's BehaviorPatient. FillPatientData refreshes icons, texts,
 * sub-panels and hovered tooltips from a patient. It also stores that patient's entity as the
 * target every click handler reads through m_character, which SetCharacter can also set. Update
 * hides the panel and both tables once that entity stops resolving. Init has to run before
 * SetCharacter or FillPatientData, because both fetch components that Init adds.
 */
using System;
using Ionicon;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

// Displays information specific to beeing a patient.
public class CharacterPanelPatientPanelController : MonoBehaviour {
	
	// -----------------------------------------------------------------------

	// Variables (Set in Editor) -------------------------------------------

	public GameObject m_symptomsPanel;
	
	/// <summary>
	/// Diagnosis segments: Init gives only the possible-diagnosis segment a click delegate, and
	/// calls UpdatePageText once on the doctor segment.
	/// </summary>
	public GameObject m_diagnosisDoctorStaticSegment;
	public GameObject m_diagnosisPossibleStaticSegment;
	public GameObject m_diagnosisFinalStaticSegment;
	
	/// <summary>
	/// Init hands these to the ExaminationsPanelController, which is added at runtime and so cannot
	/// receive them from the editor.
	/// </summary>
	public GameObject m_availableExaminationsStaticSegment;
	public GameObject m_activeExaminationsStaticSegment;
	
	/// <summary>
	/// Init hands these to the TreatmentPanelController for the same reason as the examination
	/// segments.
	/// </summary>
	public GameObject m_availableTreatmentsStaticSegment;
	public GameObject m_activeTreatmentsStaticSegment;
	
	/// <summary>
	/// Each list button opens its table after pointing it at the current patient.
	/// </summary>
	public GameObject m_diagnosesListButton;
	public GameObject m_symptomsListButton;
	public GameObject m_diagnosesTable;
	public GameObject m_symptomsTable;

	public GameObject m_controlPanel;
	/// <summary>
	/// A click cycles the priority through SpinPriority; FillPatientData sets the sprite and label.
	/// </summary>
	public GameObject m_buttonPriority;
	/// <summary>
	/// A click sets m_sentHome or m_sentAway depending on hospitalization state; FillPatientData
	/// picks its icon and label.
	/// </summary>
	public GameObject m_buttonSendToAnotherHospital;
	public GameObject m_buttonAssignToDepartmentSmall;

	/// <summary>
	/// Opened standalone by m_buttonDoctorsTable, filtered to doctors and with no department set.
	/// </summary>
	public GameObject m_employeesTable;
	public GameObject m_buttonDoctorsTable;

	public GameObject m_bookarkedPatientsTable;
	public GameObject m_buttonOpenBookmarkedPatientsTable;
	
	/// <summary>
	/// While one of these legends is hovered past its delay, FillPatientData refreshes the matching
	/// tooltip's data.
	/// </summary>
	public GameObject m_examinationLegend;
	public GameObject m_treatmentLegend;
	public GameObject m_symptomLegend;
	
	// Variables (Internal) ------------------------------------------------
	private GLib.EntityIDPointer<GLib.Entity> m_character;
	
	// -----------------------------------------------------------------------

	// Methods -------------------------------------------------------------
	
	public void Update() {
		// invalidate selection if character doesn't exist anymore
		var entity = m_character.GetEntity();
		// GetEntity yields null once the tracked entity is gone, so the panel closes instead of
		// keeping a patient that no longer resolves.
		if (entity == null) {
			// The cast routes null through the same Entity-to-pointer conversion that SetCharacter
			// uses, which empties the pointer.
			m_character = (GLib.Entity)null;
			
			// close window
			gameObject.SetActive(false);
			// The tables are separate objects opened by their own buttons, so hiding the panel
			// alone would leave them visible.
			m_diagnosesTable.SetActive(false);
			m_symptomsTable.SetActive(false);
		}
	}

	/// <summary>
	/// SetCharacter switches the target patient. Tables that are already open are re-pointed so
	/// they stop showing the previous patient; closed tables get the patient when their list button
	/// is clicked. Paging restarts in the symptom, examination and treatment panels.
	/// </summary>
	public void SetCharacter(GLib.Entity character) {
		m_character = character;

		// activeInHierarchy is false when the table or any of its parents is inactive, so only
		// visible tables are updated.
		if (m_diagnosesTable.activeInHierarchy) {
			m_diagnosesTable.GetComponent<DiagnosesTable>().m_patient = m_character.GetEntity();
		}
		
		if (m_symptomsTable.activeInHierarchy) {
			m_symptomsTable.GetComponent<SymptomsTable>().m_patient = m_character.GetEntity();
		}

		// Symptoms, examinations and treatments are paged; resetting keeps a page index from the
		// previous patient from carrying over.
		m_symptomsPanel.GetComponent<SymptomsPanelController>().ResetPages();
		
		GetComponent<ExaminationsPanelController>().ResetPages();
		GetComponent<TreatmentPanelController>().ResetPages();
	}
	
	public void Init() {
		// Each listener reads m_character when it is clicked, not when Init runs, so it always
		// acts on the patient shown at that moment.
		m_buttonPriority.GetComponent<Button>().onClick.AddListener(
			delegate {
				SpinPriority();
			}
		);

		// Assigning to a department is handled by the CharacterPanelController on the parent
		// object.
		m_buttonAssignToDepartmentSmall.GetComponent<IconButtonController>().SetOnClickedDelegate( () => {
			transform.parent.gameObject.GetComponent<CharacterPanelController>().AssignToDepartment();
		});

		m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetOnClickedDelegate( () => {
			// WaitingToBeReleased is tested first, so it wins even where IsHospitalized would also
			// be true. A patient still hospitalized otherwise is sent away. Anyone else is sent
			// home.
			if(m_character.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.WaitingToBeReleased) 
			{
				m_character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentHome = true;
			}
			else if(m_character.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized()) 
			{
				m_character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
			}
			else
			{
				m_character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentHome = true;
			}

			// CheckLeavingState reads the flag that was just set, so it has to run after the
			// branches above.
			CheckLeavingState(m_character.GetEntity().GetComponent<BehaviorPatient>());
		});
		
		m_diagnosesListButton.GetComponent<IconButtonController>().SetOnClickedDelegate( () => {
			var entity = m_character.GetEntity();
			// The patient is assigned before SetActive, so the table has its data when it becomes
			// active.
			m_diagnosesTable.GetComponent<DiagnosesTable>().m_patient = entity;
			m_diagnosesTable.SetActive(true);
		});
		
		m_symptomsListButton.GetComponent<IconButtonController>().SetOnClickedDelegate( () => {
			var entity = m_character.GetEntity();
			m_symptomsTable.GetComponent<SymptomsTable>().m_patient = entity;
			m_symptomsTable.SetActive(true);
		});
		
		m_diagnosisDoctorStaticSegment.GetComponent<SegmentController>().UpdatePageText();

		// A possible-diagnosis segment click and a diagnoses table row selection both end in
		// OnPossibleDiagnosisClicked with the same diagnosis index.
		m_diagnosisPossibleStaticSegment.GetComponent<DiagnosisPanelController>().SetDelegateOnPossibleClicked(
			OnPossibleDiagnosisClicked
		);
		m_diagnosesTable.GetComponent<DiagnosesTable>().m_delegateOnRowSelected = OnPossibleDiagnosisClicked;
		
		// symptom panel
		m_symptomsPanel.AddComponent<SymptomsPanelController>().Init();
		
		// examinations
		gameObject.AddComponent<ExaminationsPanelController>();
		// The GetComponent calls that follow return the single ExaminationsPanelController added
		// on the line above.
		GetComponent<ExaminationsPanelController>().Init();
		GetComponent<ExaminationsPanelController>().SetDelegateOnPlannedClicked(
			OnPlannedExaminationClicked
		);
		GetComponent<ExaminationsPanelController>().SetDelegateOnRecommendedClicked(
			OnRecommendedExaminationClicked
		);
		GetComponent<ExaminationsPanelController>().m_availableExaminationsStaticSegment = m_availableExaminationsStaticSegment;
		GetComponent<ExaminationsPanelController>().m_activeExaminationsStaticSegment = m_activeExaminationsStaticSegment;
		
		// treatments
		gameObject.AddComponent<TreatmentPanelController>();
		// Set up in the same way as the examinations panel: Init, then the two delegates, then the
		// segments.
		GetComponent<TreatmentPanelController>().Init();
		GetComponent<TreatmentPanelController>().SetDelegateOnPlannedClicked(
			OnPlannedTreatmentClicked
		);
		GetComponent<TreatmentPanelController>().SetDelegateOnRecommendedClicked(
			OnRecommendedTreatmentClicked
		);
		GetComponent<TreatmentPanelController>().m_availableTreatmentsStaticSegment = m_availableTreatmentsStaticSegment;
		GetComponent<TreatmentPanelController>().m_activeTreatmentsStaticSegment = m_activeTreatmentsStaticSegment;

		// doctors table
		m_buttonDoctorsTable.GetComponent<Button>().onClick.AddListener(() => {
			// Moving the table to the last sibling index makes it render above its siblings. With
			// four children under its parent, for example, it goes to index 3.
			m_employeesTable.SetActive(true);
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
			m_employeesTable.GetComponent<EmployeesTable>().SwitchFilter(DisplayedCharacterType.DOCTOR);
			
			// order on top
			m_employeesTable.GetComponent<RectTransform>().SetSiblingIndex(m_employeesTable.transform.parent.childCount - 1);
			
			// The department is cleared before SetStandlone, so the doctor filter is not limited
			// to one department.
			m_employeesTable.GetComponent<EmployeesTable>().m_currentDepartment = null;
			m_employeesTable.GetComponent<EmployeesTable>().SetStandlone();
		});
		
		// bookarked patients table
		m_buttonOpenBookmarkedPatientsTable.GetComponent<IconButtonController>().SetOnClickedDelegate( () => {
			// The old filter is reset first, then the hospital's bookmarked patients become the
			// new filter.
			m_bookarkedPatientsTable.GetComponent<PatientsTable>().ResetFilter();
			m_bookarkedPatientsTable.SetActive(true);
			m_bookarkedPatientsTable.GetComponent<PatientsTable>().SetFilter( Hospital.Instance.GetBookmarkedPatients() );
		});
	}
	
	/// <summary>
	/// The index comes from the examinations panel and refers to the patient's planned list.
	/// Entities without a BehaviorPatient are left unchanged.
	/// </summary>
	private void OnPlannedExaminationClicked(int index) {
		var entity = m_character.GetEntity();
		if (entity.GetComponent<BehaviorPatient>() != null) {
			// cancel planned exam
			entity.GetComponent<BehaviorPatient>().CancelPlannedExamination(index);
		}
	}
	
	/// <summary>
	/// The index refers to the recommended list shown by the examinations panel, and the matching
	/// examination is scheduled.
	/// </summary>
	private void OnRecommendedExaminationClicked(int index) {
		var entity = m_character.GetEntity();
		if (entity.GetComponent<BehaviorPatient>() != null) {
			// schedule exam
			entity.GetComponent<BehaviorPatient>().ScheduleExamination(index);
		}
	}
	
	/// <summary>
	/// Same pattern as the examination handler, applied to the planned treatments list.
	/// </summary>
	private void OnPlannedTreatmentClicked(int index) {
		var entity = m_character.GetEntity();
		if (entity.GetComponent<BehaviorPatient>() != null) {
			// cancel planned treatment
			entity.GetComponent<BehaviorPatient>().CancelPlannedTreatment(index);
		}
	}
	
	/// <summary>
	/// Same pattern as the examination handler, applied to the recommended treatments list.
	/// </summary>
	private void OnRecommendedTreatmentClicked(int index) {
		var entity = m_character.GetEntity();
		if (entity.GetComponent<BehaviorPatient>() != null) {
			// schedule treatment
			entity.GetComponent<BehaviorPatient>().ScheduleTreatment(index);
		}
	}
	
	/// <summary>
	/// ForceDiagnosis sets the diagnosis first, so the correctness check below judges the choice
	/// just made. Statistics count only under player control. The global event carries the
	/// diagnosed condition's database ID as a string.
	/// </summary>
	private void OnPossibleDiagnosisClicked(int index) {
		var entity = m_character.GetEntity();
		if (entity.GetComponent<BehaviorPatient>() != null) {
			entity.GetComponent<BehaviorPatient>().ForceDiagnosis(index);
			
			// achievements
			if (entity.GetComponent<BehaviorPatient>().m_state.m_controlMode == PatientControlMode.PlayerControl) {
				if (entity.GetComponent<BehaviorPatient>().HasBeenIncorrectlyDiagnosed()) {
					PlayerStatistics.Instance.IncrementStatistic("STAT_WRONG_DIAG");
				} else {
					PlayerStatistics.Instance.IncrementStatistic("STAT_CORRECT_DIAG");
				}
			}

			// event
			GlobalEventManager.Instance.OnGlobalEvent( new GlobalEvent{
			   	m_eventType = GlobalEventType.PATIENT_DIAGNOSIS_SELECTED,
				m_databaseID = entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString()
			});
		}
	}
	
	/// <summary>
	/// Priority cycles Low → Medium → High → Low, and Unknown or None enter the cycle at Low. For
	/// example, three clicks starting from Medium give High, Low, then Medium. Any other enum value
	/// throws ArgumentOutOfRangeException.
	/// </summary>
	private void SpinPriority() {
		var entity = m_character.GetEntity();
		// determine next priority
		switch (entity.GetComponent<BehaviorPatient>().m_state.m_priority) {
		case SymptomHazard.Unknown:
			entity.GetComponent<BehaviorPatient>().SetPriority( SymptomHazard.Low );
			break;
		case SymptomHazard.None:
			entity.GetComponent<BehaviorPatient>().SetPriority( SymptomHazard.Low );
			break;
		case SymptomHazard.Low:
			entity.GetComponent<BehaviorPatient>().SetPriority( SymptomHazard.Medium );
			break;
		case SymptomHazard.Medium:
			entity.GetComponent<BehaviorPatient>().SetPriority( SymptomHazard.High );
			break;
		case SymptomHazard.High:
			entity.GetComponent<BehaviorPatient>().SetPriority( SymptomHazard.Low );
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
	}
	
	/// <summary>
	/// hasBeenTreated is true only when the patient has been treated, has nothing planned, and is
	/// either not hospitalized or waiting to be released. It picks the send-button icon. Sent away
	/// always shows Error_Sent_Away. Sent home shows Thumbs_Up if treated, otherwise
	/// Error_Sent_Home. With neither flag set, the icon shows the button's likely effect: Sent_Home
	/// if treated, otherwise Error_Sent_Home.
	/// </summary>
	public void FillPatientData(BehaviorPatient patient) {
		// set the correct symbol
		var hasBeenTreated = false;
		if (patient.HasBeenTreated() &&
			!patient.m_entity.GetComponent<ProcedureComponent>().HasAnyPlannedProcedures() &&
			(!patient.m_entity.GetComponent<HospitalizationComponent>().IsHospitalized() || patient.m_entity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.WaitingToBeReleased)) {
			hasBeenTreated = true;
		}
		
		if (patient.m_state.m_sentAway) {
			m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetIcon((int) Default_Ionicon.Error_Sent_Away);
		} else if (patient.m_state.m_sentHome) {
			if (hasBeenTreated) {
				m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetIcon((int) Default_Ionicon.Thumbs_Up);
			} else {
				m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetIcon((int) Default_Ionicon.Error_Sent_Home);
			}
		} else {
			m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetIcon(hasBeenTreated ? (int) Default_Ionicon.Sent_Home : (int) Default_Ionicon.Error_Sent_Home);
		}
		
		// Storing the entity here makes every click handler act on the patient this call displays.
		m_character = patient.m_entity;
		m_symptomsPanel.GetComponent<SymptomsPanelController>().UpdateSymptoms(patient.m_state.m_medicalCondition);
		
		// update button
		m_diagnosisPossibleStaticSegment.GetComponent<DiagnosisPanelController>().UpdateDiagnoses(patient.m_entity);
		
		// update exams
		GetComponent<ExaminationsPanelController>().UpdateExaminations(patient.m_entity);
		
		// update treatments
		GetComponent<TreatmentPanelController>().UpdateTreatments(patient.m_entity);
		
		// priority button
		var priority = patient.m_state.m_priority;
		// Only High and Medium have their own sprites; Low, None and Unknown all use Warning_Low.
		// The label shows the enum name, for example "Medium".
		m_buttonPriority.GetComponent<Image>().sprite = priority == SymptomHazard.High ?
			IconManager.Instance.GetIcon((int) Default_Ionicon.Warning_High) :
			priority == SymptomHazard.Medium ? IconManager.Instance.GetIcon((int)Default_Ionicon.Warning_Medium) : IconManager.Instance.GetIcon((int)Default_Ionicon.Warning_Low);
		m_buttonPriority.GetComponentInChildren<Text>().text = patient.m_state.m_priority.ToString();

		// priority button tooltip
		if (m_buttonPriority.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip()) {
			// The tooltip text is refreshed only while the button is hovered past its delay.
			TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_SYMPTOMS_PRIORITY_BUTTON");
		}
		
		// examinations / treatment / symptom legends
		if (m_examinationLegend.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip()) {
			TooltipManager.Instance.GetTooltipComponent<TooltipExaminationLegend>().UpdateData();
		}
		if (m_treatmentLegend.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip()) {
			TooltipManager.Instance.GetTooltipComponent<TooltipTreatmentLegend>().UpdateData();
		}
		if (m_symptomLegend.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip()) {
			TooltipManager.Instance.GetTooltipComponent<TooltipSymptomLegend>().UpdateData();
		}
		
		// button text
		if (m_character.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.WaitingToBeReleased) {
			m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetTextLocID("TOOLTIP_SYMPTOMS_PRIORITY_SEND_HOME");
		} else if (m_character.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized() || !hasBeenTreated) {
			m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetTextLocID("TOOLTIP_SEND_TO_ANOTHER_HOSPITAL");
		} else {
			m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetTextLocID("TOOLTIP_SYMPTOMS_PRIORITY_SEND_HOME");
		}
	}
	
	/// <summary>
	/// Uses the same treated test as FillPatientData. m_sentAway is checked first, so if both flags
	/// are set only the away outcome applies: the shocked modifier. Sent home after treatment
	/// counts STAT_SENT_HOME, and sent home untreated adds the shocked modifier. With neither flag
	/// set, nothing happens.
	/// </summary>
	public void CheckLeavingState(BehaviorPatient patient) {
		var hasBeenTreated = false;
		if (patient.HasBeenTreated() &&
			!patient.m_entity.GetComponent<ProcedureComponent>().HasAnyPlannedProcedures() &&
			(!patient.m_entity.GetComponent<HospitalizationComponent>().IsHospitalized() || patient.m_entity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.WaitingToBeReleased)) {
			hasBeenTreated = true;
		}
		
		if (patient.m_state.m_sentAway) {
			// mood debuff shocked
			patient.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_SHOCKED");
		} else if (patient.m_state.m_sentHome) {
			if (hasBeenTreated) {
				// achievements
				PlayerStatistics.Instance.IncrementStatistic("STAT_SENT_HOME");
			} else {
				// mood debuff shocked
				patient.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_SHOCKED");
			}
		}
	}
	
	// -----------------------------------------------------------------------
}
