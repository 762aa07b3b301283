/*
 * Drives a nurse character through a per-frame state machine held in a BehaviorNursePrototypeData
 * record that GetPersistentData hands out. AddToHospital places a newly hired nurse in a home room
 * or workspace. Update then runs the handler for the current NurseState. The Idle handler is the
 * hub: it sends the nurse home at shift end and starts procedures for pills, meals, patient
 * check-ups, lunch, needs and free time; the other handlers wait for walking or a procedure to
 * finish and return to the workplace or Idle. ReceiveMessage lets procedure scripts and stretcher
 * logic override the state from outside, and several getters report state-dependent speed,
 * animation and availability to other systems.
 */
using UnityEngine;
using GLib;
using System;
using System.Collections.Generic;

namespace Solrelix
{
public class BehaviorNurse : Behavior
{
	/// <summary>
	/// All persisted nurse state: the current NurseState, time spent in it, browsing and lunch
	/// flags, stretcher halves and the current patient.
	/// </summary>
	public BehaviorNursePrototypeData m_state;

	/// <summary>
	/// Starts with a fresh state record, so the nurse begins in whatever state its default
	/// constructor sets.
	/// </summary>
	public BehaviorNurse( Entity character ) : base(character)
	{
		m_state = new BehaviorNursePrototypeData();
	}

	/// <summary>
	/// Reuses an existing state record by reference, for example one restored from saved data.
	/// </summary>
	public BehaviorNurse(Entity character, BehaviorNursePrototypeData state ) : base(character)
	{
		m_state = state;
	}

	/// <summary>
	/// Department assignment comes first because the workspace search and the supervisor lookup
	/// below both read the active department.
	/// </summary>
	public override void AddToHospital()
	{
		EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
		employeeComponent.m_state.m_department = MapScriptInterface.Instance.GetActiveDepartment();

		{
			// The room at the tile the nurse is walking to becomes the home room only if its type
			// carries the nurse workspace tag; otherwise a workspace is searched for.
			Room homeRoom = MapScriptInterface.Instance.GetRoomAt( GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.m_currentFloorIndex );

			if ( homeRoom != null && homeRoom.m_roomPersistentData.m_roomType.Entry.HasTag( GetWorkspaceRoomTag() ) )
			{
				employeeComponent.m_state.m_homeRoom = homeRoom;
			}
			else
			{
				// select closest nurse workspace
				TileObject workplace = MapScriptInterface.Instance.FindClosestWorkspace( GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.GetCurrentFloor().m_floorIndex, Hospital.Instance.m_activeDepartment.GetEntity(), GetWorkspaceRoomTag(), employeeComponent.m_state.m_shift, employeeComponent );

				if ( workplace != null )
				{
					employeeComponent.SetWorkplace( workplace.m_state.m_position, Hospital.Instance.GetCurrentFloor().m_floorIndex, employeeComponent.m_state.m_shift, null );
				}
				else // No workplace. 
				{
					employeeComponent.GoToCommonRoom();
				}
			}
		}

		// Records the hiring day and copies the department's chief doctor as supervisor when one
		// exists, so the boss modifiers apply from the start.
		employeeComponent.m_state.m_startDay = DayTime.Instance.GetDay();
		
		if ( employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor != null )
		{
			employeeComponent.m_state.m_supervisor = employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor;
			
			employeeComponent.CheckBossModifiers();
		}
		
		// Puts the walker on the floor currently shown, the same floor the workspace search used.
		GetComponent<WalkComponent>().Floor = Hospital.Instance.GetCurrentFloor();
	}
	
	/// <summary>
	/// Returns the live state object, not a copy, so changes made through it affect this behavior.
	/// </summary>
	public override object GetPersistentData()
	{
		return m_state;
	}

	/// <summary>
	/// The single place that resets m_timeInState; every timed handler (the 5 s idle wait, 20 s at
	/// home, commute time) counts from the last SwitchState. Code that assigns m_nurseState
	/// directly keeps the old timer running.
	/// </summary>
	public void SwitchState(NurseState state)
	{
		m_state.m_nurseState = state;
		m_state.m_timeInState = 0f;

		if ( SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value == true )
			m_entity.Log ("Character " + m_entity.Name + " switched to " + m_state.m_nurseState);
	}

	public override void Update(float deltaTime)
	{
		// Time accumulates before dispatch, so a handler sees the time including this frame.
		m_state.m_timeInState += deltaTime;
		// Every state but AtHome marks the hospital as having an active character this frame,
		// including states with no case below.
		bool applyHospitalizedActiveHack = true;

		switch (m_state.m_nurseState)
		{
		case NurseState.Idle:
			UpdateStateIdle();
			break;
		case NurseState.GoingToWorkplace:
			UpdateStateGoingToWorkplace();
			break;
		case NurseState.FulfillingNeeds:
			UpdateStateFulfillingNeeds();
			break;
		case NurseState.FillingFreeTime:
			UpdateStateFillingFreeTime();
			break;
		case NurseState.DeliveringFood:
			UpdateStateDeliveringFood();
			break;
		case NurseState.PatientCheckUp:
			UpdateStatePatientCheckUp();
			break;
		case NurseState.DeliveringMedicine:
			UpdateStateDeliveringMedicine();
			break;
		// The three overridden states are left only by messages delivered to ReceiveMessage, not
		// by a timer here.
		case NurseState.OverridenByProcedureScript:
			// do nothing, wait for message
			break;
		case NurseState.OverridenGoingToStretcher:
			// do nothing, wait for message
			break;
		case NurseState.OverridenMovingStretcher:
			// do nothing, wait for message
			break;
		case NurseState.OverridenReturningStretcher:
			UpdateOverridenReturningStretcher();
			break;
		case NurseState.GoingHome:
			UpdateStateGoingHome();
			break;
		case NurseState.AtHome:
			UpdateStateAtHome();
			applyHospitalizedActiveHack = false;
			break;
		case NurseState.Commuting:
			UpdateStateCommuting();
			break;
		case NurseState.FinishedProcedure:
			UpdateFinishedProcedure();			
			break;
		case NurseState.FinishedProcedureWaitWithPatient:
			UpdateStateFinishedProcedureWaitWithPatient();
			break;
		}

		if ( applyHospitalizedActiveHack == true )
			Hospital.Instance.hadAnyActiveCharactersThisFrame = true;
	}

