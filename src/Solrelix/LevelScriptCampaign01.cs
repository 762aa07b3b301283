/*
 * Runs campaign level 01 as a state machine keyed by strings, driven by tutorial Next clicks, game
 * events and per-frame updates. Activate resets the insurers and departments, opens four
 * departments and waits in WAITING_WELCOME with a text box up. Each Next click goes through
 * SelectNextStep, and steps take turns: one shows a message, the next hides it and hands control
 * back to play for a task. Task states are left only by PATIENTS_TREATED or GAME_MODE_PROFIT_MADE
 * events, or by the patient counter checked in ScriptUpdate. The last click records the level as
 * finished, unlocks campaign level 03 and loads the title screen.
 */
namespace Solrelix
{
	using UnityEngine;
	using UnityEngine.SceneManagement;

	public class LevelScriptCampaign01 : GlobalScript
	{
		#region Variables

		/// <summary>
		/// States are compared by string value through these constants. A Next click has no branch
		/// for WAITING_TASK, WAITING_SECOND_TASK, WAITING_NEXT_TASK, WAITING_FOURTH_TASK or
		/// WAITING_LAST_TASK, so those states are left only through events or ScriptUpdate.
		/// </summary>
		const string STATE_IDLE                       			= "IDLE";
		const string STATE_WAITING_WELCOME            			= "WAITING_WELCOME";
		const string STATE_WAITING_TASK_INFO				= "WAITING_TASK_INFO";
		const string STATE_WAITING_TASK               			= "WAITING_TASK";
		const string STATE_WAITING_FIRST_PATIENTS_TREATED		= "WAITING_FIRST_PATIENTS_TREATED";
		const string STATE_WAITING_SECOND_TASK        			= "WAITING_SECOND_TASK";
		const string STATE_WAITING_SECOND_PATIENTS_TREATED  	= "WAITING_SECOND_PATIENTS_TREATED";
		const string STATE_WAITING_THIRD_TASK 					= "WAITING_NEXT_TASK";
		const string STATE_WAITING_PROFIT_ONE_DONE  			= "WAITING_PROFIT_ONE_DONE";
		const string STATE_WAITING_FOURTH_TASK  				= "WAITING_FOURTH_TASK";
		const string STATE_WAITING_PROFIT_TWO_DONE  			= "WAITING_PROFIT_TWO_DONE";
		const string STATE_WAITING_LAST_TASK  					= "WAITING_LAST_TASK";
		const string STATE_WAITING_LAST_TASK_DONE 				= "WAITING_LAST_TASK_DONE";
		const string STATE_WAITING_NEXT_HOSPITAL  				= "WAITING_NEXT_HOSPITAL";
		/// <summary>
		/// Index of the parameter that OnGlobalEvent raises by one on every PATIENTS_TREATED event,
		/// whatever the state; ScriptUpdate compares it against 1 and 2.
		/// </summary>
		const int PARAM_PATIENTS_TREATED		                = 0;

		#endregion Variables

		#region Constructor & Destructors

		public LevelScriptCampaign01()
		{
		}

		#endregion Constructor & Destructors

		#region Main Methods

