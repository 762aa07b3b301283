/*
 * Runs a nurse's check-up round through hospitalized patients as a per-frame state machine.
 * Activate stores the nurse's patient-care skill and zeroes a check-up counter. It overrides the
 * nurse's behavior by message and walks her to the object connected to the first bed needing a
 * check-up. After a 10/skill second check, a patient with checked symptoms gets a report typed at
 * the nurse's desk, which plans examinations and counts toward a limit of four. A patient without
 * symptoms goes straight back to bed. FindPatient then claims the next patient, and
 * FreeNurseAndPatient releases any claim, cancels the override and goes idle.
 */
namespace Solrelix
{
	public class ProcedureScriptControlNursePatientCare : ProcedureScript
	{
		// STATES
		public const string STATE_IDLE = "IDLE";
		public const string STATE_GOING_TO_PATIENT = "GOING_TO_PATIENT";
		public const string STATE_NURSE_CHECKING = "NURSE_CHECKING";
		public const string STATE_NURSE_GOING_TO_DESK = "NURSE_GOING_TO_DESK";
		public const string STATE_NURSE_WRITING_REPORT = "NURSE_WRITING_REPORT";
		public const string STATE_NURSE_FINISHING_REPORT = "NURSE_FINISHING_REPORT";

		// PARAMS
		// Nurse skills
		private const int PARAM_EMPLOYEE_SKILL = 0;
		/// <summary>
		/// Counts reports written in this round; FindPatient stops claiming patients once it
		/// reaches 4.
		/// </summary>
		private const int PARAM_CHECK_UP_PATIENT = 1;

		// EQUIPMENT
		private const int BED = 0;
		private const int CABINET = 1;

		public ProcedureScriptControlNursePatientCare()
			: base()
		{
		}

		public override void ScriptUpdate(float deltaTime)
		{
			this.m_stateData.m_timeInState += deltaTime;

			if(m_stateData.m_state == STATE_GOING_TO_PATIENT)
				this.UpdateStateGoingToPatient();
			else if(m_stateData.m_state == STATE_NURSE_CHECKING)
				this.UpdateStateNurseChecking();
			else if(m_stateData.m_state == STATE_NURSE_GOING_TO_DESK)
				this.UpdateStateNurseGoingToDesk();
			else if(m_stateData.m_state == STATE_NURSE_WRITING_REPORT)
				this.UpdateStateNurseWritingReport();
			else if(m_stateData.m_state == STATE_NURSE_FINISHING_REPORT)
				this.UpdateStateNurseFinishingReport();
		}

