
/*
 * Drives a doctor, and for an outpatient the patient as well, through writing a prescription and
 * then handing it over or saving it. Activate takes over the doctor and claims the home room. It
 * then sends the doctor to the workplace or, for an inpatient, to a mobile workstation. Each frame
 * ScriptUpdate dispatches on the state string to one handler, and that handler waits for a walk,
 * animation or use component to go idle, or for time in the state to pass, before calling
 * SwitchState. Three params carry the printer flag, the writing time and the mobile-workstation
 * flag from one handler to the next.
 */
using GLib;


using System;

namespace Solrelix {
	public class ProcedureScriptTreatmentReceipt : ProcedureScript {

		/// <summary>
		/// IDLE is the end state. IsIdle reports it, both finishing handlers switch to it, and
		/// ScriptUpdate has no branch for it, so nothing more runs after it.
		/// </summary>
		public const string STATE_IDLE = "IDLE";
		public const string STATE_DOCTOR_START_PRESCRIBING = "DOCTOR_START_PRESCRIBING";
		public const string STATE_DOCTOR_STOP_PRESCRIBING = "DOCTOR_STOP_WRITING";
		public const string STATE_DOCTOR_GOING_TO_DESK = "DOCTOR_GOING_TO_DESK";
		public const string STATE_PATIENT_GOING_TO_DESK = "PATIENT_GOING_TO_DESK";
		public const string STATE_DOCTOR_GOING_TO_PRINTER = "DOCTOR_GOING_TO_PRINTER";
		/// <summary>
		/// Despite its name, this state is also entered on the paper-holder path from
		/// UpdateStateDoctorPrepareReceipt, where it only waits for the use component to go idle.
		/// </summary>
		public const string STATE_DOCTOR_USING_PRINTER = "DOCTOR_USING_PRINTER";
		public const string STATE_DOCTOR_GOING_TO_PAPERHOLDER = "DOCTOR_GOING_TO_PAPERHOLDER";
		public const string STATE_DOCTOR_USING_PAPERHOLDER = "DOCTOR_USING_PAPERHOLDER";
		public const string STATE_DOCTOR_PREPARE_RECEIPT = "DOCTOR_PREPARE_RECEIPT";
		public const string STATE_DOCTOR_GOING_TO_PATIENT = "DOCTOR_GOING_TO_PATIENT";
		public const string STATE_DOCTOR_GIVING_RECEIPT = "DOCTOR_GIVING_RECEIPT";
        public const string STATE_DOCTOR_SAVING_RECEIPT = "DOCTOR_SAVING_RECEIPT";

		/// <summary>
		/// Indices of the script's param slots. PARAM_PRINTER and PARAM_MOBILE_WORK_STATION are
		/// compared against 0 and 1 as flags, and PARAM_PRESCRIBING_TIME holds seconds compared
		/// against time in state.
		/// </summary>
		private const int PARAM_PRINTER = 0;
		private const int PARAM_PRESCRIBING_TIME = 1;
		private const int PARAM_MOBILE_WORK_STATION = 2;

        // constants
        private const int MOBILE_WORK_STATION = 1;
        
