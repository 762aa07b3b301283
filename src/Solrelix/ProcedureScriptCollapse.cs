/*
 * Runs a collapsed patient's emergency as a state machine keyed by strings. Activate sends one or
 * two staff running to the patient, ScriptUpdate adds elapsed time and calls one handler per state
 * each tick, and ReceiveMessage reacts when the patient is handed to a stretcher. Once staff stand
 * at the patient, CheckPatient chooses one of three paths: care on the current bed, a bed search
 * in a suitable department followed by a stretcher transport, or waiting for an external
 * ambulance. When resuscitation is flagged, PlanNextTreatments queues a defibrillation treatment,
 * and the defibrillation states loop for a number of cycles derived from staff qualification
 * levels. Handlers share progress only through numbered parameters (GetParam/SetParam), the
 * equipment slots, the two m_indistinctEmployees slots and the nurse slot, and most waiting states
 * give up after half an in-game hour by marking the patient as sent away.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// Declares no fields of its own. All state lives in the inherited m_stateData: the current
    /// state string, m_timeInState, the procedure scene slots and the numbered parameters.
    /// </summary>
    public class ProcedureScriptCollapse : ProcedureScript
    {
        #region States
        /// <summary>
        /// IDLE has no branch in ScriptUpdate, so after switching here the script does nothing more
        /// per tick; IsIdle reports exactly this state.
        /// </summary>
        public const string STATE_IDLE = "IDLE";

        /// <summary>
        /// Arrival states chosen by Activate: the two-employee variant waits for both
        /// m_indistinctEmployees slots, the single variant for slot 0 only.
        /// </summary>
        public const string STATE_TWO_EMPLOYEES_GOING_TO_PATIENT = "TWO_EMPLOYEES_GOING_TO_PATIENT";
        public const string STATE_EMPLOYEE_GOING_TO_PATIENT = "EMPLOYEE_GOING_TO_PATIENT";

        /// <summary>
        /// Entered when no hospitalization, or no ICU hospitalization, can be set; each retries
        /// every tick and gives up after half an in-game hour.
        /// </summary>
        public const string STATE_NO_HOSPITALIZATION = "NO_HOSPITALIZATION";
        public const string STATE_NO_ICU_HOSPITALIZATION = "NO_ICU_HOSPITALIZATION";
        public const string STATE_FINDING_BED = "FINDING_BED";
        public const string STATE_PATIENT_CARE_IDLE = "PATIENT_CARE_IDLE";
        public const string STATE_PATIENT_CARE_OUT = "PATIENT_CARE_OUT";
        public const string STATE_WAITING_FOR_TRANSPORT = "WAITING_FOR_TRANSPORT";
        public const string STATE_TRANSPORTING = "TRANSPORTING";
        /// <summary>
        /// Waits until the replacement staff recruited by GetNewDefibrilationStaff have reached
        /// their places before defibrillation starts.
        /// </summary>
        public const string STATE_CHECK_NEW_DEFIBRILATION_STAFF = "CHECK_NEW_DEFIBRILATION_STAFF";
        /// <summary>
        /// WAITING_FOR_TRANSPORT_AWAY polls for a free external ambulance; TRANSPORTED_AWAY is left
        /// through the stretcher message in ReceiveMessage.
        /// </summary>
        public const string STATE_WAITING_FOR_TRANSPORT_AWAY = "WAITING_FOR_TRANSPORT_AWAY";
        public const string STATE_TRANSPORTED_AWAY = "TRANSPORTED_AWAY";
        // Defibrilation

        public const string STATE_START_DEFIBRILATION = "START_DEFIBRILATION";
        /// <summary>
        /// Defibrillation runs in this order: going for the device, taking it, walking to the
        /// patient, ready, using, then the two breathing states. BREATHING_OUT loops back to USING
        /// while cycles remain; otherwise slot 0 returns the device through GOING_FOR and TAKING.
        /// </summary>
        public const string STATE_DOCTOR_GOING_FOR_DEFIBRILATOR = "DOCTOR_GOING_FOR_DEFIBRILATOR";
        public const string STATE_DOCTOR_TAKING_DEFIBRILATOR = "DOCTOR_TAKING_DEFIBRILATOR";
        public const string STATE_DOCTOR_GOING_TO_USE_DEFIBRILATOR = "DOCTOR_GOING_TO_USE_DEFIBRILATOR";
        public const string STATE_DOCTOR_READY_WITH_DEFIBRILATOR = "DOCTOR_READY_WITH_DEFIBRILATOR";
        public const string STATE_DOCTOR_USING_DEFIBRILATOR = "DOCTOR_USING_DEFIBRILATOR";
        public const string STATE_NURSE_BREATHING_IN = "NURSE_BREATHING_IN";
        public const string STATE_NURSE_BREATHING_OUT = "NURSE_BREATHING_OUT";
        #endregion
        #region params
        // params
        private const int PARAM_TWO_EMPLOYEES = 0;
        /// <summary>
        /// Per-employee arrival flags. Each is set to 1 once that employee's arrival step has run,
        /// so the step runs only once, and is reset to 0 so the next arrival phase can reuse it.
        /// </summary>
        private const int PARAM_EMPLOYEE_ONE_CHECK = 1;
        private const int PARAM_EMPLOYEE_TWO_CHECK = 2;
        /// <summary>
        /// Set only by TwoEmployeeStart; while it is above zero, PlanNextTreatments queues
        /// defibrillation instead of finishing.
        /// </summary>
        private const int PARAM_RESUSCITATION = 3;
        /// <summary>
        /// Set by CheckPatient when a two-employee team gets a hospitalization off the bed. It
        /// makes PlanNextTreatments wait for recruited staff in CHECK_NEW_DEFIBRILATION_STAFF.
        /// </summary>
        private const int PARAM_RESUSCITATION_STAFF = 4;
        /// <summary>
        /// Remaining defibrillation cycles and the length of each breathing-out phase;
        /// GetCycleSetup fills both from qualification levels.
        /// </summary>
        private const int PARAM_CYCLES = 5;
        private const int PARAM_CYCLE_TIME = 6;
        /// <summary>
        /// Raised by ReleaseEmployees for a two-employee team outside ward resuscitation. While it
        /// is set, UpdateStateBeingTransported recruits new staff during the stretcher trip.
        /// </summary>
        private const int PARAM_SEARCH_NEW_STAFF = 7;
        /// <summary>
        /// Set once GetNewDefibrilationStaff has placed a nurse in slot 0 or an on-call doctor in
        /// slot 1, respectively.
        /// </summary>
        private const int PARAM_EMPLOYEE_ONE_FOUND = 8;
        private const int PARAM_EMPLOYEE_TWO_FOUND = 9;
        /// <summary>
        /// Set when both recruited employees have finished their arrival step;
        /// CheckNewDefibrilationStaff waits on it.
        /// </summary>
        private const int PARAM_RESUSCITATION_STAFF_AT_PLACE = 10;
        /// <summary>
        /// Marks a two-employee resuscitation on a non-ICU bed. While it is set, ReceiveMessage
        /// does not free the collapse tiles and ReleaseEmployees does not ask for replacements.
        /// After defibrillation, a diagnosed patient with this flag may be moved on to ICU.
        /// </summary>
        private const int PARAM_RESUSCITATION_IN_WARD = 11;
        /// <summary>
        /// SENT_TO_ICU is set when FindBed returned a bed for ICU treatment. IS_IN_ICU is set when
        /// the patient already sits on a bed under ICU hospitalization, which stops
        /// PlanNextTreatments from searching again.
        /// </summary>
        private const int PARAM_SENT_TO_ICU = 12;
        private const int PARAM_IS_IN_ICU = 13;
        /// <summary>
        /// Ensures each waiting phase posts its long-wait notice at most once;
        /// UpdateStateFindingBed clears it after a bed is found so the transport wait can post its
        /// own.
        /// </summary>
        private const int PARAM_LONG_WAIT_REPORTED = 14;
        #endregion

        #region Equipment
        // equipment
        private const int BED = 0;
        private const int BEDSIDE_EQUIPMENT = 1;
        /// <summary>
        /// Indices into m_procedureScene.m_equipment. TwoEmployeeStart also writes the bed directly
        /// to index 0, which is the same slot as BED.
        /// </summary>
        private const int DEFIBRILATOR = 3;
        #endregion

        /// <summary>
        /// Per-tick entry point. It first stops everything for a dead patient, then adds deltaTime
        /// to m_timeInState and calls the handler for the current state. The timeouts compare
        /// m_timeInState with IngameTimeHoursToRealTimeSeconds, so it counts real seconds.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            // This check runs before the time update, so a dead patient advances no handler. A
            // Dead state in either the patient behaviour or the hospitalization record is enough.
            if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Dead
                || m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead)
            {
                m_stateData.m_procedureScene.m_patient.GetEntity().LogError("Dead collapsing? :/");
                SwitchState(STATE_IDLE);
                return;
            }
            // Some handlers reset m_timeInState themselves; the defibrillator searches do so every
            // two in-game hours.
            m_stateData.m_timeInState += deltaTime;
            // The string comparisons run in a fixed order and only the first match runs, so at
            // most one handler executes per tick.
            if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PATIENT) UpdateStateEmployeeGoingToPatient();
            else if (m_stateData.m_state == STATE_TWO_EMPLOYEES_GOING_TO_PATIENT) UpdateStateTwoEmployeesGoingToPatient();
            else if (m_stateData.m_state == STATE_NO_HOSPITALIZATION) UpdateStateNoHospitalization();
            else if (m_stateData.m_state == STATE_NO_ICU_HOSPITALIZATION) UpdateStateNoICUHospitalization();
            else if (m_stateData.m_state == STATE_FINDING_BED) UpdateStateFindingBed();
            else if (m_stateData.m_state == STATE_WAITING_FOR_TRANSPORT) UpdateStateWaitingForTransport();
            else if (m_stateData.m_state == STATE_WAITING_FOR_TRANSPORT_AWAY) UpdateStateWaitingForTransportAway();
            else if (m_stateData.m_state == STATE_TRANSPORTED_AWAY) UpdateStateTransporedAway();
            else if (m_stateData.m_state == STATE_TRANSPORTING) UpdateStateBeingTransported();
            else if (m_stateData.m_state == STATE_CHECK_NEW_DEFIBRILATION_STAFF) CheckNewDefibrilationStaff();
            else if (m_stateData.m_state == STATE_PATIENT_CARE_IDLE) UpdateStateAnimationIdle();
            else if (m_stateData.m_state == STATE_PATIENT_CARE_OUT) UpdateStateAnimationOut();

            else if (m_stateData.m_state == STATE_START_DEFIBRILATION) UpdateStateStartDefibrilation();
            else if (m_stateData.m_state == STATE_DOCTOR_GOING_FOR_DEFIBRILATOR) UpdateStateDoctorGoingForDefibrilator();
            else if (m_stateData.m_state == STATE_DOCTOR_TAKING_DEFIBRILATOR) UpdateStateDoctorTakingDefibrilator();
            else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_USE_DEFIBRILATOR) UpdateStateDoctorGoingToUsegDefibrilator();
            else if (m_stateData.m_state == STATE_DOCTOR_READY_WITH_DEFIBRILATOR) UpdateStateDoctorReadyWithDefibrilator();
            else if (m_stateData.m_state == STATE_DOCTOR_USING_DEFIBRILATOR) UpdateStateDoctorUsingDefibrilator();
            else if (m_stateData.m_state == STATE_NURSE_BREATHING_IN) UpdateStateNurseBreathingIn();
            else if (m_stateData.m_state == STATE_NURSE_BREATHING_OUT) UpdateStateNurseBreathingOut();


        }

        /// <summary>
        /// Marks the patient as finished at reception and picks the one- or two-employee start,
        /// depending on whether a second employee entity is present. A collapse statistic is
        /// counted only for patients not already hospitalized.
        /// </summary>
        public override void Activate()
        {
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_finishedAtReception = true;
            // The count is checked first so index 1 is read only when the list has two entries. A
            // second slot that exists but holds no entity still falls back to the single-employee
            // start.
            if (m_stateData.m_procedureScene.m_indistinctEmployees.Count >= 2)
            {
                if (m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity() != null)
                {
                    // Recorded before TwoEmployeeStart so that CheckPatient, ReleaseEmployees and
                    // UpdateStateAnimationIdle later treat slot 1 as part of the team.
                    SetParam(PARAM_TWO_EMPLOYEES, 1);
                    TwoEmployeeStart();
                }
                else
                {
                    OneEmployeeStart();
                }
            }
            else
            {
                OneEmployeeStart();
            }
            // A patient who was already hospitalized when collapsing is not counted in
            // STAT_COLLAPSED.
            if (!m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized()) {
             PlayerStatistics.Instance.IncrementStatistic("STAT_COLLAPSED", 1);
                }
        }

        /// <summary>
        /// Takes over the scene's nurse, halts it and shows a short answer bubble. Slot 0 is then
        /// taken over and sent running to the patient, and survival is decided now if slot 0 is an
        /// anesthesiologist.
        /// </summary>
        void OneEmployeeStart()
        {
            // The walk is interrupted and stopped right after the override, so the nurse stops
            // heading for its previous goal.
            SendMessage(m_stateData.m_procedureScene.m_nurses[0], new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            m_stateData.m_procedureScene.m_nurses[0].GetEntity().GetComponent<WalkComponent>().Interrupt();
            m_stateData.m_procedureScene.m_nurses[0].GetEntity().GetComponent<WalkComponent>().Stop();
            m_stateData.m_procedureScene.m_nurses[0].GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_ANSWER", 3);

            SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[0], new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            BehaviorPatient patientBehavior = patientEntity.GetComponent<BehaviorPatient>();

            // If the patient sits on their own hospitalization bed, the employee goes to the bed's
            // right side. Otherwise the patient lies where they fell and the employee goes to the
            // COLLAPSED_LEFT position. The destination floor is always the patient's floor.
            TileObject bed = patientEntity.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
            if (bed != null && patientEntity.GetComponent<WalkComponent>().IsSittingOn(bed))
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(patientBehavior.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
            }
            else
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(patientBehavior.GetLyingInteractionPosition(LyingInteractionPositions.COLLAPSED_LEFT), m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
            }

            //Check if there is an assigned anestheziologist
            CheckAnestheziologist(false);

            // UpdateStateEmployeeGoingToPatient completes the arrival once slot 0 stops walking.
            SwitchState(STATE_EMPLOYEE_GOING_TO_PATIENT);
        }
        /// <summary>
        /// Works like OneEmployeeStart but takes over both slots and stores the patient's bed in
        /// equipment slot 0. The pair goes to opposite bed sides, or to the collapsed-left and head
        /// positions on the floor, and resuscitation is flagged so defibrillation follows.
        /// </summary>
        void TwoEmployeeStart()
        {
            SendMessage(m_stateData.m_procedureScene.m_nurses[0], new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            m_stateData.m_procedureScene.m_nurses[0].GetEntity().GetComponent<WalkComponent>().Interrupt();
            m_stateData.m_procedureScene.m_nurses[0].GetEntity().GetComponent<WalkComponent>().Stop();
            m_stateData.m_procedureScene.m_nurses[0].GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_ANSWER", 3);

            SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[0], new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[1], new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            BehaviorPatient patientBehavior = patientEntity.GetComponent<BehaviorPatient>();

            // The bed is stored in the BED slot here, and GetEquipment(0) below reads it back for
            // the sitting check.
            m_stateData.m_procedureScene.m_equipment[0] = patientEntity.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
            if (m_stateData.m_procedureScene.m_equipment[0] !=null && patientEntity.GetComponent<WalkComponent>().IsSittingOn(GetEquipment(0)))
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(patientBehavior.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
                m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<WalkComponent>().SetDestination(patientBehavior.GetLyingInteractionPosition(LyingInteractionPositions.LEFT), m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
            }
            else
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(patientBehavior.GetLyingInteractionPosition(LyingInteractionPositions.COLLAPSED_LEFT), m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
                m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<WalkComponent>().SetDestination(patientBehavior.GetLyingInteractionPosition(LyingInteractionPositions.HEAD), m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
            }
            // Only this start sets resuscitation, so a single employee never enters the
            // defibrillation states.
            SetParam(PARAM_RESUSCITATION, 1);

            //Check if there is an assigned anestheziologist
            CheckAnestheziologist(false);

            // UpdateStateTwoEmployeesGoingToPatient waits for both slots to arrive.
            SwitchState(STATE_TWO_EMPLOYEES_GOING_TO_PATIENT);

        }

        /// <summary>
        /// Polls slot 0's walk. Once it stops, the employee faces the patient and queues the
        /// procedure's entry clip and looping idle clip: the sitting set on the bed, the lying set
        /// on the floor. CheckPatient then chooses the next state, and every CheckPatient branch
        /// reachable from here switches state.
        /// </summary>
        void UpdateStateEmployeeGoingToPatient()
        {
            Entity employee = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
            if (!employee.GetComponent<WalkComponent>().IsBusy())
            {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                BehaviorPatient patientBehavior = patientEntity.GetComponent<BehaviorPatient>();
                TileObject bed = patientEntity.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
                if (bed != null && patientEntity.GetComponent<WalkComponent>().IsSittingOn(bed))
                {
                    employee.GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                    employee.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameIn, false, true);
                    employee.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameIdle, true, false);
                }
                else
                {
                    employee.GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositions.COLLAPSED_LEFT));
                    employee.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupLying.AnimationNameIn, false, true);
                    employee.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupLying.AnimationNameIdle, true, false);
                }
                // The urgent statement plays after the clips are queued, once per arrival.
                employee.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT_URGENT");
                CheckPatient();
            }
        }
        /// <summary>
        /// Each employee gets its arrival animation at most once, guarded by its CHECK flag, as
        /// soon as that employee stops walking; the two may arrive on different ticks. When neither
        /// is walking, both flags are cleared and CheckPatient picks the next state.
        /// </summary>
        void UpdateStateTwoEmployeesGoingToPatient()
        {
            Entity employeeOne = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
            Entity employeeTwo = m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity();
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            BehaviorPatient patientBehavior = patientEntity.GetComponent<BehaviorPatient>();

            if (!employeeOne.GetComponent<WalkComponent>().IsBusy() && GetParam(PARAM_EMPLOYEE_ONE_CHECK) < 1)
            {
                SetParam(PARAM_EMPLOYEE_ONE_CHECK, 1);
                TileObject bed = patientEntity.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
                if (bed != null && patientEntity.GetComponent<WalkComponent>().IsSittingOn(bed))
                {
                    employeeOne.GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                    employeeOne.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                    employeeOne.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                }
                else
                {
                    // On the floor, slot 0 faces the patient from whatever tile it actually
                    // reached and plays chest compressions, while slot 1 plays the support clip.
                    employeeOne.GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetFacingLyingInteractionOrientation(employeeOne.GetComponent<WalkComponent>().GetCurrentTile()));
                    employeeOne.GetComponent<AnimModelComponent>().QueueAnimation("chest_compressions_in", false, true);
                    employeeOne.GetComponent<AnimModelComponent>().QueueAnimation("chest_compressions_idle", true, false);
                }
                employeeOne.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT_URGENT");
            }
            if (!employeeTwo.GetComponent<WalkComponent>().IsBusy() && GetParam(PARAM_EMPLOYEE_TWO_CHECK) < 1)
            {
                SetParam(PARAM_EMPLOYEE_TWO_CHECK, 1);
                TileObject bed = patientEntity.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
                if (bed != null && patientEntity.GetComponent<WalkComponent>().IsSittingOn(bed))
                {
                    employeeTwo.GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositions.LEFT));
                    employeeTwo.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                    employeeTwo.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                }
                else
                {
                    employeeTwo.GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetFacingLyingInteractionOrientation(employeeTwo.GetComponent<WalkComponent>().GetCurrentTile()));
                    employeeTwo.GetComponent<AnimModelComponent>().QueueAnimation("collapse_support_in", false, true);
                    employeeTwo.GetComponent<AnimModelComponent>().QueueAnimation("collapse_support_idle", true, false);
                }
                employeeTwo.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT_URGENT");
            }
            // If both employees arrive on the same tick, both animation blocks above run first and
            // this block follows in that same tick.
            if (!employeeOne.GetComponent<WalkComponent>().IsBusy() && !employeeTwo.GetComponent<WalkComponent>().IsBusy())
            {
                // The flags are reset so GetNewDefibrilationStaff can reuse them for recruited
                // staff. Every CheckPatient branch reachable from this state switches state, so
                // the flags are not read here again.
                SetParam(PARAM_EMPLOYEE_ONE_CHECK, 0);
                SetParam(PARAM_EMPLOYEE_TWO_CHECK, 0);
                CheckPatient();
            }
        }
        /// <summary>
        /// Goes to the ambulance wait as soon as the patient is sent away or home, and forces a
        /// send-away with a notice after half an in-game hour. Otherwise it reruns CheckPatient
        /// each tick, which can still move on to a bed search or care once a hospitalization
        /// becomes available. CheckPatient skips its notice while in this state, so the notice is
        /// not repeated.
        /// </summary>
        public void UpdateStateNoHospitalization()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            if (patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentAway || patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentHome)
            {
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
            }
            else
            {
                // Half an in-game hour converted to real seconds; the bed, transport and staff
                // waits use the same limit.
                if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
                {
                    patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
                    NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_COLLAPSE_TAKEN_AWAY", StringTable.GetInstance().GetLocalizedText(GetHospitalizationBasedOnHazard()), 0);
                    SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                }
                else
                {
                    CheckPatient();
                }
            }

        }
        /// <summary>
        /// Works like UpdateStateNoHospitalization, but instead of CheckPatient it retries
        /// SetIcuHospitalization each tick and goes to FINDING_BED once ICU can be set. It is
        /// entered only at the end of defibrillation in UpdateStateDoctorTakingDefibrilator.
        /// </summary>
        public void UpdateStateNoICUHospitalization()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            if (patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentAway || patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentHome)
            {
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
            }
            else
            {
                if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
                {
                    patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
                    NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_COLLAPSE_TAKEN_AWAY", StringTable.GetInstance().GetLocalizedText(GetHospitalizationBasedOnHazard()), 0);
                    SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                }
                else
                {
                    if (SetIcuHospitalization())
                    {
                        SwitchState(STATE_FINDING_BED);
                    }
                }
            }

        }
        /// <summary>
        /// Decides what follows once staff stand at the patient. On the own bed: an ICU patient
        /// gets defibrillation or a short care animation, a ward patient with a two-employee team
        /// is resuscitated in place, and otherwise a hospitalization is set for care in place or
        /// the no-hospitalization wait begins. Off the bed: with a hospitalization the patient is
        /// started as collapsed and a bed is searched; without one, a wrong department still
        /// triggers a bed search, and the right department leads to the no-hospitalization wait.
        /// </summary>
        void CheckPatient()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            TileObject bed = patientEntity.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
            if (bed != null && patientEntity.GetComponent<WalkComponent>().IsSittingOn(bed))
            {
                //Check if Patient is in ICU
                if (patientEntity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
                {
                    // The nurse taken over in Activate is let go before the ICU branch continues,
                    // since the patient already sits on their own bed under ICU hospitalization.
                    ReleaseStretcherNurse();

                    // On failure, the notice names ICU and is posted only when the script is not
                    // already in the no-hospitalization state.
                    if (!SetHospitalizationForPatient())
                    {
                        if (m_stateData.m_state != STATE_NO_HOSPITALIZATION)
                        {
                            NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_NO_HOSPITALIZATION_COLLAPSE", StringTable.GetInstance().GetLocalizedText("TRT_HOSPITALIZATION_ICU"), 0);
                            SwitchState(STATE_NO_HOSPITALIZATION);
                        }
                    }
                    else
                    {

                        // Records that the patient is already in ICU so PlanNextTreatments does
                        // not search for another ICU bed.
                        SetParam(PARAM_IS_IN_ICU, 1);
                        // Resuscitation comes only from the two-employee start; a single employee
                        // just plays the care animation.
                        if (GetParam(PARAM_RESUSCITATION) > 0)
                        {
                            PlanNextTreatments();
                        }
                        else
                        {
                            SwitchState(STATE_PATIENT_CARE_IDLE);
                        }
                    }
                }
                // Patient is in ward
                else if (GetParam(PARAM_TWO_EMPLOYEES) > 0)
                {
                    // A two-employee team on a non-ICU bed resuscitates the patient where they
                    // lie, without a bed search.
                    SetParam(PARAM_RESUSCITATION_IN_WARD, 1);
                    PlanNextTreatments();
                }
                else if (SetHospitalizationForPatient())
                {
                    SwitchState(STATE_PATIENT_CARE_IDLE);
                }
                else if (m_stateData.m_state != STATE_NO_HOSPITALIZATION)
                {
                    NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_NO_HOSPITALIZATION_COLLAPSE", StringTable.GetInstance().GetLocalizedText(GetHospitalizationBasedOnHazard()), 0);
                    SwitchState(STATE_NO_HOSPITALIZATION);
                }
            }
            else if (!SetHospitalizationForPatient())
            {
                // Even without a hospitalization, a patient outside the department they belong to
                // is sent to the bed search, where FindBed picks that department again.
                if (!IsOnCorrectDepartment())
                {
                    SwitchState(STATE_FINDING_BED);
                }
                else if (m_stateData.m_state != STATE_NO_HOSPITALIZATION)
                {
                    NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_NO_HOSPITALIZATION_COLLAPSE", StringTable.GetInstance().GetLocalizedText(GetHospitalizationBasedOnHazard()), 0);
                    SwitchState(STATE_NO_HOSPITALIZATION);
                }
            }
            else
            {
                // A two-employee team that found the patient off the bed is replaced by recruited
                // staff after transport, so PlanNextTreatments will wait in
                // CHECK_NEW_DEFIBRILATION_STAFF.
                if (GetParam(PARAM_TWO_EMPLOYEES) > 0)
                {
                    SetParam(PARAM_RESUSCITATION_STAFF, 1);
                }
                // StartAsCollapsed is reached only after SetHospitalizationForPatient succeeded.
                patientEntity.GetComponent<HospitalizationComponent>().StartAsCollapsed();
                SwitchState(STATE_FINDING_BED);
            }
        }
        /// <summary>
        /// Searches every tick for a bed for the needed hospitalization, until one is found, the
        /// patient is sent away, or half an in-game hour passes. On success the bed is claimed, ICU
        /// or trauma stabilization flags are set, the hospitalization moves to that bed and the
        /// stretcher wait begins.
        /// </summary>
        void UpdateStateFindingBed()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            if (patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentAway || patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentHome)
            {
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }
            GameDBTreatment treatmentNeeded = GetHospitalizationBasedOnHazard();
            // A diagnosed patient who is already hospitalized keeps the current treatment when its
            // level is at least the hazard-based one. For example, a current level of 3 against a
            // needed level of 2 keeps the current treatment.
            if (patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized()
                && patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null
                && patientEntity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment().Procedure.HospitalizationLevel >= treatmentNeeded.Procedure.HospitalizationLevel)
            {
                treatmentNeeded = patientEntity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment();
            }
            // SURGERY_OFFSET_HEAD serves as an in-game hour threshold for the one-time long-wait
            // notice.
            if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(SURGERY_OFFSET_HEAD) && GetParam(PARAM_LONG_WAIT_REPORTED) < 1)
            {
                NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_LONG_WAIT_COLLAPSE", StringTable.GetInstance().GetLocalizedText(treatmentNeeded.DatabaseID.ToString()), 0);
                SetParam(PARAM_LONG_WAIT_REPORTED, 1);
            }
            // The timeout is checked before the ICU availability gate and the bed search, so an
            // unavailable ICU cannot hold the patient past half an in-game hour.
            if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
            {
                patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
                NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_COLLAPSE_TAKEN_AWAY", StringTable.GetInstance().GetLocalizedText(treatmentNeeded.DatabaseID.ToString()), 0);
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }
            if (treatmentNeeded == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
            {
                // For ICU, the search returns without a bed while ICU treatment is neither
                // available nor already held by the patient.
                if (patientEntity.GetComponent<ProcedureComponent>().m_treatmentAvailability[treatmentNeeded] != ProcedureSceneAvailability.ALREADY_HOSPITALIZED && !ProcedureScene.IsProcedureAvailable(patientEntity.GetComponent<ProcedureComponent>().m_treatmentAvailability[treatmentNeeded]))
                {
                    return;
                }
            }

            TileObject bed = FindBed(treatmentNeeded);
            if (bed != null)
            {
                bed.Owner = patientEntity;
                // ICU and trauma beds cancel any pending interview and set the matching
                // stabilization flag. Only ICU also sets PARAM_SENT_TO_ICU, which
                // UpdateStateBeingTransported reads after arrival.
                if (treatmentNeeded == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") || treatmentNeeded == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
                {
                    patientEntity.GetComponent<ProcedureComponent>().CancelInterview();
                }
                if (treatmentNeeded == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
                {
                    patientEntity.GetComponent<HospitalizationComponent>().m_state.m_icuStabilization = true;
                    SetParam(PARAM_SENT_TO_ICU, 1);
                }
                if (treatmentNeeded == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
                {
                    patientEntity.GetComponent<HospitalizationComponent>().m_state.m_traumaStabilization = true;
                }
                // The watching nurse is cleared only if it is this procedure's nurse; another
                // nurse's watch is left in place.
                if (patientEntity.GetComponent<BehaviorPatient>().m_state.m_watchingNurse == m_stateData.m_procedureScene.m_nurses[0])
                {
                    patientEntity.GetComponent<BehaviorPatient>().m_state.m_watchingNurse = null;
                }

                // StabilizationCheck runs after the flags are set and before SwitchBed. The bed is
                // also kept in the BED slot for UpdateStateWaitingForTransport and
                // GetNewDefibrilationStaff.
                patientEntity.GetComponent<HospitalizationComponent>().StabilizationCheck();
                m_stateData.m_procedureScene.m_equipment[BED] = bed;
                patientEntity.GetComponent<HospitalizationComponent>().SwitchBed(bed);
                // Cleared so the transport wait can post its own long-wait notice.
                SetParam(PARAM_LONG_WAIT_REPORTED, 0);
                SwitchState(STATE_WAITING_FOR_TRANSPORT);
            }
        }
        /// <summary>
        /// Chooses a department for the treatment and makes sure the patient holds a
        /// hospitalization. It then returns the free object tagged transport_point closest to the
        /// patient, from the first room (of the treatment's first required room type in that
        /// department) that has one, or null. It may also change the patient's department, reserve
        /// a doctor, start a hospitalization and leave m_room set to the last room tried.
        /// </summary>
        TileObject FindBed(GameDBTreatment treatment)
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalkComponent = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>();
            GameDBTreatment traumaTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA");
            GameDBTreatment observationTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");
            GameDBTreatment icuTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU");
            // Only the first required room type is used.
            GameDBRoomType roomType = treatment.Procedure.RequiredRoomTypes[0].Entry;
            Department patientDepartment = patientEntity.GetComponent<BehaviorPatient>().GetDepartment();
            Department originalDepartment = MapScriptInterface.Instance.GetDepartmentOfType(patientEntity.GetComponent<BehaviorPatient>().BelongsToDepartment());
            // A patient currently outside the department they belong to is searched in that
            // department. Trauma and observation then override this with the emergency department,
            // and ICU with the ICU department.
            if (originalDepartment != null && patientEntity.GetComponent<BehaviorPatient>().GetDepartment() != MapScriptInterface.Instance.GetDepartmentOfType(patientEntity.GetComponent<BehaviorPatient>().BelongsToDepartment()))
            {
                patientDepartment = originalDepartment;
            }
            if (treatment == traumaTreatment || treatment == observationTreatment)
            {
                patientDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
            }
            else if (treatment == icuTreatment)
            {
                patientDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
            }

            // Runs only on an actual department change. The patient is moved, a doctor is reserved
            // anew (ReserveDoctor reads the patient's m_department), m_room gets a valid room
            // there, and the hospitalization is set again and planned first.
            if (patientDepartment != null && patientDepartment != patientEntity.GetComponent<BehaviorPatient>().GetDepartment())
            {
                patientEntity.Log("Department changed to " + patientDepartment.GetDepartmentType().DatabaseID);
                patientEntity.GetComponent<BehaviorPatient>().ChangeDepartment(patientDepartment, false);
                ReserveDoctor();
                m_stateData.m_procedureScene.m_room = MapScriptInterface.Instance.FindValidRoomWithType(roomType, patientEntity.GetComponent<BehaviorPatient>().GetDepartment());

                SetHospitalizationForPatient();
                patientEntity.GetComponent<ProcedureComponent>().ForcePlannedHospitalizationToFront();
            }
            // If the patient is still not hospitalized, a hazard-based hospitalization is tried,
            // with StartAsCollapsed as the fallback; either way the planned hospitalization moves
            // to the front.
            if (!patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                if (!SetHospitalizationForPatient())
                {
                    patientEntity.GetComponent<HospitalizationComponent>().StartAsCollapsed();
                }
                patientEntity.GetComponent<ProcedureComponent>().ForcePlannedHospitalizationToFront();
            }
            // No bed is searched without a hospitalization, and the calling state simply retries
            // next tick.
            if (!patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                return null;
            }

            // Rooms are tried in list order, and the first room that yields a free transport point
            // wins, even if a later room has a closer one.
            List<Room> roomsWithTreatmentTypes = MapScriptInterface.Instance.FindValidRoomsWithType(roomType, patientDepartment);
            foreach (Room room in roomsWithTreatmentTypes)
            {
                m_stateData.m_procedureScene.m_room = room;
                if (m_stateData.m_procedureScene.m_room != null)
                {
                    // The search starts at the patient's current tile with STAFF access, and the
                    // patient entity is passed as both requester arguments.
                    TileObject bed = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(patientEntity, patientEntity, patientWalkComponent.GetCurrentTile(), m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "transport_point" }, AccessRights.STAFF, true);
                    if (bed != null)
                    {
                        return bed;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Waits for a stretcher transport to the bed found by UpdateStateFindingBed, under the
        /// same send-away and long-wait rules. Once the patient's StretcherComponent accepts the
        /// destination with the scene's nurse, a doctor is reserved, the patient is overridden by
        /// hospitalization and the state becomes TRANSPORTING.
        /// </summary>
        void UpdateStateWaitingForTransport()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            if (patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentAway || patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentHome)
            {
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }
            TileObject bed = GetEquipment(BED);
            if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(SURGERY_OFFSET_HEAD) && GetParam(PARAM_LONG_WAIT_REPORTED) < 1)
            {
                NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_LONG_WAIT_FOR_TRANSPORT");
                SetParam(PARAM_LONG_WAIT_REPORTED, 1);
            }

            if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
            {
                patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
                NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_COLLAPSE_TAKEN_AWAY");
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }
            // BED is slot 0, so both null checks test the same slot. SetDestination is evaluated
            // last and retried every tick while it returns false; CheckLyingstate makes trauma
            // patients travel covered.
            if (bed != null && m_stateData.m_procedureScene.m_equipment[0] != null && patientEntity.GetComponent<StretcherComponent>().SetDestination(bed, CheckLyingstate(), StretcherUse.RETURN_STRETCHER, BedReservation.FREE_BED, GetNurse(0), MovementType.RUNNING))
            {
                // The doctor is reserved only once transport actually starts, replacing any doctor
                // held before.
                ReserveDoctor();
                patientEntity.GetComponent<BehaviorPatient>().m_state.m_patientState = PatientState.OverriddenByHospitalization;
                SwitchState(STATE_TRANSPORTING);
            }
        }
        /// <summary>
        /// Hands the patient to a free external ambulance; when none is free it retries next tick.
        /// </summary>
        void UpdateStateWaitingForTransportAway()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            Ambulance ambulance = AmbulanceManager.Instance.GetFreeExternalAmbulance();
            if (ambulance != null)
            {
                ambulance.m_state.m_patient = patientEntity;
                SwitchState(STATE_TRANSPORTED_AWAY);
            }
        }
        /// <summary>
        /// Repeats the ambulance lookup while in TRANSPORTED_AWAY. The script leaves this state
        /// through the stretcher message in ReceiveMessage or through the death check in
        /// ScriptUpdate.
        /// </summary>
        void UpdateStateTransporedAway()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            Ambulance ambulance = AmbulanceManager.Instance.GetFreeExternalAmbulance();
            if (ambulance != null)
            {
                ambulance.m_state.m_patient = patientEntity;
                SwitchState(STATE_TRANSPORTED_AWAY);
            }
        }
        /// <summary>
        /// Runs during the stretcher trip. When new staff are needed, recruiting runs every tick so
        /// staff can head for the bed while the patient travels. Once the stretcher is idle, the
        /// nurse is released, a patient not set to survive has death triggered, monitoring starts,
        /// and the next step depends on why the patient was moved.
        /// </summary>
        public void UpdateStateBeingTransported()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            if (GetParam(PARAM_SEARCH_NEW_STAFF) > 0)
            {
                GetNewDefibrilationStaff();

            }
            if (patientEntity.GetComponent<StretcherComponent>().m_state.m_stretcherState == StretcherComponentState.Idle)
            {
                // The nurse who pushed the stretcher is released on arrival, unless it is still
                // returning the stretcher.
                ReleaseStretcherNurse();
                // Processing continues after TriggerDeath with monitoring and the next step.
                if (!patientEntity.GetComponent<BehaviorPatient>().m_state.m_willSurviveCollapse)
                {
                    patientEntity.GetComponent<BehaviorPatient>().TriggerDeath();
                }
                patientEntity.GetComponent<HospitalizationComponent>().GetMonitored();
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_oustideRoom = false;

                // After an in-ward or ICU move, the procedure ends unless recruited staff are
                // pending, in which case PlanNextTreatments queues defibrillation. Any other
                // arrival is always replanned.
                if (GetParam(PARAM_RESUSCITATION_IN_WARD) > 0 || GetParam(PARAM_SENT_TO_ICU) > 0)
                {
                    if (GetParam(PARAM_SEARCH_NEW_STAFF) > 0)
                    {
                        PlanNextTreatments();
                    }
                    else
                    {
                        ProcedureFinished();
                    }
                }
                else
                {
                    PlanNextTreatments();
                }

            }
        }
        /// <summary>
        /// Holds the care animation for just over three seconds. It then queues the sitting
        /// out-clip for slot 0, and also for slot 1 when there are two employees.
        /// </summary>
        public void UpdateStateAnimationIdle()
        {
            // 3 is compared with m_timeInState, so it counts real seconds.
            if (m_stateData.m_timeInState > 3)
            {
                Entity employeeOne = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();

                employeeOne.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameOut, false, true);
                if (GetParam(PARAM_TWO_EMPLOYEES) > 0)
                {
                    Entity employeeTwo = m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity();

                    employeeTwo.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameOut, false, true);
                }
                SwitchState(STATE_PATIENT_CARE_OUT);
            }
        }
        /// <summary>
        /// Once slot 0's animation is idle, compares the room type the hazard-based hospitalization
        /// needs with the type of the room the patient is in. A mismatch starts a bed search; a
        /// match replans.
        /// </summary>
        public void UpdateStateAnimationOut()
        {

            Entity employeeOne = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();

            if (employeeOne.GetComponent<AnimModelComponent>().IsIdle())
            {
                GameDBTreatment treatmentNeeded = GetHospitalizationBasedOnHazard();
                Room patientRoom = MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>());
                // Only the first required room type is compared.
                if (treatmentNeeded.Procedure.RequiredRoomTypes[0].Entry != patientRoom.m_roomPersistentData.m_roomType.Entry)
                {
                    SwitchState(STATE_FINDING_BED);
                }
                else
                {
                    PlanNextTreatments();
                }
            }
        }
        /// <summary>
        /// With resuscitation flagged, defibrillation is put first in the patient's planned
        /// treatments, made the treatment of the patient's current procedure script and started.
        /// The state then moves to the recruited-staff check or to an immediate start. Without
        /// resuscitation, an ICU-hospitalized patient not yet in ICU gets a bed search and everyone
        /// else finishes.
        /// </summary>
        void PlanNextTreatments()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            if (GetParam(PARAM_RESUSCITATION) > 0)
            {
                GameDBTreatment defibTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_DEFIBRILLATION");
                // Inserting at index 0 makes defibrillation the treatment SwitchToNextTreatment
                // takes next.
                patientEntity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatments.Insert(0, defibTreatment);
                patientEntity.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity().m_stateData.m_treatment = defibTreatment;
                patientEntity.GetComponent<ProcedureComponent>().SwitchToNextTreatment();
                if (GetParam(PARAM_RESUSCITATION_STAFF) > 0)
                {
                    SwitchState(STATE_CHECK_NEW_DEFIBRILATION_STAFF);
                }
                else
                {
                    SwitchState(STATE_START_DEFIBRILATION);
                }
            }
            else
            {
                if (patientEntity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU")
                    && GetParam(PARAM_IS_IN_ICU) < 1)
                {
                    SwitchState(STATE_FINDING_BED);
                }
                else
                {
                    ProcedureFinished();
                }
            }
        }

        /// <summary>
        /// Maps the worst known symptom hazard and the diagnosis to a hospitalization. High gives
        /// ICU when diagnosed and trauma otherwise, Medium gives high priority or trauma, and
        /// anything lower gives normal or observation. For example, an undiagnosed Medium patient
        /// needs TRT_HOSPITALIZATION_TRAUMA.
        /// </summary>
        GameDBTreatment GetHospitalizationBasedOnHazard()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            GameDBTreatment treatmentNeeded;
            if (patientEntity.GetComponent<BehaviorPatient>().GetWorstKnownHazard() == SymptomHazard.High)
            {
                treatmentNeeded = patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null ? Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") : Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA");
            }
            else if (patientEntity.GetComponent<BehaviorPatient>().GetWorstKnownHazard() == SymptomHazard.Medium)
            {
                treatmentNeeded = patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null ? Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY") : Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA");
            }
            else
            {
                treatmentNeeded = patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null ? Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL") : Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");
            }
            // GetAllTreatmentsForMedicalCondition runs on every call, before callers such as
            // SetHospitalizationForPatient read m_treatmentAvailability.
            patientEntity.GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, true);
            return treatmentNeeded;
        }
        /// <summary>
        /// Makes the patient hold a hospitalization matching the hazard and returns whether they
        /// do. An existing ICU hospitalization is kept untouched, and an identical treatment only
        /// has its timer restarted. Trauma and observation are applied without an availability
        /// check, and any other treatment only if m_treatmentAvailability lists it as available.
        /// Every applied case sets elapsed time to zero and the prescribed time to the treatment's
        /// DurationHours.
        /// </summary>
        bool SetHospitalizationForPatient()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            GameDBTreatment treatmentNeeded = GetHospitalizationBasedOnHazard();

            // An existing ICU hospitalization is never replaced, even if the hazard now calls for
            // less.
            if (patientEntity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
            {
                return true;
            }

            // Example: a diagnosed Medium patient already under high-priority hospitalization
            // returns here with elapsed time reset to 0.
            if (treatmentNeeded == patientEntity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment())
            {
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0;
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime = treatmentNeeded.DurationHours;
                return true;

            }
            else if (treatmentNeeded == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA")
               && patientEntity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
            {
                patientEntity.GetComponent<HospitalizationComponent>().SetHospitalized(treatmentNeeded, null);
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0;
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime = treatmentNeeded.DurationHours;
                return true;
            }
            else if (treatmentNeeded == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION")
                && patientEntity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION"))
            {
                patientEntity.GetComponent<HospitalizationComponent>().SetHospitalized(treatmentNeeded, null);
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0;
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime = treatmentNeeded.DurationHours;
                return true;
            }
            else if (patientEntity.GetComponent<ProcedureComponent>().m_treatmentAvailability.ContainsKey(treatmentNeeded) && ProcedureScene.IsProcedureAvailable(patientEntity.GetComponent<ProcedureComponent>().m_treatmentAvailability[treatmentNeeded]))
            {
                // Example: a diagnosed High patient needs ICU. If ICU is listed as available it is
                // set here; otherwise false is returned, and callers fall back to the
                // no-hospitalization or bed-search paths.
                patientEntity.GetComponent<HospitalizationComponent>().SetHospitalized(treatmentNeeded, null);
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0;
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime = treatmentNeeded.DurationHours;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calls GetAllTreatmentsForMedicalCondition, then sets ICU hospitalization only if ICU is
        /// listed as available. On success it resets elapsed time and prescribes ICU's
        /// DurationHours; otherwise it returns false and changes nothing.
        /// </summary>
        bool SetIcuHospitalization()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            GameDBTreatment treatmentNeeded = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU");
            patientEntity.GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, true);
            // ContainsKey guards the lookup, so a treatment missing from m_treatmentAvailability
            // counts as unavailable.
            if (patientEntity.GetComponent<ProcedureComponent>().m_treatmentAvailability.ContainsKey(treatmentNeeded) && ProcedureScene.IsProcedureAvailable(patientEntity.GetComponent<ProcedureComponent>().m_treatmentAvailability[treatmentNeeded]))
            {
                patientEntity.GetComponent<HospitalizationComponent>().SetHospitalized(treatmentNeeded, null);
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0;
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime = treatmentNeeded.DurationHours;
                return true;
            }
            return false;
        }



        /// <summary>
        /// Replaces the patient's doctor. The current doctor's CurrentPatient link is cleared
        /// first. Then a doctor assigned to an on-call room in the patient's department is looked
        /// up, first with the boolean argument true and, if none is found, with false, so the
        /// patient may end up with no doctor.
        /// </summary>
        void ReserveDoctor()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            // Finding optimal special doctor
            if (patient.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
            {
                patient.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
                patient.GetComponent<BehaviorPatient>().m_state.m_doctor = null;
            }
            patient.GetComponent<BehaviorPatient>().m_state.m_doctor = MapScriptInterface.Instance.FindDoctorAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), patient, true, patient.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), null, 0);
            if (patient.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
            {
                patient.GetComponent<BehaviorPatient>().m_state.m_doctor = MapScriptInterface.Instance.FindDoctorAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), patient, false, patient.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), null, 0);
            }
        }

        /// <summary>
        /// Only IDLE counts as idle; every waiting state counts as busy.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// Handles the stretcher hand-off. During a hospital transport, the collapse tiles are
        /// freed (unless resuscitation stays in the ward) and the team is released. During an
        /// ambulance hand-off, the same happens, the nurse is released, the bed's owner is cleared
        /// on every part of its composite object, the hospitalization is marked TransportedAway and
        /// the script goes idle.
        /// </summary>
        public override void ReceiveMessage(Message message)
        {
            if (message.m_messageID == Messages.STRETCHER_MOVE_TO_STRETCHER)
            {
                if (m_stateData.m_state == STATE_TRANSPORTING)
                {
                    if (GetParam(PARAM_RESUSCITATION_IN_WARD) < 1)
                    {
                        FreeCollapsedTiles();
                    }
                    ReleaseEmployees();
                }
                if (m_stateData.m_state == STATE_TRANSPORTED_AWAY)
                {
                    Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                    if (GetParam(PARAM_RESUSCITATION_IN_WARD) < 1)
                    {
                        FreeCollapsedTiles();
                    }
                    ReleaseEmployees();
                    ReleaseStretcherNurse();
                    // m_bed is tested before its entity's Owner is read; clearing goes through the
                    // composite parent so all parts of the bed are freed together.
                    if (patientEntity.GetComponent<HospitalizationComponent>().m_state.m_bed != null && patientEntity.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity().Owner != null)
                    {
                        patientEntity.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity().m_state.m_compositeParent.GetEntity().SetOwnerToAllParts(null);
                    }
                    patientEntity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.TransportedAway;
                    SwitchState(STATE_IDLE);
                }
            }
        }

        /// <summary>
        /// Returns the team to normal work. Each occupied slot earns skill points, a doctor is told
        /// the procedure finished while anyone else has the override cancelled, and the slot is
        /// emptied; slot 1 is handled only for a two-employee team. Finally, a two-employee team
        /// outside ward resuscitation raises PARAM_SEARCH_NEW_STAFF.
        /// </summary>
        void ReleaseEmployees()
        {
            // A slot emptied by an earlier call is skipped, so repeated calls do not message or
            // reward the same employee twice.
            if (m_stateData.m_procedureScene.m_indistinctEmployees[0] != null)
            {
                CheckAndAddSkillPoints(0);
                if (m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<BehaviorDoctor>() != null)
                {
                    SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity(), new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                }
                else
                {
                    SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity(), new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                }
                m_stateData.m_procedureScene.m_indistinctEmployees[0] = null;
            }
            if (GetParam(PARAM_TWO_EMPLOYEES) > 0 && m_stateData.m_procedureScene.m_indistinctEmployees[1] != null)
            {
                CheckAndAddSkillPoints(1);
                if (m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<BehaviorDoctor>() != null)
                {
                    SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity(), new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                }
                else
                {
                    SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity(), new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                }
                m_stateData.m_procedureScene.m_indistinctEmployees[1] = null;
            }
            if (GetParam(PARAM_TWO_EMPLOYEES) > 0)
            {
                if (GetParam(PARAM_RESUSCITATION_IN_WARD) < 1)
                {
                    SetParam(PARAM_SEARCH_NEW_STAFF, 1);
                }
            }
        }
        /// <summary>
        /// Cancels the nurse's override unless it is returning the stretcher, then always clears
        /// the slot, so a second call has no effect.
        /// </summary>
        void ReleaseStretcherNurse()
        {
            // A nurse already returning the stretcher keeps its override.
            if (m_stateData.m_procedureScene.m_nurses[0] != null && GetNurse(0).GetComponent<BehaviorNurse>().m_state.m_nurseState != NurseState.OverridenReturningStretcher)
            {
                SendMessage(GetNurse(0), new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
            }

            m_stateData.m_procedureScene.m_nurses[0] = null;
        }
        /// <summary>
        /// Frees the 3x3 block of tiles centred on the patient's tile, on the patient's floor. For
        /// a patient at (10, 4) that is x 9 to 11 and y 3 to 5, nine tiles in all.
        /// </summary>
        void FreeCollapsedTiles()
        {
            Vector2i collapsedPatienTileIndex = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetCurrentTile();
            for (int indexLeftRight = -1; indexLeftRight <= 1; indexLeftRight++)
            {
                for (int indexUpDown = -1; indexUpDown <= 1; indexUpDown++)
                {
                    MapScriptInterface.Instance.FreeTile(new Vector2i(collapsedPatienTileIndex.m_x + indexLeftRight, collapsedPatienTileIndex.m_y + indexUpDown), m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex());
                }
            }
        }
        /// <summary>
        /// Grants 15 skill points to exactly one target: critical care if the employee has it, else
        /// acute medicine, else the main qualification.
        /// </summary>
        void CheckAndAddSkillPoints(int employeeIndex)
        {
            if (m_stateData.m_procedureScene.m_indistinctEmployees[employeeIndex].GetEntity().GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_CRITICAL_CARE"))
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[employeeIndex].GetEntity().GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_CRITICAL_CARE", 15);
            }
            else if (m_stateData.m_procedureScene.m_indistinctEmployees[employeeIndex].GetEntity().GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_ACUTE_MEDICINE"))
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[employeeIndex].GetEntity().GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ACUTE_MEDICINE", 15);
            }
            else
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[employeeIndex].GetEntity().GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(15);
            }
        }
        /// <summary>
        /// Recruits and places replacement staff; it is called every tick from
        /// UpdateStateBeingTransported and CheckNewDefibrilationStaff. Slot 0 is filled from a
        /// nurses station and sent to reserve the defibrillator closest to the patient's
        /// destination tile in m_room. Slot 1 is filled with an on-call doctor and sent to the
        /// chest side of the bed. Each gets one arrival step guarded by its CHECK flag, and once
        /// the patient is off the stretcher in this state the long-wait and half-hour rules apply.
        /// </summary>
        void GetNewDefibrilationStaff()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            BehaviorPatient patientBehavior = patientEntity.GetComponent<BehaviorPatient>();
            // ReserveNurseForDefibrilation succeeds only while slot 0 is empty, so FOUND is set
            // once and the CHECK flag is reset for this arrival.
            if (GetParam(PARAM_EMPLOYEE_ONE_FOUND) < 1 && ReserveNurseForDefibrilation())
            {
                SetParam(PARAM_EMPLOYEE_ONE_FOUND, 1);
                SetParam(PARAM_EMPLOYEE_ONE_CHECK, 0);


                SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity(), new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            }
            if (GetParam(PARAM_EMPLOYEE_ONE_FOUND) > 0 && GetEquipment(DEFIBRILATOR) == null)
            {
                // Searches in m_room, the room FindBed last assigned, near where the patient is
                // heading; it retries every tick until a device is found.
                TileObject defibrilatorFound = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patientEntity, this, patientEntity.GetComponent<WalkComponent>().GetDestinationTile(), m_stateData.m_procedureScene.m_room.GetEntity(), "defibrillator", AccessRights.STAFF, false);
                if (defibrilatorFound != null)
                {
                    m_stateData.m_procedureScene.m_equipment[DEFIBRILATOR] = defibrilatorFound;
                    m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(defibrilatorFound.GetDefaultUsePosition(), defibrilatorFound.GetFloorIndex(), MovementType.RUNNING);
                    m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<UseComponent>().ReserveObject(defibrilatorFound);
                }
                else if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2))
                {
                    // Resetting m_timeInState also restarts the clock that the long-wait and
                    // half-hour checks at the end of this method read.
                    m_stateData.m_timeInState = 0;
                    Debug.LogWarning("Colapsed patient " + patientEntity + "is waiting for defibrilator");
                }
            }
            if (GetParam(PARAM_EMPLOYEE_TWO_FOUND) < 1 && ReserveDoctorForDefibrilation())
            {
                SetParam(PARAM_EMPLOYEE_TWO_FOUND, 1);
                SetParam(PARAM_EMPLOYEE_TWO_CHECK, 0);
                SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity(), new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

                TileObject bed = GetEquipment(BED);


                // Uses the bed stored in the BED slot by UpdateStateFindingBed, at access point 0
                // with STABILIZATION_DISTANCE and the chest offset.
                m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<WalkComponent>().SetDestination(bed.GetAccessPosition(0, STABILIZATION_DISTANCE, STABILIZATION_OFFSET_CHEST), GetEquipment(BED).GetFloorIndex(), MovementType.RUNNING);

            }
            if (GetParam(PARAM_EMPLOYEE_ONE_FOUND) > 0)
            {
                // Slot 0 counts as arrived only after a defibrillator was reserved and the
                // employee has stopped walking; it then faces the device's orientation.
                if (GetEquipment(DEFIBRILATOR) != null && !m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().IsBusy() && GetParam(PARAM_EMPLOYEE_ONE_CHECK) < 1)
                {
                    SetParam(PARAM_EMPLOYEE_ONE_CHECK, 1);

                    m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.m_equipment[DEFIBRILATOR].GetEntity().Orientation);
                    m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }

            }
            if (GetParam(PARAM_EMPLOYEE_TWO_FOUND) > 0)
            {
                if (!m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<WalkComponent>().IsBusy() && GetParam(PARAM_EMPLOYEE_TWO_CHECK) < 1)
                {
                    SetParam(PARAM_EMPLOYEE_TWO_CHECK, 1);
                    TileObject bed = GetEquipment(BED);
                    m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<AnimModelComponent>().SetDirection(bed.GetAccessOrientation(bed.GetAccessTile(0)));
                    // An idle stretcher means the patient has reached the bed, so slot 1 starts
                    // the treatment pose; otherwise it stands idle.
                    if (patientEntity.GetComponent<StretcherComponent>().m_state.m_stretcherState == StretcherComponentState.Idle)
                    {
                        m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                        m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                    }
                    else
                    {
                        m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                    }
                }

            }
            // Both arrival flags are needed before CheckNewDefibrilationStaff can start the cycle.
            if (GetParam(PARAM_EMPLOYEE_ONE_CHECK) > 0 && GetParam(PARAM_EMPLOYEE_TWO_CHECK) > 0)
            {
                SetParam(PARAM_RESUSCITATION_STAFF_AT_PLACE, 1);
            }
            // The timeouts count only once the stretcher is idle and the state is
            // CHECK_NEW_DEFIBRILATION_STAFF, so time spent in transport cannot trigger a send-away
            // here.
            if (patientEntity.GetComponent<StretcherComponent>().m_state.m_stretcherState == StretcherComponentState.Idle && m_stateData.m_state == STATE_CHECK_NEW_DEFIBRILATION_STAFF)
            {
                if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(SURGERY_OFFSET_HEAD) && GetParam(PARAM_LONG_WAIT_REPORTED) < 1)
                {
                    // The notice names who is missing: both employees, only slot 0, or only slot
                    // 1.
                    if (GetParam(PARAM_EMPLOYEE_ONE_CHECK) < 1 && GetParam(PARAM_EMPLOYEE_TWO_CHECK) < 1)
                    {
                        NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_LONG_WAIT_FOR_DEFIBRILATION_STAFF");
                    }
                    else if (GetParam(PARAM_EMPLOYEE_ONE_CHECK) < 1)
                    {
                        NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_LONG_WAIT_FOR_DEFIBRILATION_NURSE");
                    }
                    else if (GetParam(PARAM_EMPLOYEE_TWO_CHECK) < 1)
                    {
                        NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_LONG_WAIT_FOR_TRANSPORT_DOCTOR");
                    }
                    SetParam(PARAM_LONG_WAIT_REPORTED, 1);
                }

                if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
                {
                    patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
                    // For a two-employee team, ReleaseEmployees raises PARAM_SEARCH_NEW_STAFF
                    // again; the ambulance states never read it.
                    ReleaseEmployees();
                    NotificationManager.GetInstance().AddMessage(patientEntity, "NOTIF_COLLAPSE_TAKEN_AWAY");
                    SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                }
            }
        }

        /// <summary>
        /// Starts the cycle once both recruited employees are in place; otherwise it keeps
        /// recruiting.
        /// </summary>
        void CheckNewDefibrilationStaff()
        {
            if (GetParam(PARAM_RESUSCITATION_STAFF_AT_PLACE) > 0)
            {
                GetCycleSetup();
                // Slot 0 already walked to the defibrillator and reserved it in
                // GetNewDefibrilationStaff, so the next state only waits for that walk to end.
                SwitchState(STATE_DOCTOR_GOING_FOR_DEFIBRILATOR);
            }
            else
            {
                GetNewDefibrilationStaff();
            }
        }
        /// <summary>
        /// Used by a team that stays with the patient. It finds the closest free defibrillator in
        /// the patient's current room, sends slot 0 running to reserve it, puts slot 1 into the
        /// treatment pose if its animation is idle, computes the cycles, rechecks survival with
        /// both slots and moves on. Without a device it retries every tick and logs a warning each
        /// time two in-game hours pass.
        /// </summary>
        void UpdateStateStartDefibrilation()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            Room currentRoom = MapScriptInterface.Instance.GetRoomAt(patientEntity.GetComponent<WalkComponent>());
            TileObject defibrilatorFound = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patientEntity, this, patientEntity.GetComponent<WalkComponent>().GetDestinationTile(), currentRoom, "defibrillator", AccessRights.STAFF, false);
            if (defibrilatorFound != null)
            {
                m_stateData.m_procedureScene.m_equipment[DEFIBRILATOR] = defibrilatorFound;
                Entity doctorEntity = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
                Entity nurseEntity = m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity();

                doctorEntity.GetComponent<WalkComponent>().SetDestination(defibrilatorFound.GetDefaultUsePosition(), defibrilatorFound.GetFloorIndex(), MovementType.RUNNING);
                doctorEntity.GetComponent<UseComponent>().ReserveObject(defibrilatorFound);

                if (nurseEntity.GetComponent<AnimModelComponent>().IsIdle())
                {
                    nurseEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                    nurseEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                }


                GetCycleSetup();
                // Passing true lets an anesthesiologist in slot 1 decide survival as well.
                CheckAnestheziologist(true);
                SwitchState(STATE_DOCTOR_GOING_FOR_DEFIBRILATOR);
            }
            else if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2))
            {
                m_stateData.m_timeInState = 0;
                Debug.LogWarning("Colapsed patient " + patientEntity + "is waiting for defibrilator");
            }
        }
        /// <summary>
        /// When slot 0 reaches the defibrillator, it starts a single use of the reserved object.
        /// This state is reached twice per run: once to pick the device up and once to put it back
        /// after the last cycle.
        /// </summary>
        void UpdateStateDoctorGoingForDefibrilator()
        {
            Entity doctorEntity = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
            if (!doctorEntity.GetComponent<WalkComponent>().IsBusy())
            {
                doctorEntity.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_DOCTOR_TAKING_DEFIBRILATOR);
            }
        }
        void UpdateStateDoctorTakingDefibrilator()
        {
            Entity doctorEntity = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
            // The device shows frame 1 once the first animation event appears; frame 0 is forced
            // back below when it is returned.
            if (doctorEntity.GetComponent<AnimModelComponent>().GetFirstEvent(0) != null)
            {
                GetEquipment(DEFIBRILATOR).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            }
            if (!doctorEntity.GetComponent<UseComponent>().IsBusy())
            {
                // Cycles above zero mean a pick-up, so slot 0 goes to the patient's right side.
                // Zero means the device was just returned, or GetCycleSetup gave no cycles at all.
                if (GetParam(PARAM_CYCLES) > 0)
                {
                    BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
                    m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(patientBehavior.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
                    SwitchState(STATE_DOCTOR_GOING_TO_USE_DEFIBRILATOR);
                }
                else
                {
                    doctorEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                    GetEquipment(DEFIBRILATOR).GetComponent<AnimatedObjectComponent>().ForceFrame(0);

                    Entity collapsedPatient = m_stateData.m_procedureScene.m_patient.GetEntity();

                    // After an in-ward resuscitation, a diagnosed patient moves on to ICU if it
                    // can be set; otherwise the no-ICU wait starts with a notice. All other cases
                    // end the procedure.
                    if (GetParam(PARAM_RESUSCITATION_IN_WARD) > 0 && collapsedPatient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
                    {
                        if (SetIcuHospitalization())
                        {
                            SwitchState(STATE_FINDING_BED);
                        }
                        else
                        {
                            NotificationManager.GetInstance().AddMessage(collapsedPatient, "NOTIF_NO_HOSPITALIZATION_COLLAPSE", StringTable.GetInstance().GetLocalizedText("TRT_HOSPITALIZATION_ICU"), 0);
                            SwitchState(STATE_NO_ICU_HOSPITALIZATION);
                        }
                    }
                    else
                    {
                        ProcedureFinished();
                    }

                }
            }
        }
        /// <summary>
        /// On arrival, slot 0 faces the patient's right-side orientation (the same in both
        /// branches) and begins the treatment pose.
        /// </summary>
        void UpdateStateDoctorGoingToUsegDefibrilator()
        {
            Entity doctorEntity = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
            if (!doctorEntity.GetComponent<WalkComponent>().IsBusy())
            {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                if (GetParam(PARAM_RESUSCITATION_STAFF_AT_PLACE) > 0)
                {
                    BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
                    m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                }
                else
                {
                    doctorEntity.GetComponent<AnimModelComponent>().SetDirection(patientEntity.GetComponent<BehaviorPatient>().GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                }
                doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                SwitchState(STATE_DOCTOR_READY_WITH_DEFIBRILATOR);
            }
        }
        /// <summary>
        /// Slot 1 plays its out-clip before the using state begins.
        /// </summary>
        void UpdateStateDoctorReadyWithDefibrilator()
        {
            Entity doctorEntity = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
            if (!doctorEntity.GetComponent<WalkComponent>().IsBusy())
            {
                Entity nurseEntity = m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity();
                nurseEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_out", false, true);
                SwitchState(STATE_DOCTOR_USING_DEFIBRILATOR);
            }
        }
        /// <summary>
        /// After slot 0's animation goes idle, slot 1 speaks with the clear bubble and returns to
        /// its treatment pose, then BREATHING_IN follows.
        /// </summary>
        void UpdateStateDoctorUsingDefibrilator()
        {
            Entity doctorEntity = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
            if (doctorEntity.GetComponent<AnimModelComponent>().IsIdle())
            {
                Entity nurseEntity = m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity();
                SpeakCharacter(nurseEntity, "DIALOGUE_STAFF_STATEMENT_URGENT", "BUBBLE_CLEAR", 2f);
                nurseEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                nurseEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                SwitchState(STATE_NURSE_BREATHING_IN);
            }
        }
        /// <summary>
        /// After ten seconds, slot 1 leaves its pose while slot 0 speaks with the mask bubble and
        /// takes the treatment pose.
        /// </summary>
        void UpdateStateNurseBreathingIn()
        {
            Entity nurseEntity = m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity();
            if (m_stateData.m_timeInState > 10)
            {
                nurseEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_out", false, true);
                Entity doctorEntity = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
                SpeakCharacter(doctorEntity, "DIALOGUE_STAFF_STATEMENT_URGENT", "BUBBLE_BREATHE_MASK", 2f);
                doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                SwitchState(STATE_NURSE_BREATHING_OUT);
            }
        }
        /// <summary>
        /// After the cycle time, slot 0 leaves its pose. With cycles left, one is used up and the
        /// loop returns to DOCTOR_USING; with none left, slot 0 goes back to the defibrillator.
        /// Example: 4 cycles from GetCycleSetup pass through here five times, counting 4 down to 0
        /// and then returning the device.
        /// </summary>
        void UpdateStateNurseBreathingOut()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_CYCLE_TIME))
            {
                Entity doctorEntity = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
                doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_out", false, true);

                if (GetParam(PARAM_CYCLES) > 0)
                {
                    SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) - 1);
                    SwitchState(STATE_DOCTOR_USING_DEFIBRILATOR);
                }
                else
                {

                    // The return trip uses WALKING rather than RUNNING, and the device is reserved
                    // again so the second visit to TAKING can use it.
                    doctorEntity.GetComponent<WalkComponent>().SetDestination(GetEquipment(DEFIBRILATOR).GetDefaultUsePosition(), GetEquipment(DEFIBRILATOR).GetFloorIndex(), MovementType.WALKING);
                    doctorEntity.GetComponent<UseComponent>().ReserveObject(GetEquipment(DEFIBRILATOR));
                    SwitchState(STATE_DOCTOR_GOING_FOR_DEFIBRILATOR);
                }

            }
        }
        /// <summary>
        /// Plans preemptive examinations when the patient has a doctor, then releases the nurse and
        /// the team. It clears the patient's collapse procedure reference, triggers death for a
        /// patient not set to survive, and goes idle.
        /// </summary>
        void ProcedureFinished()
        {
            Entity collapsedPatient = m_stateData.m_procedureScene.m_patient.GetEntity();
            ProcedureComponent patientPC = collapsedPatient.GetComponent<ProcedureComponent>();
            Room currentRoom = MapScriptInterface.Instance.GetRoomAt(collapsedPatient.GetComponent<WalkComponent>());

            if (collapsedPatient.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
            {
                patientPC.PlanPreemptiveExaminationsForMedicalCondition(collapsedPatient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, collapsedPatient.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), currentRoom, true);
            }
            ReleaseStretcherNurse();

            ReleaseEmployees();
            collapsedPatient.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure = null;
            if (!collapsedPatient.GetComponent<BehaviorPatient>().m_state.m_willSurviveCollapse)
            {
                collapsedPatient.GetComponent<BehaviorPatient>().TriggerDeath();
            }
            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Example: slot 1 (nurseLevel) at 3 and slot 0 (doctorLevel) at 2 give a cycle time of 5
        /// seconds and 4 cycles. A slot 0 level of 6 or above gives no cycles, so defibrillation
        /// ends right after the pick-up.
        /// </summary>
        void GetCycleSetup()
        {
            float nurseLevel = m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<EmployeeComponent>().GetFirstQualificationLevel();
            float doctorLevel = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<EmployeeComponent>().GetFirstQualificationLevel();


            SetParam(PARAM_CYCLE_TIME, 8 - nurseLevel);
            SetParam(PARAM_CYCLES, 6 - doctorLevel);
        }

        /// <summary>
        /// Fills slot 1 with an on-call doctor from any department (null), but only while the slot
        /// is empty. It returns true only when a doctor was just placed, so callers act once.
        /// </summary>
        bool ReserveDoctorForDefibrilation()
        {
            if (m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity() == null)
            {
                Entity doctorFound = MapScriptInterface.Instance.FindDoctorAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), m_stateData.m_procedureScene.m_patient.GetEntity(), true, null, null, 0);
                if (doctorFound != null)
                {
                    m_stateData.m_procedureScene.m_indistinctEmployees[1] = doctorFound;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Fills slot 0 in the same way, with a nurse assigned to a nurses station.
        /// </summary>
        bool ReserveNurseForDefibrilation()
        {
            if (m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity() == null)
            {
                Entity nurseFound = MapScriptInterface.Instance.FindNurseAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"), true, null, null);
                if (nurseFound != null)
                {
                    m_stateData.m_procedureScene.m_indistinctEmployees[0] = nurseFound;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides survival only when an anesthesiologist is present: in slot 0, or in slot 1 when
        /// twoEmployees is true. The chance is 100, except for the medium and high collapse
        /// procedures, which take the patient's COLLAPSE_SURVIVAL entry at the critical collapse
        /// count, or 0 past its end. Example: count 1 with three entries uses entry 1, while count
        /// 3 gives 0. Without an anesthesiologist the survival flag stays as it was.
        /// </summary>
        void CheckAnestheziologist(bool twoEmployees)
        {
            // A slot 0 without an entity counts as no anesthesiologist.
            bool doctorOneHasAnesthesyology = m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity() != null &&
               m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_ANESTHESIOLOGY");


            if (twoEmployees && !doctorOneHasAnesthesyology)
            {
                if (m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity() != null)
                {
                    if (m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_ANESTHESIOLOGY"))
                    {
                        doctorOneHasAnesthesyology = true;
                    }
                }
            }
            if (doctorOneHasAnesthesyology)
            {
                Entity collapsedPatient = m_stateData.m_procedureScene.m_patient.GetEntity();
                BehaviorPatient collapsedPatientBP = collapsedPatient.GetComponent<BehaviorPatient>();
                int willsurvive = 100;
                if (m_stateData.GetProcedure() == Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_MEDIUM") ||
                    m_stateData.GetProcedure() == Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_HIGH"))
                {
                    willsurvive = collapsedPatientBP.m_state.m_criticalCollapseCount < collapsedPatientBP.COLLAPSE_SURVIVAL.Length ? collapsedPatientBP.COLLAPSE_SURVIVAL[collapsedPatientBP.m_state.m_criticalCollapseCount] : 0;
                }
                collapsedPatientBP.WillSuriveCollapse(willsurvive, true);
            }
        }
        /// <summary>
        /// Returns false only when the department the patient belongs to exists and differs from
        /// the current one; with no such department the patient counts as correctly placed.
        /// </summary>
        bool IsOnCorrectDepartment()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            Department originalDepartment = MapScriptInterface.Instance.GetDepartmentOfType(patientEntity.GetComponent<BehaviorPatient>().BelongsToDepartment());
            if (originalDepartment != null && patientEntity.GetComponent<BehaviorPatient>().GetDepartment() != MapScriptInterface.Instance.GetDepartmentOfType(patientEntity.GetComponent<BehaviorPatient>().BelongsToDepartment()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Trauma hospitalization travels covered; every other treatment travels uncovered.
        /// </summary>
        LyingState CheckLyingstate()
        {
            LyingState currentLyingstate = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") ? LyingState.COVERED : LyingState.UNCOVERED;
            return currentLyingstate;
        }
    }
}
