/*
 * Runs one examination on small equipment as a state machine that advances once per tick. Each
 * handler polls the walk, animation or use component of the employee or patient and calls
 * SwitchState when the action it waits for has ended. Activate picks the path. A lab specialist
 * seats a walking patient near themselves or waits for a hospitalized one; a doctor orders a
 * walking patient onto the equipment's seat, or heads to the room of a hospitalized one. Both
 * paths meet at the ordering, started and idle-animation states, where script params hold the
 * skill, the duration and one-shot flags, and the run ends with an optional sink visit, skill
 * points and messages.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
    public class ProcedureScriptExaminationSmallEquipment : ProcedureScript
    {
        /// <summary>
        /// ScriptUpdate has no branch for this state, so once UpdateStateProcedureFinished switches
        /// here, ticks only advance m_timeInState and IsIdle returns true.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        public const string STATE_PATIENT_GOING_TO_LAB_SPECIALIST = "PATIENT_GOING_TO_LAB_SPECIALIST";
        public const string STATE_EMPLOYEE_ORDERING_PATIENT_SIT = "EMPLOYEE_ORDERING_PATIENT_SIT";
        public const string STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";
        public const string STATE_EMPLOYEE_GOING_TO_PROCEDURE = "EMPLOYEE_GOING_TO_PROCEDURE";
        public const string STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT = "EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT";
        public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
        public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
        public const string STATE_EMPLOYEE_GOING_TO_WORK_EQUIPMENT = "EMPLOYEE_GOING_TO_WORK_EQUIPMENT";
        public const string STATE_EMPLOYEE_USING_WORK_EQUIPMENT = "EMPLOYEE_USING_WORK_EQUIPMENT";
        public const string STATE_EMPLOYEE_ORDERING_PATIENT = "EMPLOYEE_ORDERING_PATIENT";
        public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
        public const string STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";
        public const string STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";
        /// <summary>
        /// ScriptUpdate has no branch for this state, and the only switch into it is followed in
        /// the same call by a switch to STATE_PROCEDURE_IDLE.
        /// </summary>
        public const string STATE_PROCEDURE_IDLE_ANIMATION_IN_EMPLOYEE = "PROCEDURE_IDLE_ANIMATION_IN_EMPLOYEE";
        public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
        public const string STATE_GOING_TO_SINK = "GOING_TO_SINK";
        public const string STATE_USE_SINK = "USE_SINK";
        public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

        // ScriptParams
        private const int PARAM_PROCEDURE_FINISHED = 0;
        /// <summary>
        /// Written in Activate only when the employee has a BehaviorDoctor or BehaviorLabSpecialist
        /// component.
        /// </summary>
        private const int PARAM_EMPLOYEE_SKILL = 1; // 0 - 1
        /// <summary>
        /// Seconds the idle-animation state lasts, compared against m_timeInState; set once in
        /// Activate from GetActionTime.
        /// </summary>
        private const int PARAM_PROCEDURE_TIME = 2;
        /// <summary>
        /// One-shot flag: set to 1 the first time the ouch check runs, so the patient's ouch line
        /// can play at most once per run.
        /// </summary>
        private const int PARAM_PATIENT_SAID_OUCH = 3;

        // AdditionalEquipment Indices
        private const int BED = 0;
        /// <summary>
        /// Used by doctors and for every seated procedure, both for the seat slots and the sitting
        /// animation's forced frames.
        /// </summary>
        private const int EQUIPMENT = 1;
        /// <summary>
        /// Work equipment for any employee without a BehaviorDoctor component, as chosen by
        /// GetEquipmentTypeForPatient.
        /// </summary>
        private const int EQUIPMENT_HOSPITALIZED = 2;
        /// <summary>
        /// Optional; when this slot is empty CheckSink goes straight to STATE_PROCEDURE_FINISHED.
        /// </summary>
        private const int SINK = 3;
        /// <summary>
        /// Only ChooseDoctorStep fills this slot, and later states test it for null to decide
        /// between using the workstation and standing.
        /// </summary>
        private const int MOBILE_WORKSTATION = 4;

        /// <summary>
        /// Adds deltaTime before dispatching, so every timed check (2 s, 1 s, 5 s, the procedure
        /// time) compares time accumulated in the current state. Exactly one handler runs per tick,
        /// chosen by string equality on m_stateData.m_state.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_PROCEDURE_STARTED)
            {
                UpdateProcedureStarted();
            }
            else
            if (m_stateData.m_state == STATE_PATIENT_GOING_TO_LAB_SPECIALIST)
            {
                UpdateStatePatientGoingToLabSpecialist();
            }
            else
            if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_SIT)
            {
                UpdateStateEmployeeOrderingPatientSit();
            }
            else
            if (m_stateData.m_state == STATE_PROCEDURE_DELAYED)
            {
                UpdateProcedureDelayed();
            }
            else
            if (m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE)
            {
                UpdateStatePatientGoingToProcedure();
            }
            else
            if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT)
            {
                UpdateStateEmployeeGoingToEquipmentToWait();
            }
            else
            if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
            {
                UpdateStateEmployeeWaitingForPatient();
            }
            else
            if (m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT)
            {
                UpdateStateEmployeeStoppedWaitingForPatient();
            }
            else
            if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_WORK_EQUIPMENT)
            {
                UpdateStateEmployeeGoingToWorkEquipment();
            }
            else
            if (m_stateData.m_state == STATE_EMPLOYEE_USING_WORK_EQUIPMENT)
            {
                UpdateStateEmployeeUsingWorkEquipment();
            }
            else
            if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PROCEDURE)
            {
                UpdateStateEmployeeGoingToProcedure();
            }
            else
            if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT)
            {
                UpdateStateEmployeeOrderingPatient();
            }
            else
            if (m_stateData.m_state == STATE_PROCEDURE_IDLE)
            {
                UpdateStateProcedureIdle();
            }
            else
            if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION)
            {
                UpdateStateProcedureIdleAnimation();
            }
            else
            if (m_stateData.m_state == STATE_GOING_TO_SINK)
            {
                UpdateStateGoingToSink();
            }
            else
            if (m_stateData.m_state == STATE_USE_SINK)
            {
                UpdateStateUseSink();
            }
            else
            if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
            {
                UpdateStateProcedureFinished();
            }
        }

        public override void Activate()
        {
            // The room holding the bed slot is compared with the employee's workplace room below.
            Room rEquipmentRoom = MapScriptInterface.Instance.GetRoomAt(GetEquipment(BED).m_state.m_position, GetEquipment(BED).GetFloorIndex());

            Room rEmployeeRoom = MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlacePosition, m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex);

            // A mismatch only logs a warning and setup continues; an employee whose workplace is
            // an on-call room is exempt from the warning.
            if (rEquipmentRoom != rEmployeeRoom &&
                rEmployeeRoom.m_roomPersistentData.m_roomType != (GameDBPointer<GameDBRoomType>)Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
            {
                Debug.LogWarning("Wrong room, wrong object!");
            }

            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // For a walking patient the employee's home room becomes the procedure room and this
            // script is registered as its current procedure owner; if there is no home room,
            // m_room is left as it was.
            if (!characterPatient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                Room rWorkRoom = characterEmployee.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                if (rWorkRoom != null)
                {
                    m_stateData.m_procedureScene.m_room = (EntityIDPointer<Room>)rWorkRoom;
                    rWorkRoom.m_roomPersistentData.m_currentProcedureOwner = (EntityIDPointer<Entity>)(Entity)this;
                }
            }

            // The employee is taken over by this script before any walk or animation commands are
            // issued to them.
            SendMessage(characterEmployee, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            DiscomfortCheck();

            // Stays 1.0 when the employee has neither behavior component; since the lab specialist
            // check runs second, its qualification wins if both components exist.
            float fEmployeeSkill = 1.0f;
            if (characterEmployee.GetComponent<BehaviorDoctor>() != null)
            {
                // Doctors take the best level among the procedure's required doctor
                // qualifications, read from the scene's Doctor entity.
                fEmployeeSkill = m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications);
                SetParam(PARAM_EMPLOYEE_SKILL, fEmployeeSkill);
            }
            if (characterEmployee.GetComponent<BehaviorLabSpecialist>() != null)
            {
                fEmployeeSkill = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredStatLabQualificationRef.Entry);
                SetParam(PARAM_EMPLOYEE_SKILL, fEmployeeSkill);
            }
            // The duration is derived from the employee, a base of 20 and the skill found above,
            // and is stored for the idle-animation state.
            SetParam(PARAM_PROCEDURE_TIME, GetActionTime(characterEmployee, 20, fEmployeeSkill));

            // Any employee without BehaviorLabSpecialist takes the doctor path, including one
            // without BehaviorDoctor.
            if (characterEmployee.GetComponent<BehaviorLabSpecialist>() != null)
            {
                ChooseSpecialistStep();
            }
            else
            {
                ChooseDoctorStep();
            }
        }

        /// <summary>
        /// Sends a walking patient toward the lab specialist, or leaves a hospitalized one in place
        /// and waits for their stretcher.
        /// </summary>
        private void ChooseSpecialistStep()
        {
            Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // Depending on whether Patient is hospitalized order him to go sit
            // or change to standing idle
            if (!characterPatient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
                WalkComponent walkComponentEmployee = characterEmployee.GetComponent<WalkComponent>();

                // The seat search is centred on the employee's tile and limited to the employee's
                // room, with patient access rights.
                Vector2i patientDestination = walkComponentEmployee.GetCurrentTile();

                TileObject tSittingEquipment = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(characterPatient, this, patientDestination, MapScriptInterface.Instance.GetRoomAt(walkComponentEmployee), "sitting", AccessRights.PATIENT);
                if (tSittingEquipment != null)
                {
                    // Skips GoSit when the patient already sits on the found seat, so no new walk
                    // is started.
                    if (!characterPatient.GetComponent<WalkComponent>().IsSittingOn(tSittingEquipment))
                    {
                        characterPatient.GetComponent<WalkComponent>().GoSit(tSittingEquipment, MovementType.WALKING);
                    }
                }
                else
                {
                    // Without a free seat the patient walks to the specialist's interaction
                    // position on the employee's floor.
                    characterPatient.GetComponent<WalkComponent>().SetDestination(characterEmployee.GetComponent<BehaviorLabSpecialist>().GetInteractionPosition(),
                        characterEmployee.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                }
                SwitchState(STATE_PATIENT_GOING_TO_LAB_SPECIALIST);
            }
            else
            {
                // No one is sent anywhere here; UpdateStateEmployeeWaitingForPatient polls the
                // patient's stretcher instead.
                SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
            }
        }

        /// <summary>
        /// Chooses the doctor's first move: a spoken order for a walking patient, or for a
        /// hospitalized one a trip to the procedure room or, when already there, straight to the
        /// work equipment.
        /// </summary>
        private void ChooseDoctorStep()
        {
            Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;

            // Depending on whether Patient is hospitalized order him to go sit
            // or change to standing idle
            if (characterPatient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                Room roomEmployeePosition = MapScriptInterface.Instance.GetRoomAt(characterEmployee.GetComponent<WalkComponent>().GetCurrentTile(), characterEmployee.GetComponent<WalkComponent>().GetFloorIndex());

                // For hospitalized patients Activate did not set m_room, so this reuses whatever
                // room the scene already holds and claims ownership of it.
                Room roomHomeRoom = m_stateData.m_procedureScene.m_room.GetEntity();
                if (roomHomeRoom != null)
                {
                    m_stateData.m_procedureScene.m_room = (GLib.EntityIDPointer<Room>)roomHomeRoom;
                    roomHomeRoom.m_roomPersistentData.m_currentProcedureOwner = (EntityIDPointer<Entity>)(Entity)this;
                }

                // if my home room is another room, find a mobile workstation within the patientRoom
                if (roomEmployeePosition != roomHomeRoom)
                {
                    // The employee stands outside the procedure room, so a mobile workstation is
                    // looked for near the patient's tile inside that room.
                    WalkComponent walkComponentPatient = characterPatient.GetComponent<WalkComponent>();

                    TileObject mobileWorkstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(characterPatient, null, walkComponentPatient.GetCurrentTile(), roomHomeRoom, "mobile_workstation", AccessRights.STAFF);
                    if (mobileWorkstation != null)
                    {
                        // Recording the workstation lets later states use it while waiting and
                        // interrupt it when the patient is ready.
                        m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = (EntityIDPointer<TileObject>)mobileWorkstation;
                        characterEmployee.GetComponent<WalkComponent>().SetDestination(mobileWorkstation.GetDefaultUsePosition(), mobileWorkstation.GetFloorIndex(), MovementType.WALKING);
                        characterEmployee.GetComponent<UseComponent>().ReserveObject(mobileWorkstation);
                    }
                    else // just stand there
                    {
                        // Without a workstation the employee just walks to the equipment's use
                        // position and later plays a standing wait animation.
                        characterEmployee.GetComponent<WalkComponent>().SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(),
                            GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
                    }

                    SwitchState(STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT);
                }
                else
                {
                    // Already in the procedure room, the employee skips waiting and walks straight
                    // to the work equipment.
                    ReserveEquipment();
                }
            }
            else
            {
                // The 3-second bubble covers the 2-second delay that
                // UpdateStateEmployeeOrderingPatientSit waits before moving the patient.
                SpeakCharacter(characterEmployee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED", 3.0f);
                SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_SIT);
            }
        }

        /// <summary>
        /// Waits until the patient's walk, either to a seat or to the specialist, has ended, then
        /// gives the seating order.
        /// </summary>
        private void UpdateStatePatientGoingToLabSpecialist()
        {
            Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent walkComponentPatient = characterPatient.GetComponent<WalkComponent>();

            if (!walkComponentPatient.IsBusy())
            {
                Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;

                // A patient who is not sitting took the fallback walk, so they are turned to face
                // the specialist and held in a looping standing idle.
                if (!walkComponentPatient.IsSitting())
                {
                    //Set right orientation
                    characterPatient.GetComponent<AnimModelComponent>().SetDirection(characterEmployee.GetComponent<BehaviorLabSpecialist>().GetInteractionOrientation(characterPatient));

                    //Play Idle Anim
                    characterPatient.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }

                SpeakCharacter(characterEmployee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED", 3.0f);
                SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_SIT);
            }
        }

        /// <summary>
        /// After 2 seconds the patient is sent onto one of the equipment's connected seats.
        /// </summary>
        private void UpdateStateEmployeeOrderingPatientSit()
        {
            if (m_stateData.m_timeInState > 2f)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                WalkComponent walkComponentPatient = patient.GetComponent<WalkComponent>();

                //Set Sit Destination specific for this ProcedureScript
                if (GetEquipment(EQUIPMENT).HasTag("campimeter"))
                {
                    // Campimeter equipment seats the patient in slot 0 and others in slot 1; the
                    // employee later takes the opposite slot.
                    if (GetEquipment(EQUIPMENT).GetConnectedSlotObject(0) != null)
                    {
                        walkComponentPatient.GoSit(GetEquipment(EQUIPMENT).GetConnectedSlotObject(0), MovementType.WALKING);
                    }
                }
                else
                {
                    if (GetEquipment(EQUIPMENT).GetConnectedSlotObject(1) != null)
                    {
                        walkComponentPatient.GoSit(GetEquipment(EQUIPMENT).GetConnectedSlotObject(1), MovementType.WALKING);
                    }
                }

                // The state advances even when the chosen slot is empty, leaving the patient where
                // they are.
                SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
            }
        }

        /// <summary>
        /// Entered from the seating order and again from the first work-equipment visit; once the
        /// patient stops walking, the employee is sent to their own position.
        /// </summary>
        private void UpdateStatePatientGoingToProcedure()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent walkComponentPatient = patient.GetComponent<WalkComponent>();

            if (!walkComponentPatient.IsBusy())
            {
                Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
                WalkComponent walkComponentEmployee = characterEmployee.GetComponent<WalkComponent>();

                if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    // A hospitalized patient is examined from the right-hand lying position, on
                    // the patient's floor.
                    walkComponentEmployee.SetDestination(patient.GetComponent<BehaviorPatient>().GetLyingInteractionPosition(LyingInteractionPositions.RIGHT),
                        patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                }
                else
                {
                    //Set Sit Destination specific for this ProcedureScript
                    if (GetEquipment(EQUIPMENT).HasTag("campimeter"))
                    {
                        // Mirror of the patient's slot choice: slot 1 for campimeter equipment,
                        // slot 0 otherwise.
                        if (GetEquipment(EQUIPMENT).GetConnectedSlotObject(1) != null)
                        {
                            walkComponentEmployee.GoSit(GetEquipment(EQUIPMENT).GetConnectedSlotObject(1), MovementType.WALKING);
                        }
                    }
                    else
                    {
                        if (GetEquipment(EQUIPMENT).GetConnectedSlotObject(0) != null)
                        {
                            walkComponentEmployee.GoSit(GetEquipment(EQUIPMENT).GetConnectedSlotObject(0), MovementType.WALKING);
                        }
                    }
                }
                SwitchState(STATE_EMPLOYEE_GOING_TO_PROCEDURE);
            }
        }

        /// <summary>
        /// Once the employee arrives, they either use the recorded workstation until interrupted or
        /// loop a standing wait animation.
        /// </summary>
        private void UpdateStateEmployeeGoingToEquipmentToWait()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (!characterEmployee.GetComponent<WalkComponent>().IsBusy())
            {
                if (GetEquipment(MOBILE_WORKSTATION) != null)
                {
                    characterEmployee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
                }
                else
                {
                    characterEmployee.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
                }

                SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
            }
        }

        /// <summary>
        /// Waits for the patient's stretcher to report idle; a doctor using a workstation is
        /// interrupted at that point.
        /// </summary>
        private void UpdateStateEmployeeWaitingForPatient()
        {
            if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
            {
                Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;

                if ((characterEmployee.GetComponent<BehaviorDoctor>() != null) &&
                    (GetEquipment(MOBILE_WORKSTATION) != null))
                {
                    characterEmployee.GetComponent<UseComponent>().Interrupt();
                }

                SwitchState(STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT);
            }
        }

        /// <summary>
        /// With a workstation, waits for the employee's animation to be idle after the interrupt;
        /// without one, waits for the UseComponent to be free, then starts the work-equipment
        /// visit.
        /// </summary>
        private void UpdateStateEmployeeStoppedWaitingForPatient()
        {
            if (GetEquipment(MOBILE_WORKSTATION) != null)
            {
                if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
                {
                    ReserveEquipment();
                }
            }
            else
            {
                if (!m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy())
                {
                    ReserveEquipment();
                }
            }
        }

        /// <summary>
        /// On arrival, faces the equipment's use orientation and plays a non-looping animation, so
        /// the next state can detect its end through IsIdle.
        /// </summary>
        private void UpdateStateEmployeeGoingToWorkEquipment()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (!characterEmployee.GetComponent<WalkComponent>().IsBusy())
            {
                characterEmployee.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(GetEquipmentTypeForPatient()).GetUseOrientation());
                characterEmployee.GetComponent<AnimModelComponent>().PlayAnimation("use_equipment_low", false);
                SwitchState(STATE_EMPLOYEE_USING_WORK_EQUIPMENT);
            }
        }

        /// <summary>
        /// Runs when the use animation has ended. Example: on the first visit
        /// PARAM_PROCEDURE_FINISHED is 0, so the equipment is forced to frame 1 and the patient
        /// phase starts; after the idle animation has set it to 1, frame 0 is forced and the run
        /// moves on to the sink check.
        /// </summary>
        private void UpdateStateEmployeeUsingWorkEquipment()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (characterEmployee.GetComponent<AnimModelComponent>().IsIdle())
            {
                SilenceCharacter(characterEmployee);

                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1f)
                {
                    GetEquipment(GetEquipmentTypeForPatient()).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                    SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
                }
                else
                {
                    GetEquipment(GetEquipmentTypeForPatient()).GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    CheckSink();
                }
            }
        }

        /// <summary>
        /// Once the employee reaches their position, a hospitalized patient gets queued examination
        /// in, idle and out animations, and the order bubble shows the examination's icon for 4
        /// seconds.
        /// </summary>
        private void UpdateStateEmployeeGoingToProcedure()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent walkComponentEmployee = characterEmployee.GetComponent<WalkComponent>();

            if (!walkComponentEmployee.IsBusy())
            {
                AnimModelComponent animModelComponent = characterEmployee.GetComponent<AnimModelComponent>();

                Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();
                BehaviorPatient behaviorComponentPatient = characterPatient.GetComponent<BehaviorPatient>();

                // add custom animations here depending on A: the current room and B: what procedure is running right now
                if (characterPatient.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    animModelComponent.SetDirection(behaviorComponentPatient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));

                    characterEmployee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_in", false, true);
                    characterEmployee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_idle", false, false);
                    characterEmployee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_out", false, false);
                }

                // Clears any earlier bubble before the new order is spoken.
                SilenceCharacter(characterEmployee);
                SpeakCharacter(characterEmployee, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex, 4f);

                SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT);
            }
        }

        /// <summary>
        /// One second after the order, an aggressive patient detours through
        /// STATE_PROCEDURE_DELAYED; others start at once.
        /// </summary>
        private void UpdateStateEmployeeOrderingPatient()
        {
            if (m_stateData.m_timeInState > 1f)
            {
                Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();

                // if it is AGGRESSIVE, it will show an animation, and a bubble for up to 5 sec ( unless that time it is over (when started the procedure), it will keep on in that case )
                PerkComponent perkComponent = characterPatient.GetComponent<PerkComponent>();
                if (perkComponent.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
                {
                    Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;

                    // The employee's order bubble is cleared so only the patient's angry bubble
                    // shows.
                    SilenceCharacter(characterEmployee);
                    SpeakCharacter(characterPatient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1f);

                    SwitchState(STATE_PROCEDURE_DELAYED);
                }
                else
                {
                    SwitchState(STATE_PROCEDURE_STARTED);
                }
            }
        }

        /// <summary>
        /// After 5 seconds the patient's angry bubble is cleared and the procedure starts.
        /// </summary>
        private void UpdateProcedureDelayed()
        {
            if (m_stateData.m_timeInState > 5f)
            {
                Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(characterPatient);
                SwitchState(STATE_PROCEDURE_STARTED);
            }
        }

        /// <summary>
        /// Runs for a single tick: reveals perks if applicable, queues the procedure animations and
        /// moves on to the timed idle-animation state.
        /// </summary>
        private void UpdateProcedureStarted()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();

            //If employee has hidden perk PERK_PEOPLE_PERSON and their is a hidden perk on the patient, reveal it
            if (characterEmployee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") &&
                characterPatient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
            {
                if (characterEmployee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
                {
                    characterEmployee.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                }

                BehaviorPatient behaviorPatient = characterPatient.GetComponent<BehaviorPatient>();
                // Every patient perk is revealed, with the patient's bookmark state passed along.
                characterPatient.GetComponent<PerkComponent>().RevealAllPerks(behaviorPatient.IsBookmarked());
            }

            // The lying setup is chosen for hospitalized patients, the sitting one for the rest;
            // the branch compares the returned setup by equality with AnimationSetupLying.
            AnimationSetup animationSetupNow = CheckAnimationSetup();
            //Patient in on a Bed, make the Employee do the animation
            if (animationSetupNow == m_stateData.GetProcedure().AnimationSetupLying)
            {
                // The in animation is queued first, then the looping idle, which plays until the
                // out animation is queued in UpdateStateProcedureIdleAnimation.
                characterEmployee.GetComponent<AnimModelComponent>().QueueAnimation(animationSetupNow.AnimationNameIn, false, true);
                characterEmployee.GetComponent<AnimModelComponent>().QueueAnimation(animationSetupNow.AnimationNameIdle, true, false);
            }
            //Patient is Sitting, make the Patient do the animation
            else
            {
                // Equipment that only animates by forced frames is forced to frame 1
                if (GetEquipment(EQUIPMENT).m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame)
                {
                    GetEquipment(EQUIPMENT).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                }

                characterPatient.GetComponent<AnimModelComponent>().QueueAnimation(animationSetupNow.AnimationNameIn, false, true);
                characterPatient.GetComponent<AnimModelComponent>().QueueAnimation(animationSetupNow.AnimationNameIdle, true, false);
                // In the sitting case the employee reserves and uses the equipment until
                // interrupted; UpdateStateProcedureIdleAnimation interrupts it when time runs out.
                characterEmployee.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));
                characterEmployee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
        }

        /// <summary>
        /// Plays the optional ouch line after 1 second and ends the procedure once
        /// PARAM_PROCEDURE_TIME has passed.
        /// </summary>
        private void UpdateStateProcedureIdleAnimation()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // Example: at 1.1 s with the flag at 0, the flag becomes 1 and, if the examination's
            // discomfort level cast to int is 3 or more, the patient says ouch; later ticks skip
            // this block.
            if (m_stateData.m_timeInState > 1f && GetParam(PARAM_PATIENT_SAID_OUCH) < 1f)
            {
                SetParam(PARAM_PATIENT_SAID_OUCH, 1f);
                if ((int)m_stateData.m_examination.Entry.DiscomfortLevel > 2)
                {
                    characterPatient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_OUCH");
                }
            }

            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
            {
                // Set before any second work-equipment visit, which reads it to choose the
                // finishing branch.
                SetParam(PARAM_PROCEDURE_FINISHED, 1f);
                AnimationSetup animationSetup = CheckAnimationSetup();

                if (animationSetup == m_stateData.GetProcedure().AnimationSetupLying)
                {
                    characterEmployee.GetComponent<AnimModelComponent>().QueueAnimation(animationSetup.AnimationNameOut, false, true);
                    SwitchState(STATE_PROCEDURE_IDLE_ANIMATION_IN_EMPLOYEE);
                }
                else
                {
                    characterPatient.GetComponent<AnimModelComponent>().QueueAnimation(animationSetup.AnimationNameOut, false, true);
                    // Equipment animated only by forced frames is reset to frame 0, undoing the
                    // frame 1 set in UpdateProcedureStarted.
                    if (GetEquipment(EQUIPMENT).m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame)
                    {
                        GetEquipment(EQUIPMENT).GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    }
                    // Ends the until-interrupted use started in UpdateProcedureStarted, which
                    // frees the UseComponent that UpdateStateProcedureIdle polls.
                    characterEmployee.GetComponent<UseComponent>().Interrupt();
                }

                SwitchState(STATE_PROCEDURE_IDLE);
            }
        }

        /// <summary>
        /// Hospitalized patients return to the work equipment once the employee's out animation has
        /// ended; others go to the sink check once both the employee's use and the patient's out
        /// animation have ended.
        /// </summary>
        private void UpdateStateProcedureIdle()
        {
            Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (characterPatient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                if (characterEmployee.GetComponent<AnimModelComponent>().IsIdle())
                {
                    ReserveEquipment();
                }
            }
            else
            {
                if (!characterEmployee.GetComponent<UseComponent>().IsBusy() && characterPatient.GetComponent<AnimModelComponent>().IsIdle())
                {
                    CheckSink();
                }
            }
        }

        /// <summary>
        /// On arrival at the sink the employee uses it once, and UpdateStateUseSink waits for that
        /// use to end.
        /// </summary>
        private void UpdateStateGoingToSink()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (!characterEmployee.GetComponent<WalkComponent>().IsBusy())
            {
                characterEmployee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_USE_SINK);
            }
        }

        private void UpdateStateUseSink()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (!characterEmployee.GetComponent<UseComponent>().IsBusy())
            {
                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Finishes the run: resets a standing employee's animation, awards skill points, releases
        /// the employee and eases the patient's boredom.
        /// </summary>
        private void UpdateStateProcedureFinished()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;


            if (!m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<WalkComponent>().IsSitting())
            {
                m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
            }

            // Employee gets skill points in stat lab qualification
            if (m_stateData.GetProcedure().RequiredStatLabQualificationRef != null)
            {
                characterEmployee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(new DatabaseEntryRef<GameDBSkill>[] { m_stateData.GetProcedure().RequiredStatLabQualificationRef }, 10);
            }
            else
            {
                characterEmployee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications, 10);
            }

            // Doctors report completion; every other employee gets the override that Activate sent
            // cancelled.
            if (characterEmployee.GetComponent<BehaviorDoctor>() != null)
            {
                SendMessage(characterEmployee, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
            }
            else
            {
                SendMessage(characterEmployee, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
            }
            patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));

            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Routes to the sink visit when the sink slot is filled, otherwise ends the procedure
        /// directly.
        /// </summary>
        private void CheckSink()
        {
            if (GetEquipment(SINK) != null)
            {
                ReserveSink();
            }
            else
            {
                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Shared entry into the work-equipment visit, reached from ChooseDoctorStep,
        /// UpdateStateEmployeeStoppedWaitingForPatient and UpdateStateProcedureIdle; it only walks
        /// the employee there and does not reserve the equipment.
        /// </summary>
        private void ReserveEquipment()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent walkComponentEmployee = characterEmployee.GetComponent<WalkComponent>();

            SilenceCharacter(characterEmployee);
            walkComponentEmployee.SetDestination(GetEquipment(GetEquipmentTypeForPatient()).GetDefaultUsePosition(),
                GetEquipment(GetEquipmentTypeForPatient()).GetFloorIndex(), MovementType.WALKING);
            SwitchState(STATE_EMPLOYEE_GOING_TO_WORK_EQUIPMENT);
        }

        /// <summary>
        /// Returns EQUIPMENT for employees with BehaviorDoctor and EQUIPMENT_HOSPITALIZED for every
        /// other employee.
        /// </summary>
        private int GetEquipmentTypeForPatient()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
            // if we are dealing with a doctor
            if (characterEmployee.GetComponent<BehaviorDoctor>() != null)
            {
                return EQUIPMENT;
            }
            else //it is a labspecialist
            {
                return EQUIPMENT_HOSPITALIZED;
            }
        }

        private void ReserveSink()
        {
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;
            // The sink is reserved before walking so the single use started in
            // UpdateStateGoingToSink has an object to act on.
            characterEmployee.GetComponent<UseComponent>().ReserveObject(GetEquipment(SINK));
            characterEmployee.GetComponent<WalkComponent>().SetDestination(GetEquipment(SINK).GetDefaultUsePosition(),
                GetEquipment(SINK).GetFloorIndex(), MovementType.WALKING);
            SwitchState(STATE_GOING_TO_SINK);
        }

        /// <summary>
        /// Returns the lying setup while the patient is hospitalized and the sitting setup
        /// otherwise; it is re-evaluated on each call.
        /// </summary>
        private AnimationSetup CheckAnimationSetup()
        {
            Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();

            if (characterPatient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                return m_stateData.GetProcedure().AnimationSetupLying;
            }

            return m_stateData.GetProcedure().AnimationSetupSitting;
        }

        /// <summary>
        /// An employee with the comforting perk spares the patient the discomfort modifier and has
        /// the perk revealed if hidden; otherwise the patient's active examination adds its
        /// discomfort modifier to their mood.
        /// </summary>
        private void DiscomfortCheck()
        {
            Entity characterPatient = m_stateData.m_procedureScene.m_patient.GetEntity();
            Entity characterEmployee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (characterEmployee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
            {
                if (characterEmployee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
                {
                    // The bookmark flag passed to the reveal comes from whichever behavior
                    // component the employee has.
                    if (characterEmployee.GetComponent<BehaviorLabSpecialist>() != null)
                        characterEmployee.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", characterEmployee.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked);
                    else
                        characterEmployee.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", characterEmployee.GetComponent<BehaviorDoctor>().m_state.m_bookmarked);
                }
            }
            else
            {
                characterPatient.GetComponent<MoodComponent>()
                    .AddDiscomfortModifier(characterPatient.GetComponent<ProcedureComponent>()
                    .m_state.m_procedureQueue.m_activeExamination.Entry);
            }
        }

        /// <summary>
        /// True only in STATE_IDLE, which is reached after UpdateStateProcedureFinished has run.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
