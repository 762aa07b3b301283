/*
 * Runs campaign level 03, where the task is a set of objectives polled every frame rather than a
 * single event. Activate contracts and shows one insurer, opens every department with
 * hospitalization, and waits behind a welcome text. Next clicks walk six message steps to Task,
 * which appends three objectives to m_stateData.m_objectives. From then on, ScriptUpdate checks
 * them through TaskObjectivesChecker in WAITING_TASK and WAITING_CONTINUE_PLAYING. Completing any
 * two records the level as finished, once, guarded by a parameter. Completing all three clears the
 * objectives and unlocks the final achievements.
 */
namespace Solrelix
{
	using UnityEngine;
	using UnityEngine.SceneManagement;
	
	public class LevelScriptCampaign03 : GlobalScript
	{
		#region Variables

		const string STATE_IDLE                       				= "IDLE";
		const string STATE_WAITING_WELCOME            				= "WAITING_WELCOME";
		const string STATE_WAITING_STATE_SUPPORT            		= "WAITING_STATE_SUPPORT";
		const string STATE_WAITING_MONEY_OBJECTIVE            		= "WAITING_MONEY_OBJECTIVE";
		const string STATE_WAITING_PRESTIGE_OBJECTIVE            	= "WAITING_PRESTIGE_OBJECTIVE";
		const string STATE_WAITING_HOSPITALIZATION_OBJECTIVE 		= "WAITING_HOSPITALIZATION_OBJECTIVE";
		const string STATE_WAITING_EVENTS_BOOST            			= "WAITING_EVENTS_BOOST";
		const string STATE_WAITING_TASK_INFO						= "WAITING_TASK_INFO";
		const string STATE_WAITING_TASK               				= "WAITING_TASK";
		const string STATE_WAITING_TWO_OBJECTIVES_DONE   			= "WAITING_TWO_OBJECTIVES_DONE";
		const string STATE_WAITING_CONTINUE_PLAYING   				= "WAITING_CONTINUE_PLAYING";
		const string STATE_WAITING_SECRET_OBJECTIVE_DONE   			= "WAITING_SECRET_OBJECTIVE_DONE";
		/// <summary>
		/// Index of a parameter used as a run-once flag: TaskObjectivesChecker sets it to 1 when
		/// two objectives are first complete, and only tests whether it is below 1.
		/// </summary>
		const int PARAM_TWO_OBJECTIVES_DONE							= 0;

		#endregion Variables

		#region Constructor & Destructors

		public LevelScriptCampaign03()
		{
		}

		#endregion Constructor & Destructors

		#region Main Methods

		public override void Activate()
		{
			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_WELCOME", 384, true, string.Empty);	
					
			// Make sure no insurance is available.
			InsuranceManager.Instance.HideAllInsuranceCompanies();
			
			// Make sure all insurances are disabled at start.
			InsuranceManager.Instance.UnContractInsuranceCompanies();
					
			// Select the first insurance.
			InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_3"));
			// The insurer is both contracted and unhidden here, so it is visible from the welcome
			// text on.
			InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_3"));

			// Make sure that all services are available.
			foreach(Department department in Hospital.Instance.m_departments)
			{	
				// No department is force-locked first; each one is unlocked with hospitalization
				// and given the certainty threshold 50.
				department.Unlock();				
				department.UnlockHospitalization();	
				department.m_departmentPersistentData.m_thresholdOfCertainty = 50;
			}	
			
			// Make sure the ambulances are available.
			InsuranceManager.Instance.m_state.m_ambulancesUnlocked = true;
			
			TutorialController.Instance.SetPaused(true);			
			
			this.SwitchState(STATE_WAITING_WELCOME);
		}

		/// <summary>
		/// Objectives are checked only in the two play states. WAITING_TWO_OBJECTIVES_DONE is not
		/// checked, so the third objective is looked at again only once a click reaches
		/// WAITING_CONTINUE_PLAYING.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{			
			this.m_stateData.m_timeInState += deltaTime;
			
			if(this.m_stateData.m_state == STATE_WAITING_TASK)
			{
				TaskObjectivesChecker();
			}			
			else if(this.m_stateData.m_state == STATE_WAITING_CONTINUE_PLAYING)
			{
				TaskObjectivesChecker();
			}
		}

		/// <summary>
		/// Clicks in WAITING_TASK and WAITING_CONTINUE_PLAYING have no branch, so those stages are
		/// left only through TaskObjectivesChecker.
		/// </summary>
		private void SelectNextStep()
		{
			if(this.m_stateData.m_state == STATE_WAITING_WELCOME)
			{				
				StateSupport();
			}								
			else if(this.m_stateData.m_state == STATE_WAITING_STATE_SUPPORT)
			{				
				MoneyObjective();
			}			
			else if(this.m_stateData.m_state == STATE_WAITING_MONEY_OBJECTIVE)
			{				
				PrestigeObjective();
			}									
			else if(this.m_stateData.m_state == STATE_WAITING_PRESTIGE_OBJECTIVE)
			{				
				HospitalizationObjective();
			}		
			else if(this.m_stateData.m_state == STATE_WAITING_HOSPITALIZATION_OBJECTIVE)
			{
				EventsBoost();
			}	
			else if(this.m_stateData.m_state == STATE_WAITING_EVENTS_BOOST)
			{
				TaskInfo();
			}	
			else if(this.m_stateData.m_state == STATE_WAITING_TASK_INFO)
			{
				Task();				
			}				
			else if(this.m_stateData.m_state == STATE_WAITING_TWO_OBJECTIVES_DONE)
			{								
				ContinuePlaying();
			}
			
			else if(this.m_stateData.m_state == STATE_WAITING_SECRET_OBJECTIVE_DONE)
			{								
				FinishLevel();
			}
		}
		