		public override void Activate()
		{
			TutorialController.Instance.ShowTextBox("CAMPAIGN_01_INTRODUCTION", 384, true, string.Empty);
			
			// Make sure no insurance is available.
			InsuranceManager.Instance.HideAllInsuranceCompanies();
			
			// Make sure all insurances are disabled at start.
			InsuranceManager.Instance.UnContractInsuranceCompanies();
			
			// Make sure that all services are locked.
			foreach(Department department in Hospital.Instance.m_departments)
			{							
				// This loop runs before the department unlocks below, so those unlocks are applied
				// last and are not undone by it.
				department.DEBUG_ForceLocks();
			}						
			
			// Select the first insurance.
			InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_1"));
			// The insurer contracted above stays hidden, because HideAllInsuranceCompanies ran
			// first, until Task unhides it after the player reads the task text.
			GameDBDepartment EMERGENCY = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
			Department emergencyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(EMERGENCY);
			emergencyDepartment.Unlock();
			emergencyDepartment.UnlockHospitalization();
			// Each opened department gets the same certainty threshold of 50.
			emergencyDepartment.m_departmentPersistentData.m_thresholdOfCertainty = 50;
			
			GameDBDepartment RADIOLOGY = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
			Department radiologyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(RADIOLOGY);
			// Radiology is unlocked without UnlockHospitalization, unlike the other three
			// departments.
			radiologyDepartment.Unlock();			
			radiologyDepartment.m_departmentPersistentData.m_thresholdOfCertainty = 50;
			
			GameDBDepartment ICU = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
			Department icuDepartment = MapScriptInterface.Instance.GetDepartmentOfType(ICU);
			icuDepartment.Unlock();
			icuDepartment.UnlockHospitalization();
			icuDepartment.m_departmentPersistentData.m_thresholdOfCertainty = 50;
			
			GameDBDepartment MEDICINE = Database.Instance.GetEntry<GameDBDepartment>("DPT_INTERNAL_MEDICINE_DEPARTMENT");
			Department medicineDepartment = MapScriptInterface.Instance.GetDepartmentOfType(MEDICINE);
			medicineDepartment.Unlock();
			medicineDepartment.UnlockHospitalization();	
			medicineDepartment.m_departmentPersistentData.m_thresholdOfCertainty = 50;

			// Make sure the ambulances are available.
			InsuranceManager.Instance.m_state.m_ambulancesUnlocked = true;
			
			// This pause goes with the introduction box opened at the top of Activate; TaskInfo
			// lifts it on the first Next click.
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_WELCOME);
		}
		
		/// <summary>
		/// Besides adding each frame's deltaTime to m_timeInState, polls the patient counter so a
		/// state can advance on patients counted earlier. Example: one event in WAITING_TASK, then
		/// a second during WAITING_SECOND_TASK, add 2 to the count, so on the first update after
		/// ThirdTask the check 2 &gt; 1 passes and SecondBatchOfPatientsTreated runs without
		/// another event.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			this.m_stateData.m_timeInState += deltaTime;
			