		/// <summary>
		/// Time is added before dispatching, so the timed checks in the prescribing handlers
		/// include this frame. A state without a branch, IDLE included, only accumulates time.
		/// </summary>
		public override void ScriptUpdate(float deltaTime) {
			base.m_stateData.m_timeInState += deltaTime;
			if (this.m_stateData.m_state == STATE_DOCTOR_START_PRESCRIBING) {
				UpdateStateDoctorStartPrescribing();
			} else
			if (this.m_stateData.m_state == STATE_DOCTOR_STOP_PRESCRIBING) {
				UpdateStateDoctorStopPrescribing();
			} else
			if (this.m_stateData.m_state == STATE_DOCTOR_GOING_TO_DESK) {
				UpdateStateDoctorGoingToDesk();
			} else
			if (this.m_stateData.m_state == STATE_PATIENT_GOING_TO_DESK) {
				UpdateStatePatientGoingToDesk();
			} else
			if (this.m_stateData.m_state == STATE_DOCTOR_GOING_TO_PATIENT) {
				UpdateStateDoctorGoingToPatient();
			} else
			if (this.m_stateData.m_state == STATE_DOCTOR_GIVING_RECEIPT) {
				UpdateStateDoctorGivingReceipt();
            } else
            if (this.m_stateData.m_state == STATE_DOCTOR_SAVING_RECEIPT) {
                UpdateStateDoctorSavingReceipt();
            } else
			if (this.m_stateData.m_state == STATE_DOCTOR_GOING_TO_PRINTER) {
				UpdateStateDoctorGoingToPrinter();
			} else
			if (this.m_stateData.m_state == STATE_DOCTOR_USING_PRINTER) {
				UpdateStateDoctorUsingPrinter();
			} else
			if (this.m_stateData.m_state == STATE_DOCTOR_GOING_TO_PAPERHOLDER) {
				UpdateStateDoctorGoingToPaperHolder();
			} else
			if (this.m_stateData.m_state == STATE_DOCTOR_PREPARE_RECEIPT) {
				UpdateStateDoctorPrepareReceipt();
			}

		}
		
		public override void Activate() {

			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();

			// emergency fix for doctors starting the treatment in busy state
			if ( doctor.GetComponent<BehaviorDoctor>() != null && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle &&
				doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace ) {

				// This only logs; the takeover below goes ahead whatever the doctor was doing.
				doctor.LogError("Doctor is in a wrong state: " + doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState );

			}
			// Stops the doctor's own behaviour from acting while this script moves the doctor.
			SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			
			EmployeeComponent room_holder_comp = doctor.GetComponent<EmployeeComponent> ();
			
			Room homeRoom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();

			// With a home room, the scene uses it and the room records this script as its current
			// procedure owner. Without one, the scene's room is left unchanged.
			if (homeRoom != null) {

				this.m_stateData.m_procedureScene.m_room = homeRoom;
				homeRoom.m_roomPersistentData.m_currentProcedureOwner = this;

			}
			
			
			// An outpatient whose doctor is away from the workplace: the doctor heads back to a
			// chair, desk or fixed spot. If the doctor is already at the workplace, neither this
			// branch nor the inpatient branch runs, and only the final state switch happens.
			if (!doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(room_holder_comp) && !patient.GetComponent<HospitalizationComponent>().IsHospitalized()) {

				GoToWorkPlace();

			}

			// Inpatient case: the doctor works from a mobile workstation near the patient's room
			// rather than returning to the desk.
			if (!doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(room_holder_comp) && patient.GetComponent<HospitalizationComponent>().IsHospitalized()) { // Find a free workstation near the patient

				// find a mobile workstation near
				// reserve the selected one and set the destination

				Room patientRoom = MapScriptInterface.Instance.GetRoomAt( patient.GetComponent<WalkComponent>() );
				// A patient outside any room falls back to the doctor's home room for the
				// workstation search.
				if (patientRoom == null) {

					patient.LogWarning( "Treatment receipt - patient is outside of room!");
					patientRoom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();

				}

				TileObject mobileWorkstation;

				// Equipment slot 0 is reused when it already carries the mobile_workstation tag.
				// Otherwise the search starts from the patient's tile, within the patient's room,
				// for the closest free object with that tag and staff access.
				if (GetEquipment(0) != null && GetEquipment(0).HasTag( "mobile_workstation")) {
					mobileWorkstation = GetEquipment(0);
				} else {

					WalkComponent walk_comp = patient.GetComponent<WalkComponent>();

					mobileWorkstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null, walk_comp.GetCurrentTile(), patientRoom, "mobile_workstation", AccessRights.STAFF, false, null, false );
				}
									
				if (mobileWorkstation != null) {
				
					// The workstation is stored in equipment slot 1 and slot 0 is left as it was.
					// Later handlers test the flag set below, not this slot.
					this.m_stateData.m_procedureScene.m_equipment[ 1 ] = mobileWorkstation;

					// use the mobile workstation

					SetParam( PARAM_MOBILE_WORK_STATION, MOBILE_WORK_STATION );
				
					// go to workstation
					doctor.GetComponent<WalkComponent>().SetDestination(mobileWorkstation.GetDefaultUsePosition(), mobileWorkstation.GetFloorIndex(), MovementType.WALKING );
					// The workstation is reserved while the doctor is still walking, so the search
					// above will not hand it to anyone else.
					doctor.GetComponent<UseComponent>().ReserveObject(mobileWorkstation);

				} else {
					// No workstation was found, so the inpatient is served from the doctor's own
					// workplace and the mobile flag stays unset.
					GoToWorkPlace();
				}


			} 
			// Every path ends here. The following updates wait in GOING_TO_DESK until the doctor's
			// walk ends.
			SwitchState(STATE_DOCTOR_GOING_TO_DESK);		
		}

		
		/// <summary>
		/// Picks the first workplace available, in order: the work chair, then the work desk's use
		/// position, then the stored workplace tile and floor.
		/// </summary>
		private void GoToWorkPlace() {
			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			EmployeeComponent doctorComp = doctor.GetComponent<EmployeeComponent>();
			WalkComponent doctorWalker = doctor.GetComponent<WalkComponent>();

			TileObject workChair = doctorComp.GetWorkChair();

			if (workChair != null) {

				// GoSit is skipped when the doctor is already seated or walking to the chair, so a
				// walk in progress is not restarted.
				if (!(doctorWalker.IsSittingOn( workChair) || doctorWalker.IsWalkingTo( workChair))) {
					doctorWalker.GoSit(doctorComp.GetWorkChair(), MovementType.WALKING );
				}

			} else if (doctorComp.m_state.m_workDesk != null) {
				doctorWalker.SetDestination(doctorComp.m_state.m_workDesk.GetEntity().GetDefaultUsePosition(), doctorComp.m_state.m_workDesk.GetEntity().GetFloorIndex(), MovementType.WALKING);
			} else if ( doctorComp.m_state.m_workPlacePosition != doctorWalker.GetCurrentTile() ) {

				// The doctor only moves when not already standing on that tile.
				doctorWalker.SetDestination(doctorComp.m_state.m_workPlacePosition, doctorComp.m_state.m_workPlaceFloorIndex, MovementType.WALKING);
			}
			  

		}
		