		#endregion Main Methods

		#region Game Flow Methods
		
		private void StateSupport()
		{
			// Each message step lifts the pause, shows its text, sets the pause again and switches
			// to its waiting state for the next click.
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_STATE_SUPPORT", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_STATE_SUPPORT);
		}		
		
		private void MoneyObjective()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_MONEY_OBJECTIVE", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_MONEY_OBJECTIVE);
		}	

		private void PrestigeObjective()
		{		
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_PRESTIGE_OBJECTIVE", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);			
			
			this.SwitchState(STATE_WAITING_PRESTIGE_OBJECTIVE);
		}		

		private void HospitalizationObjective()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_HOSPITALIZATION_OBJECTIVE", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);			
			
			this.SwitchState(STATE_WAITING_HOSPITALIZATION_OBJECTIVE);
		}	

		private void EventsBoost()
		{
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_02_EVENTS", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);			
			
			this.SwitchState(STATE_WAITING_EVENTS_BOOST);
		}	
		
		private void TaskInfo()
		{			
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_TASK", 384, true, string.Empty);
			
			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_TASK_INFO);
		}
		
		private void Task()
		{			
			TutorialController.Instance.SetPaused(false);			
			TutorialController.Instance.HideTextBox();
					
			// The order is fixed because TaskObjectivesChecker reads these by index: 0 prestige, 1
			// high income, 2 hospitalization. It reads indices 0 to 2, so these must be the list's
			// first three entries.
			m_stateData.m_objectives.Add(new ObjectiveMantainPrestige(3.5f, 3));										
			m_stateData.m_objectives.Add(new ObjectiveMantainHighIncome(15000, 3));			
			m_stateData.m_objectives.Add(new ObjectiveCompleteHospitalization(5, 7));
			
			this.SwitchState(STATE_WAITING_TASK);
		}
		
		private void TaskObjectivesChecker()
		{
			// The flag keeps the two-objective step to a single run; once it is set to 1, this
			// block is skipped, in WAITING_CONTINUE_PLAYING as well.
			if(GetParam(PARAM_TWO_OBJECTIVES_DONE) < 1)
			{	
				// Because && binds tighter than ||, this is true when any pair is complete: 0 and
				// 1, 0 and 2, or 1 and 2. Example: prestige and hospitalization done with income
				// not done matches the second pair.
				if(m_stateData.m_objectives[0].IsCompleted() && m_stateData.m_objectives[1].IsCompleted() || m_stateData.m_objectives[0].IsCompleted() && m_stateData.m_objectives[2].IsCompleted() || m_stateData.m_objectives[1].IsCompleted() && m_stateData.m_objectives[2].IsCompleted())
				{
					SetParam(PARAM_TWO_OBJECTIVES_DONE, 1);
					TwoObjectivesDone();
				}			
			}
			
			// Checked on every call, even right after the block above. If all three objectives
			// complete in the same update, TwoObjectivesDone and SecretObjectiveDone both run in
			// that call, and the state ends at WAITING_SECRET_OBJECTIVE_DONE.
			if(m_stateData.m_objectives[0].IsCompleted() && m_stateData.m_objectives[1].IsCompleted() && m_stateData.m_objectives[2].IsCompleted())
			{				
				SecretObjectiveDone();
			}		
		}		
		
		private void TwoObjectivesDone()
		{
			TutorialController.Instance.SetPaused(false);
			
			// The level counts as finished as soon as two objectives are done; the player can then
			// continue toward the third.
			PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_03"));
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_6"));
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_TWO_OBJECTIVES_DONE", 384, true, string.Empty);

			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_TWO_OBJECTIVES_DONE);
		}
		
		private void ContinuePlaying()
		{
			TutorialController.Instance.SetPaused(false);	
			// Hiding the text and entering WAITING_CONTINUE_PLAYING makes ScriptUpdate resume
			// checking objectives.
			TutorialController.Instance.HideTextBox();
			
			this.SwitchState(STATE_WAITING_CONTINUE_PLAYING);
		}
		
		private void SecretObjectiveDone()
		{
			TutorialController.Instance.SetPaused(false);	
			
			// The clear is followed by the switch to WAITING_SECRET_OBJECTIVE_DONE, which
			// ScriptUpdate does not check. The checker indexes 0 to 2 and would throw
			// ArgumentOutOfRangeException on the emptied list if it ran.
			m_stateData.m_objectives.Clear();
			
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_6"));
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_CHIEF_OF_CHIEFS"));
			
			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_SECRET_OBJECTIVE", 384, true, string.Empty);

			TutorialController.Instance.SetPaused(true);
			
			this.SwitchState(STATE_WAITING_SECRET_OBJECTIVE_DONE);
		}
		
		private void FinishLevel()
		{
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
				// Only Next clicks are handled; objective progress is checked in ScriptUpdate
				// rather than arriving as events.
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