		public override void Activate()
		{
			// The skill level is the divisor of the waits in NURSE_CHECKING and
			// NURSE_WRITING_REPORT: skill 2 gives 5 seconds each, skill 4 gives 2.5.
			float nurseSkillLevel = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_QUALIF_PATIENT_CARE");
			SetParam(PARAM_EMPLOYEE_SKILL, nurseSkillLevel);
			SetParam(PARAM_CHECK_UP_PATIENT, 0);

			GLib.Entity nurseEntity = m_stateData.m_procedureScene.MainCharacter;
			// Takes control of the nurse from her behavior, and FreeNurseAndPatient hands it back.
			// The nurse's behavior claims the patient before the start. If the room is null or has no
			// patient, the nurse is handed back at once.
			SendMessage(nurseEntity, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			Room roomEntity = m_stateData.m_procedureScene.m_room.GetEntity();
			if(roomEntity != null)
			{
				// Unlike FindPatient, Activate does not claim the patient itself; per the comment
				// above, the nurse's behavior has already done so.
				this.m_stateData.m_procedureScene.m_equipment[BED] = MapScriptInterface.Instance.GetFirstHospitalizedPatientForCheckUp(roomEntity);
				if(this.m_stateData.m_procedureScene.m_equipment[BED] != null)
				{
					// Without a connected object the nurse has nowhere to stand, so the override
					// is released.
					this.m_stateData.m_procedureScene.m_equipment[CABINET] = GetEquipment(BED).GetConnectedSlotObject(0);
					if(this.m_stateData.m_procedureScene.m_equipment[CABINET] != null)
					{
						MoveCharacter(nurseEntity, GetEquipment(CABINET).GetDefaultUsePosition(), GetEquipment(CABINET).GetFloorIndex());
						SwitchState(STATE_GOING_TO_PATIENT);
					} else
					{
						FreeNurseAndPatient();
					}

				} else
				{
					FreeNurseAndPatient();
				}
			} else
			{
				FreeNurseAndPatient();
			}
		}

		private void FindPatient()
		{
			GLib.Entity nurseEntity = m_stateData.m_procedureScene.MainCharacter;

			// Avoid situations in which the nurse is running too much without effectively curing patients
			if(this.GetParam(PARAM_CHECK_UP_PATIENT) < 4.0f)
			{
				Room room = m_stateData.m_procedureScene.m_room.GetEntity();
				if(room != null)
				{
					// Look for a patient that should receive a check up
					this.m_stateData.m_procedureScene.m_equipment[BED] = MapScriptInterface.Instance.GetFirstHospitalizedPatientForCheckUp(room);
					if(this.m_stateData.m_procedureScene.m_equipment[BED] != null)
					{
						GLib.Entity patientEntity = GetEquipment(BED).Owner;
						// A patient is claimed only if hospitalization reports free and no nurse
						// is set. The claim writes the hospitalization state field directly
						// instead of calling SwitchState.
						if(patientEntity != null  && patientEntity.GetComponent<HospitalizationComponent>().IsFree() &&
								patientEntity.GetComponent<BehaviorPatient>().m_state.m_nurse == null)
						{
							patientEntity.GetComponent<BehaviorPatient>().m_state.m_nurse = nurseEntity;
							patientEntity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.OverridenByNurseCheckUp;

							// And start the checking operation
							this.m_stateData.m_procedureScene.m_equipment[CABINET] = GetEquipment(BED).GetConnectedSlotObject(0);
							if(this.m_stateData.m_procedureScene.m_equipment[CABINET] != null)
							{
								MoveCharacter(nurseEntity, GetEquipment(CABINET).GetDefaultUsePosition(), GetEquipment(CABINET).GetFloorIndex());
								SwitchState(STATE_GOING_TO_PATIENT);
							} else
							{
								FreeNurseAndPatient();
							}
						} else
						{
							// The patient is taken by someone else; FreeNurseAndPatient resets a
							// patient only when its nurse is this one, so another nurse's claim
							// stays intact.
							FreeNurseAndPatient();
						}
					} else
					{
						// Maybe assigned room is wrong. Pick other Id room and try again
						Room roomEntity = MapScriptInterface.Instance.FindRoomWithTagInDepartmentForPatientCheckUp(nurseEntity.GetComponent<BehaviorNurse>().GetDepartment(), "patient_medicine");
						if(roomEntity != null)
						{
							// The new room replaces the scene's room, and the retry passes through
							// the same check-up limit again.
							this.m_stateData.m_procedureScene.m_room = roomEntity;
							FindPatient();
						} else
						{
							FreeNurseAndPatient();
						}
					}
				} else
				{
					FreeNurseAndPatient();
				}
			} else
			{
				FreeNurseAndPatient();
			}
		}

		private void UpdateStateGoingToPatient()
		{
			GLib.Entity nurseEntity = m_stateData.m_procedureScene.MainCharacter;

			if(!nurseEntity.GetComponent<WalkComponent>().IsBusy())
			{
				SpeakCharacter(nurseEntity, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_QUESTION", -1.0f);
				// Despite the variable name this is the bed slot; the nurse faces opposite the
				// bed's use orientation.
				TileObject patientCabinet = GetEquipment(BED);
				nurseEntity.GetComponent<AnimModelComponent>().SetDirection(patientCabinet.GetOppositeUseOrientation());
				nurseEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				SwitchState(STATE_NURSE_CHECKING);
			}
		}

		private void UpdateStateNurseChecking()
		{
			// Waits 10/skill seconds, e.g. skill 2.5 gives 4 seconds, before examining the
			// patient.
			if(m_stateData.m_timeInState > 10.0f / this.GetParam(PARAM_EMPLOYEE_SKILL))
			{
				NurseCheck();
			}
		}

		private void NurseCheck()
		{
			GLib.Entity nurseEntity = m_stateData.m_procedureScene.MainCharacter;
			TileObject patientBedObject = GetEquipment(BED);
			// The component null check catches a bed whose owner is no longer hospitalized.
			if(patientBedObject != null && patientBedObject.Owner != null &&
				patientBedObject.Owner.GetComponent<HospitalizationComponent>() != null)
			{
				SilenceCharacter(nurseEntity);

				GLib.Entity patientEntity = patientBedObject.Owner;
				int nCheckedSymptoms = patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetCheckupSymptomCount();

				// If the patient has symptoms

				if(nCheckedSymptoms > 0)
				{
					// Checked symptoms are reset before branching, so they are not reported again
					// on a later check-up.
					patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.ResetCheckupOnSymptoms();

					// If the patient has a doctor on, just let him/her know
					if(patientEntity.GetComponent<BehaviorPatient>().m_state.m_waitingForPlayer)
					{
						// A patient waiting for the player only has the check-up timer zeroed, and
						// the nurse is released without writing a report.
						patientEntity.GetComponent<HospitalizationComponent>().m_state.m_checkUpTime = 0;
						FreeNurseAndPatient();
					} else
					{
						// Else, do the final report
						// Look for the nurse's desk
						TileObject nurseDesk = nurseEntity.GetComponent<EmployeeComponent>().GetWorkChair();
						// The nurse prefers sitting at her work chair and otherwise walks to the
						// work desk's use position.
						if(nurseDesk != null)
						{
							nurseEntity.GetComponent<WalkComponent>().GoSit(nurseDesk);
						} else
						{
							TileObject workDesk = nurseEntity.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
							nurseEntity.GetComponent<WalkComponent>().SetDestination(workDesk.GetDefaultUsePosition(), workDesk.GetFloorIndex());
						}

						SwitchState(STATE_NURSE_GOING_TO_DESK);
					}
				} else	// If he doesn't have symptoms...
				{
					// No symptoms: the timer is reset and the patient is unclaimed and returned to
					// InBed. The next patient is sought without adding to the check-up counter,
					// which only UpdateStateNurseFinishingReport increments.
					patientBedObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_checkUpTime = 0;
					patientBedObject.Owner.GetComponent<BehaviorPatient>().m_state.m_nurse = null;
					patientBedObject.Owner.GetComponent<HospitalizationComponent>().SwitchState(HospitalizationState.InBed);
					FindPatient();
				}
			} else
			{
				FreeNurseAndPatient();
			}
		}

		private void UpdateStateNurseGoingToDesk()
		{
			GLib.Entity nurseEntity = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent walkComponent = nurseEntity.GetComponent<WalkComponent>();

			if(!nurseEntity.GetComponent<WalkComponent>().IsBusy())
			{
				// The typing intro plays once, then the typing idle loops until
				// NURSE_WRITING_REPORT queues the outro.
				nurseEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
				nurseEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);
				nurseEntity.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_COMPUTER_TYPE", GLib.SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
				SwitchState(STATE_NURSE_WRITING_REPORT);
			}
		}

		public void UpdateStateNurseWritingReport()
		{
			// Same 10/skill second wait as the check.
			if(m_stateData.m_timeInState > 10.0f / this.GetParam(PARAM_EMPLOYEE_SKILL))
			{
				GLib.Entity nurseEntity = m_stateData.m_procedureScene.EmployeeCharacter;
				nurseEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);
				SwitchState(STATE_NURSE_FINISHING_REPORT);
			}
		}

