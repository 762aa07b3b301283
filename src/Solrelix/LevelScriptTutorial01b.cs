/*
 * Runs a scripted tutorial level as a state machine keyed by strings in m_stateData.m_state.
 * Activate hides or blocks most of the UI, leaves one insurer visible, pauses the game and waits
 * for the first examination. OnGlobalEvent moves the state on: specific game events advance only
 * from their matching state, while a tutorial Next click goes through SelectNextStep, which picks
 * the step method for the current state. Each step changes text and UI elements inside an
 * unpause/pause bracket, though a few stay unpaused, and then calls SwitchState. The last step
 * unlocks an achievement and marks the level finished, and the next click loads the title scene.
 */
using UnityEngine;
using System.Xml.Serialization;
namespace Solrelix
{
	public class LevelScriptTutorial01b : GlobalScript
	{
		/// <summary>
		/// These values are what gets stored in and compared against m_stateData.m_state with ==,
		/// so every value must stay distinct for the dispatch in SelectNextStep and OnGlobalEvent
		/// to work.
		/// </summary>
		const string STATE_WAITING = "WAITING";
		const string STATE_IDLE = "IDLE";
		const string STATE_WAITING_FIXED = "WAITING_FIXED";
		const string STATE_WAITING_BOOKMARK = "WAITING_BOOKMARK";
		const string STATE_WAITING_BOOKMARKED = "WAITING_BOOKMARKED";
		const string STATE_WAITING_CARD_OPTIONS = "WAITING_CARD_OPTIONS";
		const string STATE_WAITING_TIME_MANIPULATION = "WAITING_TIME_MANIPULATION";
		const string STATE_WAITING_WAITING_FOR_STAT_LAB = "WAITING_WAITING_FOR_STAT_LAB";
		const string STATE_WAITING_STAT_LAB_RESULTS = "WAITING_STAT_LAB_RESULTS";
		const string STATE_WAITING_POP_UP = "WAITING_POP_UP";
		const string STATE_WAITING_POP_UP_CLOSE = "WAITING_POP_UP_CLOSE";
		const string STATE_WAITING_LOG = "STATE_WAITING_LOG";
		const string STATE_WAITING_FINAL_DIAGNOSE = "WAITING_FINAL_DIAGNOSE";
		const string STATE_WAITING_PRIORITIES = "WAITING_PRIORITIES";
		const string STATE_WAITING_OBJECTIVES = "WAITING_OBJECTIVES";
		const string STATE_WAITING_OBJECTIVES_TASK = "WAITING_OBJECTIVES_TASK";
		const string STATE_WAITING_TUTORIAL_FINISHED = "WAITING_TUTORIAL_FINISHED";


		public LevelScriptTutorial01b() {}

		public override void Activate()
		{
			// SpawnNewPatients reads PatientCount and MedicalConditions from this level, so it
			// must be set before any spawn.
			m_stateData.m_currentLevel = PlayerProfile.Instance.m_currentLevel;

			// Text boxes for steps left by a game event pass false here, and so do
			// TimeManipulation and WaitingForStatLab. Steps left by a Next click pass true.
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_FIXED", 384, false);


			// Later steps reveal these one by one. The time panel returns in TimeManipulation,
			// EventsAndObjectives in Objectives, the diagnoses block is removed in StatLabResults,
			// the send-home block in Objectives and the players-control block in ObjectivesTask.
			// The department and insurance covers are not removed anywhere in this class.
			TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameTimePanel);
			TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);
			TutorialController.Instance.HideUIElement(TutorialUIElements.EventsAndObjectives);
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

			// SpawnNewPatients assigns this same campaign insurer to every patient.
			InsuranceManager.Instance.HideAllInsuranceCompanies();
			InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN"));


			TutorialController.Instance.SetPaused(true);