		/// <summary>
		/// Once the doctor's walk ends, the state switches first and the patient's orders are
		/// issued in the same call. The next update therefore already waits on the patient's
		/// walker.
		/// </summary>
		public void UpdateStateDoctorGoingToDesk() {

			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalker = doctor.GetComponent<WalkComponent>();

			if (!doctorWalker.IsBusy()) {

				Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();
				// Despite its name, this is the doctor's current tile; the chair search below
				// starts from it.
				Vector2i patientPos = doctorWalker.GetCurrentTile();
			
				SwitchState(STATE_PATIENT_GOING_TO_DESK);
			
				
				if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized()) {
				
					// Looks for the closest free seat in the doctor's room, with patient access,
					// with the search tied to this script.
					TileObject chair = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient,
																								this,
                                                                                                patientPos,
                                                                                                MapScriptInterface.Instance.GetRoomAt(doctorWalker),
                                                                                                "sitting",
                                                                                                AccessRights.PATIENT,
                                                                                                false, //  radial
                                                                                                null, // do not pickup to carry
																								false );
				
					if (chair != null) {
						
						if (!patient.GetComponent<WalkComponent>().IsSittingOn(chair)) {
							
							patient.GetComponent<WalkComponent>().GoSit(chair, MovementType.WALKING);
							
						}
					
					} else {
						// No free seat: the patient walks to the doctor's interaction position on
						// the doctor's floor and stands there.
						patient.GetComponent<WalkComponent>().SetDestination(doctor.GetComponent<BehaviorDoctor>().GetInteractionPosition(), 
																				doctor.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
					}
				
				} else if (GetParam(PARAM_MOBILE_WORK_STATION) > 0) {
					// Inpatient with a mobile workstation: the doctor starts using the reserved
					// workstation until interrupted. UpdateStateDoctorStopPrescribing or
					// UpdateStateDoctorPrepareReceipt interrupts it later. An inpatient without a
					// workstation gets no order here.
					doctor.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				}
				
			}
			
		}
		
		/// <summary>
		/// Once the patient's walk ends, picks the writing path and its duration from the
		/// hospitalization state, the mobile flag and equipment slot 0.
		/// </summary>
		public void UpdateStatePatientGoingToDesk()  {
			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalker = doctor.GetComponent<WalkComponent>();
			
			Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalker = patient.GetComponent<WalkComponent>();
			
			if (!patientWalker.IsBusy()) {
				
				SilenceCharacter(doctor);
				
				// A standing patient is turned toward the doctor; a seated patient keeps the
				// chair's orientation.
				if (!patientWalker.IsSitting()) {
					
					patient.GetComponent<AnimModelComponent>().SetDirection(doctor.GetComponent<BehaviorDoctor>().GetInteractionOrientation(patient));
					patient.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				}

				
				/* inpatient writing medicine (no printer on the doctor desk) */
				if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() && GetParam( PARAM_MOBILE_WORK_STATION ) < 1 || GetEquipment(0) == null) {
					SetParam(PARAM_PRINTER, 1); // pretend that doctor is using a printer (so that the writing animation will be played on start)
					SetParam(PARAM_PRESCRIBING_TIME, 3.0f); // shorten the writing time
					// start medicine preparing
					SwitchState(STATE_DOCTOR_START_PRESCRIBING);
				} else {

					// Reaching here means equipment slot 0 exists and either the patient is an
					// outpatient or a mobile workstation is in use.
					TileObject tileObject = GetEquipment(0);
					
					// A mobile workstation, or equipment tagged printer_use, takes the 3-second
					// typing path. Any other equipment is treated as a paper holder.
					if (GetParam( PARAM_MOBILE_WORK_STATION ) > 0 || tileObject.HasTag("printer_use")) {
						SetParam(PARAM_PRINTER, 1);
						
						SetParam(PARAM_PRESCRIBING_TIME, 3.0f); // shorten the writing time
						
						// start medicine preparing
						SwitchState(STATE_DOCTOR_START_PRESCRIBING);
					
					} else {
						
						// On the paper-holder path PARAM_PRINTER is not set here, so the later
						// handlers play the equipment's own use animations instead of typing.
						SetParam(PARAM_PRESCRIBING_TIME, 6.0f); // no short time for paper holder :)
						
						doctorWalker.SetDestination(tileObject.GetDefaultUsePosition(), tileObject.GetFloorIndex(), MovementType.WALKING);
						
						doctor.GetComponent<AnimModelComponent>().SetDirection(tileObject.GetUseOrientation());
						doctor.GetComponent<UseComponent>().ReserveObject(tileObject);
						
						SwitchState(STATE_DOCTOR_GOING_TO_PAPERHOLDER);
					}

				}
				
			}
			
		}
		
		/// <summary>
		/// Starts the writing for the current treatment and applies its effects to the patient. The
		/// state is re-entered once per extra receipt queued by UpdateStateDoctorStopPrescribing.
		/// </summary>
		public void UpdateStateDoctorStartPrescribing() {
			
			Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();
			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			
			// Outpatients always wait more than 5 seconds in this state. Inpatients also move on
			// as soon as the doctor's animation is idle, whichever comes first.
			if (base.m_stateData.m_timeInState > 5.0f || (patient.GetComponent<HospitalizationComponent>().IsHospitalized() && doctor.GetComponent<AnimModelComponent>().IsIdle())) {
				
				SilenceCharacter(patient);

				ProcedureComponent patientProcedure = patient.GetComponent<ProcedureComponent>();
				
				// The last entry of the active treatment list is taken as the current treatment,
				// so the list must hold at least one entry. Its icon index is shown in the
				// doctor's speech.
				SpeakCharacter(doctor, "DIALOGUE_STAFF_STATEMENT", patientProcedure.m_state.m_procedureQueue.m_activeTreatmentStates[
					patientProcedure.m_state.m_procedureQueue.m_activeTreatmentStates.Count - 1].m_treatment.Entry.IconIndex, -1.0f );

				patient.GetComponent<MoodComponent>().AddDiscomfortModifier(patientProcedure.m_state.m_procedureQueue.m_activeTreatmentStates[
					patientProcedure.m_state.m_procedureQueue.m_activeTreatmentStates.Count - 1].m_treatment.Entry);
				
				// set inpatient bags, oxygen masks etc.
				if (patient.GetComponent<HospitalizationComponent>().IsHospitalized()) {
					
					// Each receipt type sets at most one matching hospitalization flag; any other
					// type sets none.
					GameDBTreatment currentActiveTreatment = patientProcedure.m_state.m_procedureQueue.m_activeTreatmentStates[patientProcedure.m_state.m_procedureQueue.m_activeTreatmentStates.Count - 1].m_treatment.Entry;
					
					if (currentActiveTreatment.ReceiptType == ReceiptType.BLOOD_BAG) {
						patient.GetComponent<HospitalizationComponent>().m_state.m_bloodBag = true;
					}
					
					if (currentActiveTreatment.ReceiptType == ReceiptType.IV_BAG) {
						patient.GetComponent<HospitalizationComponent>().m_state.m_fluidstandMedicine = true;
					}
					
					if (currentActiveTreatment.ReceiptType == ReceiptType.OXYGEN_MASK) {
						patient.GetComponent<HospitalizationComponent>().m_state.m_oxygenMask = true;
					}			
					
				}
				
				// On the printer path, the seated typing animations play only when the doctor is
				// not at a mobile workstation. The typing sound plays in both cases.
				if (GetParam(PARAM_PRINTER) > 0) {
					
					if (GetParam(PARAM_MOBILE_WORK_STATION) < 1) {
						doctor.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
						doctor.GetComponent<AnimModelComponent>().QueueAnimation( "sit_type_idle", true, false);
					}
					
					doctor.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_COMPUTER_TYPE", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
				} else {

					// Paper-holder path: plays the first start animation, then the first looping
					// use animation, from the equipment's database entry. Both lists must be
					// non-empty.
					String animationName = GetEquipment(0).m_state.m_gameDBObject.Entry.DefaultUseStartAnimations[0];
					String defaultAnimationName = GetEquipment(0).m_state.m_gameDBObject.Entry.DefaultUseAnimations[0];
					doctor.GetComponent<AnimModelComponent>().QueueAnimation(animationName, false, true);
					doctor.GetComponent<AnimModelComponent>().QueueAnimation( defaultAnimationName, true, false);

				}
				
				SwitchState(STATE_DOCTOR_STOP_PRESCRIBING);
				
				
			}
			
		}
		
		/// <summary>
		/// Ends the writing once the chosen time has passed, then either writes the next receipt or
		/// moves on to delivering the current one.
		/// </summary>
		public void UpdateStateDoctorStopPrescribing() {
			
			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();
			
			ProcedureComponent patientProcedure = patient.GetComponent<ProcedureComponent>();

			
			// Example: with PARAM_PRESCRIBING_TIME at 3.0, the first update at which the
			// accumulated state time exceeds 3 seconds ends the writing.
			if (base.m_stateData.m_timeInState > GetParam(PARAM_PRESCRIBING_TIME)) {
				
				SilenceCharacter(doctor);

				if (GetParam(PARAM_PRINTER) > 0) {

					// Seated typing plays its exit animation. A mobile workstation is released by
					// interrupting the use, which plays that object's end animation.
					if (GetParam(PARAM_MOBILE_WORK_STATION) < 1) {
						doctor.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);
					} else {

						// finish from mobile workstation
						// go using it to play end animation
						doctor.GetComponent<UseComponent>().Interrupt();
					}
				} else {
					// The paper holder's first end animation must exist in its database entry.
					String animationName = GetEquipment(0).m_state.m_gameDBObject.Entry.DefaultUseEndAnimations[0];
					doctor.GetComponent<AnimModelComponent>().QueueAnimation(animationName, false, true);
				}
								
				// if the next treatment is receipt, simply queue the next one
				// if the next treatment is not receipt, go to
				if (patientProcedure.GetNextTreatmentType() == TreatmentType.RECEIPT) {

					// Another receipt follows. The doctor gains 10 points in the procedure's
					// qualifications, the patient's queue advances, and writing restarts for the
					// next treatment without walking anywhere.
					doctor.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel( this.m_stateData.GetProcedure().RequiredDoctorQualifications, 10 );

					patientProcedure.SwitchToNextTreatment();
					SwitchState(STATE_DOCTOR_START_PRESCRIBING);
				} else {
					// The last receipt in a row goes on to be printed, handed over or saved.
					SwitchState(STATE_DOCTOR_PREPARE_RECEIPT);					
				}
				
				
			}
			
		}

		/// <summary>
		/// Waits for the doctor's animation to finish, then routes inpatients to saving, printer
		/// users to the printer, and the paper-holder path straight to the hand-over.
		/// </summary>
		private void UpdateStateDoctorPrepareReceipt() {
			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			
			// wait for the doc to stop
			if (doctor.GetComponent<AnimModelComponent>().IsIdle()) {

				Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();

				// inpatient
				if (patient.GetComponent<HospitalizationComponent>().IsHospitalized()) {

					// make sure and interrupt the mobile workstation
					// if it's not occupied by the doctor it will do nothing
					doctor.GetComponent<UseComponent>().Interrupt();

					// Inpatients get no paper receipt. This flag records the prescription, and the
					// saving state then waits for the use component to go idle.
					patient.GetComponent<HospitalizationComponent>().m_state.m_medicinePrescribed = true;
					SwitchState(STATE_DOCTOR_SAVING_RECEIPT);

				} else 
				// go to the printer
				if (GetParam(PARAM_PRINTER) > 0) {
					
					WalkComponent doctorWalker = doctor.GetComponent<WalkComponent>();

					// This only warns; the walk to the printer still goes ahead.
					if (MapScriptInterface.Instance.GetRoomAt(doctorWalker) == null) {
						doctor.LogWarning("Doctor outside of their office when running ProcedureScriptTreatmentReceipt");
					}

					TileObject printer = GetEquipment(0);

					// no printer
					if (printer == null) {
					
						// With equipment slot 0 empty, printing is skipped and the receipt is
						// saved. This outpatient therefore ends without the walk and the
						// hand-over.
						SwitchState(STATE_DOCTOR_SAVING_RECEIPT);
					
					} else {
					
						// The printer is reserved while the doctor walks to its use position.
						doctorWalker.SetDestination(printer.GetDefaultUsePosition(), printer.GetFloorIndex(), MovementType.WALKING);
						doctor.GetComponent<UseComponent>().ReserveObject(printer);
					
						SwitchState(STATE_DOCTOR_GOING_TO_PRINTER);
					}
				
				} else {
					// end the mobile workstation usage
					// so finish the treatment
					doctor.GetComponent<UseComponent>().Interrupt();

					// The paper-holder path jumps to the using state. There the doctor only waits
					// for the use component to go idle before walking to the patient.
					SwitchState(STATE_DOCTOR_USING_PRINTER);
				}
				
			}
			
		}
		
		/// <summary>
		/// On arrival, one single use of the reserved printer starts; UpdateStateDoctorUsingPrinter
		/// then waits for it to end.
		/// </summary>
		private void UpdateStateDoctorGoingToPrinter() {
			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalker = doctor.GetComponent<WalkComponent>();
			
			Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();
			
			if (!doctorWalker.IsBusy()) {
				
				SilenceCharacter(patient);
				
				doctor.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				
				SwitchState(STATE_DOCTOR_USING_PRINTER);
			}
			
		}
		
		/// <summary>
		/// When the use ends, the doctor walks to the patient's interaction position on the
		/// patient's floor and the prescription bubble is shown.
		/// </summary>
		private void UpdateStateDoctorUsingPrinter() {
			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalker = doctor.GetComponent<WalkComponent>();
			
			if (!doctor.GetComponent<UseComponent>().IsBusy()) {

				Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();

				doctorWalker.SetDestination(patient.GetComponent<BehaviorPatient>().GetInteractionPosition(), 
					patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
				
				SpeakCharacter(doctor, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_PRESCRIPTION", -1.0f);
				
				SwitchState(STATE_DOCTOR_GOING_TO_PATIENT);
				
			}
		}
		
		/// <summary>
		/// On arrival at the paper holder, the doctor faces its use orientation and stands idle
		/// before the writing starts.
		/// </summary>
		private void UpdateStateDoctorGoingToPaperHolder() {
			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalker = doctor.GetComponent<WalkComponent>();
			
			if (!doctorWalker.IsBusy()) {
				
				TileObject paperHolder = GetEquipment(0);
				
				doctor.GetComponent<AnimModelComponent>().SetDirection(paperHolder.GetUseOrientation());
				doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				
				SwitchState(STATE_DOCTOR_START_PRESCRIBING);
				
			}
		}
		
		/// <summary>
		/// Once the doctor arrives, the two face each other, the patient only when standing, and
		/// the one-shot give animation starts. The next state waits for that animation to finish.
		/// </summary>
		private void UpdateStateDoctorGoingToPatient() {
			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalker = doctor.GetComponent<WalkComponent>();
			
			if (!doctorWalker.IsBusy()) {
				
				Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();
				
				AnimModelComponent doctorAnimModelComp = doctor.GetComponent<AnimModelComponent>();
				BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();
				
				doctor.GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetInteractionOrientation(doctor));
				
				if (!patient.GetComponent<WalkComponent>().IsSitting()) {
					patient.GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetInteractionOrientationSelf(doctor));
				}
				
				// patient needs to check what receipt did the doctor write him
				doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
				
				doctorAnimModelComp.PlayAnimation("stand_doc_give_receipt", false);
				
				SwitchState(STATE_DOCTOR_GIVING_RECEIPT);
				
				
			}
			
			
		}
		
		/// <summary>
		/// When the give animation ends, the patient gets a boredom reduction of 10, the doctor is
		/// released with DOCTOR_FINISHED_PROCEDURE, and the script goes idle.
		/// </summary>
		private void UpdateStateDoctorGivingReceipt() {
			
			Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
			
			if (doctor.GetComponent<AnimModelComponent>().IsIdle()) {
				
				Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();

				patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10.0f));
				
				SilenceCharacter(doctor);
				
				SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
				
				
				SwitchState(STATE_IDLE);
				
			}
			
		}

        /// <summary>
        /// Same ending as the hand-over, but gated on the use component instead of an animation, so
        /// an interrupted workstation use can wind down first.
        /// </summary>
        private void UpdateStateDoctorSavingReceipt() {
            Entity doctor = this.m_stateData.m_procedureScene.Doctor.GetEntity();
            UseComponent doctorUseComp = doctor.GetComponent<UseComponent>();

            if ( !doctorUseComp.IsBusy()) {

                Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();

                patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10.0f));

                SilenceCharacter(doctor);

                SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));

                SwitchState(STATE_IDLE);

            }
        }

        /// <summary>
        /// Among the shown handlers, only the two finishing handlers set IDLE.
        /// </summary>
        public override bool IsIdle() {
			return (m_stateData.m_state == STATE_IDLE);
		}
		
		
	}
}
