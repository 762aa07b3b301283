/*
 * Drives a doctor through an examination that uses special equipment, as a state machine that runs
 * every frame. Activate picks the first state from the patient's situation (on the bed or not,
 * hospitalized or not, how dressed). ScriptUpdate then calls one handler per state string, and
 * each handler waits on a walk, animation, use or m_timeInState condition before calling
 * SwitchState. For an outpatient the usual path is: sit, dress, doctor walks up, exam animation
 * (in, idle, out), redress, use the EQUIPMENT slot, use the sink if there is one, an optional
 * phone consultation, then rewards and STATE_IDLE. For a hospitalized patient the doctor first
 * walks to the patient's room and waits for the stretcher. Parameter slots carry state between
 * handlers; PARAM_PROCEDURE_FINISHED lets the dress state serve both before and after the exam.
 */
namespace Solrelix {
	using UnityEngine;
	using GLib;

	/*
	 -  Patient walks a bit, pauses, sits, doctor walks a bit, pauses, interaction
	*/
	public class ProcedureScriptExaminationSpecialEquipment : ProcedureScript {
		/// <summary>
		/// ScriptUpdate and IsIdle compare these by string value, so each value must stay distinct.
		/// STATE_IDLE has no handler, so in it the script only adds time.
		/// </summary>
		public const string STATE_IDLE = "IDLE";
		public const string STATE_EMPLOYEE_ORDERING_PATIENT_SIT = "EMPLOYEE_ORDERING_PATIENT_SIT";
		public const string STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";
		public const string STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";		
		public const string STATE_DOCTOR_GOING_TO_ROOM = "DOCTOR_GOING_TO_ROOM";
		public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_GOING_TO_PROCEDURE = "EMPLOYEE_GOING_TO_PROCEDURE";		
		public const string STATE_EMPLOYEE_ORDERING_PATIENT_EXAM = "EMPLOYEE_ORDERING_PATIENT";
		public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
		public const string STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";		
		public const string STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";			
		public const string STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";
		public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
		public const string STATE_PROCEDURE_CONSULTATION = "PROCEDURE_CONSULTATION";
		public const string STATE_GOING_TO_SINK = "GOING_TO_SINK";
		public const string STATE_USE_SINK = "USE_SINK";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
		public const string STATE_GOING_TO_SPEC_EQUIPMENT = "GOING_TO_SPEC_EQUIPMENT";
		public const string STATE_USE_SPEC_EQUIPMENT = "USE_SPEC_EQUIPMENT";
		/// <summary>
		/// Slot indices for SetParam and GetParam. PARAM_PROCEDURE_FINISHED reads below 1 until
		/// UpdateStateProcedureIdle sets it to 1. PARAM_PATIENT_SAID_OUCH is set to 1 on the first
		/// ouch check.
		/// </summary>
		private const int PARAM_PROCEDURE_FINISHED = 0;
		private const int PARAM_EMPLOYEE_SKILL = 1;
		private const int PARAM_PROCEDURE_TIME = 2;
		private const int PARAM_PATIENT_SAID_OUCH = 3;
		/// <summary>
		/// Indices into m_procedureScene.m_equipment, read through GetEquipment. Activate fills
		/// MOBILE_WORKSTATION only for a hospitalized patient in a room other than the employee's,
		/// and whether it is null later picks how the employee waits.
		/// </summary>
		private const int BED = 0;
		private const int EQUIPMENT = 1;
		private const int SINK = 2;
		private const int MOBILE_WORKSTATION = 3;

		public ProcedureScriptExaminationSpecialEquipment() {
		}