			// The script leaves this state only on PATIENT_EXAMINATION_SELECTED.
			SwitchState(STATE_WAITING_FIXED);
		}

		/// <summary>
		/// Only accumulates time spent in the current state. The steps in this class advance on
		/// events, not on this timer.
		/// </summary>
		public override void ScriptUpdate(float deltaTime) {
			m_stateData.m_timeInState += deltaTime;
		}

		/// <summary>
		/// Maps the current state to the next step when Next is clicked. For example, in
		/// WAITING_POP_UP a click calls PopUpClose, which stores WAITING_POP_UP_CLOSE, so the
		/// following click runs LogExplained. States not listed, such as WAITING_FIXED,
		/// WAITING_TIME_MANIPULATION, WAITING_FOR_STAT_LAB and OBJECTIVES_TASK, ignore clicks and
		/// are left only through their game events.
		/// </summary>
		void SelectNextStep(){
			if (m_stateData.m_state == STATE_WAITING_BOOKMARK) {
				BookMarked ();
			}
			else if (m_stateData.m_state == STATE_WAITING_BOOKMARKED) {
				CardOptions ();
			} else if (m_stateData.m_state == STATE_WAITING_CARD_OPTIONS) {
				TimeManipulation ();
			} else if (m_stateData.m_state == STATE_WAITING_STAT_LAB_RESULTS) {
				PopUp ();
			} else if (m_stateData.m_state == STATE_WAITING_POP_UP) {
				PopUpClose ();
			} else if (m_stateData.m_state == STATE_WAITING_POP_UP_CLOSE) {
				LogExplained ();
			} else if (m_stateData.m_state == STATE_WAITING_LOG) {
				FinalDiagnose ();
			} else if (m_stateData.m_state == STATE_WAITING_FINAL_DIAGNOSE) {
				Priorities ();
			}
			else if (m_stateData.m_state == STATE_WAITING_PRIORITIES) {
				Objectives ();
			} else if (m_stateData.m_state == STATE_WAITING_OBJECTIVES) {
				ObjectivesTask ();
			} else if (m_stateData.m_state == STATE_WAITING_TUTORIAL_FINISHED) {
				EndTutorial ();
			}

		}

		/// <summary>
		/// Reached from WAITING_FIXED when an examination is selected. It points an info-coloured
		/// arrow at the bookmark, and the next click calls BookMarked.
		/// </summary>
		void BookMark(){
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BOOKMARK", 384, true);

			Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowBookMark, arrowColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowBookMark);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_BOOKMARK);
		}

		/// <summary>
		/// Removes the arrow that BookMark showed.
		/// </summary>
		void BookMarked(){
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowBookMark);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BOOKMARKED", 384, true);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_BOOKMARKED);
		}

		void CardOptions(){
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CARD_OPTIONS", 384, true);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_CARD_OPTIONS);
		}



		/// <summary>
		/// Reveals the time panel that Activate hid and points an objective-coloured arrow at it.
		/// This state waits for GAME_MODE_TIME_PRESSED rather than a click.
		/// </summary>
		void TimeManipulation(){
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TIME_MANIPULATION", 384, false);

			TutorialController.Instance.ShowUIElement(TutorialUIElements.StandardUIGameTimePanel);

			Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowTimeManipulation, arrowColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowTimeManipulation);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_TIME_MANIPULATION);
		}


		/// <summary>
		/// Unlike most steps it does not pause again, so the game keeps running until
		/// PATIENT_RESULTS_READY arrives in this state.
		/// </summary>
		void WaitingForStatLab (){
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowTimeManipulation);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WAITING_FOR_RESULTS", 384, false);

			SwitchState(STATE_WAITING_WAITING_FOR_STAT_LAB);
		}

		/// <summary>
		/// Lifts the block on patient-card diagnoses that Activate set up.
		/// </summary>
		void StatLabResults(){
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPatientCardDiagnoses);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_STAT_LAB_RESULTS", 384, true);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_STAT_LAB_RESULTS);
		}

		/// <summary>
		/// PopUp, PopUpClose, LogExplained and FinalDiagnose share the same text-only pattern,
		/// chained by Next clicks through SelectNextStep.
		/// </summary>
		void PopUp() {
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_POP_UP", 384, true);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_POP_UP);
		}

		void PopUpClose() {
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_POP_UP_CLOSE", 384, true);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_POP_UP_CLOSE);
		}

		void LogExplained(){
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_LOG", 384, true);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_LOG);

		}

		void FinalDiagnose(){
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_FINAL_DIAGNOSE", 384, true);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_FINAL_DIAGNOSE);

		}

		/// <summary>
		/// Objectives hides the arrow shown here when it runs on the next click.
		/// </summary>
		void Priorities(){
			TutorialController.Instance.SetPaused(false);

			Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_INFO;

			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPlayersControl, arrowColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPlayersControl);


			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PRIORITIES", 384, true);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_PRIORITIES);

		}



		/// <summary>
		/// Patients are spawned with immediately set to true, so their visit times fall just after
		/// the current hour instead of one hour later.
		/// </summary>
		void Objectives(){
			//close explanation and set an objective
			TutorialController.Instance.SetPaused(false);
			
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPlayersControl);
			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockSendHomeButton);

			Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
			
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSObjective, arrowColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSObjective);
			
			
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_OBJECTIVES", 384, true);
			
			TutorialController.Instance.ShowUIElement(TutorialUIElements.EventsAndObjectives);

			SpawnNewPatients (true);

			//objectives set
			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_OBJECTIVES);
		}


		/// <summary>
		/// Removes the remaining blockers and, like WaitingForStatLab, leaves the game unpaused.
		/// This state is left on PATIENTS_TREATED or, through UpdateActiveObjectives, when the
		/// inherited objectives check passes.
		/// </summary>
		void ObjectivesTask(){
			//do objective


			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPlayersControl);
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSObjective);




			SwitchState(STATE_WAITING_OBJECTIVES_TASK);


		}

		
		/// <summary>
		/// The state check keeps Finished from running during any other step, even if the
		/// objectives are already complete.
		/// </summary>
		void UpdateActiveObjectives()
		{
			//only progress when all objectives are complete
			if(ObjectivesComplete() && m_stateData.m_state == STATE_WAITING_OBJECTIVES_TASK)
			{
				if(ObjectivesComplete()){
					Finished();
				}
			}
		}


		/// <summary>
		/// Clears the objectives list, unlocks the level achievement and records LEVEL_TUTORIAL_01
		/// as finished on the player profile. The game is left unpaused, and the next Next click
		/// runs EndTutorial.
		/// </summary>
		void Finished(){
			TutorialController.Instance.SetPaused(false);

			m_stateData.m_objectives.Clear();

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TUTORIAL_1_FINISHED", 384, true);

			AchievementManager.Instance.UnlockCustomAchievement (Database.Instance.GetEntry<GameDBAchievement> ("ACHIEVEMENT_LEVEL_1"));

			PlayerProfile.Instance.FinishCampaignLevel (Database.Instance.GetEntry<GameDBCampaignLevel> ("LEVEL_TUTORIAL_01"));

			SwitchState(STATE_WAITING_TUTORIAL_FINISHED);
		}


		/// <summary>
		/// Destroys the in-game menu before loading the scene named title_screen.
		/// </summary>
		void EndTutorial(){
			InGameMenuController.Instance.Destroy ();
			UnityEngine.SceneManagement.SceneManager.LoadScene("title_screen");
		}


		public override bool IsIdle()
		{
			// True only in STATE_IDLE, which no step in this class stores.
			return m_stateData.m_state == STATE_IDLE;
		}
		
		/// <summary>
		/// Every event case except TUTORIAL_CLICKED_NEXT is guarded by a state check, so events
		/// arriving in other states are ignored. Next clicks are filtered inside SelectNextStep
		/// instead.
		/// </summary>
		public override void OnGlobalEvent(GlobalEvent globalEvent)
		{
			// Listen to events and move script state on
			switch(globalEvent.m_eventType)
			{
			case GlobalEventType.PATIENT_EXAMINATION_SELECTED:
				if(m_stateData.m_state == STATE_WAITING_FIXED){
					BookMark ();
				}
				break;
				
			case GlobalEventType.GAME_MODE_TIME_PRESSED:
			if(m_stateData.m_state == STATE_WAITING_TIME_MANIPULATION){
					WaitingForStatLab();
			}	
				break;
				
			case GlobalEventType.PATIENT_RESULTS_READY:
				if(m_stateData.m_state == STATE_WAITING_WAITING_FOR_STAT_LAB)
				{
					StatLabResults();
				}
				break;
				
			case GlobalEventType.PATIENTS_TREATED:
				if(m_stateData.m_state == STATE_WAITING_OBJECTIVES_TASK)
					{
						Finished();
						
					}
				break;

			case GlobalEventType.TUTORIAL_CLICKED_NEXT:
					SelectNextStep();
				break;
			}
		}

		public override void OnShiftStart(Shift shift)
		{
			// Each day shift spawns a new batch with the default, one-hour-delayed visit times.
			if(shift == Shift.DAY)
			{
				SpawnNewPatients();
			}
		}
		
		/// <summary>
		/// Creates PatientCount mobile patients on the ground floor at random spawn positions. It
		/// adds each one to the floor and to m_characters.
		/// </summary>
		void SpawnNewPatients(bool immediately = false) {
			Floor floor = Hospital.Instance.GetGroundFloor();
			
			// Patient i takes MedicalConditions[i], so that list needs at least PatientCount
			// entries.
			for(int i = 0; i < m_stateData.m_currentLevel.Entry.PatientCount; i++){
				GLib.Vector2i spawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();
				GLib.Entity zombie = LopitalEntityFactory.CreateCharacterPatient(floor, spawnPosition, m_stateData.m_currentLevel.Entry.MedicalConditions[i].Entry, PatientMobility.MOBILE);
				float visitTime = 0;
				if(immediately){
					// Random.Range with int arguments returns 0, 1 or 2, so patients are spaced by
					// about 0.016 hours with some jitter. For example, at 9.0 hours with i = 2 and
					// a roll of 1 the result is 9.0 + 3 × 0.016 = 9.048, and the non-immediate
					// branch gives 10.048.
					visitTime = DayTime.Instance.GetDayTimeHours() + (i + Random.Range(0,3)) * 0.016f;
				}
				else{
					visitTime = DayTime.Instance.GetDayTimeHours() + 1 + (i + Random.Range(0,3)) * 0.016f;
				}

				zombie.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = visitTime;

				// Every spawned patient gets the campaign insurer, the only one Activate left
				// visible.
				zombie.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany = Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN");
				//mark that this patient came from a tutorial
				zombie.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;

				floor.AddCharacter(zombie);
				m_stateData.m_characters.Add(zombie);
			}
		}
	}
}