	/// <summary>
	/// A work chair takes precedence: when one is assigned, the nurse counts as at work only while
	/// sitting on it, even when standing on the workplace tile.
	/// </summary>
	public bool IsAtWorkplace( EmployeeComponent employeeComponent )
	{
		if ( employeeComponent.GetWorkChair() != null )
		{
			return GetComponent<WalkComponent>().IsSittingOn( employeeComponent.GetWorkChair() );
		}
		
		if ( employeeComponent.m_state.m_workPlacePosition == GetComponent<WalkComponent>().GetCurrentTile() )
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// True only when the nurse stands in her home room and that room is a nurses station; a home
	/// room of any other type always gives false. Assumes the home room pointer is set.
	/// </summary>
	bool IsInHomeRoom()
	{
		Room currentRoom = MapScriptInterface.Instance.GetRoomAt( GetComponent<WalkComponent>() );
		Room homeRoom = GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();

		GameDBRoomType nursesStation = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION");

		// if we are in the home nurses station
		if ( currentRoom == homeRoom && homeRoom.m_roomPersistentData.m_roomType == (GameDBPointer<GameDBRoomType>) nursesStation )
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Gives true only while the department is closed. A nurse whose home room is a nurses station
	/// waits until no hospitalized patients remain; any other nurse waits only until she has no
	/// current patient.
	/// </summary>
	private bool CanLeaveClosedDepartment()
	{
		if ( GetDepartment().IsClosed() == false )
		{
			return false;
		}

		GameDBRoomType nursesStation = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION");
		if ( GetComponent<EmployeeComponent>().m_state.m_homeRoom != null && GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == nursesStation )
		{
			return GetDepartment().GetHospitalizedPatientCount() == 0;
		}

		return m_state.m_currentPatient == null ;
	}

	void UpdateStateIdle()
	{
		EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
		// Leaving is checked first, so shift end, firing or a closable department always wins over
		// any pending work.
		if (DayTime.Instance.GetShift() != employeeComponent.m_state.m_shift ||
		    employeeComponent.IsFired() == true || 
		    CanLeaveClosedDepartment() )
		{
			GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);
			SwitchState(NurseState.GoingHome);
			
			// Turns the desk light off and shows desk frame 0 before leaving;
			// UpdateStateGoingToWorkplace turns the light back on and shows frame 1 on return.
			TileObject workDesk = GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
			if (workDesk != null)
			{
				workDesk.SetLightEnabled(false);
				workDesk.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
			}

			// Resetting m_hadLunch on the way home allows exactly one staff lunch per shift.
			m_state.m_hadLunch = false;

			if ( employeeComponent.IsFired() == true )
				employeeComponent.ResetWorkspace( false );
		}
		else if ( employeeComponent.m_state.m_homeRoom != null && employeeComponent.m_state.m_homeRoom.GetEntity() != null )
		{
			// Re-resolves the workplace every idle frame and starts walking back if the nurse has
			// drifted away from it.
			employeeComponent.FindWorkplace();

			if ( IsAtWorkplace( employeeComponent ) == false )
			{
				GoToWorkplace();
			}

			if ( m_state.m_isBrowsing == false && GetComponent<EmployeeComponent>().m_state.m_workDesk != null )
			{
				GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			}
			
			// Browsing is the seated idle loop at the desk; m_isBrowsing keeps the sit animations
			// from being queued again every frame, and CancelBrowsing clears it before any
			// procedure starts.
			if ( m_state.m_isBrowsing == false && employeeComponent.GetWorkChair() != null )
			{
				if ( IsAtWorkplace( employeeComponent ) == true )
				{
					GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
					GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", true, false);
					GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(UnityEngine.Random.Range(1,5));
					
					m_state.m_isBrowsing = true;
				}
			}
			
			GameDBEmployeeRole reqRole = Database.Instance.GetEntry<GameDBEmployeeRole>( "EMPL_ROLE_PATIENT_CARE" );
			
			// The task search below runs only after more than 5 seconds in Idle and then resets
			// the timer at the end, so it is retried roughly every 5 seconds rather than every
			// frame.
			if ( m_state.m_timeInState > 5f ) //wait 5 seconds until we do anything
			{
				if ( ( DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_MORNING", false) == true ||
				      DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_EVENING", false) == true ) )
				{
					
					
					// Pill rounds are started only by a patient-care nurse standing in her home
					// nurses station, and only when an unreserved room tagged for medicine and a
					// free piece of doctor equipment in the home room both exist.
					if ( IsInHomeRoom() == true && employeeComponent.HasRole( reqRole ) == true )
					{
						Room treatRoom = MapScriptInterface.Instance.FindUnreservedRoomWithTagInDepartmentForMedicine( GetDepartment(), "patient_medicine" );
						if ( treatRoom != null )
						{
							
							
							
							Vector2i sourcePosition = m_entity.GetComponent<WalkComponent>().GetCurrentTile();
							Room requiringRoom = GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
							TileObject medicineSource = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( m_entity, null, sourcePosition, requiringRoom, "doc_equipment", AccessRights.STAFF, false, null, false );
							
							if ( medicineSource != null && medicineSource.User == null )
							{
								// The treatment room is reserved before the procedure starts, so
								// the unreserved-room search skips it for other nurses.
								treatRoom.m_roomPersistentData.m_reservedByCharacter = m_entity;
								
								GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>( "CONTROL_PROCEDURE_MEDICINE_DELIVERY_NURSE" );
								GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
								GetComponent<ProcedureComponent>().StartProcedure( procedure, m_entity, GetDepartment(), treatRoom, AccessRights.STAFF, EquipmentListRules.ONLY_FREE );
								
								CancelBrowsing();
								SwitchState( NurseState.DeliveringMedicine );
								// Returning here skips the rest of the idle checks this frame;
								// SwitchState has already reset the timer.
								return;
							}
						}
					}
				}
				
				// Meal delivery follows the same pattern as pills but needs a free lunch cart and
				// a room tagged for patient lunch, and moves the nurse to DeliveringFood.
				if ( ( DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_BREAKFAST", false) == true ||
				      DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_LUNCH", false) == true ||
				      DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_DINNER", false) == true ) )
				{
					if ( IsInHomeRoom() == true && employeeComponent.HasRole( reqRole ) == true )
					{
						
						Room lunchRoom = MapScriptInterface.Instance.FindUnreservedRoomWithTagInDepartmentForLunch( GetDepartment(), "patient_lunch" );
						if ( lunchRoom != null )
						{
							
							
							
							Vector2i sourcePosition = m_entity.GetComponent<WalkComponent>().GetCurrentTile();
							Room requiringRoom = GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
							TileObject lunchSource = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( m_entity, null, sourcePosition, requiringRoom, "lunch_cart", AccessRights.STAFF, false, null, false );

							if ( lunchSource != null && lunchSource.User == null )
							{
								lunchRoom.m_roomPersistentData.m_reservedByCharacter = m_entity;

								GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>( "CONTROL_PROCEDURE_FOOD_DELIVERY_NURSE" );
								GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
								GetComponent<ProcedureComponent>().StartProcedure( procedure, m_entity, GetDepartment(), lunchRoom, AccessRights.STAFF, EquipmentListRules.ONLY_FREE );
								
								CancelBrowsing();
								SwitchState( NurseState.DeliveringFood );
								return;
							}
						}
					}
				}
				
				// Check-ups are only tried outside the pill schedule windows, with the same
				// home-room and role conditions as the rounds above.
				if ( !( DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_MORNING", false) == true ||
				                    DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_EVENING", false) == true ) 
				        && ( IsInHomeRoom() == true && employeeComponent.HasRole( reqRole ) == true ) )
				{
					Room room = MapScriptInterface.Instance.FindRoomWithTagInDepartmentForPatientCheckUp( GetDepartment(), "patient_medicine" );
					if ( room != null )
					{
						// The patient is claimed only when free and not already tied to another
						// nurse.
						Entity patient = MapScriptInterface.Instance.GetFirstHospitalizedPatientForCheckUp( room ).Owner;
						
						if ( patient != null &&
						     patient.GetComponent<HospitalizationComponent>().IsFree() == true &&
						     patient.GetComponent<BehaviorPatient>().m_state.m_nurse == null )
						{
							// Writing m_nurse and the hospitalization override before starting the
							// procedure makes the m_nurse == null test fail for every other nurse
							// looking at the same patient.
							patient.GetComponent<BehaviorPatient>().m_state.m_nurse = m_entity;
							patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.OverridenByNurseCheckUp;
							
							GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>( "CONTROL_PROCEDURE_PATIENT_CARE_NURSE" );
							GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
							GetComponent<ProcedureComponent>().StartProcedure( procedure, m_entity, GetDepartment(), room, AccessRights.STAFF, EquipmentListRules.ONLY_FREE );

							CancelBrowsing();
							SwitchState( NurseState.PatientCheckUp );
							return;
						}
					}
				}
				
				Department department = GetDepartment();

				// These three flags hold the nurse at her post: critical patients, an active
				// surgery shift for a surgery nurse, or hospitalized patients with scheduled
				// procedures. Idle and clinic employees never set them. While any flag is set,
				// lunch, needs and free time are skipped as the conditions below show.
				bool hasCriticalPatients = !employeeComponent.IsIdleEmployee() && GetDepartment().HasAnyCriticalPatients() && !GetComponent<EmployeeComponent>().IsClinicEmployee();
				GameDBEmployeeRole surgeryNurseRole = Database.Instance.GetEntry<GameDBEmployeeRole>( "EMPL_ROLE_SURGERY_NURSE" );
				bool isWorkingSurgery = employeeComponent.HasRole( surgeryNurseRole ) && ( ( department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff && ( employeeComponent.m_state.m_shift == Shift.DAY ) ) || ( department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight && employeeComponent.m_state.m_shift == Shift.NIGHT ) ) && ( !employeeComponent.IsIdleEmployee() && GetDepartment().HasSurgeryScheduled() ) && !GetComponent<EmployeeComponent>().IsClinicEmployee(); 
				bool atMedicineTime      = !employeeComponent.IsIdleEmployee() && GetDepartment().HasAnyHospitalizedPatientsWithScheduledProcedures() && !GetComponent<EmployeeComponent>().IsClinicEmployee() && m_state.m_timeInState < DayTime.Instance.IngameTimeHoursToRealTimeSeconds( 1.0f );

				// Staff lunch needs the lunch schedule window, no lunch yet this shift, none of
				// the three blocking flags, and an available lunch procedure; it ends in
				// FulfillingNeeds like other needs.
				if ( hasCriticalPatients == false && atMedicineTime == false &&
				    isWorkingSurgery == false &&
				    DayTime.Instance.IsScheduledActionTime("SCHEDULE_STAFF_LUNCH", true) == true &&
				    ( m_state.m_hadLunch == false ) )
				{
					GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>( "CONTROL_PROCEDURE_STAFF_LUNCH" );
					if ( GetComponent<ProcedureComponent>().GetProcedureAvailabilty( procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE ) == ProcedureSceneAvailability.AVAILABLE )
					{
						GetComponent<ProcedureComponent>().StartProcedure( procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE );
						m_state.m_hadLunch = true;
						SwitchState( NurseState.FulfillingNeeds );
						return;
					}
				}

				// Needs are only checked while the nurse has no current patient; CheckNeeds itself
				// starts the chosen procedure, so this branch only changes state.
				if ( hasCriticalPatients == false && 
				     atMedicineTime == false && 
				     m_state.m_currentPatient == null && 
				     CheckNeeds( AccessRights.STAFF, isWorkingSurgery ) == true ) 
				{
					SwitchState( NurseState.FulfillingNeeds );
				}	
				else if ( hasCriticalPatients == false && 
				     m_state.m_currentPatient == null && 
				     isWorkingSurgery == false && 
				     GetComponent<PerkComponent>().m_perkSet.HasPerk( "PERK_HARD_WORKER" ) == false )
				{
					GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>( "CONTROL_PROCEDURE_NURSE_FREE_TIME" );
					if ( GetComponent<ProcedureComponent>().GetProcedureAvailabilty( procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE ) == ProcedureSceneAvailability.AVAILABLE 
					    && SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value == false )
					{
						// A nurse with no home room, or one whose home room is not a reception,
						// may take free time; a reception nurse stays at her desk.
						if ( employeeComponent.m_state.m_homeRoom == null || employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType != (GameDBPointer<GameDBRoomType>) Database.Instance.GetEntry<GameDBRoomType>( "ROOM_TYPE_RECEPTION" ) )
						{
							GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
							GetComponent<ProcedureComponent>().StartProcedure( procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE );
							
							CancelBrowsing();
							SwitchState( NurseState.FillingFreeTime );
						}
					}
				}
				
				// Reached only when no task above returned, so the next search waits another 5
				// seconds.
				m_state.m_timeInState = 0f;
			}
		}
		else if ( employeeComponent.m_state.m_workPlacePosition != Vector2i.ZERO_VECTOR )
		{
			Room currentRoom = MapScriptInterface.Instance.GetRoomAt (GetComponent<WalkComponent> ().GetCurrentTile (), GetComponent<WalkComponent> ().GetFloorIndex ());
			if (currentRoom != null)
			{
				employeeComponent.m_state.m_homeRoom = currentRoom;
				employeeComponent.FindWorkplace();
				GoToWorkplace();
			}
			else
			{
				employeeComponent.ResetWorkspace( true );
				employeeComponent.GoToCommonRoom();
			}
		}	
		else // Nothing above held true. The nurse doesn't know where she works. Take her to a common room.
		{
			GameDBRoomType roomTypeCommonRoom = Database.Instance.GetEntry<GameDBRoomType>( "ROOM_TYPE_COMMON_ROOM" );
			Room commonRoom = MapScriptInterface.Instance.FindValidRoomWithType( roomTypeCommonRoom, GetDepartment() );
			if ( commonRoom != null )
			{
				// Vector2i.ZERO_VECTOR marks that no free position was found; in that case nothing
				// happens and the search repeats next frame.
				Vector2i destinationTile = MapScriptInterface.Instance.GetRandomFreePosition( commonRoom, GetAccessRights() );
				if ( destinationTile != Vector2i.ZERO_VECTOR )
				{
					GetComponent<WalkComponent>().SetDestination( destinationTile, commonRoom.GetFloorIndex(), MovementType.WALKING );
					SwitchState(NurseState.GoingToWorkplace);
				}
			}
		}
		
	}

	void UpdateStateGoingToWorkplace()
	{
		// Waits for the walk to end, then faces the workplace, relights the desk and reapplies
		// room, mood and boss modifiers before becoming Idle.
		if ( GetComponent<WalkComponent>().IsBusy() == false )
		{
			if ( GetComponent<WalkComponent>().IsSitting() == false )
			{
				m_entity.GetComponent<AnimModelComponent>().SetDirection( GetWorkplaceUseDirection() );
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation ("stand_idle", true);
			}
			
			TileObject workDesk = GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
			if (workDesk != null)
			{
				workDesk.SetLightEnabled(true);
				workDesk.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			}
			
			GetComponent<EmployeeComponent>().CheckRoomSatisfactionBonuses();
			GetComponent<EmployeeComponent>().CheckMoodModifiers( IsBookmarked() );
			GetComponent<EmployeeComponent>().CheckBossModifiers();
			GetComponent<EmployeeComponent>().UpdateHomeRoom();
			
			CancelBrowsing();
			
			GetComponent<AnimModelComponent>().RevertToDefaultClothes();
			
			SwitchState(NurseState.Idle);		
		}
	}

	/// <summary>
	/// A fired nurse has her workspace reset every frame while the needs procedure runs; once it
	/// ends she goes to Idle, which then sends her home.
	/// </summary>
	void UpdateStateFulfillingNeeds()
	{
		if ( GetComponent<EmployeeComponent>().IsFired() == true )
		{
			GetComponent<EmployeeComponent>().ResetWorkspace( false );
		}

		if ( GetComponent<ProcedureComponent>().IsBusy() == false )
		{
			if ( GetComponent<EmployeeComponent>().IsFired() == false )
			{
				GoToWorkplace();
			}
			else
			{
				SwitchState(NurseState.Idle);
			}
		}
	}
	
	/// <summary>
	/// Same as the needs handler, except a nurse already at her workplace goes straight to Idle
	/// instead of walking.
	/// </summary>
	void UpdateStateFillingFreeTime()
	{
		if ( GetComponent<EmployeeComponent>().IsFired() == true )
		{
			GetComponent<EmployeeComponent>().ResetWorkspace( false );
		}

		if ( GetComponent<ProcedureComponent>().IsBusy() == false )
		{
			if ( IsAtWorkplace( GetComponent<EmployeeComponent>() ) == false && GetComponent<EmployeeComponent>().IsFired() == false )
			{
				GoToWorkplace();
			}
			else
			{
				SwitchState(NurseState.Idle);
			}
		}
	}
	
	void UpdateOverridenReturningStretcher()
	{
		// Runs once the walk toward the stretcher return point has stopped, whether or not it got
		// there.
		if ( GetComponent<WalkComponent>().IsBusy() == false )
		{
			bool teleported = false;
			Vector2i currentPosition = GetComponent<WalkComponent>().GetCurrentTile();
			Vector2i destinationPosition = GetComponent<WalkComponent>().GetDestinationTile();

			// If the walk stopped short, the nurse is moved to the destination so the stretcher
			// halves update there; afterwards she is moved back to the tile she really reached.
			if ( currentPosition != destinationPosition )
			{
				GetComponent<WalkComponent>().ForceWorldPosition( destinationPosition.m_x, destinationPosition.m_y );
				teleported = true;
				m_entity.LogError ( "Teleported stretcher from " + currentPosition.m_x + ", " + currentPosition.m_y + "to destination " + destinationPosition.m_x + ", " + destinationPosition.m_y + " walk result " + GetComponent<WalkComponent>().m_state.m_walkState );
			}

			GetComponent<AnimModelComponent>().m_state.m_direction = MapEditorController.RotateDirection90CW( m_state.m_stretcherOrientation );
			GetComponent<AnimModelComponent>().PlayAnimation( "stand_idle", true );
			GetComponent<AnimModelComponent>().FadeIn ( 0 );

			// Each half gets one more update while still attached, and is then detached, freed
			// from its user and silenced.
			m_state.m_stretcherNurseSide.GetEntity().Update (1, 0);
			m_state.m_stretcherPatientSide.GetEntity().Update (1, 0);
			m_state.m_stretcherNurseSide.GetEntity().SetAttachedToCharacter( false );
			m_state.m_stretcherNurseSide.GetEntity().User = null;
			m_state.m_stretcherPatientSide.GetEntity().SetAttachedToCharacter( false );
			m_state.m_stretcherPatientSide.GetEntity().User = null;
			m_state.m_stretcherNurseSide.GetEntity().StopSounds();

			// Both halves are moved together only when both target positions are valid; otherwise
			// the whole composite stretcher is removed instead of leaving one half behind.
			if (MapScriptInterface.Instance.CanMoveObject(m_state.m_stretcherNurseSide.GetEntity(), m_state.m_stretcherNurseSide.GetEntity().m_state.m_movePosition.ToVector2i(false))
			    && MapScriptInterface.Instance.CanMoveObject(m_state.m_stretcherPatientSide.GetEntity(), m_state.m_stretcherPatientSide.GetEntity().m_state.m_movePosition.ToVector2i(false)))
			{
				MapScriptInterface.Instance.MoveObject(m_state.m_stretcherNurseSide.GetEntity(), m_state.m_stretcherNurseSide.GetEntity().m_state.m_movePosition.ToVector2i(false));
				MapScriptInterface.Instance.MoveObject(m_state.m_stretcherPatientSide.GetEntity(), m_state.m_stretcherPatientSide.GetEntity().m_state.m_movePosition.ToVector2i(false));
			}
			else
			{
				CompositeObject composite = m_state.m_stretcherPatientSide.GetEntity().m_state.m_compositeParent.GetEntity();
				MapScriptInterface.Instance.RemoveMovingCompositeObject(composite);
				m_entity.LogWarning("Had to delete broken stretcher!");
			}

			// Clearing the references ends the nurse's ownership of the stretcher before she
			// returns to Idle.
			m_state.m_stretcherNurseSide = null;
			m_state.m_stretcherPatientSide = null;

			if ( teleported == true )
				GetComponent<WalkComponent>().ForceWorldPosition( currentPosition.m_x, currentPosition.m_y );
			
			SwitchState( NurseState.Idle );
		}
	}

	void UpdateStateGoingHome()
	{
		if ( GetComponent<WalkComponent>().IsBusy() == false )
		{
			// FiredAtHome has no case in Update, so a fired nurse stays in that state once she
			// arrives.
			if ( GetComponent<EmployeeComponent>().IsFired() == true ) 
				SwitchState( NurseState.FiredAtHome );
			else
				SwitchState( NurseState.AtHome );
		}
	}

	void UpdateStateAtHome()
	{
		// While at home, the mood is reset with 10 every 20 seconds.
		if ( m_state.m_timeInState > 20f )
		{
			GetComponent<MoodComponent>().Reset( 10f );
			m_state.m_timeInState = 0f;
		}


		// The nurse leaves home only when her shift is active and the department is open;
		// Commuting then delays her arrival.
		if ( DayTime.Instance.GetShift() == GetComponent<EmployeeComponent>().m_state.m_shift &&
		     GetDepartment().IsClosed() == false )
		{
			GetComponent<MoodComponent>().Reset( -1f );
			SwitchState( NurseState.Commuting );
		}
	}

	void UpdateStateCommuting()
	{
		// Commute time is stored in in-game hours and converted to real seconds. For example, a
		// commute of 1 hour waits until m_timeInState exceeds IngameTimeHoursToRealTimeSeconds(1).
		if ( m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds( GetComponent<EmployeeComponent>().m_state.m_commuteTime ) )
		{
			if ( GetDepartment().IsClosed() == false )
			{
				GetComponent<MoodComponent>().Reset( -1f );
				GetComponent<EmployeeComponent>().FindWorkplace();
				GoToWorkplace();
			}
			else
			{
				// If the department closed during the commute, the nurse goes back to AtHome and
				// the timer restarts.
				SwitchState( NurseState.AtHome );
			}
		}
	}

	/// <summary>
	/// The delivery and check-up procedures move the nurse themselves; these handlers only wait for
	/// the ProcedureComponent to finish and then send her back.
	/// </summary>
	void UpdateStateDeliveringFood()
	{
		if (GetComponent<ProcedureComponent>().IsBusy() == false)
		{
			GoToWorkplace();
		}
	}

	void UpdateStatePatientCheckUp()
	{
		if (GetComponent<ProcedureComponent>().IsBusy() == false)
		{
			GoToWorkplace();
		}
	}

	void UpdateStateDeliveringMedicine()
	{
		if (GetComponent<ProcedureComponent>().IsBusy() == false)
		{
			GoToWorkplace();
		}
	}

	/// <summary>
	/// Picks the most specific target: work chair, then desk use position, then the stored
	/// workplace tile; when already at that tile she goes straight to Idle.
	/// </summary>
	public void GoToWorkplace()
	{
		if ( GetComponent<EmployeeComponent>().GetWorkChair() != null )
		{
			GetComponent<WalkComponent> ().GoSit( GetComponent<EmployeeComponent>().GetWorkChair(), MovementType.WALKING);
			SwitchState (NurseState.GoingToWorkplace);
		}
		else if ( GetWorkDesk() != null ) 
		{
			Vector2f defaultUsePosition = GetWorkDesk().GetDefaultUsePosition();
			// The desk walk is skipped when within 0.25 units; for example, a nurse 0.1 away keeps
			// her position, enters GoingToWorkplace, and since the walker is not busy becomes Idle
			// on the next update.
			if ( defaultUsePosition.subtract( GetComponent<WalkComponent>().m_state.m_currentPosition ).length() > 0.25f )
			{
				GetComponent<WalkComponent>().SetDestination ( defaultUsePosition, GetWorkDesk().GetFloorIndex(), MovementType.WALKING );
			}

			SwitchState(NurseState.GoingToWorkplace);
		}
		else if ( GetComponent<EmployeeComponent>().m_state.m_workPlacePosition != GetComponent<WalkComponent>().GetCurrentTile() ) // Evaluates to true if we don't have a chair and aren't standing at our workspace.
		{
			GetComponent<WalkComponent> ().SetDestination ( GetComponent<EmployeeComponent>().m_state.m_workPlacePosition, GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex, MovementType.WALKING );
			SwitchState(NurseState.GoingToWorkplace);
		}
		else
		{
			SwitchState( NurseState.Idle );
		}
	}

	/// <summary>
	/// No need is started during the first 2 seconds in a state, during the first 20 when surgery
	/// is scheduled, or while the department has critical patients.
	/// </summary>
	bool CheckNeeds( AccessRights accessRights, bool surgeryScheduled )
    {
		if ( m_state.m_timeInState < 2.0f || ( surgeryScheduled && m_state.m_timeInState < 20.0f ) || GetDepartment().HasAnyCriticalPatients() )
		{
			return false;
		}

        List<Need> needs = GetComponent<MoodComponent>().GetNeedsSortedFromMostCritical();
        // Needs are tried from most critical down, and only those above 50 count. For example,
        // with needs at 70 and 60, if the 70 procedure has no free equipment on the same floor,
        // the 60 one is started instead.
        foreach (Need need in needs)
        {
            if (need.m_currentValue > 50.0f)
            {
                if ( GetComponent<ProcedureComponent>().GetProcedureAvailabilty( need.m_gameDBNeed.Entry.Procedure, m_entity, GetDepartment(), accessRights, EquipmentListRules.ONLY_FREE_SAME_FLOOR ) == ProcedureSceneAvailability.AVAILABLE )
                {
					GetComponent<ProcedureComponent>().StartProcedure( need.m_gameDBNeed.Entry.Procedure, m_entity, GetDepartment(), accessRights, EquipmentListRules.ONLY_FREE_SAME_FLOOR );
                    return (true);
                }
            }
        }
        
        return (false);
	}

	/// <summary>
	/// Waits a little over one second before returning to Idle.
	/// </summary>
	void UpdateFinishedProcedure()
	{
		if ( m_state.m_timeInState > 1.0f )
		{
			SwitchState( NurseState.Idle );
		}
	}

	void UpdateStateFinishedProcedureWaitWithPatient()
	{
		// The release happens after half an in-game hour with the patient, or at once if the nurse
		// has been fired.
		if (GetComponent<EmployeeComponent>().IsFired() || m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds( 0.5f ))
		{
			// Each patient watched by this nurse is released and a NURSE_FINISHED_PROCEDURE
			// message is sent to this behavior, which switches to FinishedProcedure; the
			// SwitchState after the loop then sets Idle.
			foreach (Entity entity in Hospital.Instance.m_characters)
			{
				if (entity.GetComponent<BehaviorPatient>() != null && entity.GetComponent<BehaviorPatient>().m_state.m_watchingNurse == m_entity)
				{
					entity.GetComponent<BehaviorPatient>().m_state.m_watchingNurse = null;
					m_entity.GetComponent<BehaviorNurse>().ReceiveMessage(new Message(Messages.NURSE_FINISHED_PROCEDURE));	
				}
			}
			
			SwitchState( NurseState.Idle );
		}
	}

	/// <summary>
	/// The state is switched before attaching, so while walking the nurse already counts as pushing
	/// a stretcher for speed, door and animation queries.
	/// </summary>
	public void ReturnStretcher( Vector2f position, Direction orientation, int floorIndex, TileObject stretcherPatientSide, TileObject stretcherNurseSide )
	{
		SwitchState( NurseState.OverridenReturningStretcher );
		m_state.m_stretcherNurseSide = stretcherNurseSide;
		m_state.m_stretcherPatientSide = stretcherPatientSide;
		m_state.m_stretcherOrientation = orientation;
		
		GetComponent<WalkComponent>().SetDestination( position, floorIndex, MovementType.WALKING );
		GetComponent<AnimModelComponent>().SetDirection( stretcherNurseSide.GetDefaultStretcherOrientation() );
		
		stretcherNurseSide.SetAttachedToCharacter( true );
		stretcherNurseSide.User = m_entity;
		stretcherPatientSide.SetAttachedToCharacter( true );
		stretcherPatientSide.User = m_entity;
		
		// One update after attaching syncs both halves with the nurse straight away.
		stretcherNurseSide.Update( 1, 0 );
		stretcherPatientSide.Update( 1, 0 );
	}

	/// <summary>
	/// Also shows desk frame 1 so the desk leaves its browsing frame.
	/// </summary>
	public void CancelBrowsing()
	{
		m_state.m_isBrowsing = false;
		if (GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity() != null)
		{
			GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
		}
	}

	public override void ReceiveMessage( Message message )
	{
		if ( SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value == true )
			m_entity.Log ( "Received message " + message.m_messageID );

		// Every message cancels browsing, including the need reductions that do not change state.
		CancelBrowsing();

		if ( message.m_messageID == Messages.OVERRIDE_BY_PROCEDURE_SCRIPT )
		{
			if (GetComponent<WalkComponent>().IsSitting())
			{
				GetComponent<AnimModelComponent>().PlayAnimation( "sit_relax_pc_out" , false );
			}
			else
			{
				GetComponent<AnimModelComponent>().PlayAnimation( "stand_idle", false );
			}

			CheckOverrides( message.m_messageID );
			// Overrides assign m_nurseState directly instead of calling SwitchState, so
			// m_timeInState keeps counting from the previous state.
			m_state.m_nurseState = NurseState.OverridenByProcedureScript;
		}
		else if ( message.m_messageID == Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT )
		{
			// animation is done by the procedure itself

			CheckOverrides( message.m_messageID );
			// Cancelling the override returns to Idle directly; the 5 second task timer continues
			// from its old value.
			m_state.m_nurseState = NurseState.Idle;
		}
		else if ( message.m_messageID == Messages.OVERRIDE_BY_GOING_TO_STRETCHER )
		{
			CheckOverrides( message.m_messageID );
			m_state.m_nurseState = NurseState.OverridenGoingToStretcher;
		}
		else if ( message.m_messageID == Messages.OVERRIDE_BY_MOVING_STRETCHER )
		{
			m_state.m_nurseState = NurseState.OverridenMovingStretcher;
		}
		else if ( message.m_messageID == Messages.CANCEL_OVERRIDE_BY_MOVING_STRETCHER )
		{
			m_state.m_nurseState = NurseState.Idle;
		}
		else if ( message.m_messageID == Messages.HUNGER_REDUCED )
		{
			// staff diet
			GetComponent<MoodComponent>().GetNeed( "NEED_HUNGER_STAFF" ).ReduceRandomized( message.m_mainParameter, GetComponent<MoodComponent>() );
		}
		else if ( message.m_messageID == Messages.BLADDER_REDUCED )
		{
			GetComponent<MoodComponent>().GetNeed( "NEED_BLADDER" ).ReduceRandomized( message.m_mainParameter, GetComponent<MoodComponent>() );
		}
		else if ( message.m_messageID == Messages.REST_REDUCED )
		{
			// Rest uses plain Reduce, while hunger and bladder use the randomized variant.
			GetComponent<MoodComponent>().GetNeed( "NEED_REST" ).Reduce( message.m_mainParameter, GetComponent<MoodComponent>() );
		}
		else if ( message.m_messageID == Messages.NURSE_FINISHED_PROCEDURE )
		{
			CheckOverrides( message.m_messageID );
			SwitchState( NurseState.FinishedProcedure );
		}
		else if ( message.m_messageID == Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT )
		{
			CheckOverrides( message.m_messageID );
			SwitchState( NurseState.FinishedProcedureWaitWithPatient );
		}
	}

	/// <summary>
	/// Only logs an error when a message arrives during a stretcher state; it does not change or
	/// block the state.
	/// </summary>
	void CheckOverrides( string message )
	{
		// none of the messages should cause a stretcher overriden state to change
		if ( 	m_state.m_nurseState == NurseState.OverridenGoingToStretcher ||
			 	m_state.m_nurseState == NurseState.OverridenMovingStretcher ||
			 	m_state.m_nurseState == NurseState.OverridenReturningStretcher )
		{
			m_entity.LogError ( "Breaking stretcher nurse! Message: " + message );
		}
	}

	/// <summary>
	/// Returns null when no patient pointer is stored, otherwise the entity it points to.
	/// </summary>
	public Entity CurrentPatient 
	{
		get 
		{ 
			if ( m_state.m_currentPatient == null )
				return null;
			
			return m_state.m_currentPatient.GetEntity(); 
		}
		set 
		{ 
			// Warns when a different non-null patient replaces the current one; setting null or
			// the same patient is silent.
			if ( m_state.m_currentPatient != null && value != null && m_state.m_currentPatient != value )
			{
				m_entity.LogWarning( "Overwriting current patient (" + m_state.m_currentPatient + " -> " + value.GetEntityID() + ")" );
			}

			m_state.m_currentPatient = value; 
		}
	}

	/// <summary>
	/// A fired nurse is never free. Otherwise she is free when Idle or GoingToWorkplace without a
	/// patient, or in FinishedProcedure regardless of patient.
	/// </summary>
	public override bool IsFree()
	{
		// if we're fired, will get free from fire function soon
		if ( GetComponent<EmployeeComponent>().IsFired() == true )
			return false;

		return ( m_state.m_nurseState == NurseState.Idle && m_state.m_currentPatient == null) || ( m_state.m_nurseState == NurseState.GoingToWorkplace && m_state.m_currentPatient == null) || ( m_state.m_nurseState == NurseState.FinishedProcedure );
	}
	
	/// <summary>
	/// Hidden states are those where the nurse is away from the map: at home, commuting, or at home
	/// after being fired.
	/// </summary>
	public override bool IsHidden()
	{
		return m_state.m_nurseState == NurseState.AtHome ||
				m_state.m_nurseState == NurseState.Commuting ||
				m_state.m_nurseState == NurseState.FiredAtHome;
	}

	public override bool IsBookmarked()
	{
		return m_state.m_bookmarked;
	}

	/// <summary>
	/// The flag is set only if the manager accepts the character, so a rejected add leaves it
	/// false.
	/// </summary>
	public override void SwitchBookmarked()
	{
		if ( m_state.m_bookmarked == true )
		{
			BookmarkedCharacterManager.Instance.RemoveCharacter( m_entity );
			m_state.m_bookmarked = false;
		}
		else if ( BookmarkedCharacterManager.Instance.AddBookmarkedCharacter( m_entity ) == true )
		{
			m_state.m_bookmarked = true;
		}
	}

	private bool IsPushingStretcher()
	{
		return m_state.m_nurseState == NurseState.OverridenMovingStretcher || 
				m_state.m_nurseState == NurseState.OverridenReturningStretcher;
	}
	
	/// <summary>
	/// Pushing a stretcher looks 3 tiles ahead and opens doors from 3 tiles away, instead of 1.
	/// </summary>
	public override int GetLookAheadDistance()
	{
		return IsPushingStretcher() ? 3 : 1;
	}
	
	public override float GetSpeedModifier()
	{
		float exhaustedModifier = 1.0f;

		// staff does not get slower if pushing a stretcher
		if ( m_state.m_nurseState != NurseState.OverridenGoingToStretcher &&
		     m_state.m_nurseState != NurseState.OverridenMovingStretcher &&
		     m_state.m_nurseState != NurseState.OverridenReturningStretcher &&
		     GetComponent<EmployeeComponent>() != null && 
		     GetComponent<MoodComponent>().m_state.m_needs[ 2 ].m_currentValue > 80f )
		{
			exhaustedModifier = EXHAUSTED_WALK_SPEED;
		}

		// Perks are checked in order, so slow wins if both are present. For example, a fast nurse
		// who is slowed gets 1.2 times EXHAUSTED_WALK_SPEED.
		if ( GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SLOW") == true )
			return 0.8f * exhaustedModifier;

		if ( GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST") == true )
			return 1.2f * exhaustedModifier;
		
		return 1f * exhaustedModifier;
	}
		
	private static readonly string[] overridenAnimations = new string[] { "walk", "run" };
		
	/// <summary>
	/// While pushing, walk maps to walk_push_stretcher and run to walk_fast_push_stretcher;
	/// otherwise walk becomes walk_slow when the need at index 2 is above 80, and any other ID is
	/// returned unchanged.
	/// </summary>
	public override string GetSpecificAnimation(string animationID)
	{
		// push stretcher
		if ( IsPushingStretcher() && animationID == "walk" ) 
			return animationID + "_push_stretcher";
		else if ( IsPushingStretcher() && animationID == "run" ) 
			return "walk_fast_push_stretcher";

		if ( animationID == "walk" && GetComponent<MoodComponent>().m_state.m_needs[ 2 ].m_currentValue > 80f )
		{
			return "walk_slow";
		}
		
		return animationID;
	}

	public override int GetDoorOpeningDistance()
	{
		return IsPushingStretcher() ? 3 : 1;
	}

	/// <summary>
	/// Unreserving always sets Idle directly, whatever state the nurse was in, without resetting
	/// the state timer.
	/// </summary>
	public override void SetReserved( bool reserved )
	{
		m_state.m_nurseState = reserved ? NurseState.OverridenReservedForProcedure : NurseState.Idle;
	}

	public override bool GetReserved()
	{
		return m_state.m_nurseState == NurseState.OverridenReservedForProcedure;
	}

	/// <summary>
	/// A nurse in a procedure script, reserved for a procedure, filling free time or fulfilling
	/// needs is not moved to a new workspace.
	/// </summary>
	public override bool ShouldMoveToNewWorkspace()
	{
		return m_state.m_nurseState != NurseState.OverridenByProcedureScript &&
			   m_state.m_nurseState != NurseState.OverridenReservedForProcedure &&
			   m_state.m_nurseState != NurseState.FillingFreeTime &&
			   m_state.m_nurseState != NurseState.FulfillingNeeds;
	}

	public override string GetWorkspaceRoomTag()
	{
		return "nurse_workspace";
	}
}
}
