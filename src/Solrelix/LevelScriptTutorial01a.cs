/*
 * Continues the tutorial series with a short sequence of text boxes shown over a partly blocked
 * interface. Activate hides the time, mode and events panels, shows blocks and department covers,
 * leaves only the campaign insurer visible, pauses and waits for the player to select a patient.
 * That selection runs OpenCard, and from there each Next click advances one step until
 * StartNextTutorial requests the following tutorial level and goes idle.
 */
using UnityEngine;

namespace Solrelix
{
	public class LevelScriptTutorial01a : GlobalScript
	{
		private const string STATE_IDLE							= "IDLE";
		private const string STATE_WAITING_OPEN_CARD			= "WAITING_OPEN_CARD";
		private const string STATE_WAITING_COMPLICATED_CASE		= "WAITING_COMPLICATED_CASE";
		private const string STATE_WAITING_MISSING_STUFF		= "WAITING_MISSING_STUFF";
		private const string STATE_WAITING_TOOLTIP				= "WAITING_TOOLTIP";
		private const string STATE_WAITING_FIX_SCENARIO			= "WAITING_FIX_SCENARIO";

		public LevelScriptTutorial01a()
		{
		}
		
		public override void Activate() 
		{
			// Passed false, unlike the later text boxes, matching that this first step advances on
			// a patient selection rather than a Next click.
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_OPEN_CARD", 384, false, string.Empty);
			TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameTimePanel);		
			TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);
			TutorialController.Instance.HideUIElement(TutorialUIElements.EventsAndObjectives);	
			// Unlike LevelScriptTutorial01, Activate here does not cover the patient card panels,
			// patient control or walls configuration; only these blocks and covers are shown.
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
			
			SwitchState(STATE_WAITING_OPEN_CARD);
		}
		
		public override void ScriptUpdate(float deltaTime) 
		{
			// Update time in state
			m_stateData.m_timeInState += deltaTime;
		}
		
		/// <summary>
		/// WAITING_OPEN_CARD has no branch, so Next clicks do nothing until a patient is selected.
		/// </summary>
		private void SelectNextStep()
		{
			if (m_stateData.m_state == STATE_WAITING_COMPLICATED_CASE)
			{
				MissingStuff();
			}
			else if (m_stateData.m_state == STATE_WAITING_MISSING_STUFF)
			{
				Tooltip();
			}
			else if (m_stateData.m_state == STATE_WAITING_TOOLTIP)
			{
				FixScenario();
			}
			else if (m_stateData.m_state == STATE_WAITING_FIX_SCENARIO)
			{
				StartNextTutorial();
			}
		}
		
		private void OpenCard()
		{
			// Each step unpauses only around showing its text box and pauses again, so the game
			// stays paused between clicks.
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_COMPLICATED_CASE", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_COMPLICATED_CASE);
		}

		private void MissingStuff()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_MISSING_STUFF", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_MISSING_STUFF);
		}
		
		private void Tooltip()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TOOLTIP", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_TOOLTIP);
		}
		
		private void FixScenario()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_FIX_MISSING_STUFF", 384, true, string.Empty);
			// Player control and the send-home button are unblocked only in this last text step;
			// BlockSendHomeButtonEmployee stays shown.
			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPlayersControl);
			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockSendHomeButton);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_FIX_SCENARIO);
		}
		
		private void StartNextTutorial()
		{
			// The load is only requested; switching to IDLE makes IsIdle true and leaves
			// SelectNextStep without a matching branch, so further Next clicks do nothing.
			MapEditorController.sm_instance.RequestLevelLoad(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_01b"));
			SwitchState(STATE_IDLE);
		}

		
		private void UpdateStateWaiting()
		{
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
		public override void OnGlobalEvent(GlobalEvent globalEvent) 
		{
			switch (globalEvent.m_eventType)
			{
			case GlobalEventType.CHARACTER_SELECTED_PATIENT:
				// A patient selection in any later state is ignored, so OpenCard runs at most
				// once.
				if (m_stateData.m_state == STATE_WAITING_OPEN_CARD)
				{
					OpenCard();
				}
				break;
			case GlobalEventType.TUTORIAL_CLICKED_NEXT:
				SelectNextStep();
				break;
			}
		}
	}
}
