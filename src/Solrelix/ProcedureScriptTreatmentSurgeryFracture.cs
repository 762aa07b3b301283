/*
 * Runs a fracture-surgery procedure as a string-keyed state machine. ScriptUpdate receives a frame
 * delta, adds it to m_stateData.m_timeInState and dispatches to the one UpdateState handler for
 * the current state. Each handler polls walk, use or animation completion, or a timer, before
 * issuing the next orders and calling SwitchState. Activate takes control of three doctors and two
 * nurses, stores skill levels, durations and a cycle count in numbered params, reserves the room
 * and sends the nurses to the sinks. After that come scrubbing, dressing, anesthesia, a looping
 * cut-and-pen phase, a tool phase shaped by ReplacementSurgery, closing, and a release of staff in
 * two groups. Handlers share state only through the GetParam/SetParam slots and the fixed
 * GetEquipment slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GLib;
using System.Xml.Serialization;

namespace Solrelix
{
    /// <summary>
    /// Only one UpdateState handler runs per ScriptUpdate call. Handlers learn that an order is
    /// done by polling each actor's WalkComponent, UseComponent or AnimModelComponent, so an order
    /// issued in one state is normally checked for completion by the handler of the next state.
    /// Many handlers name locals such as nurseOne or useComponentTwo by position in the method
    /// rather than by role, so read the GetDoctor/GetNurse index to know which actor is meant.
    /// </summary>
    public class ProcedureScriptTreatmentSurgeryFracture : ProcedureScript
    {
        /// <summary>
        /// State keys held in m_stateData.m_state. ScriptUpdate compares these string values with
        /// ==, so the value, not the constant name, is what selects a handler. IDLE has no handler
        /// in ScriptUpdate and is the only state for which IsIdle returns true.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        /// <summary>
        /// The constants below appear roughly in the order the handlers move through them.
        /// USING_SCALPEL, CUTTING_PATIENT and USING_PEN form a loop repeated PARAM_CYCLES + 1
        /// times. The hacksaw/drill/prosthesis states and USING_ELEC_PEN_AGAIN can also repeat,
        /// driven by PARAM_ITEM_ROUNDS.
        /// </summary>
        public const string STATE_NURSES_GOING_TO_WASH_HANDS = "NURSES_GOING_TO_WASH_HANDS";
        public const string STATE_NURSES_WASHING_HANDS = "NURSES_WASHING_HANDS";
        public const string STATE_NURSES_GOING_TO_PPEPARE = "NURSES_GOING_TO_PPEPARE";
        public const string STATE_NURSES_PPEPARIRNG = "NURSES_PPEPARIRNG";
        public const string STATE_NURSES_GOING_TO_PREPARE_PATIENT = "NURSES_GOING_TO_PPEPARE_PATIENT";
        public const string STATE_NURSES_PPEPARIRNG_PATIENT = "NURSES_PPEPARIRNG_PATIENT";
        public const string STATE_DOCTORS_GOING_TO_WASH_HANDS = "DOCTORS_GOING_TO_WASH_HANDS";
        public const string STATE_DOCTORS_WASHING_HANDS = "DOCTORS_WASHING_HANDS";
        public const string STATE_DOCTORS_GOING_TO_DRESS = "DOCTORS_GOING_TO_DRESS";
        public const string STATE_DOCTORS_DRESSING_UP = "DOCTORS_DRESSING_UP";
        public const string STATE_STAFF_GOING_TO_POSITIONS = "STAFF_GOING_TO_POSITIONS";
        public const string STATE_ANESTHEZIOLOGY_MACHINE_PREPARE = "ANESTHEZIOLOGY_MACHINE_PREPARE";
        public const string STATE_ANESTHEZIOLOGY_MACHINE_START = "ANESTHEZIOLOGY_MACHINE_START";
        public const string STATE_ANESTHEZIOLOGY_PREPARE_PATIENT = "ANESTHEZIOLOGY_PREPARE_PATIENT";
        public const string STATE_GIVING_SCALPEL = "GIVING_SCALPEL_IN";
        public const string STATE_GOING_FOR_ELEC_PEN = "GOING_FOR_ELEC_PEN";
        public const string STATE_USING_ELEC_PEN_MACHINE = "USING_ELEC_PEN_MACHINE";
        public const string STATE_GOING_WITH_ELEC_PEN = "GOING_WITH_ELEC_PEN";
        public const string STATE_GIVING_ELEC_PEN = "GIVING_ELEC_PEN";
        public const string STATE_GOING_FOR_SUCTION_PEN = "GOING_FOR_SUCTION_PEN";
        public const string STATE_USING_SUCTION_PEN_MACHINE = "USING_SUCTION_PEN_MACHINE";
        public const string STATE_GOING_WITH_SUCTION_PEN = "GOING_WITH_SUCTION_PEN";
        public const string STATE_GIVING_SUCTION_PEN = "GIVING_SUCTION_PEN";
        public const string STATE_USING_SCALPEL = "USING_SCALPEL";
        public const string STATE_CUTTING_PATIENT = "CUTTING_PATIENT";
        public const string STATE_USING_PEN = "USING_PEN";
        /// <summary>
        /// Giving and using share one pair of states for all three tools. Only the speech bubbles
        /// chosen by CheckPleaseBubble and CheckUseBubble tell the tools apart; the animations are
        /// the same for each.
        /// </summary>
        public const string STATE_GIVING_HACKSAW_DRILL_PROSTHESIS = "GIVING_HACKSAW_DRILL_PROSTHESIS";
        public const string STATE_USING_HACKSAW_DRILL_PROSTHESIS = "SUSING_HACKSAW_DRILL_PROSTHESIS";
        public const string STATE_USING_ELEC_PEN_AGAIN = "USING_ELEC_PEN_AGAIN";
        public const string STATE_CLOSING_UP_PATIENT = "CLOSING_UP_PATIENT";
        /// <summary>
        /// From START_END_SEQUENCE on, staff are released in two groups. PART_STAFF covers the main
        /// surgeon, the assistant surgeon and the surgery nurse. REST_STAFF covers the
        /// anesthesiologist and the assistant nurse, who is then left waiting with the patient.
        /// </summary>
        public const string STATE_START_END_SEQUENCE = "START_END_SEQUENCE";
        public const string STATE_PART_STAFF_GOING_TO_UNDRESS = "PART_STAFF_GOING_TO_UNDRESS";
        public const string STATE_PART_STAFF_UNDRESSING_UP = "PART_STAFF_UNDRESSING_UP";
        public const string STATE_PART_STAFF_GOING_TO_WASH = "PART_STAFF_GOING_TO_WASH";
        public const string STATE_PART_STAFF_WASHING = "PART_STAFF_WASHING";
        public const string STATE_WAKE_UP_PATIENT = "WAKE_UP_PATIENT";
        public const string STATE_GOING_TO_UNCOVER_PATIENT = "GOING_TO_UNCOVER_PATIENT";
        public const string STATE_UNCOVER_PATIENT = "UNCOVER_PATIENT";
        public const string STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE = "TURN_OFF_ANESTEZIOLOGY_MACHINE";
        public const string STATE_REST_STAFF_GOING_TO_UNDRESS = "REST_STAFF_GOING_TO_UNDRESS";
        public const string STATE_REST_STAFF_UNDRESSING_UP = "REST_STAFF_UNDRESSING_UP";
        public const string STATE_REST_STAFF_GOING_TO_WASH = "REST_STAFF_GOING_TO_WASH";
        public const string STATE_REST_STAFF_WASHING = "STATE_REST_STAFF_WASHING";
        public const string STATE_ASSISTANT_NURSE_GOING_TO_WAIT = "ASSISTANT_NURSE_GOING_TO_WAIT";
        public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";


        /// <summary>
        /// Equipment slot indices for GetEquipment. Slots 0 and 1 are used by number in
        /// CoverPatient, UnCoverPatient, MakeHoleInPatient and CloseUpPatient as a pair of table
        /// objects. Slot 0 also supplies the floor index for every walk to a bed position from
        /// BedPositionsStaff. The three sinks serve the nurses first, then the three doctors, then
        /// the washing steps at the end.
        /// </summary>
        private const int SINK_ONE = 2;
        private const int SINK_TWO = 3;
        private const int SINK_THREE = 4;

        /// <summary>
        /// One scrubs shelf per dressing actor. SCRUBS_SHELF_ONE and SCRUBS_SHELF_TWO are used
        /// again by the anesthesiologist and the assistant nurse in
        /// UpdateStateTurnOffAnesteziologyMachine, after the first release group has moved on to
        /// the sinks.
        /// </summary>
        private const int SCRUBS_SHELF_ONE = 5;
        private const int SCRUBS_SHELF_TWO = 6;
        private const int SCRUBS_SHELF_THREE = 7;

        /// <summary>
        /// Visited only while the nurses prepare: the surgery nurse goes to EQUIPMENT_CABINET and
        /// the assistant nurse to WARMING_CABINET.
        /// </summary>
        private const int WARMING_CABINET = 8;
        private const int EQUIPMENT_CABINET = 9;

        /// <summary>
        /// The surgery nurse uses SURGERY_INSTRUMENTS twice: before dressing and again while the
        /// patient is closed. The assistant nurse uses ELECTRO_MACHINE to fetch the electro pen and
        /// again near the end, and its frame is switched between 0 and 1 around those uses.
        /// </summary>
        private const int SURGERY_INSTRUMENTS = 10;
        private const int ELECTRO_MACHINE = 11;

        /// <summary>
        /// STOOL is where the anesthesiologist sits through GoSit. ANESTHETIC_MACHINE is only
        /// frame-switched, to 1 during anesthesia and back to 0 at the end. The assistant nurse
        /// uses DEFIBBRILATOR while staff take positions. SUCTION_MACHINE serves the suction pen
        /// fetch and her open-ended use in the end sequence.
        /// </summary>
        private const int STOOL = 12;
        private const int ANESTHETIC_MACHINE = 13;
        private const int DEFIBBRILATOR = 14;
        private const int SUCTION_MACHINE = 15;

        /// <summary>
        /// Slots read and written through GetParam/SetParam. Slots 0 to 3 receive the four skill
        /// levels looked up in Activate. Only the main surgeon's level, taken from a local, affects
        /// control flow, through PARAM_CYCLES.
        /// </summary>
        private const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL = 0;
        private const int PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL = 1;
        private const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL = 2;
        private const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL = 3;
        /// <summary>
        /// Once-per-arrival flags. A handler sets one to FLAG_REACHED the first time its actor
        /// stops walking, so the use, pose or facing is applied once while the state keeps polling.
        /// PARAM_SURGERY_NURSE_CHECK is used at the sinks, cleared when both nurses have arrived,
        /// and used again in STAFF_GOING_TO_POSITIONS.
        /// </summary>
        private const int PARAM_MAIN_SURGEON_CHECK = 4;

        private const int PARAM_ASSISTANT_SURGEON_CHECK = 5;
        private const int PARAM_ANESTHEZIOLOGIST_CHECK = 6;
        private const int PARAM_SURGERY_NURSE_CHECK = 7;
        /// <summary>
        /// The assistant nurse has two flags. ACTION_1 is cleared before each phase that reuses it:
        /// after the sink walk, at anesthesia, after the electro pen hand-over, in
        /// START_END_SEQUENCE and in PART_STAFF_GOING_TO_WASH. ACTION_2 only guards the exclamation
        /// bubble in CheckAsistantNursePreparingPatient and is cleared alongside ACTION_1 at
        /// anesthesia.
        /// </summary>
        private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 = 8;
        private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2 = 9;
        /// <summary>
        /// PARAM_CYCLES counts the extra scalpel passes still to run, and USING_PEN decrements it.
        /// PARAM_CYCLES_SWITCH has two jobs. It flips on each cut pass to alternate electro pen and
        /// suction, is cleared when the loop ends, and is then the 'replacement tool rounds
        /// finished' flag read by ReplacementSurgeryCheck and the tool handlers.
        /// </summary>
        private const int PARAM_CYCLES = 10;
        private const int PARAM_CYCLES_SWITCH = 11;
        /// <summary>
        /// PARAM_ITEM_ROUNDS counts replacement tool rounds from 0 to 3: hacksaw, drill,
        /// prosthesis. CheckUseBubble advances it and CheckPleaseBubble only reads it.
        /// PARAM_PATIENT_OPEN makes MakeHoleInPatient run on the first cut pass only.
        /// </summary>
        private const int PARAM_ITEM_ROUNDS = 12;
        private const int PARAM_PATIENT_OPEN = 13;

        /// <summary>
        /// Per-role durations compared against m_timeInState by the timed states. Activate sets
        /// them once from GetActionTime with base values 10, 8 and 8 and each actor's skill level.
        /// The main surgeon time paces cutting, tool use and closing. The assistant time paces each
        /// pen use. The anesthesiologist time paces machine preparation.
        /// </summary>
        private const int PARAM_SURGERY_MAIN_SURGEON_TIME = 14;
        private const int PARAM_SURGERY_ASSISTANT_DOCTOR_TIME = 15;
        private const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME = 16;
        /// <summary>
        /// Values written to flag slots. Every test is '&lt; FLAG_REACHED' or '&gt; FLAG_OFF'
        /// rather than equality, so any stored value below 1 counts as not reached.
        /// </summary>
        private const float FLAG_OFF = 0.0f;
        private const float FLAG_REACHED = 1.0f;

        /// <summary>
        /// Doctor indices for GetDoctor. SURGEON and ASSISTANT also index
        /// RequiredDoctorQualifications to get skill IDs, in Activate and in
        /// UpdateStatePartStaffWashing. The anesthesiologist's skill ID is a fixed string instead.
        /// </summary>
        private const int SURGEON = 0;
        private const int ANESTHESIOLOGIST = 1;
        private const int ASSISTANT = 2;

        /// <summary>
        /// Nurse indices for GetNurse. The literal 1 in UpdateStateProcedureFinished has the same
        /// value as ASSISTANT_NURSE.
        /// </summary>
        private const int SURGERY_NURSE = 0;
        private const int ASSISTANT_NURSE = 1;

        /// <summary>
        /// Adds the frame delta before dispatching, so a timed handler's comparison includes the
        /// current frame. A state that matches no branch, such as IDLE, runs no handler, but its
        /// time still accumulates. Because the chain is else-if, a state entered by SwitchState
        /// during this call is first handled on the next call, one frame later.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            // Branches follow the order of the procedure. Each frame the strings are compared from
            // the top until one matches, so states near the end of the procedure pass through the
            // most comparisons.
            if (m_stateData.m_state == STATE_NURSES_GOING_TO_WASH_HANDS)
            {
                UpdateStateNursesGoingToWashHands();
            }
            else if (m_stateData.m_state == STATE_NURSES_WASHING_HANDS)
            {
                UpdateStateNursesWashingHands();
            }
            else if (m_stateData.m_state == STATE_NURSES_GOING_TO_PPEPARE)
            {
                UpdateStateNursesGoingToPrepare();
            }
            else if (m_stateData.m_state == STATE_NURSES_PPEPARIRNG)
            {
                UpdateStateNursesPreparing();
            }
            else if (m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE_PATIENT)
            {
                UpdateStateNursesGoingToPreparePatient();
            }
            else if (m_stateData.m_state == STATE_NURSES_PPEPARIRNG_PATIENT)
            {
                UpdateStateNursesPreparingPatient();
            }
            else if (m_stateData.m_state == STATE_DOCTORS_GOING_TO_WASH_HANDS)
            {
                UpdateStateDoctorsGoingToWashHands();
            }
            else if (m_stateData.m_state == STATE_DOCTORS_WASHING_HANDS)
            {
                UpdateStateDoctorsWashingHands();
            }
            else if (m_stateData.m_state == STATE_DOCTORS_GOING_TO_DRESS)
            {
                UpdateStateDoctorsGoingToDress();
            }
            else if (m_stateData.m_state == STATE_DOCTORS_DRESSING_UP)
            {
                UpdateStateDoctorsDressingUp();
            }
            else if (m_stateData.m_state == STATE_STAFF_GOING_TO_POSITIONS)
            {
                UpdateStateStaffGoingToPositions();
            }
            else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_PREPARE)
            {
                UpdateStateAnestheziologyMachinePrepare();
            }
            else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_START)
            {
                UpdateStateAnestheziologyMachineStart();
            }
            else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_PREPARE_PATIENT)
            {
                UpdateStateAnestheziologyPatientPrepare();
            }
            else if (m_stateData.m_state == STATE_GIVING_SCALPEL)
            {
                UpdateStateGivingScalpel();
            }
            else if (m_stateData.m_state == STATE_GOING_FOR_ELEC_PEN)
            {
                UpdateStateGoingForElecPen();
            }
            else if (m_stateData.m_state == STATE_USING_ELEC_PEN_MACHINE)
            {
                UpdateStateUsingElecPenMachine();
            }
            else if (m_stateData.m_state == STATE_GOING_WITH_ELEC_PEN)
            {
                UpdateStateGoingWithElecPen();
            }
            else if (m_stateData.m_state == STATE_GIVING_ELEC_PEN)
            {
                UpdateStateGivingElecPen();
            }
            else if (m_stateData.m_state == STATE_GOING_FOR_SUCTION_PEN)
            {
                UpdateStateGoingForSuctionPen();
            }
            else if (m_stateData.m_state == STATE_USING_SUCTION_PEN_MACHINE)
            {
                UpdateStateUsingSuctionPenMachine();
            }
            else if (m_stateData.m_state == STATE_GOING_WITH_SUCTION_PEN)
            {
                UpdateStateGoingWithSuctionPen();
            }
            else if (m_stateData.m_state == STATE_GIVING_SUCTION_PEN)
            {
                UpdateStateGivingSuctionPen();
            }
            else if (m_stateData.m_state == STATE_USING_SCALPEL)
            {
                UpdateStateUsingScalpel();
            }
            else if (m_stateData.m_state == STATE_CUTTING_PATIENT)
            {
                UpdateStateCuttingPatient();
            }
            else if (m_stateData.m_state == STATE_USING_PEN)
            {
                UpdateStateUsingPen();
            }
            else if (m_stateData.m_state == STATE_GIVING_HACKSAW_DRILL_PROSTHESIS)
            {
                UpdateStateGivingHacksawDrillProsthesis();
            }
            else if (m_stateData.m_state == STATE_USING_HACKSAW_DRILL_PROSTHESIS)
            {
                UpdateStateUsingHacksawDrillProsthesis();
            }
            else if (m_stateData.m_state == STATE_USING_ELEC_PEN_AGAIN)
            {
                UpdateStateUsingElecPenAgain();
            }
            else if (m_stateData.m_state == STATE_CLOSING_UP_PATIENT)
            {
                UpdateStateClosingUpPatient();
            }
            else if (m_stateData.m_state == STATE_START_END_SEQUENCE)
            {
                UpdateStateStartEndSequence();
            }
            else if (m_stateData.m_state == STATE_PART_STAFF_GOING_TO_UNDRESS)
            {
                UpdateStatePartStaffGoingToUndress();
            }
            else if (m_stateData.m_state == STATE_PART_STAFF_UNDRESSING_UP)
            {
                UpdateStatePartStaffUndressingUp();
            }
            else if (m_stateData.m_state == STATE_PART_STAFF_GOING_TO_WASH)
            {
                UpdateStatePartStaffGoingToWash();
            }
            else if (m_stateData.m_state == STATE_PART_STAFF_WASHING)
            {
                UpdateStatePartStaffWashing();
            }
            else if (m_stateData.m_state == STATE_WAKE_UP_PATIENT)
            {
                UpdateStateWakeUpPatient();
            }
            else if (m_stateData.m_state == STATE_GOING_TO_UNCOVER_PATIENT)
            {
                UpdateStateGoingToUncoverPatient();
            }
            else if (m_stateData.m_state == STATE_UNCOVER_PATIENT)
            {
                UpdateStateUncoverPatient();
            }
            else if (m_stateData.m_state == STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE)
            {
                UpdateStateTurnOffAnesteziologyMachine();
            }
            else if (m_stateData.m_state == STATE_REST_STAFF_GOING_TO_UNDRESS)
            {
                UpdateStateRestStaffGoingToUndress();
            }
            else if (m_stateData.m_state == STATE_REST_STAFF_UNDRESSING_UP)
            {
                UpdateStateRestStaffUndressingUp();
            }
            else if (m_stateData.m_state == STATE_REST_STAFF_GOING_TO_WASH)
            {
                UpdateStateRestStaffGoingToWash();
            }
            else if (m_stateData.m_state == STATE_REST_STAFF_WASHING)
            {
                UpdateStateRestStaffWashing();
            }
            else if (m_stateData.m_state == STATE_ASSISTANT_NURSE_GOING_TO_WAIT)
            {
                UpdateStateAssistanNurseGoingToWait();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
            {
                UpdateStateProcedureFinished();
            }
        }

        /// <summary>
        /// Leaves IDLE and sets up everything the later handlers read from params. It assumes all
        /// three GetDoctor and both GetNurse lookups return entities, and it dereferences each
        /// without a check. The OVERRIDE_BY_PROCEDURE_SCRIPT messages go to all five actors before
        /// any walk or reserve order is issued.
        /// </summary>
        public override void Activate()
        {
            // Index-to-role mapping used throughout: 0 is the main surgeon, 2 the assistant
            // surgeon, 1 the anesthesiologist.
            Entity mainSurgeon = GetDoctor(SURGEON);
            Entity assistantSurgeon = GetDoctor(ASSISTANT);
            Entity anesteziology = GetDoctor(ANESTHESIOLOGIST);

            this.SendMessage(mainSurgeon, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            this.SendMessage(assistantSurgeon, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            this.SendMessage(anesteziology, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            Entity surgeryNurse = GetNurse(SURGERY_NURSE);
            Entity assistantNurse = GetNurse(ASSISTANT_NURSE);

            this.SendMessage(surgeryNurse, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            this.SendMessage(assistantNurse, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            TileObject sinkOne = GetEquipment(SINK_ONE);
            TileObject sinkTwo = GetEquipment(SINK_TWO);

            // The surgery nurse takes SINK_ONE and the assistant nurse SINK_TWO. SINK_THREE stays
            // free. CallDoctors sends the doctors to all three sinks only after
            // UpdateStateNursesWashingHands has seen both nurses' sink uses end.
            surgeryNurse.GetComponent<WalkComponent>().SetDestination(sinkOne.GetDefaultUsePosition(), sinkOne.GetFloorIndex(), MovementType.WALKING);
            surgeryNurse.GetComponent<UseComponent>().ReserveObject(sinkOne);

            assistantNurse.GetComponent<WalkComponent>().SetDestination(sinkTwo.GetDefaultUsePosition(), sinkTwo.GetFloorIndex(), MovementType.WALKING);
            assistantNurse.GetComponent<UseComponent>().ReserveObject(sinkTwo);

            //get skills
            string mainSurgeonSkillId = m_stateData.GetProcedure().RequiredDoctorQualifications[SURGEON].Entry.DatabaseID.ToString();
            float mainSurgeonSkillLevel = mainSurgeon.GetComponent<EmployeeComponent>().GetSkillLevel(mainSurgeonSkillId);
            SetParam(PARAM_PROCEDURE_MAIN_SURGEON_SKILL, mainSurgeonSkillLevel);

            string assistantSurgeonSkillId = m_stateData.GetProcedure().RequiredDoctorQualifications[ASSISTANT].Entry.DatabaseID.ToString();
            float assistantSurgeonSkillLevel = assistantSurgeon.GetComponent<EmployeeComponent>().GetSkillLevel(assistantSurgeonSkillId);
            SetParam(PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL, assistantSurgeonSkillLevel);

            // The anesthesiologist and the surgery nurse use fixed skill IDs. The same strings are
            // used again when skill points are awarded at the end of the procedure.
            string anesteziologySkillId = "SKILL_DOC_SPEC_ANESTHESIOLOGY";
            float anesteziologySkillLevel = anesteziology.GetComponent<EmployeeComponent>().GetSkillLevel(anesteziologySkillId);
            SetParam(PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL, anesteziologySkillLevel);

            string surgeryNurseSkillId = "SKILL_NURSE_SPEC_MEDICAL_SURGERY";
            float surgeryNurseSkillLevel = surgeryNurse.GetComponent<EmployeeComponent>().GetSkillLevel(surgeryNurseSkillId);
            SetParam(PARAM_PROCEDURE_SURGERY_NURSE_SKILL, surgeryNurseSkillLevel);

            // Durations are computed once here. A skill change during the procedure does not alter
            // them. The base values are 10 for the main surgeon and 8 for the assistant and the
            // anesthesiologist.
            SetParam(PARAM_SURGERY_MAIN_SURGEON_TIME, GetActionTime(mainSurgeon, 10, mainSurgeonSkillLevel));
            SetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME, GetActionTime(assistantSurgeon, 8, assistantSurgeonSkillLevel));

            SetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME, GetActionTime(anesteziology, 8, anesteziologySkillLevel));
            // A skill of exactly 3 takes the else branch and gets 4. Worked through USING_PEN:
            // with 2 the counter goes 2→1 after the first pass and 1→0 after the second, and the
            // third pass exits the loop. So 2 gives three cut passes and 4 gives five.
            if(mainSurgeonSkillLevel > 3)
            {
                SetParam(PARAM_CYCLES, 2);
            }
            else
            {
                SetParam(PARAM_CYCLES, 4);
            }
            

            // The room is marked as reserved by this script only when the room entity exists.
            // UpdateStateProcedureFinished clears it under the same null check.
            if (m_stateData.m_procedureScene.m_room.GetEntity() != null)
            {
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = this;
            }

            // The only transition out of IDLE in this class.
            SwitchState(STATE_NURSES_GOING_TO_WASH_HANDS);
        }

        /// <summary>
        /// True before Activate and after UpdateStateProcedureFinished switches back to IDLE. Every
        /// state in between reports busy, including PROCEDURE_FINISHED before its one-frame handler
        /// has run.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// Each nurse starts a single sink use once she has stopped walking and is not already
        /// using. The check flags make that Activate call happen once per nurse while this state
        /// keeps polling. The state ends when neither nurse is walking, which can be the same frame
        /// the uses start. Both flags are then cleared for reuse.
        /// </summary>
        private void UpdateStateNursesGoingToWashHands()
        {
            Entity nurseOne = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentOne = nurseOne.GetComponent<WalkComponent>();
            UseComponent useComponentOne = nurseOne.GetComponent<UseComponent>();

            Entity nurseTwo = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentTwo = nurseTwo.GetComponent<WalkComponent>();
            UseComponent useComponentTwo = nurseTwo.GetComponent<UseComponent>();

            if (!walkComponentOne.IsBusy() && !useComponentOne.IsUsing() && GetParam(PARAM_SURGERY_NURSE_CHECK) < FLAG_REACHED)
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, FLAG_REACHED);
                useComponentOne.Activate(UseComponentMode.SINGLE_USE);
            }

            if (!walkComponentTwo.IsBusy() && !useComponentTwo.IsUsing() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < FLAG_REACHED)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, FLAG_REACHED);
                useComponentTwo.Activate(UseComponentMode.SINGLE_USE);
            }
            // Gives any nurse who is neither walking nor using a looping stand_idle while the
            // other is still busy.
            NursesIdleStateCheck();
            if (!walkComponentOne.IsBusy() && !walkComponentTwo.IsBusy())
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, FLAG_OFF);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, FLAG_OFF);
                SwitchState(STATE_NURSES_WASHING_HANDS);
            }
        }

        /// <summary>
        /// Waits on UseComponent.IsBusy for both sink uses to end. Then it reserves one scrubs
        /// shelf per nurse and starts the walks. SetDestination before ReserveObject is the order
        /// used for almost every object in this class.
        /// </summary>
        private void UpdateStateNursesWashingHands()
        {
            Entity nurseOne = GetNurse(SURGERY_NURSE);
            UseComponent useComponentOne = nurseOne.GetComponent<UseComponent>();

            Entity nurseTwo = GetNurse(ASSISTANT_NURSE);
            UseComponent useComponentTwo = nurseTwo.GetComponent<UseComponent>();
            NursesIdleStateCheck();
            if (!useComponentOne.IsBusy() && !useComponentTwo.IsBusy())
            {
                TileObject scrubsShelfOne = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject scrubsShelfTwo = GetEquipment(SCRUBS_SHELF_TWO);

                nurseOne.GetComponent<WalkComponent>().SetDestination(scrubsShelfOne.GetDefaultUsePosition(), scrubsShelfOne.GetFloorIndex(), MovementType.WALKING);
                nurseOne.GetComponent<UseComponent>().ReserveObject(scrubsShelfOne);

                nurseTwo.GetComponent<WalkComponent>().SetDestination(scrubsShelfTwo.GetDefaultUsePosition(), scrubsShelfTwo.GetFloorIndex(), MovementType.WALKING);
                nurseTwo.GetComponent<UseComponent>().ReserveObject(scrubsShelfTwo);

                SwitchState(STATE_NURSES_GOING_TO_PPEPARE);
            }
        }

        /// <summary>
        /// Guards against repeated activation with !IsUsing alone and no check flag, unlike the
        /// sink step. The state ends once both nurses have stopped walking.
        /// </summary>
        private void UpdateStateNursesGoingToPrepare()
        {
            Entity nurseOne = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentOne = nurseOne.GetComponent<WalkComponent>();
            UseComponent useComponentOne = nurseOne.GetComponent<UseComponent>();

            Entity nurseTwo = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentTwo = nurseTwo.GetComponent<WalkComponent>();
            UseComponent useComponentTwo = nurseTwo.GetComponent<UseComponent>();

            if (!walkComponentOne.IsBusy() && !useComponentOne.IsUsing())
            {
                useComponentOne.Activate(UseComponentMode.SINGLE_USE);
            }

            if (!walkComponentTwo.IsBusy() && !useComponentTwo.IsUsing())
            {
                useComponentTwo.Activate(UseComponentMode.SINGLE_USE);
            }
            NursesIdleStateCheck();
            if (!walkComponentOne.IsBusy() && !walkComponentTwo.IsBusy())
            {
                SwitchState(STATE_NURSES_PPEPARIRNG);
            }
        }

        /// <summary>
        /// Once neither nurse is using her shelf, the surgery nurse goes to EQUIPMENT_CABINET and
        /// the assistant nurse to WARMING_CABINET. Clothing is forced here, as the nurses leave the
        /// shelves, rather than in the shelf state.
        /// </summary>
        private void UpdateStateNursesPreparing()
        {
            Entity nurseOne = GetNurse(SURGERY_NURSE);
            UseComponent useComponentOne = nurseOne.GetComponent<UseComponent>();

            Entity nurseTwo = GetNurse(ASSISTANT_NURSE);
            UseComponent useComponentTwo = nurseTwo.GetComponent<UseComponent>();
            NursesIdleStateCheck();
            if (!useComponentOne.IsUsing() && !useComponentTwo.IsUsing())
            {
                TileObject equipmentCabinet = GetEquipment(EQUIPMENT_CABINET);
                TileObject warmingCabinet = GetEquipment(WARMING_CABINET);

                nurseOne.GetComponent<WalkComponent>().SetDestination(equipmentCabinet.GetDefaultUsePosition(), equipmentCabinet.GetFloorIndex(), MovementType.WALKING);
                nurseOne.GetComponent<UseComponent>().ReserveObject(equipmentCabinet);

                // The surgery dress-code colour is read from the surgery nurse's department and
                // applied to both nurses. The surgery nurse gets the surgeon style pair and the
                // assistant nurse the scrubs pair.
                GameDBColor dressCodeColour = nurseOne.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                nurseOne.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCodeColour);
                nurseTwo.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, dressCodeColour);

                nurseTwo.GetComponent<WalkComponent>().SetDestination(warmingCabinet.GetDefaultUsePosition(), warmingCabinet.GetFloorIndex(), MovementType.WALKING);
                nurseTwo.GetComponent<UseComponent>().ReserveObject(warmingCabinet);

                SwitchState(STATE_NURSES_GOING_TO_PREPARE_PATIENT);
            }
        }

        /// <summary>
        /// Same arrive-then-single-use pattern as UpdateStateNursesGoingToPrepare, this time at the
        /// two cabinets.
        /// </summary>
        private void UpdateStateNursesGoingToPreparePatient()
        {
            Entity nurseOne = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentOne = nurseOne.GetComponent<WalkComponent>();
            UseComponent useComponentOne = nurseOne.GetComponent<UseComponent>();

            Entity nurseTwo = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentTwo = nurseTwo.GetComponent<WalkComponent>();
            UseComponent useComponentTwo = nurseTwo.GetComponent<UseComponent>();

            if (!walkComponentOne.IsBusy() && !useComponentOne.IsUsing())
            {
                useComponentOne.Activate(UseComponentMode.SINGLE_USE);
            }

            if (!walkComponentTwo.IsBusy() && !useComponentTwo.IsUsing())
            {
                useComponentTwo.Activate(UseComponentMode.SINGLE_USE);
            }
            NursesIdleStateCheck();
            if (!walkComponentOne.IsBusy() && !walkComponentTwo.IsBusy())
            {
                SwitchState(STATE_NURSES_PPEPARIRNG_PATIENT);
            }
        }

        /// <summary>
        /// After both cabinet uses end, CallDoctors starts the doctors toward the sinks in the same
        /// frame. The surgery nurse walks to and reserves SURGERY_INSTRUMENTS. The assistant nurse
        /// walks to the main surgeon's bed position and reserves nothing. AsssignPosition converts
        /// the BedPositionsStaff entry into a destination, and slot 0 gives the floor.
        /// </summary>
        private void UpdateStateNursesPreparingPatient()
        {
            Entity nurseOne = GetNurse(SURGERY_NURSE);
            UseComponent useComponentOne = nurseOne.GetComponent<UseComponent>();

            Entity nurseTwo = GetNurse(ASSISTANT_NURSE);
            UseComponent useComponentTwo = nurseTwo.GetComponent<UseComponent>();
            NursesIdleStateCheck();
            if (!useComponentOne.IsUsing() && !useComponentTwo.IsUsing())
            {
                CallDoctors();

                TileObject surgeryEquipment = GetEquipment(SURGERY_INSTRUMENTS);
                nurseOne.GetComponent<WalkComponent>().SetDestination(surgeryEquipment.GetDefaultUsePosition(), surgeryEquipment.GetFloorIndex(), MovementType.WALKING);
                nurseOne.GetComponent<UseComponent>().ReserveObject(surgeryEquipment);

                nurseTwo.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                SwitchState(STATE_DOCTORS_GOING_TO_WASH_HANDS);
            }
        }
        /// <summary>
        /// Sends the main surgeon to SINK_ONE, the assistant surgeon to SINK_TWO and the
        /// anesthesiologist to SINK_THREE, each with a reservation. Their open-ended uses are
        /// started in UpdateStateDoctorsGoingToWashHands.
        /// </summary>
        private void CallDoctors()
        {
            Entity surgeon = GetDoctor(SURGEON);
            Entity anesteziology = GetDoctor(ANESTHESIOLOGIST);
            Entity assistantSurgeon = GetDoctor(ASSISTANT);

            TileObject mainSink = GetEquipment(SINK_ONE);
            TileObject leftSink = GetEquipment(SINK_TWO);
            TileObject rightSink = GetEquipment(SINK_THREE);

            surgeon.GetComponent<WalkComponent>().SetDestination(mainSink.GetDefaultUsePosition(), mainSink.GetFloorIndex(), MovementType.WALKING);
            surgeon.GetComponent<UseComponent>().ReserveObject(mainSink);

            assistantSurgeon.GetComponent<WalkComponent>().SetDestination(leftSink.GetDefaultUsePosition(), leftSink.GetFloorIndex(), MovementType.WALKING);
            assistantSurgeon.GetComponent<UseComponent>().ReserveObject(leftSink);

            anesteziology.GetComponent<WalkComponent>().SetDestination(rightSink.GetDefaultUsePosition(), rightSink.GetFloorIndex(), MovementType.WALKING);
            anesteziology.GetComponent<UseComponent>().ReserveObject(rightSink);
        }

        /// <summary>
        /// Polls five actors. The three doctors and the surgery nurse each start an
        /// UNTIL_INTERRUPTED use when they arrive: the doctors at their sinks, the nurse at the
        /// instruments. The assistant nurse is handled by CheckAsistantNursePreparingPatient. The
        /// state moves on only when none of the four is walking and the patient's hospitalization
        /// state is BeingTreated. Until the patient reaches that state, the team stays here with
        /// their uses running.
        /// </summary>
        private void UpdateStateDoctorsGoingToWashHands()
        {
            CheckAsistantNursePreparingPatient();

            Entity surgeon = GetDoctor(SURGEON);
            WalkComponent walkComponentOne = surgeon.GetComponent<WalkComponent>();
            UseComponent useComponentOne = surgeon.GetComponent<UseComponent>();

            Entity asitantDOctor = GetDoctor(ASSISTANT);
            WalkComponent walkComponentTwo = asitantDOctor.GetComponent<WalkComponent>();
            UseComponent useComponentTwo = asitantDOctor.GetComponent<UseComponent>();

            Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkComponentThree = anesthesiologist.GetComponent<WalkComponent>();
            UseComponent useComponentThree = anesthesiologist.GetComponent<UseComponent>();

            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentFour = surgeryNurse.GetComponent<WalkComponent>();
            UseComponent useComponentFour = surgeryNurse.GetComponent<UseComponent>();

            if (!walkComponentOne.IsBusy() && !useComponentOne.IsUsing())
            {
                useComponentOne.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentTwo.IsBusy() && !useComponentTwo.IsUsing())
            {
                useComponentTwo.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentThree.IsBusy() && !useComponentThree.IsUsing())
            {
                useComponentThree.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            // The surgery nurse's open-ended instrument use started here is ended in
            // UpdateStateDoctorsGoingToDress through IsUsing(surgeryInstruments).
            if (!walkComponentFour.IsBusy() && !useComponentFour.IsUsing())
            {
                useComponentFour.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent patientHospitalizationComponent = patient.GetComponent<HospitalizationComponent>();

            if (!walkComponentOne.IsBusy() && !walkComponentTwo.IsBusy() && !walkComponentThree.IsBusy() && !walkComponentFour.IsBusy() && patientHospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.BeingTreated)
            {
                Entity nurse = this.GetNurse(ASSISTANT_NURSE);
                AnimModelComponent animModelComponentNurse = nurse.GetComponent<AnimModelComponent>();
                // cover_patient is queued on the assistant nurse. UpdateStateDoctorsWashingHands
                // waits for her animation to be idle before calling CoverPatient, so the table
                // frames change after the animation.
                animModelComponentNurse.QueueAnimation("cover_patient", false, true);
                SwitchState(STATE_DOCTORS_WASHING_HANDS);
            }
        }

        /// <summary>
        /// Two independent triggers. When the cover animation is idle, CoverPatient runs and the
        /// main surgeon is taken off his sink and sent to SCRUBS_SHELF_ONE. That block runs on any
        /// poll where the nurse's animation is idle. Once m_timeInState exceeds 3, the assistant
        /// surgeon and anesthesiologist are sent to shelves two and three and the state ends, so
        /// the timer alone decides when this state ends.
        /// </summary>
        private void UpdateStateDoctorsWashingHands()
        {
            Entity nurse = this.GetNurse(ASSISTANT_NURSE);
            AnimModelComponent animModelComponent = nurse.GetComponent<AnimModelComponent>();

            if (animModelComponent.IsIdle())
            {
                CoverPatient();
                animModelComponent.PlayAnimation("stand_look_idle", true);

                Entity surgeon = GetDoctor(SURGEON);
                // Interrupt ends the UNTIL_INTERRUPTED sink use from the previous state before the
                // surgeon is given the shelf reservation.
                surgeon.GetComponent<UseComponent>().Interrupt();

                TileObject scrubsShelfOne = GetEquipment(SCRUBS_SHELF_ONE);
                surgeon.GetComponent<WalkComponent>().SetDestination(scrubsShelfOne.GetDefaultUsePosition(), scrubsShelfOne.GetFloorIndex(), MovementType.WALKING);
                surgeon.GetComponent<UseComponent>().ReserveObject(scrubsShelfOne);
            }

            // The fixed wait of 3 is the only hand-washing time the assistant surgeon and
            // anesthesiologist get. It does not depend on skill.
            if (m_stateData.m_timeInState > 3)
            {
                Entity asitantDOctor = GetDoctor(ASSISTANT);
                asitantDOctor.GetComponent<UseComponent>().Interrupt();

                Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
                anesthesiologist.GetComponent<UseComponent>().Interrupt();

                TileObject scrubsShelfTwo = GetEquipment(SCRUBS_SHELF_TWO);
                TileObject scrubsShelfThree = GetEquipment(SCRUBS_SHELF_THREE);

                asitantDOctor.GetComponent<WalkComponent>().SetDestination(scrubsShelfTwo.GetDefaultUsePosition(), scrubsShelfTwo.GetFloorIndex(), MovementType.WALKING);
                asitantDOctor.GetComponent<UseComponent>().ReserveObject(scrubsShelfTwo);

                anesthesiologist.GetComponent<WalkComponent>().SetDestination(scrubsShelfThree.GetDefaultUsePosition(), scrubsShelfThree.GetFloorIndex(), MovementType.WALKING);
                anesthesiologist.GetComponent<UseComponent>().ReserveObject(scrubsShelfThree);

                SwitchState(STATE_DOCTORS_GOING_TO_DRESS);
            }
        }

        /// <summary>
        /// First ends the surgery nurse's instrument use if it is still running, sets the
        /// instruments to frame 1 and gives her an idle loop. The IsUsing(surgeryInstruments) test
        /// makes this happen only while that object is in use. Each doctor then starts an
        /// open-ended shelf use on arrival, and the state ends when all three have stopped walking.
        /// </summary>
        private void UpdateStateDoctorsGoingToDress()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            UseComponent useComponentOne = nurse.GetComponent<UseComponent>();
            TileObject surgeryInstruments = GetEquipment(SURGERY_INSTRUMENTS);

            if (useComponentOne.IsUsing(surgeryInstruments))
            {
                useComponentOne.Interrupt();
                surgeryInstruments.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                AnimModelComponent animModelComponentOne = nurse.GetComponent<AnimModelComponent>();
                animModelComponentOne.PlayAnimation("stand_look_idle", true);

            }

            Entity surgeon = GetDoctor(SURGEON);
            WalkComponent walkComponentOne = surgeon.GetComponent<WalkComponent>();
            UseComponent useComponentTwo = surgeon.GetComponent<UseComponent>();

            Entity asitantDOctor = GetDoctor(ASSISTANT);
            WalkComponent walkComponentTwo = asitantDOctor.GetComponent<WalkComponent>();
            UseComponent useComponentThree = asitantDOctor.GetComponent<UseComponent>();

            Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkComponentThree = anesthesiologist.GetComponent<WalkComponent>();
            UseComponent useComponentFour = anesthesiologist.GetComponent<UseComponent>();

            if (!walkComponentOne.IsBusy() && !useComponentTwo.IsUsing())
            {
                useComponentTwo.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentTwo.IsBusy() && !useComponentThree.IsUsing())
            {
                useComponentThree.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentThree.IsBusy() && !useComponentFour.IsUsing())
            {
                useComponentFour.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentOne.IsBusy() && !walkComponentTwo.IsBusy() && !walkComponentThree.IsBusy())
            {
                SwitchState(STATE_DOCTORS_DRESSING_UP);
            }
        }

        /// <summary>
        /// After m_timeInState passes 3, ends the three shelf uses and applies surgery clothing in
        /// the department colour: surgeon styles for both surgeons, scrubs for the
        /// anesthesiologist. Everyone is then sent to a station. The surgeons and surgery nurse go
        /// to BedPositionsStaff positions, the anesthesiologist sits at STOOL, and the assistant
        /// nurse walks to and reserves the DEFIBBRILATOR slot.
        /// </summary>
        private void UpdateStateDoctorsDressingUp()
        {
            if (m_stateData.m_timeInState > 3)
            {
                Entity surgeon = GetDoctor(SURGEON);
                surgeon.GetComponent<UseComponent>().Interrupt();

                Entity asitantDOctor = GetDoctor(ASSISTANT);
                asitantDOctor.GetComponent<UseComponent>().Interrupt();

                Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
                anesthesiologist.GetComponent<UseComponent>().Interrupt();

                Entity nurse = GetNurse(SURGERY_NURSE);

                // The colour comes from the surgery nurse's department, as it did for the nurses.
                // All five actors therefore wear the same colour.
                GameDBColor surgeryCodeColour = nurse.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                surgeon.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, surgeryCodeColour);
                asitantDOctor.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, surgeryCodeColour);
                anesthesiologist.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, surgeryCodeColour);

                Entity nurseAssistant = GetNurse(ASSISTANT_NURSE);
                WalkComponent walkComponentOne = nurseAssistant.GetComponent<WalkComponent>();
                TileObject surgeryTable = GetEquipment(DEFIBBRILATOR);

                surgeon.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                asitantDOctor.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                TileObject anesthetictable = GetEquipment(STOOL);
                // Here the reservation comes before GoSit. For the other objects the walk is
                // issued first.
                anesthesiologist.GetComponent<UseComponent>().ReserveObject(anesthetictable);
                anesthesiologist.GetComponent<WalkComponent>().GoSit(anesthetictable, MovementType.WALKING);

                nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                walkComponentOne.SetDestination(surgeryTable.GetDefaultUsePosition(), surgeryTable.GetFloorIndex(), MovementType.WALKING);
                nurseAssistant.GetComponent<UseComponent>().ReserveObject(surgeryTable);

                SwitchState(STATE_STAFF_GOING_TO_POSITIONS);
            }
        }

        /// <summary>
        /// As each actor arrives, a check flag applies its arrival pose once. The two surgeons and
        /// the surgery nurse face the orientation from AsssignOrientation for the same
        /// BedPositionsStaff entry used as their destination. The seated anesthesiologist gets
        /// queued sit_type animations instead. The assistant nurse has no flag: whenever !IsUsing
        /// passes, DEFIBBRILATOR is forced to frame 1 and an open-ended use starts. The state ends
        /// when all five have stopped walking.
        /// </summary>
        private void UpdateStateStaffGoingToPositions()
        {
            Entity surgeon = GetDoctor(SURGEON);
            WalkComponent walkComponentOne = surgeon.GetComponent<WalkComponent>();

            Entity asitantDOctor = GetDoctor(ASSISTANT);
            WalkComponent walkComponentTwo = asitantDOctor.GetComponent<WalkComponent>();

            Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkComponentThree = anesthesiologist.GetComponent<WalkComponent>();

            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentFour = nurse.GetComponent<WalkComponent>();

            Entity asistantNurse = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentFive = asistantNurse.GetComponent<WalkComponent>();
            UseComponent useComponentFive = asistantNurse.GetComponent<UseComponent>();

            if (!walkComponentOne.IsBusy() && GetParam(PARAM_MAIN_SURGEON_CHECK) < FLAG_REACHED)
            {
                SetParam(PARAM_MAIN_SURGEON_CHECK, FLAG_REACHED);
                surgeon.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
                surgeon.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
            }

            if (!walkComponentTwo.IsBusy() && GetParam(PARAM_ASSISTANT_SURGEON_CHECK) < FLAG_REACHED)
            {
                SetParam(PARAM_ASSISTANT_SURGEON_CHECK, FLAG_REACHED);
                asitantDOctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
                asitantDOctor.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition));
            }

            if (!walkComponentThree.IsBusy() && GetParam(PARAM_ANESTHEZIOLOGIST_CHECK) < FLAG_REACHED)
            {
                SetParam(PARAM_ANESTHEZIOLOGIST_CHECK, FLAG_REACHED);
                anesthesiologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
                anesthesiologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);
            }

            if (!walkComponentFour.IsBusy() && GetParam(PARAM_SURGERY_NURSE_CHECK) < FLAG_REACHED)
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, FLAG_REACHED);
                nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                nurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition));
            }

            if (!walkComponentFive.IsBusy() && !useComponentFive.IsUsing())
            {
                TileObject defibrilator = GetEquipment(DEFIBBRILATOR);
                defibrilator.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                useComponentFive.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentOne.IsBusy() && !walkComponentTwo.IsBusy() && !walkComponentThree.IsBusy() && !walkComponentFour.IsBusy() && !walkComponentFive.IsBusy())
            {
                SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_PREPARE);
            }
        }

        /// <summary>
        /// Waits for the anesthesiologist's duration from Activate. It then queues his sit_type_out
        /// and sets the ANESTHETIC_MACHINE slot to frame 1; the local electroMachine holds that
        /// slot here.
        /// </summary>
        private void UpdateStateAnestheziologyMachinePrepare()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME))
            {
                Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
                anesthesiologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);

                TileObject electroMachine = GetEquipment(ANESTHETIC_MACHINE);
                electroMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_START);
            }
        }

        /// <summary>
        /// Waits until the queued sit_type_out has finished. It then pins the seated facing to the
        /// current direction with ForceSittingDirection before queuing the three-part sit_relax_pc
        /// sequence, the same steps AnesteziologistPatientCheck performs.
        /// </summary>
        private void UpdateStateAnestheziologyMachineStart()
        {
            Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent animModelComponentTwo = anesthesiologist.GetComponent<AnimModelComponent>();

            if (animModelComponentTwo.IsIdle())
            {
                anesthesiologist.GetComponent<WalkComponent>().ForceSittingDirection(anesthesiologist.GetComponent<AnimModelComponent>().m_state.m_direction);

                anesthesiologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
                anesthesiologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", false, false);
                anesthesiologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, true);

                SwitchState(STATE_ANESTHEZIOLOGY_PREPARE_PATIENT);
            }
        }

        /// <summary>
        /// Runs when the anesthesiologist's sequence ends. The patient gets the respirator lying
        /// pose, and the room lights are switched on. The assistant nurse's defibrillator use is
        /// interrupted and the object reset to frame 0 before she walks to and reserves
        /// ELECTRO_MACHINE. Both of her flags are cleared. The surgeon asks for the scalpel while
        /// the surgery nurse and surgeon start one-shot pass and take animations.
        /// </summary>
        private void UpdateStateAnestheziologyPatientPrepare()
        {
            Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);

            if (anesthesiologist.GetComponent<AnimModelComponent>().IsIdle())
            {
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
                SpeakCharacter(anesthesiologist, null, "BUBBLE_THUMB_UP", 2);

                // The room is found from the patient's WalkComponent and filtered by the
                // operating_room_lights tag and PATIENT_PROCEDURE rights.
                // UpdateStateStartEndSequence repeats this lookup to switch the same lights off,
                // so both calls must use the same tag and arguments.
                List<TileObject> lights = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), new string[] { "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
                foreach(TileObject light in lights)
                {
                    light.SetLightEnabled(true);
                }

                Entity nurse = GetNurse(ASSISTANT_NURSE);
                UseComponent useComponent = nurse.GetComponent<UseComponent>();
                WalkComponent walkComponent = nurse.GetComponent<WalkComponent>();
                useComponent.Interrupt();
                TileObject defibrilator = GetEquipment(DEFIBBRILATOR);
                defibrilator.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                TileObject surgeonMonitor = GetEquipment(ELECTRO_MACHINE);
                walkComponent.SetDestination(surgeonMonitor.GetDefaultUsePosition(), surgeonMonitor.GetFloorIndex(), MovementType.WALKING);
                useComponent.ReserveObject(surgeonMonitor);

                // Clearing ACTION_1 lets CheckAsistantNurseWalk give her stand_idle once when she
                // reaches the electro machine during GIVING_SCALPEL.
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, FLAG_OFF);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, FLAG_OFF);

                Entity surgeon = GetDoctor(SURGEON);
                AnimModelComponent surgeonModel = surgeon.GetComponent<AnimModelComponent>();
                Entity nurseA = GetNurse(SURGERY_NURSE);
                AnimModelComponent nursemodel = nurseA.GetComponent<AnimModelComponent>();
                SpeakCharacter(surgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SCALPEL_PLEASE", 2);
                nursemodel.PlayAnimation("pass_item_side_right", false);
                surgeonModel.PlayAnimation("take_item_side_left", false);

                SwitchState(STATE_GIVING_SCALPEL);
            }
        }

        /// <summary>
        /// Waits for both the pass and take animations to be idle. Surgeon and nurse then return to
        /// looping idles, and the assistant surgeon asks for the electro pen. Meanwhile
        /// CheckAsistantNurseWalk handles the assistant nurse's arrival, which does not hold up
        /// this state.
        /// </summary>
        private void UpdateStateGivingScalpel()
        {
            Entity surgeon = GetDoctor(SURGEON);
            AnimModelComponent animModelComponentOne = surgeon.GetComponent<AnimModelComponent>();

            Entity nurse = GetNurse(SURGERY_NURSE);
            AnimModelComponent animModelComponentTwo = nurse.GetComponent<AnimModelComponent>();

            CheckAsistantNurseWalk();

            if (animModelComponentTwo.IsIdle() && animModelComponentOne.IsIdle())
            {
                animModelComponentOne.PlayAnimation("stand_idle_surgery", true);
                animModelComponentTwo.PlayAnimation("stand_idle", true);

                Entity asitantDOctor = GetDoctor(ASSISTANT);
                SpeakCharacter(asitantDOctor, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_ELEC_PEN_PLEASE", 2);

                SwitchState(STATE_GOING_FOR_ELEC_PEN);
            }
        }

        /// <summary>
        /// If the assistant nurse arrived during GIVING_SCALPEL, this passes on its first call. It
        /// starts a single use of the ELECTRO_MACHINE she reserved in
        /// UpdateStateAnestheziologyPatientPrepare.
        /// </summary>
        private void UpdateStateGoingForElecPen()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);

            if (!nurse.GetComponent<WalkComponent>().IsBusy())
            {
                UseComponent useComponent = nurse.GetComponent<UseComponent>();
                useComponent.Activate(UseComponentMode.SINGLE_USE);

                SwitchState(STATE_USING_ELEC_PEN_MACHINE);
            }
        }

        /// <summary>
        /// On every call while the use lasts, a non-null GetFirstEvent(0) from the nurse's
        /// animation forces ELECTRO_MACHINE to frame 1. That frame stays until
        /// UpdateStateWakeUpPatient resets it to 0. When the single use ends, the nurse walks back
        /// to her bed position and the anesthesiologist starts a patient-check sequence.
        /// </summary>
        private void UpdateStateUsingElecPenMachine()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);
            UseComponent useComponent = nurse.GetComponent<UseComponent>();

            AnimModelComponent animModelComponent = nurse.GetComponent<AnimModelComponent>();
            var evt = animModelComponent.GetFirstEvent(0);
            if (evt != null)
            {
                TileObject electroMachine = GetEquipment(ELECTRO_MACHINE);
                electroMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            }

            if (!useComponent.IsBusy())
            {
                nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                AnesteziologistPatientCheck();
                SwitchState(STATE_GOING_WITH_ELEC_PEN);
            }
        }

        /// <summary>
        /// On arrival the nurse is turned to the AssistantNursePosition orientation. Hand-over
        /// animations then start: pass on her left side and take on the assistant surgeon's right.
        /// </summary>
        private void UpdateStateGoingWithElecPen()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);

            if (!nurse.GetComponent<WalkComponent>().IsBusy())
            {
                Entity asitantDOctor = GetDoctor(ASSISTANT);
                AnimModelComponent animModelComponentOne = asitantDOctor.GetComponent<AnimModelComponent>();

                AnimModelComponent animModelComponentTwo = nurse.GetComponent<AnimModelComponent>();
                animModelComponentTwo.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));

                animModelComponentTwo.PlayAnimation("pass_equipment_side_left", false);
                animModelComponentOne.PlayAnimation("take_item_side_right", false);

                SwitchState(STATE_GIVING_ELEC_PEN);
            }
        }

        /// <summary>
        /// Waits for the nurse to stop walking and for the assistant surgeon's take animation only;
        /// the nurse's pass animation is not checked. The surgeon then asks for the suction pen,
        /// and the nurse walks to and reserves SUCTION_MACHINE.
        /// </summary>
        private void UpdateStateGivingElecPen()
        {
            Entity asitantDOctor = GetDoctor(ASSISTANT);
            AnimModelComponent animModelComponentOne = asitantDOctor.GetComponent<AnimModelComponent>();

            Entity nurse = GetNurse(ASSISTANT_NURSE);

            if (!nurse.GetComponent<WalkComponent>().IsBusy() && animModelComponentOne.IsIdle())
            {

                animModelComponentOne.PlayAnimation("stand_idle_surgery", true);
                SpeakCharacter(asitantDOctor, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SUCCION_PEN_PLEASE", 2);

                TileObject cabinetNurseOne = GetEquipment(SUCTION_MACHINE);
                nurse.GetComponent<WalkComponent>().SetDestination(cabinetNurseOne.GetDefaultUsePosition(), cabinetNurseOne.GetFloorIndex(), MovementType.WALKING);

                UseComponent useComponentOne = nurse.GetComponent<UseComponent>();
                useComponentOne.ReserveObject(cabinetNurseOne);

                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, FLAG_OFF);
                SwitchState(STATE_GOING_FOR_SUCTION_PEN);
            }
        }

        /// <summary>
        /// On arrival the anesthesiologist queues a machine-check sequence and the nurse starts a
        /// single use at the suction machine.
        /// </summary>
        private void UpdateStateGoingForSuctionPen()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);

            if (!nurse.GetComponent<WalkComponent>().IsBusy())
            {
                AnesteziologistMachineCheck();
                UseComponent useComponent = nurse.GetComponent<UseComponent>();
                useComponent.Activate(UseComponentMode.SINGLE_USE);

                SwitchState(STATE_USING_SUCTION_PEN_MACHINE);
            }
        }

        /// <summary>
        /// When that use ends, SUCTION_MACHINE is set to frame 1 and stays so until
        /// UpdateStatePartStaffGoingToWash resets it to 0. The nurse returns to her bed position.
        /// </summary>
        private void UpdateStateUsingSuctionPenMachine()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);

            if (!nurse.GetComponent<UseComponent>().IsBusy())
            {
                TileObject suctionMachine = GetEquipment(SUCTION_MACHINE);
                suctionMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

                nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                SwitchState(STATE_GOING_WITH_SUCTION_PEN);
            }
        }

        /// <summary>
        /// Same hand-over as for the electro pen: face the AssistantNursePosition orientation, then
        /// pass and take animations on nurse and assistant surgeon.
        /// </summary>
        private void UpdateStateGoingWithSuctionPen()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);

            if (!nurse.GetComponent<WalkComponent>().IsBusy())
            {                
                AnimModelComponent animModelComponentOne = nurse.GetComponent<AnimModelComponent>();
                animModelComponentOne.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));

                Entity asitantDOctor = GetDoctor(ASSISTANT);
                AnimModelComponent animModelComponentTwo = asitantDOctor.GetComponent<AnimModelComponent>();

                animModelComponentOne.PlayAnimation("pass_equipment_side_left", false);
                animModelComponentTwo.PlayAnimation("take_item_side_right", false);

                SwitchState(STATE_GIVING_SUCTION_PEN);
            }
        }

        /// <summary>
        /// Unlike the electro pen hand-over, this waits for both animations to be idle. It then
        /// restores looping idles and queues a patient check before the cutting loop starts.
        /// </summary>
        private void UpdateStateGivingSuctionPen()
        {
            Entity asitantDOctor = GetDoctor(ASSISTANT);
            AnimModelComponent animModelComponentTwo = asitantDOctor.GetComponent<AnimModelComponent>();

            Entity nurse = GetNurse(ASSISTANT_NURSE);
            AnimModelComponent animModelComponentOne = nurse.GetComponent<AnimModelComponent>();

            if (animModelComponentOne.IsIdle() && animModelComponentTwo.IsIdle())
            {
                AnesteziologistPatientCheck();
                animModelComponentOne.PlayAnimation("stand_idle", true);
                animModelComponentTwo.PlayAnimation("stand_idle_surgery", true);

                SwitchState(STATE_USING_SCALPEL);
            }
        }

        /// <summary>
        /// Has no wait: it issues the bubble and the surgeon's queued chest in/idle animations and
        /// switches on the same call. USING_PEN returns here for each remaining cycle, so the
        /// scalpel bubble and chest animations repeat on every pass.
        /// </summary>
        private void UpdateStateUsingScalpel()
        {
            Entity surgeon = GetDoctor(SURGEON);
            AnimModelComponent animModelComponentOne = surgeon.GetComponent<AnimModelComponent>();

            SpeakCharacter(surgeon, null, "BUBBLE_SCALPEL_USE", 2);
            animModelComponentOne.QueueAnimation("surgery_chest_in", false, true);
            animModelComponentOne.QueueAnimation("surgery_chest_idle", true, false);

            SwitchState(STATE_CUTTING_PATIENT);
        }

        /// <summary>
        /// After the main surgeon's duration, the surgeon's chest loop ends and the assistant
        /// surgeon's chest loop begins. Both branches go to USING_PEN and differ only in the bubble
        /// and the anesthesiologist sequence, alternated by PARAM_CYCLES_SWITCH. Pass 1 gives
        /// electro pen and a machine check, pass 2 suction and a patient check, pass 3 electro pen
        /// again, and so on.
        /// </summary>
        private void UpdateStateCuttingPatient()
        {
            Entity surgeon = GetDoctor(SURGEON);
            AnimModelComponent mainSurgeonModel = surgeon.GetComponent<AnimModelComponent>();

            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                mainSurgeonModel.QueueAnimation("surgery_chest_out", false, true);
                mainSurgeonModel.QueueAnimation("stand_idle_surgery", true, false);

                // PARAM_PATIENT_OPEN limits MakeHoleInPatient, and the MakeRandomMess beside it,
                // to the first cut pass. Later passes leave the table frames as they are.
                if (GetParam(PARAM_PATIENT_OPEN) < FLAG_REACHED)
                {
                    SetParam(PARAM_PATIENT_OPEN, FLAG_REACHED);

                    MakeHoleInPatient();
                    MakeRandomMess();
                }

                Entity asitantDOctor = GetDoctor(ASSISTANT);
                AnimModelComponent animModelUseElecPenComponentTwo = asitantDOctor.GetComponent<AnimModelComponent>();
                animModelUseElecPenComponentTwo.QueueAnimation("surgery_assistant_chest_in", false, true);
                animModelUseElecPenComponentTwo.QueueAnimation("surgery_assistant_chest_idle", true, false);

                if (GetParam(PARAM_CYCLES_SWITCH) < FLAG_REACHED)
                {
                    AnesteziologistMachineCheck();
                    SetParam(PARAM_CYCLES_SWITCH, FLAG_REACHED);
                    SpeakCharacter(asitantDOctor, null, "BUBBLE_ELEC_PEN_USE", 2);
                    SwitchState(STATE_USING_PEN);
                }
                else
                {
                    AnesteziologistPatientCheck();
                    SetParam(PARAM_CYCLES_SWITCH, FLAG_OFF);
                    SpeakCharacter(asitantDOctor, null, "BUBBLE_SUCCION_PEN_USE", 2);
                    SwitchState(STATE_USING_PEN);
                }
            }
        }

        /// <summary>
        /// After the assistant's duration, ends his chest loop. While PARAM_CYCLES is above 0 it is
        /// decremented and control returns to USING_SCALPEL. At 0, PARAM_CYCLES_SWITCH is cleared,
        /// whatever the last pass left in it, so ReplacementSurgeryCheck treats the tool rounds as
        /// unfinished.
        /// </summary>
        private void UpdateStateUsingPen()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME))
            {
                Entity asitantDOctor = GetDoctor(ASSISTANT);
                AnimModelComponent animModelComponentTwo = asitantDOctor.GetComponent<AnimModelComponent>();

                animModelComponentTwo.QueueAnimation("surgery_assistant_chest_out", false, true);
                animModelComponentTwo.QueueAnimation("stand_idle_surgery", true, false);

                if (GetParam(PARAM_CYCLES) > FLAG_OFF)
                {
                    SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) - 1);
                    SwitchState(STATE_USING_SCALPEL);
                }
                else
                {
                    SetParam(PARAM_CYCLES_SWITCH, FLAG_OFF);
                    ReplacementSurgeryCheck();
                }
            }
        }

        /// <summary>
        /// Shared entry into GIVING_HACKSAW_DRILL_PROSTHESIS. It is called from USING_PEN,
        /// USING_HACKSAW_DRILL_PROSTHESIS and USING_ELEC_PEN_AGAIN, each time from within that
        /// state's handler. It starts the surgery nurse's pass and the surgeon's take animations
        /// and picks the request bubble before switching.
        /// </summary>
        private void ReplacementSurgeryCheck()
        {
            Entity surgeon = GetDoctor(SURGEON);
            AnimModelComponent animModelComponentOne = surgeon.GetComponent<AnimModelComponent>();
            
            Entity nurse = GetNurse(SURGERY_NURSE);
            AnimModelComponent animModelComponentTwo = nurse.GetComponent<AnimModelComponent>();
            animModelComponentTwo.PlayAnimation("pass_item_side_right", false);
            animModelComponentOne.PlayAnimation("take_item_side_left", false);
            // For replacement procedures the order is: hacksaw (rounds 0→1), electro pen again,
            // drill (1→2), prosthesis (2→3, then CYCLES_SWITCH set), one more pass with the plain
            // drill bubble, electro pen again, closing. A procedure without ReplacementSurgery
            // gets one drill pass, one electro pen pass, then closing.
            if (m_stateData.GetProcedure().ReplacementSurgery && GetParam(PARAM_CYCLES_SWITCH) < FLAG_REACHED)
            {
                CheckPleaseBubble();
            }
            else
            {
                SpeakCharacter(surgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_DRILL_PLEASE", 2);
            }
            SwitchState(STATE_GIVING_HACKSAW_DRILL_PROSTHESIS);
        }

        /// <summary>
        /// When both hand-over animations are idle, the 'use' bubble is chosen by the same
        /// condition as the request bubble. Because CheckUseBubble advances PARAM_ITEM_ROUNDS only
        /// here, the requested tool and the tool counted as used always match. The surgeon then
        /// enters the chest loop and the anesthesiologist queues a machine check.
        /// </summary>
        private void UpdateStateGivingHacksawDrillProsthesis()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            AnimModelComponent animModelComponentOne = nurse.GetComponent<AnimModelComponent>();

            Entity surgeon = GetDoctor(SURGEON);
            AnimModelComponent animModelComponentTwo = surgeon.GetComponent<AnimModelComponent>();

            if (animModelComponentTwo.IsIdle() && animModelComponentOne.IsIdle())
            {
                if (m_stateData.GetProcedure().ReplacementSurgery && GetParam(PARAM_CYCLES_SWITCH)<FLAG_REACHED)
                {
                    CheckUseBubble();
                }
                else
                {
                    SpeakCharacter(surgeon, null, "BUBBLE_DRILL_USE", 2);
                }
                animModelComponentOne.PlayAnimation("stand_idle_surgery", true);
                animModelComponentTwo.QueueAnimation("surgery_chest_in", false, true);
                animModelComponentTwo.QueueAnimation("surgery_chest_idle", true, false);
                AnesteziologistMachineCheck();
                SwitchState(STATE_USING_HACKSAW_DRILL_PROSTHESIS);
            }
        }
        /// <summary>
        /// After the main surgeon's duration, ends the surgeon's chest loop and leaves a blood
        /// mark. It then either goes into another tool hand-over or hands the assistant the electro
        /// pen. The loop branch needs PARAM_ITEM_ROUNDS above 1, so after the hacksaw (rounds = 1)
        /// control passes through USING_ELEC_PEN_AGAIN first.
        /// </summary>
        private void UpdateStateUsingHacksawDrillProsthesis()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                Entity surgeon = GetDoctor(SURGEON);
                AnimModelComponent animModelComponentOne = surgeon.GetComponent<AnimModelComponent>();

                animModelComponentOne.QueueAnimation("surgery_chest_out", false, true);
                animModelComponentOne.PlayAnimation("stand_idle_surgery", true);

                MakeRandomMess();

                if (m_stateData.GetProcedure().ReplacementSurgery && GetParam(PARAM_ITEM_ROUNDS) > FLAG_REACHED && GetParam(PARAM_CYCLES_SWITCH) < FLAG_REACHED)
                {
                    // Rounds reaching 3 means the prosthesis pass has just finished. Setting
                    // CYCLES_SWITCH makes the following ReplacementSurgeryCheck use the plain
                    // drill bubble, and sends the next USING_HACKSAW_DRILL_PROSTHESIS and
                    // USING_ELEC_PEN_AGAIN into their non-replacement branches.
                    if(GetParam(PARAM_ITEM_ROUNDS) >= 3)
                    {
                        SetParam(PARAM_CYCLES_SWITCH, FLAG_REACHED);
                    }

                    ReplacementSurgeryCheck();
                }
                else
                {
                    Entity asitantDOctor = GetDoctor(ASSISTANT);
                    AnimModelComponent animModelComponentTwo = asitantDOctor.GetComponent<AnimModelComponent>();
                    SpeakCharacter(asitantDOctor, null, "BUBBLE_ELEC_PEN_USE", 2);
                    animModelComponentTwo.QueueAnimation("surgery_assistant_chest_in", false, true);
                    animModelComponentTwo.QueueAnimation("surgery_assistant_chest_idle", true, false);

                    SwitchState(STATE_USING_ELEC_PEN_AGAIN);
                }
            }
        }

        /// <summary>
        /// After the assistant's duration, queues a patient check, leaves a blood mark and ends the
        /// assistant's chest loop. Replacement procedures with unfinished rounds go back to the
        /// tool hand-over; every other case starts closing.
        /// </summary>
        private void UpdateStateUsingElecPenAgain()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME))
            {
                AnesteziologistPatientCheck();
                MakeRandomMess();

                Entity asitantDOctor = GetDoctor(ASSISTANT);
                AnimModelComponent animModelComponentTwo = asitantDOctor.GetComponent<AnimModelComponent>();
                animModelComponentTwo.QueueAnimation("surgery_assistant_chest_out", false, true);
                animModelComponentTwo.QueueAnimation("stand_idle_surgery", true, false);

                if (m_stateData.GetProcedure().ReplacementSurgery && GetParam(PARAM_CYCLES_SWITCH) < FLAG_REACHED)
                {
                    ReplacementSurgeryCheck();
                }
                else
                {
                    PrepareToCloseUpPatient();
                }
            }
        }

        /// <summary>
        /// The surgeon announces closing and resumes the chest loop. The surgery nurse walks to and
        /// reserves SURGERY_INSTRUMENTS, and CheckSurgeryNurseInstruments starts her use there on
        /// arrival.
        /// </summary>
        private void PrepareToCloseUpPatient()
        {
            Entity surgeon = GetDoctor(SURGEON);
            SpeakCharacter(surgeon, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_CLOSING_UP", 2);
            AnimModelComponent animModelComponent = surgeon.GetComponent<AnimModelComponent>();
            animModelComponent.QueueAnimation("surgery_chest_in", false, true);
            animModelComponent.QueueAnimation("surgery_chest_idle", true, false);


            Entity nurse = GetNurse(SURGERY_NURSE);
            TileObject surgeryTable = GetEquipment(SURGERY_INSTRUMENTS);
            nurse.GetComponent<WalkComponent>().SetDestination(surgeryTable.GetDefaultUsePosition(), surgeryTable.GetFloorIndex(), MovementType.WALKING);
            nurse.GetComponent<UseComponent>().ReserveObject(surgeryTable);

            SwitchState(STATE_CLOSING_UP_PATIENT);
        }
        /// <summary>
        /// Needs both the main surgeon's duration elapsed and the surgery nurse in some use. While
        /// she is still walking, the state waits even after the timer has passed. Then
        /// CloseUpPatient restores the table frames and the patient's visibility, and the
        /// instruments are released.
        /// </summary>
        private void UpdateStateClosingUpPatient()
        {
            CheckSurgeryNurseInstruments();

            Entity nurse = GetNurse(SURGERY_NURSE);

            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME) && nurse.GetComponent<UseComponent>().IsUsing())
            {
                AnesteziologistMachineCheck();

                Entity surgeon = GetDoctor(SURGEON);
                SpeakCharacter(surgeon, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2);
                CloseUpPatient();

                TileObject surgeryTable = GetEquipment(SURGERY_INSTRUMENTS);
                // If the nurse is using the instruments, her use is interrupted, the object reset
                // to frame 0 and the nurse given an idle loop. Otherwise the frame is reset, an
                // error is logged on the nurse, and the instruments' User is set to null directly.
                if (nurse.GetComponent<UseComponent>().IsUsing(surgeryTable))
                {
                    nurse.GetComponent<UseComponent>().Interrupt();
                    surgeryTable.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    AnimModelComponent animModelComponentOne = nurse.GetComponent<AnimModelComponent>();
                    animModelComponentOne.PlayAnimation("stand_look_idle", true);
                }
                else
                {
                    surgeryTable.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    nurse.LogError("Surgery nurse left unreserved surgery instruments - unreserving!");
                    surgeryTable.User = null;
                }

                SwitchState(STATE_START_END_SEQUENCE);
            }
        }

        /// <summary>
        /// After a pause of 2, switches the room lights off and sends the first group to shelves.
        /// The main surgeon goes to SCRUBS_SHELF_ONE, the assistant to SCRUBS_SHELF_TWO and the
        /// surgery nurse to SCRUBS_SHELF_THREE. The assistant nurse goes to SUCTION_MACHINE, and
        /// ACTION_1 is cleared so CheckAsistantNurseWalk can pose her when she arrives.
        /// </summary>
        private void UpdateStateStartEndSequence()
        {
            if (m_stateData.m_timeInState > 2)
            {
                Entity mainsurgeon = GetDoctor(SURGEON);
                Entity asistantSurgeon = GetDoctor(ASSISTANT);

                Entity nurseOne = GetNurse(SURGERY_NURSE);
                Entity nurseTwo = GetNurse(ASSISTANT_NURSE);

                List<TileObject> lights = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), new string[] { "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
                foreach (TileObject light in lights)
                {
                    light.SetLightEnabled(false);
                }

                TileObject surgeonShelf = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject asistantShelf = GetEquipment(SCRUBS_SHELF_TWO);
                TileObject nurseShelf = GetEquipment(SCRUBS_SHELF_THREE);
                TileObject suctionMachine = GetEquipment(SUCTION_MACHINE);

                mainsurgeon.GetComponent<WalkComponent>().SetDestination(surgeonShelf.GetDefaultUsePosition(), surgeonShelf.GetFloorIndex(), MovementType.WALKING);
                mainsurgeon.GetComponent<UseComponent>().ReserveObject(surgeonShelf);

                asistantSurgeon.GetComponent<WalkComponent>().SetDestination(asistantShelf.GetDefaultUsePosition(), asistantShelf.GetFloorIndex(), MovementType.WALKING);
                asistantSurgeon.GetComponent<UseComponent>().ReserveObject(asistantShelf);

                nurseOne.GetComponent<WalkComponent>().SetDestination(nurseShelf.GetDefaultUsePosition(), nurseShelf.GetFloorIndex(), MovementType.WALKING);
                nurseOne.GetComponent<UseComponent>().ReserveObject(nurseShelf);

                nurseTwo.GetComponent<WalkComponent>().SetDestination(suctionMachine.GetDefaultUsePosition(), suctionMachine.GetFloorIndex(), MovementType.WALKING);
                nurseTwo.GetComponent<UseComponent>().ReserveObject(suctionMachine);

                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, FLAG_OFF);

                SwitchState(STATE_PART_STAFF_GOING_TO_UNDRESS);
            }
        }
        /// <summary>
        /// Same arrive-then-open-ended-use pattern for the three undressing actors. The assistant
        /// nurse's arrival gets its pose from CheckAsistantNurseWalk and does not gate this switch.
        /// </summary>
        private void UpdateStatePartStaffGoingToUndress()
        {
            Entity mainsurgeon = GetDoctor(SURGEON);
            WalkComponent walkComponentOne = mainsurgeon.GetComponent<WalkComponent>();
            UseComponent useComponentOne = mainsurgeon.GetComponent<UseComponent>();

            Entity asistantSurgeon = GetDoctor(ASSISTANT);
            WalkComponent walkComponentTwo = asistantSurgeon.GetComponent<WalkComponent>();
            UseComponent useComponentTwo = asistantSurgeon.GetComponent<UseComponent>();

            Entity nurseOne = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentThree = nurseOne.GetComponent<WalkComponent>();
            UseComponent useComponentThree = nurseOne.GetComponent<UseComponent>();

            CheckAsistantNurseWalk();

            if (!walkComponentOne.IsBusy() && !useComponentOne.IsUsing())
            {
                useComponentOne.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentTwo.IsBusy() && !useComponentTwo.IsUsing())
            {
                useComponentTwo.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
            if (!walkComponentThree.IsBusy() && !useComponentThree.IsUsing())
            {
                useComponentThree.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentOne.IsBusy() && !walkComponentTwo.IsBusy() && !walkComponentThree.IsBusy())
            {
                SwitchState(STATE_PART_STAFF_UNDRESSING_UP);
            }
        }

        /// <summary>
        /// After 3 of m_timeInState, and once the assistant nurse has stopped walking, the shelf
        /// uses are interrupted and default clothes restored. The three go to sinks one, two and
        /// three. The assistant nurse then starts an open-ended use of the SUCTION_MACHINE she
        /// reserved in UpdateStateStartEndSequence.
        /// </summary>
        private void UpdateStatePartStaffUndressingUp()
        {
            CheckAsistantNurseWalk();
            Entity nurseOne = GetNurse(ASSISTANT_NURSE);
            if (m_stateData.m_timeInState > 3 && !nurseOne.GetComponent<WalkComponent>().IsBusy())
            {
                Entity mainsurgeon = GetDoctor(SURGEON);
                mainsurgeon.GetComponent<UseComponent>().Interrupt();

                Entity asistantSurgeon = GetDoctor(ASSISTANT);
                asistantSurgeon.GetComponent<UseComponent>().Interrupt();

                Entity nurseTwo = GetNurse(SURGERY_NURSE);
                nurseTwo.GetComponent<UseComponent>().Interrupt();

                mainsurgeon.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                asistantSurgeon.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                nurseTwo.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

                TileObject surgeonSink = GetEquipment(SINK_ONE);
                TileObject asistantSink = GetEquipment(SINK_TWO);
                TileObject nurseSink = GetEquipment(SINK_THREE);

                mainsurgeon.GetComponent<WalkComponent>().SetDestination(surgeonSink.GetDefaultUsePosition(), surgeonSink.GetFloorIndex(), MovementType.WALKING);
                mainsurgeon.GetComponent<UseComponent>().ReserveObject(surgeonSink);

                asistantSurgeon.GetComponent<WalkComponent>().SetDestination(asistantSink.GetDefaultUsePosition(), asistantSink.GetFloorIndex(), MovementType.WALKING);
                asistantSurgeon.GetComponent<UseComponent>().ReserveObject(asistantSink);

                nurseTwo.GetComponent<WalkComponent>().SetDestination(nurseSink.GetDefaultUsePosition(), nurseSink.GetFloorIndex(), MovementType.WALKING);
                nurseTwo.GetComponent<UseComponent>().ReserveObject(nurseSink);

                nurseOne.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);

                SwitchState(STATE_PART_STAFF_GOING_TO_WASH);
            }
        }

        /// <summary>
        /// Starts sink uses on arrival. When all three have stopped walking, the anesthesiologist
        /// queues a machine check, and the assistant nurse's suction use is interrupted.
        /// SUCTION_MACHINE is reset to frame 0, and she walks to and reserves ELECTRO_MACHINE.
        /// ACTION_1 is cleared for her arrival in the next state.
        /// </summary>
        private void UpdateStatePartStaffGoingToWash()
        {
            Entity mainsurgeon = GetDoctor(SURGEON);
            WalkComponent walkComponentOne = mainsurgeon.GetComponent<WalkComponent>();
            UseComponent useComponentOne = mainsurgeon.GetComponent<UseComponent>();

            Entity asistantSurgeon = GetDoctor(ASSISTANT);
            WalkComponent walkComponentTwo = asistantSurgeon.GetComponent<WalkComponent>();
            UseComponent useComponentTwo = asistantSurgeon.GetComponent<UseComponent>();

            Entity nurseOne = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentThree = nurseOne.GetComponent<WalkComponent>();
            UseComponent useComponentThree = nurseOne.GetComponent<UseComponent>();

            if (!walkComponentOne.IsBusy() && !useComponentOne.IsUsing())
            {
                useComponentOne.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentTwo.IsBusy() && !useComponentTwo.IsUsing())
            {
                useComponentTwo.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
            if (!walkComponentThree.IsBusy() && !useComponentThree.IsUsing())
            {
                useComponentThree.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentOne.IsBusy() && !walkComponentTwo.IsBusy() && !walkComponentThree.IsBusy())
            {
                AnesteziologistMachineCheck();

                Entity nurseTwo = GetNurse(ASSISTANT_NURSE);
                UseComponent useComponentFour = nurseTwo.GetComponent<UseComponent>();
                useComponentFour.Interrupt();

                TileObject suctionMachine = GetEquipment(SUCTION_MACHINE);
                suctionMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

                TileObject electroMachine = GetEquipment(ELECTRO_MACHINE);
                nurseTwo.GetComponent<WalkComponent>().SetDestination(electroMachine.GetDefaultUsePosition(), electroMachine.GetFloorIndex(), MovementType.WALKING);
                nurseTwo.GetComponent<UseComponent>().ReserveObject(electroMachine);

                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, FLAG_OFF);
                SwitchState(STATE_PART_STAFF_WASHING);
            }
        }

        /// <summary>
        /// After 3 of m_timeInState, and once the assistant nurse has stopped walking, the uses of
        /// the three washers and the anesthesiologist are interrupted. The nurse starts a single
        /// use at ELECTRO_MACHINE. The main surgeon, assistant surgeon and surgery nurse each get
        /// 30 skill points and a finished message, which makes them the first actors the script
        /// releases.
        /// </summary>
        private void UpdateStatePartStaffWashing()
        {
            CheckAsistantNurseWalk();
            Entity nurseOne = GetNurse(ASSISTANT_NURSE);
            if (m_stateData.m_timeInState > 3 && !nurseOne.GetComponent<WalkComponent>().IsBusy())
            {
                Entity mainsurgeon = GetDoctor(SURGEON);
                mainsurgeon.GetComponent<UseComponent>().Interrupt();

                Entity asistantSurgeon = GetDoctor(ASSISTANT);
                asistantSurgeon.GetComponent<UseComponent>().Interrupt();

                Entity anestheziologist = GetDoctor(ANESTHESIOLOGIST);
                anestheziologist.GetComponent<UseComponent>().Interrupt();

                Entity nurseTwo = GetNurse(SURGERY_NURSE);
                nurseTwo.GetComponent<UseComponent>().Interrupt();

                nurseOne.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);

                // The surgeons' skill IDs come from RequiredDoctorQualifications at the same
                // indices Activate read, so points go to the skill that set their durations.
                mainsurgeon.GetComponent<EmployeeComponent>().AddSkillPoints(m_stateData.GetProcedure().RequiredDoctorQualifications[SURGEON].Entry.DatabaseID.ToString(), 30);
                asistantSurgeon.GetComponent<EmployeeComponent>().AddSkillPoints(m_stateData.GetProcedure().RequiredDoctorQualifications[ASSISTANT].Entry.DatabaseID.ToString(), 30);
                nurseTwo.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_MEDICAL_SURGERY", 30);

                this.SendMessage(mainsurgeon, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                this.SendMessage(asistantSurgeon, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                this.SendMessage(nurseTwo, new Message(Messages.NURSE_FINISHED_PROCEDURE));

                SwitchState(STATE_WAKE_UP_PATIENT);
            }
        }

        /// <summary>
        /// When the nurse's single use ends, ELECTRO_MACHINE is reset to frame 0 and she walks to
        /// the main surgeon's bed position. The anesthesiologist says the wake-up line. The
        /// patient's lying pose switches to the one without the respirator, and a patient check is
        /// queued.
        /// </summary>
        private void UpdateStateWakeUpPatient()
        {

            Entity nurseOne = GetNurse(ASSISTANT_NURSE);
            if (!nurseOne.GetComponent<UseComponent>().IsBusy())
            {
                TileObject electroMachine = GetEquipment(ELECTRO_MACHINE);
                electroMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                nurseOne.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                Entity anestheziologist = GetDoctor(ANESTHESIOLOGIST);

                SpeakCharacter(anestheziologist, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP", 2);
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
                AnesteziologistPatientCheck();
                SwitchState(STATE_GOING_TO_UNCOVER_PATIENT);
            }

            
        }

        /// <summary>
        /// On arrival the nurse faces the MainSurgeonPosition orientation, the patient says a
        /// barely audible line, and cover_patient is queued. This is the same animation used for
        /// covering, and it plays here before UnCoverPatient runs in the next state.
        /// </summary>
        private void UpdateStateGoingToUncoverPatient()
        {
            Entity nurseOne = GetNurse(ASSISTANT_NURSE);

            if (!nurseOne.GetComponent<WalkComponent>().IsBusy())
            {
                nurseOne.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));

                SpeakCharacter(m_stateData.m_procedureScene.m_patient.GetEntity(), "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP", 2);

                AnimModelComponent animModelComponent = nurseOne.GetComponent<AnimModelComponent>();
                animModelComponent.QueueAnimation("cover_patient", false, true);

                SwitchState(STATE_UNCOVER_PATIENT);
            }
        }

        /// <summary>
        /// When the animation is idle, the nurse gets a looping idle, a machine check is queued,
        /// and UnCoverPatient resets both table frames and the patient's pose.
        /// </summary>
        private void UpdateStateUncoverPatient()
        {
            Entity nurse = GetNurse(ASSISTANT_NURSE);

            if (nurse.GetComponent<AnimModelComponent>().IsIdle() )
            {
                nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle", true);
                AnesteziologistMachineCheck();

                UnCoverPatient();

                SwitchState(STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE);
            }
        }

        /// <summary>
        /// Waits for the anesthesiologist's queued machine check to finish, then resets
        /// ANESTHETIC_MACHINE to frame 0. The second group goes to SCRUBS_SHELF_ONE and
        /// SCRUBS_SHELF_TWO, which the first group left in UpdateStatePartStaffUndressingUp.
        /// </summary>
        private void UpdateStateTurnOffAnesteziologyMachine()
        {
            Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
            if(anesthesiologist.GetComponent<AnimModelComponent>().IsIdle())
            {
                TileObject electroMachine = GetEquipment(ANESTHETIC_MACHINE);
                electroMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

                Entity nurseOne = GetNurse(ASSISTANT_NURSE);

                TileObject scrubsShelfOne = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject scrubsShelfTwo = GetEquipment(SCRUBS_SHELF_TWO);

                anesthesiologist.GetComponent<WalkComponent>().SetDestination(scrubsShelfOne.GetDefaultUsePosition(), scrubsShelfOne.GetFloorIndex(), MovementType.WALKING);
                anesthesiologist.GetComponent<UseComponent>().ReserveObject(scrubsShelfOne);

                nurseOne.GetComponent<WalkComponent>().SetDestination(scrubsShelfTwo.GetDefaultUsePosition(), scrubsShelfTwo.GetFloorIndex(), MovementType.WALKING);
                nurseOne.GetComponent<UseComponent>().ReserveObject(scrubsShelfTwo);

                SwitchState(STATE_REST_STAFF_GOING_TO_UNDRESS);
            }
        }

        /// <summary>
        /// Same arrive-then-open-ended-use pattern for the anesthesiologist and assistant nurse.
        /// The state ends when neither is walking.
        /// </summary>
        private void UpdateStateRestStaffGoingToUndress()
        {
            Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkComponentTwo = anesthesiologist.GetComponent<WalkComponent>();
            UseComponent useComponentTwo = anesthesiologist.GetComponent<UseComponent>();

            Entity nurseOne = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentThree = nurseOne.GetComponent<WalkComponent>();
            UseComponent useComponentThree = nurseOne.GetComponent<UseComponent>();

            if (!walkComponentTwo.IsBusy() && !useComponentTwo.IsUsing())
            {
                useComponentTwo.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentThree.IsBusy() && !useComponentThree.IsUsing())
            {
                useComponentThree.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if ( !walkComponentTwo.IsBusy() && !walkComponentThree.IsBusy())
            {
                SwitchState(STATE_REST_STAFF_UNDRESSING_UP);
            }
        }

        /// <summary>
        /// After 3 of m_timeInState, the shelf uses are interrupted and default clothes restored.
        /// The anesthesiologist goes to SINK_ONE and the nurse to SINK_THREE, both free since the
        /// first group's sink uses were interrupted.
        /// </summary>
        private void UpdateStateRestStaffUndressingUp()
        {
            if (m_stateData.m_timeInState > 3)
            {
                Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
                anesthesiologist.GetComponent<UseComponent>().Interrupt();

                Entity nurseOne = GetNurse(ASSISTANT_NURSE);
                nurseOne.GetComponent<UseComponent>().Interrupt();

                anesthesiologist.GetComponent<AnimModelComponent>().RevertToDefaultClothes();            
                nurseOne.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

                TileObject anesthesiologistSink = GetEquipment(SINK_ONE);
                TileObject nurseSink = GetEquipment(SINK_THREE);

                anesthesiologist.GetComponent<WalkComponent>().SetDestination(anesthesiologistSink.GetDefaultUsePosition(), anesthesiologistSink.GetFloorIndex(), MovementType.WALKING);
                anesthesiologist.GetComponent<UseComponent>().ReserveObject(anesthesiologistSink);

                nurseOne.GetComponent<WalkComponent>().SetDestination(nurseSink.GetDefaultUsePosition(), nurseSink.GetFloorIndex(), MovementType.WALKING);
                nurseOne.GetComponent<UseComponent>().ReserveObject(nurseSink);

                SwitchState(STATE_REST_STAFF_GOING_TO_WASH);
            }
        }

        /// <summary>
        /// Same pattern at the sinks. The state ends when neither actor is walking.
        /// </summary>
        private void UpdateStateRestStaffGoingToWash()
        {
            Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkComponentTwo = anesthesiologist.GetComponent<WalkComponent>();
            UseComponent useComponentTwo = anesthesiologist.GetComponent<UseComponent>();

            Entity nurseOne = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentThree = nurseOne.GetComponent<WalkComponent>();
            UseComponent useComponentThree = nurseOne.GetComponent<UseComponent>();

            if (!walkComponentTwo.IsBusy() && !useComponentTwo.IsUsing())
            {
                useComponentTwo.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentThree.IsBusy() && !useComponentThree.IsUsing())
            {
                useComponentThree.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!walkComponentTwo.IsBusy() && !walkComponentThree.IsBusy())
            {
                SwitchState(STATE_REST_STAFF_WASHING);
            }
        }

        /// <summary>
        /// After 3 of m_timeInState, the anesthesiologist's sink use ends and he gets 30
        /// anesthesiology skill points and a finished message. The assistant nurse stays under
        /// script control: her use is interrupted and she walks back to the main surgeon's bed
        /// position to wait.
        /// </summary>
        private void UpdateStateRestStaffWashing()
        {
            if (m_stateData.m_timeInState > 3)
            {
                Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
                anesthesiologist.GetComponent<UseComponent>().Interrupt();
                anesthesiologist.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ANESTHESIOLOGY", 30);
                this.SendMessage(anesthesiologist, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));

                Entity nurseOne = GetNurse(ASSISTANT_NURSE);
                nurseOne.GetComponent<UseComponent>().Interrupt();

                nurseOne.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                SwitchState(STATE_ASSISTANT_NURSE_GOING_TO_WAIT);
            }
        }

        /// <summary>
        /// On arrival the nurse faces the MainSurgeonPosition orientation with a looping
        /// stand_look_idle, and the final state is entered.
        /// </summary>
        private void UpdateStateAssistanNurseGoingToWait()
        {
            Entity nurseOne = GetNurse(ASSISTANT_NURSE);

            if (!nurseOne.GetComponent<WalkComponent>().IsBusy())
            {
                nurseOne.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                nurseOne.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle", true);

                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Runs once. The assistant nurse gets 30 patient-care skill points and the
        /// wait-with-patient message, and is set as the patient's m_watchingNurse. The room
        /// reservation from Activate is cleared if the room exists, and the script returns to IDLE,
        /// where IsIdle reports true.
        /// </summary>
        private void UpdateStateProcedureFinished()
        {
            Entity nurseOne = GetNurse(1);
            nurseOne.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_QUALIF_PATIENT_CARE", 30);
            this.SendMessage(nurseOne, new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_watchingNurse = nurseOne;

            if (m_stateData.m_procedureScene.m_room.GetEntity() != null)
            {
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
            }

            SwitchState(STATE_IDLE);
        }

        //custom methods for main states
        private void CoverPatient()
        {
            // Table slots 0 and 1 are both set to frame 1 and the patient gets the plain head
            // lying pose. UnCoverPatient sets both back to 0, and CloseUpPatient also leaves both
            // at 1.
            TileObject surgeryTable = GetEquipment(0);
            TileObject surgeryTableRight = GetEquipment(1);
            surgeryTable.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            surgeryTableRight.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
        }
        /// <summary>
        /// Reverses CoverPatient: both table slots go to frame 0 and the patient returns to the
        /// idle lying pose.
        /// </summary>
        private void UnCoverPatient()
        {
            TileObject surgeryTable = GetEquipment(0);
            TileObject surgeryTableRight = GetEquipment(1);
            surgeryTable.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            surgeryTableRight.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", true);
        }
        /// <summary>
        /// Chosen by MainSurgeonPosition. At HEAD_LEFT the patient is hidden and slot 0 goes to
        /// frame 3; otherwise slot 0 goes to frame 2 and the patient stays visible. Slot 1 goes to
        /// frame 1 in both cases. CloseUpPatient unhides under the same HEAD_LEFT test, so the two
        /// conditions must stay paired.
        /// </summary>
        private void MakeHoleInPatient()
        {
            TileObject surgeryTable = GetEquipment(0);
            TileObject surgeryTableRight = GetEquipment(1);
            if(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition == BedPositions.HEAD_LEFT)
            {
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = true;
                surgeryTable.GetComponent<AnimatedObjectComponent>().ForceFrame(3);
            }
            else
            {
                surgeryTable.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
            }
            surgeryTableRight.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
        }
        /// <summary>
        /// Undoes MakeHoleInPatient under the same HEAD_LEFT test and returns both table slots to
        /// frame 1, the covered frame set by CoverPatient. The respirator pose stays until
        /// UpdateStateWakeUpPatient.
        /// </summary>
        private void CloseUpPatient()
        {
            TileObject surgeryTable = GetEquipment(0);
            TileObject surgeryTableRight = GetEquipment(1);
            if (m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition == BedPositions.HEAD_LEFT)
            {
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = false;
            }
            surgeryTable.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            surgeryTableRight.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
        }

        /// <summary>
        /// For each nurse with no walk, no use and an idle animation, starts a looping stand_idle.
        /// It runs on every poll of the six early nurse states and does nothing for a nurse who is
        /// still busy.
        /// </summary>
        private void NursesIdleStateCheck()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponent = nurse.GetComponent<WalkComponent>();
            UseComponent useComponent = nurse.GetComponent<UseComponent>();
            AnimModelComponent animModelComponent = nurse.GetComponent<AnimModelComponent>();

            Entity nurseOne = GetNurse(ASSISTANT_NURSE);
            UseComponent useComponentTwo = nurseOne.GetComponent<UseComponent>();
            AnimModelComponent animModelComponentUseElecPenComponentTwo = nurseOne.GetComponent<AnimModelComponent>();
            WalkComponent walkComponentTwo = nurseOne.GetComponent<WalkComponent>();

            if (!walkComponent.IsBusy() && !useComponent.IsBusy() && animModelComponent.IsIdle())
            {
                animModelComponent.PlayAnimation("stand_idle", true);
            }

            if(!walkComponentTwo.IsBusy() && !useComponentTwo.IsBusy() && animModelComponentUseElecPenComponentTwo.IsIdle())
            {
                animModelComponentUseElecPenComponentTwo.PlayAnimation("stand_idle", true);
            }
        }

        /// <summary>
        /// Two once-only actions for the assistant nurse during DOCTORS_GOING_TO_WASH_HANDS. On
        /// arrival at the bed she faces the MainSurgeonPosition orientation with stand_idle
        /// (ACTION_1). Once she has arrived and the patient is BeingTreated, she shows an
        /// exclamation bubble (ACTION_2). ACTION_1 was cleared when the nurses reached the sinks,
        /// and ACTION_2 starts unset.
        /// </summary>
        private void CheckAsistantNursePreparingPatient()
        {
            Entity nurseOne = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentOne = nurseOne.GetComponent<WalkComponent>();
            AnimModelComponent animModelComponentOne = nurseOne.GetComponent<AnimModelComponent>();

            if (!walkComponentOne.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < FLAG_REACHED)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, FLAG_REACHED);
                animModelComponentOne.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                animModelComponentOne.PlayAnimation("stand_idle", true);
            }

            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent patientHospitalizationComponent = patient.GetComponent<HospitalizationComponent>();

            if (!walkComponentOne.IsBusy() && patientHospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.BeingTreated && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2) < FLAG_REACHED)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, FLAG_REACHED);
                SpeakCharacter(nurseOne, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2);
            }
        }

        /// <summary>
        /// Gives the assistant nurse stand_idle once, on the first poll after she stops walking,
        /// for each time ACTION_1 has been cleared. Handlers use it while she walks on her own,
        /// without waiting for her.
        /// </summary>
        private void CheckAsistantNurseWalk()
        {
            Entity nurseOne = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentOne = nurseOne.GetComponent<WalkComponent>();
            AnimModelComponent animModelComponentOne = nurseOne.GetComponent<AnimModelComponent>();

            if (!walkComponentOne.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < FLAG_REACHED)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, FLAG_REACHED);
                animModelComponentOne.PlayAnimation("stand_idle", true);
            }
        }

        /// <summary>
        /// Called on every poll of CLOSING_UP_PATIENT. It starts the surgery nurse's open-ended
        /// instrument use once she has arrived, and the !IsUsing guard prevents restarting it on
        /// later polls.
        /// </summary>
        private void CheckSurgeryNurseInstruments()
        {
            Entity nurse = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponent = nurse.GetComponent<WalkComponent>();
            UseComponent useComponent = nurse.GetComponent<UseComponent>();
            if (!walkComponent.IsBusy() && !useComponent.IsUsing())
            {
                useComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
        }

        /// <summary>
        /// Acts on GetDoctor(ANESTHESIOLOGIST); the local nurseOne holds the anesthesiologist. It
        /// pins the sitting direction to his current facing, then queues sit_type in, idle and out.
        /// UpdateStateTurnOffAnesteziologyMachine waits for this sequence to go idle after the last
        /// call.
        /// </summary>
        private void AnesteziologistMachineCheck()
        {           
            Entity nurseOne = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent animModelComponent = nurseOne.GetComponent<AnimModelComponent>();

            nurseOne.GetComponent<WalkComponent>().ForceSittingDirection(nurseOne.GetComponent<AnimModelComponent>().m_state.m_direction);

            animModelComponent.QueueAnimation("sit_type_in", false, true);
            animModelComponent.QueueAnimation("sit_type_idle", false, false);
            animModelComponent.QueueAnimation("sit_type_out", false, false);
        }

        /// <summary>
        /// Same structure with the sit_relax_pc animations. It is queued after the electro pen
        /// fetch, after the suction hand-over, on every second cut pass, on each
        /// USING_ELEC_PEN_AGAIN and at wake-up, alternating with the machine check through the
        /// procedure.
        /// </summary>
        private void AnesteziologistPatientCheck()
        {
            Entity nurseOne = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent animModelComponent = nurseOne.GetComponent<AnimModelComponent>();

            nurseOne.GetComponent<WalkComponent>().ForceSittingDirection(nurseOne.GetComponent<AnimModelComponent>().m_state.m_direction);

            animModelComponent.QueueAnimation("sit_relax_pc_in", false, true);
            animModelComponent.QueueAnimation("sit_relax_pc_idle", false, false);
            animModelComponent.QueueAnimation("sit_relax_pc_out", false, false);
        }

        /// <summary>
        /// Reads PARAM_ITEM_ROUNDS without changing it. Below 1 asks for the hacksaw, below 2 the
        /// drill, below 3 the prosthesis. At 3 or more no bubble is shown, though
        /// ReplacementSurgeryCheck does not call this once CYCLES_SWITCH is set.
        /// </summary>
        private void CheckPleaseBubble()
        {
            Entity surgeon = GetDoctor(SURGEON);
            if (GetParam(PARAM_ITEM_ROUNDS) < FLAG_REACHED)
            {
                SpeakCharacter(surgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_HACKSAW_PLEASE", 2);
            }
            else if (GetParam(PARAM_ITEM_ROUNDS) < 2)
            {
                SpeakCharacter(surgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_DRILL_PLEASE", 2);
            }
            else if (GetParam(PARAM_ITEM_ROUNDS) < 3)
            {
                SpeakCharacter(surgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_PROSTHESIS_PLEASE", 2);
            }
        }

        /// <summary>
        /// Uses the same thresholds as CheckPleaseBubble, and each branch raises the counter to the
        /// next whole number: 0→1 hacksaw, 1→2 drill, 2→3 prosthesis. At 3 or more nothing happens.
        /// </summary>
        private void CheckUseBubble()
        {
            Entity surgeon = GetDoctor(SURGEON);
            if (GetParam(PARAM_ITEM_ROUNDS) < FLAG_REACHED)
            {
                SetParam(PARAM_ITEM_ROUNDS, FLAG_REACHED);
                SpeakCharacter(surgeon, null, "BUBBLE_HACKSAW_USE", 2);
            }
            else if (GetParam(PARAM_ITEM_ROUNDS) < 2)
            {
                SetParam(PARAM_ITEM_ROUNDS, 2);
                SpeakCharacter(surgeon, null, "BUBBLE_DRILL_USE", 2);
            }
            else if (GetParam(PARAM_ITEM_ROUNDS) < 3)
            {
                SpeakCharacter(surgeon, null, "BUBBLE_PROSTHESIS_USE", 2);
                SetParam(PARAM_ITEM_ROUNDS, 3);
            }
        }

        /// <summary>
        /// Unity's integer Random.Range excludes the upper bound, so a value from 1 to 8 is cast to
        /// BedPositions. AsssignPosition turns it into a tile, and AddBlood is applied through the
        /// patient's WalkComponent. It runs on the first cut pass, on each tool pass and on each
        /// USING_ELEC_PEN_AGAIN.
        /// </summary>
        private void MakeRandomMess()
        {
            BedPositions newPosForMess = (BedPositions)UnityEngine.Random.Range(1, 9);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().AddBlood(AsssignPosition(newPosForMess).ToVector2i(false), true);
        }
    }
}
