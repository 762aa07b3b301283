/*
 * Drives one treatment as a per-frame state machine. The employee (a doctor or a lab specialist)
 * and the patient move through these stages: the patient is seated or laid down, the employee
 * fetches equipment, positions at the patient, has the patient change clothing if needed, plays
 * the treatment animation for a skill-scaled time, and may wait at a mobile station. The patient
 * is then re-dressed, the equipment is returned, biohazard waste may be disposed of, hands are
 * washed, and rewards are handed out. Activate chooses the entry state, and ScriptUpdate then
 * dispatches on m_stateData.m_state each frame. The states share the param slots and equipment
 * slots of the base script. PARAM_PROCEDURE_FINISHED switches the dress and cabinet states from
 * their first-pass to their second-pass behaviour.
 */
namespace Solrelix
{
	public class ProcedureScriptTreatmentProcedure : ProcedureScript
	{
		/// <summary>
		/// State names are compared as strings in ScriptUpdate. STATE_DELAY, STATE_IDLE and
		/// STATE_STARTED have no branch there, so in those states an update only accumulates
		/// m_timeInState.
		/// </summary>
		public const string STATE_DELAY = "DELAY";
		public const string STATE_IDLE = "IDLE";
		public const string STATE_STARTED = "STARTED";
		public const string STATE_EMPLOYEE_ORDERING_PATIENT_SIT = "EMPLOYEE_ORDERING_PATIENT_SIT";
		public const string STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";
		public const string STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";
		public const string STATE_EMPLOYEE_ORDERING_PATIENT = "EMPLOYEE_ORDERING_PATIENT";
		public const string STATE_EMPLOYEE_GOING_TO_PROCEDURE = "EMPLOYEE_GOING_TO_PROCEDURE";
		public const string STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT = "EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT";
		public const string STATE_EMPLOYEE_GOING_TO_CABINET = "EMPLOYEE_GOING_TO_CABINET";
		public const string STATE_EMPLOYEE_USING_CABINET = "EMPLOYEE_USING_CABINET";
		public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
		public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
		public const string STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";
		public const string STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";
		public const string STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";
		public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
		public const string STATE_GOING_TO_MOBILE_WAIT = "GOING_TO_MOBILE_WAIT";
		public const string STATE_USE_MOBILE_WAIT = "USE_MOBILE_WAIT";
		public const string STATE_USE_MOBILE_WAIT_STOP = "USE_MOBILE_WAIT_STOP";
		public const string STATE_GOING_TO_SINK = "GOING_TO_SINK";
		public const string STATE_USE_SINK = "USE_SINK";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
		/// <summary>
		/// Indices for GetParam/SetParam. FINISHED, EQUIPMENT_RETURNED and PATIENT_SAID_OUCH act as
		/// flags that count as set once they reach 1.0. SKILL and PROCEDURE_TIME hold values
		/// computed in Activate.
		/// </summary>
		private const int PARAM_PROCEDURE_FINISHED = 0;
		private const int PARAM_EMPLOYEE_SKILL = 1;
		private const int PARAM_PROCEDURE_TIME = 2;
		private const int PARAM_EQUIPMENT_RETURNED = 3;
		private const int PARAM_PATIENT_SAID_OUCH = 4;
		private const int PARAM_FREETIME_IN_PROCEDURE = 5;

		/// <summary>
		/// Slot indices passed to GetEquipment. MOBILE_WORKSTATION is the only slot this class
		/// writes to, in Activate; the other slots are read as the scene provides them.
		/// </summary>
		private const int BED = 0;
		private const int EQUIPMENT = 1;
		private const int SINK = 2;
		private const int MOBILE_WORKSTATION_WAITING = 3;
		private const int MOBILE_WORKSTATION = 4;

		public ProcedureScriptTreatmentProcedure() : base()
		{
		}

		// common

