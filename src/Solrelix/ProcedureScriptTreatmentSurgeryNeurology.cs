/*
 * Runs a neurology surgery as a per-tick state machine that directs three doctors, two nurses, the
 * patient and a set of numbered room equipment slots. Activate takes the staff over, stores skill
 * levels and action durations in numbered float params, reserves the room and enters the first
 * state. ScriptUpdate then adds the frame time to the state timer and dispatches on the state
 * string to one handler. Each handler polls walking, use and animation status, performs its
 * one-off actions when its wait ends, and calls SwitchState to hand over to the next step. Several
 * params act as one-shot flags that handlers clear before reuse, and the run ends by releasing the
 * room and settling in IDLE.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
  public class ProcedureScriptTreatmentSurgeryNeurology : ProcedureScript
  {
    /// <summary>
    /// State values passed to SwitchState and matched in ScriptUpdate. The handlers use literal
    /// strings that equal these values rather than the constants, so changing a value means
    /// changing every matching literal. Matching is by value, not by constant name: for example,
    /// STATE_GIVING_SCALPEL is "GIVING_SCALPEL_IN".
    /// </summary>
    public const string STATE_IDLE = "IDLE";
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
    public const string STATE_GIVING_INSTRUMENT = "GIVING_HACKSAW_DRILL_PROSTHESIS";
    public const string STATE_USING_INSTRUMENT = "SUSING_HACKSAW_DRILL_PROSTHESIS";
    public const string STATE_USING_PEN_AGAIN = "USING_ELEC_PEN_AGAIN";
    public const string STATE_CLOSING_UP_PATIENT = "CLOSING_UP_PATIENT";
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
    /// Equipment slot indices for GetEquipment. Slots 0 and 1 have no constant. They are used
    /// directly by the cover, open and close helpers, and slot 0 is also the floor-index source for
    /// every walk to a bed position.
    /// </summary>
    private const int SINK_ONE = 2;
    private const int SINK_TWO = 3;
    private const int SINK_THREE = 4;
    private const int SCRUBS_SHELF_ONE = 5;
    private const int SCRUBS_SHELF_TWO = 6;
    private const int SCRUBS_SHELF_THREE = 7;
    private const int WARMING_CABINET = 8;
    private const int EQUIPMENT_CABINET = 9;
    private const int SURGERY_INSTRUMENTS = 10;
    private const int ELECTRO_MACHINE = 11;
    private const int STOOL = 12;
    private const int ANESTHETIC_MACHINE = 13;
    private const int DEFIBBRILATOR = 14;
    private const int SUCTION_MACHINE = 15;
    /// <summary>
    /// Indices into the float params reached through GetParam and SetParam. The code passes raw
    /// numbers, so SetParam(7, ...) writes the slot named PARAM_SURGERY_NURSE_CHECK. Slots 0 to 3
    /// hold skill levels and 14 to 16 hold action durations. Slots 4 to 9, 11 and 13 are 0/1 flags,
    /// tested with "&lt; 1.0".
    /// </summary>
    private const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL = 0;
    private const int PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL = 1;
    private const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL = 2;
    private const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL = 3;
    private const int PARAM_MAIN_SURGEON_CHECK = 4;
    private const int PARAM_ASSISTANT_SURGEON_CHECK = 5;
    private const int PARAM_ANESTHEZIOLOGIST_CHECK = 6;
    private const int PARAM_SURGERY_NURSE_CHECK = 7;
    private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 = 8;
    private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2 = 9;
    private const int PARAM_CYCLES = 10;
    private const int PARAM_CYCLES_SWITCH = 11;
    private const int PARAM_ITEM_ROUNDS = 12;
    private const int PARAM_PATIENT_OPEN = 13;
    private const int PARAM_SURGERY_MAIN_SURGEON_TIME = 14;
    private const int PARAM_SURGERY_ASSISTANT_DOCTOR_TIME = 15;
    private const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME = 16;
    /// <summary>
    /// Role indices for GetDoctor.
    /// </summary>
    private const int SURGEON = 0;
    private const int ANESTHESIOLOGIST = 1;
    private const int ASSISTANT = 2;
    /// <summary>
    /// Nurse indices have their own range for GetNurse, so SURGERY_NURSE and SURGEON are both 0 but
    /// name different people.
    /// </summary>
    private const int SURGERY_NURSE = 0;
    private const int ASSISTANT_NURSE = 1;

    public ProcedureScriptTreatmentSurgeryNeurology()
    {
    }

    public override void ScriptUpdate(float deltaTime)
    {
      // Every "m_timeInState <= x" wait in the handlers measures against this running sum. Those
      // waits are per state only if SwitchState restarts it.
      this.m_stateData.m_timeInState += deltaTime;
      // A state with no branch here, including "IDLE", falls through to the final else and returns
      // without doing anything.
      if (this.m_stateData.m_state == "NURSES_GOING_TO_WASH_HANDS")
      {
        this.UpdateStateNursesGoingToWashHands();
      }
      else if (this.m_stateData.m_state == "NURSES_WASHING_HANDS")
      {
        this.UpdateStateNursesWashingHands();
      }
      else if (this.m_stateData.m_state == "NURSES_GOING_TO_PPEPARE")
      {
        this.UpdateStateNursesGoingToPrepare();
      }
      else if (this.m_stateData.m_state == "NURSES_PPEPARIRNG")
      {
        this.UpdateStateNursesPreparing();
      }
      else if (this.m_stateData.m_state == "NURSES_GOING_TO_PPEPARE_PATIENT")
      {
        this.UpdateStateNursesGoingToPreparePatient();
      }
      else if (this.m_stateData.m_state == "NURSES_PPEPARIRNG_PATIENT")
      {
        this.UpdateStateNursesPreparingPatient();
      }
      else if (this.m_stateData.m_state == "DOCTORS_GOING_TO_WASH_HANDS")
      {
        this.UpdateStateDoctorsGoingToWashHands();
      }
      else if (this.m_stateData.m_state == "DOCTORS_WASHING_HANDS")
      {
        this.UpdateStateDoctorsWashingHands();
      }
      else if (this.m_stateData.m_state == "DOCTORS_GOING_TO_DRESS")
      {
        this.UpdateStateDoctorsGoingToDress();
      }
      else if (this.m_stateData.m_state == "DOCTORS_DRESSING_UP")
      {
        this.UpdateStateDoctorsDressingUp();
      }
      else if (this.m_stateData.m_state == "STAFF_GOING_TO_POSITIONS")
      {
        this.UpdateStateStaffGoingToPositions();
      }
      else if (this.m_stateData.m_state == "ANESTHEZIOLOGY_MACHINE_PREPARE")
      {
        this.UpdateStateAnestheziologyMachinePrepare();
      }
      else if (this.m_stateData.m_state == "ANESTHEZIOLOGY_MACHINE_START")
      {
        this.UpdateStateAnestheziologyMachineStart();
      }
      else if (this.m_stateData.m_state == "ANESTHEZIOLOGY_PREPARE_PATIENT")
      {
        this.UpdateStateAnestheziologyPatientPrepare();
      }
      else if (this.m_stateData.m_state == "GIVING_SCALPEL_IN")
      {
        this.UpdateStateGivingScalpel();
      }
      else if (this.m_stateData.m_state == "GOING_FOR_ELEC_PEN")
      {
        this.UpdateStateGoingForElecPen();
      }
      else if (this.m_stateData.m_state == "USING_ELEC_PEN_MACHINE")
      {
        this.UpdateStateUsingElecPenMachine();
      }
      else if (this.m_stateData.m_state == "GOING_WITH_ELEC_PEN")
      {
        this.UpdateStateGoingWithElecPen();
      }
      else if (this.m_stateData.m_state == "GIVING_ELEC_PEN")
      {
        this.UpdateStateGivingElecPen();
      }
      else if (this.m_stateData.m_state == "GOING_FOR_SUCTION_PEN")
      {
        this.UpdateStateGoingForSuctionPen();
      }
      else if (this.m_stateData.m_state == "USING_SUCTION_PEN_MACHINE")
      {
        this.UpdateStateUsingSuctionPenMachine();
      }
      else if (this.m_stateData.m_state == "GOING_WITH_SUCTION_PEN")
      {
        this.UpdateStateGoingWithSuctionPen();
      }
      else if (this.m_stateData.m_state == "GIVING_SUCTION_PEN")
      {
        this.UpdateStateGivingSuctionPen();
      }
      else if (this.m_stateData.m_state == "USING_SCALPEL")
      {
        this.UpdateStateUsingScalpel();
      }
      else if (this.m_stateData.m_state == "CUTTING_PATIENT")
      {
        this.UpdateStateCuttingPatient();
      }
      else if (this.m_stateData.m_state == "USING_PEN")
      {
        this.UpdateStateUsingPen();
      }
      else if (this.m_stateData.m_state == "GIVING_HACKSAW_DRILL_PROSTHESIS")
      {
        this.UpdateStateGivingInstrument();
      }
      else if (this.m_stateData.m_state == "SUSING_HACKSAW_DRILL_PROSTHESIS")
      {
        this.UpdateStateUsingInstrument();
      }
      else if (this.m_stateData.m_state == "USING_ELEC_PEN_AGAIN")
      {
        this.UpdateStateUsingPenAgain();
      }
      else if (this.m_stateData.m_state == "CLOSING_UP_PATIENT")
      {
        this.UpdateStateClosingUpPatient();
      }
      else if (this.m_stateData.m_state == "START_END_SEQUENCE")
      {
        this.UpdateStateStartEndSequence();
      }
      else if (this.m_stateData.m_state == "PART_STAFF_GOING_TO_UNDRESS")
      {
        this.UpdateStatePartStaffGoingToUndress();
      }
      else if (this.m_stateData.m_state == "PART_STAFF_UNDRESSING_UP")
      {
        this.UpdateStatePartStaffUndressingUp();
      }
      else if (this.m_stateData.m_state == "PART_STAFF_GOING_TO_WASH")
      {
        this.UpdateStatePartStaffGoingToWash();
      }
      else if (this.m_stateData.m_state == "PART_STAFF_WASHING")
      {
        this.UpdateStatePartStaffWashing();
      }
      else if (this.m_stateData.m_state == "WAKE_UP_PATIENT")
      {
        this.UpdateStateWakeUpPatient();
      }
      else if (this.m_stateData.m_state == "GOING_TO_UNCOVER_PATIENT")
      {
        this.UpdateStateGoingToUncoverPatient();
      }
      else if (this.m_stateData.m_state == "UNCOVER_PATIENT")
      {
        this.UpdateStateUncoverPatient();
      }
      else if (this.m_stateData.m_state == "TURN_OFF_ANESTEZIOLOGY_MACHINE")
      {
        this.UpdateStateTurnOffAnesteziologyMachine();
      }
      else if (this.m_stateData.m_state == "REST_STAFF_GOING_TO_UNDRESS")
      {
        this.UpdateStateRestStaffGoingToUndress();
      }
      else if (this.m_stateData.m_state == "REST_STAFF_UNDRESSING_UP")
      {
        this.UpdateStateRestStaffUndressingUp();
      }
      else if (this.m_stateData.m_state == "REST_STAFF_GOING_TO_WASH")
      {
        this.UpdateStateRestStaffGoingToWash();
      }
      else if (this.m_stateData.m_state == "STATE_REST_STAFF_WASHING")
      {
        this.UpdateStateRestStaffWashing();
      }
      else if (this.m_stateData.m_state == "ASSISTANT_NURSE_GOING_TO_WAIT")
      {
        this.UpdateStateAssistanNurseGoingToWait();
      }
      else
      {
        // PROCEDURE_FINISHED is matched last. Its handler switches to IDLE, so it runs for exactly
        // one tick.
        if (!(this.m_stateData.m_state == "PROCEDURE_FINISHED"))
          return;
        this.UpdateStateProcedureFinished();
      }
    }

    /// <summary>
    /// Starts the run. It sends an override message to all five staff, sends the surgery and
    /// assistant nurses to sinks one and two, and computes the skill and timing params before
    /// entering the first state.
    /// </summary>
    public override void Activate()
    {
      Entity doctor1 = this.GetDoctor(SURGEON);
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      Entity doctor3 = this.GetDoctor(ANESTHESIOLOGIST);
      // Every participant is overridden before any order is given. The matching finished messages
      // go out later, one person at a time, as each is released.
      this.SendMessage(doctor1, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
      this.SendMessage(doctor2, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
      this.SendMessage(doctor3, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
      Entity nurse1 = this.GetNurse(SURGERY_NURSE);
      Entity nurse2 = this.GetNurse(ASSISTANT_NURSE);
      this.SendMessage(nurse1, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
      this.SendMessage(nurse2, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
      TileObject equipment1 = this.GetEquipment(SINK_ONE);
      TileObject equipment2 = this.GetEquipment(SINK_TWO);
      // Each walk is paired with a reservation of the same object. The use itself starts only
      // after the walk has ended, in the next handler.
      nurse1.GetComponent<WalkComponent>().SetDestination(equipment1.GetDefaultUsePosition(), equipment1.GetFloorIndex(), MovementType.WALKING);
      nurse1.GetComponent<UseComponent>().ReserveObject(equipment1);
      nurse2.GetComponent<WalkComponent>().SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      nurse2.GetComponent<UseComponent>().ReserveObject(equipment2);
      // The surgeon's skill is looked up by the database ID of the procedure's qualification entry
      // 0, and the assistant's by entry 2. The procedure must therefore list at least three
      // qualifications.
      float skillLevel1 = doctor1.GetComponent<EmployeeComponent>().GetSkillLevel(this.m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString());
      this.SetParam(0, skillLevel1);
      float skillLevel2 = doctor2.GetComponent<EmployeeComponent>().GetSkillLevel(this.m_stateData.GetProcedure().RequiredDoctorQualifications[2].Entry.DatabaseID.ToString());
      this.SetParam(1, skillLevel2);
      float skillLevel3 = doctor3.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_SPEC_ANESTHESIOLOGY");
      this.SetParam(2, skillLevel3);
      float skillLevel4 = nurse1.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_MEDICAL_SURGERY");
      this.SetParam(3, skillLevel4);
      // Durations are computed once by GetActionTime from a base value (10 for the surgeon, 8 for
      // the other two doctors) and the matching skill. Slot 14 paces the surgeon's cutting,
      // instrument and closing steps, slot 15 the assistant's pen steps, and slot 16 the
      // anesthesiologist's machine setup.
      this.SetParam(14, this.GetActionTime(doctor1, 10, skillLevel1));
      this.SetParam(15, this.GetActionTime(doctor2, 8, skillLevel2));
      this.SetParam(16, this.GetActionTime(doctor3, 8, skillLevel3));
      // Slot 10 becomes 2 when the surgeon's skill is above 3.0 and 4 otherwise; a skill of
      // exactly 3.0 gives 4.
      if ((double) skillLevel1 > 3.0)
        this.SetParam(10, 2f);
      else
        this.SetParam(10, 4f);
      // The room is marked as reserved by this script for the whole run, and
      // UpdateStateProcedureFinished clears the mark. Both steps are skipped when the room
      // reference resolves to null.
      if (this.m_stateData.m_procedureScene.m_room.GetEntity() != (Entity) null)
        this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = (EntityIDPointer<Entity>) (Entity) this;
      // From here on, ScriptUpdate drives the run by calling one handler per tick.
      this.SwitchState("NURSES_GOING_TO_WASH_HANDS");
    }

    /// <summary>
    /// Waits for both nurses to reach their sinks. Params 7 and 8 make each nurse's single use
    /// start only once, even though this runs every tick.
    /// </summary>
    private void UpdateStateNursesGoingToWashHands()
    {
      Entity nurse1 = this.GetNurse(SURGERY_NURSE);
      WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
      UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();
      Entity nurse2 = this.GetNurse(ASSISTANT_NURSE);
      WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
      UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
      // In this file, uses started with SINGLE_USE are waited on and never interrupted.
      // UNTIL_INTERRUPTED uses are always ended by an explicit Interrupt call in a later state.
      if (!nurse1Walk.IsBusy() && !nurse1Use.IsUsing() && (double) this.GetParam(7) < 1.0)
      {
        this.SetParam(7, 1f);
        nurse1Use.Activate(UseComponentMode.SINGLE_USE);
      }
      if (!nurse2Walk.IsBusy() && !nurse2Use.IsUsing() && (double) this.GetParam(8) < 1.0)
      {
        this.SetParam(8, 1f);
        nurse2Use.Activate(UseComponentMode.SINGLE_USE);
      }
      this.NursesIdleStateCheck();
      if (nurse1Walk.IsBusy() || nurse2Walk.IsBusy())
        return;
      // Clearing 7 and 8 is required because later code reads the same slots as not-yet-done
      // flags: UpdateStateStaffGoingToPositions reads 7 and CheckAsistantNursePreparingPatient
      // reads 8.
      this.SetParam(7, 0.0f);
      this.SetParam(8, 0.0f);
      this.SwitchState("NURSES_WASHING_HANDS");
    }

    /// <summary>
    /// Once both sink uses are over, sends the surgery nurse to scrubs shelf one and the assistant
    /// nurse to shelf two, reserving each shelf.
    /// </summary>
    private void UpdateStateNursesWashingHands()
    {
      Entity nurse1 = this.GetNurse(SURGERY_NURSE);
      UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();
      Entity nurse2 = this.GetNurse(ASSISTANT_NURSE);
      UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
      this.NursesIdleStateCheck();
      if (nurse1Use.IsBusy() || nurse2Use.IsBusy())
        return;
      TileObject equipment1 = this.GetEquipment(SCRUBS_SHELF_ONE);
      TileObject equipment2 = this.GetEquipment(SCRUBS_SHELF_TWO);
      nurse1.GetComponent<WalkComponent>().SetDestination(equipment1.GetDefaultUsePosition(), equipment1.GetFloorIndex(), MovementType.WALKING);
      nurse1.GetComponent<UseComponent>().ReserveObject(equipment1);
      nurse2.GetComponent<WalkComponent>().SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      nurse2.GetComponent<UseComponent>().ReserveObject(equipment2);
      this.SwitchState("NURSES_GOING_TO_PPEPARE");
    }

    /// <summary>
    /// No param flag guards Activate here. The IsUsing check alone stops a nurse from being
    /// activated again while her shelf use runs.
    /// </summary>
    private void UpdateStateNursesGoingToPrepare()
    {
      Entity nurse1 = this.GetNurse(SURGERY_NURSE);
      WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
      UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();
      Entity nurse2 = this.GetNurse(ASSISTANT_NURSE);
      WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
      UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
      if (!nurse1Walk.IsBusy() && !nurse1Use.IsUsing())
        nurse1Use.Activate(UseComponentMode.SINGLE_USE);
      if (!nurse2Walk.IsBusy() && !nurse2Use.IsUsing())
        nurse2Use.Activate(UseComponentMode.SINGLE_USE);
      this.NursesIdleStateCheck();
      if (nurse1Walk.IsBusy() || nurse2Walk.IsBusy())
        return;
      this.SwitchState("NURSES_PPEPARIRNG");
    }

    /// <summary>
    /// When both shelf uses are over, sends the surgery nurse to the equipment cabinet and the
    /// assistant nurse to the warming cabinet. It changes both outfits in the same tick: surgeon
    /// style for the surgery nurse, scrubs for the assistant.
    /// </summary>
    private void UpdateStateNursesPreparing()
    {
      Entity nurse1 = this.GetNurse(SURGERY_NURSE);
      UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();
      Entity nurse2 = this.GetNurse(ASSISTANT_NURSE);
      UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
      this.NursesIdleStateCheck();
      // No new walk is issued until neither nurse is still using her shelf.
      if (nurse1Use.IsUsing() || nurse2Use.IsUsing())
        return;
      TileObject equipment1 = this.GetEquipment(EQUIPMENT_CABINET);
      TileObject equipment2 = this.GetEquipment(WARMING_CABINET);
      nurse1.GetComponent<WalkComponent>().SetDestination(equipment1.GetDefaultUsePosition(), equipment1.GetFloorIndex(), MovementType.WALKING);
      nurse1.GetComponent<UseComponent>().ReserveObject(equipment1);
      // The color comes from the surgery nurse's department surgery dress code and is applied to
      // both nurses.
      GameDBColor dressCode = nurse1.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
      nurse1.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[2]{ "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode);
      nurse2.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[2]{ "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, dressCode);
      nurse2.GetComponent<WalkComponent>().SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      nurse2.GetComponent<UseComponent>().ReserveObject(equipment2);
      this.SwitchState("NURSES_GOING_TO_PPEPARE_PATIENT");
    }

    /// <summary>
    /// Starts each nurse's single cabinet use on arrival and advances once neither nurse is
    /// walking.
    /// </summary>
    private void UpdateStateNursesGoingToPreparePatient()
    {
      Entity nurse1 = this.GetNurse(SURGERY_NURSE);
      WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
      UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();
      Entity nurse2 = this.GetNurse(ASSISTANT_NURSE);
      WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
      UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
      if (!nurse1Walk.IsBusy() && !nurse1Use.IsUsing())
        nurse1Use.Activate(UseComponentMode.SINGLE_USE);
      if (!nurse2Walk.IsBusy() && !nurse2Use.IsUsing())
        nurse2Use.Activate(UseComponentMode.SINGLE_USE);
      this.NursesIdleStateCheck();
      if (nurse1Walk.IsBusy() || nurse2Walk.IsBusy())
        return;
      this.SwitchState("NURSES_PPEPARIRNG_PATIENT");
    }

    /// <summary>
    /// After both cabinet uses end, calls the three doctors to the sinks. It sends the surgery
    /// nurse to the surgery instruments and the assistant nurse to the main surgeon's bed position.
    /// </summary>
    private void UpdateStateNursesPreparingPatient()
    {
      Entity nurse1 = this.GetNurse(SURGERY_NURSE);
      UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();
      Entity nurse2 = this.GetNurse(ASSISTANT_NURSE);
      UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
      this.NursesIdleStateCheck();
      if (nurse1Use.IsUsing() || nurse2Use.IsUsing())
        return;
      // The doctors' walks start in the same tick the nurses leave, so both groups move at once
      // during DOCTORS_GOING_TO_WASH_HANDS.
      this.CallDoctors();
      TileObject equipment = this.GetEquipment(SURGERY_INSTRUMENTS);
      nurse1.GetComponent<WalkComponent>().SetDestination(equipment.GetDefaultUsePosition(), equipment.GetFloorIndex(), MovementType.WALKING);
      nurse1.GetComponent<UseComponent>().ReserveObject(equipment);
      // AsssignPosition turns the bed position into coordinates. The floor comes from equipment
      // slot 0, so anyone sent to a bed position ends up on that object's floor.
      nurse2.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
      this.SwitchState("DOCTORS_GOING_TO_WASH_HANDS");
    }

    /// <summary>
    /// Sends the surgeon, assistant and anesthesiologist to sinks one, two and three and reserves
    /// each sink. It only starts the walks; UpdateStateDoctorsGoingToWashHands starts the uses.
    /// </summary>
    private void CallDoctors()
    {
      Entity doctor1 = this.GetDoctor(SURGEON);
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      Entity doctor3 = this.GetDoctor(ANESTHESIOLOGIST);
      TileObject equipment1 = this.GetEquipment(SINK_ONE);
      TileObject equipment2 = this.GetEquipment(SINK_TWO);
      TileObject equipment3 = this.GetEquipment(SINK_THREE);
      doctor1.GetComponent<WalkComponent>().SetDestination(equipment1.GetDefaultUsePosition(), equipment1.GetFloorIndex(), MovementType.WALKING);
      doctor1.GetComponent<UseComponent>().ReserveObject(equipment1);
      doctor2.GetComponent<WalkComponent>().SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      doctor2.GetComponent<UseComponent>().ReserveObject(equipment2);
      doctor3.GetComponent<WalkComponent>().SetDestination(equipment3.GetDefaultUsePosition(), equipment3.GetFloorIndex(), MovementType.WALKING);
      doctor3.GetComponent<UseComponent>().ReserveObject(equipment3);
    }

    /// <summary>
    /// Each tick, starts an open-ended use for each doctor at his sink, and for the surgery nurse
    /// at the instruments, as soon as that person stands still. These uses run until later states
    /// interrupt them. The state ends only when all four have stopped walking and the patient's
    /// hospitalization state is BeingTreated, so a patient in any other state holds the whole team
    /// here.
    /// </summary>
    private void UpdateStateDoctorsGoingToWashHands()
    {
      // Also lets the assistant nurse settle at the main surgeon's position and announce the
      // patient once, using params 8 and 9.
      this.CheckAsistantNursePreparingPatient();
      Entity doctor1 = this.GetDoctor(SURGEON);
      WalkComponent doctor1Walk = doctor1.GetComponent<WalkComponent>();
      UseComponent doctor1Use = doctor1.GetComponent<UseComponent>();
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      WalkComponent doctor2Walk = doctor2.GetComponent<WalkComponent>();
      UseComponent doctor2Use = doctor2.GetComponent<UseComponent>();
      Entity doctor3 = this.GetDoctor(ANESTHESIOLOGIST);
      WalkComponent doctor3Walk = doctor3.GetComponent<WalkComponent>();
      UseComponent doctor3Use = doctor3.GetComponent<UseComponent>();
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      WalkComponent nurseWalk = nurse.GetComponent<WalkComponent>();
      UseComponent nurseUse = nurse.GetComponent<UseComponent>();
      if (!doctor1Walk.IsBusy() && !doctor1Use.IsUsing())
        doctor1Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!doctor2Walk.IsBusy() && !doctor2Use.IsUsing())
        doctor2Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!doctor3Walk.IsBusy() && !doctor3Use.IsUsing())
        doctor3Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!nurseWalk.IsBusy() && !nurseUse.IsUsing())
        nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();
      HospitalizationComponent patientHospitalization = patient.GetComponent<HospitalizationComponent>();
      // The patient's hospitalization state is read from the HospitalizationComponent on every
      // tick, so the exit happens on the first tick both conditions hold.
      if (doctor1Walk.IsBusy() || doctor2Walk.IsBusy() || (doctor3Walk.IsBusy() || nurseWalk.IsBusy()) || patientHospitalization.m_state.m_hospitalizationState != HospitalizationState.BeingTreated)
        return;
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
      // The cover animation is only queued here. The next state watches for her animation to go
      // idle to know it has finished.
      assistantNurseAnimModel.QueueAnimation("cover_patient", false, true);
      this.SwitchState("DOCTORS_WASHING_HANDS");
    }

    /// <summary>
    /// Once the assistant nurse's animation is idle, applies the cover frames and sends the surgeon
    /// from his sink to scrubs shelf one. After more than 3 time units in this state, the assistant
    /// and the anesthesiologist leave their sinks for shelves two and three.
    /// </summary>
    private void UpdateStateDoctorsWashingHands()
    {
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      AnimModelComponent nurseAnimModel = nurse.GetComponent<AnimModelComponent>();
      if (nurseAnimModel.IsIdle())
      {
        this.CoverPatient();
        nurseAnimModel.PlayAnimation("stand_look_idle", true);
        Entity doctor = this.GetDoctor(SURGEON);
        // The surgeon's sink use was started as UNTIL_INTERRUPTED, so it has to be interrupted
        // before he is sent to the shelf.
        doctor.GetComponent<UseComponent>().Interrupt();
        TileObject equipment = this.GetEquipment(SCRUBS_SHELF_ONE);
        doctor.GetComponent<WalkComponent>().SetDestination(equipment.GetDefaultUsePosition(), equipment.GetFloorIndex(), MovementType.WALKING);
        doctor.GetComponent<UseComponent>().ReserveObject(equipment);
      }
      if ((double) this.m_stateData.m_timeInState <= 3.0)
        return;
      Entity doctor1 = this.GetDoctor(ASSISTANT);
      doctor1.GetComponent<UseComponent>().Interrupt();
      Entity doctor2 = this.GetDoctor(ANESTHESIOLOGIST);
      doctor2.GetComponent<UseComponent>().Interrupt();
      TileObject equipment1 = this.GetEquipment(SCRUBS_SHELF_TWO);
      TileObject equipment2 = this.GetEquipment(SCRUBS_SHELF_THREE);
      doctor1.GetComponent<WalkComponent>().SetDestination(equipment1.GetDefaultUsePosition(), equipment1.GetFloorIndex(), MovementType.WALKING);
      doctor1.GetComponent<UseComponent>().ReserveObject(equipment1);
      doctor2.GetComponent<WalkComponent>().SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      doctor2.GetComponent<UseComponent>().ReserveObject(equipment2);
      this.SwitchState("DOCTORS_GOING_TO_DRESS");
    }

    /// <summary>
    /// If the surgery nurse is still in her open-ended use of the instruments, stops it, sets the
    /// instrument object to frame 1 and gives her a look-around idle. Each doctor then starts an
    /// open-ended shelf use on arrival. The state ends when none of the three is walking.
    /// </summary>
    private void UpdateStateDoctorsGoingToDress()
    {
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      UseComponent nurseUse = nurse.GetComponent<UseComponent>();
      TileObject equipment = this.GetEquipment(SURGERY_INSTRUMENTS);
      if (nurseUse.IsUsing(equipment))
      {
        nurseUse.Interrupt();
        // The instrument object is set to frame 1 only in this branch, that is, when her use of it
        // was still running.
        equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
        nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle", true);
      }
      Entity doctor1 = this.GetDoctor(SURGEON);
      WalkComponent doctor1Walk = doctor1.GetComponent<WalkComponent>();
      UseComponent doctor1Use = doctor1.GetComponent<UseComponent>();
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      WalkComponent doctor2Walk = doctor2.GetComponent<WalkComponent>();
      UseComponent doctor2Use = doctor2.GetComponent<UseComponent>();
      Entity doctor3 = this.GetDoctor(ANESTHESIOLOGIST);
      WalkComponent doctor3Walk = doctor3.GetComponent<WalkComponent>();
      UseComponent doctor3Use = doctor3.GetComponent<UseComponent>();
      if (!doctor1Walk.IsBusy() && !doctor1Use.IsUsing())
        doctor1Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!doctor2Walk.IsBusy() && !doctor2Use.IsUsing())
        doctor2Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!doctor3Walk.IsBusy() && !doctor3Use.IsUsing())
        doctor3Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (doctor1Walk.IsBusy() || doctor2Walk.IsBusy() || doctor3Walk.IsBusy())
        return;
      this.SwitchState("DOCTORS_DRESSING_UP");
    }

    /// <summary>
    /// Waits more than 3 units so the shelf uses can play, then interrupts them and sets clothing:
    /// surgeon style for both surgeons and scrubs for the anesthesiologist. It then sends everyone
    /// to their places. The surgeons and surgery nurse go to bed positions, the anesthesiologist
    /// sits on the stool, and the assistant nurse goes to the defibrillator.
    /// </summary>
    private void UpdateStateDoctorsDressingUp()
    {
      if ((double) this.m_stateData.m_timeInState <= 3.0)
        return;
      Entity doctor1 = this.GetDoctor(SURGEON);
      doctor1.GetComponent<UseComponent>().Interrupt();
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      doctor2.GetComponent<UseComponent>().Interrupt();
      Entity doctor3 = this.GetDoctor(ANESTHESIOLOGIST);
      doctor3.GetComponent<UseComponent>().Interrupt();
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      // The doctors' clothing color is taken from the surgery nurse's department, not their own.
      GameDBColor dressCode = nurse.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
      doctor1.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[2]{ "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode);
      doctor2.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[2]{ "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode);
      doctor3.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[2]{ "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, dressCode);
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
      TileObject equipment1 = this.GetEquipment(DEFIBBRILATOR);
      TileObject equipment2 = this.GetEquipment(STOOL);
      // As with the earlier bed-position walk, the floor comes from equipment slot 0.
      doctor1.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
      doctor2.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
      // The stool is reserved before GoSit is issued.
      doctor3.GetComponent<UseComponent>().ReserveObject(equipment2);
      doctor3.GetComponent<WalkComponent>().GoSit(equipment2, MovementType.WALKING);
      nurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
      assistantNurseWalk.SetDestination(equipment1.GetDefaultUsePosition(), equipment1.GetFloorIndex(), MovementType.WALKING);
      assistantNurse.GetComponent<UseComponent>().ReserveObject(equipment1);
      this.SwitchState("STAFF_GOING_TO_POSITIONS");
    }

    /// <summary>
    /// Runs each person's arrival setup once. Params 4 to 7 mark the surgeon, assistant,
    /// anesthesiologist and surgery nurse as placed, so each idle animation and facing is applied
    /// on the first tick that person stops walking. Param 7 starts clear because
    /// UpdateStateNursesGoingToWashHands reset it.
    /// </summary>
    private void UpdateStateStaffGoingToPositions()
    {
      Entity doctor1 = this.GetDoctor(SURGEON);
      WalkComponent doctor1Walk = doctor1.GetComponent<WalkComponent>();
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      WalkComponent doctor2Walk = doctor2.GetComponent<WalkComponent>();
      Entity doctor3 = this.GetDoctor(ANESTHESIOLOGIST);
      WalkComponent doctor3Walk = doctor3.GetComponent<WalkComponent>();
      Entity nurse1 = this.GetNurse(SURGERY_NURSE);
      WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
      Entity nurse2 = this.GetNurse(ASSISTANT_NURSE);
      WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
      UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
      if (!doctor1Walk.IsBusy() && (double) this.GetParam(4) < 1.0)
      {
        this.SetParam(4, 1f);
        doctor1.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
        // AsssignOrientation gives the facing for the same bed position the surgeon walked to.
        doctor1.GetComponent<AnimModelComponent>().SetDirection(this.AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
      }
      if (!doctor2Walk.IsBusy() && (double) this.GetParam(5) < 1.0)
      {
        this.SetParam(5, 1f);
        doctor2.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
        doctor2.GetComponent<AnimModelComponent>().SetDirection(this.AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition));
      }
      if (!doctor3Walk.IsBusy() && (double) this.GetParam(6) < 1.0)
      {
        this.SetParam(6, 1f);
        doctor3.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
        doctor3.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);
      }
      if (!nurse1Walk.IsBusy() && (double) this.GetParam(7) < 1.0)
      {
        this.SetParam(7, 1f);
        nurse1.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
        nurse1.GetComponent<AnimModelComponent>().SetDirection(this.AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition));
      }
      // The assistant nurse is guarded by IsUsing instead of a param. On arrival she starts an
      // open-ended defibrillator use, which runs until UpdateStateAnestheziologyPatientPrepare
      // interrupts it.
      if (!nurse2Walk.IsBusy() && !nurse2Use.IsUsing())
      {
        TileObject equipment = this.GetEquipment(DEFIBBRILATOR);
        // The defibrillator's frame is forced to 1 when her use begins; it is set back to 0 when
        // she leaves it.
        equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
        nurse2Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      }
      // Exit needs all five walks to have ended. The one-shot animations started above may still
      // be playing.
      if (doctor1Walk.IsBusy() || nurse1Walk.IsBusy() || (doctor2Walk.IsBusy() || doctor3Walk.IsBusy()) || nurse2Walk.IsBusy())
        return;
      this.SwitchState("ANESTHEZIOLOGY_MACHINE_PREPARE");
    }

    /// <summary>
    /// Holds for param 16, the anesthesiologist's duration from Activate, then queues his exit from
    /// typing and sets the anesthetic machine to frame 1.
    /// </summary>
    private void UpdateStateAnestheziologyMachinePrepare()
    {
      if ((double) this.m_stateData.m_timeInState <= (double) this.GetParam(16))
        return;
      Entity doctor = this.GetDoctor(ANESTHESIOLOGIST);
      doctor.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);
      TileObject equipment = this.GetEquipment(ANESTHETIC_MACHINE);
      // The machine frame changes in the same tick the exit animation is queued, not when that
      // animation ends.
      equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
      this.SwitchState("ANESTHEZIOLOGY_MACHINE_START");
    }

    /// <summary>
    /// Waits for his queued exit animation to finish. It then pins his seated facing to his current
    /// direction and queues the in, idle and out parts of the computer-relax sequence.
    /// </summary>
    private void UpdateStateAnestheziologyMachineStart()
    {
      Entity doctor = this.GetDoctor(ANESTHESIOLOGIST);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      if (!doctorAnimModel.IsIdle())
        return;
      doctor.GetComponent<WalkComponent>().ForceSittingDirection(doctor.GetComponent<AnimModelComponent>().m_state.m_direction);
      doctor.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
      doctor.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", false, false);
      doctor.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, true);
      this.SwitchState("ANESTHEZIOLOGY_PREPARE_PATIENT");
    }

    /// <summary>
    /// When the anesthesiologist's animation queue is done, puts the patient in the respirator
    /// pose, turns on all lights in the patient's room, and moves the assistant nurse from the
    /// defibrillator to the electro machine. The scalpel hand-over starts in the same tick with the
    /// surgery nurse's pass and the surgeon's take animations.
    /// </summary>
    private void UpdateStateAnestheziologyPatientPrepare()
    {
      Entity doctor1 = this.GetDoctor(ANESTHESIOLOGIST);
      if (!doctor1.GetComponent<AnimModelComponent>().IsIdle())
        return;
      this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
      this.SpeakCharacter(doctor1, (string) null, "BUBBLE_THUMB_UP", 2f);
      // The room is found from the patient's WalkComponent, so the lights switched are those
      // tagged "operating_room_lights" in whichever room the patient is in at this tick.
      List<TileObject> objectWithTags = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), new string[1]{ "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
      foreach (TileObject tileObject in objectWithTags)
        tileObject.SetLightEnabled(true);
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();
      WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
      assistantNurseUse.Interrupt();
      TileObject equipment1 = this.GetEquipment(DEFIBBRILATOR);
      // Frame 0 undoes the frame 1 set on the defibrillator when she started using it.
      equipment1.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
      TileObject equipment2 = this.GetEquipment(ELECTRO_MACHINE);
      assistantNurseWalk.SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      assistantNurseUse.ReserveObject(equipment2);
      // Clearing 8 and 9 lets CheckAsistantNurseWalk play her idle again when she reaches the
      // electro machine.
      this.SetParam(8, 0.0f);
      this.SetParam(9, 0.0f);
      Entity doctor2 = this.GetDoctor(SURGEON);
      AnimModelComponent doctor2AnimModel = doctor2.GetComponent<AnimModelComponent>();
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      AnimModelComponent nurseAnimModel = nurse.GetComponent<AnimModelComponent>();
      this.SpeakCharacter(doctor2, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SCALPEL_PLEASE", 2f);
      nurseAnimModel.PlayAnimation("pass_item_side_right", false);
      doctor2AnimModel.PlayAnimation("take_item_side_left", false);
      this.SwitchState("GIVING_SCALPEL_IN");
    }

    /// <summary>
    /// Waits for both hand-over animations to finish, returns the surgeon and surgery nurse to
    /// their standing idles, and has the assistant surgeon ask for the electro pen. Meanwhile
    /// CheckAsistantNurseWalk settles the assistant nurse once she reaches the electro machine.
    /// </summary>
    private void UpdateStateGivingScalpel()
    {
      Entity doctor1 = this.GetDoctor(SURGEON);
      AnimModelComponent doctor1AnimModel = doctor1.GetComponent<AnimModelComponent>();
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      AnimModelComponent nurseAnimModel = nurse.GetComponent<AnimModelComponent>();
      this.CheckAsistantNurseWalk();
      // Both the surgeon's take and the nurse's pass must have finished before the next request is
      // spoken.
      if (!nurseAnimModel.IsIdle() || !doctor1AnimModel.IsIdle())
        return;
      doctor1AnimModel.PlayAnimation("stand_idle_surgery", true);
      nurseAnimModel.PlayAnimation("stand_idle", true);
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      this.SpeakCharacter(doctor2, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_ELEC_PEN_PLEASE", 2f);
      this.SwitchState("GOING_FOR_ELEC_PEN");
    }

    /// <summary>
    /// Starts one use of the electro machine reserved in UpdateStateAnestheziologyPatientPrepare,
    /// once the assistant nurse stands still there.
    /// </summary>
    private void UpdateStateGoingForElecPen()
    {
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      if (nurse.GetComponent<WalkComponent>().IsBusy())
        return;
      nurse.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
      this.SwitchState("USING_ELEC_PEN_MACHINE");
    }

    private void UpdateStateUsingElecPenMachine()
    {
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();
      // Checked every tick during the use. As soon as her animation reports its first event, the
      // electro machine switches to frame 1, so the change follows that event rather than the end
      // of the use.
      if (assistantNurse.GetComponent<AnimModelComponent>().GetFirstEvent(0) != null)
        this.GetEquipment(ELECTRO_MACHINE).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
      // After the use ends, she walks to her own bed position, and the anesthesiologist runs his
      // patient-check animations in the same tick.
      if (assistantNurseUse.IsBusy())
        return;
      assistantNurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
      this.AnesteziologistPatientCheck();
      this.SwitchState("GOING_WITH_ELEC_PEN");
    }

    /// <summary>
    /// On arrival, turns her to the facing for her bed position and plays her pass against the
    /// assistant surgeon's take. The next state watches these animations.
    /// </summary>
    private void UpdateStateGoingWithElecPen()
    {
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      if (nurse.GetComponent<WalkComponent>().IsBusy())
        return;
      Entity assistantSurgeon = this.GetDoctor(ASSISTANT);
      AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
      AnimModelComponent nurseAnimModel = nurse.GetComponent<AnimModelComponent>();
      nurseAnimModel.SetDirection(this.AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
      nurseAnimModel.PlayAnimation("pass_equipment_side_left", false);
      assistantSurgeonAnimModel.PlayAnimation("take_item_side_right", false);
      this.SwitchState("GIVING_ELEC_PEN");
    }

    /// <summary>
    /// When the assistant surgeon's take animation is done, he asks for the suction pen and the
    /// assistant nurse is sent to the suction machine, which is reserved for her.
    /// </summary>
    private void UpdateStateGivingElecPen()
    {
      Entity assistantSurgeon = this.GetDoctor(ASSISTANT);
      AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      if (nurse.GetComponent<WalkComponent>().IsBusy() || !assistantSurgeonAnimModel.IsIdle())
        return;
      assistantSurgeonAnimModel.PlayAnimation("stand_idle_surgery", true);
      this.SpeakCharacter(assistantSurgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SUCCION_PEN_PLEASE", 2f);
      TileObject equipment = this.GetEquipment(SUCTION_MACHINE);
      nurse.GetComponent<WalkComponent>().SetDestination(equipment.GetDefaultUsePosition(), equipment.GetFloorIndex(), MovementType.WALKING);
      UseComponent nurseUse = nurse.GetComponent<UseComponent>();
      nurseUse.ReserveObject(equipment);
      this.SetParam(8, 0.0f);
      this.SwitchState("GOING_FOR_SUCTION_PEN");
    }

    /// <summary>
    /// On arrival at the suction machine, queues the anesthesiologist's machine-check animations
    /// and starts her single use of the machine.
    /// </summary>
    private void UpdateStateGoingForSuctionPen()
    {
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      if (nurse.GetComponent<WalkComponent>().IsBusy())
        return;
      this.AnesteziologistMachineCheck();
      nurse.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
      this.SwitchState("USING_SUCTION_PEN_MACHINE");
    }

    /// <summary>
    /// When the suction use ends, sets the suction machine to frame 1 and sends her back to her bed
    /// position. Unlike the electro machine, this frame change waits for the whole use.
    /// </summary>
    private void UpdateStateUsingSuctionPenMachine()
    {
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      if (nurse.GetComponent<UseComponent>().IsBusy())
        return;
      TileObject equipment = this.GetEquipment(SUCTION_MACHINE);
      equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
      nurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
      this.SwitchState("GOING_WITH_SUCTION_PEN");
    }

    /// <summary>
    /// Repeats the electro-pen hand-over with the same pass and take animations.
    /// </summary>
    private void UpdateStateGoingWithSuctionPen()
    {
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      if (assistantNurse.GetComponent<WalkComponent>().IsBusy())
        return;
      AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
      assistantNurseAnimModel.SetDirection(this.AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
      Entity assistantSurgeon = this.GetDoctor(ASSISTANT);
      AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
      assistantNurseAnimModel.PlayAnimation("pass_equipment_side_left", false);
      assistantSurgeonAnimModel.PlayAnimation("take_item_side_right", false);
      this.SwitchState("GIVING_SUCTION_PEN");
    }

    /// <summary>
    /// After both animations end, returns the nurse and the assistant surgeon to their idles, runs
    /// another anesthesiologist patient check, and moves straight on to the scalpel step.
    /// </summary>
    private void UpdateStateGivingSuctionPen()
    {
      Entity assistantSurgeon = this.GetDoctor(ASSISTANT);
      AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      AnimModelComponent nurseAnimModel = nurse.GetComponent<AnimModelComponent>();
      if (!nurseAnimModel.IsIdle() || !assistantSurgeonAnimModel.IsIdle())
        return;
      this.AnesteziologistPatientCheck();
      nurseAnimModel.PlayAnimation("stand_idle", true);
      assistantSurgeonAnimModel.PlayAnimation("stand_idle_surgery", true);
      this.SwitchState("USING_SCALPEL");
    }

    /// <summary>
    /// Completes in a single tick: a bubble, the surgeon's queued chest-in and looping chest-idle,
    /// then CUTTING_PATIENT. UpdateStateUsingPenAgain also calls it directly for the second cut,
    /// which replaces the state active at that moment with CUTTING_PATIENT.
    /// </summary>
    private void UpdateStateUsingScalpel()
    {
      Entity doctor = this.GetDoctor(SURGEON);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      this.SpeakCharacter(doctor, (string) null, "BUBBLE_SCALPEL_USE", 2f);
      doctorAnimModel.QueueAnimation("surgery_chest_in", false, true);
      doctorAnimModel.QueueAnimation("surgery_chest_idle", true, false);
      this.SwitchState("CUTTING_PATIENT");
    }

    /// <summary>
    /// Keeps the surgeon in chest work for param 14, then queues him out. The assistant surgeon
    /// then starts his chest animations and announces the electro pen.
    /// </summary>
    private void UpdateStateCuttingPatient()
    {
      Entity doctor = this.GetDoctor(SURGEON);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      // Param 14 comes from the surgeon's GetActionTime and is reused for every timed step of his:
      // cutting, instrument use and closing.
      if ((double) this.m_stateData.m_timeInState <= (double) this.GetParam(14))
        return;
      doctorAnimModel.QueueAnimation("surgery_chest_out", false, true);
      doctorAnimModel.QueueAnimation("stand_idle_surgery", true, false);
      // Param 13 is set only here and never cleared in this file. The opening and its first mess
      // therefore happen on the first cut only; the second pass through this state skips both.
      if ((double) this.GetParam(13) < 1.0)
      {
        this.SetParam(13, 1f);
        this.MakeHoleInPatient();
        this.MakeRandomMess();
      }
      Entity assistantSurgeon = this.GetDoctor(ASSISTANT);
      AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
      assistantSurgeonAnimModel.QueueAnimation("surgery_assistant_chest_in", false, true);
      assistantSurgeonAnimModel.QueueAnimation("surgery_assistant_chest_idle", true, false);
      this.SpeakCharacter(assistantSurgeon, (string) null, "BUBBLE_ELEC_PEN_USE", 2f);
      this.SwitchState("USING_PEN");
    }

    /// <summary>
    /// Waits param 15 for the assistant's pen work, then branches on param 11. Starting from 0, the
    /// flow is: instrument, USING_INSTRUMENT sets 11 to 1, pen again, second instrument,
    /// USING_INSTRUMENT sets 11 to 0, pen again sets 11 to 1, second cut. It then returns here with
    /// 11 at 1 and moves to closing. The result is two instrument uses and two cuts.
    /// </summary>
    private void UpdateStateUsingPen()
    {
      if ((double) this.m_stateData.m_timeInState <= (double) this.GetParam(15))
        return;
      Entity doctor = this.GetDoctor(ASSISTANT);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      doctorAnimModel.QueueAnimation("surgery_assistant_chest_out", false, true);
      doctorAnimModel.QueueAnimation("stand_idle_surgery", true, false);
      if ((double) this.GetParam(11) < 1.0)
        this.NextSurgeryStep();
      else
        this.PrepareToCloseUpPatient();
    }

    /// <summary>
    /// Starts the instrument hand-over with pass and take animations. The request bubble is taken
    /// from the procedure's SpeechBubbleRefPlease, so the item asked for depends on the procedure
    /// data.
    /// </summary>
    private void NextSurgeryStep()
    {
      Entity doctor = this.GetDoctor(SURGEON);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      nurse.GetComponent<AnimModelComponent>().PlayAnimation("pass_item_side_right", false);
      doctorAnimModel.PlayAnimation("take_item_side_left", false);
      this.SpeakCharacter(doctor, "DIALOGUE_STAFF_SURGEON_TOOL", this.m_stateData.GetProcedure().SpeechBubbleRefPlease, 2f);
      this.SwitchState("GIVING_HACKSAW_DRILL_PROSTHESIS");
    }

    /// <summary>
    /// When both hand-over animations end, gives the surgery nurse the surgical idle and begins the
    /// instrument use. Only the first instrument use passes through here; the second is started
    /// directly from UpdateStateUsingPenAgain without a hand-over.
    /// </summary>
    private void UpdateStateGivingInstrument()
    {
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      AnimModelComponent nurseAnimModel = nurse.GetComponent<AnimModelComponent>();
      Entity doctor = this.GetDoctor(SURGEON);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      if (!doctorAnimModel.IsIdle() || !nurseAnimModel.IsIdle())
        return;
      nurseAnimModel.PlayAnimation("stand_idle_surgery", true);
      this.StartUsingInstrument();
    }

    /// <summary>
    /// Used for both instrument uses. It shows a bubble from SpeechBubbleRefUse, puts the surgeon
    /// into chest animations, queues an anesthesiologist machine check and enters USING_INSTRUMENT,
    /// whose timer paces the work.
    /// </summary>
    private void StartUsingInstrument()
    {
      Entity doctor = this.GetDoctor(SURGEON);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      this.SpeakCharacter(doctor, "DIALOGUE_STAFF_SURGEON_TOOL", this.m_stateData.GetProcedure().SpeechBubbleRefUse, 2f);
      doctorAnimModel.QueueAnimation("surgery_chest_in", false, true);
      doctorAnimModel.QueueAnimation("surgery_chest_idle", true, false);
      this.AnesteziologistMachineCheck();
      this.SwitchState("SUSING_HACKSAW_DRILL_PROSTHESIS");
    }

    /// <summary>
    /// After param 14, takes the surgeon out of chest work, adds a random mess and starts the
    /// assistant's chest animations.
    /// </summary>
    private void UpdateStateUsingInstrument()
    {
      if ((double) this.m_stateData.m_timeInState <= (double) this.GetParam(14))
        return;
      Entity doctor = this.GetDoctor(SURGEON);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      doctorAnimModel.QueueAnimation("surgery_chest_out", false, true);
      doctorAnimModel.PlayAnimation("stand_idle_surgery", true);
      this.MakeRandomMess();
      Entity assistantSurgeon = this.GetDoctor(ASSISTANT);
      AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
      assistantSurgeonAnimModel.QueueAnimation("surgery_assistant_chest_in", false, true);
      assistantSurgeonAnimModel.QueueAnimation("surgery_assistant_chest_idle", true, false);
      // Param 11 flips here. From 0 it becomes 1 and the assistant announces the electro pen; from
      // 1 it becomes 0 and he announces the suction pen. Both branches enter USING_ELEC_PEN_AGAIN,
      // so the flag alone tells the next state which way to continue.
      if ((double) this.GetParam(11) < 1.0)
      {
        this.SetParam(11, 1f);
        this.SpeakCharacter(assistantSurgeon, (string) null, "BUBBLE_ELEC_PEN_USE", 2f);
        this.SwitchState("USING_ELEC_PEN_AGAIN");
      }
      else
      {
        this.SetParam(11, 0.0f);
        this.SpeakCharacter(assistantSurgeon, (string) null, "BUBBLE_SUCCION_PEN_USE", 2f);
        this.SwitchState("USING_ELEC_PEN_AGAIN");
      }
    }

    /// <summary>
    /// After param 15, adds a mess, queues the assistant's exit from chest work, and picks the next
    /// step from param 11. At 0 it sets 1 and runs the scalpel step for the second cut; at 1 it
    /// starts the second instrument use.
    /// </summary>
    private void UpdateStateUsingPenAgain()
    {
      if ((double) this.m_stateData.m_timeInState <= (double) this.GetParam(15))
        return;
      this.AnesteziologistPatientCheck();
      this.MakeRandomMess();
      Entity doctor = this.GetDoctor(ASSISTANT);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      doctorAnimModel.QueueAnimation("surgery_assistant_chest_out", false, true);
      doctorAnimModel.QueueAnimation("stand_idle_surgery", true, false);
      if ((double) this.GetParam(11) < 1.0)
      {
        this.SetParam(11, 1f);
        this.UpdateStateUsingScalpel();
      }
      else
        this.StartUsingInstrument();
    }

    /// <summary>
    /// Reached from UpdateStateUsingPen when param 11 is 1 after the second cut. The surgeon
    /// announces closing and returns to chest work, while the surgery nurse walks to the
    /// instruments and reserves them.
    /// </summary>
    private void PrepareToCloseUpPatient()
    {
      Entity doctor = this.GetDoctor(SURGEON);
      this.SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_CLOSING_UP", 2f);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      doctorAnimModel.QueueAnimation("surgery_chest_in", false, true);
      doctorAnimModel.QueueAnimation("surgery_chest_idle", true, false);
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      TileObject equipment = this.GetEquipment(SURGERY_INSTRUMENTS);
      nurse.GetComponent<WalkComponent>().SetDestination(equipment.GetDefaultUsePosition(), equipment.GetFloorIndex(), MovementType.WALKING);
      nurse.GetComponent<UseComponent>().ReserveObject(equipment);
      this.SwitchState("CLOSING_UP_PATIENT");
    }

    /// <summary>
    /// CheckSurgeryNurseInstruments starts her open-ended instrument use once she stands still. The
    /// state then closes the patient. If her use is of the instrument object, it is interrupted and
    /// the object set to frame 0. Otherwise the object is still set to frame 0, an error is logged
    /// and the object's User is cleared.
    /// </summary>
    private void UpdateStateClosingUpPatient()
    {
      this.CheckSurgeryNurseInstruments();
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      // Both conditions are needed: the timer alone could run out while she is still walking to
      // the instruments, and she may start using them before the surgeon's closing time has
      // passed.
      if ((double) this.m_stateData.m_timeInState <= (double) this.GetParam(14) || !nurse.GetComponent<UseComponent>().IsUsing())
        return;
      this.AnesteziologistMachineCheck();
      Entity doctor = this.GetDoctor(SURGEON);
      this.SpeakCharacter(doctor, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2f);
      this.CloseUpPatient();
      TileObject equipment = this.GetEquipment(SURGERY_INSTRUMENTS);
      // IsUsing(equipment) checks the instrument object specifically, whereas the earlier test
      // accepted a use of any object.
      if (nurse.GetComponent<UseComponent>().IsUsing(equipment))
      {
        nurse.GetComponent<UseComponent>().Interrupt();
        equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
        nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle", true);
      }
      else
      {
        equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
        nurse.LogError("Surgery nurse left unreserved surgery instruments - unreserving!");
        equipment.User = (Entity) null;
      }
      this.SwitchState("START_END_SEQUENCE");
    }

    /// <summary>
    /// After more than 2 units, switches off the tagged lights in the patient's room. It sends the
    /// surgeon, assistant and surgery nurse to scrubs shelves one to three and the assistant nurse
    /// to the suction machine, reserving each. Param 8 is cleared so CheckAsistantNurseWalk plays
    /// her idle once she arrives.
    /// </summary>
    private void UpdateStateStartEndSequence()
    {
      if ((double) this.m_stateData.m_timeInState <= 2.0)
        return;
      Entity doctor1 = this.GetDoctor(SURGEON);
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      List<TileObject> objectWithTags = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), new string[1]{ "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
      foreach (TileObject tileObject in objectWithTags)
        tileObject.SetLightEnabled(false);
      TileObject equipment1 = this.GetEquipment(SCRUBS_SHELF_ONE);
      TileObject equipment2 = this.GetEquipment(SCRUBS_SHELF_TWO);
      TileObject equipment3 = this.GetEquipment(SCRUBS_SHELF_THREE);
      TileObject equipment4 = this.GetEquipment(SUCTION_MACHINE);
      doctor1.GetComponent<WalkComponent>().SetDestination(equipment1.GetDefaultUsePosition(), equipment1.GetFloorIndex(), MovementType.WALKING);
      doctor1.GetComponent<UseComponent>().ReserveObject(equipment1);
      doctor2.GetComponent<WalkComponent>().SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      doctor2.GetComponent<UseComponent>().ReserveObject(equipment2);
      surgeryNurse.GetComponent<WalkComponent>().SetDestination(equipment3.GetDefaultUsePosition(), equipment3.GetFloorIndex(), MovementType.WALKING);
      surgeryNurse.GetComponent<UseComponent>().ReserveObject(equipment3);
      assistantNurse.GetComponent<WalkComponent>().SetDestination(equipment4.GetDefaultUsePosition(), equipment4.GetFloorIndex(), MovementType.WALKING);
      assistantNurse.GetComponent<UseComponent>().ReserveObject(equipment4);
      this.SetParam(8, 0.0f);
      this.SwitchState("PART_STAFF_GOING_TO_UNDRESS");
    }

    /// <summary>
    /// Starts open-ended shelf uses for the two surgeons and the surgery nurse as each arrives, and
    /// waits for all three to stop walking.
    /// </summary>
    private void UpdateStatePartStaffGoingToUndress()
    {
      Entity doctor1 = this.GetDoctor(SURGEON);
      WalkComponent doctor1Walk = doctor1.GetComponent<WalkComponent>();
      UseComponent doctor1Use = doctor1.GetComponent<UseComponent>();
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      WalkComponent doctor2Walk = doctor2.GetComponent<WalkComponent>();
      UseComponent doctor2Use = doctor2.GetComponent<UseComponent>();
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      WalkComponent nurseWalk = nurse.GetComponent<WalkComponent>();
      UseComponent nurseUse = nurse.GetComponent<UseComponent>();
      this.CheckAsistantNurseWalk();
      if (!doctor1Walk.IsBusy() && !doctor1Use.IsUsing())
        doctor1Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!doctor2Walk.IsBusy() && !doctor2Use.IsUsing())
        doctor2Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!nurseWalk.IsBusy() && !nurseUse.IsUsing())
        nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      // The assistant nurse is not part of this exit check; the next state waits for her
      // separately.
      if (doctor1Walk.IsBusy() || doctor2Walk.IsBusy() || nurseWalk.IsBusy())
        return;
      this.SwitchState("PART_STAFF_UNDRESSING_UP");
    }

    /// <summary>
    /// Waits more than 3 units and for the assistant nurse to reach the suction machine. It then
    /// ends the shelf uses, restores default clothes for the surgeons and surgery nurse, and sends
    /// them to sinks one to three.
    /// </summary>
    private void UpdateStatePartStaffUndressingUp()
    {
      this.CheckAsistantNurseWalk();
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      if ((double) this.m_stateData.m_timeInState <= 3.0 || nurse.GetComponent<WalkComponent>().IsBusy())
        return;
      Entity doctor1 = this.GetDoctor(SURGEON);
      doctor1.GetComponent<UseComponent>().Interrupt();
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      doctor2.GetComponent<UseComponent>().Interrupt();
      Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
      surgeryNurse.GetComponent<UseComponent>().Interrupt();
      // RevertToDefaultClothes undoes the ForceClothingStyle calls made while preparing.
      doctor1.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
      doctor2.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
      surgeryNurse.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
      TileObject equipment1 = this.GetEquipment(SINK_ONE);
      TileObject equipment2 = this.GetEquipment(SINK_TWO);
      TileObject equipment3 = this.GetEquipment(SINK_THREE);
      doctor1.GetComponent<WalkComponent>().SetDestination(equipment1.GetDefaultUsePosition(), equipment1.GetFloorIndex(), MovementType.WALKING);
      doctor1.GetComponent<UseComponent>().ReserveObject(equipment1);
      doctor2.GetComponent<WalkComponent>().SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      doctor2.GetComponent<UseComponent>().ReserveObject(equipment2);
      surgeryNurse.GetComponent<WalkComponent>().SetDestination(equipment3.GetDefaultUsePosition(), equipment3.GetFloorIndex(), MovementType.WALKING);
      surgeryNurse.GetComponent<UseComponent>().ReserveObject(equipment3);
      // Her open-ended use is of the suction machine reserved in UpdateStateStartEndSequence.
      nurse.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
      this.SwitchState("PART_STAFF_GOING_TO_WASH");
    }

    /// <summary>
    /// Starts sink uses as the three arrive. Once all three stand still, it queues an
    /// anesthesiologist machine check and moves the assistant nurse from the suction machine (set
    /// back to frame 0) to the electro machine. Param 8 is cleared so her arrival idle plays again.
    /// </summary>
    private void UpdateStatePartStaffGoingToWash()
    {
      Entity doctor1 = this.GetDoctor(SURGEON);
      WalkComponent doctor1Walk = doctor1.GetComponent<WalkComponent>();
      UseComponent doctor1Use = doctor1.GetComponent<UseComponent>();
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      WalkComponent doctor2Walk = doctor2.GetComponent<WalkComponent>();
      UseComponent doctor2Use = doctor2.GetComponent<UseComponent>();
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      WalkComponent nurseWalk = nurse.GetComponent<WalkComponent>();
      UseComponent nurseUse = nurse.GetComponent<UseComponent>();
      if (!doctor1Walk.IsBusy() && !doctor1Use.IsUsing())
        doctor1Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!doctor2Walk.IsBusy() && !doctor2Use.IsUsing())
        doctor2Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!nurseWalk.IsBusy() && !nurseUse.IsUsing())
        nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (doctor1Walk.IsBusy() || doctor2Walk.IsBusy() || nurseWalk.IsBusy())
        return;
      this.AnesteziologistMachineCheck();
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();
      assistantNurseUse.Interrupt();
      TileObject equipment1 = this.GetEquipment(SUCTION_MACHINE);
      equipment1.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
      TileObject equipment2 = this.GetEquipment(ELECTRO_MACHINE);
      assistantNurse.GetComponent<WalkComponent>().SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      assistantNurse.GetComponent<UseComponent>().ReserveObject(equipment2);
      this.SetParam(8, 0.0f);
      this.SwitchState("PART_STAFF_WASHING");
    }

    /// <summary>
    /// After more than 3 units and the assistant nurse's arrival, stops the sink uses and the
    /// anesthesiologist's current use, and starts her single use of the electro machine. It then
    /// releases the surgeon, assistant and surgery nurse, each with skill points and a finished
    /// message.
    /// </summary>
    private void UpdateStatePartStaffWashing()
    {
      this.CheckAsistantNurseWalk();
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      if ((double) this.m_stateData.m_timeInState <= 3.0 || nurse.GetComponent<WalkComponent>().IsBusy())
        return;
      Entity doctor1 = this.GetDoctor(SURGEON);
      doctor1.GetComponent<UseComponent>().Interrupt();
      Entity doctor2 = this.GetDoctor(ASSISTANT);
      doctor2.GetComponent<UseComponent>().Interrupt();
      Entity doctor3 = this.GetDoctor(ANESTHESIOLOGIST);
      doctor3.GetComponent<UseComponent>().Interrupt();
      Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
      surgeryNurse.GetComponent<UseComponent>().Interrupt();
      nurse.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
      // Each person gets 30 points in the same skill read in Activate to set their params:
      // qualification entries 0 and 2 for the surgeons, and the medical-surgery skill for the
      // surgery nurse.
      doctor1.GetComponent<EmployeeComponent>().AddSkillPoints(this.m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString(), 30);
      doctor2.GetComponent<EmployeeComponent>().AddSkillPoints(this.m_stateData.GetProcedure().RequiredDoctorQualifications[2].Entry.DatabaseID.ToString(), 30);
      surgeryNurse.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_MEDICAL_SURGERY", 30);
      this.SendMessage(doctor1, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
      this.SendMessage(doctor2, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
      this.SendMessage(surgeryNurse, new Message(Messages.NURSE_FINISHED_PROCEDURE));
      this.SwitchState("WAKE_UP_PATIENT");
    }

    /// <summary>
    /// Waits for her electro machine use to end and resets the machine to frame 0. It sends her to
    /// the main surgeon's bed position and switches the patient from the respirator pose to the
    /// plain head pose, while the anesthesiologist announces the wake-up.
    /// </summary>
    private void UpdateStateWakeUpPatient()
    {
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      if (assistantNurse.GetComponent<UseComponent>().IsBusy())
        return;
      TileObject equipment = this.GetEquipment(ELECTRO_MACHINE);
      equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
      assistantNurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
      Entity doctor = this.GetDoctor(ANESTHESIOLOGIST);
      this.SpeakCharacter(doctor, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP", 2f);
      this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
      this.AnesteziologistPatientCheck();
      this.SwitchState("GOING_TO_UNCOVER_PATIENT");
    }

    /// <summary>
    /// On arrival, turns her to the facing for the main surgeon's position and has the patient
    /// reply. It then reuses the "cover_patient" animation for the uncovering.
    /// </summary>
    private void UpdateStateGoingToUncoverPatient()
    {
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      if (assistantNurse.GetComponent<WalkComponent>().IsBusy())
        return;
      assistantNurse.GetComponent<AnimModelComponent>().SetDirection(this.AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
      this.SpeakCharacter(this.m_stateData.m_procedureScene.m_patient.GetEntity(), "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP", 2f);
      AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
      assistantNurseAnimModel.QueueAnimation("cover_patient", false, true);
      this.SwitchState("UNCOVER_PATIENT");
    }

    /// <summary>
    /// When that animation ends, queues another anesthesiologist machine check, then resets the
    /// cover objects to frame 0 and puts the patient in the plain lying pose.
    /// </summary>
    private void UpdateStateUncoverPatient()
    {
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      if (!assistantNurse.GetComponent<AnimModelComponent>().IsIdle())
        return;
      assistantNurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle", true);
      this.AnesteziologistMachineCheck();
      this.UnCoverPatient();
      this.SwitchState("TURN_OFF_ANESTEZIOLOGY_MACHINE");
    }

    /// <summary>
    /// Waits for the anesthesiologist's queued animations to finish, so the machine is set back to
    /// frame 0 only after his check. It then sends him and the assistant nurse to scrubs shelves
    /// one and two.
    /// </summary>
    private void UpdateStateTurnOffAnesteziologyMachine()
    {
      Entity doctor = this.GetDoctor(ANESTHESIOLOGIST);
      if (!doctor.GetComponent<AnimModelComponent>().IsIdle())
        return;
      TileObject equipment = this.GetEquipment(ANESTHETIC_MACHINE);
      equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      TileObject equipment1 = this.GetEquipment(SCRUBS_SHELF_ONE);
      TileObject equipment2 = this.GetEquipment(SCRUBS_SHELF_TWO);
      doctor.GetComponent<WalkComponent>().SetDestination(equipment1.GetDefaultUsePosition(), equipment1.GetFloorIndex(), MovementType.WALKING);
      doctor.GetComponent<UseComponent>().ReserveObject(equipment1);
      assistantNurse.GetComponent<WalkComponent>().SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      assistantNurse.GetComponent<UseComponent>().ReserveObject(equipment2);
      this.SwitchState("REST_STAFF_GOING_TO_UNDRESS");
    }

    /// <summary>
    /// Same pattern as the earlier shelf states: an open-ended use starts on arrival, and the state
    /// advances when neither person is walking.
    /// </summary>
    private void UpdateStateRestStaffGoingToUndress()
    {
      Entity doctor = this.GetDoctor(ANESTHESIOLOGIST);
      WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
      UseComponent doctorUse = doctor.GetComponent<UseComponent>();
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      WalkComponent nurseWalk = nurse.GetComponent<WalkComponent>();
      UseComponent nurseUse = nurse.GetComponent<UseComponent>();
      if (!doctorWalk.IsBusy() && !doctorUse.IsUsing())
        doctorUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!nurseWalk.IsBusy() && !nurseUse.IsUsing())
        nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (doctorWalk.IsBusy() || nurseWalk.IsBusy())
        return;
      this.SwitchState("REST_STAFF_UNDRESSING_UP");
    }

    /// <summary>
    /// After more than 3 units, stops the shelf uses and restores default clothes. It sends the
    /// anesthesiologist to sink one and the assistant nurse to sink three.
    /// </summary>
    private void UpdateStateRestStaffUndressingUp()
    {
      if ((double) this.m_stateData.m_timeInState <= 3.0)
        return;
      Entity doctor = this.GetDoctor(ANESTHESIOLOGIST);
      doctor.GetComponent<UseComponent>().Interrupt();
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      nurse.GetComponent<UseComponent>().Interrupt();
      doctor.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
      nurse.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
      TileObject equipment1 = this.GetEquipment(SINK_ONE);
      TileObject equipment2 = this.GetEquipment(SINK_THREE);
      doctor.GetComponent<WalkComponent>().SetDestination(equipment1.GetDefaultUsePosition(), equipment1.GetFloorIndex(), MovementType.WALKING);
      doctor.GetComponent<UseComponent>().ReserveObject(equipment1);
      nurse.GetComponent<WalkComponent>().SetDestination(equipment2.GetDefaultUsePosition(), equipment2.GetFloorIndex(), MovementType.WALKING);
      nurse.GetComponent<UseComponent>().ReserveObject(equipment2);
      this.SwitchState("REST_STAFF_GOING_TO_WASH");
    }

    private void UpdateStateRestStaffGoingToWash()
    {
      Entity doctor = this.GetDoctor(ANESTHESIOLOGIST);
      WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
      UseComponent doctorUse = doctor.GetComponent<UseComponent>();
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      WalkComponent nurseWalk = nurse.GetComponent<WalkComponent>();
      UseComponent nurseUse = nurse.GetComponent<UseComponent>();
      if (!doctorWalk.IsBusy() && !doctorUse.IsUsing())
        doctorUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (!nurseWalk.IsBusy() && !nurseUse.IsUsing())
        nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
      if (doctorWalk.IsBusy() || nurseWalk.IsBusy())
        return;
      // The value "STATE_REST_STAFF_WASHING" equals the STATE_REST_STAFF_WASHING constant and is
      // the string ScriptUpdate matches for this state.
      this.SwitchState("STATE_REST_STAFF_WASHING");
    }

    /// <summary>
    /// After more than 3 units, releases the anesthesiologist with 30 points in the anesthesiology
    /// skill that set param 2 and a finished message. The assistant nurse stops washing and walks
    /// back to the main surgeon's bed position.
    /// </summary>
    private void UpdateStateRestStaffWashing()
    {
      if ((double) this.m_stateData.m_timeInState <= 3.0)
        return;
      Entity doctor = this.GetDoctor(ANESTHESIOLOGIST);
      doctor.GetComponent<UseComponent>().Interrupt();
      doctor.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ANESTHESIOLOGY", 30);
      this.SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      assistantNurse.GetComponent<UseComponent>().Interrupt();
      assistantNurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
      this.SwitchState("ASSISTANT_NURSE_GOING_TO_WAIT");
    }

    /// <summary>
    /// On arrival, turns her to the facing for that position, gives her a look-around idle and
    /// moves to the last state.
    /// </summary>
    private void UpdateStateAssistanNurseGoingToWait()
    {
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      if (assistantNurse.GetComponent<WalkComponent>().IsBusy())
        return;
      assistantNurse.GetComponent<AnimModelComponent>().SetDirection(this.AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
      assistantNurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle", true);
      this.SwitchState("PROCEDURE_FINISHED");
    }

    /// <summary>
    /// Runs for one tick. It gives the assistant nurse 30 patient-care points and the
    /// wait-with-patient message, and makes her the patient's watching nurse. It clears the room
    /// reservation from Activate and enters IDLE, where ScriptUpdate does nothing.
    /// </summary>
    private void UpdateStateProcedureFinished()
    {
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      nurse.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_QUALIF_PATIENT_CARE", 30);
      this.SendMessage(nurse, new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));
      this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_watchingNurse = (EntityIDPointer<Entity>) nurse;
      // Same null guard as in Activate, so a room that resolves to null is simply left alone.
      if (this.m_stateData.m_procedureScene.m_room.GetEntity() != (Entity) null)
        this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = (EntityIDPointer<Entity>) (Entity) null;
      this.SwitchState("IDLE");
    }

    /// <summary>
    /// Sets equipment slots 0 and 1 to frame 1 and the patient to the head pose. CloseUpPatient
    /// sets the same two frames, and UnCoverPatient returns both slots to frame 0.
    /// </summary>
    private void CoverPatient()
    {
      TileObject equipment1 = this.GetEquipment(0);
      TileObject equipment2 = this.GetEquipment(1);
      equipment1.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
      equipment2.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
      this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
    }

    private void UnCoverPatient()
    {
      TileObject equipment1 = this.GetEquipment(0);
      TileObject equipment2 = this.GetEquipment(1);
      equipment1.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
      equipment2.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
      this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", true);
    }

    /// <summary>
    /// Slot 0's frame depends on where the main surgeon stands. HEAD_LEFT sets frame 3 and also
    /// hides the patient; any other position sets frame 2. Slot 1 is set to 1 in both cases. It
    /// runs at most once per run because of param 13.
    /// </summary>
    private void MakeHoleInPatient()
    {
      TileObject equipment1 = this.GetEquipment(0);
      TileObject equipment2 = this.GetEquipment(1);
      if (this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition == BedPositions.HEAD_LEFT)
      {
        this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = true;
        equipment1.GetComponent<AnimatedObjectComponent>().ForceFrame(3);
      }
      else
        equipment1.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
      equipment2.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
      this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
    }

    /// <summary>
    /// Unhides the patient only in the HEAD_LEFT case, where MakeHoleInPatient hid them. It returns
    /// both slots to frame 1 and keeps the respirator pose.
    /// </summary>
    private void CloseUpPatient()
    {
      TileObject equipment1 = this.GetEquipment(0);
      TileObject equipment2 = this.GetEquipment(1);
      if (this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition == BedPositions.HEAD_LEFT)
        this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = false;
      equipment1.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
      equipment2.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
      this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
    }

    /// <summary>
    /// Gives each nurse a looping standing idle when she is not walking, not in a use and her
    /// animation has gone idle. It runs every tick in the nurse preparation states, so a nurse who
    /// finishes her step before the other one gets an idle while she waits.
    /// </summary>
    private void NursesIdleStateCheck()
    {
      Entity nurse1 = this.GetNurse(SURGERY_NURSE);
      WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
      UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();
      AnimModelComponent nurse1AnimModel = nurse1.GetComponent<AnimModelComponent>();
      Entity nurse2 = this.GetNurse(ASSISTANT_NURSE);
      UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
      AnimModelComponent nurse2AnimModel = nurse2.GetComponent<AnimModelComponent>();
      WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
      // The two nurses are checked independently; the second check uses an early return instead of
      // an if block.
      if (!nurse1Walk.IsBusy() && !nurse1Use.IsBusy() && nurse1AnimModel.IsIdle())
        nurse1AnimModel.PlayAnimation("stand_idle", true);
      if (nurse2Walk.IsBusy() || nurse2Use.IsBusy() || !nurse2AnimModel.IsIdle())
        return;
      nurse2AnimModel.PlayAnimation("stand_idle", true);
    }

    /// <summary>
    /// Two one-shot actions for the assistant nurse during the doctors' walk. Param 8 turns her
    /// toward the main surgeon's position with an idle once she arrives. Param 9 shows her
    /// exclamation bubble once, and only after she has arrived and the patient is BeingTreated.
    /// </summary>
    private void CheckAsistantNursePreparingPatient()
    {
      Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
      WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
      AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
      if (!assistantNurseWalk.IsBusy() && (double) this.GetParam(8) < 1.0)
      {
        this.SetParam(8, 1f);
        assistantNurseAnimModel.SetDirection(this.AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
        assistantNurseAnimModel.PlayAnimation("stand_idle", true);
      }
      Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();
      if (assistantNurseWalk.IsBusy() || patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.BeingTreated || (double) this.GetParam(9) >= 1.0)
        return;
      this.SetParam(9, 1f);
      this.SpeakCharacter(assistantNurse, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2f);
    }

    /// <summary>
    /// Plays the assistant nurse's standing idle on the first tick she is not walking, with param 8
    /// as the flag. Callers clear param 8 whenever they send her somewhere new, so the idle plays
    /// again on her next arrival.
    /// </summary>
    private void CheckAsistantNurseWalk()
    {
      Entity nurse = this.GetNurse(ASSISTANT_NURSE);
      WalkComponent nurseWalk = nurse.GetComponent<WalkComponent>();
      AnimModelComponent nurseAnimModel = nurse.GetComponent<AnimModelComponent>();
      if (nurseWalk.IsBusy() || !((double) this.GetParam(8) < 1.0))
        return;
      this.SetParam(8, 1f);
      nurseAnimModel.PlayAnimation("stand_idle", true);
    }

    /// <summary>
    /// Starts the surgery nurse's open-ended use of her reserved object once she stands still and
    /// is not already using it. It is called every tick while closing up.
    /// </summary>
    private void CheckSurgeryNurseInstruments()
    {
      Entity nurse = this.GetNurse(SURGERY_NURSE);
      WalkComponent nurseWalk = nurse.GetComponent<WalkComponent>();
      UseComponent nurseUse = nurse.GetComponent<UseComponent>();
      if (nurseWalk.IsBusy() || nurseUse.IsUsing())
        return;
      nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
    }

    /// <summary>
    /// Pins the anesthesiologist's seated facing to his current direction, then queues the typing
    /// in, idle and out animations. Callers move on at once; only
    /// UpdateStateTurnOffAnesteziologyMachine waits for this queue, by polling IsIdle.
    /// </summary>
    private void AnesteziologistMachineCheck()
    {
      Entity doctor = this.GetDoctor(ANESTHESIOLOGIST);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      doctor.GetComponent<WalkComponent>().ForceSittingDirection(doctor.GetComponent<AnimModelComponent>().m_state.m_direction);
      doctorAnimModel.QueueAnimation("sit_type_in", false, true);
      doctorAnimModel.QueueAnimation("sit_type_idle", false, false);
      doctorAnimModel.QueueAnimation("sit_type_out", false, false);
    }

    /// <summary>
    /// Same pattern as the machine check, using the computer-relax animations instead of typing.
    /// </summary>
    private void AnesteziologistPatientCheck()
    {
      Entity doctor = this.GetDoctor(ANESTHESIOLOGIST);
      AnimModelComponent doctorAnimModel = doctor.GetComponent<AnimModelComponent>();
      doctor.GetComponent<WalkComponent>().ForceSittingDirection(doctor.GetComponent<AnimModelComponent>().m_state.m_direction);
      doctorAnimModel.QueueAnimation("sit_relax_pc_in", false, true);
      doctorAnimModel.QueueAnimation("sit_relax_pc_idle", false, false);
      doctorAnimModel.QueueAnimation("sit_relax_pc_out", false, false);
    }

    /// <summary>
    /// The int overload of UnityEngine.Random.Range excludes its upper bound, so the cast yields
    /// one of the BedPositions values 1 to 8. AsssignPosition turns that value into a position,
    /// whose tile coordinates are passed to AddBlood on the patient's WalkComponent. For example, a
    /// roll of 4 uses the position for (BedPositions)4.
    /// </summary>
    private void MakeRandomMess()
    {
      BedPositions planPosition = (BedPositions) UnityEngine.Random.Range(1, 9);
      this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().AddBlood(this.AsssignPosition(planPosition).ToVector2i(false), true);
    }

    /// <summary>
    /// Reports idle only in the "IDLE" state that UpdateStateProcedureFinished sets at the end of
    /// the run.
    /// </summary>
    public override bool IsIdle()
    {
      return this.m_stateData.m_state == "IDLE";
    }
  }
}
