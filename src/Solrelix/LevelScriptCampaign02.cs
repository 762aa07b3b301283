/*
 * Runs campaign level 02 as a state machine keyed by strings, advanced by tutorial Next clicks and
 * one game event. Activate resets the insurers, contracts two of them, opens five departments and
 * waits in WAITING_WELCOME behind a text box. SelectNextStep walks seven message steps and then
 * Task, which unhides both insurers and returns control to play. WAITING_TASK has no click branch
 * and is left only when GAME_MODE_MONEY_RETURNED arrives. TaskDone gives a reward for finishing
 * before day 21. Two more clicks lead to FinishLevel, which records the level, unlocks campaign
 * level 01 and loads the title screen.
 */
namespace Solrelix
{
	using UnityEngine;
	using UnityEngine.SceneManagement;

	public class LevelScriptCampaign02 : GlobalScript
	{
		#region Variables

		/// <summary>
		/// States are compared by string value through these constants; each message state is left
		/// by the next Next click through SelectNextStep.
		/// </summary>
		const string STATE_IDLE                       	= "IDLE";
		const string STATE_WAITING_WELCOME            	= "WAITING_WELCOME";
		const string STATE_WAITING_HELP_NEEDED    		= "WAITING_HELP_NEEDED";
		const string STATE_WAITING_IN_A_PICKLE  		= "WAITING_IN_A_PICKLE";
		const string STATE_WAITING_ROGUE_MANAGER  		= "WAITING_ROGUE_MANAGER";
		const string STATE_WAITING_BANK_LOANS  			= "WAITING_BANK_LOANS";
		const string STATE_WAITING_LAST_LOAN  			= "WAITING_LAST_LOAN";
		const string STATE_WAITING_EVENTS  				= "WAITING_EVENTS";
		const string STATE_WAITING_TASK_INFO			= "WAITING_TASK_INFO";
		const string STATE_WAITING_TASK               	= "WAITING_TASK";
		const string STATE_WAITING_TASK_DONE          	= "WAITING_TASK_DONE";
		const string STATE_WAITING_NEXT_HOSPITAL  		= "WAITING_NEXT_HOSPITAL";

		#endregion Variables

		#region Constructor & Destructors

		public LevelScriptCampaign02()
		{
		}

		#endregion Constructor & Destructors

		#region Main Methods

		public override void Activate()
		{
			TutorialController.Instance.ShowTextBox("CAMPAIGN_01_WELCOME", 384, true, string.Empty);
			
			// Make sure no insurance is available.
			InsuranceManager.Instance.HideAllInsuranceCompanies();
			
			// Make sure all insurances are disabled at start.
			InsuranceManager.Instance.UnContractInsuranceCompanies();
			
			// Make sure that all services are locked.
			foreach(Department department in Hospital.Instance.m_departments)
			{							
				// Every department passes through this call before the five unlocks below, so the
				// unlocks are applied last.
				department.DEBUG_ForceLocks();
			}						
			
			// Select the first insurance.
			InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_2"));
			// Both insurers are contracted while still hidden; Task unhides the same two entries
			// when the task starts.
			InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_2A"));
			GameDBDepartment EMERGENCY = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
			Department emergencyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(EMERGENCY);
			emergencyDepartment.Unlock();
			emergencyDepartment.UnlockHospitalization();
			// Each opened department gets the certainty threshold 50.
			emergencyDepartment.m_departmentPersistentData.m_thresholdOfCertainty = 50;
			
			GameDBDepartment RADIOLOGY = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
			Department radiologyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(RADIOLOGY);
			// Radiology is the only one of the five departments opened without
			// UnlockHospitalization.
			radiologyDepartment.Unlock();			
			radiologyDepartment.m_departmentPersistentData.m_thresholdOfCertainty = 50;
			
			GameDBDepartment ICU = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
			Department icuDepartment = MapScriptInterface.Instance.GetDepartmentOfType(ICU);
			icuDepartment.Unlock();
			icuDepartment.UnlockHospitalization();
			icuDepartment.m_departmentPersistentData.m_thresholdOfCertainty = 50;
			
			GameDBDepartment TRAUMATOLOGY = Database.Instance.GetEntry<GameDBDepartment>("DPT_ORTHOPAEDICS_AND_TRAUMATOLOGY");
			Department traumatologyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(TRAUMATOLOGY);
			traumatologyDepartment.Unlock();
			traumatologyDepartment.UnlockHospitalization();	
			traumatologyDepartment.m_departmentPersistentData.m_thresholdOfCertainty = 50;
			
			GameDBDepartment SURGERY = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
			Department surgeryDepartment = MapScriptInterface.Instance.GetDepartmentOfType(SURGERY);
			surgeryDepartment.Unlock();
			surgeryDepartment.UnlockHospitalization();	
			surgeryDepartment.m_departmentPersistentData.m_thresholdOfCertainty = 50;

			// Make sure the ambulances are available.
			InsuranceManager.Instance.m_state.m_ambulancesUnlocked = true;
			
			// This pause goes with the welcome box opened at the top of Activate; HelpNeeded lifts
			// it on the first click.
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_WELCOME);
		}
		
