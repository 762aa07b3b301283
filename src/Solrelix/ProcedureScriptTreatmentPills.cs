/*
 * Scripts a nurse giving pills to a patient. Activate overrides the nurse's AI, shows a pills
 * bubble, sends the nurse to the default use position of equipment 0 and reserves that equipment.
 * Each ScriptUpdate adds frame time to m_stateData.m_timeInState and runs the current state. When
 * the walk ends the nurse uses the cabinet once; when the use ends she walks to the patient and
 * turns to face them. After more than 2 s of talking, the override is lifted, the patient shows a
 * happy bubble, patient-care skill grows and the script goes idle.
 */
using UnityEngine;
using EntityID = GLib.EntityID;

namespace Solrelix
{
	public class ProcedureScriptTreatmentPills : ProcedureScript
	{
		/// <summary>
		/// Reached only from UpdateStateNurseTalking; IsIdle compares against it.
		/// </summary>
		public const string STATE_IDLE = "IDLE";

		public const string STATE_NURSE_GOING_TO_CABINET = "NURSE_GOING_TO_CABINET";
		public const string STATE_NURSE_USING_CABINET = "NURSE_USING_CABINET";
		public const string STATE_NURSE_GOING_TO_PATIENT = "NURSE_GOING_TO_PATIENT";
		public const string STATE_NURSE_TALKING = "NURSE_TALKING";

		public ProcedureScriptTreatmentPills ()
		{

		}

		public override void Activate()
		{
			m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_PILLS", -1.0f);
			// The walk target and the reserved object are both GetEquipment(0), so the procedure
			// needs at least that one equipment entry.
			m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<WalkComponent>().SetDestination(GetEquipment(0).GetDefaultUsePosition(), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
			m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<UseComponent>().ReserveObject(GetEquipment(0));

			SwitchState (STATE_NURSE_GOING_TO_CABINET);
		}

		public override void ScriptUpdate (float deltaTime)
		{
			// Incremented before dispatch; only the talking state reads it, with its 2 s
			// threshold.
			m_stateData.m_timeInState += deltaTime;

			if(m_stateData.m_state == STATE_NURSE_GOING_TO_CABINET)
			{
				UpdateStateNurseGoingToCabinet();
			}
			else if(m_stateData.m_state == STATE_NURSE_USING_CABINET)
			{
				UpdateStateNurseUsingCabinet();
			}
			else if(m_stateData.m_state == STATE_NURSE_GOING_TO_PATIENT)
			{
				UpdateStateNurseGoingToPatient();
			}
			else if(m_stateData.m_state == STATE_NURSE_TALKING)
			{
				UpdateStateNurseTalking();
			}
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

		void UpdateStateNurseGoingToCabinet()
		{
			if(!m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<WalkComponent>().IsBusy())
			{
				// Runs only once the walk toward the cabinet is no longer busy; SINGLE_USE lets
				// UseComponent.IsBusy signal the end of the use in the next state.
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_NURSE_USING_CABINET);
			}
		}

		void UpdateStateNurseUsingCabinet()
		{
			if(!m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<UseComponent>().IsBusy())
			{
				var patient = m_stateData.m_procedureScene.m_patient.GetEntity ();
				// The target is the patient's interaction position on the patient's current floor,
				// read when the cabinet use ends.
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<WalkComponent>().SetDestination(patient.GetComponent<BehaviorPatient>().GetInteractionPosition(), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().HideBubble();
				SwitchState(STATE_NURSE_GOING_TO_PATIENT);
			}
		}

		void UpdateStateNurseGoingToPatient()
		{
			if(!m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<WalkComponent>().IsBusy())
			{
				// turn towards patient
				var patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity ();
				// The nurse's direction and the patient's direction both come from the patient's
				// BehaviorPatient, with the nurse as the partner, so each faces the other.
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<AnimModelComponent>().SetDirection(patientEntity.GetComponent<BehaviorPatient>().GetInteractionOrientation(m_stateData.m_procedureScene.Nurse.GetEntity()));
				patientEntity.GetComponent<AnimModelComponent>().SetDirection(patientEntity.GetComponent<BehaviorPatient>().GetInteractionOrientationSelf(m_stateData.m_procedureScene.Nurse.GetEntity()));
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				SwitchState(STATE_NURSE_TALKING);
			}
		}

		void UpdateStateNurseTalking()
		{
			// Waits more than 2 s in this state before finishing.
			if(m_stateData.m_timeInState > 2)
			{
				// The AI override is cancelled before the bubble is set and before the 20
				// patient-care skill points are added.
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				// patient is pleased
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", -1f);

				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_QUALIF_PATIENT_CARE",20);

				SwitchState (STATE_IDLE);
			}
		}
	}
}
