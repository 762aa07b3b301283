/*
 * Runs an angiography examination as a per-tick state machine, where ScriptUpdate adds the frame
 * time to m_stateData.m_timeInState and calls the handler for the current state string. Activate
 * takes control of the employee, applies the patient's discomfort or the comforting perk, and
 * stores skill and duration in params. It then sends a walking patient to the bed or waits for a
 * stretcher. The employee fetches from the medicine cabinet, gives contrast at the patient's right
 * side, and runs the control panel while the machine and viewer animate. After looking at the
 * viewer twice, each time once the stored duration has passed, the employee is released and the
 * script returns to IDLE. Each handler only polls walk, use or animation idleness and switches
 * state when its step ends.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptExaminationAngiography : ProcedureScript
	{
		/// <summary>
		/// State names are compared by string equality in ScriptUpdate; IDLE and PROCEDURE_DELAYED
		/// have no branch there, so a tick in either only advances the timer.
		/// </summary>
		public const string STATE_IDLE = "IDLE";
		public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT = "EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT";
		public const string STATE_EMPLOYEE_GOING_TO_CABINET = "EMPLOYEE_GOING_TO_CABINET";
		public const string STATE_EMPLOYEE_USING_CABINET = "EMPLOYEE_USING_CABINET";
		public const string STATE_EMPLOYEE_GOING_TO_PATIENT = "EMPLOYEE_GOING_TO_PATIENT";
		public const string STATE_EMPLOYEE_GIVE_CONTRAST = "EMPLOYEE_GIVE_CONTRAST";
		public const string STATE_EMPLOYEE_TURN_TO_VIEWER = "EMPLOYEE_TURN_TO_VIEWER";
		public const string STATE_EMPLOYEE_TURN_TO_VIEWER_AGAIN = "EMPLOYEE_TURN_TO_VIEWER_AGAIN";
		public const string STATE_PROCEDURE_ONLINE = "PROCEDURE_ONLINE";
		public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
		public const string STATE_PROCEDURE_START = "PROCEDURE_START";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
		public const string STATE_ANIMATION_FINISHED = "ANIMATION_FINISHED";
		/// <summary>
		/// Parameter slots for SetParam and GetParam; PARAM_EMPLOYEE_SKILL is written only when the
		/// employee is a lab specialist, while PARAM_PROCEDURE_TIME is always written in Activate
		/// and read by both viewer states.
		/// </summary>
		const int PARAM_EMPLOYEE_SKILL = 0;
		const int PARAM_PROCEDURE_TIME = 1;
		/// <summary>
		/// Indices into the procedure scene's equipment, read through GetEquipment; each slot is
		/// dereferenced without a null check, so the scene must hold an object there by the time it
		/// is used.
		/// </summary>
		const int BED = 0;
		const int BED_LEGS = 1;
		const int CONTROL_PANEL = 2;
		const int VIEWER = 3;
		const int MACHINE = 4;
		const int MEDICINE = 5;


		/// <summary>
		/// The timer is advanced before dispatch, so a handler's check includes the current frame;
		/// each handler switches state at most once per call, so every step of the sequence lasts
		/// at least one tick.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;

			if(m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
			{
				UpdateStateEmployeeWaitingForPatient();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT)
			{
				UpdateStateEmployeeWaitingForHospitalizedPatient();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET)
			{
				UpdateStateEmployeeGoingToCabinet();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET)
			{
				UpdateStateEmployeeUsingCabinet();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PATIENT)
			{
				UpdateStateEmployeeGoingToPatient();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_GIVE_CONTRAST)
			{
				UpdateStateEmployeeGiveContrast();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_TURN_TO_VIEWER)
			{
				UpdateStateEmployeeTurnToViewer();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_TURN_TO_VIEWER_AGAIN)
			{
				UpdateStateEmployeeTurnToViewerAgain();
			}
			else if(m_stateData.m_state == STATE_PROCEDURE_ONLINE)
			{
				UpdateStateProcedureOnline();
			}
			else if(m_stateData.m_state == STATE_PROCEDURE_START)
			{
				UpdateStateProcedureStart();
			}
			else if(m_stateData.m_state == STATE_ANIMATION_FINISHED)
			{
				UpdateStateAnimationFinished();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
			{
				UpdateStateProcedureFinished();
			}
		}

		public override void Activate()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			// OVERRIDE_BY_PROCEDURE_SCRIPT is sent first and its CANCEL counterpart only in
			// UpdateStateProcedureFinished, so the script holds the employee for the whole
			// sequence.
			SendMessage(employee, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			DiscomfortCheck();

			// Skill defaults to 1.0 for an employee without BehaviorLabSpecialist; only a lab
			// specialist gets the skill for the procedure's required lab qualification, and only
			// then is it stored in PARAM_EMPLOYEE_SKILL.
			float skillParameter = 1.0f;
			if (employee.GetComponent<BehaviorLabSpecialist>() != null)
			{
				skillParameter = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel
					(m_stateData.GetProcedure().RequiredStatLabQualificationRef.Entry);
				SetParam(PARAM_EMPLOYEE_SKILL, skillParameter);
			}


			// The duration comes from GetActionTime with a base of 20 and the skill above; the
			// same value is waited out twice, once before each look at the viewer.
			float procedureDurationTime = GetActionTime(employee, 20, skillParameter);
			SetParam(PARAM_PROCEDURE_TIME, procedureDurationTime);
			// A patient who is not hospitalized is sent to sit on the bed and the employee waits
			// on that walk; for a hospitalized patient the script first waits for the stretcher to
			// go idle, then joins the same path.
			if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				WalkComponent walkComponent = patient.GetComponent<WalkComponent>();
				walkComponent.GoSit(GetEquipment(BED), MovementType.WALKING);
				SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
			}
			else
			{
				SwitchState(STATE_EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT);
			}
		}

		private void UpdateStateEmployeeWaitingForHospitalizedPatient()
		{
			// Stretcher idleness ends this wait; the next state still checks the patient's
			// WalkComponent before the employee moves.
			if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
			{
				SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
			}
		}
		private void UpdateStateEmployeeWaitingForPatient()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent walkComponent = patient.GetComponent<WalkComponent>();
			// Once the patient stops walking, the employee reserves the medicine cabinet before
			// walking to its default use position, so the object is held for the Activate call on
			// arrival.
			if (!walkComponent.IsBusy())
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(MEDICINE));
				employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(MEDICINE).GetDefaultUsePosition(), GetEquipment(MEDICINE).GetFloorIndex(), MovementType.WALKING);
				SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
			}
		}

		private void UpdateStateEmployeeGoingToCabinet()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent walkComponent = employee.GetComponent<WalkComponent>();
			if (!walkComponent.IsBusy())
			{
				// SINGLE_USE is not interrupted by the script; the next state waits for
				// UseComponent to stop being busy on its own.
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_EMPLOYEE_USING_CABINET);
			}
		}

		private void UpdateStateEmployeeUsingCabinet()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			UseComponent useComponent = employee.GetComponent<UseComponent>();
			if (!useComponent.IsBusy())
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				WalkComponent walkComponent = employee.GetComponent<WalkComponent>();
				// The employee stands at the RIGHT lying-interaction position, using the patient's
				// floor index rather than the cabinet's.
				walkComponent.SetDestination(patient.GetComponent<BehaviorPatient>().GetLyingInteractionPosition(LyingInteractionPositions.RIGHT),
					patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
				SwitchState(STATE_EMPLOYEE_GOING_TO_PATIENT);
			}
		}

		private void UpdateStateEmployeeGoingToPatient()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent walkComponent = employee.GetComponent<WalkComponent>();
			if (!walkComponent.IsBusy())
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				AnimModelComponent animModelComponent = employee.GetComponent<AnimModelComponent>();
				BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
				// The employee faces the patient and perk modifiers apply, then in, idle and out
				// examination animations are queued; the give-contrast state waits until the whole
				// queue leaves the model idle.
				animModelComponent.SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
				CheckPerkModifiers(patient, employee);
				employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_in", false, true);
				employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_idle", false, false);
				employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_out", false, false);
				SwitchState(STATE_EMPLOYEE_GIVE_CONTRAST);
			}
		}
		
		private void UpdateStateEmployeeGiveContrast()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			if (employee.GetComponent<AnimModelComponent>().IsIdle())
			{
				// The control panel is reserved here and used on arrival in
				// UpdateStateProcedureStart, so PROCEDURE_START covers the walk to the panel.
				employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(CONTROL_PANEL));
				WalkComponent walkComponent = employee.GetComponent<WalkComponent>();
				walkComponent.SetDestination(GetEquipment(CONTROL_PANEL).GetDefaultUsePosition(), GetEquipment(CONTROL_PANEL).GetFloorIndex(), MovementType.WALKING);
				SwitchState(STATE_PROCEDURE_START);
			}
		}

		private void UpdateStateProcedureStart()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			if (!employee.GetComponent<WalkComponent>().IsBusy())
			{
				// The UNTIL_INTERRUPTED use lasts until UpdateStateEmployeeTurnToViewer calls
				// Interrupt; the viewer is forced to frame 1 here and back to frame 0 in
				// UpdateStateAnimationFinished.
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				Entity viewer = GetEquipment(VIEWER);
				viewer.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				GetEquipment(MACHINE).GetComponent<AnimModelComponent>().PlayAnimation("move_start", false);
				SwitchState(STATE_EMPLOYEE_TURN_TO_VIEWER);
			}
		}

		private void UpdateStateEmployeeTurnToViewer()
		{
			// Waits until m_timeInState exceeds PARAM_PROCEDURE_TIME; with a duration of 12 the
			// employee stays at the panel until the timer passes 12, then the use is interrupted
			// and stand_look plays facing the viewer's use orientation.
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				employee.GetComponent<UseComponent>().Interrupt();
				employee.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(VIEWER).GetUseOrientation());
				employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_look", false);
				SwitchState(STATE_PROCEDURE_ONLINE);
			}
		}

		private void UpdateStateProcedureOnline()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			// After the look animation ends, the panel is reserved again before a second
			// UNTIL_INTERRUPTED use.
			if (employee.GetComponent<AnimModelComponent>().IsIdle())
			{
				employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(CONTROL_PANEL));
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				SwitchState(STATE_EMPLOYEE_TURN_TO_VIEWER_AGAIN);
			}
		}

		private void UpdateStateEmployeeTurnToViewerAgain()
		{
			// The same wait and look as UpdateStateEmployeeTurnToViewer, but it leads to the
			// closing steps instead of another timed panel session.
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				employee.GetComponent<UseComponent>().Interrupt();
				employee.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(VIEWER).GetUseOrientation());
				employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_look", false);
				SwitchState(STATE_ANIMATION_FINISHED);
			}
		}
		
		private void UpdateStateAnimationFinished()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			// A third panel use starts and stays active while the viewer returns to frame 0 and
			// the machine plays move_end.
			if (employee.GetComponent<AnimModelComponent>().IsIdle())
			{
				employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(CONTROL_PANEL));
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				Entity viewer = GetEquipment(VIEWER);
				viewer.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				GetEquipment(MACHINE).GetComponent<AnimModelComponent>().PlayAnimation("move_end", false);
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}
		
		private void UpdateStateProcedureFinished()
		{
			Entity machine = GetEquipment(MACHINE);
			// Completion depends on the machine, not the employee: after move_end finishes, the
			// panel use is interrupted, the override is cancelled and IDLE makes IsIdle return
			// true.
			if (machine.GetComponent<AnimModelComponent>().IsIdle())
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				employee.GetComponent<UseComponent>().Interrupt();
				SendMessage(employee, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				SwitchState(STATE_IDLE);
			}
		}
		
		/// <summary>
		/// An employee with PERK_COMFORTING adds no discomfort and reveals the perk if it is still
		/// hidden; any other employee gives the patient the discomfort modifier of the patient's
		/// active examination.
		/// </summary>
		private void DiscomfortCheck()
		{
			var patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			var employee = m_stateData.m_procedureScene.EmployeeCharacter;
			if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
			{
				if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
				{
					// Like Activate, allows for an employee without BehaviorLabSpecialist.
					BehaviorLabSpecialist labSpecialist = employee.GetComponent<BehaviorLabSpecialist>();
					// The second argument is the specialist's bookmarked flag, and it is false
					// when there is no specialist component.
					employee.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", labSpecialist != null && labSpecialist.m_state.m_bookmarked);
				}
			}
			else
			{
				patient.GetComponent<MoodComponent>()
					.AddDiscomfortModifier(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry );
			}
		}

		public override bool IsIdle()
		{
			// Completion is judged by state name alone, so any other state, including
			// PROCEDURE_DELAYED, counts as busy.
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