		/// <summary>
		/// No state advances from updates in this level; progress comes only from clicks and the
		/// money-returned event.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			this.m_stateData.m_timeInState += deltaTime;
		}
		
		/// <summary>
		/// Each click moves one step along a fixed chain from WAITING_WELCOME to WAITING_TASK_INFO.
		/// WAITING_TASK has no branch here, so clicks during the task do nothing.
		/// </summary>
		private void SelectNextStep()
		{
			if(this.m_stateData.m_state == STATE_WAITING_WELCOME)
			{
				HelpNeeded();
			}
			else if(this.m_stateData.m_state == STATE_WAITING_HELP_NEEDED)
			{
				InAPickle();
			}
			else if(this.m_stateData.m_state == STATE_WAITING_IN_A_PICKLE)
			{
				RogueManager();
			}
			else if(this.m_stateData.m_state == STATE_WAITING_ROGUE_MANAGER)
			{
				BankLoans();
			}
			else if(this.m_stateData.m_state == STATE_WAITING_BANK_LOANS)
			{
				LastLoan();
			}
			else if(this.m_stateData.m_state == STATE_WAITING_LAST_LOAN)
			{
				Events();
			}
			else if(this.m_stateData.m_state == STATE_WAITING_EVENTS)
			{
				TaskInfo();
			}
			else if(this.m_stateData.m_state == STATE_WAITING_TASK_INFO)
			{
				Task();				
			}
			else if(this.m_stateData.m_state == STATE_WAITING_TASK_DONE)
			{
				NextHospital();
			}		
			else if(this.m_stateData.m_state == STATE_WAITING_NEXT_HOSPITAL)
			{
				FinishLevel();
			}
		}
		
		#endregion Main Methods

		#region Game Flow Methods
		
		private void HelpNeeded()
		{
			// Each message step lifts the pause, shows its text, sets the pause again and switches
			// to its waiting state for the next click.
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_01_HELP", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_HELP_NEEDED);
		}
		
		private void InAPickle()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_02_WELCOME", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_IN_A_PICKLE);
		}
		
		private void RogueManager()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_02_ROGUE_MANAGER", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_ROGUE_MANAGER);
		}
		
		private void BankLoans()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_02_BANK_LOANS", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_BANK_LOANS);
		}
		
		private void LastLoan()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_02_BANK_LAST_LOAN", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_LAST_LOAN);
		}

		
		/// <summary>
		/// Shows the insurance boost text and waits in WAITING_EVENTS; the next click opens the
		/// task description.
		/// </summary>
		private void Events()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_02_INSURANCE_BOOST", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_EVENTS);
		}
		
		private void TaskInfo()
		{			
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_02_TASK", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_TASK_INFO);
		}
		
		private void Task()
		{
			TutorialController.Instance.SetPaused(false);			
			TutorialController.Instance.HideTextBox();
			
			// Makes visible only now, as the task begins, the two insurers contracted in Activate.
			InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_2"));		
			InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_2A"));		
			
			this.SwitchState(STATE_WAITING_TASK);
		}
		
		/// <summary>
		/// Runs only from GAME_MODE_MONEY_RETURNED in WAITING_TASK. It switches away from that
		/// state, so later events of the same type do nothing more.
		/// </summary>
		private void TaskDone()
		{
			TutorialController.Instance.SetPaused(false);
			
			// The comparison is strict. On day 20 ACHIEVEMENT_GOOD_CREDIT is unlocked and the
			// in-time text is shown; on day 21 or later only the plain completion text appears.
			if(DayTime.Instance.GetDay() < 21)
			{
				AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_GOOD_CREDIT"));
				TutorialController.Instance.ShowTextBox("CAMPAIGN_02_TASK_DONE_IN_TIME", 384, true, string.Empty);
			}
			else
			{
				TutorialController.Instance.ShowTextBox("CAMPAIGN_02_TASK_DONE", 384, true, string.Empty);
			}
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_TASK_DONE);
		}
		
		private void NextHospital()
		{
			TutorialController.Instance.SetPaused(false);
			
			// ACHIEVEMENT_LEVEL_4 is unlocked when this message is shown, one click before
			// FinishLevel.
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_4"));
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_01_NEW_HOSPITAL", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_NEXT_HOSPITAL);
		}
		
		private void FinishLevel()
		{
			// Marks level 02 as finished and unlocks campaign level 01. The in-game menu is
			// destroyed only after that, before the title scene loads.
			PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_02"));
			PlayerProfile.Instance.UnlockCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_01"));
			
			InGameMenuController.Instance.Destroy();
			SceneManager.LoadScene("title_screen");
		}

				
		#endregion Game Flow Methods	

		#region Event Listeners
		
		public override bool IsIdle()
		{
			return this.m_stateData.m_state == STATE_IDLE;
		}
		
		public override void  OnGlobalEvent(GlobalEvent globalEvent)
		{
			switch(globalEvent.m_eventType)
			{
				// A money-returned event in any state other than WAITING_TASK is ignored.
				case GlobalEventType.GAME_MODE_MONEY_RETURNED:
					{						
						if(this.m_stateData.m_state == STATE_WAITING_TASK)
						{
							this.TaskDone();
						}						
					}
					break;
				case GlobalEventType.TUTORIAL_CLICKED_NEXT:
					{
						this.SelectNextStep();
					}
					break;
			}
		}
		
		#endregion Event Listeners
	}
}