			if(this.m_stateData.m_state == STATE_WAITING_THIRD_TASK && GetParam(PARAM_PATIENTS_TREATED) > 1)
			{
				this.SecondBatchOfPatientsTreated();
			}
			else if(this.m_stateData.m_state == STATE_WAITING_LAST_TASK && GetParam(PARAM_PATIENTS_TREATED) > 2)
			{
				// The same holds for the last task: a count above 2, built up in earlier states,
				// finishes it at once.
				this.LastTaskDone();
			}
		}
		
		/// <summary>
		/// Called only for TUTORIAL_CLICKED_NEXT. Each branch calls a step that switches state
		/// itself, so one click advances exactly one step.
		/// </summary>
		private void SelectNextStep()
		{
			if(this.m_stateData.m_state == STATE_WAITING_WELCOME)
			{
				TaskInfo();
			}
			else if(this.m_stateData.m_state == STATE_WAITING_TASK_INFO)
			{
				Task();				
			}
			else if(this.m_stateData.m_state == STATE_WAITING_FIRST_PATIENTS_TREATED)
			{
				SecondTask();				
			}
			else if(this.m_stateData.m_state == STATE_WAITING_PROFIT_ONE_DONE)
			{
				ThirdTask();				
			}
			else if(this.m_stateData.m_state == STATE_WAITING_SECOND_PATIENTS_TREATED)
			{
				FourthTask();				
			}
			else if(this.m_stateData.m_state == STATE_WAITING_PROFIT_TWO_DONE)
			{
				LastTask();
			}
			else if(this.m_stateData.m_state == STATE_WAITING_LAST_TASK_DONE)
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
		
		private void TaskInfo()
		{			
			// Each message step lifts the pause, shows its text, sets the pause again and then
			// switches state. The task steps lift the pause and hide the box so play resumes.
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_01_TASK", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_TASK_INFO);
		}
		
		private void Task()
		{
			TutorialController.Instance.SetPaused(false);			
			TutorialController.Instance.HideTextBox();
			
			// Makes the insurer contracted in Activate visible only now, as the first task begins.
			InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_1"));	
			
			this.SwitchState(STATE_WAITING_TASK);
		}
		
		/// <summary>
		/// Reached from OnGlobalEvent on the first PATIENTS_TREATED event while in WAITING_TASK.
		/// </summary>
		private void FirstBatchOfPatientsTreated()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_01_TREATED_FIRST_PATIENTS", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_FIRST_PATIENTS_TREATED);
		}
		
		private void SecondTask()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.HideTextBox();
			
			this.SwitchState(STATE_WAITING_SECOND_TASK);
		}
		
		/// <summary>
		/// Reached on GAME_MODE_PROFIT_MADE while in WAITING_SECOND_TASK.
		/// </summary>
		private void ProfitOneDone()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_01_PROFIT_ONE_DONE", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_PROFIT_ONE_DONE);
		}
		
		private void ThirdTask()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.HideTextBox();
			
			// Entering WAITING_NEXT_TASK arms both the next PATIENTS_TREATED event and the counter
			// check in ScriptUpdate. Whichever comes first switches the state away, so
			// SecondBatchOfPatientsTreated runs once.
			this.SwitchState(STATE_WAITING_THIRD_TASK);
		}
		
		private void SecondBatchOfPatientsTreated()
		{			
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_01_TREATED_SECOND_PATIENTS", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_SECOND_PATIENTS_TREATED);
		}
		
		private void FourthTask()
		{			
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.HideTextBox();
			
			this.SwitchState(STATE_WAITING_FOURTH_TASK);
		}
		
		/// <summary>
		/// Reached on GAME_MODE_PROFIT_MADE while in WAITING_FOURTH_TASK.
		/// </summary>
		private void ProfitTwoDone()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_01_PROFIT_TWO_DONE", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_PROFIT_TWO_DONE);
		}
		
		private void LastTask()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.HideTextBox();
			
			this.SwitchState(STATE_WAITING_LAST_TASK);
		}
		
		private void LastTaskDone()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_01_TREATED_PATIENTS_DONE", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_LAST_TASK_DONE);
		}
		
		private void NextHospital()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_02_NEW_HOSPITAL", 384, true, string.Empty);
			
			// The achievement is unlocked when this message is shown, one click before the level
			// is recorded as finished.
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_5"));

			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_NEXT_HOSPITAL);
		}
		
		private void FinishLevel()
		{
			// Records this level as finished and unlocks campaign level 03. Only then is the
			// in-game menu destroyed and the title scene loaded.
			PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_01"));
			PlayerProfile.Instance.UnlockCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_03"));
			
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
				case GlobalEventType.GAME_MODE_PROFIT_MADE:
					{			
						// These are separate ifs, but ProfitOneDone switches to a state the second
						// check does not match, so one event triggers at most one step.
						if(this.m_stateData.m_state == STATE_WAITING_SECOND_TASK)
						{							
							this.ProfitOneDone();
						}						
						
						if(this.m_stateData.m_state == STATE_WAITING_FOURTH_TASK)
						{							
							this.ProfitTwoDone();
						}						
					}
					break;
				case GlobalEventType.PATIENTS_TREATED:
					{
						// As with profit events, each step switches to a state the later checks do
						// not match, so one event advances at most one step.
						if(this.m_stateData.m_state == STATE_WAITING_TASK)
						{
							this.FirstBatchOfPatientsTreated();
						}						
						if(this.m_stateData.m_state == STATE_WAITING_THIRD_TASK)
						{
							this.SecondBatchOfPatientsTreated();
						}						
						if(this.m_stateData.m_state == STATE_WAITING_LAST_TASK)
						{
							this.LastTaskDone();
						}
						// The counter rises after the state checks, so the event that triggers a
						// step is itself counted. It also rises in states with no branch, and that
						// count feeds the thresholds in ScriptUpdate.
						this.SetParam(PARAM_PATIENTS_TREATED, this.GetParam(PARAM_PATIENTS_TREATED) + 1);						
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
