/*
 * Scripts a doctor prescribing one or more treatments to a patient, with separate paths for
 * hospitalized and walking patients. Activate takes the doctor off AI control and marks the
 * doctor's home room as owned by this procedure. It then sends the doctor to a work chair, desk or
 * workplace tile, or to the lying patient's side. ScriptUpdate adds frame time to
 * m_stateData.m_timeInState and steps through the doctor arriving, the patient arriving or
 * sitting, and timed talk. The talk repeats while the next treatment is another prescription. The
 * finished state waits 2 s, reduces the patient's boredom, tells the doctor the procedure is done
 * and reaches IDLE.
 */
using UnityEngine;
using GLib;
using EntityID = GLib.EntityID;

namespace Solrelix
{
	public class ProcedureScriptTreatmentPrescription : ProcedureScript
	{
		public const string STATE_IDLE = "IDLE";

		public const string STATE_DOCTOR_START_TALKING = "DOCTOR_START_TALKING";
		public const string STATE_DOCTOR_STOP_TALKING = "DOCTOR_STOP_TALKING";
		public const string STATE_DOCTOR_GOING_TO_DESK = "DOCTOR_GOING_TO_DESK";
		public const string STATE_PATIENT_GOING_TO_DESK = "PATIENT_GOING_TO_DESK";
		public const string STATE_DOCTOR_FINISHED = "DOCTOR_FINISHED";

		// Constructor
		public ProcedureScriptTreatmentPrescription ()
		{
			
		}

		public override void ScriptUpdate (float deltaTime)
		{
			// Added before dispatch; the 5 s and 2 s thresholds below measure time spent in the
			// current state.
			m_stateData.m_timeInState += deltaTime;

			if(m_stateData.m_state == STATE_DOCTOR_START_TALKING)
			{
				UpdateStateDoctorStartTalking();
			}
			else if(m_stateData.m_state == STATE_DOCTOR_STOP_TALKING)
			{
				UpdateStateDoctorStopTalking();
			}
			else if(m_stateData.m_state == STATE_DOCTOR_GOING_TO_DESK)
			{
				UpdateStateDoctorGoingToDesk();
			}
			else if(m_stateData.m_state == STATE_PATIENT_GOING_TO_DESK)
			{
				UpdateStatePatientGoingToDesk();
			}
			else if(m_stateData.m_state == STATE_DOCTOR_FINISHED)
			{
				UpdateStateDoctorFinished();
			}
		}

		public override void Activate()
		{
			var doctor = m_stateData.m_procedureScene.Doctor.GetEntity ();
			var patient = m_stateData.m_procedureScene.m_patient.GetEntity ();

			EmployeeComponent doctorEmployeeComp = doctor.GetComponent<EmployeeComponent>();
			WalkComponent walkComp = doctor.GetComponent<WalkComponent> ();

			// Only logs an error for an unexpected doctor state; the script continues either way.
			// The null check covers only this test.
			if(    doctor.GetComponent<BehaviorDoctor>() != null
			       && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle
			       && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure
			       && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace
			)
			{
				doctor.LogError("Doctor is in a wrong state: "+ doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState);
			}

			// override doctor AI and disable AI for this specific doctor state
			SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			// set procedure on doctor's office - so that doctor can't be hired at the same place
			Room room = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity ();
			// Without a home room the procedure scene's room stays unset, and no room is marked as
			// owned.
			if(room != null)
			{
				m_stateData.m_procedureScene.m_room = room;
				room.m_roomPersistentData.m_currentProcedureOwner = this;
			}

			// Make doctor go to their work chair or into their office
			if(!doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctorEmployeeComp) && !patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// Walking patients only: a work chair takes priority, then the work desk's use
				// position, then the stored workplace tile. A GoSit already underway or finished
				// is not reissued.
				var workChair = doctorEmployeeComp.GetWorkChair();
				if(workChair != null)
				{
					if(!walkComp.IsSittingOn(workChair) && !walkComp.IsWalkingTo(workChair))
					{
						doctor.GetComponent<WalkComponent>().GoSit(doctorEmployeeComp.GetWorkChair(), MovementType.WALKING);
					}
				}
				else if(doctorEmployeeComp.m_state.m_workDesk != null)
				{
					walkComp.SetDestination(doctorEmployeeComp.m_state.m_workDesk.GetEntity().GetDefaultUsePosition(), 
					                                                                doctorEmployeeComp.m_state.m_workDesk.GetEntity().GetFloorIndex(), MovementType.WALKING);
				}
				else if(doctorEmployeeComp.m_state.m_workPlacePosition != walkComp.GetCurrentTile())
				{
					walkComp.SetDestination(doctorEmployeeComp.m_state.m_workPlacePosition, doctorEmployeeComp.m_state.m_workPlaceFloorIndex, MovementType.WALKING);
				}
			}
			
			// Hospitalized patient have already stopped walking so we kick them back in motion
			if(patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// For a hospitalized patient the doctor goes to the COLLAPSE_RIGHT lying position
				// on the patient's floor, whether or not the doctor was at the workplace.
				walkComp.SetDestination(patient.GetComponent<BehaviorPatient>().GetLyingInteractionPosition(LyingInteractionPositions.COLLAPSE_RIGHT), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
			}

			SwitchState (STATE_DOCTOR_GOING_TO_DESK);
		}

