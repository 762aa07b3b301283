/*
 * Scripts a patient delivering a sample to a lab specialist, using the same walk and talk sequence
 * as the results hand-over. Here the patient plays the hand-over animation. Activate first moves
 * the patient's lab procedures to being-delivered, overrides the specialist's AI and sends the
 * specialist toward the patient. ScriptUpdate then advances m_stateData.m_timeInState and
 * dispatches on m_stateData.m_state through walking, speaking, a return walk and delivery. Both
 * the specialist's bubble and the patient's bubble show the icon of the first queued lab
 * procedure's examination, so that queue must be non-empty throughout. The last state checks perk
 * modifiers, releases the specialist into a sample-storing state and reaches IDLE.
 */
using UnityEngine;
using EntityID = GLib.EntityID;

namespace Solrelix
{
	public class ProcedureScriptStatLabSample : ProcedureScript
	{
		public const string STATE_IDLE = "IDLE";

		public const string STATE_SPECIALIST_WALKING = "SPECIALIST_WALKING";
		public const string STATE_SPECIALIST_WALKING_EXTRA_STEP = "SPECIALIST_WALKING_EXTRA_STEP";

		public const string STATE_SPECIALIST_SPEAKING = "SPECIALIST_SPEAKING";

		public const string STATE_PATIENT_SPEAKING = "PATIENT_SPEAKING";

		public const string STATE_PATIENT_WALKING = "PATIENT_WALKING";

		public const string STATE_SAMPLE_DELIVERED = "SAMPLE_DELIVERED";

		public ProcedureScriptStatLabSample()
		{
		}

		public override void ScriptUpdate (float deltaTime)
		{
			// Accumulated before dispatch, so the thresholds in the state methods count this
			// frame.
			m_stateData.m_timeInState += deltaTime;

			// A plain if rather than else-if: a switch to the extra-step state made here is
			// handled by the next check in the same update.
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
			else if (m_stateData.m_state == STATE_SAMPLE_DELIVERED)
			{
				UpdateStateSampleDelivered();
			}
		}

		public override void Activate ()
		{
			var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();
			var patient = m_stateData.m_procedureScene.m_patient.GetEntity ();
			// Done before anything else in the sequence, so the patient's lab procedures are
			// already marked as being delivered while the specialist is still walking.
			patient.GetComponent<ProcedureComponent>().SwitchLabProceduresToBeingDelivered();

			// override specialist AI
			labSpecialist.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			// specialist goes to the same tile as the current patient
			// examination bubble
			var examIconIndex = patient.GetComponent<ProcedureComponent> ().m_state.m_procedureQueue.m_labProcedures[0].GetEntity().m_state.m_examination.Entry.IconIndex;
			// Index 0 of m_labProcedures is read without a check, so activation requires at least
			// one queued lab procedure.
			labSpecialist.GetComponent<SpeechComponent>().SetBubble ("BUBBLE_EMPTY", examIconIndex, 4.0f);

			// The destination is the patient's tile captured now; the walk is cut short once the
			// specialist leaves their home room.
			labSpecialist.GetComponent<WalkComponent>().SetDestination (patient.GetComponent<WalkComponent>().GetCurrentTile (), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);

			SwitchState (STATE_SPECIALIST_WALKING);
		}

		void UpdateStateSpecialistWalking()
		{
			var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();

			Room homeRoom = labSpecialist.GetComponent<EmployeeComponent> ().m_state.m_homeRoom.GetEntity ();

			Room currentRoom = MapScriptInterface.Instance.GetRoomAt(labSpecialist.GetComponent<WalkComponent>());

			// True once the room at the specialist's walk position is no longer their home room;
			// until then each update only re-checks.
			if (homeRoom != currentRoom)
			{
				// go one step further (collision bug)
				SwitchState (STATE_SPECIALIST_WALKING_EXTRA_STEP);
			}
		}

		void UpdateStateSpecialistWalkingExtraStep()
		{
			var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();

			// Lets the walk continue for a little over 0.2 s in this state, then halts it wherever
			// the specialist is.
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
			// More than 3 s of specialist speech passes before the patient replies and the
			// specialist's bubble is hidden.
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

				// next examination bubble
				var examIconIndex = patient.GetComponent<ProcedureComponent> ().m_state.m_procedureQueue.m_labProcedures[0].GetEntity().m_state.m_examination.Entry.IconIndex;
				patient.GetComponent<SpeechComponent>().SetBubble ("BUBBLE_EMPTY", examIconIndex, 4.0f);

				// patient goes to the specialist
				var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();
				// The target is the specialist's standing interaction position on the specialist's
				// floor, wherever the earlier stop left them.
				patient.GetComponent<WalkComponent>().SetDestination (labSpecialist.GetComponent<BehaviorLabSpecialist> ().GetStandingInteractionPosition(), labSpecialist.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);

				SwitchState (STATE_PATIENT_WALKING);
			}
		}

		void UpdateStatePatientWalking()
		{
			var patient = m_stateData.m_procedureScene.m_patient.GetEntity ();
			var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();

			// Once the patient's walk reports not busy, the pair is turned to face each other
			// using the patient's orientation helpers.
			if(!patient.GetComponent<WalkComponent>().IsBusy() )
			{
				patient.GetComponent<WalkComponent>().Stop ();

				labSpecialist.GetComponent<AnimModelComponent>().SetDirection (patient.GetComponent<BehaviorPatient>().GetInteractionOrientation(labSpecialist) );
				patient.GetComponent<AnimModelComponent>().SetDirection (patient.GetComponent<BehaviorPatient>().GetInteractionOrientationSelf(labSpecialist) );


				// The patient, not the specialist, plays the non-looping hand-over animation;
				// UpdateStateSampleDelivered waits for it to go idle.
				patient.GetComponent<AnimModelComponent>().PlayAnimation("stand_doc_give_receipt", false);	// PLAY

				SwitchState (STATE_SAMPLE_DELIVERED);
			}
		}

		void UpdateStateSampleDelivered()
		{
			var patient = m_stateData.m_procedureScene.m_patient.GetEntity ();

			if(patient.GetComponent<AnimModelComponent>().IsIdle() )
			{
				var labSpecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity ();

				// Perk modifiers are checked before the specialist's AI override is cancelled.
				CheckPerkModifiers(patient, labSpecialist);
				labSpecialist.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				// Written after the cancel message is sent, so the specialist's behavior state
				// ends as GoingToStoreSampleFromPatient.
				labSpecialist.GetComponent<BehaviorLabSpecialist>().m_state.m_labSpecialistState = LabSpecialistState.GoingToStoreSampleFromPatient;
				SwitchState (STATE_IDLE);
			}
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

	}
}
