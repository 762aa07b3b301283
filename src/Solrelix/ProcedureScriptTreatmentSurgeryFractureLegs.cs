/*
 * Runs a leg-fracture surgery as a per-tick state machine over two doctors (a surgeon and an
 * anesthesiologist), two nurses (a surgery nurse and an assistant), the patient, and numbered
 * pieces of room equipment. Activate takes control of the four staff, stores their skills and
 * derived durations in numbered parameter slots, and enters the first state. From then on,
 * ScriptUpdate calls one handler per tick, chosen by the current state string. Each handler
 * usually waits for walks, use actions, animations or elapsed time, then gives the next orders and
 * switches state. Several parameter slots act as once-only latches that later states reset. The
 * run goes through scrubbing up, dressing, anesthesia, tool handovers, cutting cycles, an optional
 * replacement-tool sequence, closing, and two waves of cleanup, ending in the idle state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GLib;

namespace Solrelix
{

    /// <summary>
    /// All orders go through base-class helpers: GetDoctor, GetNurse, GetEquipment,
    /// GetParam/SetParam, SwitchState, SpeakCharacter and SendMessage. The class has no fields of
    /// its own, so all progress lives in the base class's state data and parameter slots.
    /// </summary>
    public class ProcedureScriptTreatmentSurgeryFractureLegs : ProcedureScript
    {

        /// <summary>
        /// The state data holds these string values, and ScriptUpdate compares them by value. Apart
        /// from IDLE, the constants are listed in the order the procedure passes through them, with
        /// the cutting and tool states looping back on each other. IDLE is the final resting state:
        /// it is what IsIdle reports, and no handler runs for it.
        /// </summary>
        public const String STATE_IDLE = "IDLE";

        public const String STATE_NURSES_GOING_TO_WASH_HANDS = "NURSES_GOING_TO_WASH_HANDS";

        public const String STATE_NURSES_WASHING_HANDS = "NURSES_WASHING_HANDS";

        public const String STATE_NURSES_GOING_TO_PPEPARE = "NURSES_GOING_TO_PPEPARE";

        public const String STATE_NURSES_PPEPARIRNG = "NURSES_PPEPARIRNG";

        public const String STATE_NURSES_GOING_TO_PREPARE_PATIENT = "NURSES_GOING_TO_PPEPARE_PATIENT";

        public const String STATE_NURSES_PPEPARIRNG_PATIENT = "NURSES_PPEPARIRNG_PATIENT";

        public const String STATE_DOCTORS_GOING_TO_WASH_HANDS = "DOCTORS_GOING_TO_WASH_HANDS";

        public const String STATE_DOCTORS_WASHING_HANDS = "DOCTORS_WASHING_HANDS";

        public const String STATE_DOCTORS_GOING_TO_DRESS = "DOCTORS_GOING_TO_DRESS";

        public const String STATE_DOCTORS_DRESSING_UP = "DOCTORS_DRESSING_UP";

        public const String STATE_STAFF_GOING_TO_POSITIONS = "STAFF_GOING_TO_POSITIONS";

        public const String STATE_ANESTHEZIOLOGY_MACHINE_PREPARE = "ANESTHEZIOLOGY_MACHINE_PREPARE";

        public const String STATE_ANESTHEZIOLOGY_MACHINE_START = "ANESTHEZIOLOGY_MACHINE_START";

        public const String STATE_ANESTHEZIOLOGY_PREPARE_PATIENT = "ANESTHEZIOLOGY_PREPARE_PATIENT";

        public const String STATE_GIVING_SCALPEL = "GIVING_SCALPEL";

        public const String STATE_GOING_FOR_ELEC_PEN = "GOING_FOR_ELEC_PEN";

        public const String STATE_USING_ELEC_PEN_MACHINE = "USING_ELEC_PEN_MACHINE";

        public const String STATE_GOING_WITH_ELEC_PEN = "GOING_WITH_ELEC_PEN";

        public const String STATE_GIVING_ELEC_PEN = "GIVING_ELEC_PEN";

        public const String STATE_GOING_FOR_SUCTION_PEN = "GOING_FOR_SUCTION_PEN";

        public const String STATE_USING_SUCTION_PEN_MACHINE = "USING_SUCTION_PEN_MACHINE";

        public const String STATE_GOING_WITH_SUCTION_PEN = "GOING_WITH_SUCTION_PEN";

        public const String STATE_GIVING_SUCTION_PEN = "GIVING_SUCTION_PEN";

        public const String STATE_USING_SCALPEL = "USING_SCALPEL";

        public const String STATE_CUTTING_PATIENT = "CUTTING_PATIENT";

        public const String STATE_USING_PEN = "USING_PEN";

        public const String STATE_GIVING_HACKSAW_DRILL_PROSTHESIS = "GIVING_HACKSAW_DRILL_PROSTHESIS";

        public const String STATE_USING_HACKSAW_DRILL_PROSTHESIS = "SUSING_HACKSAW_DRILL_PROSTHESIS";
        
        public const String STATE_USING_ELEC_PEN_AGAIN = "USING_ELEC_PEN_AGAIN";

        public const String STATE_CLOSING_UP_PATIENT = "CLOSING_UP_PATIENT";

        public const String STATE_START_END_SEQUENCE = "START_END_SEQUENCE";

        public const String STATE_PART_STAFF_GOING_TO_UNDRESS = "PART_STAFF_GOING_TO_UNDRESS";

        public const String STATE_PART_STAFF_UNDRESSING_UP = "PART_STAFF_UNDRESSING_UP";

        public const String STATE_PART_STAFF_GOING_TO_WASH = "PART_STAFF_GOING_TO_WASH";

        public const String STATE_PART_STAFF_WASHING = "PART_STAFF_WASHING";

        public const String STATE_WAKE_UP_PATIENT = "WAKE_UP_PATIENT";

        public const String STATE_GOING_TO_UNCOVER_PATIENT = "GOING_TO_UNCOVER_PATIENT";

        public const String STATE_UNCOVER_PATIENT = "UNCOVER_PATIENT";

        public const String STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE = "TURN_OFF_ANESTEZIOLOGY_MACHINE";

        public const String STATE_REST_STAFF_GOING_TO_UNDRESS = "REST_STAFF_GOING_TO_UNDRESS";

        public const String STATE_REST_STAFF_UNDRESSING_UP = "REST_STAFF_UNDRESSING_UP";

        public const String STATE_REST_STAFF_GOING_TO_WASH = "REST_STAFF_GOING_TO_WASH";

        public const String STATE_REST_STAFF_WASHING = "STATE_REST_STAFF_WASHING";

        public const String STATE_ASSISTANT_NURSE_GOING_TO_WAIT = "ASSISTANT_NURSE_GOING_TO_WAIT";

        public const String STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
        
        /// <summary>
        /// Indices passed to GetEquipment. Slots 0 and 1 have no constant here. The cover helpers
        /// use them as the two patient-cover objects, and every walk to a bed position takes its
        /// floor index from slot 0.
        /// </summary>
        private const int SINK_ONE = 2;
        private const int SINK_TWO = 3;

        private const int SCRUBS_SHELF_ONE = 4;
        private const int SCRUBS_SHELF_TWO = 5;

        private const int WARMING_CABINET = 6;

        private const int EQUIPMENT_CABINET = 7;

        private const int SURGERY_INSTRUMENTS = 8;

        private const int ELECTRO_MACHINE = 9;

        private const int STOOL = 10;

        private const int ANESTHETIC_MACHINE = 11;

        private const int DEFIBBRILATOR = 12;

        private const int SUCTION_MACHINE = 13;

        /// <summary>
        /// Indices of numbered parameter slots. Slots 0–2 hold skill levels read once in Activate,
        /// and 12–14 hold the durations derived from them. Slots 3–7 are latches that stop a
        /// one-off action from repeating on every tick while its condition stays true. Slots 8–11
        /// are counters and toggles that steer the cutting and tool loops.
        /// </summary>
        private const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL = 0;

        private const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL = 1;

        private const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL = 2;
        
        /// <summary>
        /// The three *_CHECK latches are set to 1 the first time each person arrives in
        /// UpdateStateStaffGoingToPositions. The surgery-nurse latch also guards the first
        /// hand-wash use and is reset to 0 before it is reused.
        /// </summary>
        private const int PARAM_MAIN_SURGEON_CHECK = 3;

        private const int PARAM_ANESTHEZIOLOGIST_CHECK = 4;

        private const int PARAM_SURGERY_NURSE_CHECK = 5;
        
        /// <summary>
        /// Assistant-nurse latches. ACTION_1 is reset to 0 at several state changes so that
        /// CheckAsistantNurseWalk fires once again after each new walk. ACTION_2 guards the single
        /// exclamation bubble while the patient is being prepared.
        /// </summary>
        private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 = 6;

        private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2 = 7;
        
        /// <summary>
        /// Counts how many more scalpel-and-pen rounds follow the current one. It is set to 4 or 2
        /// in Activate and decremented in UpdateStateUsingPen until it reaches 0.
        /// </summary>
        private const int PARAM_CYCLES = 8;

        /// <summary>
        /// Flips between 0 and 1 on each cutting round to alternate the electro-pen and suction-pen
        /// bubbles. It is cleared before the tool sequence, where a value of 1 ends the
        /// replacement-surgery tools.
        /// </summary>
        private const int PARAM_CYCLES_SWITCH = 9;

        /// <summary>
        /// Counts replacement-surgery tools handed over: 0 means none yet, then the hacksaw, drill
        /// and prosthesis raise it to 1, 2 and 3 in CheckUseBubble.
        /// </summary>
        private const int PARAM_ITEM_ROUNDS = 10;

        /// <summary>
        /// Set to 1 on the first completed cut, so the wound frame and the first blood are applied
        /// only once across all cutting rounds.
        /// </summary>
        private const int PARAM_PATIENT_OPEN = 11;

        private const int PARAM_SURGERY_MAIN_SURGEON_TIME = 12;

        private const int PARAM_SURGERY_SURGERY_NURSE_TIME = 13;

        private const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME = 14;

        /// <summary>
        /// Doctor indices go to GetDoctor and nurse indices go to GetNurse. These are separate
        /// lists, so SURGEON and SURGERY_NURSE can both be 0 and still name different people.
        /// </summary>
        private const int SURGEON = 0;

        private const int ANESTHESIOLOGIST = 1;

        private const int SURGERY_NURSE = 0;
        
        private const int ASSISTANT_NURSE = 1;

        public ProcedureScriptTreatmentSurgeryFractureLegs() : base()
        {
        }

        /// <summary>
        /// Dispatches to the handler for the current state string. IDLE, or any string that matches
        /// no branch, runs nothing, and the tick only adds to the elapsed time. Each handler either
        /// returns while it waits, or gives orders and calls SwitchState, so the next handler runs
        /// on the following tick.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            if (m_stateData.m_state == STATE_NURSES_GOING_TO_WASH_HANDS) {
                UpdateStateNursesGoingToWashHands();
            } else if (m_stateData.m_state == STATE_NURSES_WASHING_HANDS) {
                UpdateStateNursesWashingHands();
            } else if (m_stateData.m_state == STATE_NURSES_GOING_TO_PPEPARE) {
                UpdateStateNursesGoingToPrepare();
            } else if (m_stateData.m_state == STATE_NURSES_PPEPARIRNG) {
                UpdateStateNursesPreparing();
            } else if (m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE_PATIENT) {
                UpdateStateNursesGoingToPreparePatient();
            } else if (m_stateData.m_state == STATE_NURSES_PPEPARIRNG_PATIENT) {
                UpdateStateNursesPreparingPatient();
            } else if (m_stateData.m_state == STATE_DOCTORS_GOING_TO_WASH_HANDS) {
                UpdateStateDoctorsGoingToWashHands();
            } else if (m_stateData.m_state == STATE_DOCTORS_WASHING_HANDS) {
                UpdateStateDoctorsWashingHands();
            } else if (m_stateData.m_state == STATE_DOCTORS_GOING_TO_DRESS) {
                UpdateStateDoctorsGoingToDress();
            } else if (m_stateData.m_state == STATE_DOCTORS_DRESSING_UP) {
                UpdateStateDoctorsDressingUp();
            } else if (m_stateData.m_state == STATE_STAFF_GOING_TO_POSITIONS) {
                UpdateStateStaffGoingToPositions();
            } else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_PREPARE) {
                UpdateStateAnestheziologyMachinePrepare();
            } else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_START) {
                UpdateStateAnestheziologyMachineStart();
            } else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_PREPARE_PATIENT) {
                UpdateStateAnestheziologyPatientPrepare();
            } else if (m_stateData.m_state == STATE_GIVING_SCALPEL) {
                UpdateStateGivingScalpel();
            } else if (m_stateData.m_state == STATE_GOING_FOR_ELEC_PEN) {
                UpdateStateGoingForElecPen();
            } else if (m_stateData.m_state == STATE_USING_ELEC_PEN_MACHINE) {
                UpdateStateUsingElecPenMachine();
            } else if (m_stateData.m_state == STATE_GOING_WITH_ELEC_PEN) {
                UpdateStateGoingWithElecPen();
            } else if (m_stateData.m_state == STATE_GIVING_ELEC_PEN) {
                UpdateStateGivingElecPen();
            } else if (m_stateData.m_state == STATE_GOING_FOR_SUCTION_PEN) {
                UpdateStateGoingForSuctionPen();
            } else if (m_stateData.m_state == STATE_USING_SUCTION_PEN_MACHINE) {
                UpdateStateUsingSuctionPenMachine();
            } else if (m_stateData.m_state == STATE_GOING_WITH_SUCTION_PEN) {
                UpdateStateGoingWithSuctionPen();
            } else if (m_stateData.m_state == STATE_GIVING_SUCTION_PEN) {
                UpdateStateGivingSuctionPen();
            } else if (m_stateData.m_state == STATE_USING_SCALPEL) {
                UpdateStateUsingScalpel();
            } else if (m_stateData.m_state == STATE_CUTTING_PATIENT) {
                UpdateStateCuttingPatient();
            } else if (m_stateData.m_state == STATE_USING_PEN) {
                UpdateStateUsingPen();
            } else if (m_stateData.m_state == STATE_GIVING_HACKSAW_DRILL_PROSTHESIS) {
                UpdateStateGivingHacksawDrillProsthesis();
            } else if (m_stateData.m_state == STATE_USING_HACKSAW_DRILL_PROSTHESIS) {
                UpdateStateUsingHacksawDrillProsthesis();
            } else if (m_stateData.m_state == STATE_USING_ELEC_PEN_AGAIN) {
                UpdateStateUsingElecPenAgain();
            } else if (m_stateData.m_state == STATE_CLOSING_UP_PATIENT) {
                UpdateStateClosingUpPatient();
            } else if (m_stateData.m_state == STATE_START_END_SEQUENCE) {
                UpdateStateStartEndSequence();
            } else if (m_stateData.m_state == STATE_PART_STAFF_GOING_TO_UNDRESS) {
                UpdateStatePartStaffGoingToUndress();
            } else if (m_stateData.m_state == STATE_PART_STAFF_UNDRESSING_UP) {
                UpdateStatePartStaffUndressingUp();
            } else if (m_stateData.m_state == STATE_PART_STAFF_GOING_TO_WASH) {
                UpdateStatePartStaffGoingToWash();
            } else if (m_stateData.m_state == STATE_PART_STAFF_WASHING) {
                UpdateStatePartStaffWashing();
            } else if (m_stateData.m_state == STATE_WAKE_UP_PATIENT) {
                UpdateStateWakeUpPatient();
            } else if (m_stateData.m_state == STATE_GOING_TO_UNCOVER_PATIENT) {
                UpdateStateGoingToUncoverPatient();
            } else if (m_stateData.m_state == STATE_UNCOVER_PATIENT) {
                UpdateStateUncoverPatient();
            } else if (m_stateData.m_state == STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE) {
                UpdateStateTurnOffAnesteziologyMachine();
            } else if (m_stateData.m_state == STATE_REST_STAFF_GOING_TO_UNDRESS) {
                UpdateStateRestStaffGoingToUndress();
            } else if (m_stateData.m_state == STATE_REST_STAFF_UNDRESSING_UP) {
                UpdateStateRestStaffUndressingUp();
            } else if (m_stateData.m_state == STATE_REST_STAFF_GOING_TO_WASH) {
                UpdateStateRestStaffGoingToWash();
            } else if (m_stateData.m_state == STATE_REST_STAFF_WASHING) {
                UpdateStateRestStaffWashing();
            } else if (m_stateData.m_state == STATE_ASSISTANT_NURSE_GOING_TO_WAIT) {
                UpdateStateAssistanNurseGoingToWait();
            } else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED) {
                UpdateStateProcedureFinished();
            }
            // Time is added after the handler runs, so each threshold check sees the total of the
            // earlier ticks only. For example, if a state starts at zero with 1 s ticks, its
            // handler sees 0, 1, 2, 3 and 4, and "> 3f" first holds on the fifth update.
            m_stateData.m_timeInState += deltaTime;
        }

        /// <summary>
        /// Entry point. It must run before ScriptUpdate does anything useful, because it sets the
        /// first state, the skill and duration slots, and the cycle count.
        /// </summary>
        public override void Activate()
        {
            Entity doct1 = GetDoctor(SURGEON);
            Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
            // Each of the four staff receives the override message before the script gives them
            // any walk or use orders.
            SendMessage(doct1, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            SendMessage(doct2, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            Entity nurse1 = GetNurse(SURGERY_NURSE);
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);           
            SendMessage(nurse1, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            SendMessage(nurse2, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
 
            TileObject sink1 = GetEquipment(SINK_ONE);
            TileObject sink2 = GetEquipment(SINK_TWO);
            // The two nurses go to different sinks and each reserves hers. The wash itself is
            // started later, by UpdateStateNursesGoingToWashHands, once each nurse stops walking.
            nurse1.GetComponent<WalkComponent>().SetDestination(sink1.GetDefaultUsePosition(), sink1.GetFloorIndex());
            nurse1.GetComponent<UseComponent>().ReserveObject(sink1);
            nurse2.GetComponent<WalkComponent>().SetDestination(sink2.GetDefaultUsePosition(), sink2.GetFloorIndex());
            nurse2.GetComponent<UseComponent>().ReserveObject(sink2);

            // The surgeon's skill is read under the ID of the procedure's first required doctor
            // qualification, so it follows whatever specialisation the procedure data lists first.
            // The anesthesiologist and surgery-nurse skills use fixed skill IDs. The assistant's
            // skill is not read.
            float mainSurgeonSkill = doct1.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString());
            SetParam(PARAM_PROCEDURE_MAIN_SURGEON_SKILL, mainSurgeonSkill);

            float anesteziologistSkill = doct2.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_SPEC_ANESTHESIOLOGY");
            SetParam(PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL, anesteziologistSkill);

            float surgeryNurseSkill = nurse1.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_MEDICAL_SURGERY");
            SetParam(PARAM_PROCEDURE_SURGERY_NURSE_SKILL, surgeryNurseSkill);

            // Durations are computed once, from base values 10 (surgeon) and 8 (surgery nurse and
            // anesthesiologist) and each person's skill. Later states compare m_timeInState
            // against these stored values instead of fixed seconds.
            SetParam(PARAM_SURGERY_MAIN_SURGEON_TIME, GetActionTime(doct1, 10, mainSurgeonSkill));
            SetParam(PARAM_SURGERY_SURGERY_NURSE_TIME, GetActionTime(nurse1, 8, surgeryNurseSkill));
            SetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME, GetActionTime(doct2, 8, anesteziologistSkill));

            // Skill of 3 or less gives 4 cycles; anything higher gives 2. Because
            // UpdateStateUsingPen decrements before looping, 2 cycles means 3 scalpel-and-pen
            // rounds in total and 4 means 5. Example with 2: the counter goes 2→1, then 1→0, and
            // the third round, at 0, moves on to the tools.
            if (mainSurgeonSkill <= 3) {
                SetParam(PARAM_CYCLES, 4);
            }
            else {
                SetParam(PARAM_CYCLES, 2);
            }

            // The room is marked as reserved by this script for the whole procedure and cleared in
            // UpdateStateProcedureFinished. Both places skip the step when the room entity is
            // null.
            if (m_stateData.m_procedureScene.m_room.GetEntity() != null) {
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = this;
            }

            SwitchState(STATE_NURSES_GOING_TO_WASH_HANDS);
        }

        /// <summary>
        /// Waits for both nurses to reach their sinks. Each nurse's use starts once, when she stops
        /// walking, and a latch slot prevents a second Activate on later ticks.
        /// </summary>
        private void UpdateStateNursesGoingToWashHands()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkComN = nurse.GetComponent<WalkComponent>();
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComN2 = nurse2.GetComponent<WalkComponent>();
            UseComponent useComN2 = nurse2.GetComponent<UseComponent>();

            if (!walkComN.IsBusy() && !useComN.IsUsing() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1) {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
                useComN.Activate();
            }
            if (!walkComN2.IsBusy() && !useComN2.IsUsing() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1) {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                useComN2.Activate();
            }
            // Puts an arrived, unoccupied nurse into the standing idle animation while she waits
            // for her partner.
            NursesIdleStateCheck();

            // Only walking is checked here. A nurse who reached her sink this tick has already had
            // her use started above, so the next state can wait on the uses. Both latches return
            // to 0 because later states reuse them.
            if (!walkComN.IsBusy() && !walkComN2.IsBusy()) {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 0);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SwitchState(STATE_NURSES_WASHING_HANDS);
            }
        }

        /// <summary>
        /// Waits until neither nurse's use is busy, which means both washes have ended. It then
        /// sends the surgery nurse to scrubs shelf one and the assistant to shelf two, reserving
        /// each shelf.
        /// </summary>
        private void UpdateStateNursesWashingHands()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            UseComponent useComN2 = nurse2.GetComponent<UseComponent>();


            NursesIdleStateCheck();

            if (!useComN.IsBusy() && !useComN2.IsBusy()) {
                
                TileObject cabinet = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject cabinet2 = GetEquipment(SCRUBS_SHELF_TWO);

                nurse.GetComponent<WalkComponent>().SetDestination(cabinet.GetDefaultUsePosition(), cabinet.GetFloorIndex());
                nurse.GetComponent<UseComponent>().ReserveObject(cabinet);

                nurse2.GetComponent<WalkComponent>().SetDestination(cabinet2.GetDefaultUsePosition(), cabinet2.GetFloorIndex());
                nurse2.GetComponent<UseComponent>().ReserveObject(cabinet2);
                SwitchState(STATE_NURSES_GOING_TO_PPEPARE);
            }
        }

        /// <summary>
        /// Has no latch, unlike the wash step: the IsUsing check alone stops a nurse from being
        /// activated again once her shelf use has begun.
        /// </summary>
        private void UpdateStateNursesGoingToPrepare()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkComN = nurse.GetComponent<WalkComponent>();
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComN2 = nurse2.GetComponent<WalkComponent>();
            UseComponent useComN2 = nurse2.GetComponent<UseComponent>();

            if (!walkComN.IsBusy() && !useComN.IsUsing()) {
                useComN.Activate();
            }
            if (!walkComN2.IsBusy() && !useComN2.IsUsing()) {
                useComN2.Activate();
            }
            NursesIdleStateCheck();

            if (!walkComN.IsBusy() && !walkComN2.IsBusy()) {
                
                SwitchState(STATE_NURSES_PPEPARIRNG);
            }
        }

        /// <summary>
        /// Once both shelf uses end, sends the surgery nurse to the equipment cabinet and the
        /// assistant to the warming cabinet, and changes both nurses' clothing before they walk.
        /// </summary>
        private void UpdateStateNursesPreparing()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            UseComponent useComN2 = nurse2.GetComponent<UseComponent>();

            NursesIdleStateCheck();

            if (!useComN.IsUsing() && !useComN2.IsUsing()) {

                TileObject cabinet3 = GetEquipment(EQUIPMENT_CABINET);
                TileObject cabinet4 = GetEquipment(WARMING_CABINET);

                nurse.GetComponent<WalkComponent>().SetDestination(cabinet3.GetDefaultUsePosition(), cabinet3.GetFloorIndex());
                nurse.GetComponent<UseComponent>().ReserveObject(cabinet3);

                // The colour comes from the surgery nurse's department surgery dress code and is
                // applied to both nurses. The surgery nurse takes the surgeon style and the
                // assistant the scrubs style. Each array gives a female and a male variant of the
                // style.
                GameDBColor dressCode = nurse.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                nurse.GetComponent<AnimModelComponent>().ForceClothingStyle(new String[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode);
                nurse2.GetComponent<AnimModelComponent>().ForceClothingStyle(new String[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, dressCode);

                nurse2.GetComponent<WalkComponent>().SetDestination(cabinet4.GetDefaultUsePosition(), cabinet4.GetFloorIndex());
                nurse2.GetComponent<UseComponent>().ReserveObject(cabinet4);

                SwitchState(STATE_NURSES_GOING_TO_PREPARE_PATIENT);
            }
        }
        /// <summary>
        /// Same pattern as the shelf step: each nurse's cabinet use is started when she arrives,
        /// and the state changes once both have stopped walking.
        /// </summary>
        private void UpdateStateNursesGoingToPreparePatient()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkComN = nurse.GetComponent<WalkComponent>();
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComN2 = nurse2.GetComponent<WalkComponent>();
            UseComponent useComN2 = nurse2.GetComponent<UseComponent>();

            if (!walkComN.IsBusy() && !useComN.IsUsing()) {
                useComN.Activate();
            }
            if (!walkComN2.IsBusy() && !useComN2.IsUsing()) {
                useComN2.Activate();
            }
            NursesIdleStateCheck();

            // Check if both nurses are at their positions
            if (!walkComN.IsBusy() && !walkComN2.IsBusy()) {
                SwitchState(STATE_NURSES_PPEPARIRNG_PATIENT);
            }
        }

        /// <summary>
        /// Waits for both cabinet uses to finish. It then starts the doctors toward the sinks while
        /// the nurses take new positions, so the two groups move at the same time.
        /// </summary>
        private void UpdateStateNursesPreparingPatient()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            UseComponent useComN2 = nurse2.GetComponent<UseComponent>();

            NursesIdleStateCheck();

            // Check if both nurses are successfully prepared
            if (!useComN.IsUsing() && !useComN2.IsUsing()) {
                CallDoctors();

                TileObject cabinet = GetEquipment(SURGERY_INSTRUMENTS);

                nurse.GetComponent<WalkComponent>().SetDestination(cabinet.GetDefaultUsePosition(), cabinet.GetFloorIndex());
                nurse.GetComponent<UseComponent>().ReserveObject(cabinet);

                // The assistant walks to the procedure's assistant bed position, with the floor
                // index taken from equipment slot 0. The surgery nurse reserves the instrument
                // table, and her use of it starts in the next state.
                nurse2.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), GetEquipment(0).GetFloorIndex());

                SwitchState(STATE_DOCTORS_GOING_TO_WASH_HANDS);
            }
        }

        /// <summary>
        /// Sends the surgeon to sink one and the anesthesiologist to sink two, reserving both.
        /// These are the same sinks the nurses used, which are free by the time this runs.
        /// </summary>
        private void CallDoctors()
        {
            Entity doct1 = GetDoctor(SURGEON);
            Entity doct2 = GetDoctor(ANESTHESIOLOGIST);

            TileObject sink1 = GetEquipment(SINK_ONE);
            TileObject sink2 = GetEquipment(SINK_TWO);
            doct1.GetComponent<WalkComponent>().SetDestination(sink1.GetDefaultUsePosition(), sink1.GetFloorIndex());
            doct1.GetComponent<UseComponent>().ReserveObject(sink1);
            doct2.GetComponent<WalkComponent>().SetDestination(sink2.GetDefaultUsePosition(), sink2.GetFloorIndex());
            doct2.GetComponent<UseComponent>().ReserveObject(sink2);

        }

        /// <summary>
        /// Doctors and the surgery nurse start their uses in UNTIL_INTERRUPTED mode, so each use
        /// lasts until a later state calls Interrupt. The surgeon's and anesthesiologist's washes
        /// end in UpdateStateDoctorsWashingHands, and the instrument-table use ends in
        /// UpdateStateDoctorsGoingToDress.
        /// </summary>
        private void UpdateStateDoctorsGoingToWashHands()
        {
            CheckAsistantNursePreparingPatient();

            Entity doct1 = GetDoctor(SURGEON);
            WalkComponent walkC1 = doct1.GetComponent<WalkComponent>();
            UseComponent useC1 = doct1.GetComponent<UseComponent>();

            Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkC2 = doct2.GetComponent<WalkComponent>();
            UseComponent useC2 = doct2.GetComponent<UseComponent>();

            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkComN = nurse.GetComponent<WalkComponent>();
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            if (!walkC1.IsBusy() && !useC1.IsUsing()) {
                useC1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
            if (!walkC2.IsBusy() && !useC2.IsUsing()) {
                useC2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
            if (!walkComN.IsBusy() && !useComN.IsUsing()) {
                useComN.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent hospital = patient.GetComponent<HospitalizationComponent>();

            //Wait until all are at their positions
            if (!walkC1.IsBusy() && !walkC2.IsBusy() && !walkComN.IsBusy() && hospital.m_state.m_hospitalizationState == HospitalizationState.BeingTreated) {
                Entity nurse2 = GetNurse(ASSISTANT_NURSE);
                AnimModelComponent anim = nurse2.GetComponent<AnimModelComponent>();
                anim.QueueAnimation("cover_patient", false, true);
                SwitchState(STATE_DOCTORS_WASHING_HANDS);
            }
        }

        /// <summary>
        /// Two independent triggers. When the assistant's cover animation goes idle, the covers are
        /// applied and the surgeon is sent from the sink to scrubs shelf one. Separately, once more
        /// than 3 s have passed, the anesthesiologist is sent to shelf two and the state changes.
        /// </summary>
        private void UpdateStateDoctorsWashingHands()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);
            AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();

            if (anim.IsIdle()) {
                CoverPatient();
                anim.PlayAnimation("stand_look_idle", true);

                Entity doct = GetDoctor(SURGEON);
                doct.GetComponent<UseComponent>().Interrupt();
                TileObject scrubsShelf = GetEquipment(SCRUBS_SHELF_ONE);
                doct.GetComponent<WalkComponent>().SetDestination(scrubsShelf.GetDefaultUsePosition(), scrubsShelf.GetFloorIndex());
                doct.GetComponent<UseComponent>().ReserveObject(scrubsShelf);
            }

            if (m_stateData.m_timeInState > 3f) {
                Entity doct = GetDoctor(ANESTHESIOLOGIST);
                doct.GetComponent<UseComponent>().Interrupt();
                TileObject scrubsShelf = GetEquipment(SCRUBS_SHELF_TWO);
                doct.GetComponent<WalkComponent>().SetDestination(scrubsShelf.GetDefaultUsePosition(), scrubsShelf.GetFloorIndex());
                doct.GetComponent<UseComponent>().ReserveObject(scrubsShelf);
                SwitchState(STATE_DOCTORS_GOING_TO_DRESS);
            }
        }

        /// <summary>
        /// If the surgery nurse is still using the instrument table, her use is stopped and the
        /// table is forced to frame 1, leaving it in its prepared look while she stands waiting.
        /// </summary>
        private void UpdateStateDoctorsGoingToDress()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            UseComponent useNurse = nurse.GetComponent<UseComponent>();
            TileObject sugeryIntrumentTable = GetEquipment(SURGERY_INSTRUMENTS);

            if (useNurse.IsUsing(sugeryIntrumentTable)) {
                useNurse.Interrupt();
                sugeryIntrumentTable.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();
                anim.PlayAnimation("stand_look_idle", true);
            }

            Entity doct = GetDoctor(SURGEON);
            WalkComponent walkC = doct.GetComponent<WalkComponent>();
            UseComponent useComDoce = doct.GetComponent<UseComponent>();

            Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkC2 = doct2.GetComponent<WalkComponent>();
            UseComponent useComDoc2 = doct2.GetComponent<UseComponent>();

            // Each doctor's shelf use starts on arrival and runs until interrupted. The state
            // changes once both have stopped walking, without waiting for the uses.
            if (!walkC.IsBusy() && !useComDoce.IsUsing()) {
                useComDoce.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
            if (!walkC2.IsBusy() && !useComDoc2.IsUsing()) {
                useComDoc2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
            if (!walkC.IsBusy() && !walkC2.IsBusy()) {
                SwitchState(STATE_DOCTORS_DRESSING_UP);
            }
        }

        /// <summary>
        /// After more than 3 s of dressing, stops both shelf uses, applies surgical clothing, and
        /// sends all four staff to their operating positions in one tick.
        /// </summary>
        private void UpdateStateDoctorsDressingUp()
        {
            if (m_stateData.m_timeInState > 3f) {
                Entity doct = GetDoctor(SURGEON);
                doct.GetComponent<UseComponent>().Interrupt();

                Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
                doct2.GetComponent<UseComponent>().Interrupt();

                Entity nurse = GetNurse(SURGERY_NURSE);
                Entity nurse2 = GetNurse(ASSISTANT_NURSE);
                WalkComponent walkN = nurse2.GetComponent<WalkComponent>();

                // The colour is again taken from the surgery nurse's department, so all four staff
                // share one surgery dress-code colour.
                GameDBColor dressCode = nurse.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                doct.GetComponent<AnimModelComponent>().ForceClothingStyle(new String[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode);
                doct2.GetComponent<AnimModelComponent>().ForceClothingStyle(new String[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, dressCode);


                TileObject surgeryTable = GetEquipment(DEFIBBRILATOR);
                TileObject surgeryNurseStool = GetEquipment(STOOL);

                // The surgeon and surgery nurse walk to fixed bed positions. The anesthesiologist
                // reserves the STOOL slot and sits on it. The assistant reserves and walks to the
                // DEFIBBRILATOR slot, and uses it from the next state onward.
                doct.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex());
                doct2.GetComponent<UseComponent>().ReserveObject(surgeryNurseStool);
                doct2.GetComponent<WalkComponent>().GoSit(surgeryNurseStool);

                nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition), GetEquipment(0).GetFloorIndex());

                walkN.SetDestination(surgeryTable.GetDefaultUsePosition(), surgeryTable.GetFloorIndex());
                nurse2.GetComponent<UseComponent>().ReserveObject(surgeryTable);

                SwitchState(STATE_STAFF_GOING_TO_POSITIONS);
            }
        }

        /// <summary>
        /// Handles each arrival once, using the three *_CHECK latches. The surgeon and surgery
        /// nurse turn to face along their bed positions and loop an idle animation, while the
        /// anesthesiologist queues the typing animations.
        /// </summary>
        private void UpdateStateStaffGoingToPositions()
        {
            Entity doct = GetDoctor(SURGEON);
            WalkComponent walkC = doct.GetComponent<WalkComponent>();

            Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkC2 = doct2.GetComponent<WalkComponent>();

            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkN = nurse.GetComponent<WalkComponent>();

            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkN2 = nurse2.GetComponent<WalkComponent>();
            UseComponent useComN2 = nurse2.GetComponent<UseComponent>();

            if (!walkC.IsBusy() && GetParam(PARAM_MAIN_SURGEON_CHECK) < 1) {
                SetParam(PARAM_MAIN_SURGEON_CHECK, 1);
                doct.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
                doct.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
            }
            if (!walkC2.IsBusy() && GetParam(PARAM_ANESTHEZIOLOGIST_CHECK) < 1) {
                SetParam(PARAM_ANESTHEZIOLOGIST_CHECK, 1);
                doct2.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
                doct2.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);
            }
            if (!walkN.IsBusy() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1) {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
                nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                nurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition));
            }
            // The assistant uses the DEFIBBRILATOR slot until interrupted.
            // UpdateStateAnestheziologyPatientPrepare interrupts it before sending her to the
            // electro machine.
            if (!walkN2.IsBusy() && !useComN2.IsUsing()) {
                useComN2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkC.IsBusy() && !walkN.IsBusy() && !walkC2.IsBusy() && !walkN2.IsBusy()) {
                SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_PREPARE);
            }
        }

        /// <summary>
        /// Waits for the anesthesiologist's derived duration, then queues the stand-up from typing
        /// and forces the anesthetic machine to frame 1.
        /// </summary>
        private void UpdateStateAnestheziologyMachinePrepare()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME)) {
                Entity nurse2 = GetDoctor(ANESTHESIOLOGIST);
                nurse2.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);

                TileObject machine = GetEquipment(ANESTHETIC_MACHINE);
                machine.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

                SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_START);
            }
        }

        /// <summary>
        /// The relax-at-computer sequence is queued only after the typing exit animation has gone
        /// idle. The sitting direction is fixed first, from the anesthesiologist's current facing.
        /// </summary>
        private void UpdateStateAnestheziologyMachineStart()
        {
            Entity nurse2 = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anim = nurse2.GetComponent<AnimModelComponent>();

            if (anim.IsIdle()) {
                nurse2.GetComponent<WalkComponent>().ForceSittingDirection(nurse2.GetComponent<AnimModelComponent>().m_state.m_direction);
                nurse2.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
                nurse2.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", false, false);
                nurse2.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, true);

                SwitchState(STATE_ANESTHEZIOLOGY_PREPARE_PATIENT);
            }
        }


        /// <summary>
        /// Waits for the anesthesiologist's queued animations to finish, then puts the patient on
        /// the respirator and switches on the operating lights. It also sends the assistant to the
        /// electro machine and starts the scalpel handover between the surgery nurse and the
        /// surgeon.
        /// </summary>
        private void UpdateStateAnestheziologyPatientPrepare()
        {
            Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anim = doct2.GetComponent<AnimModelComponent>();

            if (anim.IsIdle()) {
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
                SpeakCharacter(doct2, null, "BUBBLE_THUMB_UP", 2);
                // The lights are found by tag in the room where the patient stands.
                // UpdateStateStartEndSequence repeats the same lookup to switch them off.
                List<TileObject> lights = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), new string[] { "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
                foreach (var light in lights) {
                    light.SetLightEnabled(true);
                }

                Entity nurse2 = GetNurse(ASSISTANT_NURSE);
                UseComponent useComN2 = nurse2.GetComponent<UseComponent>();
                WalkComponent walkN2= nurse2.GetComponent<WalkComponent>();

                useComN2.Interrupt();

                TileObject e_m = GetEquipment(ELECTRO_MACHINE);

                walkN2.SetDestination(e_m.GetDefaultUsePosition(), e_m.GetFloorIndex());
                useComN2.ReserveObject(e_m);

                // Both assistant latches are cleared, so CheckAsistantNurseWalk can put her into
                // idle once when she reaches the electro machine.
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 0);

                Entity nurse1 = GetNurse(SURGERY_NURSE);
                AnimModelComponent anim1 = nurse1.GetComponent<AnimModelComponent>();

                Entity nurse2b = GetDoctor(SURGEON);
                AnimModelComponent anim2 = nurse2b.GetComponent<AnimModelComponent>();

                SpeakCharacter(nurse2b, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SCALPEL_PLEASE", 2);

                anim1.PlayAnimation("pass_item_side_right", false);
                anim2.PlayAnimation("take_item_side_left", false);
                SwitchState(STATE_GIVING_SCALPEL);
            }
        }

        /// <summary>
        /// Runs CheckAsistantNurseWalk on every tick, because the assistant may arrive while the
        /// handover animation plays. The state moves on only when both the surgeon's and the
        /// surgery nurse's animations are idle.
        /// </summary>
        private void UpdateStateGivingScalpel()
        {

            Entity nurse = GetDoctor(SURGEON);
            AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();

            Entity nurse2 = GetNurse(SURGERY_NURSE);
            AnimModelComponent anim1 = nurse2.GetComponent<AnimModelComponent>();

            CheckAsistantNurseWalk();
            if (anim1.IsIdle() && anim.IsIdle())  {
                AnesteziologistMachineCheck();
                anim.PlayAnimation("stand_idle_surgery", true);
                anim1.PlayAnimation("stand_idle", true);
                SpeakCharacter(nurse2, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_ELEC_PEN_PLEASE", 2);
                SwitchState(STATE_GOING_FOR_ELEC_PEN);
            }
        }

        /// <summary>
        /// When the assistant reaches the electro machine, starts a normal use of it, not
        /// UNTIL_INTERRUPTED, so the next state can wait for it to end.
        /// </summary>
        private void UpdateStateGoingForElecPen()
        {
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkN2 = nurse2.GetComponent<WalkComponent>();

            if (!walkN2.IsBusy()) {
                UseComponent useComN2 = nurse2.GetComponent<UseComponent>();
                useComN2.Activate();
                SwitchState(STATE_USING_ELEC_PEN_MACHINE);
            }
        }

        /// <summary>
        /// The first animation event during the assistant's use switches the electro machine to
        /// frame 1. When the use is no longer busy, she walks back to her bed position and the
        /// anesthesiologist queues the relax-at-computer sequence.
        /// </summary>
        private void UpdateStateUsingElecPenMachine()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);
            UseComponent useComN = nurse.GetComponent<UseComponent>();
            if (nurse.GetComponent<AnimModelComponent>().GetFirstEvent(0) != null) {
                GetEquipment(ELECTRO_MACHINE).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            }

            if (!useComN.IsBusy()) {
                nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), GetEquipment(0).GetFloorIndex());
                AnesteziologistPatientCheck();
                SwitchState(STATE_GOING_WITH_ELEC_PEN);
            }
        }

        /// <summary>
        /// Once the assistant is back, she turns toward the bed and passes the pen to the surgery
        /// nurse with a matching pass and take animation pair.
        /// </summary>
        private void UpdateStateGoingWithElecPen()
        {
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkN2 = nurse2.GetComponent<WalkComponent>();

            if (!walkN2.IsBusy()) {
                Entity nurse = GetNurse(SURGERY_NURSE);
                AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();
                AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent>();
                anim2.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));

                anim2.PlayAnimation("pass_equipment_side_left", false);
                anim.PlayAnimation("take_item_side_right", false);

                SwitchState(STATE_GIVING_ELEC_PEN);
            }
        }

        /// <summary>
        /// Waits for the surgery nurse's take animation to finish. The assistant is then sent to
        /// the suction machine, and latch ACTION_1 is cleared again for the next arrival.
        /// </summary>
        private void UpdateStateGivingElecPen()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();

            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkN2 = nurse2.GetComponent<WalkComponent>();

            if (!walkN2.IsBusy() && anim.IsIdle()) {

                anim.PlayAnimation("stand_idle_surgery", true);
                SpeakCharacter(nurse, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SUCCION_PEN_PLEASE", 2f);

                TileObject machineSucc = GetEquipment(SUCTION_MACHINE);
                walkN2.SetDestination(machineSucc.GetDefaultUsePosition(), machineSucc.GetFloorIndex());
                UseComponent useComN2 = nurse2.GetComponent<UseComponent>();
                useComN2.ReserveObject(machineSucc);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SwitchState(STATE_GOING_FOR_SUCTION_PEN);
            }
        }

        /// <summary>
        /// On arrival at the suction machine, queues the anesthesiologist's typing sequence and
        /// starts the assistant's normal use of the machine.
        /// </summary>
        private void UpdateStateGoingForSuctionPen()
        {
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkN2 = nurse2.GetComponent<WalkComponent>();

            if (!walkN2.IsBusy()) {
                AnesteziologistMachineCheck();
                UseComponent useComN2 = nurse2.GetComponent<UseComponent>();
                useComN2.Activate();
                SwitchState(STATE_USING_SUCTION_PEN_MACHINE);
            }
        }

        /// <summary>
        /// Unlike the electro machine, the suction machine is switched to frame 1 only after the
        /// use ends, just before the assistant walks back.
        /// </summary>
        private void UpdateStateUsingSuctionPenMachine()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            if (!useComN.IsBusy()) {
                TileObject machine = GetEquipment(SUCTION_MACHINE);
                machine.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), GetEquipment(0).GetFloorIndex());
                SwitchState(STATE_GOING_WITH_SUCTION_PEN);
            }
        }

        /// <summary>
        /// Mirrors UpdateStateGoingWithElecPen: the assistant turns toward the bed and hands over,
        /// now with the suction pen.
        /// </summary>
        private void UpdateStateGoingWithSuctionPen()
        {
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkN2 = nurse2.GetComponent<WalkComponent>();

            if (!walkN2.IsBusy()) {
                AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent>();
                anim2.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));

                Entity nurse = GetNurse(SURGERY_NURSE);
                AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();
               
                anim2.PlayAnimation("pass_equipment_side_left", false);
                anim.PlayAnimation("take_item_side_right", false);
                
                SwitchState(STATE_GIVING_SUCTION_PEN);
            }
        }

        /// <summary>
        /// When both handover animations are idle, both nurses return to idle loops and the first
        /// cutting round begins.
        /// </summary>
        private void UpdateStateGivingSuctionPen()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();

            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent>();
           
            if (anim2.IsIdle() && anim.IsIdle()) {
                AnesteziologistPatientCheck();
                anim2.PlayAnimation("stand_idle", true);
                anim.PlayAnimation("stand_idle_surgery", true);                               
                SwitchState(STATE_USING_SCALPEL);
            }
        }

        /// <summary>
        /// Takes no waiting condition, so it runs for a single tick. It shows the bubble, queues
        /// the surgeon's chest animation and switches at once. This is also where each later
        /// cutting round re-enters.
        /// </summary>
        private void UpdateStateUsingScalpel()
        {
            Entity doct = GetDoctor(SURGEON);
            AnimModelComponent anim = doct.GetComponent<AnimModelComponent>();
            SpeakCharacter(doct, null, "BUBBLE_SCALPEL_USE", 2f);
            anim.QueueAnimation("surgery_chest_in", false, true);
            anim.QueueAnimation("surgery_chest_idle", true, false);

            SwitchState(STATE_CUTTING_PATIENT);
        }

        /// <summary>
        /// After the surgeon's derived duration, ends the chest animation and has the surgery nurse
        /// start her assisting animation.
        /// </summary>
        private void UpdateStateCuttingPatient()
        {
            Entity doct = GetDoctor(SURGEON);
            AnimModelComponent anim = doct.GetComponent<AnimModelComponent>();

            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME)) {
                anim.QueueAnimation("surgery_chest_out", false, true);
                anim.QueueAnimation("stand_idle_surgery", true, false);

                //Set patient wound open
                if (GetParam(PARAM_PATIENT_OPEN) < 1) {
                    // The latch makes the wound frame and the first blood happen only on the first
                    // round. Later rounds skip this block.
                    SetParam(PARAM_PATIENT_OPEN, 1);
                    MakeHoleInPatient();
                    MakeRandomMess();

                }
                // Start surgery animation sequence
                Entity nurse = GetNurse(SURGERY_NURSE);
                AnimModelComponent anim1 = nurse.GetComponent<AnimModelComponent>();
                anim1.QueueAnimation("surgery_assistant_chest_in", false, true);
                anim1.QueueAnimation("surgery_assistant_chest_idle", true, false);

                // The switch slot alternates the bubble and the anesthesiologist's animation set
                // on each round. A value below 1 gives the electro-pen bubble and the typing
                // sequence, and sets the slot to 1. Otherwise the suction-pen bubble and the relax
                // sequence play, and the slot returns to 0.
                if (GetParam(PARAM_CYCLES_SWITCH) < 1) {
                    AnesteziologistMachineCheck();
                    SetParam(PARAM_CYCLES_SWITCH, 1);
                    SpeakCharacter(nurse, null, "BUBBLE_ELEC_PEN_USE", 2);
                    SwitchState(STATE_USING_PEN);
                }
                else {
                    AnesteziologistPatientCheck();
                    SetParam(PARAM_CYCLES_SWITCH, 0);
                    SpeakCharacter(nurse, null, "BUBBLE_SUCCION_PEN_USE", 2);
                    SwitchState(STATE_USING_PEN);
                }

            }
        }

        /// <summary>
        /// After the surgery nurse's derived duration, either counts down one cycle and returns to
        /// the scalpel, or, once the count is 0, clears the switch slot and starts the tool phase.
        /// </summary>
        private void UpdateStateUsingPen()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_SURGERY_NURSE_TIME)) {
                Entity nurse = GetNurse(SURGERY_NURSE);
                AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();

                if (GetParam(PARAM_CYCLES) > 0) {
                    anim.QueueAnimation("surgery_assistant_chest_out", false, true);
                    anim.QueueAnimation("stand_idle_surgery", true, false);
                    SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) - 1);
                    SwitchState(STATE_USING_SCALPEL);
                }
                else {
                    // Clearing the switch here matters, because ReplacementSurgeryCheck and the
                    // later states read 0 as "replacement tools still to come".
                    SetParam(PARAM_CYCLES_SWITCH, 0);
                    ReplacementSurgeryCheck();                   
                }
            }
        }

        /// <summary>
        /// Starts a tool handover from the surgery nurse to the surgeon and picks the request
        /// bubble. During replacement surgery with the switch at 0, CheckPleaseBubble asks for the
        /// tool matching PARAM_ITEM_ROUNDS; otherwise the surgeon asks for the drill.
        /// </summary>
        private void ReplacementSurgeryCheck()
        {
            Entity doct = GetDoctor(SURGEON);
            AnimModelComponent anim1 = doct.GetComponent<AnimModelComponent>();

            Entity nurse = GetNurse(SURGERY_NURSE);
            AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();

            anim.PlayAnimation("pass_item_side_right", false);
            anim1.PlayAnimation("take_item_side_left", false);

            if (m_stateData.GetProcedure().ReplacementSurgery && GetParam(PARAM_CYCLES_SWITCH) < 1) {
                CheckPleaseBubble();
            }
            else {
                SpeakCharacter(doct, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_DRILL_PLEASE", 2);
            }
            SwitchState(STATE_GIVING_HACKSAW_DRILL_PROSTHESIS);            
        }

        /// <summary>
        /// When both handover animations are idle, shows the matching use bubble, starts the
        /// surgeon's chest animation and queues the anesthesiologist's typing sequence.
        /// CheckUseBubble is the step that advances PARAM_ITEM_ROUNDS.
        /// </summary>
        private void UpdateStateGivingHacksawDrillProsthesis()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();

            Entity nurse2 = GetDoctor(SURGEON);
            AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent>();

            if (anim2.IsIdle() && anim.IsIdle()) {

                if (m_stateData.GetProcedure().ReplacementSurgery && GetParam(PARAM_CYCLES_SWITCH) < 1) {
                    CheckUseBubble();
                }
                else {
                    SpeakCharacter(nurse2, null, "BUBBLE_DRILL_USE", 2);
                }

                anim.PlayAnimation("stand_idle_surgery", true);                

                anim2.QueueAnimation("surgery_chest_in", false, true);
                anim2.QueueAnimation("surgery_chest_idle", true, false);
                AnesteziologistMachineCheck();
                SwitchState(STATE_USING_HACKSAW_DRILL_PROSTHESIS);
            }
        }

        /// <summary>
        /// After the surgeon's derived duration, ends the tool animation and adds blood, then
        /// chooses between another tool and the electro pen.
        /// </summary>
        private void UpdateStateUsingHacksawDrillProsthesis()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME)) {
                Entity doct = GetDoctor(SURGEON);
                AnimModelComponent anim = doct.GetComponent<AnimModelComponent>();

                anim.QueueAnimation("surgery_chest_out", false, true);                
                anim.PlayAnimation("stand_idle_surgery", true);

                MakeRandomMess();

                // Trace for replacement surgery. Round 1 gives the hacksaw, so ITEM_ROUNDS=1,
                // which fails "> 1", and control goes to the electro pen. Round 2 gives the drill,
                // so ITEM_ROUNDS=2, and the loop continues straight to round 3. Round 3 gives the
                // prosthesis, so ITEM_ROUNDS=3, which sets the switch to 1 and triggers a final
                // drill handover. That handover fails the switch test and goes to the electro pen.
                // Without replacement surgery, there is one drill round and then the pen.
                if (m_stateData.GetProcedure().ReplacementSurgery && GetParam(PARAM_ITEM_ROUNDS) > 1 && GetParam(PARAM_CYCLES_SWITCH) < 1) {
                    if (GetParam(PARAM_ITEM_ROUNDS) >= 3) {
                        SetParam(PARAM_CYCLES_SWITCH, 1);
                    }
                    ReplacementSurgeryCheck();
                }
                else {
                    Entity nurse = GetNurse(SURGERY_NURSE);
                    AnimModelComponent anim1 = nurse.GetComponent<AnimModelComponent>();
                    SpeakCharacter(nurse, null, "BUBBLE_ELEC_PEN_USE", 2);
                    anim1.QueueAnimation("surgery_assistant_chest_in", false, true);
                    anim1.QueueAnimation("surgery_assistant_chest_idle", true, false);
                    SwitchState(STATE_USING_ELEC_PEN_AGAIN);
                }
               
            }
        }

        /// <summary>
        /// After the surgery nurse's duration, adds blood. If replacement tools remain, meaning the
        /// switch is still 0, it goes back to ReplacementSurgeryCheck; once the switch is 1, or
        /// without replacement surgery, it ends the assisting animation and starts closing.
        /// </summary>
        private void UpdateStateUsingElecPenAgain()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_SURGERY_NURSE_TIME)) {             
                AnesteziologistPatientCheck();
                MakeRandomMess();
                
                Entity nurse = GetNurse(SURGERY_NURSE);
                AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();
                if (m_stateData.GetProcedure().ReplacementSurgery && GetParam(PARAM_CYCLES_SWITCH) < 1) {
                    ReplacementSurgeryCheck();
                }
                else {
                    anim.QueueAnimation("surgery_assistant_chest_out", false, true);
                    anim.QueueAnimation("stand_idle_surgery", true, false);
                    PrepareToCloseUpPatient();
                }
            }
        }

        /// <summary>
        /// Starts the surgeon's closing animation and sends the surgery nurse back to the
        /// instrument table, reserving it for UpdateStateClosingUpPatient.
        /// </summary>
        private void PrepareToCloseUpPatient()
        {
            Entity doct = GetDoctor(SURGEON);
            SpeakCharacter(doct, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_CLOSING_UP", 2f);

            AnimModelComponent anim = doct.GetComponent<AnimModelComponent>();
            anim.QueueAnimation("surgery_chest_in", false, true);
            anim.QueueAnimation("surgery_chest_idle", true, false);

            Entity nurse = GetNurse(SURGERY_NURSE);

            // Nurse must move to read their state position
            TileObject sugeryInstr = GetEquipment(SURGERY_INSTRUMENTS);
            nurse.GetComponent<WalkComponent>().SetDestination(sugeryInstr.GetDefaultUsePosition(), sugeryInstr.GetFloorIndex());
            nurse.GetComponent<UseComponent>().ReserveObject(sugeryInstr);
            SwitchState(STATE_CLOSING_UP_PATIENT);
        }

        private void UpdateStateClosingUpPatient()
        {
            // Starts the surgery nurse's UNTIL_INTERRUPTED use of the instrument table as soon as
            // she arrives.
            CheckSurgeryNurseInstruments();
     
            Entity nurse = GetNurse(SURGERY_NURSE);
            // Requires both the surgeon's duration and the nurse being in some use. While she is
            // still walking, closing waits even after the time has passed.
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME) && nurse.GetComponent<UseComponent>().IsUsing()) {
                AnesteziologistMachineCheck();
                Entity doct = GetDoctor(SURGEON);             
                SpeakCharacter(doct, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2f);

                CloseUpPatient();
                TileObject sugeryIntrumentTable = GetEquipment(SURGERY_INSTRUMENTS);
                if (nurse.GetComponent<UseComponent>().IsUsing(sugeryIntrumentTable)) {
                    nurse.GetComponent<UseComponent>().Interrupt();
                    sugeryIntrumentTable.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();
                    anim.PlayAnimation("stand_look_idle", true);
                }
                else {
                    // The nurse was using something other than the instrument table. The table is
                    // still reset to frame 0 and its user is cleared, so it does not stay held.
                    sugeryIntrumentTable.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    nurse.LogError("Surgery nurse left unreserved surgery instruments - unreserving!");
                    sugeryIntrumentTable.User = null;
                }

                SwitchState(STATE_START_END_SEQUENCE);
            }
        }

        /// <summary>
        /// After more than 2 s, switches off the operating lights and sends the surgeon to scrubs
        /// shelf one, the surgery nurse to shelf two, and the assistant to the suction machine.
        /// ACTION_1 is cleared for the assistant's arrival.
        /// </summary>
        private void UpdateStateStartEndSequence()
        {
            if (m_stateData.m_timeInState > 2f) {
                Entity doct = GetDoctor(SURGEON);
                Entity nurse = GetNurse(SURGERY_NURSE);
                Entity nurse2 = GetNurse(ASSISTANT_NURSE);

                List<TileObject> lights = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), new string[] { "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
                foreach (var light in lights) {
                    light.SetLightEnabled(false);
                }
                // Nurses must move to read their state position
                TileObject cabinet = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject cabinet2 = GetEquipment(SCRUBS_SHELF_TWO);
                TileObject cabinet3 = GetEquipment(SUCTION_MACHINE);
                doct.GetComponent<WalkComponent>().SetDestination(cabinet.GetDefaultUsePosition(), cabinet.GetFloorIndex());
                doct.GetComponent<UseComponent>().ReserveObject(cabinet);

                nurse.GetComponent<WalkComponent>().SetDestination(cabinet2.GetDefaultUsePosition(), cabinet2.GetFloorIndex());
                nurse.GetComponent<UseComponent>().ReserveObject(cabinet2);

                nurse2.GetComponent<WalkComponent>().SetDestination(cabinet3.GetDefaultUsePosition(), cabinet3.GetFloorIndex());
                nurse2.GetComponent<UseComponent>().ReserveObject(cabinet3);

                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SwitchState(STATE_PART_STAFF_GOING_TO_UNDRESS);
            }
        }

        private void UpdateStatePartStaffGoingToUndress()
        {
            Entity doct = GetDoctor(SURGEON);
            WalkComponent walkC = doct.GetComponent<WalkComponent>();
            UseComponent useComD = doct.GetComponent<UseComponent>();

            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkN = nurse.GetComponent<WalkComponent>();
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            // The assistant only gets her idle animation on arrival here; her suction-machine use
            // is started in the next state.
            CheckAsistantNurseWalk();

            if (!walkC.IsBusy() && !useComD.IsUsing()) {
                useComD.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
            if (!walkN.IsBusy() && !useComN.IsUsing()) {
                useComN.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkC.IsBusy() && !walkN.IsBusy()) {
                SwitchState(STATE_PART_STAFF_UNDRESSING_UP);
            }
        }

        /// <summary>
        /// Waits more than 3 s and for the assistant to stop walking. It then ends the shelf uses,
        /// restores default clothing, sends the surgeon and surgery nurse to the sinks, and starts
        /// the assistant's UNTIL_INTERRUPTED suction-machine use.
        /// </summary>
        private void UpdateStatePartStaffUndressingUp()
        {
            CheckAsistantNurseWalk();
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);

            //Wait until the minimum time has passed
            if (m_stateData.m_timeInState > 3f && !nurse2.GetComponent<WalkComponent>().IsBusy()) {
                Entity doct = GetDoctor(SURGEON);
                doct.GetComponent<UseComponent>().Interrupt();
                TileObject shelf = GetEquipment(SINK_ONE);

                Entity nurse = GetNurse(SURGERY_NURSE);
                nurse.GetComponent<UseComponent>().Interrupt();
                TileObject shelf2 = GetEquipment(SINK_TWO);

                doct.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                nurse.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                doct.GetComponent<WalkComponent>().SetDestination(shelf.GetDefaultUsePosition(), shelf.GetFloorIndex());
                doct.GetComponent<UseComponent>().ReserveObject(shelf);
                nurse.GetComponent<WalkComponent>().SetDestination(shelf2.GetDefaultUsePosition(), shelf2.GetFloorIndex());
                nurse.GetComponent<UseComponent>().ReserveObject(shelf2);
                nurse2.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
                SwitchState(STATE_PART_STAFF_GOING_TO_WASH);
            }
        }

        /// <summary>
        /// Starts each sink use on arrival. Once both have stopped walking, the assistant's suction
        /// use is interrupted, the machine returns to frame 0, and she is sent to the electro
        /// machine.
        /// </summary>
        private void UpdateStatePartStaffGoingToWash()
        {
            Entity doct = GetDoctor(SURGEON);
            WalkComponent walkC = doct.GetComponent<WalkComponent>();
            UseComponent useD = doct.GetComponent<UseComponent>();

            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkN = nurse.GetComponent<WalkComponent>();
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            if (!walkC.IsBusy() && !useD.IsUsing()) {
                useD.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
            if (!walkN.IsBusy() && !useComN.IsUsing()) {
                useComN.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkC.IsBusy() && !walkN.IsBusy()) {
                AnesteziologistMachineCheck();
                Entity nurse2 = GetNurse(ASSISTANT_NURSE);
                UseComponent useComN2 = nurse2.GetComponent<UseComponent>();
                useComN2.Interrupt();
                TileObject suctionMachine = GetEquipment(SUCTION_MACHINE);
                suctionMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                TileObject e_m = GetEquipment(ELECTRO_MACHINE);

                nurse2.GetComponent<WalkComponent>().SetDestination(e_m.GetDefaultUsePosition(), e_m.GetFloorIndex());
                useComN2.ReserveObject(e_m);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SwitchState(STATE_PART_STAFF_WASHING);
            }
        }

        /// <summary>
        /// After more than 3 s, with the assistant at the electro machine, the surgeon and surgery
        /// nurse finish. Their sink uses end, each gains 30 skill points, and each is sent a
        /// finished message. The anesthesiologist's stool use is also interrupted, and the
        /// assistant starts a normal electro-machine use.
        /// </summary>
        private void UpdateStatePartStaffWashing()
        {
            CheckAsistantNurseWalk();
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            if (m_stateData.m_timeInState > 3f && !nurse2.GetComponent<WalkComponent>().IsBusy()) {
                Entity doct = GetDoctor(SURGEON);
                doct.GetComponent<UseComponent>().Interrupt();

                Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
                doct2.GetComponent<UseComponent>().Interrupt();

                Entity nurse = GetNurse(SURGERY_NURSE);
                nurse.GetComponent<UseComponent>().Interrupt();
                nurse2.GetComponent<UseComponent>().Activate();

                // The surgeon's points go to the same first-qualification skill ID that Activate
                // read, and the surgery nurse's points go to her surgery skill.
                doct.GetComponent<EmployeeComponent>().AddSkillPoints(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString(), 30);
                nurse.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_MEDICAL_SURGERY", 30);

                SendMessage(doct, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                SendMessage(nurse, new Message(Messages.NURSE_FINISHED_PROCEDURE));

                SwitchState(STATE_WAKE_UP_PATIENT);
            }
        }

        /// <summary>
        /// Waits for the assistant's electro-machine use to end. It then resets the machine to
        /// frame 0, sends her back to the bed, takes the patient off the respirator animation, and
        /// queues the anesthesiologist's relax sequence.
        /// </summary>
        private void UpdateStateWakeUpPatient()
        {
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            if (!nurse2.GetComponent<UseComponent>().IsBusy()) {
                TileObject electroMach = GetEquipment(ELECTRO_MACHINE);
                electroMach.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

                nurse2.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), GetEquipment(0).GetFloorIndex());

                Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
                SpeakCharacter(doct2, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP", 2f);

                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
                AnesteziologistPatientCheck();
                SwitchState(STATE_GOING_TO_UNCOVER_PATIENT);

            }
        }

        /// <summary>
        /// On the assistant's arrival, she faces the bed, the patient shows a barely audible
        /// thumbs-up, and the same cover_patient animation used earlier is queued, this time for
        /// removing the covers.
        /// </summary>
        private void UpdateStateGoingToUncoverPatient()
        {
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            if (!nurse2.GetComponent<WalkComponent>().IsBusy()) {
                nurse2.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
                SpeakCharacter(m_stateData.m_procedureScene.m_patient.GetEntity(), "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP", 2f);
                AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent>();
                anim2.QueueAnimation("cover_patient", false, true);
                SwitchState(STATE_UNCOVER_PATIENT);

            }
        }

        /// <summary>
        /// When the assistant's animation is idle, the covers return to frame 0, the patient lies
        /// in the plain idle pose, and the anesthesiologist queues the typing sequence.
        /// </summary>
        private void UpdateStateUncoverPatient()
        {
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent>();

            if (anim2.IsIdle()) {
                anim2.PlayAnimation("stand_look_idle", true);
                AnesteziologistMachineCheck();
                UnCoverPatient();
                SwitchState(STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE);

            }
        }

        /// <summary>
        /// Waits for the anesthesiologist's queued animations to finish, then turns off the
        /// anesthetic machine and sends the anesthesiologist to scrubs shelf one and the assistant
        /// to shelf two.
        /// </summary>
        private void UpdateStateTurnOffAnesteziologyMachine()
        {
            Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anim = doct2.GetComponent<AnimModelComponent>();

            if (anim.IsIdle()) {
                TileObject machine = GetEquipment(ANESTHETIC_MACHINE);
                machine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

                Entity nurse1 = GetNurse(ASSISTANT_NURSE);

                // Nurses must move to read their state position               
                TileObject cabinet = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject cabinet2 = GetEquipment(SCRUBS_SHELF_TWO);

                doct2.GetComponent<WalkComponent>().SetDestination(cabinet.GetDefaultUsePosition(), cabinet.GetFloorIndex());
                doct2.GetComponent<UseComponent>().ReserveObject(cabinet);
             
                nurse1.GetComponent<WalkComponent>().SetDestination(cabinet2.GetDefaultUsePosition(), cabinet2.GetFloorIndex());
                nurse1.GetComponent<UseComponent>().ReserveObject(cabinet2);
                SwitchState(STATE_REST_STAFF_GOING_TO_UNDRESS);
            }
        }

        /// <summary>
        /// Second cleanup wave, mirroring the first with the anesthesiologist and the assistant.
        /// Each shelf use starts on arrival and runs until interrupted.
        /// </summary>
        private void UpdateStateRestStaffGoingToUndress()
        {
            Entity doct = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkC = doct.GetComponent<WalkComponent>();
            UseComponent useC = doct.GetComponent<UseComponent>();

            Entity nurse = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkN = nurse.GetComponent<WalkComponent>();
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            if (!walkC.IsBusy() && !useC.IsUsing()) {
                useC.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
            if (!walkN.IsBusy() && !useComN.IsUsing()) {
                useComN.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkC.IsBusy() && !walkN.IsBusy()) {
                SwitchState(STATE_REST_STAFF_UNDRESSING_UP);
            }
        }

        /// <summary>
        /// After more than 3 s, ends the shelf uses, restores default clothing, and sends the
        /// anesthesiologist to sink one and the assistant to sink two.
        /// </summary>
        private void UpdateStateRestStaffUndressingUp()
        {
            if (m_stateData.m_timeInState > 3f) {
                Entity doct = GetDoctor(ANESTHESIOLOGIST);
                doct.GetComponent<UseComponent>().Interrupt();
                Entity nurse = GetNurse(ASSISTANT_NURSE);
                nurse.GetComponent<UseComponent>().Interrupt();
                doct.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                nurse.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

                TileObject cabinet = GetEquipment(SINK_ONE);
                TileObject cabinet2 = GetEquipment(SINK_TWO);


                doct.GetComponent<WalkComponent>().SetDestination(cabinet.GetDefaultUsePosition(), cabinet.GetFloorIndex());
                doct.GetComponent<UseComponent>().ReserveObject(cabinet);

                nurse.GetComponent<WalkComponent>().SetDestination(cabinet2.GetDefaultUsePosition(), cabinet2.GetFloorIndex());
                nurse.GetComponent<UseComponent>().ReserveObject(cabinet2);
                SwitchState(STATE_REST_STAFF_GOING_TO_WASH);
            }
        }

        /// <summary>
        /// Starts each sink use on arrival and changes state once both have stopped walking.
        /// </summary>
        private void UpdateStateRestStaffGoingToWash()
        {
            Entity doct = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkC = doct.GetComponent<WalkComponent>();
            UseComponent useC = doct.GetComponent<UseComponent>();

            Entity nurse = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkN = nurse.GetComponent<WalkComponent>();
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            if (!walkC.IsBusy() && !useC.IsUsing()) {
                useC.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
            if (!walkN.IsBusy() && !useComN.IsUsing()) {
                useComN.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkC.IsBusy() && !walkN.IsBusy()) {
                SwitchState(STATE_REST_STAFF_WASHING);
            }
        }

        /// <summary>
        /// After more than 3 s at the sinks, the anesthesiologist gains 30 anesthesiology skill
        /// points and is sent the finished message. The assistant stops washing and walks to the
        /// main-surgeon bed position to stay with the patient.
        /// </summary>
        private void UpdateStateRestStaffWashing()
        {
            if (m_stateData.m_timeInState > 3f) {
                Entity doct = GetDoctor(ANESTHESIOLOGIST);
                doct.GetComponent<UseComponent>().Interrupt();
                doct.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ANESTHESIOLOGY", 30);
                SendMessage(doct, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                Entity nurse = GetNurse(ASSISTANT_NURSE);
                nurse.GetComponent<UseComponent>().Interrupt();

                nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex());

                SwitchState(STATE_ASSISTANT_NURSE_GOING_TO_WAIT);
            }
        }

        /// <summary>
        /// On arrival, the assistant faces along the main-surgeon position and loops a standing
        /// idle animation.
        /// </summary>
        private void UpdateStateAssistanNurseGoingToWait()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);
            if (!nurse.GetComponent<WalkComponent>().IsBusy()) {
                nurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle", true);
                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Runs once. The assistant gains patient-care skill points, is sent the message to wait
        /// with the patient, and is set as the patient's watching nurse. The room reservation made
        /// in Activate is released, and the script moves to IDLE.
        /// </summary>
        private void UpdateStateProcedureFinished()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);
            nurse.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_QUALIF_PATIENT_CARE", 30);

            SendMessage(nurse, new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_watchingNurse = nurse;

            if (m_stateData.m_procedureScene.m_room.GetEntity() != null) {
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
            }

            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Covers are two equipment objects, slots 0 and 1, whose frames encode their look: cover
        /// uses 1/1, uncover 0/0, wound open 1/3, and closed 1/1. Each helper also sets the
        /// patient's lying animation to match.
        /// </summary>
        private void CoverPatient()
        {
            TileObject coverPatient = GetEquipment(0);
            TileObject coverPatient1 = GetEquipment(1);
            coverPatient.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            coverPatient1.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
        }

        private void UnCoverPatient()
        {
            TileObject coverPatient = GetEquipment(0);
            TileObject coverPatient1 = GetEquipment(1);
            coverPatient.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            coverPatient1.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", true);
        }

        /// <summary>
        /// Slot 1 goes to frame 3 for the open wound, and the patient is kept on the respirator
        /// pose.
        /// </summary>
        private void MakeHoleInPatient()
        {
            TileObject coverPatient = GetEquipment(0);
            TileObject coverPatient1 = GetEquipment(1);
            coverPatient.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            coverPatient1.GetComponent<AnimatedObjectComponent>().ForceFrame(3);

            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
        }

        /// <summary>
        /// Uses the same frames as CoverPatient but keeps the respirator pose, because the patient
        /// is woken later in UpdateStateWakeUpPatient.
        /// </summary>
        private void CloseUpPatient()
        {
            TileObject coverPatient = GetEquipment(0);
            TileObject coverPatient1 = GetEquipment(1);
            coverPatient.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            coverPatient1.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);

        }

        /// <summary>
        /// For each nurse who is not walking, has no busy use, and whose animation is idle, starts
        /// a looping standing idle. The preparation states call it every tick so an arrived nurse
        /// never freezes while waiting for her partner.
        /// </summary>
        private void NursesIdleStateCheck() {
            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkComN = nurse.GetComponent<WalkComponent>();
            UseComponent useComN = nurse.GetComponent<UseComponent>();
            AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();

            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            UseComponent useComN2 = nurse2.GetComponent<UseComponent>();
            AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent>();
            WalkComponent walkN2 = nurse2.GetComponent<WalkComponent>();

            if (!walkComN.IsBusy() && !useComN.IsBusy() && anim.IsIdle()) {
                anim.PlayAnimation("stand_idle", true);
            }
            if (!walkN2.IsBusy() && !useComN2.IsBusy() && anim2.IsIdle()) {
                anim2.PlayAnimation("stand_idle", true);
            }
        }

        /// <summary>
        /// Two one-off reactions for the assistant at the bed, each behind its own latch. On
        /// arrival she faces the bed and idles. Once she has arrived and the patient is
        /// BeingTreated, she shows a single exclamation bubble.
        /// </summary>
        private void CheckAsistantNursePreparingPatient()
        {
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkN2 = nurse2.GetComponent<WalkComponent>();
            AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent>();

            if (!walkN2.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1) {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                anim2.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
                anim2.PlayAnimation("stand_idle", true);
            }

            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent hospital = patient.GetComponent<HospitalizationComponent>();

            if (!walkN2.IsBusy() && hospital.m_state.m_hospitalizationState == HospitalizationState.BeingTreated && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2) < 1) {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 1);
                SpeakCharacter(nurse2, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2);
            }
        }

        /// <summary>
        /// Gives the assistant a looping idle animation once after each walk. The latch ACTION_1
        /// must be cleared by the state that sends her walking, or this does nothing.
        /// </summary>
        private void CheckAsistantNurseWalk()
        {
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkN2 = nurse2.GetComponent<WalkComponent>();
            AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent>();

            if (!walkN2.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1) {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                anim2.PlayAnimation("stand_idle", true);
            }
        }

        /// <summary>
        /// Starts the surgery nurse's use of whatever she has reserved, until interrupted, once she
        /// is no longer walking and not already using.
        /// </summary>
        private void CheckSurgeryNurseInstruments()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkN = nurse.GetComponent<WalkComponent>();
            UseComponent useComN = nurse.GetComponent<UseComponent>();

            if (!walkN.IsBusy() && !useComN.IsUsing()) {
                useComN.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
        }

        /// <summary>
        /// Fixes the anesthesiologist's sitting direction to the current facing, then queues typing
        /// in, idle and out. The queued animations finish on their own, which later idle checks on
        /// the anesthesiologist rely on.
        /// </summary>
        private void AnesteziologistMachineCheck()
        {
            Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anim2 = doct2.GetComponent<AnimModelComponent>();
            doct2.GetComponent<WalkComponent>().ForceSittingDirection(doct2.GetComponent<AnimModelComponent>().m_state.m_direction);
            anim2.QueueAnimation("sit_type_in", false, true);
            anim2.QueueAnimation("sit_type_idle", false, false);
            anim2.QueueAnimation("sit_type_out", false, false);
        }

        /// <summary>
        /// Same pattern as AnesteziologistMachineCheck, with the relax-at-computer animation set.
        /// </summary>
        private void AnesteziologistPatientCheck()
        {
            Entity doct2 = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anim2 = doct2.GetComponent<AnimModelComponent>();
            doct2.GetComponent<WalkComponent>().ForceSittingDirection(doct2.GetComponent<AnimModelComponent>().m_state.m_direction);
            anim2.QueueAnimation("sit_relax_pc_in", false, true);
            anim2.QueueAnimation("sit_relax_pc_idle", false, false);
            anim2.QueueAnimation("sit_relax_pc_out", false, false);
        }

        /// <summary>
        /// Chooses the request bubble from PARAM_ITEM_ROUNDS: 0 asks for the hacksaw, 1 for the
        /// drill, 2 for the prosthesis, and 3 or more shows no bubble. It only reads the counter.
        /// </summary>
        private void CheckPleaseBubble()
        {
            Entity doct = GetDoctor(SURGEON);
            if(GetParam(PARAM_ITEM_ROUNDS) < 1){
                SpeakCharacter(doct, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_HACKSAW_PLEASE", 2);
            }
            else if (GetParam(PARAM_ITEM_ROUNDS) < 2) {
                SpeakCharacter(doct, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_DRILL_PLEASE", 2);
            }
            else if (GetParam(PARAM_ITEM_ROUNDS) < 3){
                SpeakCharacter(doct, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_PROSTHESIS_PLEASE", 2);        
            }
        }

        /// <summary>
        /// Shows the use bubble for the current tool and advances PARAM_ITEM_ROUNDS by one, so 0
        /// becomes 1 (hacksaw), 1 becomes 2 (drill) and 2 becomes 3 (prosthesis). At 3 or more it
        /// changes nothing.
        /// </summary>
        private void CheckUseBubble()
        {
            Entity doct = GetDoctor(SURGEON);
            if (GetParam(PARAM_ITEM_ROUNDS) < 1) {
                SetParam(PARAM_ITEM_ROUNDS, 1);
                SpeakCharacter(doct, null, "BUBBLE_HACKSAW_USE", 2);
            }
            else if (GetParam(PARAM_ITEM_ROUNDS) < 2) {
                SetParam(PARAM_ITEM_ROUNDS, 2);
                SpeakCharacter(doct, null, "BUBBLE_DRILL_USE", 2);
            }
            else if (GetParam(PARAM_ITEM_ROUNDS) < 3){
                SpeakCharacter(doct, null, "BUBBLE_PROSTHESIS_USE", 2);              
                SetParam(PARAM_ITEM_ROUNDS, 3);
            }
        }

        private void MakeRandomMess()
        {
            // Unity's integer Random.Range excludes the upper bound, so the cast value is one of 1
            // to 8. Blood is added at that bed position, converted to an integer tile vector
            // through the patient's walk component.
            BedPositions pos1 = (BedPositions)UnityEngine.Random.Range(1, 9);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().AddBlood(AsssignPosition(pos1).ToVector2i(false), true);
        }

        /// <summary>
        /// True only once UpdateStateProcedureFinished has switched to IDLE, or whenever the state
        /// data holds IDLE.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
      
    }
}