		public void UpdateStateDoctorGoingToDesk()
		{
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalkComponent = doctorEntity.GetComponent<WalkComponent>();
			// Waits for the doctor's walk to end. A doctor who did not need to move passes at
			// once.
			if(!doctorWalkComponent.IsBusy())
			{
				var patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity ();
				Vector2i doctorTile = doctorWalkComponent.GetCurrentTile();
				// A null room only triggers a warning; the sequence carries on.
				if(MapScriptInterface.Instance.GetRoomAt(doctorWalkComponent) == null)
				{
					doctorEntity.LogWarning("Doctor outside of their office when running ProcedureScriptTreatmentPrescription");
				}
				// Turn the doctor towards the patient
				if (patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					var behaviorPatient = patientEntity.GetComponent<BehaviorPatient>();
					doctorEntity.GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.COLLAPSE_RIGHT));
					doctorEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				}
				// The state switches before the patient is given a seat or walk. A hospitalized
				// patient gets neither, so the next state's busy check passes immediately.
				SwitchState(STATE_PATIENT_GOING_TO_DESK);
				// The doctor will order the nearest chair for the patient if one is available
				if(!patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					// The search runs from the doctor's tile, within the doctor's home room, for a
					// free object tagged "sitting" with patient access rights.
					TileObject closestSeat = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patientEntity, this, doctorTile, doctorEntity.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(), "sitting", AccessRights.PATIENT, false);
					if (closestSeat != null)
					{
						if(!patientEntity.GetComponent<WalkComponent>().IsSittingOn(closestSeat))
						{
							patientEntity.GetComponent<WalkComponent>().GoSit(closestSeat, MovementType.WALKING);
						}
					}
					else
					{
						// With no free seat, the patient walks to the doctor's interaction
						// position on the doctor's floor instead.
						patientEntity.GetComponent<WalkComponent>().SetDestination(doctorEntity.GetComponent<BehaviorDoctor>().GetInteractionPosition(), doctorEntity.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
					}
				}
			}
		}

		public void UpdateStatePatientGoingToDesk()
		{
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity ();
			WalkComponent patientWalkComponent = patientEntity.GetComponent<WalkComponent>();
			if(!patientWalkComponent.IsBusy())
			{
				SilenceCharacter(doctorEntity);

				// Turn the patient towards the doctor
				if(!patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized() && !patientWalkComponent.IsSitting() )
				{
					patientEntity.GetComponent<AnimModelComponent>().SetDirection(doctorEntity.GetComponent<BehaviorDoctor>().GetInteractionOrientation(patientEntity));
					patientEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				}
				SwitchState (STATE_DOCTOR_START_TALKING);
			}
		}

		public void UpdateStateDoctorStartTalking()
		{
			// Each talking turn waits more than 5 s before the doctor starts speaking.
			if(m_stateData.m_timeInState > 5)
			{
				var patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity ();
				Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();

				// patient is silent
				SilenceCharacter(patientEntity);

				ProcedureComponent procedureComponent = patientEntity.GetComponent<ProcedureComponent> ();
				// The bubble icon comes from the last entry of m_activeTreatmentStates, which must
				// therefore be non-empty.
				SpeakCharacter(doctorEntity, "DIALOGUE_STAFF_STATEMENT", procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates [procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates.Count - 1].m_treatment.Entry.IconIndex, -1f);

				if(patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					doctorEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
				}
				else
				{
					// doctor is talking - queue idle talking anim
					doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameIn, false, true);
					doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameIdle, true, false);
				}
				SwitchState (STATE_DOCTOR_STOP_TALKING);
			}
		}

		public void UpdateStateDoctorStopTalking()
		{
			var patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity ();
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			ProcedureComponent procedureComponent = patientEntity.GetComponent<ProcedureComponent> ();
			// A further wait of more than 5 s, so each prescription takes over 10 s of talking in
			// total.
			if(m_stateData.m_timeInState > 5)
			{
				if(patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					doctorEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
				}
				else
				{
					doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameOut, false, true);
				}
				
				SilenceCharacter(doctorEntity);

				// While the next treatment is another prescription, the doctor earns 10 points
				// toward applicable skills, the procedure moves on, and the talk cycle restarts.
				// Two consecutive prescriptions mean two talk cycles and one award.
				if (procedureComponent.GetNextTreatmentType() == TreatmentType.PRESCRIPTION)
				{
					doctorEntity.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications, 10);
					procedureComponent.SwitchToNextTreatment();
					SwitchState (STATE_DOCTOR_START_TALKING);
				}
				else
				{
					SwitchState (STATE_DOCTOR_FINISHED);
				}
			}
		}

		void UpdateStateDoctorFinished()
		{
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			// The 2 s is counted from entering this state, after the doctor has already been
			// silenced.
			if(m_stateData.m_timeInState > 2.0f)  //A bit of wait before the doctor returns to work so that it isn't cut off too abruptly
			{
				var patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity ();

				// The patient's boredom drops by 10 before the doctor is told the procedure has
				// finished.
				patientEntity.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10.0f));
				SendMessage(doctorEntity, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
				SwitchState(STATE_IDLE);
			}
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
