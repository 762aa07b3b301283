/*
 * Runs the third tutorial level as a state machine keyed by the string in m_stateData.m_state.
 * Activate covers most of the UI, forces one insurance company, unlocks four departments, pauses
 * and enters the first state. After that, each step method reveals a piece of UI, shows a text box
 * and switches to a new waiting state. Three inputs move the flow on: TUTORIAL_CLICKED_NEXT goes
 * through SelectNextStep, other global events reach OnGlobalEvent, and ScriptUpdate polls the
 * tutorial patients and the time spent in a state. m_stateData also holds the level entry, the
 * tutorial patients in m_characters and the stabilize objectives, and the flow ends in Finished
 * and then EndTutorial.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Nearly every step method keeps the same order: SetPaused(false), change covers and arrows,
	/// ShowTextBox, SetPaused(true) when the step waits on the player, and SwitchState last.
	/// Because SwitchState comes last, the state tested by ScriptUpdate, SelectNextStep and
	/// OnGlobalEvent only changes once the UI for the next step is set up.
	/// </summary>
	public class LevelScriptTutorial03 : GlobalScript
	{
		//state constants
		private const string STATE_IDLE  					                                    = "IDLE";
		/// <summary>
		/// Each state string is compared with == against m_stateData.m_state, so the values must
		/// stay distinct from one another; Activate enters this state and the first
		/// TUTORIAL_CLICKED_NEXT moves on to WelcomeManagement.
		/// </summary>
		private const string STATE_WAITING_INTRODUCTION                                         = "WAITING_INTRODUCTION";
		private const string STATE_WAITING_WELCOME_MANAGEMENT                                   = "WAITING_WELCOME_MANAGEMENT";
		/// <summary>
		/// Left by GAME_MODE_DEPARTMENT_CARD_OPENED or GAME_MODE_SWITCHED_LOGISTICS, whichever
		/// comes first; both call DepartmentCardInfo, and SelectNextStep has no case for this
		/// state.
		/// </summary>
		private const string STATE_WAITING_DEPARTMENT_CARD_OPEN                                 = "WAITING_DEPARTMENT_CARD_OPEN";
		private const string STATE_WAITING_DEPARTMENT_CARD_INFO                                 = "WAITING_DEPARTMENT_CARD_INFO";
		private const string STATE_WAITING_TEXT_CHIEF_INFO                                      = "STATE_WAITING_TEXT_CHIEF_INFO";
		private const string STATE_WAITING_CERTAINTY                                            = "WAITING_CERTAINTY";
		private const string STATE_WAITING_VALIDATION_PANEL                                     = "WAITING_VALIDATION_PANEL";
		private const string STATE_WAITING_HIRING                                               = "WAITING_HIRING";
		private const string STATE_WAITING_HIRING_SELECTED                                      = "WAITING_HIRING_SELECTED";
		private const string STATE_WAITING_HIRING_OPTIONS                                       = "WAITING_HIRING_OPTIONS";
		private const string STATE_WAITING_HIRING_AGENCY                                        = "WAITING_HIRING_AGENCY";
		private const string STATE_WAITING_HIRE_EMPLOYEE_INFO                                   = "WAITING_HIRE_EMPLOYEE_INFO";
		private const string STATE_WAITING_WORKSPACES                                           = "WAITING_WORKSPACES";
		private const string STATE_WAITING_EMPLOYEE_CARD                                        = "WAITING_EMPLOYEE_CARD";
		private const string STATE_WAITING_EMPLOYEE_CARD_LEVELS                                 = "WAITING_EMPLOYEE_CARD_LEVELS";
		private const string STATE_WAITING_EMPLOYEE_CARD_SKILLS                                 = "WAITING_EMPLOYEE_CARD_SKILLS";
		private const string STATE_WAITING_EMPLOYEE_CARD_SPECIALIZATIONS                         = "WAITING_EMPLOYEE_CARD_SPECIALIZATIONS";
		private const string STATE_WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION                   = "WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION";
		private const string STATE_WAITING_EMPLOYEE_CARD_ROLES                                  = "WAITING_EMPLOYEE_CARD_ROLES";
		private const string STATE_WAITING_NIGHT_SHIFT                                          = "WAITING_NIGHT_SHIFT";
		private const string STATE_WAITING_DEPATMENTS                                           = "WAITING_DEPATMENTS";
		private const string STATE_WAITING_DEPATMENTS_OPENED                                    = "WAITING_DEPATMENTS_OPENED";
		private const string STATE_WAITING_INSURANCE                                            = "WAITING_INSURANCE";
		private const string STATE_WAITING_INSURANCE_OPENED                                     = "WAITING_INSURANCE_OPENED";
		private const string STATE_WAITING_AMBULANCE                                            = "WAITING_AMBULANCE";
		private const string STATE_WAITING_AMBULANCE_OPENED                                     = "STATE_WAITING_AMBULANCE_OPENED";
		private const string STATE_WAITING_BUDGET                                               = "WAITING_BUDGET";
		private const string STATE_WAITING_BUDGET_OPENED                                        = "WAITING_BUDGET_OPENED";
		private const string STATE_WAITING_STATISTICS                                           = "WAITING_STATISTICS";
		private const string STATE_WAITING_STATISTICS_OPENED                                    = "STATE_WAITING_STATISTICS_OPENED";
		private const string STATE_WAITING_DEPARTMENT_HOSPITALIZATION_INFO                      = "WAITING_DEPARTMENT_HOSPITALIZATION_INFO";
		/// <summary>
		/// Entered without pausing; left when general surgery is chosen while the view is in
		/// logistics mode, through either GAME_MODE_SWITCHED_LOGISTICS or
		/// GAME_MODE_DEPARTMENT_SWITCHED.
		/// </summary>
		private const string STATE_WAITING_HIDE_ARROW_GS									    = "WAITING_HIDE_ARROW_GS";
		private const string STATE_WAITING_DEPARTMENT_HOSPITALIZATION                           = "WAITING_DEPARTMENT_HOSPITALIZATION";
		/// <summary>
		/// Polled by ScriptUpdate until m_timeInState exceeds 1.0, then the first patient is
		/// spawned.
		/// </summary>
		private const string STATE_WAITING_AMBULANCE_PATIENT_WAIT	                            = "AMBULANCE_PATIENT_WAIT";
		private const string STATE_WAITING_AMBULANCE_PATIENT										= "WAITING_AMBULANCE_PATIENT";
		/// <summary>
		/// Polled through UpdateStateAmbulancePatientSelect, which waits for m_timeInState to pass
		/// 6.0 before showing the player-control prompt.
		/// </summary>
		private const string STATE_WAITING_AMBULANCE_PATIENT_DELAY									= "WAITING_AMBULANCE_PATIENT_DELAY";
		/// <summary>
		/// Polled through UpdateStateAmbulancePatientSelected until the first patient is under
		/// player control.
		/// </summary>
		private const string STATE_WAITING_AMBULANCE_PATIENT_SELECT								= "WAITING_AMBULANCE_PATIENT_SELECT";
		private const string STATE_HOSPITAL_OVERVIEW												= "HOSPITAL_OVERVIEW";
		private const string STATE_OBSERVATION_OVERVIEW												= "OBSERVATION_OVERVIEW";
		private const string STATE_OBSERVATION_INFO													= "OBSERVATION_INFO";
		private const string STATE_TRAUMA_CENTER_OVERVIEW											= "TRAUMA_CENTER_OVERVIEW";
		private const string STATE_TRAUMA_CENTER_INFO												= "TRAUMA_CENTER_INFO";
		private const string STATE_TRAUMA_CENTER_TASK												= "TRAUMA_CENTER_TASK";
		private const string STATE_DEPARTMENT_HOSPITALIZATION										= "DEPARTMENT_HOSPITALIZATION";
		private const string STATE_NORMAL_HOSPITALIZATION											= "NORMAL_HOSPITALIZATION";						
		private const string STATE_HIGH_HOSPITALIZATION											    = "HIGH_HOSPITALIZATION";
		private const string STATE_ICU_HOSPITALIZATION												= "ICU_HOSPITALIZATION";
		private const string STATE_CHANGE_DEPARTMENT												= "CHANGE_DEPARTMENT";
		private const string STATE_CHANGE_DEPARTMENT_WAIT											= "CHANGE_DEPARTMENT_WAIT";
		private const string STATE_DOCTORS_ROUNDS													= "DOCTORS_ROUNDS";
		private const string STATE_NURSES_CHECKUPS												    = "NURSES_CHECKUPS";
		private const string STATE_NURSES_MEDICINE_LUNCH											= "NURSES_MEDICINE_LUNCH";
		private const string STATE_DEATH															= "DEATH";
		private const string STATE_WAITING_TREAT_PATIENT											= "WAITING_TREAT_PATIENT";
		/// <summary>
		/// Shown after the first patient dies or is sent away; the next click still spawns the
		/// patient group, so the tutorial goes on as it would after a success.
		/// </summary>
		private const string STATE_WAITING_TREAT_PATIENT_FAILED										= "WAITING_TREAT_PATIENT_FAILED";
		private const string STATE_WAITING_TREAT_MORE_PATIENTS                                      = "WAITING_TREAT_MORE_PATIENTS";
		/// <summary>
		/// Shown after any group patient dies or is sent away; the next click calls Finished, the
		/// same step a full success reaches.
		/// </summary>
		private const string STATE_WAITING_TREAT_PATIENTS_FAILED                                    = "WAITING_TREAT_PATIENTS_FAILED";
		/// <summary>
		/// Reached only through Finished; the next click leaves the level through EndTutorial.
		/// </summary>
		private const string STATE_WAITING_TUTORIAL_FINISHED                                        = "WAITING_TUTORIAL_FINISHED";

        public LevelScriptTutorial03()
        {

        }

        /// <summary>
        /// Sets up the level once before any state runs. Covers and blocks shown here stay up until
        /// a later step hides the one it teaches, and several of them, such as CoverDepValidation
        /// and the closing covers, are never lifted in this level. The method ends paused in
        /// STATE_WAITING_INTRODUCTION, so nothing happens until the player clicks next.
        /// </summary>
        public override void Activate()
        {
            // Must be set before SpawnAmbulancePatient and UpdateTreatPatients run, because both
            // read MedicalConditions and PatientCount from m_currentLevel.Entry.
            m_stateData.m_currentLevel = PlayerProfile.Instance.m_currentLevel;

            //initialize ui table
            TutorialController.Instance.ShowTextBox( "TUTORIAL_MANAGEMENT_INTRODUCTION", 384, true );
            // These covers go up before the intro text is read; later steps hide them one by one,
            // for example CoverCertainty in Certainty, CoverInsurance in InsuranceCompany and
            // CoverNightTime in NightShift.
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverChiefSelect );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverCertainty );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverStaffStatistics );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverPatientsPanel );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverRoomPanel );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverAddDoctor );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverHMdepartment );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverCardHMdepartment );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverInsurance );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverCardInsurance );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverAmbulance );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverCardAmbulance );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverBudget );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverCardBudget );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverStatistics );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverCardStatistics );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverNightTime );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverDepValidation );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverDepButtons );
            // Blocks stay until a step lifts them: BlockChangeDepartment in ChangeDepartment,
            // BlockSendHomeButton in TreatOneAmbulacePaitent, and BlockPatientCardDiagnoses
            // through ScriptUpdate once the first patient is in bed.
            TutorialController.Instance.ShowUIElement( TutorialUIElements.BlockRoomPanel );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.BlockSendHomeButton );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.BlockChangeDepartment );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.BlockPatientCardDiagnoses );
            // Department selector covers are lifted in stages: OpenManagementCard lifts the
            // selector and emergency, BuildDepartmentHospitalization lifts general surgery, and
            // SpawnAmbulancePatient lifts radiology and ICU.
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverSelectDepartment );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverSelectEmergency );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverSelectRadiology );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverSelectICU );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverSelectGS );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverSelectDepartmentRest );
			TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverBlockClosingAmbulance );
			TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverBlockClosingDepartment );
			TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverBlockClosingDepartmentManagement );
			TutorialController.Instance.ShowUIElement( TutorialUIElements.CoverBlockClosingInsurance );

            //hide ui elements
            TutorialController.Instance.HideUIElement( TutorialUIElements.StandardUIGameModePanel );
            // Events and objectives come back in BuildDepartmentHospitalization and schedules in
            // DoctorsRounds; the game mode panel returns in OpenManagementCard.
            TutorialController.Instance.HideUIElement( TutorialUIElements.EventsAndObjectives );
			TutorialController.Instance.HideUIElement( TutorialUIElements.Schedules );

            //force insurance
            InsuranceManager.Instance.HideAllInsuranceCompanies();
            // Every insurance company is hidden first, then only IN_COM_CAMPAIGN_MANAGEMENT is
            // contracted and unhidden; every patient this script spawns is given that same entry
            // as its insurer.
            InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_MANAGEMENT"));
            InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_MANAGEMENT"));

            //initialize prebuild department
            GameDBDepartment blueprint = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            // The department returned here is used without a null check, so the map must already
            // hold an emergency department, and the same holds for radiology, ICU and general
            // surgery below.
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(blueprint);
            // Emergency only gets hospitalization unlocked, radiology only Unlock, while ICU and
            // general surgery get both; DepartmentCardInfo calls UnlockHospitalization on
            // emergency again later.
            department.UnlockHospitalization();

            GameDBDepartment blueprint2 = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
            Department department2 = MapScriptInterface.Instance.GetDepartmentOfType(blueprint2);
            department2.Unlock();

            GameDBDepartment blueprint3 = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
            Department department3 = MapScriptInterface.Instance.GetDepartmentOfType(blueprint3);
            department3.Unlock();
            department3.UnlockHospitalization();

            // General surgery is the department whose FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT
            // event later starts the patient part of the tutorial.
            GameDBDepartment blueprint4 = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
            Department department4 = MapScriptInterface.Instance.GetDepartmentOfType(blueprint4);
            department4.Unlock();
            department4.UnlockHospitalization();
            
            //pause
            TutorialController.Instance.SetPaused(true);

            //set state
            SwitchState(STATE_WAITING_INTRODUCTION);
        }

        /// <summary>
        /// Called every frame. It adds deltaTime to m_timeInState and then runs at most one polling
        /// check chosen by the current state, so states not listed here change only through
        /// OnGlobalEvent. Each check except the trauma-center one moves to another state once its
        /// condition holds, which keeps it from firing again on the next frame.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            // The 1.0 and 6.0 thresholds in SpawnAmbulancePatientWaitDone and
            // UpdateStateAmbulancePatientSelect compare against this running sum.
            m_stateData.m_timeInState += deltaTime;

            // Waits for the first patient to be carried back to a room.
            if (m_stateData.m_state == STATE_WAITING_AMBULANCE_PATIENT)
            {
                UpdateStateAmbulancePatient();
            }
            else if (m_stateData.m_state == STATE_WAITING_AMBULANCE_PATIENT_DELAY)
            {
				// In the DELAY state the 6.0 timer runs; when it expires the called method moves
				// on to the SELECT state below.
				UpdateStateAmbulancePatientSelect();
            }
			else if (m_stateData.m_state == STATE_WAITING_AMBULANCE_PATIENT_SELECT)
			{
				// Waits for the player to take control of the first patient.
				UpdateStateAmbulancePatientSelected();
			}
			else if (m_stateData.m_state == STATE_CHANGE_DEPARTMENT_WAIT)
			{
				// Waits for the first patient to be in bed after the department change.
				ChangeDepartmentWait();
			}
            else if(m_stateData.m_state == STATE_WAITING_TREAT_PATIENT)
            {
                // Checks the single stabilize objective, then the first patient's death and
                // sent-away flags.
                UpdateTreatPatientCheck();
            }
            else if(m_stateData.m_state == STATE_WAITING_TREAT_MORE_PATIENTS)
            {
                // Checks the group objectives, then any dead patient, then any sent-away patient.
                UpdateTreatPatientsCheck();				
            }

			//hospital tutorial trigger
			else if(m_stateData.m_state == STATE_WAITING_AMBULANCE_PATIENT_WAIT)
			{
				// Spawns the first patient once m_timeInState has passed 1.0 in this state.
				SpawnAmbulancePatientWaitDone();
			}
            else if (m_stateData.m_state == STATE_TRAUMA_CENTER_TASK)
            {
                // Once the first patient is InBed the diagnosis block comes down. This branch has
                // no state change of its own, so it repeats the hide every frame until
                // PATIENT_DIAGNOSIS_SELECTED moves the state on to DepartmentHospitalization.
                if (m_stateData.m_characters[0].GetEntity() != null)
                {
                    if (m_stateData.m_characters[0].GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.InBed)
                    {
                        TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
                    }
                }
            }
        }

        /// <summary>
        /// Handles TUTORIAL_CLICKED_NEXT by picking the step that follows the current state. States
        /// not listed, such as those waiting on a player action or on polling, fall through every
        /// case and nothing happens, so a click cannot skip them. Since each case tests a different
        /// state, the order of the cases does not change which step runs.
        /// </summary>
        private void SelectNextStep()
        {
            if (m_stateData.m_state == STATE_WAITING_INTRODUCTION)
            {
                WelcomeManagement();
            }
            else if (m_stateData.m_state == STATE_WAITING_WELCOME_MANAGEMENT)
            {
                OpenManagementCard();
            }
            else if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_CARD_INFO)
            {
                ChiefInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_TEXT_CHIEF_INFO)
            {
                Certainty();
            }
            else if (m_stateData.m_state == STATE_WAITING_CERTAINTY)
            {
                Hiring();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRING_SELECTED)
            {
                HiringOptions();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRING_OPTIONS)
            {
                HiringAgency();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRING_AGENCY)
            {
                HireEmployeeInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRE_EMPLOYEE_INFO)
            {
                WorkSpaces();
            }
            else if (m_stateData.m_state == STATE_WAITING_VALIDATION_PANEL)
            {
                Hiring();
            }
            else if (m_stateData.m_state == STATE_WAITING_WORKSPACES)
            {
                EmployeeCard();
            }
            else if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD_LEVELS)
            {
                EmployeeCardSkills();
            }
            else if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD_SKILLS)
            {
                EmployeeCardSpecializations();
            }
            else if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD_SPECIALIZATIONS)
            {
				EmployeeCardSecondSpecialization();
            }
			else if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION)
			{
				EmployeeCardRoles();
			}
			else if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD_ROLES)
			{
				// After the roles text, the night shift step switches the view back to logistics
				// mode.
				NightShift();
			}
            else if (m_stateData.m_state == STATE_WAITING_DEPATMENTS_OPENED)
            {
                InsuranceCompany();
            }
            else if (m_stateData.m_state == STATE_WAITING_INSURANCE_OPENED)
            {
                Ambulances();
            }
            else if (m_stateData.m_state == STATE_WAITING_AMBULANCE_OPENED)
            {
                BudgetInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_BUDGET_OPENED)
            {
                StatisticsInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_STATISTICS_OPENED)
            {
                DepartmentHospitalizationInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_HOSPITALIZATION_INFO)
            {
                // The step called here does not pause, so the player can build while its text
                // stays up.
                BuildDepartmentHospitalization();
            }
            else if (m_stateData.m_state == STATE_HOSPITAL_OVERVIEW)
            {
                // Start of a chain of text-only steps advanced by next, ending in
                // TraumaCenterTask.
                ObservationOverview();
            }
            else if (m_stateData.m_state == STATE_OBSERVATION_OVERVIEW)
            {
                ObservationInfo();
            }
            else if (m_stateData.m_state == STATE_OBSERVATION_INFO)
            {
                TraumaCenterOverview();
            }
            else if (m_stateData.m_state == STATE_TRAUMA_CENTER_OVERVIEW)
            {
                TraumaCenterInfo();
            }
            else if (m_stateData.m_state == STATE_TRAUMA_CENTER_INFO)
            {
                TraumaCenterTask();
            }
            else if (m_stateData.m_state == STATE_DEPARTMENT_HOSPITALIZATION)
            {
                NormalHospitalization();
            }
            else if (m_stateData.m_state == STATE_NORMAL_HOSPITALIZATION)
            {
                HighHospitalization();
            }
            else if (m_stateData.m_state == STATE_HIGH_HOSPITALIZATION)
            {
                IcuHospitalizationInfo();
            }
            else if (m_stateData.m_state == STATE_ICU_HOSPITALIZATION)
            {
                ChangeDepartment();
            }
            else if (m_stateData.m_state == STATE_DOCTORS_ROUNDS)
            {
                NursesCheckUps();
            }
            else if (m_stateData.m_state == STATE_NURSES_CHECKUPS)
            {
                MedicineLunch();
            }
            else if (m_stateData.m_state == STATE_NURSES_MEDICINE_LUNCH)
            {
                Death();
            }
            else if (m_stateData.m_state == STATE_DEATH)
            {
                // After the death explanation, the first patient becomes a stabilize objective.
                TreatOneAmbulacePaitent();
            }
            else if(m_stateData.m_state == STATE_WAITING_TREAT_PATIENT_FAILED)
            {
                // A failed first patient still leads to the patient group, the same as a success.
                UpdateTreatPatients();
            }
            else if(m_stateData.m_state == STATE_WAITING_TREAT_PATIENTS_FAILED)
            {
                // A failed group still finishes the level through Finished.
                Finished();
            }
			else if(m_stateData.m_state == STATE_WAITING_TUTORIAL_FINISHED)
			{
				EndTutorial();
			}
        }

        /// <summary>
        /// Shows the second welcome text; like most steps it unpauses only around the text box and
        /// pauses again before switching state.
        /// </summary>
        private void WelcomeManagement()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_WELCOME_MANAGEMENT", 384, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_WELCOME_MANAGEMENT);
        }

        /// <summary>
        /// Asks the player to open the emergency department card in logistics mode. It forces floor
        /// 0, colours both arrows with the objective colour and lifts only the selector and
        /// emergency covers, leaving radiology, ICU and surgery covered.
        /// </summary>
        private void OpenManagementCard()
        {
            TutorialController.Instance.SetPaused(false);
            MapEditorController.sm_instance.ForceFloor(0);

            Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            
            //Arrows (hospital department and logistics mode)
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSelectDepartment, objectiveColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSelectDepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectDepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectEmergency);

            TutorialController.Instance.ChangeIElementColor( TutorialUIElements.ArrowLogisticsMode, objectiveColor );
            TutorialController.Instance.ShowUIElement( TutorialUIElements.ArrowLogisticsMode );
            // The game mode panel hidden in Activate comes back here, together with the arrow
            // pointing at logistics mode.
            TutorialController.Instance.ShowUIElement( TutorialUIElements.StandardUIGameModePanel );

            // Steps that pass false to ShowTextBox all move to states that are left through an
            // event or through polling, never through SelectNextStep.
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_DEPARTMENT_CARD_OPEN", 391, false );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_DEPARTMENT_CARD_OPEN);
        }

        /// <summary>
        /// Entered from either the card-opened event or the logistics-switch event. It hides both
        /// arrows from OpenManagementCard before showing the card text, and it unlocks emergency
        /// hospitalization again after Activate did.
        /// </summary>
        private void DepartmentCardInfo()
        {
            TutorialController.Instance.SetPaused(false);
            GameDBDepartment blueprint = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(blueprint);
            department.UnlockHospitalization();
            TutorialController.Instance.HideUIElement( TutorialUIElements.ArrowSelectDepartment );
            TutorialController.Instance.HideUIElement( TutorialUIElements.ArrowLogisticsMode );
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_DEPARTMENT_CARD_INFO", 384, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_DEPARTMENT_CARD_INFO);
        }

        /// <summary>
        /// Points at the chief selector with ArrowChief and lifts CoverChiefSelect for this text
        /// only.
        /// </summary>
        private void ChiefInfo()
        {
            TutorialController.Instance.SetPaused(false);

            Color infoColor = UISettings.Instance.TUTORIAL_COLOR_INFO;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSelectDepartment, infoColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowChief);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverChiefSelect);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_CHIEF_INFO", 384, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_TEXT_CHIEF_INFO);
        }

        /// <summary>
        /// Swaps the chief arrow for the certainty arrow and puts CoverChiefSelect back up, so the
        /// certainty area is the only newly uncovered part while this text shows.
        /// </summary>
        private void Certainty()
        {
            TutorialController.Instance.SetPaused(false);

            Color infoColor = UISettings.Instance.TUTORIAL_COLOR_INFO;

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowChief);

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowCertainty, infoColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowCertainty);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverChiefSelect);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCertainty);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_CERTAINTY", 174, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_CERTAINTY);
        }

        /// <summary>
        /// Opens the whole department card: it lifts the add-doctor cover plus the chief,
        /// certainty, staff statistics, patients and room panel covers, then waits for
        /// GAME_MODE_ADD_DOCTOR_CLICKED. CoverChiefSelect was put back up by Certainty, so it is
        /// hidden again here.
        /// </summary>
        private void Hiring()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverAddDoctor);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowCertainty);

            Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowAddDoctor, objectiveColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowAddDoctor);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverChiefSelect);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCertainty);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStaffStatistics);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientsPanel);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverRoomPanel);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_HIRING", 92, false );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_HIRING);
        }

        /// <summary>
        /// Runs on the add-doctor click while in STATE_WAITING_HIRING. It shows CoverHireStaff and
        /// points at the profession choice with an info-coloured arrow.
        /// </summary>
        private void HiringSelected()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowAddDoctor);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverHireStaff);

            Color infoColor = UISettings.Instance.TUTORIAL_COLOR_INFO;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHiringProfesion, infoColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHiringProfesion);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_HIRING_SELECTED", 92, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_HIRING_SELECTED);
        }

        /// <summary>
        /// Text only; the profession arrow from HiringSelected stays up until HiringAgency hides
        /// it.
        /// </summary>
        private void HiringOptions()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_HIRING_OPTIONS", 92, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_HIRING_OPTIONS);
        }

        /// <summary>
        /// Moves the info arrow from the profession choice to the agency.
        /// </summary>
        private void HiringAgency()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHiringProfesion);

            Color infoColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHiringAgency, infoColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHiringAgency);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_HIRING_AGENCY", 480, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_HIRING_AGENCY);
        }

        /// <summary>
        /// Moves the info arrow to the hiring selection and lifts the CoverHireStaff that
        /// HiringSelected put up.
        /// </summary>
        private void HireEmployeeInfo()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHiringAgency);

            Color infoColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHiringSelection, infoColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHiringSelection);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHireStaff);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIRE_EMPLOYEE_INFO", 92, true);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_HIRE_EMPLOYEE_INFO);
        }

        /// <summary>
        /// Hides the last hiring arrow and forces floor 0; here ForceFloor runs before the unpause,
        /// unlike in OpenManagementCard.
        /// </summary>
        private void WorkSpaces()
        {
            MapEditorController.sm_instance.ForceFloor(0);

            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHiringSelection);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_WORKSPACES", 122, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_WORKSPACES);
        }

        /// <summary>
        /// Calls OnButtonGameClicked as if the game mode button were pressed and lifts
        /// CoverHiringCard. It then waits for a staff selection event: a doctor, lab specialist or
        /// nurse selection each lead to EmployeeCardLevels.
        /// </summary>
        private void EmployeeCard()
        {
            TutorialController.Instance.SetPaused(false);
            GameModePanelController.Instance.OnButtonGameClicked();
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHiringCard);

            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_EMPLOYEE_CARD", 384, false );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_EMPLOYEE_CARD);
        }

        /// <summary>
        /// Starts the card walk-through by covering skills, specializations and roles, which leaves
        /// levels visible. Each later step moves the one open area along: Skills covers levels and
        /// uncovers skills, Specializations covers skills and uncovers specializations, Roles
        /// covers specializations and uncovers roles. NightShift then lifts the levels, skills and
        /// specializations covers, so all four areas end uncovered.
        /// </summary>
        private void EmployeeCardLevels()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSkills);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSpecializations);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverRolesPanel);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_EMPLOYEE_CARD_LEVELS", 384, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_EMPLOYEE_CARD_LEVELS);
        }

        private void EmployeeCardSkills()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverLevels);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSkills);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_EMPLOYEE_CARD_SKILLS", 384, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_EMPLOYEE_CARD_SKILLS);
        }

        private void EmployeeCardSpecializations()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSkills);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSpecializations);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_EMPLOYEE_CARD_SPECIALIZATIONS", 384, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_EMPLOYEE_CARD_SPECIALIZATIONS);
        }

        /// <summary>
        /// Text only; the specializations area stays uncovered from the previous step.
        /// </summary>
        private void EmployeeCardSecondSpecialization()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_EMPLOYEE_CARD_SECOND_SPECIALIZATION", 384, true );
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION);
        }

		private void EmployeeCardRoles()
		{
			TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSpecializations);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverRolesPanel);
            TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_EMPLOYEE_CARD_ROLES", 384, true );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_EMPLOYEE_CARD_ROLES);
		}

		/// <summary>
		/// Switches to logistics through OnButtonLogisticsClicked, lifts the card covers and the
		/// night-time cover, and points at night time; GAME_MODE_NIGHT_SHIFT_CLICKED leads on to
		/// Departments.
		/// </summary>
		private void NightShift()
		{
			TutorialController.Instance.SetPaused(false);
			GameModePanelController.Instance.OnButtonLogisticsClicked();

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverLevels);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSkills);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSpecializations);

			Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowNightTime, objectiveColor);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverNightTime);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowNightTime);

			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_NIGHT_SHIFT", 104, false );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_NIGHT_SHIFT);
		}

		/// <summary>
		/// Lifts the hospital-management department button and card covers plus CoverStaffCard,
		/// then waits for GAME_MODE_HM_DEPARTMENT_CLICKED. Insurance, ambulance, budget and
		/// statistics below repeat this pattern: lift the cover and card cover, show an objective
		/// arrow, and wait for the matching click event.
		/// </summary>
		private void Departments()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowNightTime);

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHMdepartment);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardHMdepartment);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStaffCard);

			Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;

			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHMdepartment, objectiveColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHMdepartment);
			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_DEPARTMENTS", 225, false );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_DEPATMENTS);
		}

		/// <summary>
		/// Runs on the hospital-management click; hides the arrow and waits for next, which moves
		/// on to InsuranceCompany.
		/// </summary>
		private void DepartmentsOpened()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHMdepartment);

			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_DEPARTMENTS_OPENED", 225, true );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_DEPATMENTS_OPENED);
		}

		private void InsuranceCompany()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardInsurance);

			Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowInsurance, objectiveColor);

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverInsurance);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowInsurance);

			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_INSURANCE_COMPANY", 227, false );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_INSURANCE);
		}

		/// <summary>
		/// Runs on GAME_MODE_INSURANCE_CLICKED; hides the arrow and waits for next.
		/// </summary>
		private void InsuranceCompanyOpened()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowInsurance);
			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_INSURANCE_COMPANY_OPENED", 227, true );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_INSURANCE_OPENED);
		}

		private void Ambulances()
		{
			TutorialController.Instance.SetPaused(false);

			Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowAmbulance, objectiveColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowAmbulance);

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverAmbulance);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardAmbulance);

			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_AMBULANCE", 250, true );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_AMBULANCE);
		}

		/// <summary>
		/// Runs on GAME_MODE_AMBULANCE_CLICKED; hides the arrow and waits for next.
		/// </summary>
		private void AmbulanceOpened()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowAmbulance);
			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_AMBULANCE_OPENED", 250, true );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_AMBULANCE_OPENED);
		}

		private void BudgetInfo()
		{
			TutorialController.Instance.SetPaused(false);

			Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowBudget, objectiveColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowBudget);

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverBudget);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardBudget);
			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_BUDGET", 229, false );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_BUDGET);
		}

		/// <summary>
		/// Runs on GAME_MODE_BUDGET_CLICKED; hides the arrow and waits for next.
		/// </summary>
		private void BudgetInfoOpened()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowBudget);
			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_BUDGET_OPENED", 229, true );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_BUDGET_OPENED);
		}

		private void StatisticsInfo()
		{
			TutorialController.Instance.SetPaused(false);

			Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowStatictics, objectiveColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowStatictics);

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStatistics);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardStatistics);
			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_STATISTICS", 231, false );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_STATISTICS);
		}

		/// <summary>
		/// Runs on GAME_MODE_STATICTICS_CLICKED; hides the arrow and waits for next, which leads to
		/// DepartmentHospitalizationInfo.
		/// </summary>
		private void StatisticsInfoOpened()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowStatictics);
			TutorialController.Instance.ShowTextBox( "TUTORIAL_TEXT_STATISTICS_OPENED", 231, true );
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_STATISTICS_OPENED);
		}

        /// <summary>
        /// Lifts the hospital management card and staff card covers before the hospitalization
        /// text.
        /// </summary>
        private void DepartmentHospitalizationInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHospitalManagementCard);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStaffCard);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION_INFO", 396, true);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_DEPARTMENT_HOSPITALIZATION_INFO);
        }
        
        /// <summary>
        /// Points at the general surgery selector and lifts its cover, and shows the events and
        /// objectives hidden since Activate. It leaves the game unpaused, and the state changes
        /// only when the player chooses general surgery in logistics view.
        /// </summary>
        private void BuildDepartmentHospitalization()
        {
            TutorialController.Instance.SetPaused(false);

            Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSwitchToGS, objectiveColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSwitchToGS);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectGS);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.EventsAndObjectives);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUILD_DEPARTMENT_HOSPITALIZATION", 396, false);

            SwitchState(STATE_WAITING_HIDE_ARROW_GS);
        }

        /// <summary>
        /// Reached from either the logistics-switch event or the department-switch event. It forces
        /// floor 1 and shows the mandatory-rooms arrow, then waits for general surgery to become
        /// functional for hospitalization.
        /// </summary>
        private void HideGSArrow()
        {
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSwitchToGS);
            MapEditorController.sm_instance.ForceFloor(1);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowMandatoryRoomsHospitalization);

            SwitchState(STATE_WAITING_DEPARTMENT_HOSPITALIZATION);
        }

		/// <summary>
		/// Switches to game mode at normal speed and starts the 1.0 wait; the patient is spawned
		/// later from ScriptUpdate, not here.
		/// </summary>
		private void SpawnAmbulancePatientWait()
		{
			GameModePanelController.Instance.OnButtonGameClicked();
			GameTimeController.Instance.OnGameSpeedNormal();
			SwitchState(STATE_WAITING_AMBULANCE_PATIENT_WAIT);
		}

		/// <summary>
		/// Checked every frame; once the threshold passes, SpawnAmbulancePatient switches away from
		/// the wait state, so only one patient is spawned.
		/// </summary>
		private void SpawnAmbulancePatientWaitDone()
		{
			if(m_stateData.m_timeInState > 1.0f)
			{
				SpawnAmbulancePatient();
			}
		}

        /// <summary>
        /// Creates the first tutorial patient on the ground floor at a random spawn position, using
        /// the level's first medical condition, so MedicalConditions needs at least one entry. The
        /// patient gets the campaign insurer and is added both to the floor and to m_characters.
        /// Every later first-patient check reads m_characters[0] expecting this patient.
        /// </summary>
        private void SpawnAmbulancePatient()
        {
			MapEditorController.sm_instance.ForceFloor(0);

            GameModePanelController.Instance.OnButtonGameClicked();
			TutorialController.Instance.HideUIElement( TutorialUIElements.ArrowMandatoryRoomsHospitalization);
			TutorialController.Instance.HideUIElement( TutorialUIElements.CoverSelectRadiology );
			TutorialController.Instance.HideUIElement( TutorialUIElements.CoverSelectICU );
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_AMBULANCE_PATIENT", 396, false);
			
			Floor floor = Hospital.Instance.GetGroundFloor();
            Vector2i spawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();

			// Passed to CreateCharacterPatient as it stands; the patient group in
			// UpdateTreatPatients passes 90 instead.
			int generation = 30;

            GLib.Entity patient = LopitalEntityFactory.CreateCharacterPatient( floor, spawnPosition, m_stateData.m_currentLevel.Entry.MedicalConditions[0].Entry, PatientMobility.IMOBILE, generation);
            patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany = Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_MANAGEMENT");

			// mark the patient as a level patient and make it immortal
			patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
			patient.GetComponent<BehaviorPatient>().m_state.m_fromLevelImmortal = true;
			patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;
			
            floor.AddCharacter( patient );
            // Only this patient is given m_fromLevelImmortal; the group patients get m_fromLevel
            // alone.
            m_stateData.m_characters.Add(patient);

            SwitchState(STATE_WAITING_AMBULANCE_PATIENT);
        }

        /// <summary>
        /// Polled each frame. It keeps waiting while the entity is gone or has no
        /// HospitalizationComponent, and moves to the delay state once the hospitalization state is
        /// BeingTransportedBackToRoom.
        /// </summary>
        private void UpdateStateAmbulancePatient()
        {
            Entity character = m_stateData.m_characters[0].GetEntity();

            if(character != null)
            {
                if(character.GetComponent<HospitalizationComponent>() != null)
                {
                    if(character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState ==  HospitalizationState.BeingTransportedBackToRoom)
                    {
						SwitchState(STATE_WAITING_AMBULANCE_PATIENT_DELAY); 
                    }
                }
            }
        }

		/// <summary>
		/// Shows the player-control prompt once m_timeInState passes 6.0. If the timer starts from
		/// zero in this state, 48 frames of 0.125 sum to exactly 6.0, which is not greater, so the
		/// prompt appears on the 49th frame at 6.125.
		/// </summary>
		private void UpdateStateAmbulancePatientSelect()
		{
			if(m_stateData.m_timeInState > 6.0f)
			{
				TutorialController.Instance.SetPaused(false);
				Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
				TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPlayersControl, objectiveColor);
				TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPlayersControl);
				TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_AMBULANCE_PATIENT_SELECT", 384, false);
				TutorialController.Instance.SetPaused(true);
				SwitchState(STATE_WAITING_AMBULANCE_PATIENT_SELECT);
			}
		}

		/// <summary>
		/// Once the first patient's control mode is PlayerControl, it puts up BlockPlayersControl,
		/// hides the arrow and moves to the paused hospital overview; a missing entity means it
		/// keeps waiting.
		/// </summary>
		private void UpdateStateAmbulancePatientSelected()
		{
			Entity character = m_stateData.m_characters[0].GetEntity();
			
			if(character != null)
			{
				if(character.GetComponent<BehaviorPatient>().m_state.m_controlMode == PatientControlMode.PlayerControl)
				{
					TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPlayersControl);
					TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPlayersControl);

					HospitalizationOverView();
				}
			}
		}

		/// <summary>
		/// First of a text-only run advanced by next: hospital overview, observation, observation
		/// info, trauma overview and trauma info, ending in TraumaCenterTask.
		/// </summary>
		private void HospitalizationOverView()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OVERVIEW", 384, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_HOSPITAL_OVERVIEW);
		}

		private void ObservationOverview()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OBSERVATION", 820, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_OBSERVATION_OVERVIEW);
		}

		private void ObservationInfo()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OBSERVATION_INFO", 820, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_OBSERVATION_INFO);
		}

		private void TraumaCenterOverview()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_OVERVIEW", 814, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_TRAUMA_CENTER_OVERVIEW);
		}

		private void TraumaCenterInfo()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_INFO", 814, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_TRAUMA_CENTER_INFO);
		}

		/// <summary>
		/// Leaves the game unpaused at normal speed for the task. ScriptUpdate lifts the diagnosis
		/// block once the patient is in bed, and PATIENT_DIAGNOSIS_SELECTED moves on to
		/// DepartmentHospitalization.
		/// </summary>
		private void TraumaCenterTask()
		{
			TutorialController.Instance.SetPaused(false);
			GameTimeController.Instance.OnGameSpeedNormal();
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_TASK", 384, false);
			SwitchState(STATE_TRAUMA_CENTER_TASK);
		}

		/// <summary>
		/// Starts the next text-only run: department, normal, high and ICU hospitalization, then
		/// ChangeDepartment.
		/// </summary>
		private void DepartmentHospitalization()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION", 384, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_DEPARTMENT_HOSPITALIZATION);
		}

		private void NormalHospitalization()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NORMAL_HOSPITALIZATION", 836, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_NORMAL_HOSPITALIZATION);
		}

		private void HighHospitalization()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIGH_HOSPITALIZATION", 838, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_HIGH_HOSPITALIZATION);
		}

		private void IcuHospitalizationInfo()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_ICU_HOSPITALIZATION", 826, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_ICU_HOSPITALIZATION);
		}

		/// <summary>
		/// Lifts BlockChangeDepartment and points at the change-department control. A
		/// PATIENT_CHANGED_DEPARTMENT event with general surgery or ICU as the target continues the
		/// flow; any other department leaves the state unchanged.
		/// </summary>
		private void ChangeDepartment()
		{
			TutorialController.Instance.SetPaused(false);

            Color objectiveColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;

			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockChangeDepartment);
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowChangeDepartment, objectiveColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowChangeDepartment);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CHANGE_DEPARTMENT", 384, false);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_CHANGE_DEPARTMENT);
		}

		/// <summary>
		/// Not paused, because the flow now waits for the patient to reach a bed;
		/// ChangeDepartmentWait polls for that.
		/// </summary>
		private void ChangeDepartmentWaitText()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowChangeDepartment);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CHANGE_DEPARTMENT_WAIT", 384, false);
			SwitchState(STATE_CHANGE_DEPARTMENT_WAIT);
		}

		/// <summary>
		/// Moves to DoctorsRounds once the first patient's hospitalization state is InBed; a
		/// missing entity or component means keep waiting.
		/// </summary>
		private void ChangeDepartmentWait()
		{
			Entity patient = m_stateData.m_characters[0].GetEntity();

			if(patient != null)
			{
				if(patient.GetComponent<HospitalizationComponent>() != null)
				{
					if(patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.InBed)
					{
						DoctorsRounds();
					}
				}
			}
		}

		/// <summary>
		/// Shows the schedules panel, hidden since Activate, with an info arrow; the arrow stays
		/// through the nurses texts and Death hides it.
		/// </summary>
		private void DoctorsRounds()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowUIElement( TutorialUIElements.Schedules );

			Color infoColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSchedule, infoColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSchedule);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DOCTORS_ROUNDS", 384, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_DOCTORS_ROUNDS);
		}

		private void NursesCheckUps()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NURSES_CHECKUPS", 384, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_NURSES_CHECKUPS);
		}

		private void MedicineLunch()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NURSES_MEDICINE_LUNCH", 384, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_NURSES_MEDICINE_LUNCH);
		}

		private void Death()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSchedule);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEATH", 384, true);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_DEATH);
		}

		/// <summary>
		/// Lifts the player-control and send-home blocks, adds one ObjectiveStabilizePatient for
		/// the first patient and leaves the game unpaused; UpdateTreatPatientCheck decides success
		/// or failure from here.
		/// </summary>
		private void TreatOneAmbulacePaitent()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPlayersControl);
			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockSendHomeButton);

			m_stateData.m_objectives.Add(new ObjectiveStabilizePatient(m_stateData.m_characters[0].GetEntity()));

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSchedule);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT", 384, false);
			SwitchState(STATE_WAITING_TREAT_PATIENT);
		}

        /// <summary>
        /// On success it clears the objectives, drops the first patient from m_characters when its
        /// entity still exists, and spawns the group. Otherwise death is checked before sent-away.
        /// Either failure clears the objectives, removes the patient and shows a failure text in
        /// STATE_WAITING_TREAT_PATIENT_FAILED, and the return after the death branch keeps the
        /// sent-away branch from also running that frame.
        /// </summary>
        private void UpdateTreatPatientCheck()
        {
            if(ObjectivesComplete())
            {
                if(m_stateData.m_state == STATE_WAITING_TREAT_PATIENT &&
                   ObjectivesComplete())
                {
                    m_stateData.m_objectives.Clear();

					// If the entity is already gone, its pointer stays in the list;
					// CheckDeadPatients and CheckSentAwayPatients skip null entities, so it cannot
					// fail the group.
					if( m_stateData.m_characters[0].GetEntity() != null )
					{
                        // Once the first patient is removed, the group death and sent-away checks
                        // no longer see it.
                        m_stateData.m_characters.Remove(m_stateData.m_characters[0].GetEntity());
					}

                    UpdateTreatPatients();
                }
            }
            else
            {
                if(m_stateData.m_characters[0].GetEntity() != null)
                {
                    if(m_stateData.m_characters[0].GetEntity().GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
                    {
                        TutorialController.Instance.SetPaused(false);

                        m_stateData.m_objectives.Clear();
					
                        m_stateData.m_characters.Remove(m_stateData.m_characters[0].GetEntity());

                        TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT_DEAD", 384, true);
                        TutorialController.Instance.SetPaused(true);
                        SwitchState(STATE_WAITING_TREAT_PATIENT_FAILED);
                        return;
                    }
                }

                // Only reached when the patient is not dead, so a patient that is both dead and
                // sent away gets the death text.
                if(m_stateData.m_characters[0].GetEntity() != null)
                {
                    if(m_stateData.m_characters[0].GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway)
                    {
                        TutorialController.Instance.SetPaused(false);

                        m_stateData.m_objectives.Clear();

                        m_stateData.m_characters.Remove(m_stateData.m_characters[0].GetEntity());    

                        TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT_SENT_AWAY", 384, true);
                        TutorialController.Instance.SetPaused(true);
                        SwitchState(STATE_WAITING_TREAT_PATIENT_FAILED);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns PatientCount patients from the level entry, with patient i using
        /// MedicalConditions[i], so the level needs at least PatientCount conditions. For example,
        /// PatientCount 3 uses conditions 0, 1 and 2, where condition 0 is the one the first
        /// patient had. Each patient gets the campaign insurer and its own
        /// ObjectiveStabilizePatient. With PatientCount 0 no patient or objective is added.
        /// </summary>
        private void UpdateTreatPatients()
        {
            TutorialController.Instance.SetPaused(false);

            GameModePanelController.Instance.OnButtonGameClicked();
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStaffCard);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENTS", 396, false);

            Floor floor = Hospital.Instance.GetGroundFloor();

            for(int i = 0; i < m_stateData.m_currentLevel.Entry.PatientCount; i++)
            {
                Vector2i spawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();
                // Differs from the 30 given to the first patient.
                int generation = 90;
                GLib.Entity patient = LopitalEntityFactory.CreateCharacterPatient( floor, spawnPosition, m_stateData.m_currentLevel.Entry.MedicalConditions[i].Entry, PatientMobility.IMOBILE, generation);
                patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany = Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_MANAGEMENT");
                patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
                patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;
                
                floor.AddCharacter( patient );
                m_stateData.m_characters.Add( patient );

                m_stateData.m_objectives.Add(new ObjectiveStabilizePatient(patient));
            }

            // Entered unpaused; UpdateTreatPatientsCheck runs every frame from here on.
            SwitchState(STATE_WAITING_TREAT_MORE_PATIENTS);
        }

        /// <summary>
        /// Success needs ObjectivesComplete. Otherwise one dead patient anywhere in m_characters
        /// fails the group before sent-away is checked, so when both happen the death text wins.
        /// Both failures clear the objectives but keep the patients in the list.
        /// </summary>
        private void UpdateTreatPatientsCheck()
        {
            if(ObjectivesComplete())
            {
                if(m_stateData.m_state == STATE_WAITING_TREAT_MORE_PATIENTS &&
                   ObjectivesComplete())
				{
					m_stateData.m_objectives.Clear();

                    Finished();
                }
            }
            else if (CheckDeadPatients())
            {
                TutorialController.Instance.SetPaused(false);

                m_stateData.m_objectives.Clear();

                TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENTS_ONE_DEAD", 384, true);
                TutorialController.Instance.SetPaused(true);
                SwitchState(STATE_WAITING_TREAT_PATIENTS_FAILED);
            }
            else if (CheckSentAwayPatients())
            {
                TutorialController.Instance.SetPaused(false);

                m_stateData.m_objectives.Clear();
                    
                TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENTS_ONE_SENT_AWAY", 384, true);
                TutorialController.Instance.SetPaused(true);
                SwitchState(STATE_WAITING_TREAT_PATIENTS_FAILED);
            }
        }

        /// <summary>
        /// Returns true at the first entity whose BehaviorPatient has m_deathTriggered; null
        /// entities are skipped, and an empty list returns false.
        /// </summary>
        private bool CheckDeadPatients()
        {
            foreach(GLib.EntityIDPointer<GLib.Entity> character in m_stateData.m_characters)
            {
                if(character.GetEntity() != null)
                {
                    if(character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as CheckDeadPatients, testing m_sentAway instead.
        /// </summary>
        private bool CheckSentAwayPatients()
        {
            foreach(GLib.EntityIDPointer<GLib.Entity> character in m_stateData.m_characters)
            {
                if(character.GetEntity() != null)
                {
                    if(character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

		/// <summary>
		/// Reached on success or after a group failure text; both routes unlock ACHIEVEMENT_LEVEL_3
		/// and mark LEVEL_TUTORIAL_03 finished in the profile before the end text, and the next
		/// click after it calls EndTutorial.
		/// </summary>
		private void Finished()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITALIZATION_END", 384, true);
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_3"));
			PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_03"));
			SwitchState(STATE_WAITING_TUTORIAL_FINISHED);
		}

		/// <summary>
		/// Destroys the in-game menu and loads the title_screen scene; LoadScene without a mode
		/// argument uses single mode, which replaces the current scene.
		/// </summary>
		private void EndTutorial()
		{
			InGameMenuController.Instance.Destroy();
			UnityEngine.SceneManagement.SceneManager.LoadScene("title_screen");
		}

        /// <summary>
        /// After Activate no step here switches to STATE_IDLE, so within this flow this returns
        /// false.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// Each case acts only in its matching waiting state, so the same event in any other state
        /// is ignored. TUTORIAL_CLICKED_NEXT has no state guard here because SelectNextStep does
        /// its own matching.
        /// </summary>
        public override void OnGlobalEvent(GlobalEvent globalEvent)
        {
            switch(globalEvent.m_eventType)
            {
				case GlobalEventType.GAME_MODE_HM_DEPARTMENT_CLICKED:
				{
					if(m_stateData.m_state == STATE_WAITING_DEPATMENTS)
					{
						DepartmentsOpened();
					}
				}
				break;
				case GlobalEventType.GAME_MODE_INSURANCE_CLICKED:
				{
					if(m_stateData.m_state == STATE_WAITING_INSURANCE)
					{
						InsuranceCompanyOpened();
					}
				}
				break;
				case GlobalEventType.GAME_MODE_AMBULANCE_CLICKED:
				{
					if(m_stateData.m_state == STATE_WAITING_AMBULANCE)
					{
						AmbulanceOpened();
					}
				}
				break;
				case GlobalEventType.GAME_MODE_BUDGET_CLICKED:
				{
					if(m_stateData.m_state == STATE_WAITING_BUDGET)
					{
						BudgetInfoOpened();
					}
				}
				break;
				case GlobalEventType.GAME_MODE_STATICTICS_CLICKED:
				{
					if(m_stateData.m_state == STATE_WAITING_STATISTICS)
					{
						StatisticsInfoOpened();
					}
				}
				break;
                // Doctor, lab specialist and nurse selections all lead to EmployeeCardLevels, so
                // selecting any of these staff types moves the step on.
                case GlobalEventType.CHARACTER_SELECTED_DOCTOR:
                {
                    if(m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD)
                    {
                        EmployeeCardLevels();
                    }
                }
                break;
                case GlobalEventType.CHARACTER_SELECTED_LAB_SPECIALIST:
                {
                    if(m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD)
                    {
                        EmployeeCardLevels();
                    }
                }
                break;
                case GlobalEventType.CHARACTER_SELECTED_NURSE:
                {
                    if(m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD)
                    {
                        EmployeeCardLevels();
                    }
                }
                break;
                case GlobalEventType.GAME_MODE_ADD_DOCTOR_CLICKED:
                {
                    if(m_stateData.m_state == STATE_WAITING_HIRING)
                    {
                        HiringSelected();
                    }
                }
                break;
                // Serves two states: the department card step, and the GS arrow step when the
                // event names general surgery.
                case GlobalEventType.GAME_MODE_SWITCHED_LOGISTICS:
                {
                    if(m_stateData.m_state == STATE_WAITING_DEPARTMENT_CARD_OPEN)
                    {
                        DepartmentCardInfo();
                    }

                    // Together with the department-switch case below, this covers both orders:
                    // switching to logistics with surgery already chosen, or choosing surgery
                    // while already in logistics view.
                    if((m_stateData.m_state == STATE_WAITING_HIDE_ARROW_GS) && (globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT")))
                    {
                        HideGSArrow();
                    }
                }
                break;
                case GlobalEventType.GAME_MODE_DEPARTMENT_SWITCHED:
                {
                    if(m_stateData.m_state == STATE_WAITING_HIDE_ARROW_GS && globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT"))
					{
						// The view mode check means choosing surgery outside logistics view does
						// not finish the step; the logistics switch above then completes it.
						if (ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
						{
							HideGSArrow();
						}
                    }
                }
                break;
                case GlobalEventType.GAME_MODE_DEPARTMENT_CARD_OPENED:
                {
                    if(m_stateData.m_state == STATE_WAITING_DEPARTMENT_CARD_OPEN)
                    {
                        DepartmentCardInfo();
                    }
                }
                break;
                case GlobalEventType.FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT:
                {
					// Only general surgery becoming functional for hospitalization counts; the
					// same event for another department does not start the patient wait.
					if((m_stateData.m_state == STATE_WAITING_DEPARTMENT_HOSPITALIZATION) && (globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT")))
                    {
                        SpawnAmbulancePatientWait();
                    }
                }
                break;
                case GlobalEventType.PATIENT_DIAGNOSIS_SELECTED:
                {
                    if(m_stateData.m_state == STATE_TRAUMA_CENTER_TASK)
                    {
                        DepartmentHospitalization();
                    }
                }
                break;
				case GlobalEventType.GAME_MODE_NIGHT_SHIFT_CLICKED:
				{
					if(m_stateData.m_state == STATE_WAITING_NIGHT_SHIFT)
					{
						Departments();
					}
				}
				break;
				case GlobalEventType.PATIENT_CHANGED_DEPARTMENT:
				{
					if(m_stateData.m_state == STATE_CHANGE_DEPARTMENT)
					{
						// True when the target is general surgery or ICU, the two departments that
						// Activate unlocked for both Unlock and hospitalization.
						bool leaveTransition = ((globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT")) ||
												(globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU")));

						if( leaveTransition )
						{
							ChangeDepartmentWaitText();
						}
					}
				}
				break;
                case GlobalEventType.TUTORIAL_CLICKED_NEXT:
                    SelectNextStep();
                break;
            }
        }
	}
}