		private void UpdateStateNurseFinishingReport()
		{
			GLib.Entity nurseEntity = m_stateData.m_procedureScene.EmployeeCharacter;

			// Waits until the queued sit_type_out has finished.
			if(nurseEntity.GetComponent<AnimModelComponent>().IsIdle())
			{
				TileObject patientBedObject = GetEquipment(BED);
				if(patientBedObject != null && patientBedObject.Owner != null)
				{
					GLib.Entity patientEntity = patientBedObject.Owner;

					patientEntity.GetComponent<HospitalizationComponent>().m_state.m_checkUpTime = 0;

					ProcedureComponent procedureComponent = patientEntity.GetComponent<ProcedureComponent>();
					Room room = MapScriptInterface.Instance.GetRoomAt(patientEntity.GetComponent<WalkComponent>());

					// Plan the department's round examinations
					Department department = patientEntity.GetComponent<BehaviorPatient>().GetDepartment();
					GameDBDepartment departmentType = department.GetDepartmentType();
					// Every non-null round examination of the patient's department type is
					// appended to the planned queue before the preemptive exams are planned.
					foreach(DatabaseEntryRef<GameDBExamination> exam in departmentType.PatientRoundsExaminations)
					{
						if(exam != null)
						{
							procedureComponent.m_state.m_procedureQueue.m_plannedExaminations.Add(exam.Entry);
						}
					}

					// Handle perks of the expert nurse
					CheckPerkModifiers(patientEntity, nurseEntity);

					// And plan the required exams.
					procedureComponent.PlanPreemptiveExaminationsForMedicalCondition(
						patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition,
						patientEntity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(),
						room,
						true);

					// Increment the number of check ups done
					float currentCheckUps = this.GetParam(PARAM_CHECK_UP_PATIENT);
					// Counting here makes FindPatient stop after four reports. The nurse earns 10
					// points, and the patient is unclaimed and returned to InBed before the next
					// search.
					this.SetParam(PARAM_CHECK_UP_PATIENT, currentCheckUps + 1);

					nurseEntity.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(10);
					patientBedObject.Owner.GetComponent<BehaviorPatient>().m_state.m_nurse = null;
					patientBedObject.Owner.GetComponent<HospitalizationComponent>().SwitchState(HospitalizationState.InBed);
					FindPatient();
				} else
				{
					FreeNurseAndPatient();
				}
			}
		}

		private void FreeNurseAndPatient()
		{
			GLib.Entity nurseEntity = m_stateData.m_procedureScene.EmployeeCharacter;

			TileObject patientBedObject = GetEquipment(BED);
			if(patientBedObject != null && patientBedObject.Owner != null)
			{
				// Only a patient claimed by this nurse is reset, so a bed whose patient belongs to
				// another nurse is left alone.
				if(patientBedObject.Owner.GetComponent<BehaviorPatient>().m_state.m_nurse == nurseEntity)
				{
					patientBedObject.Owner.GetComponent<BehaviorPatient>().m_state.m_nurse = null;
					patientBedObject.Owner.GetComponent<HospitalizationComponent>().SwitchState(HospitalizationState.InBed);
				}
			}

			// Every failure path ends here: the nurse's behavior gets control back and the script
			// reports idle.
			SendMessage(nurseEntity, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
			SwitchState(STATE_IDLE);
		}

		public override bool IsIdle()
		{
			return this.m_stateData.m_state == STATE_IDLE;
		}
	}
}
