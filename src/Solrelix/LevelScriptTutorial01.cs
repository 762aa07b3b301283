/*
 * Drives the first diagnosing tutorial as a linear state machine that hides most of the interface
 * at start and then reveals it one panel at a time. Activate covers and blocks UI elements, leaves
 * only the campaign insurer visible, pauses and waits on the introduction. Each step method shows
 * one text box, adjusts covers, arrows and blocks, and switches to the state that names what it
 * now waits for. Some states advance on TUTORIAL_CLICKED_NEXT through SelectNextStep, others only
 * on a gameplay event handled in OnGlobalEvent, and the last step requests the next tutorial level
 * and goes idle.
 */
using UnityEngine;

namespace Solrelix
{
	public class LevelScriptTutorial01 : GlobalScript
	{
		private const string STATE_IDLE							= "IDLE";
		private const string STATE_WAITING_INTRODUCTION			= "WAITING_INTRODUCTION";
		/// <summary>
		/// The value differs in word order from the constant's name; only the string value is
		/// compared, so it just has to stay unique among these states.
		/// </summary>
		private const string STATE_WAITING_WELCOME				= "WELCOME_WAITING";
		private const string STATE_WAITING_ZOOM_IN				= "WAITING_ZOOM_IN";
		private const string STATE_WAITING_WALL_CONFIGURATION	= "WAITING_WALL_CONFIGURATION";
		private const string STATE_WAITING_SELECT_PATIENT		= "STATE_WAITING_SELECT_PATIENT";
		private const string STATE_WAITING_PATIENT_CARD			= "WAITING_PATIENT_CARD";
		private const string STATE_WAITING_LAST_SELECTED		= "WAITING_LAST_SELECTED";
		private const string STATE_WAITING_PORTRAIT				= "WAITING_PORTRAIT";
		private const string STATE_WAITING_PATIENTS_CONTROL		= "WAITING_PATIENTS_CONTROL";
		private const string STATE_WAITING_NEEDS_PANEL			= "WAITING_NEEDS_PANEL";
		private const string STATE_WAITING_DIAGNOSES			= "WAITING_DIAGNOSES";
		private const string STATE_WAITING_SYMPTOMS				= "WAITING_SYMPTOMS";
		private const string STATE_WAITING_EXAMINATIONS			= "WAITING_EXAMINATIONS";
		private const string STATE_WAITING_PATIENT_DIAGNOSED	= "WAITING_PATIENT_DIAGNOSED";
		private const string STATE_WAITING_TREATMENTS			= "WAITING_TREATMENTS";
		private const string STATE_WAITING_GOOD_JOB				= "WAITING_GOOD_JOB";
		private const string STATE_WAITING_CONTINUE				= "WAITING_CONTINUE";
		
		public LevelScriptTutorial01()
		{
		}
		