		public override void ScriptUpdate(float deltaTime)
		{
			// Time is added before dispatch, so a state's timer already includes the current frame
			// when its handler compares it.
			m_stateData.m_timeInState += deltaTime;
			if (m_stateData.m_state == STATE_PROCEDURE_STARTED)
			{
				UpdateExamStarted();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_SIT)
			{
				UpdateStateEmployeeOrderingPatientSit();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED)
			{
				SetTreatmentOrientation();
			}
			else if (m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE)
			{
				UpdateStatePatientGoingToProcedure();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT)
			{
				UpdateStateEmployeeGoingToEquipmentToWait();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS)
			{
				UpdateStatePatientDress();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT)
			{
				UpdateStateEmployeeOrderingPatient();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET)
			{
				UpdateStateEmployeeGoingToCabinet();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET)
			{
				UpdateStateEmployeeUsingCabinet();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
			{
				UpdateStateEmployeeWaitingForPatient();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT)
			{
				UpdateStateEmployeeStoppedWaitingForPatient();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PROCEDURE)
			{
				UpdateStateEmployeeGoingToProcedure();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE)
			{
				UpdateStateProcedureIdle();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION_IN)
			{
				UpdateStateProcedureIdleAnimationIn();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION)
			{
				UpdateStateProcedureIdleAnimation();
			}
			else if (m_stateData.m_state == STATE_GOING_TO_MOBILE_WAIT)
			{
				UpdateStateGoingToMobileWait();
			}
			else if (m_stateData.m_state == STATE_USE_MOBILE_WAIT)
			{
				UpdateStateUseMobileWait();
			}
			else if (m_stateData.m_state == STATE_USE_MOBILE_WAIT_STOP)
			{
				UpdateStateMobileWaitStop();
			}
			else if (m_stateData.m_state == STATE_GOING_TO_SINK)
			{
				UpdateStateGoingToSink();
			}
			else if (m_stateData.m_state == STATE_USE_SINK)
			{
				UpdateStateUseSink();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
			{
				UpdateStateProcedureFinished();
			}
		}

		/// <summary>
		/// Runs once to set the procedure up. It checks the rooms and the doctor state, but these
		/// checks only log. It takes control of the employee, applies discomfort, and fixes the
		/// skill and duration. Then, based on employee type, hospitalization and where the patient
		/// sits, it picks one of four entry paths.
		/// </summary>
		public override void Activate()
		{
			Room currentEquipmentRoom = MapScriptInterface.Instance.GetRoomAt(GetEquipment(BED).m_state.m_position, GetEquipment(BED).GetFloorIndex());
			Room currentEmployeeRoom = MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlacePosition,
				m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex);
			// A mismatch between the bed's room and the employee's workplace room is tolerated
			// when the workplace is an on-call room. Even otherwise it only warns, and setup
			// continues.
			if (currentEquipmentRoom != currentEmployeeRoom && currentEmployeeRoom.m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
			{
				UnityEngine.Debug.LogWarning("Wrong room, wrong object!");
			}
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			if (employeeCharacter.GetComponent<BehaviorDoctor>() != null
				&& employeeCharacter.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle
				&& employeeCharacter.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure
				&& employeeCharacter.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace)
			{
				employeeCharacter.LogError("Doctor is in a wrong state: " + employeeCharacter.GetComponent<BehaviorDoctor>().m_state.m_doctorState);
			}

			// Tells the employee's own behaviour that this script now controls it.
			// UpdateStateProcedureFinished later releases that control with a matching message.
			SendMessage(employeeCharacter, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			DiscomfortCheck();

			// Skill defaults to 1.0 for employees with neither behaviour. If an entity had both
			// behaviours, the lab specialist lookup runs second and its value wins.
			float skill = 1.0f;
			if (employeeCharacter.GetComponent<BehaviorDoctor>() != null)
			{
				skill = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications);
				SetParam(PARAM_EMPLOYEE_SKILL, skill);
			}
			if (employeeCharacter.GetComponent<BehaviorLabSpecialist>() != null)
			{
				skill = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredStatLabQualificationRef.Entry);
				SetParam(PARAM_EMPLOYEE_SKILL, skill);
			}
			// The procedure time stored here is what UpdateStateProcedureIdleAnimation compares
			// m_timeInState against, to end the looping treatment animation.
			SetParam(PARAM_PROCEDURE_TIME, GetActionTime(employeeCharacter, 20, skill));

			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
			TileObject equipment = GetEquipment(BED);

			// Lab specialists never ask the patient to sit. A walking patient is sent straight to
			// the bed, while a hospitalized one is simply waited for.
			if (employeeCharacter.GetComponent<BehaviorLabSpecialist>() != null)
			{
				if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					patientWalk.GoSit(GetEquipment(BED), MovementType.WALKING);
					SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
				}
				else
				{
					SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
				}

			}
			else if (equipment != null && !patientWalk.IsSittingOn(equipment) && !patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
                SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED");
				SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_SIT);
			}
			else if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// For a hospitalized patient, the employee's current tile is compared with the
				// scene room. An employee already in that room goes directly to the cabinet.
				Room employeeRoom = MapScriptInterface.Instance.GetRoomAt(employeeCharacter.GetComponent<WalkComponent>().GetCurrentTile(), employeeCharacter.GetComponent<WalkComponent>().GetFloorIndex());
				Room bedRoom = m_stateData.m_procedureScene.m_room.GetEntity();
				if (employeeRoom != bedRoom)
				{
					// The search starts from the patient's tile inside the bed room. The result is
					// stored in the MOBILE_WORKSTATION slot so that the later waiting states know
					// to use it.
					TileObject mobileWorkstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, this, patientWalk.GetCurrentTile(), bedRoom, "mobile_workstation", AccessRights.STAFF, false);
					if (mobileWorkstation != null)
					{
						m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = mobileWorkstation;
						employeeCharacter.GetComponent<WalkComponent>().SetDestination(mobileWorkstation.GetDefaultUsePosition(), mobileWorkstation.GetFloorIndex(), MovementType.WALKING);
						employeeCharacter.GetComponent<UseComponent>().ReserveObject(mobileWorkstation);
					}
					else
					{
						// With no free mobile workstation, the employee waits at the main
						// equipment instead, using the stand_wait animation in
						// UpdateStateEmployeeGoingToEquipmentToWait.
						employeeCharacter.GetComponent<WalkComponent>().SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(), GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
						employeeCharacter.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));
					}

					SwitchState(STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT);
				}
				else
				{
					ReserveCabinet();
				}
			}
			else
			{
				// Reached when the patient is not hospitalized and either already sits on the bed
				// or no bed is set.
				ReserveCabinet();
			}
		}

		// patient

		private void UpdateStatePatientGoingToProcedure()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalking = patient.GetComponent<WalkComponent>();
			// Waits until the patient's walk finishes before acting. Without this check, the
			// lying-down steps and the cabinet trip would start while the patient is still moving.
			if (!patientWalking.IsBusy())
			{
				GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
				// Only lab specialists have the patient lie on the bed. The patient is turned to
				// the stretcher orientation, snapped to the bed's transport_point part, and then
				// laid down.
				if (employeeCharacter.GetComponent<BehaviorLabSpecialist>() != null)
				{
					patient.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(BED).GetDefaultStretcherOrientation());
					patient.GetComponent<WalkComponent>().MoveTo(GetEquipment(BED).GetPartWithTag("transport_point"), true);
					patient.GetComponent<WalkComponent>().LieDown();
				}

				ReserveCabinet();
			}
		}


		// employee

		private void UpdateStateEmployeeGoingToEquipmentToWait()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			// Once the employee arrives, a mobile workstation is used until it is interrupted.
			// Otherwise a looping wait animation plays, and either way the employee then waits for
			// the patient.
			if (!employeeCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				if (GetEquipment(MOBILE_WORKSTATION) != null)
				{
					employeeCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				}
				else
				{
					employeeCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
				}

				SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
			}
		}

		private void UpdateStateEmployeeGoingToCabinet()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			if (!employeeCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				// A single use of the cabinet. UpdateStateEmployeeUsingCabinet detects its end
				// through UseComponent.IsBusy.
				employeeCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_EMPLOYEE_USING_CABINET);
			}
		}

		private void UpdateStateEmployeeWaitingForPatient()
		{
			// Waits for the patient's stretcher to become idle. Lab specialists skip the
			// interrupt, so a mobile workstation they might be using is not stopped here.
			if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle() && m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())

			{
				GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
				if (GetEquipment(MOBILE_WORKSTATION) != null && employeeCharacter.GetComponent<BehaviorLabSpecialist>() == null)
				{
					employeeCharacter.GetComponent<UseComponent>().Interrupt();
				}
				SwitchState(STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT);
			}
		}

		private void UpdateStateEmployeeStoppedWaitingForPatient()
		{
			// With a mobile workstation, the employee waits for the interrupted use animation to
			// settle. Without one, the wait is until the use component is no longer busy. Both
			// then go to the cabinet.
			if (GetEquipment(MOBILE_WORKSTATION) != null)
			{
				if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
				{
					ReserveCabinet();
				}
			}
			else if (!m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy())
			{
				ReserveCabinet();
			}
		}

		private void UpdateStateEmployeeOrderingPatientSit()
		{
			// Gives the spoken order 2 seconds before the patient starts walking to the bed.
			if (m_stateData.m_timeInState > 2.0f)
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				WalkComponent patientWalking = patient.GetComponent<WalkComponent>();
				patientWalking.GoSit(GetEquipment(BED), MovementType.WALKING);
				SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
			}
		}

		/// <summary>
		/// Handles the end of a cabinet or trash use and serves both passes. Before the treatment
		/// it walks the employee to the patient. After the treatment it optionally visits the
		/// biohazard trash, then the sink, then finishes.
		/// </summary>
		private void UpdateStateEmployeeUsingCabinet()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			if (!employeeCharacter.GetComponent<UseComponent>().IsBusy())
			{
				// Silences the employee before any new speech, on both passes.
				SilenceCharacter(employeeCharacter);
				if (GetParam(PARAM_PROCEDURE_FINISHED) < 1.0f)
				{
					// For equipment flagged AnimationOnlyForceFrame, frame 1 is shown while the
					// equipment is taken out and frame 0 once it is returned.
					if (GetEquipment(EQUIPMENT).m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame)
					{
						GetEquipment(EQUIPMENT).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
					}

					GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
					BehaviorPatient patientAI = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();

					if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
					{
						// Hospitalized patients are approached at a lying interaction position.
						// LyingInteractionPositionsCheck chooses the side, and the same choice
						// sets the facing in UpdateStateEmployeeGoingToProcedure.
						employeeCharacter.GetComponent<WalkComponent>().SetDestination(patientAI.GetLyingInteractionPosition(LyingInteractionPositionsCheck()), 
							patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
					}
					else
					{
						employeeCharacter.GetComponent<WalkComponent>().SetDestination(patient.GetComponent<BehaviorPatient>().GetFacingInteractionPosition(), 
							patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
					}

					SwitchState(STATE_EMPLOYEE_GOING_TO_PROCEDURE);
				}
				else
				{
					if (GetEquipment(EQUIPMENT).m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame)
					{
						GetEquipment(EQUIPMENT).GetComponent<AnimatedObjectComponent>().ForceFrame(0);
					}

					WalkComponent walk = employeeCharacter.GetComponent<WalkComponent>();
					GLib.Vector2i currentTile = walk.GetCurrentTile();
					// The trash is searched for in the room where the employee currently stands,
					// starting from their tile.
					TileObject trash = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_stateData.m_procedureScene.m_patient.GetEntity(), this, currentTile, MapScriptInterface.Instance.GetRoomAt(walk), "biohazard_trash", AccessRights.STAFF, false);
					// The trash trip reuses the GOING_TO_CABINET and USING_CABINET states. Setting
					// EQUIPMENT_RETURNED first means that when the trash use ends, this branch is
					// skipped and the flow moves on to the sink or straight to finished.
					if (trash != null && m_stateData.GetProcedure().Biohazard && GetParam(PARAM_EQUIPMENT_RETURNED) < 1.0f)
					{
						SetParam(PARAM_EQUIPMENT_RETURNED, 1.0f);
                        SpeakCharacter(employeeCharacter, null, "BUBBLE_BIOHAZARD");
						walk.SetDestination(trash.GetDefaultUsePosition(), trash.GetFloorIndex(), MovementType.WALKING);
						employeeCharacter.GetComponent<UseComponent>().ReserveObject(trash);
						SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
					}
					else if (GetEquipment(SINK) != null)
					{
						ReserveSink();
					}
					else
					{
						SwitchState(STATE_PROCEDURE_FINISHED);
					}
				}
			}
		}

		/// <summary>
		/// On arrival the employee faces the patient and idles. The employee then either orders a
		/// change of clothing or gives the treatment order, depending on whether the patient's
		/// dress level already matches the procedure's DressLevel.
		/// </summary>
		private void UpdateStateEmployeeGoingToProcedure()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent walk = employeeCharacter.GetComponent<WalkComponent>();
			if (!walk.IsBusy())
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				AnimModelComponent animModelEmployee = employeeCharacter.GetComponent<AnimModelComponent>();
				BehaviorPatient patientAI = patient.GetComponent<BehaviorPatient>();
				if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					animModelEmployee.SetDirection(patientAI.GetLyingInteractionOrientation(LyingInteractionPositionsCheck()));
				}
				else
				{
					animModelEmployee.SetDirection(patientAI.GetFacingInteractionOrientation());
				}

				animModelEmployee.PlayAnimation("stand_idle", true);

				if (patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel)
				{
					// Clears the patient's speech before the employee asks them to change.
					SilenceCharacter(patient);
					SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f);
					SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
				}
				else
				{
					SilenceCharacter(employeeCharacter);
					SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_treatment.Entry.IconIndex);
					SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT);
				}
			}

		}

		/// <summary>
		/// Serves both dressing moments, each shown for 3 seconds. Before the treatment it applies
		/// the procedure's DressLevel and moves on to the treatment order. After it, when
		/// PARAM_PROCEDURE_FINISHED is set, it applies DressLevelAfter and sends the employee back
		/// to the cabinet.
		/// </summary>
		private void UpdateStatePatientDress()
		{
			if (m_stateData.m_timeInState > 3)
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter(patient);
				if (GetParam(PARAM_PROCEDURE_FINISHED) < 1.0f)
				{
					GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
					SilenceCharacter(employeeCharacter);
					SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_treatment.Entry.IconIndex);
					patient.GetComponent<AnimModelComponent>().SetClothingLevel(m_stateData.GetProcedure().DressLevel);
					SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT);
				}
				else
				{
					patient.GetComponent<AnimModelComponent>().SetClothingLevel(m_stateData.GetProcedure().DressLevelAfter);
					ReserveCabinet();
				}
			}
		}

		// treatment

		private void UpdateStateEmployeeOrderingPatient()
		{
			// After the 1-second order, an aggressive patient diverts to the delayed state. That
			// state re-enters PROCEDURE_STARTED after 5 seconds.
			if (m_stateData.m_timeInState > 1.0f)
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				PerkComponent patientPerkComponent = patient.GetComponent<PerkComponent>();
				if (patientPerkComponent.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
				{
					SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE");
					SwitchState(STATE_PROCEDURE_DELAYED);
				}								
				else
				{
					SwitchState(STATE_PROCEDURE_STARTED);
				}
			}
		}

		/// <summary>
		/// Runs for a single frame and always leaves the state. It reveals perks for a
		/// people-person employee when the patient has hidden perks, then starts either the intro
		/// animation or, if there is none, the outro.
		/// </summary>
		private void UpdateExamStarted()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			AnimModelComponent animModelEmployee = employeeCharacter.GetComponent<AnimModelComponent>();
			BehaviorPatient patientAI = patient.GetComponent<BehaviorPatient>();

			// The patient's perks are revealed only when the patient has hidden perks. The
			// employee's own perk is revealed only if it is still hidden.
			if (employeeCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
			{
				if (employeeCharacter.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
				{
					employeeCharacter.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
				}
				patient.GetComponent<PerkComponent>().RevealAllPerks(patientAI.IsBookmarked());
			}

			AnimationSetup animSetup = CheckAnimationSetup();
			// When there is no intro animation, the looping phase is skipped entirely. In that
			// case PARAM_PROCEDURE_TIME and the ouch line never take effect, and the outro plays
			// straight away.
			if (animSetup.AnimationNameIn != null)
			{
				animModelEmployee.PlayAnimation(animSetup.AnimationNameIn, false);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION_IN);
			}
			else
			{
				animModelEmployee.PlayAnimation(animSetup.AnimationNameOut, false);
				SwitchState(STATE_PROCEDURE_IDLE);
			}
		}

		private void UpdateStateProcedureIdle()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			// Waits for the outro animation to end. A MOBILE_WORKSTATION_WAITING slot, when
			// present, adds a timed wait at that station before the after-procedure steps.
			if (employeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
			{
				SilenceCharacter(employeeCharacter);
				if (GetEquipment(MOBILE_WORKSTATION_WAITING) != null)
				{
					TileObject mobileWaitingStation = GetEquipment(MOBILE_WORKSTATION_WAITING);
					employeeCharacter.GetComponent<WalkComponent>().SetDestination(mobileWaitingStation.GetDefaultUsePosition(), mobileWaitingStation.GetFloorIndex(), MovementType.WALKING);
					employeeCharacter.GetComponent<UseComponent>().ReserveObject(mobileWaitingStation);
					SwitchState(STATE_GOING_TO_MOBILE_WAIT);
				}
				else
				{
					AfterProcedureStep();
				}
			}
		}

		private void UpdateStateProcedureIdleAnimationIn()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent animModelEmployee = employeeCharacter.GetComponent<AnimModelComponent>();
			// Once the non-looping intro has finished, the looping idle animation of the same
			// setup starts.
			if (animModelEmployee.IsIdle())
			{
				AnimationSetup animSetup = CheckAnimationSetup();
				animModelEmployee.PlayAnimation(animSetup.AnimationNameIdle, true);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
			}
		}

		private void UpdateStateProcedureIdleAnimation()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// The PATIENT_SAID_OUCH flag makes this fire once per procedure, about 1 second into
			// the loop. The line is spoken only when the treatment's discomfort level is above
			// Low.
			if (m_stateData.m_timeInState > 1.0f && GetParam(PARAM_PATIENT_SAID_OUCH) < 1.0f)
			{
				SetParam(PARAM_PATIENT_SAID_OUCH, 1.0f);
				if (m_stateData.m_treatment.Entry.DiscomfortLevel > SymptomHazard.Low)
				{
                    patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_OUCH");
				}
			}

			// For example, with PARAM_PROCEDURE_TIME at 12, the loop runs until m_timeInState
			// passes 12. The outro then plays and PROCEDURE_IDLE waits for it to end.
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
			{
				AnimationSetup animSetup = CheckAnimationSetup();
				AnimModelComponent animModelEmployee = employeeCharacter.GetComponent<AnimModelComponent>();

				animModelEmployee.PlayAnimation(animSetup.AnimationNameOut, false);

				SwitchState(STATE_PROCEDURE_IDLE);
			}
		}

		private void UpdateStateGoingToMobileWait()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			if (!employeeCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				// The station is used until interrupted. UpdateStateUseMobileWait ends that use
				// based on the treatment's duration.
				employeeCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				SwitchState(STATE_USE_MOBILE_WAIT);
			}
		}

		private void UpdateStateUseMobileWait()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			// The treatment's DurationHours are converted from in-game hours to real seconds
			// before being compared with m_timeInState.
			if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_stateData.m_treatment.Entry.DurationHours))
			{
				employeeCharacter.GetComponent<UseComponent>().Interrupt();
				SwitchState(STATE_USE_MOBILE_WAIT_STOP);
			}
		}

		private void UpdateStateMobileWaitStop()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			TileObject mobileWaitingStation = GetEquipment(MOBILE_WORKSTATION_WAITING);
			// Waits until the interrupt has actually released the station before continuing.
			if (!employeeCharacter.GetComponent<UseComponent>().IsUsing(mobileWaitingStation))
			{
				AfterProcedureStep();
			}
		}

		private void UpdateStateGoingToSink()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			if (!employeeCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				// A single use of the sink. UpdateStateUseSink advances once the use component is
				// no longer busy.
				employeeCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_USE_SINK);
			}
		}

		private void UpdateStateUseSink()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			if (!employeeCharacter.GetComponent<UseComponent>().IsBusy())
			{
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}

		/// <summary>
		/// Runs once, because the STATE_IDLE it switches to has no handler in ScriptUpdate. It
		/// awards 10 skill points, releases the employee, and reduces the patient's boredom by 10.
		/// </summary>
		private void UpdateStateProcedureFinished()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;

			// If the procedure has a lab qualification, it is wrapped in a one-element array so
			// the same skill call can credit it. Otherwise the points go to the doctor
			// qualifications.
			if (m_stateData.GetProcedure().RequiredStatLabQualificationRef != null)
			{
				employeeCharacter.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(new DatabaseEntryRef<GameDBSkill>[] { m_stateData.GetProcedure().RequiredStatLabQualificationRef}, 10);
			}
			else
			{
				employeeCharacter.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications, 10);
			}

			// A doctor is told that the procedure has finished. Any other employee instead gets
			// the override cancelled, releasing the control taken in Activate.
			if (employeeCharacter.GetComponent<BehaviorDoctor>() != null)
			{
				SendMessage(employeeCharacter, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
			}
			else
			{
				SendMessage(employeeCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
			}

			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10.0f));

			SwitchState(STATE_IDLE);
		}

		/// <summary>
		/// Marks the procedure as finished, so the later dress and cabinet states take their
		/// second-pass branches. If the patient is dressed at all, they get the dressing step.
		/// Otherwise DressLevelAfter is applied at once and the employee heads to the cabinet.
		/// </summary>
		private void AfterProcedureStep()
		{
			SetParam(PARAM_PROCEDURE_FINISHED, 1.0f);
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			if (patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != DressLevel.NONE)
			{
				GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
                SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f);
				SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
			}
			else
			{
				patient.GetComponent<AnimModelComponent>().SetClothingLevel(m_stateData.GetProcedure().DressLevelAfter);
				ReserveCabinet();
			}
		}

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, the lying setup is chosen when it exists and
		/// the patient is hospitalized, or whenever there is no sitting setup. For example, a
		/// walking patient with a null sitting setup still gets the lying setup.
		/// </summary>
		private AnimationSetup CheckAnimationSetup()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			if (m_stateData.GetProcedure().AnimationSetupLying != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized()  || m_stateData.GetProcedure().AnimationSetupSitting == null)
			{
				return m_stateData.GetProcedure().AnimationSetupLying;
			}
			else
			{
				return m_stateData.GetProcedure().AnimationSetupSitting;
			}
		}

		// delay

		private void SetTreatmentOrientation()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			AnimModelComponent animModelEmployee = employeeCharacter.GetComponent<AnimModelComponent>();
			BehaviorPatient patientAI = patient.GetComponent<BehaviorPatient>();
			if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				animModelEmployee.SetDirection(patientAI.GetLyingInteractionOrientation(LyingInteractionPositionsCheck()));
			}
			else
			{
				animModelEmployee.SetDirection(patientAI.GetFacingInteractionOrientation());
			}

			animModelEmployee.PlayAnimation("stand_idle", true);

			ProcedureDelayed();
		}

		//if there is delay because of an aggressive patient
		private void ProcedureDelayed()
		{
			// After 5 seconds of delay the patient's angry speech is silenced and the treatment
			// starts.
			if (m_stateData.m_timeInState > 5.0f)
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter(patient);
				SwitchState(STATE_PROCEDURE_STARTED);
			}
		}

		/// <summary>
		/// Used both to fetch the equipment before the treatment and to return it afterwards. The
		/// difference lies only in PARAM_PROCEDURE_FINISHED, which UpdateStateEmployeeUsingCabinet
		/// reads.
		/// </summary>
		private void ReserveCabinet()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent walk = employeeCharacter.GetComponent<WalkComponent>();
			SilenceCharacter(employeeCharacter);

			walk.SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(), GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
			employeeCharacter.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));

			SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
		}

		private void ReserveSink()
		{
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			// Reserves the sink and walks the employee to its use position. UpdateStateGoingToSink
			// then starts the use on arrival.
			employeeCharacter.GetComponent<UseComponent>().ReserveObject(GetEquipment(SINK));
			employeeCharacter.GetComponent<WalkComponent>().SetDestination(GetEquipment(SINK).GetDefaultUsePosition(), GetEquipment(SINK).GetFloorIndex(), MovementType.WALKING);
			SwitchState(STATE_GOING_TO_SINK);
		}

		/// <summary>
		/// Side tags on the equipment take precedence, with left checked before right. Without
		/// tags, bottom procedures use RIGHT_BOTTOM and all others use RIGHT.
		/// </summary>
		private LyingInteractionPositions LyingInteractionPositionsCheck()
		{
			if (GetEquipment(EQUIPMENT).HasTag("staff_use_close_left"))
			{
				return LyingInteractionPositions.LEFT;
			}
			else if (GetEquipment(EQUIPMENT).HasTag("staff_use_close_right"))
			{
				return LyingInteractionPositions.RIGHT;
			}
			else if (m_stateData.GetProcedure().BottomProcedure)
			{
				return LyingInteractionPositions.RIGHT_BOTTOM;
			}
			else
			{
				return LyingInteractionPositions.RIGHT;
			}
		}

		/// <summary>
		/// An employee with the comforting perk spares the patient the treatment's discomfort
		/// modifier, and the perk is revealed if it is still hidden. Any other employee adds the
		/// modifier to the patient's mood.
		/// </summary>
		private void DiscomfortCheck()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			GLib.Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			if (employeeCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
			{
				if (employeeCharacter.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
				{
					employeeCharacter.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", MainCharacterBookmarked());
				}
			}
			else
			{
				patient.GetComponent<MoodComponent>().AddDiscomfortModifier(m_stateData.m_treatment.Entry);
			}
		}

		/// <summary>
		/// Checks the scene's main character rather than the acting employee. It is true if either
		/// the doctor or the lab specialist behaviour is bookmarked.
		/// </summary>
		private bool MainCharacterBookmarked()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			if (((mainCharacter.GetComponent<BehaviorDoctor>() != null) && mainCharacter.GetComponent<BehaviorDoctor>().m_state.m_bookmarked)
				|| ((mainCharacter.GetComponent<BehaviorLabSpecialist>() != null) && mainCharacter.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reports completion only after UpdateStateProcedureFinished has run.
		/// </summary>
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}




}
