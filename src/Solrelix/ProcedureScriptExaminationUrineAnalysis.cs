using GLib;

namespace Solrelix {
	public class ProcedureScriptExaminationUrineAnalysis : ProcedureScript
	{
		// STATES

		public const string STATE_IDLE = "IDLE";
		public const string STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT = "EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT";
		public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
		public const string STATE_PATIENT_GOING_TO_DESK = "PATIENT_GOING_TO_DESK";
		public const string STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";
		public const string STATE_PERK_CHECK = "PERK_CHECK";
		public const string STATE_EMPLOYEE_GOING_TO_PROCEDURE = "EMPLOYEE_GOING_TO_PROCEDURE";
		public const string STATE_WAIT_FOR_WC = "WAIT_FOR_WC";
		public const string STATE_EMPLOYEE_GOING_TO_CABINET = "EMPLOYEE_GOING_TO_CABINET";
		public const string STATE_EMPLOYEE_USING_CABINET = "EMPLOYEE_USING_CABINET";
		public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
		public const string STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";
		public const string STATE_PATIENT_ON_TOILET = "PATIENT_ON_TOILET";
		public const string STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";
		public const string STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";
		public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
		public const string STATE_PROCEDURE_OUT_ANIMATION = "PROCEDURE_OUT_ANIMATION";
		public const string STATE_PATIENT_GOING_BACK_TO_DOCTOR = "PATIENT_GOING_BACK_TO_DOCTOR";
		public const string STATE_GOING_TO_SINK = "GOING_TO_SINK";
		public const string STATE_USE_SINK = "USE_SINK";

		// PARAMETERS

		private const int PARAM_PROCEDURE_FINISHED = 0;
		private const int PARAM_EMPLOYEE_SKILL = 1;
		/// <summary>
		/// Compared against m_timeInState in UpdateStateProcedureIdleAnimation, so it is measured
		/// in the same units as the deltaTime that ScriptUpdate accumulates.
		/// </summary>
		private const int PARAM_PROCEDURE_TIME = 2; // Time of exam, prep/cleanup happens within
		private const int PARAM_PATIENT_SAID_OUCH = 4;
		private const int PARAM_PATIENT_ICON_WAITING_WC = 5; // 1 - already shown angry icon, 0 - can show it if patient have to wait for WC again

		/// <summary>
		/// Slot indexes passed to GetEquipment; the MOBILE_WORKSTATION slot is written in Activate.
		/// </summary>
		private const int BED = 0;
		private const int EQUIPMENT = 1; // store Urinalysis
		private const int SINK = 2;
		private const int MOBILE_WORKSTATION = 3;

		// METHODS

		public ProcedureScriptExaminationUrineAnalysis():base()
		{
		}