		public override void Activate() 
		{
			// The third ShowTextBox argument is true in every step that advances on a Next click
			// and false in the steps that wait for a gameplay event such as zooming in or
			// selecting a patient.
			TutorialController.Instance.ShowTextBox("TUTORIAL_DIAGNOSING_INTRODUCTION", 384, true, string.Empty);
			TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameTimePanel);		
			TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);
			TutorialController.Instance.HideUIElement(TutorialUIElements.EventsAndObjectives);	
			// Every patient card panel starts covered; the steps from NeedsPanel onward uncover
			// one panel each and cover the previous one again, e.g. Diagnoses re-covers Needs and
			// Symptoms re-covers Diagnoses.
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardNeeds);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardDiagnoses);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardSymptoms);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardExaminations);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardTreatments);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientControl);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverWallsConfiguration);
			// These blocks are removed only later: BlockPatientCardDiagnoses in PatientDiagnosed,
			// BlockPlayersControl and BlockSendHomeButton in Continue, while no step in this
			// script hides BlockSendHomeButtonEmployee.
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPlayersControl);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockSendHomeButton);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockSendHomeButtonEmployee);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverHMdepartment);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverInsurance);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverMainPanelCategories);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartment);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectEmergency);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectRadiology);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectICU);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectGS);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartmentRest);			

			// Disable all insurance companies apart from Campaign one
			InsuranceManager.Instance.HideAllInsuranceCompanies();
			// Hiding all companies and then unhiding one leaves the campaign insurer as the only
			// visible company.
			InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN"));
			
			TutorialController.Instance.SetPaused(true);
			
			SwitchState(STATE_WAITING_INTRODUCTION);
		}
		
		public override void ScriptUpdate(float deltaTime) 
		{
			// Update time in state
			m_stateData.m_timeInState += deltaTime;
		}
		
		/// <summary>
		/// States with no branch here (ZOOM_IN, WALL_CONFIGURATION, SELECT_PATIENT, EXAMINATIONS,
		/// PATIENT_DIAGNOSED, IDLE) ignore Next clicks and wait for their event in OnGlobalEvent.
		/// </summary>
		private void SelectNextStep()
		{
			if (m_stateData.m_state == STATE_WAITING_INTRODUCTION)
			{
				Welcome();
			}
			else if (m_stateData.m_state == STATE_WAITING_WELCOME)
			{
				ZoomIn();
			}
			else if (m_stateData.m_state == STATE_WAITING_PATIENT_CARD)
			{
				LastSelected();
			}
			else if (m_stateData.m_state == STATE_WAITING_LAST_SELECTED)
			{
				Portrait();
			}
			else if (m_stateData.m_state == STATE_WAITING_PORTRAIT)
			{
				PatientsControl();
			}
			else if (m_stateData.m_state == STATE_WAITING_PATIENTS_CONTROL)
			{
				NeedsPanel();
			}
			else if (m_stateData.m_state == STATE_WAITING_NEEDS_PANEL)
			{
				Diagnoses();
			}
			else if (m_stateData.m_state == STATE_WAITING_DIAGNOSES)
			{
				Symptoms();
			}
			else if (m_stateData.m_state == STATE_WAITING_SYMPTOMS)
			{
				Examinations();
			}
			else if (m_stateData.m_state == STATE_WAITING_TREATMENTS)
			{
				// WAITING_TREATMENTS can also be left by PATIENT_TREATMENT_SELECTED; whichever
				// arrives first moves the state to WAITING_GOOD_JOB, so the other no longer
				// matches.
				GoodJob();
			}
			else if (m_stateData.m_state == STATE_WAITING_GOOD_JOB)
			{
				Continue();
			}
			else if (m_stateData.m_state == STATE_WAITING_CONTINUE)
			{
				StartNextTutorial();
			}
		}
		
		private void Welcome()
		{	
			// Steps up to Symptoms unpause only around showing their text box and pause again, so
			// the game stays paused while the player reads.
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WELCOME", 384, true, string.Empty);TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_WELCOME);
		}

		private void ZoomIn()
		{
			// Floor 0 is forced here before asking the player to zoom in, and again in
			// WallsConfiguration.
			MapEditorController.sm_instance.ForceFloor(0);
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_ZOOM_IN", 384, false, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_ZOOM_IN);
		}

		private void WallsConfiguration()
		{
			MapEditorController.sm_instance.ForceFloor(0);
			Color color = UISettings.Instance.TUTORIAL_COLOR_INFO;
			// The arrow colour is set before the arrow is shown; each arrow shown in one step is
			// hidden by the following step.
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowWallsConfiguration, color);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowWallsConfiguration);
			// Uncovering the walls configuration control lets the player click it, which raises
			// GAME_MODE_WALLS_CONFIGURATION_CLICKED and advances to SelectPatient.
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverWallsConfiguration);

			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WALL_CONFIGURATION", 42, false, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_WALL_CONFIGURATION);
		}

		private void SelectPatient()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowWallsConfiguration);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_SELECT_PATIENT", 384, false, string.Empty);
			TutorialController.Instance.SetPaused(true);
			// Selecting a patient now raises CHARACTER_SELECTED_PATIENT, which runs PatientCard;
			// the handler does not check which patient was chosen.
			SwitchState(STATE_WAITING_SELECT_PATIENT);
		}

		private void PatientCard()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PATIENT_CARD", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_PATIENT_CARD);
		}

		private void LastSelected()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_LAST_SELECTED", 384, true, string.Empty);
			Color color = UISettings.Instance.TUTORIAL_COLOR_INFO;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowLastSelected, color);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowLastSelected);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_LAST_SELECTED);
		}

		private void Portrait()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowLastSelected);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PORTRAIT", 384, true, string.Empty);
			Color color = UISettings.Instance.TUTORIAL_COLOR_INFO;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPortrait, color);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPortrait);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_PORTRAIT);
		}

		private void PatientsControl()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPortrait);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PATIENTS_CONTROL", 161, true, string.Empty);
			Color color = UISettings.Instance.TUTORIAL_COLOR_INFO;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPlayersControl, color);
			// Patient control is uncovered only for this step; NeedsPanel covers it again and
			// hides its arrow.
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientControl);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPlayersControl);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_PATIENTS_CONTROL);
		}
		
		private void NeedsPanel()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientControl);
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPlayersControl);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NEEDS_PANEL", 384, true, string.Empty);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardNeeds);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_NEEDS_PANEL);
		}
		
		private void Diagnoses()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardNeeds);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DIAGNOSES", 384, true, string.Empty);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardDiagnoses);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_DIAGNOSES);
		}
		
		private void Symptoms()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardDiagnoses);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_SYMPTOMS", 384, true, string.Empty);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardSymptoms);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_SYMPTOMS);
		}
		
		private void Examinations()
		{
			// SetPaused(true) is not called in this method, and none of the remaining steps touch
			// the pause flag, so from here on the game runs unpaused while the player examines the
			// patient.
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardSymptoms);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EXAMINATIONS", 384, false, string.Empty);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardExaminations);
			// Only PATIENT_DIAGNOSES_DISCOVERED leaves this state; SelectNextStep has no branch
			// for it.
			SwitchState(STATE_WAITING_EXAMINATIONS);
		}
		
		private void PatientDiagnosed()
		{
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardExaminations);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PATIENT_DIAGNOSED", 384, false, string.Empty);
			// The diagnoses panel is uncovered and unblocked together so a diagnosis can be
			// picked, which raises PATIENT_DIAGNOSIS_SELECTED and leads to Treatment.
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardDiagnoses);
			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
			SwitchState(STATE_WAITING_PATIENT_DIAGNOSED);
		}
		
		private void Treatment()
		{
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREATMENTS", 384, false, string.Empty);
			// Choosing a treatment raises PATIENT_TREATMENT_SELECTED, which moves on to GoodJob.
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardTreatments);
			SwitchState(STATE_WAITING_TREATMENTS);
		}
		
		private void GoodJob()
		{
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_GOOD_JOB", 384, true, string.Empty);
			SwitchState(STATE_WAITING_GOOD_JOB);
		}
		
		private void Continue()
		{
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CONTINUE", 384, true, string.Empty);
			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPlayersControl);
			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockSendHomeButton);
			SwitchState(STATE_WAITING_CONTINUE);
		}
		
		private void StartNextTutorial()
		{
			// Loading the next tutorial level is only requested here; switching to IDLE right
			// after makes IsIdle report true and leaves no branch in SelectNextStep.
			MapEditorController.sm_instance.RequestLevelLoad(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_01a"));
			SwitchState(STATE_IDLE);
		}
        
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

		public override void OnGlobalEvent(GlobalEvent globalEvent) 
		{
			switch (globalEvent.m_eventType)
			{
			// Every gameplay case acts only when the current state is the one waiting for it, so
			// an event arriving early or repeated later changes nothing.
			case GlobalEventType.GAME_ZOOMED_IN:
				if (m_stateData.m_state == STATE_WAITING_ZOOM_IN)
				{
					WallsConfiguration();
				}
				break;
			case GlobalEventType.GAME_MODE_WALLS_CONFIGURATION_CLICKED:
				if (m_stateData.m_state == STATE_WAITING_WALL_CONFIGURATION)
				{
					SelectPatient();
				}
				break;
			case GlobalEventType.CHARACTER_SELECTED_PATIENT:
				if (m_stateData.m_state == STATE_WAITING_SELECT_PATIENT)
				{
					PatientCard();
				}
				break;

			case GlobalEventType.PATIENT_DIAGNOSES_DISCOVERED:
				if (m_stateData.m_state == STATE_WAITING_EXAMINATIONS)
				{
					PatientDiagnosed();
				}
				break;
			// These mode-switch and examination events leave the state unchanged.
			case GlobalEventType.GAME_MODE_SWITCHED_GAME:
				break;
			case GlobalEventType.GAME_MODE_SWITCHED_BUILDING:
				break;
			case GlobalEventType.GAME_MODE_SWITCHED_LOGISTICS:
				break;
			case GlobalEventType.PATIENT_EXAMINATION_SELECTED:
				break;
				
			case GlobalEventType.PATIENT_TREATMENT_SELECTED:
				if (m_stateData.m_state == STATE_WAITING_TREATMENTS)
				{
					GoodJob();
				}
				break;
				
			case GlobalEventType.PATIENT_DIAGNOSIS_SELECTED:
				if (m_stateData.m_state == STATE_WAITING_PATIENT_DIAGNOSED)
				{
					Treatment();
				}
				break;
			case GlobalEventType.TUTORIAL_CLICKED_NEXT:
				SelectNextStep();
				break;
			}
		}
	}
}
