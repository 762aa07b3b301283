/*
 * Runs a challenge campaign level as a small state machine driven by global events. Activate reads
 * the current level from the player profile and leaves one challenge insurer contracted. It forces
 * department locks and reopens only the level's department plus radiology, ICU and emergency, adds
 * a treated-percentage objective, pauses and waits on the intro text. A Next click starts play,
 * and from then on each day-start check compares results with the level's PercentageToKeep and
 * moves to WAITING_FINISH on success or failure. A final Next click clears the objectives, and the
 * state is kept in the inherited m_stateData.
 */
using UnityEngine;

namespace Solrelix
{
	public class LevelScriptChallenge : GlobalScript
	{
		/// <summary>
		/// State values are compared with string equality against m_stateData.m_state, so each
		/// value must differ from the others.
		/// </summary>
		private const string STATE_IDLE							= "IDLE";
		private const string STATE_WAITING_WELCOME				= "WAITING_WELCOME";
		private const string STATE_WAITING_START_GAME			= "WAITING_START_GAME";
		private const string STATE_WAITING_FINISH				= "WAITING_FINISH";
	
		public LevelScriptChallenge()
		{
		}
		
		public override void Activate() 
		{
			// Cached because later steps read the level entry (PercentageToKeep, DepartmentType,
			// AchievementToUnlock, m_id) from m_stateData rather than from the profile.
			m_stateData.m_currentLevel = PlayerProfile.Instance.m_currentLevel;
			TutorialController.Instance.ShowTextBox("CHALLENGE_LEVEL_INTRO", 384, true, m_stateData.m_currentLevel.Entry.PercentageToKeep.ToString());
            // Disable all insurance companies apart from Campaign ambulance one
            InsuranceManager.Instance.HideAllInsuranceCompanies();
            // Ending all contracts before contracting the challenge insurer leaves it as the only
            // contracted company; it stays hidden until StartGame unhides it.
            InsuranceManager.Instance.UnContractInsuranceCompanies();
            InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CHALLENGE"));
			//
			// With the insurance blocked all departments are open
			// ... so lets unblock those which are not needed and unlock with hospitalization needed departments
			foreach (Solrelix.Department dep in Hospital.Instance.m_departments)
			{
				// Locks are forced on every department first, so the unlocks below decide which
				// departments open.
				dep.DEBUG_ForceLocks();
			}
			//  ... mmmhhh, we need to unblock this one
			var type = Database.Instance.GetEntry<GameDBDepartment>(m_stateData.m_currentLevel.Entry.DepartmentType);
			var department = MapScriptInterface.Instance.GetDepartmentOfType(type);
			department.Unlock();
			department.UnlockHospitalization();
			//  ... and this one
			type = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
			department = MapScriptInterface.Instance.GetDepartmentOfType(type);
			// Radiology is unlocked without hospitalization, unlike the level's department, ICU
			// and emergency.
			department.Unlock();
			//  ... and AS WELLAS ICU
			type = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
			department = MapScriptInterface.Instance.GetDepartmentOfType(type);
			department.Unlock();
			department.UnlockHospitalization();
			// AS WELL AS ER
			type = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
			department = MapScriptInterface.Instance.GetDepartmentOfType(type);
			department.Unlock();
			department.UnlockHospitalization();
			
			
			m_stateData.m_objectives.Add(new ObjectiveTreatPatientsPercentage(m_stateData.m_currentLevel.Entry.PercentageToKeep, 10));

			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockBankMoney);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingAmbulanceChallenge);

			TutorialController.Instance.SetPaused(true);
			
			SwitchState(STATE_WAITING_WELCOME);
		}
		
		public override void ScriptUpdate(float deltaTime) 
		{
			m_stateData.m_timeInState += deltaTime;
		}
		
		private void SelectNextStep()
		{
			// These are two separate ifs, but StartGame moves the state to WAITING_START_GAME, so
			// one click runs at most one branch.
			if (m_stateData.m_state == STATE_WAITING_WELCOME)
			{
				StartGame();
			}
			if (m_stateData.m_state == STATE_WAITING_FINISH)
			{
				FinishLevel();
			}
		}
		
		private void StartGame()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingInsurance);
			TutorialController.Instance.HideTextBox();
			InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CHALLENGE"));
			SwitchState(STATE_WAITING_START_GAME);
		}
		
		private void CheckObjective()
		{
			if (ObjectivesComplete())
			{
				// The outro text receives the localized name of the level's achievement as its
				// argument.
				TutorialController.Instance.ShowTextBox("CHALLENGE_LEVEL_OUTRO", 384, true, StringTable.GetInstance().GetLocalizedText(m_stateData.m_currentLevel.Entry.AchievementToUnlock));
                AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>(m_stateData.m_currentLevel.Entry.AchievementToUnlock));
                PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>(m_stateData.m_currentLevel.m_id));
				SwitchState(STATE_WAITING_FINISH);
			}
			// Checked independently of the success branch: with PercentageToKeep 80 and a daily
			// treated percentage of 75, the fail text shows and the state becomes WAITING_FINISH
			// without FinishCampaignLevel being called.
			if (Hospital.Instance.m_state.m_dailyStatistics.m_treatedPercentage < m_stateData.m_currentLevel.Entry.PercentageToKeep)
			{
				TutorialController.Instance.ShowTextBox("CHALLENGE_LEVEL_OUTRO_FAIL", 384, true, string.Empty);
				SwitchState(STATE_WAITING_FINISH);
			}
		}
		
		private void FinishLevel()
		{
			// Clearing the objectives is the only effect; the state stays WAITING_FINISH.
			m_stateData.m_objectives.Clear();
		}
		
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

		public override void OnGlobalEvent(GlobalEvent globalEvent) 
		{
			switch (globalEvent.m_eventType)
			{
			case GlobalEventType.GAME_MODE_ON_DAY_START_CHECK:
				// Day-start checks are ignored before the welcome is dismissed and after the level
				// has moved to WAITING_FINISH.
				if (m_stateData.m_state == STATE_WAITING_START_GAME)
				{
					CheckObjective();
				}
				break;
			case GlobalEventType.TUTORIAL_CLICKED_NEXT:
				SelectNextStep();
				break;
			}
		}
	}
}
