/*
 * Scripts a lab specialist handing test results to a patient. The specialist walks toward the
 * patient's tile and stops shortly after leaving their home room. The specialist speaks, the
 * patient answers, and the patient walks to the specialist, who plays a non-looping hand-over
 * animation. ScriptUpdate is polled with frame time, adds it to the shared
 * m_stateData.m_timeInState and dispatches on the string in m_stateData.m_state; each state method
 * calls SwitchState once its wait condition holds. Activate has to run first, since it takes the
 * specialist off AI control and starts the first walk; the final state gives control back and ends
 * in IDLE.
 */
using UnityEngine;
using EntityID = GLib.EntityID;

namespace Solrelix
{
	public class ProcedureScriptStatLabResult : ProcedureScript
	{
		/// <summary>
		/// Set only at the end of the results state; IsIdle compares against this value.
		/// </summary>
		public const string STATE_IDLE = "IDLE";

		public const string STATE_SPECIALIST_WALKING = "SPECIALIST_WALKING";
		public const string STATE_SPECIALIST_WALKING_EXTRA_STEP = "SPECIALIST_WALKING_EXTRA_STEP";

		public const string STATE_SPECIALIST_SPEAKING = "SPECIALIST_SPEAKING";

		public const string STATE_PATIENT_SPEAKING = "PATIENT_SPEAKING";

		public const string STATE_PATIENT_WALKING = "PATIENT_WALKING";

		public const string STATE_TAKING_RESULTS = "TAKING_RESULTS ";

		public ProcedureScriptStatLabResult()
		{
		}

		public override void ScriptUpdate (float deltaTime)
		{
			// Time is added before dispatch, so the 0.2 s and 3 s thresholds below include the
			// current frame.
			m_stateData.m_timeInState += deltaTime;

			// Not chained to the else-if below: when this call switches to the extra-step state,
			// the extra-step check runs in the same update.
			if (m_stateData.m_state == STATE_SPECIALIST_WALKING)
			{
				UpdateStateSpecialistWalking();
			}

			if (m_stateData.m_state == STATE_SPECIALIST_WALKING_EXTRA_STEP)
			{
				UpdateStateSpecialistWalkingExtraStep();
			}
			else if (m_stateData.m_state == STATE_SPECIALIST_SPEAKING)
			{
				UpdateStateSpecialistSpeaking();
			}
			else if (m_stateData.m_state == STATE_PATIENT_SPEAKING)
			{
				UpdateStatePatientSpeaking();
			}
			else if (m_stateData.m_state == STATE_PATIENT_WALKING)
			{
				UpdateStatePatientWalking();
			}
			else if (m_stateData.m_state == STATE_TAKING_RESULTS)
			{
				UpdateStateSampleTakingResults();
			}
		}

		public override void Activate ()
		{
			var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();
			var patient = m_stateData.m_procedureScene.m_patient.GetEntity ();

			// override specialist AI
			labSpecialist.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			// specialist goes to the same tile as the current patient
			// prescription bubble
			labSpecialist.GetComponent<SpeechComponent>().SetBubble ("BUBBLE_PRESCRIPTION", 4.0f);

			// The target is the patient's tile at activation time; it is not refreshed if the
			// patient moves afterwards.
			labSpecialist.GetComponent<WalkComponent>().SetDestination (patient.GetComponent<WalkComponent>().GetCurrentTile (), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);

			SwitchState (STATE_SPECIALIST_WALKING);
		}

		void UpdateStateSpecialistWalking()
		{
			var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();

			// Compared by reference with the room found at the specialist's walk position; while
			// the two match, this state does nothing and the walk continues.
			Room homeRoom = labSpecialist.GetComponent<EmployeeComponent> ().m_state.m_homeRoom.GetEntity ();

			Room currentRoom = MapScriptInterface.Instance.GetRoomAt(labSpecialist.GetComponent<WalkComponent>());

			if (homeRoom != currentRoom)
			{
				// go one step further (collision bug)
				SwitchState (STATE_SPECIALIST_WALKING_EXTRA_STEP);
			}
		}

