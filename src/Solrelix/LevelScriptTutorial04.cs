/*
 * Runs a click-through tutorial as a chain of named states held in m_stateData.m_state. Activate
 * shows the welcome text, blocks parts of the UI, pauses the game and enters the first state. Each
 * TUTORIAL_CLICKED_NEXT event then calls SelectNextStep, which runs the step that follows the
 * current state. Most steps unpause, optionally force a floor and move the camera onto a room
 * found by type within a department, show a text box, pause again and record their own state. The
 * last click destroys the in-game menu and loads the title screen.
 */
using GLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solrelix
{
	public class LevelScriptTutorial04 : GlobalScript {

		/// <summary>
		/// States are compared by string value in SelectNextStep, so each constant must stay
		/// distinct and match the state its step records.
		/// </summary>
		private const string STATE_IDLE                         = "IDLE";
		private const string STATE_WELCOME_HOSPITALIZATION      = "WELCOME_HOSPITALIZATION";
		private const string STATE_HOSPITAL_OVERVIEW            = "HOSPITAL_OVERVIEW";
		private const string STATE_OBSERVATION_SEND             = "OBSERVATION_SEND";
		private const string STATE_OBSERVATION_SENT             = "OBSERVATION_SENT";
		private const string STATE_TRAUMA_CENTER_OVERVIEW       = "TRAUMA_CENTER_OVERVIEW";
		private const string STATE_TRAUMA_CENTER_INFO           = "TRAUMA_CENTER_INFO";
		private const string STATE_DEPARTMENT_HOSPITALIZATION   = "DEPARTMENT_HOSPITALIZATION";
		private const string STATE_NORMAL_HOSPITALIZATION       = "NORMAL_HOSPITALIZATION";
		private const string STATE_HIGH_HOSPITALIZATION         = "HIGH_HOSPITALIZATION";
		private const string STATE_ICU_HOSPITALIZATION          = "ICU_HOSPITALIZATION";
		private const string STATE_DOCTORS_ROUNDS               = "DOCTORS_ROUNDS";
		private const string STATE_NURSES_CHECKUPS              = "NURSES_CHECKUPS";
		private const string STATE_NURSES_MEDICINE_LUNCH        = "NURSES_MEDICINE_LUNCH";
		private const string STATE_DEATH                        = "DEATH";
		private const string STATE_HOSPITALIZATION_END          = "HOSPITALIZATION_END";

		public LevelScriptTutorial04()
		{
		}

		/// <summary>
		/// Covers or blocks the examination, diagnosis, player control and send-home elements and
		/// hides the mode panel and the events list before the tutorial starts, leaving the game
		/// paused.
		/// </summary>
		public override void Activate()
		{
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WELCOME_HOSPITALIZATION", 384, true, string.Empty);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardExaminations);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPlayersControl);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockSendHomeButton);
			TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);
			TutorialController.Instance.HideUIElement(TutorialUIElements.EventsAndObjectives);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WELCOME_HOSPITALIZATION);
		}

		public override void ScriptUpdate(float deltaTime)
		{
			// Accumulates the time spent in the current state.
			m_stateData.m_timeInState += deltaTime;
		}

		/// <summary>
		/// Maps each state to the next step: welcome, overview, observation sent, trauma centre
		/// overview and info, department, normal, high and ICU hospitalization, rounds, checkups,
		/// medicine lunch, death, end, then EndTutorial. A state without a branch, such as IDLE or
		/// OBSERVATION_SEND, ignores Next clicks.
		/// </summary>
		private void SelectNextStep()
		{
			if (m_stateData.m_state == STATE_WELCOME_HOSPITALIZATION)
			{
				HospitalOverView();
			}
			else if (m_stateData.m_state == STATE_HOSPITAL_OVERVIEW)
			{
				ObservationSent();
			}
			else if (m_stateData.m_state == STATE_OBSERVATION_SENT)
			{
				TraumaCenterOverview();
			}
			else if (m_stateData.m_state == STATE_TRAUMA_CENTER_OVERVIEW)
			{
				TraumaCenterInfo();
			}
			else if (m_stateData.m_state == STATE_TRAUMA_CENTER_INFO)
			{
				DepartmentHospitalization();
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
				DoctorsRounds();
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
				HospitalizationEnd();
			}
			else if (m_stateData.m_state == STATE_HOSPITALIZATION_END)
			{
				EndTutorial();
			}
		}

		/// <summary>
		/// Most steps follow this pattern of unpause, show text, pause and record state, so the
		/// game stays paused while a step waits for a click.
		/// </summary>
		private void HospitalOverView()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OVERVIEW", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_HOSPITAL_OVERVIEW);
		}

		/// <summary>
		/// Records OBSERVATION_SEND, which SelectNextStep does not advance. Only a
		/// PATIENT_TREATMENT_SELECTED event in OnGlobalEvent moves on to ObservationSent. Its text
		/// box passes false where the other steps pass true.
		/// </summary>
		private void ObservationSend()
		{
			TutorialController.Instance.SetPaused(false);
			MapEditorController.sm_instance.ForceFloor(0);
			// Requires an emergency department with a doctors' office, because the room found is
			// dereferenced without a check.
			GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
			Department emergencyD = MapScriptInterface.Instance.GetDepartmentOfType(emergency);
			Room observationRoom = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_DOCTORS_OFFICE"), emergencyD);

			CameraController.sm_instance.ForceTo(observationRoom.GetCenter(), observationRoom.GetFloorIndex());
			CameraController.sm_instance.SetMaxZoom();
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OBSERVATION_SEND", 384, false, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_OBSERVATION_SEND);
		}

		private void ObservationSent()
		{
			TutorialController.Instance.SetPaused(false);
			// Floor 0 is forced for emergency rooms, while the camera target uses the room's own
			// floor index.
			MapEditorController.sm_instance.ForceFloor(0);
			GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
			Department emergencyD = MapScriptInterface.Instance.GetDepartmentOfType(emergency);
			Room observationRoom = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ER_OBSERVATION_ROOM"), emergencyD);
			CameraController.sm_instance.ForceTo(observationRoom.GetCenter(), observationRoom.GetFloorIndex());
			// Both a Next click in HOSPITAL_OVERVIEW and the treatment-selected event in
			// OBSERVATION_SEND lead here, so this step has to work from either state.
			CameraController.sm_instance.SetMaxZoom();			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OBSERVATION_SENT", 384, true, string.Empty);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_OBSERVATION_SENT);
		}

		private void TraumaCenterOverview()
		{
			TutorialController.Instance.SetPaused(false);
			MapEditorController.sm_instance.ForceFloor(0);
			GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
			Department emergencyD = MapScriptInterface.Instance.GetDepartmentOfType(emergency);
			// Requires a trauma centre room in the emergency department, for the same reason as
			// the other room lookups.
			Room traumaCenter = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_TRAUMA_CENTER"), emergencyD);
			CameraController.sm_instance.ForceTo(traumaCenter.GetCenter(), traumaCenter.GetFloorIndex());
			CameraController.sm_instance.SetMaxZoom();
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_OVERVIEW", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_TRAUMA_CENTER_OVERVIEW);
		}

		/// <summary>
		/// Text-only step, so the camera stays where TraumaCenterOverview left it.
		/// </summary>
		private void TraumaCenterInfo()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_INFO", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_TRAUMA_CENTER_INFO);
		}

		private void DepartmentHospitalization()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_DEPARTMENT_HOSPITALIZATION);
		}

		private void NormalHospitalization()
		{
			TutorialController.Instance.SetPaused(false);

			// Floor 1 is forced for the surgery and ICU rooms in this step and the ones after it.
			MapEditorController.sm_instance.ForceFloor(1);
			GameDBDepartment generalSurgery = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
			Department surgeryD = MapScriptInterface.Instance.GetDepartmentOfType(generalSurgery);
			Room inpatientWard = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INPATIENT_WARD"), surgeryD);
			CameraController.sm_instance.ForceTo(inpatientWard.GetCenter(), inpatientWard.GetFloorIndex());
			CameraController.sm_instance.SetMaxZoom();
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NORMAL_HOSPITALIZATION", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_NORMAL_HOSPITALIZATION);
		}

		private void HighHospitalization()
		{
			TutorialController.Instance.SetPaused(false);
			MapEditorController.sm_instance.ForceFloor(1);
			GameDBDepartment generalSurgery = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
			Department surgeryD = MapScriptInterface.Instance.GetDepartmentOfType(generalSurgery);
			// Same sequence as NormalHospitalization, but it targets the high-priority ward.
			Room inpatientWard = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD"), surgeryD);
			CameraController.sm_instance.ForceTo(inpatientWard.GetCenter(), inpatientWard.GetFloorIndex());
			CameraController.sm_instance.SetMaxZoom();
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIGH_HOSPITALIZATION", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_HIGH_HOSPITALIZATION);
		}

		private void IcuHospitalizationInfo()
		{
			TutorialController.Instance.SetPaused(false);
			GameDBDepartment icu = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
			Department icuD = MapScriptInterface.Instance.GetDepartmentOfType(icu);
			MapEditorController.sm_instance.ForceFloor(1);

			// Requires the ICU department to contain an intensive care unit room.
			Room icuOfficeRoom = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INTENSIVE_CARE_UNIT"), icuD);
			CameraController.sm_instance.ForceTo(icuOfficeRoom.GetCenter(), icuOfficeRoom.GetFloorIndex());
			CameraController.sm_instance.SetMaxZoom();
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_ICU_HOSPITALIZATION", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_ICU_HOSPITALIZATION);
		}

		private void DoctorsRounds()
		{
			TutorialController.Instance.SetPaused(false);
			GameDBDepartment icu = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
			Department icuD = MapScriptInterface.Instance.GetDepartmentOfType(icu);
			MapEditorController.sm_instance.ForceFloor(1);
			Room onCallRoom = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), icuD);

			CameraController.sm_instance.ForceTo(onCallRoom.GetCenter(), onCallRoom.GetFloorIndex());
			CameraController.sm_instance.SetMaxZoom();

			// Tints the schedule arrow with the tutorial info colour before showing it. The arrow
			// stays visible until Death hides it three steps later.
			Color infoColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSchedule, infoColor);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSchedule);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DOCTORS_ROUNDS", 384, true, string.Empty);
			// Unlike the steps around it, this one does not pause at the end, so the game keeps
			// running while the rounds text is shown.
			SwitchState(STATE_DOCTORS_ROUNDS);
		}

		/// <summary>
		/// Does not unpause first, because DoctorsRounds left the game running, and it pauses again
		/// at the end.
		/// </summary>
		private void NursesCheckUps()
		{
			GameDBDepartment icu = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
			Department icuD = MapScriptInterface.Instance.GetDepartmentOfType(icu);
			MapEditorController.sm_instance.ForceFloor(1);

			Room nursesStationRoom = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"), icuD);
			CameraController.sm_instance.ForceTo(nursesStationRoom.GetCenter(), nursesStationRoom.GetFloorIndex());
			CameraController.sm_instance.SetMaxZoom();
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NURSES_CHECKUPS", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_NURSES_CHECKUPS);
		}

		private void MedicineLunch()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NURSES_MEDICINE_LUNCH", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_NURSES_MEDICINE_LUNCH);
		}

		private void Death()
		{
			TutorialController.Instance.SetPaused(false);
			// Removes the schedule arrow that has been shown since DoctorsRounds.
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSchedule);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEATH", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_DEATH);
		}

		private void HospitalizationEnd()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITALIZATION_END", 384, true, string.Empty);
			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_HOSPITALIZATION_END);
		}

		private void EndTutorial()
		{
			// Destroys the in-game menu before the scene is replaced.
			InGameMenuController.Instance.Destroy();
			SceneManager.LoadScene("title_screen");
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

		/// <summary>
		/// Treatment selection only matters while waiting in OBSERVATION_SEND, and every Next click
		/// goes through SelectNextStep. Other events are ignored.
		/// </summary>
		public override void OnGlobalEvent(GlobalEvent globalEvent)
		{
			switch (globalEvent.m_eventType)
			{
				case GlobalEventType.PATIENT_TREATMENT_SELECTED:

					if(m_stateData.m_state == STATE_OBSERVATION_SEND)
					{
						ObservationSent();
					}

					break;
				case GlobalEventType.TUTORIAL_CLICKED_NEXT:

					SelectNextStep();	
					break;
			}

		}
	}
}
