/*
 * Runs a scripted surgery scene as a state machine keyed by strings. Activate takes over two
 * doctors and two nurses, stores skill-based params and enters the first state. After that, each
 * ScriptUpdate tick runs the one updater that matches the current state. Each updater polls the
 * staff's walk, use and animation components, and once its wait condition holds it issues
 * destinations, reservations, animations or speech bubbles and calls SwitchState. The flow goes
 * from nurses washing and dressing, through doctors washing and dressing, positioning, anesthesia,
 * a repeated scalpel and endo-set loop whose length depends on surgeon skill, and closing, to two
 * rounds of undressing and washing; it ends with the assistant nurse watching the patient and the
 * script back in IDLE. The states share data only through m_stateData and the numbered script
 * params, which hold skills, durations, a cycle counter and one-shot flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GLib;


namespace Solrelix
{
    public class ProcedureScriptTreatmentSurgeryLigiCauterization : ProcedureScript
    {
        /// <summary>
        /// ScriptUpdate has no branch for STATE_IDLE, so a tick in this state only advances the
        /// timer. IsIdle reports true only here, and UpdateStateProcedureFinished returns here at
        /// the end.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        public const string STATE_NURSES_GOING_TO_WASH_HANDS = "NURSES_GOING_TO_WASH_HANDS";
        public const string STATE_NURSES_WASHING_HANDS = "NURSES_WASHING_HANDS";
        public const string STATE_NURSES_GOING_TO_PREPARE = "NURSES_GOING_TO_PREPARE";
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
        public const string STATE_GIVING_SCALPEL = "GIVING_SCALPEL";
        /// <summary>
        /// CUTTING_PATIENT, USING_ENDO_SET, USING_SCALPEL and USING_ENDO_SET_AGAIN are the timed
        /// surgery phase. The last two alternate until PARAM_CYCLES reaches zero.
        /// </summary>
        public const string STATE_CUTTING_PATIENT = "CUTTING_PATIENT";
        public const string STATE_USING_ENDO_SET = "USING_ENDO_SET";
        public const string STATE_USING_SCALPEL = "USING_SCALPEL";
        public const string STATE_USING_ENDO_SET_AGAIN = "STATE_USING_ENDO_SET_AGAIN";
        public const string STATE_PREPARE_FOR_CLOSING = "PREPARE_FOR_CLOSING";
        public const string STATE_CLOSING_UP_PATIENT = "CLOSING_UP_PATIENT";
        /// <summary>
        /// From this state on, the surgeon and surgery nurse leave first (the PART_STAFF states).
        /// The anesthesiologist and assistant nurse follow (the REST_STAFF states) once the patient
        /// has been woken and uncovered.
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
       
        // equipments in room
        const int SINK_ONE = 2;
        /// <summary>
        /// Every time a pair is sent to wash, one person goes to SINK_ONE and the other to
        /// SINK_TWO: the nurses in Activate, the doctors in CallDoctors, and both leaving pairs
        /// near the end.
        /// </summary>
        const int SINK_TWO = 3;
        /// <summary>
        /// Each constant here is an index passed to GetEquipment. Slots 0 and 1 have no name; the
        /// cover helpers read them directly, and slot 0 also gives the floor index for every walk
        /// to a bed-relative position.
        /// </summary>
        const int SCRUBS_SHELF_ONE = 4;
        const int SCRUBS_SHELF_TWO = 5;
        const int WARMING_CABINET = 6;
        /// <summary>
        /// In UpdateStateNursesPreparing the surgery nurse is sent to EQUIPMENT_CABINET and the
        /// assistant nurse to WARMING_CABINET.
        /// </summary>
        const int EQUIPMENT_CABINET = 7;
        const int SURGERY_INSTRUMENTS = 8;
        /// <summary>
        /// The anesthesiologist reserves this slot and sits on it through GoSit from the end of
        /// dressing until UpdateStateTurnOffAnesteziologyMachine walks him away.
        /// </summary>
        const int STOOL = 9;
        /// <summary>
        /// This slot is forced to frame 1 when the anesthesiologist finishes preparing it and back
        /// to frame 0 when it is turned off.
        /// </summary>
        const int ANESTHETIC_MACHINE = 10;
        /// <summary>
        /// The assistant nurse reserves and uses this slot while the others take their positions.
        /// Her use is interrupted in UpdateStateAnestheziologyPatientPrepare.
        /// </summary>
        const int DEFIBBRILATOR = 11;
        const int MONITOR = 12;

        // params for script 
        const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL = 0;
        /// <summary>
        /// The three skill params are written once in Activate from each person's
        /// EmployeeComponent.
        /// </summary>
        const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL = 1;
        const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL = 2;

        /// <summary>
        /// The check params are 0/1 one-shot flags. A state sets a flag to 1 when it performs a
        /// per-person action, so later ticks in the same state skip that action. Some states reset
        /// a flag to 0 so that a later state can reuse it.
        /// </summary>
        const int PARAM_MAIN_SURGEON_CHECK = 3;
        const int PARAM_ANESTHEZIOLOGIST_CHECK = 4;
        const int PARAM_SURGERY_NURSE_CHECK= 5;

        /// <summary>
        /// ACTION_1 is shared by UpdateStateNursesGoingToWashHands,
        /// CheckAsistantNursePreparingPatient and CheckAsistantNurseWalk, so it is cleared between
        /// those uses. ACTION_2 guards only the exclamation bubble in
        /// CheckAsistantNursePreparingPatient.
        /// </summary>
        const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1= 6;
        const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2= 7;

        /// <summary>
        /// Durations are compared with m_stateData.m_timeInState, in the same units as the
        /// deltaTime that ScriptUpdate adds. The surgeon time bounds each cutting, endo-set,
        /// scalpel and closing step. The anesthesiologist time bounds machine preparation.
        /// </summary>
        const int PARAM_SURGERY_MAIN_SURGEON_TIME = 8;
        const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME = 9;

        /// <summary>
        /// Activate sets this to 2 when the surgeon's skill is above 3 and to 4 otherwise. With 2:
        /// USING_ENDO_SET leads to USING_SCALPEL, then AGAIN (2 becomes 1), SCALPEL, AGAIN (1
        /// becomes 0), SCALPEL, and AGAIN finds 0 and goes to closing. That is cycles + 1 = 3
        /// scalpel steps; with 4 there are 5.
        /// </summary>
        const int PARAM_CYCLES = 10;

        // const value for getting specific character based on index
        const int SURGEON = 0;
        const int ANESTHESIOLOGIST = 1;
        /// <summary>
        /// SURGEON and SURGERY_NURSE are both 0, and ANESTHESIOLOGIST and ASSISTANT_NURSE are both
        /// 1. Doctors are looked up through GetDoctor and nurses through GetNurse, so the matching
        /// values pick from different lists.
        /// </summary>
        const int SURGERY_NURSE = 0;
        const int ASSISTANT_NURSE = 1;

        /// <summary>
        /// The constructor does no work of its own; staff bindings, params and the first state are
        /// all set in Activate.
        /// </summary>
        public ProcedureScriptTreatmentSurgeryLigiCauterization() : base()
        {
           
        }

        /// <summary>
        /// Adds the frame time to the state timer, then runs one updater chosen by string equality
        /// on the current state. STATE_IDLE, and any value not listed, matches no branch, so the
        /// tick only advances the timer. Each constant has a different value, so at most one branch
        /// matches. Adding a state needs a constant, a branch here and an updater method.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            // The timer grows before the updater runs, so a test such as m_timeInState > 3 already
            // counts this frame. At a deltaTime of about 0.0167, passing 3 takes roughly 180
            // ticks.
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_NURSES_GOING_TO_WASH_HANDS)
            {
                UpdateStateNursesGoingToWashHands();
            }
            else if(m_stateData.m_state == STATE_NURSES_WASHING_HANDS)
            {
                UpdateStateNursesWashingHands();
            }
            else if(m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE)       
            {
                UpdateStateNursesGoingToPrepare();   
            }
            else if(m_stateData.m_state == STATE_NURSES_PPEPARIRNG)        
            {
                UpdateStateNursesPreparing();         
            }
            else if(m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE_PATIENT)       
            {
                UpdateStateNursesGoingToPreparePatient();   
            }
            else if(m_stateData.m_state == STATE_NURSES_PPEPARIRNG_PATIENT)        
            {
                UpdateStateNursesPreparingPatient();         
            }
            else if(m_stateData.m_state == STATE_DOCTORS_GOING_TO_WASH_HANDS)
            {
                UpdateStateDoctorsGoingToWashHands();
            }
            else if(m_stateData.m_state == STATE_DOCTORS_WASHING_HANDS)
            {
                UpdateStateDoctorsWashingHands();
            }          
            else if(m_stateData.m_state == STATE_DOCTORS_GOING_TO_DRESS)        
            {
                UpdateStateDoctorsGoingToDress();   
            }
            else if(m_stateData.m_state == STATE_DOCTORS_DRESSING_UP)        
            {
                UpdateStateDoctorsDressingUp();         
            }
            else if(m_stateData.m_state == STATE_STAFF_GOING_TO_POSITIONS)        
            {
                 UpdateStateStaffGoingToPositions();         
            }
            else if(m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_PREPARE)        
            {
                UpdateStateAnestheziologyMachinePrepare();         
            }
            else if(m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_START)        
            {
                UpdateStateAnestheziologyMachineStart();         
            }
            else if(m_stateData.m_state == STATE_ANESTHEZIOLOGY_PREPARE_PATIENT)        
            {
                UpdateStateAnestheziologyPatientPrepare();         
            }
            else if(m_stateData.m_state == STATE_GIVING_SCALPEL)        
            {
                 UpdateStateGivingScalpel();         
            }
            else if(m_stateData.m_state == STATE_CUTTING_PATIENT)        
            {
                 UpdateStateCuttingPatient();         
            }
            else if(m_stateData.m_state == STATE_USING_ENDO_SET)        
            {
                 UpdateStateUsingEndoSet();         
            }
            else if(m_stateData.m_state == STATE_USING_SCALPEL)        
            {
                 UpdateStateUsingScalpel();         
            }
            else if(m_stateData.m_state == STATE_USING_ENDO_SET_AGAIN)        
            {
                 UpdateStateUsingEndoSetAgain();         
            }
            else if(m_stateData.m_state == STATE_PREPARE_FOR_CLOSING)        
            {
                 UpdateStatePrepareForClosing();         
            }
            else if(m_stateData.m_state == STATE_CLOSING_UP_PATIENT)        
            {
                 UpdateStateClosingUpPatient();         
            }
            else if(m_stateData.m_state == STATE_START_END_SEQUENCE)        
            {
                UpdateStateStartEndSequence();         
            }
            else if(m_stateData.m_state == STATE_PART_STAFF_GOING_TO_UNDRESS)        
            {
                UpdateStatePartStaffGoingToUndress();         
            }
            else if(m_stateData.m_state == STATE_PART_STAFF_UNDRESSING_UP)        
            {
                UpdateStatePartStaffUndressingUp();         
            }
            else if(m_stateData.m_state == STATE_PART_STAFF_GOING_TO_WASH)        
            {
                UpdateStatePartStaffGoingToWash();         
            }
            else if(m_stateData.m_state == STATE_PART_STAFF_WASHING)        
            {
                UpdateStatePartStaffWashing();         
            }
            else if(m_stateData.m_state == STATE_WAKE_UP_PATIENT)        
            {
                UpdateStateWakeUpPatient();         
            }
            else if(m_stateData.m_state == STATE_GOING_TO_UNCOVER_PATIENT)        
            {
                UpdateStateGoingToUncoverPatient();         
            }
            else if(m_stateData.m_state == STATE_UNCOVER_PATIENT)        
            {
                UpdateStateUncoverPatient();         
            }
            else if(m_stateData.m_state == STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE)        
            {
                UpdateStateTurnOffAnesteziologyMachine();         
            }
            else if(m_stateData.m_state == STATE_REST_STAFF_GOING_TO_UNDRESS)        
            {
                UpdateStateRestStaffGoingToUndress();         
            }
            else if(m_stateData.m_state == STATE_REST_STAFF_UNDRESSING_UP)        
            {
                UpdateStateRestStaffUndressingUp();         
            }
            else if(m_stateData.m_state == STATE_REST_STAFF_GOING_TO_WASH)        
            {
                UpdateStateRestStaffGoingToWash();         
            }
            else if(m_stateData.m_state == STATE_REST_STAFF_WASHING)        
            {
                UpdateStateRestStaffWashing();         
            }
            else if(m_stateData.m_state == STATE_ASSISTANT_NURSE_GOING_TO_WAIT)        
            {
                UpdateStateAssistanNurseGoingToWait();         
            }
            else if(m_stateData.m_state == STATE_PROCEDURE_FINISHED)        
            {
                UpdateStateProcedureFinished();         
            }            
        }

        /// <summary>
        /// Sets up everything the updaters read. It sends OVERRIDE_BY_PROCEDURE_SCRIPT to all four
        /// staff and sends both nurses to their sinks with reservations. It then computes the
        /// skill, duration and cycle params, marks the room as reserved by this script, and
        /// switches to the first working state.
        /// </summary>
        public override void Activate()
        {      
            GLib.Entity mainDoctor = GetDoctor(SURGEON);
            GLib.Entity secDoctor = GetDoctor(ANESTHESIOLOGIST);
            this.SendMessage(mainDoctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            this.SendMessage(secDoctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
            GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            this.SendMessage(nurse1, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            this.SendMessage(nurse2, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            // The use in the next state is started with Activate(SINGLE_USE) and names no object,
            // so it depends on the reservation made right after each walk here.
            TileObject startingPositionN1 = GetEquipment(SINK_ONE);
            TileObject startingPositionN2 = GetEquipment(SINK_TWO);  
            WalkComponent n1Walk = nurse1.GetComponent<WalkComponent>();            
            n1Walk.SetDestination(startingPositionN1.GetDefaultUsePosition(),startingPositionN1.GetFloorIndex(), MovementType.WALKING);
            nurse1.GetComponent<UseComponent>().ReserveObject(startingPositionN1);
            WalkComponent n2Walk = nurse2.GetComponent<WalkComponent>();
            n2Walk.SetDestination(startingPositionN2.GetDefaultUsePosition(),startingPositionN2.GetFloorIndex(), MovementType.WALKING);
            nurse2.GetComponent<UseComponent>().ReserveObject(startingPositionN2);

            // The surgeon's skill is looked up by the database ID of the procedure's first
            // required doctor qualification; the anesthesiologist and surgery nurse use fixed
            // skill keys. The same ID receives the surgeon's skill points in
            // UpdateStatePartStaffWashing.
            float doctorSkill = mainDoctor.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString());
            SetParam(PARAM_PROCEDURE_MAIN_SURGEON_SKILL, doctorSkill);
            float secDocSkill = secDoctor.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_SPEC_ANESTHESIOLOGY");
            SetParam(PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL,secDocSkill);
            float nurseSkill = nurse1.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_MEDICAL_SURGERY");
            SetParam(PARAM_PROCEDURE_SURGERY_NURSE_SKILL, nurseSkill);

            // GetActionTime combines a base value (10 for the surgeon, 8 for the anesthesiologist)
            // with the matching skill. The result is the wait used by the timed states.
            SetParam(PARAM_SURGERY_MAIN_SURGEON_TIME,GetActionTime(mainDoctor, 10, doctorSkill));
            SetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME, GetActionTime(secDoctor, 8, secDocSkill));
            // base on surgeon skill determine number of cycles 
            if(doctorSkill > 3)
                SetParam(PARAM_CYCLES, 2);
            else
                SetParam(PARAM_CYCLES,4);
            
            // The room entity may be absent; the reservation is written only when it exists.
            // UpdateStateProcedureFinished clears the same field under the same test.
            if(m_stateData.m_procedureScene.m_room.GetEntity() != null)
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = this;
            
            // From here on, ScriptUpdate drives the scene.
            SwitchState(STATE_NURSES_GOING_TO_WASH_HANDS); 
        }

        #region STATE UPDATERS
        /// <summary>
        /// Waits for both nurses to reach their sinks. Each nurse starts a single use of her
        /// reserved sink on the first tick she is neither walking nor using, and her own check flag
        /// keeps that from repeating. The state ends when neither nurse is walking.
        /// </summary>
        void UpdateStateNursesGoingToWashHands()
        {
            // simulate both nurses starting to wash hands

            GLib.Entity nurse1Entity = GetNurse(SURGERY_NURSE);
            WalkComponent nurse1Walk = nurse1Entity.GetComponent<WalkComponent>();
            UseComponent nurse1Use = nurse1Entity.GetComponent<UseComponent>();

            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            WalkComponent nurse2Walk = nurse2Entity.GetComponent<WalkComponent>();
            UseComponent nurse2Use = nurse2Entity.GetComponent<UseComponent>();

            // The surgery nurse is gated by PARAM_SURGERY_NURSE_CHECK and the assistant nurse by
            // ACTION_1, so each nurse's arrival is handled on its own tick.
            if(!nurse1Walk.IsBusy() && !nurse1Use.IsUsing() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1)
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
                nurse1Use.Activate(UseComponentMode.SINGLE_USE);  
            }

            if(!nurse2Walk.IsBusy() && !nurse2Use.IsUsing() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                nurse2Use.Activate(UseComponentMode.SINGLE_USE);  
            }
            NursesIdleStateCheck();

            // The switch needs only both walks to be finished. A use started on this same tick
            // keeps running into UpdateStateNursesWashingHands, which waits for it. Both flags are
            // reset here because UpdateStateStaffGoingToPositions and
            // CheckAsistantNursePreparingPatient use them again.
            if(!nurse1Walk.IsBusy() && !nurse2Walk.IsBusy())
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 0);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SwitchState(STATE_NURSES_WASHING_HANDS);   
            }

        }

        /// <summary>
        /// Waits until neither nurse's use reports busy, then sends nurse 1 to SCRUBS_SHELF_ONE and
        /// nurse 2 to SCRUBS_SHELF_TWO with reservations. NursesIdleStateCheck runs first on every
        /// tick, so a nurse who finishes early plays stand_idle while the other is still washing.
        /// </summary>
        void UpdateStateNursesWashingHands()
        {
            
            GLib.Entity nurse1Entity = GetNurse(SURGERY_NURSE);
            UseComponent nurse1Use = nurse1Entity.GetComponent<UseComponent>();
            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            UseComponent nurse2Use = nurse2Entity.GetComponent<UseComponent>();
            NursesIdleStateCheck();

            if(!nurse1Use.IsBusy() && !nurse2Use.IsBusy())
            {
                TileObject initialDestinationN1 = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject initialDestinationN2 = GetEquipment(SCRUBS_SHELF_TWO);
                nurse1Entity.GetComponent<WalkComponent>().SetDestination(initialDestinationN1.GetDefaultUsePosition(),initialDestinationN1.GetFloorIndex(), MovementType.WALKING);
                nurse1Entity.GetComponent<UseComponent>().ReserveObject(initialDestinationN1);
                nurse2Entity.GetComponent<WalkComponent>().SetDestination(initialDestinationN2.GetDefaultUsePosition(),initialDestinationN2.GetFloorIndex(), MovementType.WALKING);
                nurse2Entity.GetComponent<UseComponent>().ReserveObject(initialDestinationN2);
                SwitchState(STATE_NURSES_GOING_TO_PREPARE); 

            }
        }

        /// <summary>
        /// Same pattern as the walk to the sinks but without one-shot flags: a nurse standing still
        /// is activated only when IsUsing is false. The state advances once both nurses have
        /// stopped walking.
        /// </summary>
        void UpdateStateNursesGoingToPrepare()
        {
            
            GLib.Entity nurse1Entity = GetNurse(SURGERY_NURSE);
            WalkComponent nurse1Walk = nurse1Entity.GetComponent<WalkComponent>();
            UseComponent nurse1Use = nurse1Entity.GetComponent<UseComponent>();

            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            WalkComponent nurse2Walk = nurse2Entity.GetComponent<WalkComponent>();
            UseComponent nurse2Use = nurse2Entity.GetComponent<UseComponent>();

            if(!nurse1Walk.IsBusy() && !nurse1Use.IsUsing())
                 nurse1Use.Activate(UseComponentMode.SINGLE_USE);  

            if(!nurse2Walk.IsBusy() && !nurse2Use.IsUsing())
                 nurse2Use.Activate(UseComponentMode.SINGLE_USE);  

            NursesIdleStateCheck();

            if(!nurse1Walk.IsBusy() && !nurse2Walk.IsBusy())
                SwitchState(STATE_NURSES_PPEPARIRNG); 
            
        }
        /// <summary>
        /// When neither nurse is using her shelf, nurse 1 goes to EQUIPMENT_CABINET and nurse 2 to
        /// WARMING_CABINET. This is also where their clothing is forced: nurse 1 gets the surgeon
        /// style and nurse 2 the scrubs style.
        /// </summary>
        void UpdateStateNursesPreparing()
        {
            GLib.Entity nurse1Entity = GetNurse(SURGERY_NURSE);
            UseComponent nurse1Use = nurse1Entity.GetComponent<UseComponent>();

            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            UseComponent nurse2Use = nurse2Entity.GetComponent<UseComponent>();

            NursesIdleStateCheck();

            if(!nurse1Use.IsUsing() && !nurse2Use.IsUsing())
            {
                TileObject destinationN1 = GetEquipment(EQUIPMENT_CABINET);
                TileObject destinationN2 = GetEquipment(WARMING_CABINET);
                nurse1Entity.GetComponent<WalkComponent>().SetDestination(destinationN1.GetDefaultUsePosition(), destinationN1.GetFloorIndex(), MovementType.WALKING);
                nurse1Entity.GetComponent<UseComponent>().ReserveObject(destinationN1);
                // Only nurse 1's department dress code is read, and nurse 2 is given the same
                // color. The doctors' clothing in UpdateStateDoctorsDressingUp uses the same
                // lookup.
                GameDBColor dressCode = nurse1Entity.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                nurse1Entity.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode);//ForceClothing            
                nurse2Entity.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, dressCode);//ForceClothing            
                nurse2Entity.GetComponent<WalkComponent>().SetDestination(destinationN2.GetDefaultUsePosition(), destinationN2.GetFloorIndex(), MovementType.WALKING);
                nurse2Entity.GetComponent<UseComponent>().ReserveObject(destinationN2);
                SwitchState(STATE_NURSES_GOING_TO_PREPARE_PATIENT); 
            }
        }

          /// <summary>
          /// Starts each nurse's cabinet use on arrival and moves on once both nurses are standing
          /// still.
          /// </summary>
          void UpdateStateNursesGoingToPreparePatient()
        {
            GLib.Entity nurse1Entity = GetNurse(SURGERY_NURSE);
            WalkComponent nurse1Walk = nurse1Entity.GetComponent<WalkComponent>();
            UseComponent nurse1Use = nurse1Entity.GetComponent<UseComponent>();

            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            WalkComponent nurse2Walk = nurse2Entity.GetComponent<WalkComponent>();
            UseComponent nurse2Use = nurse2Entity.GetComponent<UseComponent>();

             if(!nurse1Walk.IsBusy() && !nurse1Use.IsUsing())
                 nurse1Use.Activate(UseComponentMode.SINGLE_USE);  

            if(!nurse2Walk.IsBusy() && !nurse2Use.IsUsing())
                 nurse2Use.Activate(UseComponentMode.SINGLE_USE);  

            NursesIdleStateCheck();

            if(!nurse1Walk.IsBusy() && !nurse2Walk.IsBusy())
                SwitchState(STATE_NURSES_PPEPARIRNG_PATIENT); 

        }
        /// <summary>
        /// When both cabinet uses have ended, it calls the doctors to the sinks and sends nurse 1
        /// to SURGERY_INSTRUMENTS with a reservation. Nurse 2 goes to the main surgeon's bed
        /// position without one, so no use follows her walk; CheckAsistantNursePreparingPatient
        /// handles her arrival in the next state.
        /// </summary>
        void UpdateStateNursesPreparingPatient()
        {
            GLib.Entity nurse1Entity = GetNurse(SURGERY_NURSE);
            UseComponent nurse1Use = nurse1Entity.GetComponent<UseComponent>();

            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            UseComponent nurse2Use = nurse2Entity.GetComponent<UseComponent>();

            NursesIdleStateCheck();

            if(!nurse1Use.IsUsing() && !nurse2Use.IsUsing())
            {
                CallDoctors();

                TileObject destinationN1 = GetEquipment(SURGERY_INSTRUMENTS);
                nurse1Entity.GetComponent<WalkComponent>().SetDestination(destinationN1.GetDefaultUsePosition(), destinationN1.GetFloorIndex(), MovementType.WALKING);
                nurse1Entity.GetComponent<UseComponent>().ReserveObject(destinationN1);
                // The floor for a bed-relative position comes from equipment slot 0. Every later
                // walk to a BedPositionsStaff spot does the same.
                nurse2Entity.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                SwitchState(STATE_DOCTORS_GOING_TO_WASH_HANDS); 
               
            }
        }


        /// <summary>
        /// Sends the surgeon to SINK_ONE and the anesthesiologist to SINK_TWO, each with a
        /// reservation; their uses start in UpdateStateDoctorsGoingToWashHands. It is called once,
        /// from UpdateStateNursesPreparingPatient.
        /// </summary>
        void CallDoctors()
        {
            GLib.Entity surg = GetDoctor(SURGEON);
            GLib.Entity aneze = GetDoctor(ANESTHESIOLOGIST);

            TileObject mSursWashPosition = GetEquipment(SINK_ONE); 
            TileObject aneszWashPosition = GetEquipment(SINK_TWO);
            surg.GetComponent<WalkComponent>().SetDestination(mSursWashPosition.GetDefaultUsePosition(), mSursWashPosition.GetFloorIndex(), MovementType.WALKING);
            surg.GetComponent<UseComponent>().ReserveObject(mSursWashPosition);
            aneze.GetComponent<WalkComponent>().SetDestination(aneszWashPosition.GetDefaultUsePosition(), aneszWashPosition.GetFloorIndex(), MovementType.WALKING);
            aneze.GetComponent<UseComponent>().ReserveObject(aneszWashPosition);
        }

        /// <summary>
        /// Each doctor starts washing on arrival, and the surgery nurse starts using the
        /// instruments. All three uses are UNTIL_INTERRUPTED, so later states must call Interrupt
        /// to end them. The state advances when all three have stopped walking and the patient is
        /// in BeingTreated. At that point the assistant nurse queues cover_patient, and
        /// UpdateStateDoctorsWashingHands waits for that animation to end.
        /// </summary>
        void UpdateStateDoctorsGoingToWashHands()
        {
            // Runs on every tick of this state so that the assistant nurse's two one-shot actions
            // fire on whichever tick their conditions first hold.
            CheckAsistantNursePreparingPatient();

            GLib.Entity surgColleagueEntity = GetDoctor(SURGEON);
            WalkComponent surgColleagueWalk = surgColleagueEntity.GetComponent<WalkComponent>();
            UseComponent surgColleagueUse = surgColleagueEntity.GetComponent<UseComponent>();

            GLib.Entity anezhColleagueEntity = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent anezhColleagueWalk = anezhColleagueEntity.GetComponent<WalkComponent>();
            UseComponent anezhColleagueUse = anezhColleagueEntity.GetComponent<UseComponent>();

            GLib.Entity surgeryNurseEntity = GetNurse(SURGERY_NURSE);
            WalkComponent surgeryNurseWalk = surgeryNurseEntity.GetComponent<WalkComponent>();
            UseComponent surgeryNurseUse = surgeryNurseEntity.GetComponent<UseComponent>();

            if(!surgColleagueWalk.IsBusy() && !surgColleagueUse.IsUsing())
                surgColleagueUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!anezhColleagueWalk.IsBusy() && !anezhColleagueUse.IsUsing())
                anezhColleagueUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!surgeryNurseWalk.IsBusy() && !surgeryNurseUse.IsUsing())
                surgeryNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);   

            // The scene waits on the patient's hospitalization state. This switch and the
            // assistant nurse's exclamation both require BeingTreated.
            GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent hosp = patient.GetComponent<HospitalizationComponent>();
            
            if(!surgColleagueWalk.IsBusy() && !anezhColleagueWalk.IsBusy() && !surgeryNurseWalk.IsBusy() && hosp.m_state.m_hospitalizationState == HospitalizationState.BeingTreated)
            {
                //cover the patient a bit first
                GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
                AnimModelComponent animModel2 = nurse2Entity.GetComponent<AnimModelComponent>();
                animModel2.QueueAnimation("cover_patient", false, true);
                
                SwitchState(STATE_DOCTORS_WASHING_HANDS); 
            }
        }

        /// <summary>
        /// Two independent checks run on each tick. When the assistant nurse's animation is idle,
        /// the covers are shown, she returns to stand_idle, and the surgeon's washing is
        /// interrupted before he is sent to SCRUBS_SHELF_ONE. Once the time in state passes 3, the
        /// anesthesiologist's washing is interrupted, he is sent to SCRUBS_SHELF_TWO, and the state
        /// advances; the second check does not test whether the first has run.
        /// </summary>
        void UpdateStateDoctorsWashingHands()
        {
            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            AnimModelComponent animModel2 = nurse2Entity.GetComponent<AnimModelComponent>();

            if(animModel2.IsIdle())
            {
                CoverPatient();
                animModel2.PlayAnimation("stand_idle", true);
                GLib.Entity surgColleagueEntity = GetDoctor(SURGEON);
                surgColleagueEntity.GetComponent<UseComponent>().Interrupt();

                TileObject initialDestination = GetEquipment(SCRUBS_SHELF_ONE);
                surgColleagueEntity.GetComponent<WalkComponent>().SetDestination(initialDestination.GetDefaultUsePosition(), initialDestination.GetFloorIndex(), MovementType.WALKING);
                surgColleagueEntity.GetComponent<UseComponent>().ReserveObject(initialDestination);
            }

            if(m_stateData.m_timeInState > 3)
            {
                GLib.Entity anezhColleagueEntity = GetDoctor(ANESTHESIOLOGIST);
                anezhColleagueEntity.GetComponent<UseComponent>().Interrupt();
                TileObject initialDestination = GetEquipment(SCRUBS_SHELF_TWO);

                anezhColleagueEntity.GetComponent<WalkComponent>().SetDestination(initialDestination.GetDefaultUsePosition(), initialDestination.GetFloorIndex(), MovementType.WALKING);
                anezhColleagueEntity.GetComponent<UseComponent>().ReserveObject(initialDestination);
                SwitchState(STATE_DOCTORS_GOING_TO_DRESS);
            }

        }

        /// <summary>
        /// While the doctors walk to the shelves, this ends the surgery nurse's instrument use if
        /// it is still active. Each doctor starts a shelf use on arrival, and the state advances
        /// when both have stopped walking.
        /// </summary>
        void UpdateStateDoctorsGoingToDress()
        {
            GLib.Entity nurseEntity = GetNurse(SURGERY_NURSE);
            UseComponent nurse1Use = nurseEntity.GetComponent<UseComponent>();
            TileObject instruments = GetEquipment(SURGERY_INSTRUMENTS);
            // IsUsing(instruments) is true only while her use is on that object. The interrupt
            // therefore runs on one tick, after which the test fails.
            if(nurse1Use.IsUsing(instruments))
            {
                nurse1Use.Interrupt();
                // Frame 1 on the instruments goes with the interrupted use.
                // UpdateStateClosingUpPatient later sets frame 0 when the instruments are
                // released.
                instruments.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                AnimModelComponent nurseAnim = nurseEntity.GetComponent<AnimModelComponent>();
                nurseAnim.PlayAnimation("stand_idle", true);
            }

            GLib.Entity surgColleagueEntity = GetDoctor(SURGEON);
            WalkComponent surgColleagueWalk = surgColleagueEntity.GetComponent<WalkComponent>();
            UseComponent surgColleagueUse = surgColleagueEntity.GetComponent<UseComponent>();

            GLib.Entity anezhColleagueEntity = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent anezhColleagueWalk = anezhColleagueEntity.GetComponent<WalkComponent>();
            UseComponent anezhColleagueUse = anezhColleagueEntity.GetComponent<UseComponent>();

            if(!surgColleagueWalk.IsBusy() && !surgColleagueUse.IsUsing())
                surgColleagueUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!anezhColleagueWalk.IsBusy() && !anezhColleagueUse.IsUsing())
                anezhColleagueUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!surgColleagueWalk.IsBusy() && !anezhColleagueWalk.IsBusy())
                SwitchState(STATE_DOCTORS_DRESSING_UP); 
        }

        /// <summary>
        /// After more than 3 in state, both shelf uses are interrupted and the doctors are dressed:
        /// surgeon style for the surgeon and scrubs for the anesthesiologist, using nurse 1's
        /// surgery dress code. Then all four are sent out: the surgeon and surgery nurse to
        /// bed-relative spots, the anesthesiologist to sit on STOOL, and the assistant nurse to
        /// DEFIBBRILATOR with a reservation.
        /// </summary>
        void UpdateStateDoctorsDressingUp()
        {
            if(m_stateData.m_timeInState > 3)
            {
                GLib.Entity surgColleagueEntity = GetDoctor(SURGEON);
                surgColleagueEntity.GetComponent<UseComponent>().Interrupt();

                GLib.Entity anezhColleagueEntity = GetDoctor(ANESTHESIOLOGIST);
                anezhColleagueEntity.GetComponent<UseComponent>().Interrupt();

                GLib.Entity nurse1Entity = GetNurse(SURGERY_NURSE);
                GameDBColor dressCode = nurse1Entity.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                surgColleagueEntity.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode);//ForceClothing            
                anezhColleagueEntity.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, dressCode);//ForceClothing            

                GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
                WalkComponent nurse2Walk = nurse2Entity.GetComponent<WalkComponent>();

                TileObject destinationS = GetEquipment(DEFIBBRILATOR); 
                TileObject  destinationAODR = GetEquipment(STOOL); 
               
                surgColleagueEntity.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                anezhColleagueEntity.GetComponent<UseComponent>().ReserveObject(destinationAODR);
                anezhColleagueEntity.GetComponent<WalkComponent>().GoSit(destinationAODR, MovementType.WALKING);
                nurse1Entity.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                nurse2Walk.SetDestination(destinationS.GetDefaultUsePosition(), destinationS.GetFloorIndex(), MovementType.WALKING);
                nurse2Entity.GetComponent<UseComponent>().ReserveObject(destinationS);               
                SwitchState(STATE_STAFF_GOING_TO_POSITIONS); 

            }
        }

        /// <summary>
        /// Gives each person one arrival action, gated by the check flags. The surgeon plays
        /// stand_idle_surgery facing his spot's orientation, the anesthesiologist queues
        /// sit_type_in followed by sit_type_idle, and the surgery nurse faces her spot. The
        /// assistant nurse instead starts an UNTIL_INTERRUPTED use of the defibrillator slot. The
        /// state waits for all four walks to finish.
        /// </summary>
        void UpdateStateStaffGoingToPositions()
        {
            GLib.Entity surgeonEntity = GetDoctor(SURGEON);
            WalkComponent surgeonWalk = surgeonEntity.GetComponent<WalkComponent>();

            GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent anezhWalk = anezhEntity.GetComponent<WalkComponent>();

            GLib.Entity nurseEntity = GetNurse(SURGERY_NURSE);
            WalkComponent surgeonNurseWalk = nurseEntity.GetComponent<WalkComponent>();

            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            WalkComponent assistNurseWalk = nurse2Entity.GetComponent<WalkComponent>();
            UseComponent nurse2use = nurse2Entity.GetComponent<UseComponent>();

            if(!surgeonWalk.IsBusy() && GetParam(PARAM_MAIN_SURGEON_CHECK) < 1)
            {
                SetParam(PARAM_MAIN_SURGEON_CHECK, 1);
                surgeonEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
                surgeonEntity.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
            }

            if(!anezhWalk.IsBusy() && GetParam(PARAM_ANESTHEZIOLOGIST_CHECK) < 1)
            {
                SetParam(PARAM_ANESTHEZIOLOGIST_CHECK, 1);
                anezhEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);    
                anezhEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);            
            }  

            // PARAM_SURGERY_NURSE_CHECK can be used again here because
            // UpdateStateNursesGoingToWashHands reset it to 0.
            if(!surgeonNurseWalk.IsBusy() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1)
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
                nurseEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                nurseEntity.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition));
            } 

            // The assistant nurse has no flag; IsUsing alone stops a second Activate once her use
            // is running.
            if(!assistNurseWalk.IsBusy() && !nurse2use.IsUsing())
                 nurse2use.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!surgeonWalk.IsBusy() && !surgeonNurseWalk.IsBusy() && !anezhWalk.IsBusy() && !assistNurseWalk.IsBusy())
            {                
                SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_PREPARE); 
            }

        }

        /// <summary>
        /// Waits longer than PARAM_SURGERY_ANESTHEZIOLOGIST_TIME in this state, then queues
        /// sit_type_out for the anesthesiologist and forces the anesthetic machine to frame 1.
        /// </summary>
        void UpdateStateAnestheziologyMachinePrepare()
        {
            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME))
            {   
                GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
                anezhEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);    
                TileObject anesthetic_machine = GetEquipment(ANESTHETIC_MACHINE);
                anesthetic_machine.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_START); 
            }
        }
        /// <summary>
        /// Once the anesthesiologist's animation queue is idle, it queues the sit_relax_pc
        /// in/idle/out sequence. The next state waits for that sequence to drain.
        /// </summary>
        void UpdateStateAnestheziologyMachineStart()
        {
            GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anezthAnimCont = anezhEntity.GetComponent<AnimModelComponent>();
            if(anezthAnimCont.IsIdle())
            {
                // The facing is read from the animation state and passed to ForceSittingDirection
                // before anything is queued. Both anesthesiologist check helpers use the same
                // order.
                anezhEntity.GetComponent<WalkComponent>().ForceSittingDirection(anezhEntity.GetComponent<AnimModelComponent>().m_state.m_direction);
                anezhEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
                anezhEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", false, false);

                anezhEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, true);
                SwitchState(STATE_ANESTHEZIOLOGY_PREPARE_PATIENT);   
            }
        }

        /// <summary>
        /// Runs once the anesthesiologist is idle again. It puts the patient on the respirator
        /// animation and turns on the operating lights. It then takes the assistant nurse off the
        /// defibrillator and sends her to her bed position, and starts the hand-over by playing the
        /// pass and take animations together.
        /// </summary>
        void UpdateStateAnestheziologyPatientPrepare()
        {
            GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
            if(anezhEntity.GetComponent<AnimModelComponent>().IsIdle())
            {
                AnimModelComponent animmodel = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>();
                animmodel.PlayLyingAnimation("lie_op_table_head_respirator", true);
                
                SpeakCharacter(anezhEntity, null, "BUBBLE_THUMB_UP");

                //turn lights on
                List<TileObject> lamps = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), 
                    new string[] { "operating_room_lights" }, 
                    AccessRights.PATIENT_PROCEDURE, false);

                foreach(TileObject light in lamps)
                    light.SetLightEnabled(true);

                //move assisting nurse to collegue
                GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE);
                UseComponent nurse2Use = nurse2Entity.GetComponent<UseComponent>();
                nurse2Use.Interrupt();
                nurse2Entity.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                // Both assistant-nurse flags are cleared so that CheckAsistantNurseWalk can run
                // her arrival action once in the next states.
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 0);

                //ask for the surgery tool
                GLib.Entity doctorEntity = GetDoctor(SURGEON);
                AnimModelComponent actAnim = doctorEntity.GetComponent<AnimModelComponent>();
                GLib.Entity surgeryNurse = GetNurse(SURGERY_NURSE);
                AnimModelComponent nurseActAnim1 = surgeryNurse.GetComponent<AnimModelComponent>();

                SpeakCharacter(doctorEntity, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_LAPARO_SET_PLEASE"); 
                nurseActAnim1.PlayAnimation("pass_item_side_right", false);
                actAnim.PlayAnimation("take_item_side_left", false);                                   
                SwitchState(STATE_GIVING_SCALPEL);   
            }

        }

        /// <summary>
        /// Waits until both the pass and take animations have ended. It then queues a machine check
        /// for the anesthesiologist, returns the nurse to stand_idle_surgery and starts the
        /// surgeon's chest-surgery loop.
        /// </summary>
        void UpdateStateGivingScalpel()
        {
            GLib.Entity doctorEntity = GetDoctor(SURGEON);
            AnimModelComponent actAnim = doctorEntity.GetComponent<AnimModelComponent>();
            GLib.Entity surgeryNurse = GetNurse(SURGERY_NURSE);
            AnimModelComponent nurseActAnim1 = surgeryNurse.GetComponent<AnimModelComponent>();

            // CheckAsistantNurseWalk runs on every tick here and in UpdateStateCuttingPatient, so
            // her arrival is caught on whichever tick it happens.
            CheckAsistantNurseWalk();
            //if cutting hand is free start working 
            if(nurseActAnim1.IsIdle() && actAnim.IsIdle())
            {
                AnesteziologistMachineCheck();
                nurseActAnim1.PlayAnimation("stand_idle_surgery", true);
                SpeakCharacter(doctorEntity,  null, "BUBBLE_SCALPEL_USE"); 
                actAnim.QueueAnimation("surgery_chest_in", false, true);                
                actAnim.QueueAnimation("surgery_chest_idle", true, false);   

                SwitchState(STATE_CUTTING_PATIENT);
            }
        }

          void UpdateStateCuttingPatient()
        {
            GLib.Entity doctorEntity = GetDoctor(SURGEON);
            AnimModelComponent actAnim = doctorEntity.GetComponent<AnimModelComponent>();
            CheckAsistantNurseWalk();
            // Each timed surgery state waits longer than the surgeon time. If that param were 6
            // and PARAM_CYCLES were 2, the nine timed steps from here through closing would take
            // just over 54 in total.
            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                // After the surgeon time, the covers show the incision frame and blood is added.
                // Every angio_viewer shows frame 2, and the surgery nurse walks back to
                // SURGERY_INSTRUMENTS with a reservation.
                MakeHoleInPatient();
                MakeRandomMess();
                //surgeon is calling for laparoscopic endo set
                SpeakCharacter(doctorEntity, null, "BUBBLE_LAPARO_SET_USE");                 
                actAnim.QueueAnimation("surgery_chest_in", false, true);                
                actAnim.QueueAnimation("surgery_chest_idle", true, false);   
                
                // lit up screen
                List<TileObject> allAngioViewers = MapScriptInterface.Instance.FindAllObjectWithTags(
                    MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),
                    new string[] { "angio_viewer" }, AccessRights.PATIENT_PROCEDURE, false);

                foreach (TileObject comp in allAngioViewers)
                {
                    // Frame 2 is set here and frame 0 in UpdateStatePrepareForClosing, so the
                    // viewers change only between incision and closing.
                    comp.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
                }

                GLib.Entity nurse = GetNurse(SURGERY_NURSE);
                TileObject instruments = GetEquipment(SURGERY_INSTRUMENTS);
                nurse.GetComponent<WalkComponent>().SetDestination(instruments.GetDefaultUsePosition(), instruments.GetFloorIndex(), MovementType.WALKING);
                nurse.GetComponent<UseComponent>().ReserveObject(instruments);
                SwitchState(STATE_USING_ENDO_SET);
            }
        }

        /// <summary>
        /// Keeps the surgery nurse at the instruments on every tick. After the surgeon time it
        /// queues the anesthesiologist's patient check, adds more blood and announces the scalpel.
        /// </summary>
        void UpdateStateUsingEndoSet()
        {
            // This call starts her use once her walk from UpdateStateCuttingPatient ends, and it
            // runs in every state up to closing.
            CheckSurgeryNurseInstruments();
            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                AnesteziologistPatientCheck();
                MakeRandomMess();
                GLib.Entity doctorEntity = GetDoctor(SURGEON);            
                SpeakCharacter(doctorEntity, null, "BUBBLE_SCALPEL_USE");   
                SwitchState(STATE_USING_SCALPEL);
            }
        }

        /// <summary>
        /// This state and USING_ENDO_SET_AGAIN form the loop. After the surgeon time it queues a
        /// machine check and announces the endo set, and it leaves PARAM_CYCLES unchanged.
        /// </summary>
        void UpdateStateUsingScalpel()
        {
            CheckSurgeryNurseInstruments();
            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                AnesteziologistMachineCheck();
                GLib.Entity doctorEntity = GetDoctor(SURGEON);
                SpeakCharacter(doctorEntity, null, "BUBBLE_LAPARO_SET_USE");  
                SwitchState(STATE_USING_ENDO_SET_AGAIN);
            }
        }

        /// <summary>
        /// Decides whether the loop continues. If PARAM_CYCLES is above zero, it decrements the
        /// counter and returns to USING_SCALPEL; otherwise it goes to PREPARE_FOR_CLOSING.
        /// </summary>
        void UpdateStateUsingEndoSetAgain()
        {
            CheckSurgeryNurseInstruments();
            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                AnesteziologistPatientCheck();
                // The test comes before the decrement, so a counter of 0 ends the loop and never
                // goes negative.
                if(GetParam(PARAM_CYCLES) > 0)
                {
                    SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) - 1);
                    GLib.Entity doctorEntity = GetDoctor(SURGEON);
                    SpeakCharacter(doctorEntity, null, "BUBBLE_SCALPEL_USE");   
                    SwitchState(STATE_USING_SCALPEL);
                }
                else
                    SwitchState(STATE_PREPARE_FOR_CLOSING);
            }
        }

        /// <summary>
        /// Lasts a single tick. It announces closing, returns every angio_viewer in the room to
        /// frame 0, and moves on without waiting.
        /// </summary>
        void UpdateStatePrepareForClosing()
        {
            CheckSurgeryNurseInstruments();
            GLib.Entity doctorEntity = GetDoctor(SURGEON);
            AnimModelComponent actAnim = doctorEntity.GetComponent<AnimModelComponent>();
            SpeakCharacter(doctorEntity, null, "BUBBLE_CLOSING_UP"); 
            List<TileObject> allAngioViewers = MapScriptInterface.Instance.FindAllObjectWithTags(
                    MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),
                    new string[] { "angio_viewer" }, AccessRights.PATIENT_PROCEDURE, false);

            foreach (TileObject comp in allAngioViewers)
            {
                comp.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            }
            SwitchState(STATE_CLOSING_UP_PATIENT);
        }

        /// <summary>
        /// After the surgeon time, the covers go back to frame 1, the surgeon stands idle and the
        /// instruments are released. Both release paths leave the instruments at frame 0.
        /// </summary>
        void UpdateStateClosingUpPatient()
        {
              CheckSurgeryNurseInstruments();
            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                GLib.Entity doctorEntity = GetDoctor(SURGEON);
                AnimModelComponent actAnim = doctorEntity.GetComponent<AnimModelComponent>();
                SpeakCharacter(doctorEntity, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP"); 
                actAnim.PlayAnimation("stand_idle_surgery", true);
                CloseUpPatient();
                GLib.Entity surgeryNurse = GetNurse(SURGERY_NURSE); 
                TileObject instruments = GetEquipment(SURGERY_INSTRUMENTS);
                // If the surgery nurse is still using the instruments, her use is interrupted and
                // she idles. Otherwise an error is logged and the instruments' User is set to null
                // directly, so they end up unreserved either way.
                if(surgeryNurse.GetComponent<UseComponent>().IsUsing(instruments))
                {
                    surgeryNurse.GetComponent<UseComponent>().Interrupt();
                    instruments.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    AnimModelComponent nurseAnim = surgeryNurse.GetComponent<AnimModelComponent>();
                    nurseAnim.PlayAnimation("stand_idle", true);
                }
                else
                {
                    instruments.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    surgeryNurse.LogError("Surgery nurse left unreserved surgery instruments - unreserving!");
                    instruments.User = null;
                }

                SwitchState(STATE_START_END_SEQUENCE);
            }
        }

        /// <summary>
        /// Waits more than 2.0 in state, then turns the operating lights off and sends the surgeon
        /// and surgery nurse to the two scrubs shelves with reservations. ACTION_1 is also cleared
        /// here.
        /// </summary>
        void UpdateStateStartEndSequence()
        {
            if(m_stateData.m_timeInState > 2.0f)
            {
                GLib.Entity mSurgeonEntity = GetDoctor(SURGEON);
                GLib.Entity sNurseEntity = GetNurse(SURGERY_NURSE);
                //turn lights off
                List<TileObject> lamps = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), 
                    new string[] { "operating_room_lights" }, 
                    AccessRights.PATIENT_PROCEDURE, false);

                foreach(TileObject light in lamps)
                    light.SetLightEnabled(false);

                TileObject mSurgCabinet = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject nurseSurgeryCabinet = GetEquipment(SCRUBS_SHELF_TWO);

                mSurgeonEntity.GetComponent<WalkComponent>().SetDestination(mSurgCabinet.GetDefaultUsePosition(), mSurgCabinet.GetFloorIndex(), MovementType.WALKING);
                mSurgeonEntity.GetComponent<UseComponent>().ReserveObject(mSurgCabinet);
                sNurseEntity.GetComponent<WalkComponent>().SetDestination(nurseSurgeryCabinet.GetDefaultUsePosition(), nurseSurgeryCabinet.GetFloorIndex(), MovementType.WALKING);
                sNurseEntity.GetComponent<UseComponent>().ReserveObject(nurseSurgeryCabinet);

                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);

                 SwitchState(STATE_PART_STAFF_GOING_TO_UNDRESS);
            }
        }
        /// <summary>
        /// Each member of the pair starts an UNTIL_INTERRUPTED shelf use on arrival. The state
        /// moves on when both have stopped walking.
        /// </summary>
        void UpdateStatePartStaffGoingToUndress()
        {
            GLib.Entity mSurgeonEntity = GetDoctor(SURGEON);
            WalkComponent mSurgWalk = mSurgeonEntity.GetComponent<WalkComponent>();
            UseComponent mSurgUse = mSurgeonEntity.GetComponent<UseComponent>();

            GLib.Entity sNurseEntity = GetNurse(SURGERY_NURSE);
            WalkComponent sNurseWalk = sNurseEntity.GetComponent<WalkComponent>();
            UseComponent sNurseUse = sNurseEntity.GetComponent<UseComponent>();

            if(!mSurgWalk.IsBusy() && !mSurgUse.IsUsing())
                mSurgUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!sNurseWalk.IsBusy() && !sNurseUse.IsUsing())
                sNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!mSurgWalk.IsBusy() && !sNurseWalk.IsBusy())
                SwitchState(STATE_PART_STAFF_UNDRESSING_UP);
        }

        /// <summary>
        /// After more than 3 in state, both shelf uses are interrupted and both outfits revert to
        /// default clothes. Then the surgeon walks to SINK_ONE and the surgery nurse to SINK_TWO,
        /// each with a reservation.
        /// </summary>
        void UpdateStatePartStaffUndressingUp()
        {
            if(m_stateData.m_timeInState > 3)
            {
                GLib.Entity mSurgeonEntity = GetDoctor(SURGEON);
                mSurgeonEntity.GetComponent<UseComponent>().Interrupt();

                GLib.Entity sNurseEntity = GetNurse(SURGERY_NURSE);
                sNurseEntity.GetComponent<UseComponent>().Interrupt();

                mSurgeonEntity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                sNurseEntity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

                TileObject mSurgWashPos = GetEquipment(SINK_ONE);
                TileObject nurseWashPos = GetEquipment(SINK_TWO);

                mSurgeonEntity.GetComponent<WalkComponent>().SetDestination(mSurgWashPos.GetDefaultUsePosition(), mSurgWashPos.GetFloorIndex(), MovementType.WALKING);
                mSurgeonEntity.GetComponent<UseComponent>().ReserveObject(mSurgWashPos);
                sNurseEntity.GetComponent<WalkComponent>().SetDestination(nurseWashPos.GetDefaultUsePosition(), nurseWashPos.GetFloorIndex(), MovementType.WALKING);
                sNurseEntity.GetComponent<UseComponent>().ReserveObject(nurseWashPos);

                SwitchState(STATE_PART_STAFF_GOING_TO_WASH);
            }
        }
        /// <summary>
        /// Starts each sink use on arrival. When both have arrived, it queues a machine check on
        /// the still-seated anesthesiologist and moves on.
        /// </summary>
        void UpdateStatePartStaffGoingToWash()
        {
            GLib.Entity mSurgeonEntity = GetDoctor(SURGEON);
            WalkComponent mSurgWalk = mSurgeonEntity.GetComponent<WalkComponent>();
            UseComponent mSurgUse = mSurgeonEntity.GetComponent<UseComponent>();

            GLib.Entity sNurseEntity = GetNurse(SURGERY_NURSE);
            WalkComponent sNurseWalk = sNurseEntity.GetComponent<WalkComponent>();
            UseComponent sNurseUse = sNurseEntity.GetComponent<UseComponent>();

            if(!mSurgWalk.IsBusy() && !mSurgUse.IsUsing())
                mSurgUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!sNurseWalk.IsBusy() && !sNurseUse.IsUsing())
                sNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!mSurgWalk.IsBusy() && !sNurseWalk.IsBusy())
            {
                AnesteziologistMachineCheck();
                SwitchState(STATE_PART_STAFF_WASHING);
            }
        }

        /// <summary>
        /// After more than 3 in state, it interrupts the surgeon's, anesthesiologist's and surgery
        /// nurse's uses. It then gives the surgeon and surgery nurse their skill points and
        /// finished messages, and walks the assistant nurse to the main surgeon's bed position for
        /// the wake-up.
        /// </summary>
        void UpdateStatePartStaffWashing()
        {
            if(m_stateData.m_timeInState > 3)
            {
                GLib.Entity mSurgeonEntity = GetDoctor(SURGEON);
                mSurgeonEntity.GetComponent<UseComponent>().Interrupt();

                GLib.Entity aneztEntity = GetDoctor(ANESTHESIOLOGIST);
                aneztEntity.GetComponent<UseComponent>().Interrupt();

                GLib.Entity sNurseEntity = GetNurse(SURGERY_NURSE);
                sNurseEntity.GetComponent<UseComponent>().Interrupt();
            
                // The surgeon's 30 points go to the same qualification ID that Activate used to
                // read his skill. The nurse's 30 points go to the skill key Activate read for her.
                mSurgeonEntity.GetComponent<EmployeeComponent>().AddSkillPoints(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString(), 30);
                sNurseEntity.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_MEDICAL_SURGERY", 30);
                SendMessage(mSurgeonEntity, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                SendMessage(sNurseEntity, new Message(Messages.NURSE_FINISHED_PROCEDURE));

                GLib.Entity aNurseEntity = GetNurse(ASSISTANT_NURSE); 
                aNurseEntity.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                                    
                SwitchState(STATE_WAKE_UP_PATIENT);
            }
        }

        /// <summary>
        /// Waits for the assistant nurse to arrive, then turns her to the main surgeon's
        /// orientation. The patient moves from the respirator animation to lie_op_table_head, and
        /// the anesthesiologist's patient check is queued; the next state waits for that check to
        /// end.
        /// </summary>
        void UpdateStateWakeUpPatient()
        {
            GLib.Entity aNurseEntity = GetNurse(ASSISTANT_NURSE); 
            if(!aNurseEntity.GetComponent<WalkComponent>().IsBusy())
            {
                aNurseEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
                aNurseEntity.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));

                GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
                SpeakCharacter(anezhEntity, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP"); 
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);

                AnesteziologistPatientCheck();

                SwitchState(STATE_GOING_TO_UNCOVER_PATIENT);
            }

        }

        /// <summary>
        /// Once the anesthesiologist is idle, the patient answers with a barely audible thumbs-up
        /// bubble. The assistant nurse plays cover_patient again, and the next state removes the
        /// covers when it ends.
        /// </summary>
        void UpdateStateGoingToUncoverPatient()
        {
            GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
            if(anezhEntity.GetComponent<AnimModelComponent>().IsIdle())
            {   
                GLib.Entity aNurseEntity = GetNurse(ASSISTANT_NURSE); 
                SpeakCharacter(m_stateData.m_procedureScene.m_patient.GetEntity(), "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP"); 
                AnimModelComponent aNurAnimModel = aNurseEntity.GetComponent<AnimModelComponent>();
                aNurAnimModel.QueueAnimation("cover_patient", false, true);
                SwitchState(STATE_UNCOVER_PATIENT);

            }
        }

        /// <summary>
        /// When the assistant nurse's animation is idle, it sets the covers to frame 0 and the
        /// patient to lie_op_table_idle. It also queues a machine check, which the next state waits
        /// on before turning the machine off.
        /// </summary>
        void UpdateStateUncoverPatient()
        {
            GLib.Entity aNurseEntity = GetNurse(ASSISTANT_NURSE);
            if(aNurseEntity.GetComponent<AnimModelComponent>().IsIdle())
            {   
                aNurseEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                AnesteziologistMachineCheck();
                UnCoverPatient();
                SwitchState(STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE);
            }

        }

        /// <summary>
        /// When the anesthesiologist is idle, the anesthetic machine goes back to frame 0. The
        /// anesthesiologist and assistant nurse then walk to SCRUBS_SHELF_ONE and SCRUBS_SHELF_TWO
        /// with reservations, starting the second undress-and-wash round.
        /// </summary>
        void UpdateStateTurnOffAnesteziologyMachine()
        { 
            GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
            if(anezhEntity.GetComponent<AnimModelComponent>().IsIdle())
            {   
                TileObject anesthetic_machine = GetEquipment(ANESTHETIC_MACHINE);
                anesthetic_machine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

                GLib.Entity aNurseEntity = GetNurse(ASSISTANT_NURSE);
                TileObject destinationD = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject destinationN = GetEquipment(SCRUBS_SHELF_TWO);

                anezhEntity.GetComponent<WalkComponent>().SetDestination(destinationD.GetDefaultUsePosition(), destinationD.GetFloorIndex(), MovementType.WALKING);
                anezhEntity.GetComponent<UseComponent>().ReserveObject(destinationD);
                aNurseEntity.GetComponent<WalkComponent>().SetDestination(destinationN.GetDefaultUsePosition(), destinationN.GetFloorIndex(), MovementType.WALKING);
                aNurseEntity.GetComponent<UseComponent>().ReserveObject(destinationN);

                SwitchState(STATE_REST_STAFF_GOING_TO_UNDRESS);
            }

        }
        /// <summary>
        /// Same steps as UpdateStatePartStaffGoingToUndress, applied to the anesthesiologist and
        /// the assistant nurse.
        /// </summary>
        void UpdateStateRestStaffGoingToUndress()
        {
            GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent anezhWalk = anezhEntity.GetComponent<WalkComponent>();
            UseComponent anezhUse = anezhEntity.GetComponent<UseComponent>();

            GLib.Entity nurseEntity = GetNurse(ASSISTANT_NURSE);
            WalkComponent nurseWalk = nurseEntity.GetComponent<WalkComponent>();
            UseComponent nurseUse = nurseEntity.GetComponent<UseComponent>();

            if(!anezhWalk.IsBusy() && !anezhUse.IsUsing())
                anezhUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!nurseWalk.IsBusy() && !nurseUse.IsUsing())
                nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!anezhWalk.IsBusy() && !nurseWalk.IsBusy())
            {                
                SwitchState(STATE_REST_STAFF_UNDRESSING_UP); 
            }
        }

        /// <summary>
        /// Same steps as UpdateStatePartStaffUndressingUp: after more than 3, the uses end, clothes
        /// revert, and the pair goes to SINK_ONE and SINK_TWO.
        /// </summary>
        void UpdateStateRestStaffUndressingUp()
        {
            if(m_stateData.m_timeInState > 3)
            {
                GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
                anezhEntity.GetComponent<UseComponent>().Interrupt();

                GLib.Entity nurseEntity = GetNurse(ASSISTANT_NURSE);
                nurseEntity.GetComponent<UseComponent>().Interrupt();

                anezhEntity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                nurseEntity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

                TileObject destinationD = GetEquipment(SINK_ONE);
                TileObject destinationN = GetEquipment(SINK_TWO);

                anezhEntity.GetComponent<WalkComponent>().SetDestination(destinationD.GetDefaultUsePosition(), destinationD.GetFloorIndex(), MovementType.WALKING);
                anezhEntity.GetComponent<UseComponent>().ReserveObject(destinationD);
                nurseEntity.GetComponent<WalkComponent>().SetDestination(destinationN.GetDefaultUsePosition(), destinationN.GetFloorIndex(), MovementType.WALKING);
                nurseEntity.GetComponent<UseComponent>().ReserveObject(destinationN);

                SwitchState(STATE_REST_STAFF_GOING_TO_WASH);
            }
        }
        /// <summary>
        /// Same steps as UpdateStatePartStaffGoingToWash, but without the machine check.
        /// </summary>
        void UpdateStateRestStaffGoingToWash()
        {
            GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent anezhWalk = anezhEntity.GetComponent<WalkComponent>();
            UseComponent anezhUse = anezhEntity.GetComponent<UseComponent>();

            GLib.Entity nurseEntity = GetNurse(ASSISTANT_NURSE);
            WalkComponent nurseWalk = nurseEntity.GetComponent<WalkComponent>();
            UseComponent nurseUse = nurseEntity.GetComponent<UseComponent>();

            if(!anezhWalk.IsBusy() && !anezhUse.IsUsing())
                anezhUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!nurseWalk.IsBusy() && !nurseUse.IsUsing())
                nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!anezhWalk.IsBusy() && !nurseWalk.IsBusy())
                SwitchState(STATE_REST_STAFF_WASHING);
        }

        /// <summary>
        /// After more than 3, the anesthesiologist gets his skill points and finished message. The
        /// assistant nurse gets neither here; she is walked back to the main surgeon's bed position
        /// to stay with the patient.
        /// </summary>
        void UpdateStateRestStaffWashing()
        {
            if(m_stateData.m_timeInState > 3)
            {
                GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
                anezhEntity.GetComponent<UseComponent>().Interrupt();
                // The 30 points go to the same anesthesiology key that Activate read for this
                // doctor.
                anezhEntity.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ANESTHESIOLOGY", 30);
                SendMessage(anezhEntity, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));

                GLib.Entity nurseEntity = GetNurse(ASSISTANT_NURSE);
                nurseEntity.GetComponent<UseComponent>().Interrupt();
                nurseEntity.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                SwitchState(STATE_ASSISTANT_NURSE_GOING_TO_WAIT);
            }
        }

        /// <summary>
        /// Once the assistant nurse stands still, she faces the main surgeon's orientation and
        /// idles, then the state moves on.
        /// </summary>
        void UpdateStateAssistanNurseGoingToWait()
        {
            GLib.Entity nurseEntity = GetNurse(ASSISTANT_NURSE);
            if(!nurseEntity.GetComponent<WalkComponent>().IsBusy())
            {
                nurseEntity.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                nurseEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Runs on a single tick. It gives the assistant nurse 30 patient-care points, tells her to
        /// wait with the patient and records her as the patient's watching nurse. It then releases
        /// the room reservation and returns to STATE_IDLE, where ScriptUpdate does nothing more.
        /// </summary>
        void UpdateStateProcedureFinished()
        {
            GLib.Entity nurseEntity = GetNurse(ASSISTANT_NURSE);
            nurseEntity.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_QUALIF_PATIENT_CARE", 30);
            
            SendMessage(nurseEntity, new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_watchingNurse = nurseEntity;

            // Same null test as in Activate, so the reservation field is touched only when the
            // room entity exists.
            if(m_stateData.m_procedureScene.m_room.GetEntity() != null)
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;

            SwitchState(STATE_IDLE);
        }
        #endregion
        #region Patient Covering/Uncovering/Cutting

        /// <summary>
        /// Each cover helper sets equipment slots 0 and 1 to the same frame and sets the patient's
        /// lying animation. The callers use frame 0 for uncovered, 1 for covered and 2 for the
        /// incision.
        /// </summary>
        void CoverPatient()
        {
            TileObject cover1 = GetEquipment(0);
            TileObject cover2 = GetEquipment(1);
            cover1.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            cover2.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
        }

        /// <summary>
        /// Called from UpdateStateUncoverPatient after the final cover_patient animation. It is the
        /// only helper that sets the patient to lie_op_table_idle.
        /// </summary>
        void UnCoverPatient()
        {
            TileObject cover1 = GetEquipment(0);
            TileObject cover2 = GetEquipment(1);
            cover1.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            cover2.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", true);
        }

        /// <summary>
        /// Called once, from UpdateStateCuttingPatient. The patient keeps the respirator animation
        /// set in UpdateStateAnestheziologyPatientPrepare.
        /// </summary>
        void MakeHoleInPatient()
        {
            TileObject cover1 = GetEquipment(0);
            TileObject cover2 = GetEquipment(1);
            cover1.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
            cover2.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);

        }
        /// <summary>
        /// Uses the same frame as CoverPatient but keeps the respirator animation; the patient is
        /// switched off it later, in UpdateStateWakeUpPatient.
        /// </summary>
        void CloseUpPatient()
        { 
            TileObject cover1 = GetEquipment(0);
            TileObject cover2 = GetEquipment(1);
            cover1.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            cover2.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
        }
        #endregion
        #region Staff check Idle States
        /// <summary>
        /// Called on each tick of the nurse preparation states. A nurse who is not walking, whose
        /// use is not busy and whose animation is idle is put into looping stand_idle. The two
        /// nurses are checked independently.
        /// </summary>
        void NursesIdleStateCheck()
        {
            GLib.Entity nurseEntity = GetNurse(SURGERY_NURSE);
            WalkComponent nurseWalk = nurseEntity.GetComponent<WalkComponent>();
            UseComponent nurseUse = nurseEntity.GetComponent<UseComponent>();
            AnimModelComponent nurseAnimModel = nurseEntity.GetComponent<AnimModelComponent>();

            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            UseComponent nurse2Use = nurse2Entity.GetComponent<UseComponent>();
            AnimModelComponent nurse2AnimModel = nurse2Entity.GetComponent<AnimModelComponent>();
            WalkComponent nurse2Walk = nurse2Entity.GetComponent<WalkComponent>();

            if(!nurseWalk.IsBusy() && !nurseUse.IsBusy() && nurseAnimModel.IsIdle())
                nurseAnimModel.PlayAnimation("stand_idle", true);

            if(!nurse2Walk.IsBusy() && !nurse2Use.IsBusy() && nurse2AnimModel.IsIdle())
                nurse2AnimModel.PlayAnimation("stand_idle", true);
        }

        /// <summary>
        /// Two one-shot actions for the assistant nurse after she reaches the main surgeon's spot.
        /// The first (ACTION_1) turns her to that orientation and idles her. The second (ACTION_2)
        /// shows an exclamation bubble, and it also waits for the patient to be BeingTreated, so it
        /// can fire on a later tick than the first.
        /// </summary>
        void CheckAsistantNursePreparingPatient()
        {
            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            WalkComponent nurse2Walk = nurse2Entity.GetComponent<WalkComponent>();
            AnimModelComponent animMOdel = nurse2Entity.GetComponent<AnimModelComponent>();

            if(!nurse2Walk.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                animMOdel.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                animMOdel.PlayAnimation("stand_idle", true);
            }
            GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent hosp = patient.GetComponent<HospitalizationComponent>();
            if(!nurse2Walk.IsBusy() && hosp.m_state.m_hospitalizationState == HospitalizationState.BeingTreated && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 1);
                SpeakCharacter(nurse2Entity,  "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION");                
            }
        }

        /// <summary>
        /// One-shot arrival action after she is sent to AssistantNursePosition: she faces that
        /// spot's orientation and plays stand_idle_surgery. It relies on ACTION_1 having been
        /// cleared in UpdateStateAnestheziologyPatientPrepare.
        /// </summary>
        void CheckAsistantNurseWalk()
        {
            GLib.Entity nurse2Entity = GetNurse(ASSISTANT_NURSE); 
            WalkComponent nurse2Walk = nurse2Entity.GetComponent<WalkComponent>();
            AnimModelComponent animMOdel = nurse2Entity.GetComponent<AnimModelComponent>();
            if(!nurse2Walk.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                animMOdel.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
                animMOdel.PlayAnimation("stand_idle_surgery", true);
            }
        }
        /// <summary>
        /// Activates the surgery nurse's use whenever she is standing still and not using. This
        /// starts her use after the walk to SURGERY_INSTRUMENTS and keeps it running through each
        /// surgery state that calls it.
        /// </summary>
        void CheckSurgeryNurseInstruments()
        {
            GLib.Entity nurse1Entity = GetNurse(SURGERY_NURSE);
            WalkComponent nurse1Walk = nurse1Entity.GetComponent<WalkComponent>();
            UseComponent nurse1Use = nurse1Entity.GetComponent<UseComponent>();

            if(!nurse1Walk.IsBusy() && !nurse1Use.IsUsing())
                nurse1Use.Activate(UseComponentMode.UNTIL_INTERRUPTED);

        }
        /// <summary>
        /// Queues a sit_type sequence on the seated anesthesiologist and returns without waiting.
        /// Callers that need the sequence finished poll IsIdle in a later state.
        /// </summary>
        void AnesteziologistMachineCheck()
        {
            GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anezthAnimCont = anezhEntity.GetComponent<AnimModelComponent>();
            anezhEntity.GetComponent<WalkComponent>().ForceSittingDirection(anezhEntity.GetComponent<AnimModelComponent>().m_state.m_direction);
            anezthAnimCont.QueueAnimation("sit_type_in", false, true);
            anezthAnimCont.QueueAnimation("sit_type_idle", false, false);
            anezthAnimCont.QueueAnimation("sit_type_out", false, false);
        }
        /// <summary>
        /// Same as AnesteziologistMachineCheck, but with the sit_relax_pc animations.
        /// </summary>
        void AnesteziologistPatientCheck()
        {
            GLib.Entity anezhEntity = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anezthAnimCont = anezhEntity.GetComponent<AnimModelComponent>();
            anezhEntity.GetComponent<WalkComponent>().ForceSittingDirection(anezhEntity.GetComponent<AnimModelComponent>().m_state.m_direction);
            anezthAnimCont.QueueAnimation("sit_relax_pc_in", false, true);
            anezthAnimCont.QueueAnimation("sit_relax_pc_idle", false, false);
            anezthAnimCont.QueueAnimation("sit_relax_pc_out", false, false);
        }
        #endregion

        void MakeRandomMess()
        {
            // make some random blood splatters around one of the bed positions
            BedPositions randomBed = (BedPositions)UnityEngine.Random.Range(1, 9);
            // Random.Range with int bounds excludes the maximum, so the cast gets a value from 1
            // to 8. A roll of 5, for example, adds blood at AsssignPosition of BedPositions value
            // 5, converted with ToVector2i on the patient's walk component.
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().AddBlood(AsssignPosition(randomBed).ToVector2i(), true);
        }

        /// <summary>
        /// True only in STATE_IDLE, which Activate leaves at once and UpdateStateProcedureFinished
        /// returns to.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
        
       
      
        

    }
}