		public override void ScriptUpdate( float deltaTime ) {
			// Time is added before the dispatch, so every timed handler sees this frame included.
			// Only one handler runs per call, so a state switched inside a handler gets its
			// handler on the next call.
			m_stateData.m_timeInState += deltaTime;

			if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_ORDERING_PATIENT_SIT ) {
				UpdateStateEmployeeOrderingPatientSit();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_PATIENT_GOING_TO_PROCEDURE ) {
				UpdateStatePatientGoingToProcedure();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_DOCTOR_GOING_TO_ROOM ) {
				// STATE_DOCTOR_GOING_TO_ROOM is served by UpdateStatePatientGoingToRoom, which
				// waits on the doctor's walk.
				UpdateStatePatientGoingToRoom();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_WAITING_FOR_PATIENT ) {
				UpdateStateEmployeeWaitingForPatient();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT ) {
				UpdateStateEmployeeStoppedWaitingForPatient();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_PATIENT_DRESS ) {
				UpdateStatePatientDress();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_GOING_TO_PROCEDURE ) {
				UpdateStateEmployeeGoingToProcedure();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_ORDERING_PATIENT_EXAM ) {
				UpdateStateEmployeeOrderingPatientExam();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_STARTED ) {
				UpdateExamStarted();	
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_DELAYED ) {
				// The delayed state runs SetExaminationOrientation on every frame, and that method
				// leaves the state only through the 5 second check in ProcedureDelayed.
				SetExaminationOrientation();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_IDLE ) {
				UpdateStateProcedureIdle();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_IDLE_ANIMATION_IN ) {
				UpdateStateProcedureIdleAnimationIn();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_IDLE_ANIMATION ) {
				UpdateStateProcedureIdleAnimation();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_CONSULTATION ) {
				UpdateStateConsultation();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_GOING_TO_SINK ) {
				UpdateStateGoingToSink();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_USE_SINK ) {
				UpdateStateUseSink();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_GOING_TO_SPEC_EQUIPMENT ) {
				UpdateStateGoingToSpecEquipment();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_USE_SPEC_EQUIPMENT ) {
				UpdateStateUseSpecEquipment();
			} else if ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_FINISHED ) {
				UpdateStateProcedureFinished();
			}
		}

		/// <summary>
		/// Runs once at the start. It takes the employee out of its normal behaviour, applies the
		/// discomfort check, stores the skill and the derived procedure time, and then picks the
		/// first state. The branches are tried in order, so the dress check is reached only for a
		/// patient who already sits on the bed and is not hospitalized.
		/// </summary>
		public override void Activate() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			SendMessage( employee, new Message( Messages.OVERRIDE_BY_PROCEDURE_SCRIPT ) );

			WalkComponent patientWalk = patient.GetComponent<WalkComponent>();

			DiscomfortCheck();	

			TileObject bed = GetEquipment( BED );
			// Skill level in any of the procedure's required qualifications. GetActionTime
			// combines it with the base of 20 into the time UpdateStateProcedureIdleAnimation
			// waits before the out animation.
			float employeeSkillValue = m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel( m_stateData.GetProcedure().RequiredDoctorQualifications );
			SetParam( PARAM_EMPLOYEE_SKILL, employeeSkillValue );
			SetParam( PARAM_PROCEDURE_TIME, GetActionTime( employee, 20, employeeSkillValue ) ); 

			// An outpatient is examined in the employee's home room when it has one, and that room
			// records this script as its current procedure owner.
			if ( !patient.GetComponent<HospitalizationComponent>().IsHospitalized() ) {
				Room home = employee.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();

				if ( home != null ) {
					m_stateData.m_procedureScene.m_room = home;
					home.m_roomPersistentData.m_currentProcedureOwner = this;		
				}
			}

			if ( (!patientWalk.IsSittingOn( bed)) && (!patient.GetComponent<HospitalizationComponent>().IsHospitalized()) ) {
				// Outpatient not yet on the bed: the order bubble has no timeout, and
				// UpdateStateEmployeeOrderingPatientSit sends the patient to the bed after 2
				// seconds.
				SpeakCharacter( employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED", -1f );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_ORDERING_PATIENT_SIT );
			} else if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() ) {		
				// For a hospitalized patient, the room under the employee's tile is compared with
				// the scene's room to decide whether the doctor must walk there first.
				Room doctorsRoom = MapScriptInterface.Instance.GetRoomAt( employee.GetComponent<WalkComponent>().GetCurrentTile(), employee.GetComponent<WalkComponent>().GetFloorIndex() );
				Room examinationCurrentRoom = m_stateData.m_procedureScene.m_room.GetEntity();
				
				if ( examinationCurrentRoom != null ) {
					m_stateData.m_procedureScene.m_room = examinationCurrentRoom;
					examinationCurrentRoom.m_roomPersistentData.m_currentProcedureOwner = this;
				}
									
				if ( doctorsRoom != examinationCurrentRoom ) {
					// Looks for a free mobile workstation, searching from the patient's tile
					// within the exam room. If one is found it is stored in its slot and reserved
					// while the employee walks to it; if not, the employee walks to a random free
					// spot open to staff.
					TileObject mobileWorkstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( patient, null, patientWalk.GetCurrentTile(), examinationCurrentRoom, "mobile_workstation", AccessRights.STAFF, false, null, false );

					if (mobileWorkstation != null) {
						m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = mobileWorkstation;

						employee.GetComponent<WalkComponent>().SetDestination( mobileWorkstation.GetDefaultUsePosition(), mobileWorkstation.GetFloorIndex(), MovementType.WALKING );
						employee.GetComponent<UseComponent>().ReserveObject( mobileWorkstation );
					} else {
						employee.GetComponent<WalkComponent>().SetDestination( MapScriptInterface.Instance.GetRandomFreePosition( examinationCurrentRoom, AccessRights.STAFF ), examinationCurrentRoom.GetFloorIndex(), MovementType.WALKING );
					}

					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_DOCTOR_GOING_TO_ROOM );
				} else {
					// Same room: the walk and the waiting states are skipped.
					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PATIENT_GOING_TO_PROCEDURE );	
				}
			}else if ( patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel ) {
				// Patient is on the bed but dressed at the wrong level: order a change, with a
				// bubble shown for 3 seconds.
				SpeakCharacter( employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_PATIENT_DRESS);
			} else {
				WalkComponent walk = employee.GetComponent<WalkComponent>();
				BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();

				// The doctor's spot is the patient's facing interaction position. If the employee
				// already stands there, the walk is skipped and the exam starts, or is delayed for
				// an aggressive patient.
				Vector2i destination = patientBehavior.GetFacingInteractionPosition();

				if ( walk.GetCurrentTile() != destination ) {
					SilenceCharacter( employee );

					ChooseDoctorsPosition();

					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_GOING_TO_PROCEDURE);
				} else {
					PerkComponent perkComponent = patient.GetComponent<PerkComponent>();

					if ( perkComponent.m_perkSet.HasPerk( "PERK_AGGRESSIVE" ) ) {
						// An aggressive patient holds the exam in STATE_PROCEDURE_DELAYED, with
						// the angry bubble, for more than 5 seconds.
						SpeakCharacter( patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1f );
						SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_DELAYED );
					} else {
						SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_STARTED );
					}
				}
			}
		}

		/// <summary>
		/// Handler for STATE_DOCTOR_GOING_TO_ROOM. When the doctor's walk ends, the employee either
		/// plays a looping wait animation or, if a workstation was reserved, uses it until
		/// interrupted while the patient's stretcher arrives.
		/// </summary>
		private void UpdateStatePatientGoingToRoom() {
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();

			if ( !doctorWalk.IsBusy() ) {
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

				if ( GetEquipment( MOBILE_WORKSTATION ) == null ) {
					employee.GetComponent<AnimModelComponent>().PlayAnimation( "stand_wait", true );	
				} else {	
					employee.GetComponent<UseComponent>().Activate( UseComponentMode.UNTIL_INTERRUPTED);
				}

				SwitchState( STATE_EMPLOYEE_WAITING_FOR_PATIENT );
			}
		}

		/// <summary>
		/// Waits until the patient's StretcherComponent is idle, then interrupts any workstation
		/// use so the employee can move on.
		/// </summary>
		private void UpdateStateEmployeeWaitingForPatient() {
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			StretcherComponent stretcherCtrl = patient.GetComponent< StretcherComponent >();

			if ( stretcherCtrl.IsIdle() ) {
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

				if ( GetEquipment( MOBILE_WORKSTATION ) != null ) {
					employee.GetComponent<UseComponent>().Interrupt();
				}

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT );
			}
		}

		/// <summary>
		/// Waits for the employee to come free before treating the patient as arrived. With a
		/// workstation it waits for the animation model to be idle; without one it waits for
		/// UseComponent to stop being busy.
		/// </summary>
		private void UpdateStateEmployeeStoppedWaitingForPatient() {
			if ( GetEquipment( MOBILE_WORKSTATION ) != null ) {
				if ( m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle() == true ) {
					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PATIENT_GOING_TO_PROCEDURE );
				}
			} else {
				if( m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy() == false ) {
					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PATIENT_GOING_TO_PROCEDURE );
				}
			}
		}

		/// <summary>
		/// Gives the spoken order until m_timeInState passes 2 seconds, then the patient walks to
		/// sit on the bed.
		/// </summary>
		private void UpdateStateEmployeeOrderingPatientSit() {
			if ( m_stateData.m_timeInState > 2f ) {
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				WalkComponent patientWalk = patient.GetComponent<WalkComponent>();

				patientWalk.GoSit( GetEquipment( BED ), MovementType.WALKING );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PATIENT_GOING_TO_PROCEDURE);
			}
		}

		/// <summary>
		/// Waits for the patient to stop walking and clears the employee's order bubble. It then
		/// either orders a change of clothing or sends the doctor to its spot.
		/// </summary>
		private void UpdateStatePatientGoingToProcedure() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalk = patient.GetComponent<WalkComponent>();

			if ( !patientWalk.IsBusy() ) {
				SilenceCharacter( employee );

				// Check that clothing level is correct, order to change if not
				if ( patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel ) {
					SpeakCharacter( employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f );

					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_PATIENT_DRESS);
				} else {
					ChooseDoctorsPosition();

					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_GOING_TO_PROCEDURE);
				}
			}
		}

		/// <summary>
		/// Shared by the dress step before the exam and the one after it. Once the 3 second bubble
		/// is over, the clothing changes at once, and PARAM_PROCEDURE_FINISHED (slot 0) picks the
		/// branch.
		/// </summary>
		private void UpdateStatePatientDress() {
			if ( m_stateData.m_timeInState > 3f ) {
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				SilenceCharacter( patient );

				// Before the exam: dress the patient to the procedure's DressLevel and walk the
				// doctor to the facing position, never the lying one. After the exam: dress to
				// DressLevelAfter and go on to the equipment.
				if( GetParam(0) < 1f) {
					WalkComponent doctorWalk = employee.GetComponent<WalkComponent>();
					WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
					BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();

					patient.GetComponent<AnimModelComponent>().SetClothingLevel( m_stateData.GetProcedure().DressLevel );

					doctorWalk.SetDestination(  patientBehavior.GetFacingInteractionPosition(), patientWalk.GetFloorIndex(), MovementType.WALKING );

					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_GOING_TO_PROCEDURE);		
				} else {
					patient.GetComponent<AnimModelComponent>().SetClothingLevel( m_stateData.GetProcedure().DressLevelAfter );

					ReserveSpecEquipment();
				}				
			}
		}

		/// <summary>
		/// When the doctor arrives, the examination's icon is shown in the order bubble. The
		/// employee is turned toward the patient: to the right-side lying orientation for a
		/// hospitalized patient, the facing orientation otherwise.
		/// </summary>
		private void UpdateStateEmployeeGoingToProcedure() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent doctorWalk = employee.GetComponent<WalkComponent>();

			if ( !doctorWalk.IsBusy() ) {
				AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();

				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				BehaviorPatient patientBehavior = patient.GetComponent< BehaviorPatient >();

				employeeAnimModelComponent.PlayAnimation( "stand_idle", true );
				SilenceCharacter( employee );
				SpeakCharacter( employee, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex, -1f );

				if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() ) {
					employeeAnimModelComponent.SetDirection( patientBehavior.GetLyingInteractionOrientation( LyingInteractionPositions.RIGHT ) );
				} else {
					employeeAnimModelComponent.SetDirection( patientBehavior.GetFacingInteractionOrientation() );
				}

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_EMPLOYEE_ORDERING_PATIENT_EXAM );
			}
		}

		/// <summary>
		/// Once the order has been shown for more than 1 second, the exam starts, or is delayed for
		/// a patient with the aggressive perk.
		/// </summary>
		private void UpdateStateEmployeeOrderingPatientExam() {
			if ( m_stateData.m_timeInState > 1f ) {
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				PerkComponent perkComponent = patient.GetComponent<PerkComponent>();

				if ( perkComponent.m_perkSet.HasPerk( "PERK_AGGRESSIVE" ) ) {
					SpeakCharacter( patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1f );
					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_DELAYED );
				} else {
					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_STARTED );					
				}
			}
		}

		private void UpdateExamStarted() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();
			BehaviorPatient patientBehavior = patient.GetComponent< BehaviorPatient >();

			// A people-person employee reveals all hidden perks of the patient, after revealing
			// its own perk if that is still hidden. The patient's bookmark flag is passed to the
			// reveal.
			if ( employee.GetComponent<PerkComponent>().m_perkSet.HasPerk( "PERK_PEOPLE_PERSON" ) && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0 ) {
				if ( employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk( "PERK_PEOPLE_PERSON" ) ) {
					employee.GetComponent<PerkComponent>().RevealPerk( "PERK_PEOPLE_PERSON", true );
				}

				patient.GetComponent<PerkComponent>().RevealAllPerks( patientBehavior.IsBookmarked() );
			}

			AnimationSetup animSetup = CheckAnimationSetup();

			// With an in animation, play it and then run the timed idle loop. Without one, play
			// only the out animation and go to STATE_PROCEDURE_IDLE, so PARAM_PROCEDURE_TIME is
			// never waited on.
			if ( animSetup.AnimationNameIn != null ) {
				employeeAnimModelComponent.PlayAnimation( animSetup.AnimationNameIn, false );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_IDLE_ANIMATION_IN );
			} else {
				employeeAnimModelComponent.PlayAnimation( animSetup.AnimationNameOut, false );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_IDLE );
			}
		}

		/// <summary>
		/// Runs once the out animation has ended. Setting the finished flag switches
		/// UpdateStatePatientDress to its after-exam branch. A patient at any dress level other
		/// than NONE is told to dress and goes through that branch; otherwise the equipment step
		/// starts at once.
		/// </summary>
		private void UpdateStateProcedureIdle() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();
			
			if ( employeeAnimModelComponent.IsIdle() == true ) {
				SetParam( PARAM_PROCEDURE_FINISHED, 1f );

				SilenceCharacter( employee );

				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				if ( patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != DressLevel.NONE ) {
					SpeakCharacter( employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f );

					SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_PATIENT_DRESS);
				} else {
					ReserveSpecEquipment();

				}
			}
		}

		/// <summary>
		/// Waits for the in animation to end, then loops the setup's idle animation.
		/// </summary>
		private void UpdateStateProcedureIdleAnimationIn() {
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			AnimModelComponent doctorAnimModelComponent = doctor.GetComponent< AnimModelComponent >();
			
			if ( doctorAnimModelComponent.IsIdle() == true ) {
				AnimationSetup animSetup = CheckAnimationSetup();

				doctorAnimModelComponent.PlayAnimation( animSetup.AnimationNameIdle, true );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_IDLE_ANIMATION );
			}
		}

		/// <summary>
		/// Keeps the idle loop until m_timeInState passes PARAM_PROCEDURE_TIME, then plays the out
		/// animation. For example, with a procedure time of 6, the ouch check runs once just after
		/// 1 second and the out animation starts just after 6.
		/// </summary>
		private void UpdateStateProcedureIdleAnimation() {
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			// Setting the flag first limits the check to a single pass. The patient says ouch only
			// when the discomfort level, cast to int, is above 2.
			if ( (m_stateData.m_timeInState > 1f) && (GetParam(PARAM_PATIENT_SAID_OUCH) < 1f) ) {
				SetParam( PARAM_PATIENT_SAID_OUCH, 1f );

				if ( (int)m_stateData.m_examination.Entry.DiscomfortLevel > 2 ) {				
					patient.GetComponent<SpeechComponent>().PlayDialogue( "DIALOGUE_PATIENT_OUCH" );
				}
			}

			if ( m_stateData.m_timeInState > GetParam( PARAM_PROCEDURE_TIME ) ) {
				AnimModelComponent doctorAnimModelComponent = doctor.GetComponent< AnimModelComponent >();

				AnimationSetup animSetup = CheckAnimationSetup();

				doctorAnimModelComponent.PlayAnimation( animSetup.AnimationNameOut, false );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_IDLE );
			}
		}

		/// <summary>
		/// Handler for STATE_PROCEDURE_DELAYED, called every frame. Each call sets the employee's
		/// direction and idle animation again, then lets ProcedureDelayed decide whether 5 seconds
		/// have passed.
		/// </summary>
		private void SetExaminationOrientation() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();
			BehaviorPatient patientBehavior = patient.GetComponent< BehaviorPatient >();

			if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() ) {
				employeeAnimModelComponent.SetDirection( patientBehavior.GetLyingInteractionOrientation( LyingInteractionPositions.RIGHT ) );
			} else {
				employeeAnimModelComponent.SetDirection( patientBehavior.GetFacingInteractionOrientation() );
			}

			employeeAnimModelComponent.PlayAnimation( "stand_idle", true );

			ProcedureDelayed();
		}
		
		/// <summary>
		/// After 5 seconds the patient's angry bubble is cleared and the exam starts.
		/// </summary>
		private void ProcedureDelayed() {
			if ( m_stateData.m_timeInState > 5f ) {

				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				SilenceCharacter( patient );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_STARTED );
			}
		}

		/// <summary>
		/// When the employee reaches the reserved equipment, it uses it once.
		/// </summary>
		private void UpdateStateGoingToSpecEquipment() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			if ( !employee.GetComponent<WalkComponent>().IsBusy() ) {
				employee.GetComponent<UseComponent>().Activate( UseComponentMode.SINGLE_USE );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_USE_SPEC_EQUIPMENT );
			}
		}

		/// <summary>
		/// After that single use, the employee goes to the sink if the scene has one; otherwise
		/// CheckEndStep runs.
		/// </summary>
		private void UpdateStateUseSpecEquipment() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			if ( !employee.GetComponent<UseComponent>().IsBusy() ) {
				CheckSink();	
			}
		}

		/// <summary>
		/// When the employee reaches the sink, it uses it once; after that use, CheckEndStep
		/// chooses between consultation and finish.
		/// </summary>
		private void UpdateStateGoingToSink() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			if ( !employee.GetComponent<WalkComponent>().IsBusy() ) {
				employee.GetComponent<UseComponent>().Activate( UseComponentMode.SINGLE_USE );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_USE_SINK );
			}
		}

		private void UpdateStateUseSink() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			if ( !employee.GetComponent<UseComponent>().IsBusy() ) {
				CheckEndStep();
			}
		}

		/// <summary>
		/// Waits for the phone consultation animation to end, returns to a looping standing pose,
		/// and finishes.
		/// </summary>
		private void UpdateStateConsultation() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent animModelComponent = employee.GetComponent< AnimModelComponent >();
			
			if ( animModelComponent.IsIdle() == true ) {
				employee.GetComponent<AnimModelComponent>().PlayAnimation( "stand_idle", true );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_FINISHED );
			}
		}

		/// <summary>
		/// Final step. It fully dresses the patient, adds 10 points to the skill for the required
		/// qualifications, sends DOCTOR_FINISHED_PROCEDURE to the employee, and reduces the
		/// patient's boredom by 10 before going idle.
		/// </summary>
		private void UpdateStateProcedureFinished() {
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			patient.GetComponent<AnimModelComponent>().SetClothingLevel( DressLevel.FULL );

			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			employee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel( m_stateData.GetProcedure().RequiredDoctorQualifications, 10 );

			SendMessage( employee, new Message( Messages.DOCTOR_FINISHED_PROCEDURE ) );

			patient.GetComponent<BehaviorPatient>().ReceiveMessage( new Message( Messages.BOREDOM_REDUCED, 10f ) );

			SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_IDLE );
		}

		/// <summary>
		/// True only in STATE_IDLE, which only UpdateStateProcedureFinished switches to.
		/// </summary>
		public override bool IsIdle() {
			return ( m_stateData.m_state == ProcedureScriptExaminationSpecialEquipment.STATE_IDLE );
		}

		/// <summary>
		/// The object in the EQUIPMENT slot is reserved before the walk so
		/// UpdateStateGoingToSpecEquipment can activate it on arrival. The slot must hold an object
		/// here, since the result of GetEquipment is used directly.
		/// </summary>
		private void ReserveSpecEquipment() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			employee.GetComponent<UseComponent>().ReserveObject( GetEquipment( EQUIPMENT ) );
			employee.GetComponent<WalkComponent>().SetDestination( GetEquipment( EQUIPMENT ).GetDefaultUsePosition(), GetEquipment( EQUIPMENT ).GetFloorIndex(), MovementType.WALKING );	

			SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_GOING_TO_SPEC_EQUIPMENT );
		}

		/// <summary>
		/// Same pattern for the sink; only CheckSink calls this, after finding the slot non-null.
		/// </summary>
		private void ReserveSink() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			employee.GetComponent<UseComponent>().ReserveObject( GetEquipment( SINK ) );
			employee.GetComponent<WalkComponent>().SetDestination( GetEquipment( SINK ).GetDefaultUsePosition(), GetEquipment( SINK ).GetFloorIndex(), MovementType.WALKING );	

			SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_GOING_TO_SINK );
		}

		/// <summary>
		/// Sends the Doctor entity, on the patient's floor, to the right-side lying position for a
		/// hospitalized patient and to the facing position otherwise.
		/// </summary>
		private void ChooseDoctorsPosition() {
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
			BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();

			if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() ) {
				doctorWalk.SetDestination( patientBehavior.GetLyingInteractionPosition( LyingInteractionPositions.RIGHT ), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING );
			} else {
				doctorWalk.SetDestination( patientBehavior.GetFacingInteractionPosition(), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING );
			}
		}

		private AnimationSetup CheckAnimationSetup() {
			Entity examinationPatient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// && binds tighter than ||, so the lying setup is returned when the patient is
			// hospitalized and a lying setup exists, or whenever no sitting setup exists. For
			// example, a hospitalized patient with lying null and sitting set gets sitting; an
			// outpatient with sitting null gets lying, even if that is null too.
			if ( (m_stateData.GetProcedure().AnimationSetupLying != null) && examinationPatient.GetComponent<HospitalizationComponent>().IsHospitalized() || (m_stateData.GetProcedure().AnimationSetupSitting == null) ) {
				return m_stateData.GetProcedure().AnimationSetupLying;
			} else {
				return m_stateData.GetProcedure().AnimationSetupSitting;
			}
		}

		private void CheckSink() {
			if ( GetEquipment( SINK ) != null ) {
				ReserveSink();
			} else {
				CheckEndStep();
			}	
		}

		private void CheckEndStep() {
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			// The consultation branch needs a BehaviorDoctor whose next diagnostic approach is
			// AMBIGUOUS; an employee without BehaviorDoctor always finishes directly.
			if ( employee.GetComponent<BehaviorDoctor>() != null && employee.GetComponent<BehaviorDoctor>().m_state.m_nextDiagnosticApproach == DiagnosticApproach.AMBIGUOUS ) {
				SpeakCharacter( employee, "DIALOGUE_STAFF_QUESTION", "BUBBLE_QUESTION", 3f );

				employee.GetComponent<AnimModelComponent>().PlayAnimation( "stand_consult_on_phone", false );

				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_CONSULTATION );
			} else {
				SwitchState( ProcedureScriptExaminationSpecialEquipment.STATE_PROCEDURE_FINISHED );
			}	
		}

		/// <summary>
		/// Called once from Activate. An employee with the comforting perk spares the patient the
		/// discomfort modifier and reveals the perk if hidden. Otherwise the modifier comes from
		/// the examination active in the patient's own procedure queue.
		/// </summary>
		private void DiscomfortCheck() {
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			Entity mainCharacter = m_stateData.m_procedureScene.EmployeeCharacter;

			if ( mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk( "PERK_COMFORTING" ) ) {
				if ( mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk( "PERK_COMFORTING" ) ) {
					mainCharacter.GetComponent<PerkComponent>().RevealPerk( "PERK_COMFORTING", MainCharacterBookmarked() );
				}
			} else {
				patient.GetComponent<MoodComponent>().AddDiscomfortModifier( patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry );
			}
		}

		/// <summary>
		/// True if the employee is bookmarked through either its doctor or its lab specialist
		/// behaviour; the result is only passed to RevealPerk.
		/// </summary>
		private bool MainCharacterBookmarked() {
			Entity mainCharacter = m_stateData.m_procedureScene.EmployeeCharacter;

			if ( (mainCharacter.GetComponent<BehaviorDoctor>() != null) && (mainCharacter.GetComponent<BehaviorDoctor>().m_state.m_bookmarked) ) {
				return true;
			}

			if ( (mainCharacter.GetComponent<BehaviorLabSpecialist>() != null) && (mainCharacter.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked) ) {
				return true;
			}

			return false;
		}
	}
}