		void UpdateStateSpecialistWalkingExtraStep()
		{
			var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();

			// The walk set in Activate keeps running until a little over 0.2 s has passed in this
			// state; only then is it halted, even if the patient's tile has not been reached.
			if (m_stateData.m_timeInState > 0.2f)
			{
				labSpecialist.GetComponent<WalkComponent>().Stop ();
				labSpecialist.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);


				// next bubble
				labSpecialist.GetComponent<SpeechComponent>().SetBubble ("BUBBLE_NEXT", -1.0f);

				// next dialog
				labSpecialist.GetComponent<SpeechComponent>().PlayDialogue ("DIALOGUE_STAFF_NEXT");

				SwitchState (STATE_SPECIALIST_SPEAKING);
			}
		}

		void UpdateStateSpecialistSpeaking()
		{
			// After more than 3 s of the specialist speaking, the patient speaks, using the same
			// -1 bubble duration the specialist got.
			if (m_stateData.m_timeInState > 3)
			{
				var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();
				var patient = m_stateData.m_procedureScene.m_patient.GetEntity ();

				// next dialog
				SpeakCharacter(patient, "DIALOGUE_PATIENT_STATEMENT", "BUBBLE_NEXT", -1.0f);

				// hide specialist bubble
				labSpecialist.GetComponent<SpeechComponent>().HideBubble();

				SwitchState (STATE_PATIENT_SPEAKING);
			}
		}

		void UpdateStatePatientSpeaking()
		{
			if (m_stateData.m_timeInState > 3)
			{
				var patient = m_stateData.m_procedureScene.m_patient.GetEntity ();

				// next prescription bubble
				patient.GetComponent<SpeechComponent>().SetBubble ("BUBBLE_PRESCRIPTION", 4.0f);

				// patient goes to the specialist
				var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();
				// The patient heads to the specialist's standing interaction spot, on the floor
				// the specialist is on, so the meeting point follows wherever the specialist
				// stopped.
				patient.GetComponent<WalkComponent>().SetDestination (labSpecialist.GetComponent<BehaviorLabSpecialist> ().GetStandingInteractionPosition(), labSpecialist.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);

				SwitchState (STATE_PATIENT_WALKING);
			}
		}

		void UpdateStatePatientWalking()
		{
			var patient = m_stateData.m_procedureScene.m_patient.GetEntity ();

			// Proceeds once the patient's walk is no longer busy; Stop is still called before the
			// idle animation is played.
			if(!patient.GetComponent<WalkComponent>().IsBusy() )
			{
				patient.GetComponent<WalkComponent>().Stop ();
				patient.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();

				// Both orientations come from the patient's BehaviorPatient, with the specialist
				// as the partner, so the two end up facing each other.
				labSpecialist.GetComponent<AnimModelComponent>().SetDirection (patient.GetComponent<BehaviorPatient>().GetInteractionOrientation(labSpecialist) );
				patient.GetComponent<AnimModelComponent>().SetDirection (patient.GetComponent<BehaviorPatient>().GetInteractionOrientationSelf(labSpecialist) );

				// Non-looping (false), which lets the next state wait for
				// AnimModelComponent.IsIdle as its end signal.
				labSpecialist.GetComponent<AnimModelComponent>().PlayAnimation("stand_doc_give_receipt", false);	// PLAY

				SwitchState (STATE_TAKING_RESULTS);
			}
		}

		void UpdateStateSampleTakingResults()
		{
			var patient = m_stateData.m_procedureScene.m_patient.GetEntity ();
			var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();

			if(labSpecialist.GetComponent<AnimModelComponent>().IsIdle() )
			{
				// The lab procedures are finished before either side's link is cleared.
				patient.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();
				// lab specialist finished
				labSpecialist.GetComponent<BehaviorLabSpecialist>().CurrentPatient = null;
				patient.GetComponent<BehaviorPatient>().m_state.m_labSpecialist = null;

				// The science-education skill always gets 10 points; biochemistry gets 10 more
				// only if the specialist already has that skill.
				labSpecialist.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION",10);

				if (labSpecialist.GetComponent<EmployeeComponent> ().HasSkill ("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"))
				{
					labSpecialist.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY",10);
				}

				// Sent last, after the links are cleared and the points are added, so the
				// specialist's AI resumes with the procedure already closed.
				labSpecialist.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));

				SwitchState (STATE_IDLE);
			}
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

	}
}