		/// <summary>
		/// Each call adds deltaTime first, so every handler's timer check sees the time spent in
		/// the current state including this frame.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
			// This test stands apart from the else-if chain below, so when UpdatePatientOnToilet
			// switches to another state, the chain can dispatch that new state's handler in the
			// same call.
			if (m_stateData.m_state == STATE_PATIENT_ON_TOILET)
			{
				UpdatePatientOnToilet();
			}
			if (m_stateData.m_state == STATE_PROCEDURE_STARTED)
			{
				UpdateExamStarted();
			}
			else
			if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
			{
				UpdateStateEmployeeWaitingForPatient();
			}
			else
			if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT)
			{
				UpdateStateEmployeeGoingToEquipmentToWait();
			}
			else
			if (m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT)
			{
				UpdateStateEmployeeStoppedWaitingForPatient();
			}
			else
			if (m_stateData.m_state == STATE_PROCEDURE_DELAYED)
			{
				// This state runs SetExaminationOrientation every frame, which re-applies facing
				// and the idle animation and also checks the 4-second delay through
				// ProcedureDelayed.
				SetExaminationOrientation();
			}
			else
			if (m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE)
			{
				UpdateStatePatientGoingToProcedure();
			}
			else
			if (m_stateData.m_state == STATE_PATIENT_GOING_TO_DESK)
			{
				UpdateStatePatientGoingToDesk();
			}
			else
			if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET)
			{
				UpdateStateEmployeeGoingToCabinet();
			}
			else
			if (m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET)
			{
				UpdateStateEmployeeUsingCabinet();
			}
			else
			if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PROCEDURE)
			{
				UpdateStateEmployeeGoingToProcedure();
			}
			else
			if (m_stateData.m_state == STATE_PERK_CHECK)
			{
				UpdatePerkCheck();
			}
			else
			if (m_stateData.m_state == STATE_PROCEDURE_IDLE)
			{
				UpdateStateProcedureIdle();
			}
			else
			if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION_IN)
			{
				UpdateStateProcedureIdleAnimationIn();
			}
			else
			if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION)
			{
				UpdateStateProcedureIdleAnimation();
			}
			else
			if (m_stateData.m_state == STATE_PROCEDURE_OUT_ANIMATION)
			{
				UpdateStateProcedureOutAnimation();
			}
			else
			if (m_stateData.m_state == STATE_WAIT_FOR_WC)
			{
				UpdateStateWaitForWc();
			}
			else
			if (m_stateData.m_state == STATE_GOING_TO_SINK)
			{
				UpdateStateGoingToSink();
			}
			else
			if (m_stateData.m_state == STATE_PATIENT_GOING_BACK_TO_DOCTOR)
			{
				UpdateStateGoingBackToDoctor();
			}
			else
			if (m_stateData.m_state == STATE_USE_SINK)
			{
				UpdateStateUseSink();
			}
		}

		/// <summary>
		/// Entry point for a run: it claims the doctor from its normal behavior, applies the
		/// discomfort check, then chooses between the hospitalized and outpatient paths.
		/// </summary>
		public override void Activate()
		{
			Entity doctorCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			
			SendMessage(doctorCharacter, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			Entity patientCharacter = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalkComponent = patientCharacter.GetComponent<WalkComponent>();
			
			// Runs before any movement is ordered, so a comforting doctor's perk is revealed, or
			// the patient's discomfort modifier added, at the very start of the procedure.
			DiscomfortCheck();

			// Check if room is already set
			if (!patientCharacter.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// For an outpatient the doctor's home room becomes the procedure room and this
				// script its owner; a null home room leaves m_room as it was.
				Room room = doctorCharacter.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
				if (room != null)
				{
					m_stateData.m_procedureScene.m_room = room;
					room.m_roomPersistentData.m_currentProcedureOwner = this;
				}
			}
			
			// For a hospitalized patient, m_room is expected to already hold the patient's room,
			// and it is compared with the room under the doctor's current tile.
			if (patientCharacter.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				Room roomActual = MapScriptInterface.Instance.GetRoomAt(doctorCharacter.GetComponent<WalkComponent>().GetCurrentTile(), doctorCharacter.GetComponent<WalkComponent>().GetFloorIndex());
				Room patientRoom = m_stateData.m_procedureScene.m_room.GetEntity();

				if (patientRoom != null)
				{
					m_stateData.m_procedureScene.m_room = patientRoom;
					patientRoom.m_roomPersistentData.m_currentProcedureOwner = this;
				}

				// When the doctor stands in a different room, the doctor goes to wait; in the same
				// room, waiting is skipped and the doctor goes straight to the equipment.
				if (roomActual != patientRoom)
				{
					// Searches near the patient's tile inside the patient's room, with staff
					// access rights.
					TileObject freeObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patientCharacter, null, patientWalkComponent.GetCurrentTile(), patientRoom, "mobile_workstation", 
					                                                          AccessRights.STAFF, false, null, false);
					
					if (freeObject != null)
					{
						// Only this branch fills the MOBILE_WORKSTATION slot in this file; the
						// waiting states branch on whether GetEquipment(MOBILE_WORKSTATION) is
						// null.
						m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = freeObject;
						doctorCharacter.GetComponent<WalkComponent>().SetDestination(freeObject.GetDefaultUsePosition(), freeObject.GetFloorIndex(), MovementType.WALKING);
						doctorCharacter.GetComponent<UseComponent>().ReserveObject(freeObject);
					}
					else // If there is no free mobile workstation, use the equipment
					{
						doctorCharacter.GetComponent<WalkComponent>().SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(), GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
						doctorCharacter.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));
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
				// The outpatient path looks for a free seat in the room under the doctor, starting
				// the search from the doctor's tile.
				Vector2i startTile = doctorCharacter.GetComponent<WalkComponent>().GetCurrentTile();
				TileObject deskChair = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patientCharacter, this, startTile, 
				                                                                                MapScriptInterface.Instance.GetRoomAt(doctorCharacter.GetComponent<WalkComponent>()), "sitting", 
				                                                                                AccessRights.PATIENT, false, null, false);
				
				// The state is set before the walk order; UpdateStatePatientGoingToDesk then waits
				// until the patient's walk is no longer busy.
				SwitchState(STATE_PATIENT_GOING_TO_DESK);
				
				if (deskChair != null)
				{
					// A patient already sitting on this chair is left in place instead of being
					// sent to sit again.
					if (!patientCharacter.GetComponent<WalkComponent>().IsSittingOn(deskChair))
					{
						patientCharacter.GetComponent<WalkComponent>().GoSit(deskChair, MovementType.WALKING);
					}
				}
				else
				{
					// With no free seat, the patient walks to the doctor's interaction position
					// and later stands there facing the doctor.
					patientCharacter.GetComponent<WalkComponent>().SetDestination(doctorCharacter.GetComponent<BehaviorDoctor>().GetInteractionPosition(), doctorCharacter.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
				}
			}
		}

		/// <summary>
		/// Waits for the doctor to arrive, then either uses the workstation until interrupted or
		/// stands idle at the equipment, and moves on to waiting for the patient.
		/// </summary>
		private void UpdateStateEmployeeGoingToEquipmentToWait()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			
			// exit if we are still going to equipment
			if (doctor.GetComponent<WalkComponent>().IsBusy()) return;

			if (GetEquipment(MOBILE_WORKSTATION) != null)
			{
				// UNTIL_INTERRUPTED keeps the doctor busy at the workstation until
				// UpdateStateEmployeeWaitingForPatient calls Interrupt.
				doctor.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			else
			{
				doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
			}
			
			SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
		}

		/// <summary>
		/// The patient's StretcherComponent reporting idle is the signal that the patient has been
		/// brought; until then this state does nothing.
		/// </summary>
		private void UpdateStateEmployeeWaitingForPatient()
		{
			// If WC is available then stretcher will bring patient and this script will know that
			if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
			{
				Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
				// until_interrupted was in case, that we didn't find wc and had to wait for animation to end
				if (GetEquipment(MOBILE_WORKSTATION) != null)
				{
					doctor.GetComponent<UseComponent>().Interrupt();
				}
				
				SwitchState(STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT);
			}
		}

		/// <summary>
		/// The two waiting modes end differently: after Interrupt, the workstation case waits for
		/// the animation to become idle, and the equipment case waits for UseComponent to stop
		/// being busy, before going to the cabinet.
		/// </summary>
		private void UpdateStateEmployeeStoppedWaitingForPatient()
		{
			if (GetEquipment(MOBILE_WORKSTATION) != null)
			{
				if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
				{
					ReserveCabinet();
				}
			}
			else
			{
				if (!m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy())
				{
					ReserveCabinet();
				}
			}
		}


		/// <summary>
		/// Once the patient stops walking, a standing patient is turned toward the doctor and
		/// idles; a seated patient keeps the chair's facing. The doctor is then sent to the
		/// equipment.
		/// </summary>
		public void UpdateStatePatientGoingToDesk()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();

			if(!patientWalkComponent.IsBusy()) {

				if(!patientWalkComponent.IsSitting())
				{
					patient.GetComponent<AnimModelComponent>().SetDirection(doctor.GetComponent<BehaviorDoctor>().GetInteractionOrientation(patient));
					patient.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				}

				ReserveCabinet();
			}
		}

		/// <summary>
		/// The patient's arrival at the WC starts the toilet timer in STATE_PATIENT_ON_TOILET; the
		/// patient's speech bubble is cleared first.
		/// </summary>
		private void UpdateStatePatientGoingToProcedure()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();
			
			if (!patientWalkComponent.IsBusy())
			{
				SilenceCharacter(patient);
				SwitchState(STATE_PATIENT_ON_TOILET);
			}
		}

		/// <summary>
		/// A single use of the equipment is started only after the doctor has finished walking to
		/// it.
		/// </summary>
		private void UpdateStateEmployeeGoingToCabinet()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			
			// exit if we are still going to equipment
			if (doctor.GetComponent<WalkComponent>().IsBusy()) return;

			doctor.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
			
			SwitchState(STATE_EMPLOYEE_USING_CABINET);
		}
		
		/// <summary>
		/// Central branch point, reached both before the exam (finished below 1.0) and after it
		/// (finished set by the idle, out-animation or hospitalized paths).
		/// </summary>
		private void UpdateStateEmployeeUsingCabinet()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;

			if (!doctor.GetComponent<UseComponent>().IsBusy())
			{
				SilenceCharacter(doctor);
				// Called in both branches; in the finished branch the walk is replaced by
				// ReserveSink's destination, or the procedure ends at once.
				ChooseDoctorsPosition();

				if (GetParam(PARAM_PROCEDURE_FINISHED) < 1.0f)
				{
					SwitchState(STATE_EMPLOYEE_GOING_TO_PROCEDURE);
				}
				else
				{
					// Only examinations with a LabTestingExaminationRef get a lab procedure here,
					// unlike UpdatePatientOnToilet, which adds one without this check.
					if (m_stateData.m_examination.Entry.LabTestingExaminationRef != null)
					{
						LabProcedure lp = LabProcedureManager.Instance.AddLabProcedure(m_stateData.m_procedureScene.m_patient.GetEntity(), m_stateData.m_examination.Entry, GetEquipment(EQUIPMENT));
						m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().AddLabProcedure(lp);
					}


					// Without a SINK object, the hospitalized finish runs directly with no
					// hand-washing step.
					if (GetEquipment(SINK) != null)
					{
						ReserveSink();
					}
					else
					{
						FinishProcedureHospitalized();
					}

				}
			}
		}

		/// <summary>
		/// After the doctor reaches the patient, both face each other, the doctor orders the
		/// patient to go, and the perk check follows.
		/// </summary>
		private void UpdateStateEmployeeGoingToProcedure()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent DoctorWalkComponent = doctor.GetComponent<WalkComponent>();

			// exit if still walking
			if (DoctorWalkComponent.IsBusy()) return;


			// Face each other
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
			BehaviorPatient behaviorPat = patient.GetComponent<BehaviorPatient>();

			// If patient is in hospital, position doctor acording to bed orientation
			if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// For a bedridden patient the doctor faces the bed's right-side interaction
				// orientation, and the patient is not turned.
				doctorAnimModel.SetDirection(behaviorPat.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
			}
			else
			{
				// For an outpatient only a standing patient is turned toward the doctor; a seated
				// one keeps the chair's facing.
				doctor.GetComponent<AnimModelComponent>().SetDirection(behaviorPat.GetInteractionOrientation(doctor));
				if(!patient.GetComponent<WalkComponent>().IsSitting())
				patient.GetComponent<AnimModelComponent>().SetDirection(behaviorPat.GetInteractionOrientationSelf(doctor));
			}

			doctorAnimModel.PlayAnimation("stand_idle", true);
			
			SilenceCharacter(doctor);

			SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_WC_GO", -1.0f);

			SwitchState(STATE_PERK_CHECK);
		}

		/// <summary>
		/// An aggressive patient holds this state until more than 2 seconds have passed, then
		/// speaks angrily and moves to STATE_PROCEDURE_DELAYED, which adds another 4 seconds; any
		/// other patient starts at once. Example: aggressive adds about 6 seconds before the exam.
		/// </summary>
		private void UpdatePerkCheck()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			PerkComponent perkComponent = patient.GetComponent<PerkComponent>();

			if (perkComponent.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
			{
				if (m_stateData.m_timeInState > 2.0f)
				{
					SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1.0f);
					SwitchState(STATE_PROCEDURE_DELAYED);
				}
			}
			else
			{
				SwitchState(STATE_PROCEDURE_STARTED);
			}
		}

		/// <summary>
		/// Runs for a single frame, since both branches switch state; perk modifiers and the People
		/// Person reveal are applied once here.
		/// </summary>
		private void UpdateExamStarted()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
			BehaviorPatient behaviorPat = patient.GetComponent<BehaviorPatient>();

			CheckPerkModifiers(patient, doctor);


			// Reveal all patient perks if doctor has ability People Person and patient has some hidden Perk
			if (doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
			{
				// The doctor's own People Person perk is revealed only if still hidden, and the
				// patient's perks are revealed with the patient's bookmark flag.
				if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON")) doctor.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
				patient.GetComponent<PerkComponent>().RevealAllPerks(behaviorPat.IsBookmarked());
			}

			AnimationSetup animSetup = CheckAnimationSetup();

			// Play animation toward patient
			if (animSetup.AnimationNameIn != null)
			{
				doctorAnimModel.PlayAnimation(animSetup.AnimationNameIn, false);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION_IN);
			}
			else
			{
				// Wait if it is looped animation
				doctorAnimModel.PlayAnimation(animSetup.AnimationNameOut, false);
				// With no in-animation, the out animation is played once and STATE_PROCEDURE_IDLE
				// waits for it to finish.
				SwitchState(STATE_PROCEDURE_IDLE);
			}
		}

		/// <summary>
		/// When the in-animation ends, the setup is looked up again and its idle animation is
		/// started in a loop.
		/// </summary>
		private void UpdateStateProcedureIdleAnimationIn()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent animModelComponent = doctor.GetComponent<AnimModelComponent>();
			
			if (animModelComponent.IsIdle())
			{
				AnimationSetup animSetup = CheckAnimationSetup();
				animModelComponent.PlayAnimation(animSetup.AnimationNameIdle, true);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
			}
		}
		
		/// <summary>
		/// Example: with PARAM_PROCEDURE_TIME at 3.0, the ouch check runs once after 1 second and
		/// the out animation starts on the first update past 3 seconds in this state.
		/// </summary>
		private void UpdateStateProcedureIdleAnimation()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			if (m_stateData.m_timeInState > 1.0f && GetParam(PARAM_PATIENT_SAID_OUCH) < 1.0f)
			{
				// The flag is set even when no dialogue plays, so the discomfort check happens
				// only once per run.
				SetParam(PARAM_PATIENT_SAID_OUCH, 1.0f);
				// DiscomfortLevel is cast to int, so levels 3 and above make the patient say ouch
				// and level 2 or below stays silent.
				if((int)m_stateData.m_examination.Entry.DiscomfortLevel > 2)
					patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_OUCH");
			}
			
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME)) // wait for animation to end
			{
				AnimationSetup animSetup = CheckAnimationSetup();
				AnimModelComponent animModelComponent = doctor.GetComponent<AnimModelComponent>();
				animModelComponent.PlayAnimation(animSetup.AnimationNameOut, false);
				// Marking finished here makes the next visit to STATE_EMPLOYEE_USING_CABINET take
				// the wrap-up branch.
				SetParam(PARAM_PROCEDURE_FINISHED, 1);
				SwitchState(STATE_PROCEDURE_OUT_ANIMATION);
			}
		}

		/// <summary>
		/// After the out animation, the doctor returns to the equipment, where the finished flag
		/// leads to the lab and sink steps.
		/// </summary>
		private void UpdateStateProcedureOutAnimation()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;

			// animation out
			if (doctor.GetComponent<AnimModelComponent>().IsIdle())
			{
				ReserveCabinet();
			}
		}

		// when employee went to Room, patient will use WC
		private void UpdateStateProcedureIdle()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;

			// Reached only when the exam had no in-animation; waits for the single out animation
			// to end.
			if (doctor.GetComponent<AnimModelComponent>().IsIdle())
			{
				SilenceCharacter(doctor);


				// Reveal all patient perks if doctor has ability People Person and patient has some hidden Perk
				Entity patientReveal = m_stateData.m_procedureScene.m_patient.GetEntity();
				// Same People Person reveal as in UpdateExamStarted, checked again after the
				// animation.
				if (doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patientReveal.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
				{
					if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON")) doctor.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
					patientReveal.GetComponent<PerkComponent>().RevealAllPerks(patientReveal.GetComponent<BehaviorPatient>().IsBookmarked());
				}


				// Hospitalized patients skip the toilet: the procedure is marked finished and the
				// doctor goes back to the equipment.
				if (patientReveal.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					SetParam(PARAM_PROCEDURE_FINISHED, 1.0f);
					ReserveCabinet();
				}
				else
				{
				 	CheckToiletAvaibility();
				}
				
			}
		}

		/// <summary>
		/// Finds a WC for an outpatient, or puts the patient into a timed wait; it is called again
		/// from UpdateStateWaitForWc after each wait.
		/// </summary>
		private void CheckToiletAvaibility()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			Department department = doctor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();
			TileObject wc;

			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
			// Patient was using wc before
			if (patientEntity.GetComponent<WalkComponent>().IsSitting() && patientEntity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().HasTag("wc"))
			{
				// A patient already sitting on a WC-tagged object reuses it instead of searching
				// again.
				wc = patientEntity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity();
			}
			else
			{
				// Otherwise the nearest WC-tagged object with patient access on the patient's
				// floor is searched from the patient's tile; null means none was found.
				wc = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(patientEntity.GetComponent<WalkComponent>().GetCurrentTile(),
				                                                                patientEntity.GetComponent<WalkComponent>().GetFloorIndex(),
				                                                                "wc", AccessRights.PATIENT, null, false, true);
			}

			// The doctor returns to the work chair while the patient is away, unless already at
			// the workplace; an entity with no BehaviorDoctor is skipped.
			if (doctor.GetComponent<BehaviorDoctor>() != null && !doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctor.GetComponent<EmployeeComponent>()))
				doctor.GetComponent<WalkComponent>().GoSit(doctor.GetComponent<EmployeeComponent>().GetWorkChair(), MovementType.WALKING);

			if (wc != null)
			{

				// Patient wants to go to toilet
				patientEntity.GetComponent<WalkComponent>().GoSit(wc, MovementType.WALKING);
				// Shows the examination's icon bubble for 4 seconds as the patient heads off.
				SpeakCharacter(patientEntity, null, m_stateData.m_examination.Entry.IconIndex, 4.0f);
				SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
			}
			else
			{
				// Patient has to wait for toilet
				if (GetParam(PARAM_PATIENT_ICON_WAITING_WC) < 1.0f)
				{
					// The flag alternates on each failed search: 0 shows the unhappy bubble and
					// sets 1, and 1 shows the WC bubble and resets to 0, so the two bubbles take
					// turns every 3-second retry.
					SetParam(PARAM_PATIENT_ICON_WAITING_WC, 1.0f);
					// patient is unhappy that he needs to wait
					SpeakCharacter(patientEntity, null, "BUBBLE_UNHAPPY", -1.0f);
				}
				else
				{
					SetParam(PARAM_PATIENT_ICON_WAITING_WC, 0.0f);
					SpeakCharacter(patientEntity, null, "BUBBLE_WC_GO", -1.0f);
				}
				
				// Added on every failed search, so each retry while waiting adds another
				// SAT_MOD_WAITED_FOR_WC.
				patientEntity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_WAITED_FOR_WC");
				SwitchState(STATE_WAIT_FOR_WC);
			}
		}

		/// <summary>
		/// Logs and goes idle when the patient entity is gone; otherwise, after more than 3
		/// seconds, it clears the patient's bubble and searches again.
		/// </summary>
		private void UpdateStateWaitForWc()
		{
			if (!m_stateData.m_procedureScene.m_patient.CheckEntity())
			{
				LogError("Urine analysis - patient doesn't exist anymore!");
				SwitchState(STATE_IDLE);
			}

			// after delay
			if (m_stateData.m_timeInState > 3.0f)
			{
				Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter(patientEntity);
				
				// CheckToiletAvaibility always switches state, to going to the WC or back into
				// this wait, so the timer check restarts with the new state.
				CheckToiletAvaibility();
			}
		}

		// After patient goes to toilet, this is timed to call employee to patient
		private void UpdatePatientOnToilet()
		{
			// After more than 5 seconds on the WC, it reduces bladder, marks the procedure
			// finished, files the lab procedure and reduces boredom, then either sends the patient
			// back or ends.
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// At first patient must go to WC
			if (m_stateData.m_timeInState > 5.0f)
			{
				// The message carries 100 as its amount of bladder reduction.
				patient.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.BLADDER_REDUCED, 100)); 
				SetParam(PARAM_PROCEDURE_FINISHED, 1.0f);

				// Take urine analysis to lab
				LabProcedure lp = LabProcedureManager.Instance.AddLabProcedure(m_stateData.m_procedureScene.m_patient.GetEntity(), m_stateData.m_examination.Entry, GetEquipment(EQUIPMENT));
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().AddLabProcedure(lp);

				// Reduce boredom after Exams
				patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10));

				Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
				// If there are more examinations planned, go back to desk, else go home
				if (patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations.Count > 0)
				{
					// More planned examinations: the patient is sent back toward the doctor's home
					// room, to a free seat if any, otherwise to the doctor's interaction position.
					EntityIDPointer<Room> homeroom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom;

					Vector2i startTile = doctor.GetComponent<WalkComponent>().GetCurrentTile();
					TileObject patientChair = null;
					// A null home room pointer skips the seat search, so the patient walks to the
					// doctor's interaction position instead.
					if(homeroom != null){
						patientChair = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null, startTile, homeroom.GetEntity(), "sitting",
						                                                                        AccessRights.PATIENT, false, null, false);                    
					}

					if (patientChair != null)
						patient.GetComponent<WalkComponent>().GoSit(patientChair, MovementType.WALKING);
					else
						patient.GetComponent<WalkComponent>().SetDestination(doctor.GetComponent<Behavior>().GetInteractionPosition(), doctor.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);

                    SwitchState(STATE_PATIENT_GOING_BACK_TO_DOCTOR);
				}
				else
				{
					// With no examinations left, the procedure ends while the patient is still at
					// the WC.
					FinishProcedure();
				}
				
			}
		}

		/// <summary>
		/// Starts a single use of the sink once the doctor has arrived at it.
		/// </summary>
		private void UpdateStateGoingToSink()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			// exit if still walking
			if (doctor.GetComponent<WalkComponent>().IsBusy()) return;
			
			doctor.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
			SwitchState(STATE_USE_SINK);
		}
		
		/// <summary>
		/// When the sink use ends, the hospitalized finish runs and the script goes idle.
		/// </summary>
		private void UpdateStateUseSink()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			// end state
			if (!doctor.GetComponent<UseComponent>().IsBusy())
			{
				FinishProcedureHospitalized();
			}
		}

		/// <summary>
		/// When the patient arrives, a standing patient idles, and the procedure finishes.
		/// </summary>
		private void UpdateStateGoingBackToDoctor()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();

			if (!patientWalkComponent.IsBusy())
			{
				if (!patientWalkComponent.IsSitting())
				{
					patient.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				}
				FinishProcedure();
			}
		}

		/// <summary>
		/// Shared outpatient ending: reduces the patient's boredom, gives the doctor 10 points
		/// toward any matching qualification skill, tells the doctor the procedure is done and goes
		/// idle.
		/// </summary>
		private void FinishProcedure()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// Reduce boredom after Exams
			patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10));
			
			doctor.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications, 10);
			
			SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
			SwitchState(STATE_IDLE);
		}

		/// <summary>
		/// Ending used after the cabinet and sink steps; it has the same effects as
		/// FinishProcedure, with the skill points awarded before the boredom message.
		/// </summary>
		private void FinishProcedureHospitalized()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			// EXP
			doctor.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications, 10);
			
			// Reduce boredom after Exams
			patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10));
			
			SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
			SwitchState(STATE_IDLE);
		}

		/// <summary>
		/// Keeps the doctor facing the patient while an aggressive patient delays the exam, using
		/// the bed's right side for a hospitalized patient.
		/// </summary>
		private void SetExaminationOrientation()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// Face each other
			AnimModelComponent employeeAnimModel = employee.GetComponent<AnimModelComponent>();
			BehaviorPatient patientBehaviorPat = patient.GetComponent<BehaviorPatient>();

			// If patient is in hospital, position doctor acording to bed orientation
			if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				employeeAnimModel.SetDirection(patientBehaviorPat.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
			}
			else
			{
				// Here an outpatient uses GetFacingInteractionOrientation, while the other facing
				// code uses GetInteractionOrientation(doctor).
				employeeAnimModel.SetDirection(patientBehaviorPat.GetFacingInteractionOrientation());
			}

			employeeAnimModel.PlayAnimation("stand_idle", true);

			ProcedureDelayed();
		}

		// checked before examination, if patient is too aggressive, work will wait for employee
		private void ProcedureDelayed()
		{
			if (m_stateData.m_timeInState > 4.0f)
			{
				Entity employee = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter(employee);

				SwitchState(STATE_PROCEDURE_STARTED);
			}
		}


		/// <summary>
		/// A doctor with PERK_COMFORTING spares the patient the examination's discomfort modifier
		/// and has the perk revealed if hidden; otherwise the modifier comes from the patient's
		/// active examination entry.
		/// </summary>
		private void DiscomfortCheck()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			bool heroPerk = doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING");

			if (heroPerk)
			{
				if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
					doctor.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", doctor.GetComponent<BehaviorDoctor>().m_state.m_bookmarked);
			}
			else
			{
				patient.GetComponent<MoodComponent>().AddDiscomfortModifier(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry);
			}
		}
		
		/// <summary>
		/// Common junction for several states: it silences the doctor, walks the doctor to the
		/// EQUIPMENT object and reserves it, and the cabinet states take over from there.
		/// </summary>
		private void ReserveCabinet()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent doctorWalkComp = doctor.GetComponent<WalkComponent>();

			SilenceCharacter(doctor);
			doctorWalkComp.SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(), GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
			doctor.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));
			
			SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
		}
		
		/// <summary>
		/// Reserves the sink before walking to it, and hands over to STATE_GOING_TO_SINK.
		/// </summary>
		private void ReserveSink()
		{
			Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			
			doctor.GetComponent<UseComponent>().ReserveObject(GetEquipment(SINK));
			doctor.GetComponent<WalkComponent>().SetDestination(GetEquipment(SINK).GetDefaultUsePosition(), GetEquipment(SINK).GetFloorIndex(), MovementType.WALKING);
			
			SwitchState(STATE_GOING_TO_SINK);
		}
		
		/// <summary>
		/// Sends the doctor to the patient: for a bed patient, the COLLAPSE_RIGHT lying position on
		/// the patient's floor; otherwise the patient's interaction position.
		/// </summary>
		private void ChooseDoctorsPosition()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent doctorWalkComp = doctor.GetComponent<WalkComponent>();
			
			BehaviorPatient patientBehaviorPat = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();

			// If patient is hospitalized, position doctor with lying orientation
			if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				doctorWalkComp.SetDestination(patientBehaviorPat.GetLyingInteractionPosition(LyingInteractionPositions.COLLAPSE_RIGHT), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
			}
			else
			{
				doctor.GetComponent<WalkComponent>().SetDestination(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetInteractionPosition(), m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
			}
		}
		
		/// <summary>
		/// Since &amp;&amp; binds tighter than ||, the lying setup is returned when it exists and
		/// the patient is hospitalized, or whenever there is no sitting setup. Example: no sitting
		/// setup, outpatient gives the lying setup, which may itself be null.
		/// </summary>
		private AnimationSetup CheckAnimationSetup()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// If procedure have animation for patient in hospital and patient is really inside hospital, play it
			if (m_stateData.GetProcedure().AnimationSetupLying != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized() || m_stateData.GetProcedure().AnimationSetupSitting == null)
			{
				return m_stateData.GetProcedure().AnimationSetupLying;
			}
			
			return m_stateData.GetProcedure().AnimationSetupSitting;
		}


		/// <summary>
		/// True only in STATE_IDLE, set by both finish methods and when the patient disappears
		/// while waiting for a WC.
		/// </summary>
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
