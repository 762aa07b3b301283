/*
 * Runs a doctor character as a per-frame state machine. Update advances two timers and calls the
 * handler for the stored DoctorState. Each handler either moves the character through the walk
 * component, starts procedures through the procedure component, or calls SwitchState. All mutable
 * state lives in the m_state object, which GetPersistentData returns as is, so a doctor built from
 * that object resumes where it was. Other code steers the doctor through ReceiveMessage,
 * SetReserved and CurrentPatient, and checks IsFree before giving it work. A working day runs
 * Idle, GoingHome, AtHome, Commuting, GoingToWorkPlace and back to Idle; procedure states return
 * to Idle or the workplace once the procedure component is no longer busy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    public class BehaviorDoctor : Behavior
    {
        /// <summary>
        /// Holds every per-doctor value this behavior reads or writes. GetPersistentData returns
        /// this same object, so the holder sees later changes.
        /// </summary>
        public BehaviorDoctorPrototypeData m_state;

        /// <summary>
        /// Constructor for a newly created doctor. It builds fresh state data and starts the
        /// stand_idle animation.
        /// </summary>
        public BehaviorDoctor(GLib.Entity character)
          : base(character)
        {
            this.m_state = new BehaviorDoctorPrototypeData();
            this.m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
        }

        /// <summary>
        /// Constructor that restores a doctor from existing data. It uses the given object directly
        /// and plays no animation, so the state machine continues from the stored m_doctorState and
        /// timers.
        /// </summary>
        public BehaviorDoctor(GLib.Entity character, BehaviorDoctorPrototypeData stateData)
          : base(character)
        {
            this.m_state = stateData;
        }

        /// <summary>
        /// Places the doctor in the active department. The home room is the room at the walk
        /// destination tile if that room carries the doctor_workspace tag. Otherwise the closest
        /// matching workspace on the current floor is used, and if there is none, the doctor goes
        /// to the common room. The method then records the start day, takes the department's chief
        /// doctor as supervisor when there is one, and ties the walk component to the current
        /// floor.
        /// </summary>
        public override void AddToHospital()
        {
            EmployeeComponent component = this.GetComponent<EmployeeComponent>();
            component.m_state.m_department = (GLib.EntityIDPointer<Department>)MapScriptInterface.Instance.GetActiveDepartment();
            Room room = MapScriptInterface.Instance.GetRoomAt(this.GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.GetCurrentFloor().m_floorIndex);
            if (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(this.GetWorkspaceRoomTag()))
                component.m_state.m_homeRoom = (GLib.EntityIDPointer<Room>)room;
            else
            {
                TileObject workspace = MapScriptInterface.Instance.FindClosestWorkspace(this.GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.GetCurrentFloor().m_floorIndex, Hospital.Instance.m_activeDepartment.GetEntity(), this.GetWorkspaceRoomTag(), component.m_state.m_shift, component);
                if (workspace != null)
                    component.SetWorkplace(workspace.m_state.m_position, Hospital.Instance.GetCurrentFloor().m_floorIndex, component.m_state.m_shift, (TileObject)null);
                else
                    component.GoToCommonRoom();
            }
            component.m_state.m_startDay = DayTime.Instance.GetDay();
            // Boss modifiers are rechecked only when a supervisor has just been assigned from the
            // department's chief doctor.
            if (component.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor != (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null)
            {
                component.m_state.m_supervisor = component.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor;
                component.CheckBossModifiers();
            }
            this.GetComponent<WalkComponent>().Floor = Hospital.Instance.GetCurrentFloor();
        }

        public override object GetPersistentData()
        {
            return (object)this.m_state;
        }

        /// <summary>
        /// State changes made here reset both m_timeInState and m_timeCounter to zero, so every
        /// timed check in the handlers counts from the switch. ReceiveMessage and SetReserved write
        /// m_doctorState directly, and those changes keep the old timer values.
        /// </summary>
        public void SwitchState(DoctorState state)
        {
            this.m_state.m_doctorState = state;
            this.m_state.m_timeInState = 0.0f;
            this.m_state.m_timeCounter = 0.0f;
            // The state change is logged only when the debug setting for printing behavior state
            // changes is on.
            if (!SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
                return;
            this.m_entity.Log("Character " + this.m_entity.Name + " switched to " + (object)this.m_state.m_doctorState);
        }

        /// <summary>
        /// Both timers advance before the handler runs, so a handler sees the time including this
        /// frame. States without a case here (the two overridden states and FiredAtHome) run no
        /// handler. They still mark the hospital as active, because AtHome is the only state that
        /// clears activeThisFrame.
        /// </summary>
        public override void Update(float deltaTime)
        {
            this.m_state.m_timeInState += deltaTime;
            this.m_state.m_timeCounter += deltaTime;
            bool activeThisFrame = true;
            switch (this.m_state.m_doctorState)
            {
                case DoctorState.Idle:
                    this.UpdateStateIdle();
                    break;
                case DoctorState.GoingToWorkPlace:
                    this.UpdateStateGoingToWorkplace();
                    break;
                case DoctorState.FulfilingNeeds:
                    this.UpdateFulfilingNeeds();
                    break;
                case DoctorState.FilingReports:
                    this.UpdateStateFilingReports();
                    break;
                case DoctorState.FillingFreeTime:
                    this.UpdateStateFillingFreeTime();
                    break;
                case DoctorState.DoctorsRounds:
                    this.UpdateStateDoctorsRounds();
                    break;
                case DoctorState.GoingHome:
                    this.UpdateStateGoingHome();
                    break;
                case DoctorState.AtHome:
                    this.UpdateStateAtHome();
                    activeThisFrame = false;
                    break;
                case DoctorState.Commuting:
                    this.UpdateStateCommuting();
                    break;
                case DoctorState.FinishedProcedure:
                    this.UpdateFinishedProcedure();
                    break;
            }
            if (!activeThisFrame)
                return;
            // Doctors in any state other than AtHome set this flag every frame. AtHome doctors
            // leave it as it is.
            Hospital.Instance.hadAnyActiveCharactersThisFrame = true;
        }

        /// <summary>
        /// Returns null when no patient pointer is stored. Otherwise it resolves the entity, which
        /// can itself be null if the patient was deleted. UpdateStateIdle clears that leftover
        /// pointer after one second in Idle.
        /// </summary>
        public GLib.Entity CurrentPatient
        {
            get
            {
                if (this.m_state.m_currentPatient == (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null)
                    return (GLib.Entity)null;
                return this.m_state.m_currentPatient.GetEntity();
            }
            set
            {
                // Warns only when a different, non-null patient replaces an existing one. Setting
                // null, or setting the same patient again, is silent.
                if (this.m_state.m_currentPatient != (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null && value != null && this.m_state.m_currentPatient != (GLib.EntityIDPointer<GLib.Entity>)value)
                    this.m_entity.LogWarning("Overwriting current patient (" + (object)this.m_state.m_currentPatient + " -> " + value.GetEntityID() + ")");
                // Logs an error when the new patient's recorded doctor is another doctor whose
                // current patient is this same entity. Neither log stops the assignment below.
                if (value != null && value.GetComponent<BehaviorPatient>().m_state.m_doctor != (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null && (value.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != this.m_entity && value.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient != (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null && value.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient.GetEntity() == value))
                    this.m_entity.LogError("Stealing a patient! (" + value.GetEntityID() + ")");
                this.m_state.m_currentPatient = (GLib.EntityIDPointer<GLib.Entity>)value;
            }
        }

        /// <summary>
        /// With a work chair, being at the workplace means sitting on that chair. Without one, the
        /// current tile must equal the stored workplace tile. The desk's use position is not
        /// checked here.
        /// </summary>
        public bool IsAtWorkplace(EmployeeComponent employeeComponent)
        {
            if (employeeComponent.GetWorkChair() != null)
                return this.GetComponent<WalkComponent>().IsSittingOn(employeeComponent.GetWorkChair());
            if (employeeComponent.m_state.m_workPlacePosition == this.GetComponent<WalkComponent>().GetCurrentTile())
                return true;
            return false;
        }

        /// <summary>
        /// True only when the doctor stands in its home room and that room is an on-call room. Any
        /// other home room type gives false, which means only on-call doctors start doctors' rounds
        /// from Idle.
        /// </summary>
        private bool IsInHomeRoom()
        {
            Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.GetComponent<WalkComponent>());
            Room entity = this.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
            GameDBRoomType entry = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");
            if (roomAt == entity && entity.m_roomPersistentData.m_roomType == (GameDBPointer<GameDBRoomType>)entry)
                return true;
            return false;
        }

        /// <summary>
        /// An open department always gives false. In a closed department, an on-call-room doctor
        /// may leave only when no hospitalized patients remain. Any other doctor may leave once it
        /// has no current patient. A null home room falls through to the current-patient check.
        /// </summary>
        private bool CanLeaveClosedDepartment()
        {
            if (!this.GetDepartment().IsClosed())
                return false;
            GameDBRoomType entry = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");
            if (this.GetComponent<EmployeeComponent>().m_state.m_homeRoom != (GLib.EntityIDPointer<Room>)(Room)null && this.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == entry)
                return this.GetDepartment().GetHospitalizedPatientCount() == 0;
            return this.m_state.m_currentPatient == (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null;
        }

        /// <summary>
        /// Leaving for home is checked first. Otherwise a doctor with a home room stays at its
        /// workplace and, about once per second, picks work in this order: lunch, doctors' rounds,
        /// needs, reports, then free time. A doctor without a home room instead looks for one or
        /// for a spot in the common room.
        /// </summary>
        private void UpdateStateIdle()
        {
            EmployeeComponent component = this.GetComponent<EmployeeComponent>();
            // Wrong shift, being fired, or being allowed to leave a closed department all send the
            // doctor home.
            if (DayTime.Instance.GetShift() != component.m_state.m_shift || component.IsFired() || this.CanLeaveClosedDepartment())
            {
                // A current patient blocks leaving. In that case execution falls through to the
                // normal branch below in the same frame.
                if (this.m_state.m_currentPatient == (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null)
                {
                    // The doctor walks to a random spawn position on floor 0. GoingHome waits for
                    // that walk to finish.
                    this.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);
                    // Turns the desk light off and sets its frame to 0. This is the reverse of
                    // what UpdateStateGoingToWorkplace does on arrival.
                    TileObject entity1 = this.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
                    if (entity1 != null)
                    {
                        entity1.SetLightEnabled(false);
                        entity1.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    }
                    // These per-shift values restart, so lunch is available again next shift and
                    // the diagnosis counts used by UpdatePatientsDoctorModifier begin again at
                    // zero.
                    this.m_state.m_hadLunch = false;
                    this.m_state.m_correctlyDiagnosedPatients = 0;
                    this.m_state.m_misdiagnosedPatients = 0;
                    if (component.IsFired())
                        component.ResetWorkspace(false);
                    this.SwitchState(DoctorState.GoingHome);
                    return;
                }
            }
            // Requires both a stored home room pointer and a room entity that still resolves from
            // it.
            if (component.m_state.m_homeRoom != (GLib.EntityIDPointer<Room>)(Room)null && component.m_state.m_homeRoom.GetEntity() != null)
            {
                // FindWorkplace runs on every Idle frame. GoToWorkPlace switches the state to
                // GoingToWorkPlace, but the rest of this method still runs this frame and can
                // switch the state again.
                component.FindWorkplace();
                if (!this.IsAtWorkplace(component))
                    this.GoToWorkPlace();
                // After one second in Idle, a patient pointer whose entity no longer exists is
                // cleared, so the doctor can take new patients.
                if ((double)this.m_state.m_timeInState > 1.0 && this.m_state.m_currentPatient != (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null && this.m_state.m_currentPatient.GetEntity() == null)
                {
                    this.m_entity.LogWarning("Cleared deleted patient still reserving a doctor");
                    this.m_state.m_currentPatient = (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null;
                }
                // While the doctor is not browsing, the desk is held at frame 1 every frame.
                if (!this.m_state.m_isBrowsing && this.GetComponent<EmployeeComponent>().m_state.m_workDesk != (GLib.EntityIDPointer<TileObject>)(TileObject)null)
                    this.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                // Browsing starts only when the doctor is seated at a chair workplace. It queues
                // the sit-in animation and then the looping idle, and gives the desk a random
                // frame from 1 to 4, because UnityEngine.Random.Range with int arguments excludes
                // the upper bound.
                if (!this.m_state.m_isBrowsing && component.GetWorkChair() != null && this.IsAtWorkplace(component))
                {
                    this.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
                    this.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", true, false);
                    this.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(UnityEngine.Random.Range(1, 5));
                    this.m_state.m_isBrowsing = true;
                }
                // Work is chosen only with no current patient and more than one second since
                // m_timeCounter was last reset. The reset at the end of this block limits the
                // choice to about once per second.
                if (this.m_state.m_currentPatient == (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null && (double)this.m_state.m_timeCounter > 1.0)
                {
                    // Lunch is taken once per shift. It starts only if the lunch procedure is
                    // available with free equipment; if not, the rounds and needs checks below
                    // still run this frame.
                    if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_STAFF_LUNCH", true) && !this.m_state.m_hadLunch)
                    {
                        GameDBProcedure entry = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_STAFF_LUNCH");
                        if (this.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(entry, this.m_entity, this.GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE)
                        {
                            this.GetComponent<ProcedureComponent>().StartProcedure(entry, this.m_entity, this.GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
                            this.m_state.m_hadLunch = true;
                            this.CancelBrowsing();
                            this.SwitchState(DoctorState.FulfilingNeeds);
                            return;
                        }
                    }
                    // Rounds need the rounds schedule time and the doctor in its on-call home
                    // room. If no room tagged patient_medicine is found, the later checks run
                    // instead.
                    if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_DOCTORS_ROUNDS", false) && this.IsInHomeRoom())
                    {
                        Room withTagInDepartmentForDoctorsRounds = MapScriptInterface.Instance.FindRoomWithTagInDepartmentForDoctorsRounds(this.GetDepartment(), "patient_medicine", this.m_entity);
                        if (withTagInDepartmentForDoctorsRounds != null)
                        {
                            GameDBProcedure entry = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_DOCTORS_ROUNDS");
                            // The stand-up animation is queued before the rounds procedure starts.
                            this.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
                            this.GetComponent<ProcedureComponent>().StartProcedure(entry, this.m_entity, this.GetDepartment(), withTagInDepartmentForDoctorsRounds, AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
                            this.CancelBrowsing();
                            this.SwitchState(DoctorState.DoctorsRounds);
                            return;
                        }
                    }
                    Department department = this.GetDepartment();
                    // The next two mean no work: for a clinic doctor without waiting patients, or
                    // for a non-clinic doctor without critical patients.
                    bool clinicDoctorWithoutWaitingPatients = !this.GetDepartment().HasAnyWaitingPatients() && this.GetComponent<EmployeeComponent>().IsClinicEmployee();
                    bool nonClinicDoctorWithoutCriticalPatients = !this.GetDepartment().HasAnyCriticalPatients() && !this.GetComponent<EmployeeComponent>().IsClinicEmployee();
                    // A doctor that is not an idle employee and not a clinic doctor stays
                    // available while its department has critical patients.
                    bool criticalPatientsNeedDoctor = !component.IsIdleEmployee() && this.GetDepartment().HasAnyCriticalPatients() && !this.GetComponent<EmployeeComponent>().IsClinicEmployee();
                    // The next one only holds during the first in-game hour in Idle, so scheduled
                    // procedures delay needs and free time for at most that long.
                    bool scheduledProceduresInFirstHour = !component.IsIdleEmployee() && this.GetDepartment().HasAnyHospitalizedPatientsWithScheduledProcedures() && (!this.GetComponent<EmployeeComponent>().IsClinicEmployee() && (double)this.m_state.m_timeInState < (double)DayTime.Instance.IngameTimeHoursToRealTimeSeconds(1f));
                    // The three surgery roles checked below.
                    GameDBEmployeeRole surgeryRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
                    GameDBEmployeeRole anesthesiologyRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ANESTHESIOLOGY");
                    GameDBEmployeeRole surgeryAssistRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ASSIST");
                    // The next one keeps surgery staff available when the department has valid surgery
                    // staff for their shift and a surgery is scheduled.
                    bool surgeryStaffOnDuty = (component.HasRole(surgeryRole) || component.HasRole(anesthesiologyRole) || component.HasRole(surgeryAssistRole)) && (department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff && component.m_state.m_shift == Shift.DAY || department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight && component.m_state.m_shift == Shift.NIGHT) && ((!component.IsIdleEmployee() && this.GetDepartment().HasSurgeryScheduled()) && !this.GetComponent<EmployeeComponent>().IsClinicEmployee());
                    // Needs come before reports and free time, but only when none of the three
                    // keep-available flags hold. CheckNeeds starts the need procedure itself and
                    // returns true when it did.
                    if (!criticalPatientsNeedDoctor && !surgeryStaffOnDuty && (!scheduledProceduresInFirstHour && this.CheckNeeds(AccessRights.STAFF)))
                    {
                        this.CancelBrowsing();
                        this.SwitchState(DoctorState.FulfilingNeeds);
                    }
                    else if (!criticalPatientsNeedDoctor && !surgeryStaffOnDuty && !scheduledProceduresInFirstHour && (clinicDoctorWithoutWaitingPatients || nonClinicDoctorWithoutCriticalPatients || component.IsIdleEmployee()))
                    {
                        // Reports come before free time. The queue shrinks only when the reports
                        // procedure actually starts, so an unavailable procedure leaves the count
                        // for a later attempt. Idle employees never file reports.
                        if (this.m_state.m_reportsToFileCount > 0 && !component.IsIdleEmployee())
                        {
                            GameDBProcedure entry = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_DOCTOR_FILING_REPORTS");
                            if (this.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(entry, this.m_entity, this.GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE)
                            {
                                this.GetComponent<ProcedureComponent>().StartProcedure(entry, this.m_entity, this.GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
                                --this.m_state.m_reportsToFileCount;
                                this.CancelBrowsing();
                                this.SwitchState(DoctorState.FilingReports);
                            }
                        }
                        else if (!this.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_HARD_WORKER"))
                        {
                            // Doctors with PERK_HARD_WORKER take no free time. Others need the
                            // free-time procedure to be available, the debug switch to be off, and
                            // more than 20 seconds in Idle. Because m_timeInState restarts on
                            // every SwitchState, those are 20 unbroken seconds.
                            GameDBProcedure entry = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_NURSE_FREE_TIME");
                            if (this.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(entry, this.m_entity, this.GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE && (!SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value && (double)this.m_state.m_timeInState > 20.0))
                            {
                                this.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
                                this.GetComponent<ProcedureComponent>().StartProcedure(entry, this.m_entity, this.GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
                                this.CancelBrowsing();
                                this.SwitchState(DoctorState.FillingFreeTime);
                            }
                        }
                    }
                    // Restarts the roughly one-second throttle for the next work check.
                    this.m_state.m_timeCounter = 0.0f;
                }
            }
            else
            {
                // No usable home room. A zero workplace position counts as having no workplace.
                // With a workplace position set, the room at the current tile becomes the home
                // room; with no room there, the workspace is reset and the doctor goes to the
                // common room.
                if (component.m_state.m_workPlacePosition != GLib.Vector2i.ZERO_VECTOR)
                {
                    Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.GetComponent<WalkComponent>().GetCurrentTile(), this.GetComponent<WalkComponent>().GetFloorIndex());
                    if (roomAt != null)
                    {
                        component.m_state.m_homeRoom = (GLib.EntityIDPointer<Room>)roomAt;
                        component.FindWorkplace();
                        this.GoToWorkPlace();
                    }
                    else
                    {
                        component.ResetWorkspace(true);
                        component.GoToCommonRoom();
                    }
                }
                else
                {
                    // With no workplace position, the doctor walks to a random free spot in the
                    // department's common room. If there is no such room, or the free position is
                    // zero, the state stays Idle and this branch runs again next frame.
                    GameDBRoomType entry = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
                    Room room = MapScriptInterface.Instance.FindValidRoomWithType(entry, this.GetDepartment());
                    if (room != null)
                    {
                        GLib.Vector2i randomFreePosition = MapScriptInterface.Instance.GetRandomFreePosition(room, this.GetAccessRights());
                        if (randomFreePosition != GLib.Vector2i.ZERO_VECTOR)
                        {
                            this.GetComponent<WalkComponent>().SetDestination(randomFreePosition, room.GetFloorIndex(), MovementType.WALKING);
                            this.SwitchState(DoctorState.GoingToWorkPlace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits until the walk finishes. A doctor that is not seated then faces the workplace
        /// direction and stands idle. The desk light goes on at frame 1, the employee's mood, room,
        /// boss and home-room data are refreshed, and the state returns to Idle. Arrival from
        /// commuting, needs and rounds also ends here.
        /// </summary>
        private void UpdateStateGoingToWorkplace()
        {
            if (this.GetComponent<WalkComponent>().IsBusy())
                return;
            if (!this.GetComponent<WalkComponent>().IsSitting())
            {
                this.m_entity.GetComponent<AnimModelComponent>().SetDirection(this.GetWorkplaceUseDirection());
                this.m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
            }
            TileObject entity = this.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
            if (entity != null)
            {
                entity.SetLightEnabled(true);
                entity.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            }
            this.GetComponent<EmployeeComponent>().CheckMoodModifiers(this.IsBookmarked());
            this.GetComponent<EmployeeComponent>().CheckRoomSatisfactionBonuses();
            this.GetComponent<EmployeeComponent>().CheckBossModifiers();
            this.GetComponent<EmployeeComponent>().UpdateHomeRoom();
            this.CancelBrowsing();
            this.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
            this.SwitchState(DoctorState.Idle);
        }

        /// <summary>
        /// A fired doctor resets its workspace on every frame while the need procedure runs.
        /// Afterwards, a fired doctor goes to Idle, which then sends it home; any other doctor
        /// returns to its workplace.
        /// </summary>
        private void UpdateFulfilingNeeds()
        {
            if (this.GetComponent<EmployeeComponent>().IsFired())
                this.GetComponent<EmployeeComponent>().ResetWorkspace(false);
            if (this.GetComponent<ProcedureComponent>().IsBusy())
                return;
            if (!this.GetComponent<EmployeeComponent>().IsFired())
                this.GoToWorkPlace();
            else
                this.SwitchState(DoctorState.Idle);
        }

        /// <summary>
        /// Once the rounds procedure ends, the doctor walks back to its workplace.
        /// </summary>
        private void UpdateStateDoctorsRounds()
        {
            if (this.GetComponent<ProcedureComponent>().IsBusy())
                return;
            this.GoToWorkPlace();
        }

        /// <summary>
        /// Returns directly to Idle. Idle itself walks the doctor back if it is not at its
        /// workplace.
        /// </summary>
        private void UpdateStateFilingReports()
        {
            if (this.GetComponent<ProcedureComponent>().IsBusy())
                return;
            this.SwitchState(DoctorState.Idle);
        }

        /// <summary>
        /// After free time, the doctor walks back only if it is away from its workplace and not
        /// fired. Otherwise it goes straight to Idle.
        /// </summary>
        private void UpdateStateFillingFreeTime()
        {
            if (this.GetComponent<EmployeeComponent>().IsFired())
                this.GetComponent<EmployeeComponent>().ResetWorkspace(false);
            if (this.GetComponent<ProcedureComponent>().IsBusy())
                return;
            if (!this.IsAtWorkplace(this.GetComponent<EmployeeComponent>()) && !this.GetComponent<EmployeeComponent>().IsFired())
                this.GoToWorkPlace();
            else
                this.SwitchState(DoctorState.Idle);
        }

        /// <summary>
        /// Waits for the walk to the spawn point to finish. A fired doctor first clears itself as
        /// the doctor of every patient in the hospital, then enters FiredAtHome, for which Update
        /// has no handler.
        /// </summary>
        private void UpdateStateGoingHome()
        {
            if (this.GetComponent<WalkComponent>().IsBusy())
                return;
            if (this.GetComponent<EmployeeComponent>().IsFired())
            {
                for (int index = 0; index < Hospital.Instance.m_characters.Count; ++index)
                {
                    GLib.Entity character = Hospital.Instance.m_characters[index];
                    if (character.GetComponent<BehaviorPatient>() != null && character.GetComponent<BehaviorPatient>().m_state.m_doctor == (GLib.EntityIDPointer<GLib.Entity>)this.m_entity)
                        character.GetComponent<BehaviorPatient>().m_state.m_doctor = (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null;
                }
                this.SwitchState(DoctorState.FiredAtHome);
            }
            else
                this.SwitchState(DoctorState.AtHome);
        }

        /// <summary>
        /// Every 20 seconds at home, the mood is reset with 10 and the state timer restarts
        /// directly, without SwitchState, so m_timeCounter keeps counting. When the doctor's shift
        /// comes and the department is open, the mood is reset with -1 and commuting begins.
        /// </summary>
        private void UpdateStateAtHome()
        {
            if ((double)this.m_state.m_timeInState > 20.0)
            {
                this.GetComponent<MoodComponent>().Reset(10f);
                this.m_state.m_timeInState = 0.0f;
            }
            if (DayTime.Instance.GetShift() != this.GetComponent<EmployeeComponent>().m_state.m_shift || this.GetDepartment().IsClosed())
                return;
            this.GetComponent<MoodComponent>().Reset(-1f);
            this.SwitchState(DoctorState.Commuting);
        }

        /// <summary>
        /// Stays in this state until the commute time, given in in-game hours and converted to real
        /// seconds, has passed since the switch. The doctor then goes to its workplace, or back
        /// home if the department has closed meanwhile.
        /// </summary>
        private void UpdateStateCommuting()
        {
            if ((double)this.m_state.m_timeInState <= (double)DayTime.Instance.IngameTimeHoursToRealTimeSeconds(this.GetComponent<EmployeeComponent>().m_state.m_commuteTime))
                return;
            if (!this.GetDepartment().IsClosed())
            {
                this.GetComponent<MoodComponent>().Reset(-1f);
                this.GetComponent<EmployeeComponent>().FindWorkplace();
                this.GoToWorkPlace();
            }
            else
                this.SwitchState(DoctorState.AtHome);
        }

        /// <summary>
        /// Picks a target in this order: the work chair (sit unless already sitting on it or
        /// walking to it), then the desk's default use position (walk only if more than 0.25 away,
        /// so at 0.2 no walk is ordered), then the workplace tile. The state always becomes
        /// GoingToWorkPlace, even when no movement was ordered. In that case the next frame finds
        /// the walk not busy and goes straight to Idle.
        /// </summary>
        public void GoToWorkPlace()
        {
            if (this.GetComponent<EmployeeComponent>().GetWorkChair() != null)
            {
                TileObject workChair = this.GetComponent<EmployeeComponent>().GetWorkChair();
                WalkComponent component = this.GetComponent<WalkComponent>();
                if (!component.IsSittingOn(workChair) && !component.IsWalkingTo(workChair))
                    this.GetComponent<WalkComponent>().GoSit(workChair, MovementType.WALKING);
            }
            else if (this.GetWorkDesk() != null)
            {
                GLib.Vector2f defaultUsePosition = this.GetWorkDesk().GetDefaultUsePosition();
                if ((double)defaultUsePosition.subtract(this.GetComponent<WalkComponent>().m_state.m_currentPosition).length() > 0.25)
                    this.GetComponent<WalkComponent>().SetDestination(defaultUsePosition, this.GetWorkDesk().GetFloorIndex(), MovementType.WALKING);
            }
            else if (this.GetComponent<EmployeeComponent>().m_state.m_workPlacePosition != this.GetComponent<WalkComponent>().GetCurrentTile())
                this.GetComponent<WalkComponent>().SetDestination(this.GetComponent<EmployeeComponent>().m_state.m_workPlacePosition, this.GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex, MovementType.WALKING);
            this.SwitchState(DoctorState.GoingToWorkPlace);
        }

        /// <summary>
        /// Goes through the needs from most critical down. The first need whose value is strictly
        /// above 50 and whose procedure is available with free equipment on the same floor is
        /// started, and the method returns true. A value of exactly 50 does not qualify. If no need
        /// qualifies, nothing starts and the result is false.
        /// </summary>
        private bool CheckNeeds(AccessRights accessRights)
        {
            List<Need> needsSortedFromMostCritical = this.GetComponent<MoodComponent>().GetNeedsSortedFromMostCritical();
            foreach (Need need in needsSortedFromMostCritical)
            {
                if ((double)need.m_currentValue > 50.0 && this.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(need.m_gameDBNeed.Entry.Procedure, this.m_entity, this.GetDepartment(), accessRights, EquipmentListRules.ONLY_FREE_SAME_FLOOR) == ProcedureSceneAvailability.AVAILABLE)
                {
                    this.GetComponent<ProcedureComponent>().StartProcedure(need.m_gameDBNeed.Entry.Procedure, this.m_entity, this.GetDepartment(), accessRights, EquipmentListRules.ONLY_FREE_SAME_FLOOR);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Waits three seconds after DOCTOR_FINISHED_PROCEDURE before returning to Idle. IsFree
        /// counts this state as free, so new work can claim the doctor during the pause.
        /// </summary>
        private void UpdateFinishedProcedure()
        {
            if ((double)this.m_state.m_timeInState <= 3.0)
                return;
            this.SwitchState(DoctorState.Idle);
        }

        /// <summary>
        /// The skill is the diagnosis skill plus 1 with PERK_DIAGNOSTIC_GENIUS, and the guess
        /// chance is (4 − skill) × 10 percent. For example, skill 2 gives 20, and Random.Range(0,
        /// 100) returns 0 to 99, so draws 0 to 19 (20%) lead to guessing. A skill of 4 or more
        /// gives a chance of 0 or below, so the result is always WAIT_TO_BE_CERTAIN.
        /// </summary>
        public void SelectNextDiagnosticApproach(float certainty)
        {
            float skillLevel = this.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_DIAGNOSIS") + (this.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_DIAGNOSTIC_GENIUS") ? 1f : 0.0f);
            float guessChancePercent = (4f - skillLevel) * 10f;
            if ((float)UnityEngine.Random.Range(0, 100) < guessChancePercent)
            {
                // At certainty up to 33 the guess is random, up to 66.7 the first (most likely)
                // diagnosis, above that ambiguous.
                if ((double)certainty <= 33.0)
                    this.m_state.m_nextDiagnosticApproach = DiagnosticApproach.RANDOM;
                else if (certainty <= 66.7f)
                    this.m_state.m_nextDiagnosticApproach = DiagnosticApproach.FIRST;
                else
                    this.m_state.m_nextDiagnosticApproach = DiagnosticApproach.AMBIGUOUS;
            }
            else
                this.m_state.m_nextDiagnosticApproach = DiagnosticApproach.WAIT_TO_BE_CERTAIN;
        }

        /// <summary>
        /// Clears the browsing flag and, when the desk still resolves, resets the desk to frame 1
        /// so it stops showing a random browsing frame.
        /// </summary>
        public void CancelBrowsing()
        {
            this.m_state.m_isBrowsing = false;
            if (this.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity() == null)
                return;
            this.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
        }

        /// <summary>
        /// Browsing is cancelled for every message, including need reductions. The override
        /// messages write m_doctorState directly, so the timers are not reset. Bladder and hunger
        /// use randomized reduction, while rest is reduced by the exact parameter.
        /// </summary>
        public override void ReceiveMessage(Message message)
        {
            this.CancelBrowsing();
            if (message.m_messageID == Messages.OVERRIDE_BY_PROCEDURE_SCRIPT)
                this.m_state.m_doctorState = DoctorState.OverridenByProcedureScript;
            else if (message.m_messageID == Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT)
                this.m_state.m_doctorState = DoctorState.Idle;
            else if (message.m_messageID == Messages.BLADDER_REDUCED)
                this.GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").ReduceRandomized(message.m_mainParameter, this.GetComponent<MoodComponent>());
            else if (message.m_messageID == Messages.HUNGER_REDUCED)
                this.GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_STAFF").ReduceRandomized(message.m_mainParameter, this.GetComponent<MoodComponent>());
            else if (message.m_messageID == Messages.REST_REDUCED)
            {
                this.GetComponent<MoodComponent>().GetNeed("NEED_REST").Reduce(message.m_mainParameter, this.GetComponent<MoodComponent>());
            }
            else
            {
                // Each released patient adds one report. Idle later spends these reports through
                // the filing procedure.
                if (message.m_messageID == Messages.PATIENT_RELEASED)
                    this.m_state.m_reportsToFileCount = this.m_state.m_reportsToFileCount + 1;
                else if (message.m_messageID == Messages.DOCTOR_FINISHED_PROCEDURE)
                    this.SwitchState(DoctorState.FinishedProcedure);
            }
        }

        /// <summary>
        /// Going to the workplace with no patient counts as free, and that check returns before the
        /// fired test. Otherwise the doctor is free when Idle with no patient, or in
        /// FinishedProcedure whatever its patient, and in both cases not fired.
        /// </summary>
        public override bool IsFree()
        {
            if (this.m_state.m_doctorState == DoctorState.GoingToWorkPlace && this.m_state.m_currentPatient == (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null)
                return true;
            if ((this.m_state.m_doctorState != DoctorState.Idle || !(this.m_state.m_currentPatient == (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null)) && this.m_state.m_doctorState != DoctorState.FinishedProcedure)
                return false;
            return !this.GetComponent<EmployeeComponent>().IsFired();
        }

        /// <summary>
        /// A null or hospitalized patient uses the general IsFree rule. For other patients, an Idle
        /// doctor with no patient is free without a fired check. A doctor that is not fired is also
        /// free, in Idle or FinishedProcedure, for its current patient or its last procedure
        /// patient, so it can keep treating the same person.
        /// </summary>
        public override bool IsFree(GLib.Entity patient)
        {
            if (patient == null || patient.GetComponent<HospitalizationComponent>().IsHospitalized())
                return this.IsFree();
            if (this.m_state.m_doctorState == DoctorState.Idle && this.m_state.m_currentPatient == (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity)null)
                return true;
            if (this.m_state.m_currentPatient == (GLib.EntityIDPointer<GLib.Entity>)patient && (this.m_state.m_doctorState == DoctorState.Idle || this.m_state.m_doctorState == DoctorState.FinishedProcedure) && !this.GetComponent<EmployeeComponent>().IsFired())
                return true;
            if (this.m_state.m_lastProcedurePatient == (GLib.EntityIDPointer<GLib.Entity>)patient)
            {
                if (this.m_state.m_doctorState == DoctorState.Idle || this.m_state.m_doctorState == DoctorState.FinishedProcedure)
                {
                    if (!this.GetComponent<EmployeeComponent>().IsFired())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// These three states mean the doctor is away from the map.
        /// </summary>
        public override bool IsHidden()
        {
            return this.m_state.m_doctorState == DoctorState.AtHome || this.m_state.m_doctorState == DoctorState.Commuting || this.m_state.m_doctorState == DoctorState.FiredAtHome;
        }

        public override bool IsBookmarked()
        {
            return this.m_state.m_bookmarked;
        }

        /// <summary>
        /// Removal always clears the flag. Adding sets the flag only if the manager accepts the
        /// character, so a refused add leaves the doctor unbookmarked.
        /// </summary>
        public override void SwitchBookmarked()
        {
            if (this.m_state.m_bookmarked)
            {
                BookmarkedCharacterManager.Instance.RemoveCharacter(this.m_entity);
                this.m_state.m_bookmarked = false;
            }
            else
            {
                if (!BookmarkedCharacterManager.Instance.AddBookmarkedCharacter(this.m_entity))
                    return;
                this.m_state.m_bookmarked = true;
            }
        }

        /// <summary>
        /// The counts restart when the doctor goes home. Once correct diagnoses reach 5,
        /// SAT_MOD_PRODUCTIVE is added again on every later call that shift. Once misdiagnoses
        /// reach 3, SAT_MOD_DOUBTFUL is added in the same way.
        /// </summary>
        public void UpdatePatientsDoctorModifier(bool correctDiagnose)
        {
            if (correctDiagnose)
                this.m_state.m_correctlyDiagnosedPatients = this.m_state.m_correctlyDiagnosedPatients + 1;
            else
                this.m_state.m_misdiagnosedPatients = this.m_state.m_misdiagnosedPatients + 1;
            if (this.m_state.m_correctlyDiagnosedPatients >= 5)
                this.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_PRODUCTIVE");
            if (this.m_state.m_misdiagnosedPatients < 3)
                return;
            this.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_DOUBTFUL");
        }

        /// <summary>
        /// Swaps walk for walk_slow when the need at index 2 is above 80. Any other animation ID is
        /// returned unchanged.
        /// </summary>
        public override string GetSpecificAnimation(string animationID)
        {
            if (animationID == "walk" && (double)this.GetComponent<MoodComponent>().m_state.m_needs[2].m_currentValue > 80.0)
                return "walk_slow";
            return animationID;
        }

        /// <summary>
        /// Writes the state directly, so the timers are not reset. Releasing the reservation always
        /// returns the doctor to Idle, whatever state it held before.
        /// </summary>
        public override void SetReserved(bool reserved)
        {
            this.m_state.m_doctorState = reserved ? DoctorState.OverridenReservedForProcedure : DoctorState.Idle;
        }

        public override bool GetReserved()
        {
            return this.m_state.m_doctorState == DoctorState.OverridenReservedForProcedure;
        }

        /// <summary>
        /// Returns false while a procedure script controls the doctor, while it is reserved, and
        /// during free time or needs. In every other state it returns true.
        /// </summary>
        public override bool ShouldMoveToNewWorkspace()
        {
            if (this.m_state.m_doctorState != DoctorState.OverridenByProcedureScript && this.m_state.m_doctorState != DoctorState.OverridenReservedForProcedure && (this.m_state.m_doctorState != DoctorState.FillingFreeTime))
                return this.m_state.m_doctorState != DoctorState.FulfilingNeeds;
            return false;
        }

        /// <summary>
        /// AddToHospital matches room types against this tag when choosing the home room and
        /// searching for a workspace.
        /// </summary>
        public override string GetWorkspaceRoomTag()
        {
            return "doctor_workspace";
        }
    }
}
