/*
 * Runs one examination between a staff member and a patient as a per-frame state machine. Activate
 * chooses the procedure room, stores a skill-based procedure time and issues the first walk or
 * order, and ScriptUpdate then calls the handler for the current state string. Each handler waits
 * on a walk, a use, an animation or m_timeInState, then calls SwitchState: positioning, dressing,
 * the timed animation, a second equipment use, an optional biohazard bin, lab procedure, sink and
 * consultation, ending in STATE_IDLE. Equipment slots and SetParam values carry state between
 * handlers, and PARAM_PROCEDURE_FINISHED tells shared handlers which side of the examination they
 * are on.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
    public class ProcedureScriptExaminationGeneralEquipment : ProcedureScript
    {
        /// <summary>
        /// This class never switches to this state. Like STATE_STARTED, it has no branch in
        /// ScriptUpdate, so a script left in either state does nothing per frame.
        /// </summary>
        public const string STATE_DELAY = "DELAY";

        /// <summary>
        /// The resting state, set at the end of UpdateStateProcedureFinished. IsIdle reports true
        /// only here, and ScriptUpdate runs no handler in it.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        public const string STATE_STARTED = "STARTED";
        public const string STATE_EMPLOYEE_ORDERING_PATIENT_SIT = "EMPLOYEE_ORDERING_PATIENT_SIT";
        public const string STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";
        public const string STATE_EMPLOYEE_GOING_TO_PROCEDURE = "EMPLOYEE_GOING_TO_PROCEDURE";
        public const string STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT = "EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT";
        public const string STATE_EMPLOYEE_GOING_TO_CABINET = "EMPLOYEE_GOING_TO_CABINET";
        public const string STATE_EMPLOYEE_USING_CABINET = "EMPLOYEE_USING_CABINET";
        public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
        public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
        public const string STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";
        public const string STATE_EMPLOYEE_ORDERING_PATIENT = "EMPLOYEE_ORDERING_PATIENT";
        public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
        public const string STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";
        public const string STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";
        public const string STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";
        public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
        public const string STATE_PROCEDURE_CONSULTATION = "PROCEDURE_CONSULTATION";
        public const string STATE_GOING_TO_SINK = "GOING_TO_SINK";
        public const string STATE_USE_SINK = "USE_SINK";
        public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

        /// <summary>
        /// Indices into the float store used by GetParam and SetParam. The three flags count as set
        /// once they reach 1.0. PARAM_PROCEDURE_TIME is compared against m_timeInState, and
        /// PARAM_EMPLOYEE_SKILL is only written in this class.
        /// </summary>
        private const int PARAM_PROCEDURE_FINISHED = 0;
        private const int PARAM_EMPLOYEE_SKILL = 1;
        private const int PARAM_PROCEDURE_TIME = 2;
        private const int PARAM_EQUIPMENT_RETURNED = 3;
        private const int PARAM_PATIENT_SAID_OUCH = 4;

        /// <summary>
        /// Slot indices into the scene's equipment, read by GetEquipment. BED is what the patient
        /// sits or lies on. EQUIPMENT is what the handlers call the cabinet, used by the employee
        /// before and after the examination. SINK is optional. MOBILE_WORKSTATION is written
        /// directly into m_procedureScene.m_equipment by Activate.
        /// </summary>
        private const int BED = 0;
        private const int EQUIPMENT = 1;
        private const int SINK = 2;
        private const int MOBILE_WORKSTATION = 3;

        // Update is called once per frame
        public override void ScriptUpdate(float deltaTime)
        {
            // Time is added before dispatch, so every timeout check sees this frame's delta: the
            // 1, 2, 3 and 5 second waits and the procedure time.
            m_stateData.m_timeInState += deltaTime;

            // Exactly one handler runs per frame, chosen by string comparison. STATE_IDLE,
            // STATE_DELAY and STATE_STARTED have no branch, so nothing runs in them.
            if (m_stateData.m_state == STATE_PROCEDURE_STARTED)
            {
                UpdateProcedureStarted();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_SIT)
            {
                UpdateStateEmployeeOrderingPatientSit();
            }

            else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED)
            {
                // While delayed, SetExaminationOrientation runs every frame. It turns the employee
                // toward the patient, reissues stand_idle, and lets ProcedureDelayed return to
                // STATE_PROCEDURE_STARTED after 5 seconds.
                SetExaminationOrientation();
            }

            else if (m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE)
            {
                UpdateStatePatientGoingToProcedure();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT)
            {
                UpdateStateEmployeeGoingToEquipmentToWait();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET)
            {
                UpdateStateEmployeeGoingToCabinet();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET)
            {
                UpdateStateEmployeeUsingCabinet();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
            {
                UpdateStateEmployeeWaitingForPatient();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT)
            {
                UpdateStateEmployeeStoppedWaitingForPatient();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PROCEDURE)
            {
                UpdateStateEmployeeGoingToProcedure();
            }

            else if (m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS)
            {
                UpdateStatePatientDress();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT)
            {
                UpdateStateEmployeeOrderingPatient();
            }

            else if (m_stateData.m_state == STATE_PROCEDURE_IDLE)
            {
                UpdateStateProcedureIdle();
            }

            else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION_IN)
            {
                UpdateStateProcedureIdleAnimationIn();
            }

            else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION)
            {
                UpdateStateProcedureIdleAnimation();
            }

            else if (m_stateData.m_state == STATE_PROCEDURE_CONSULTATION)
            {
                UpdateStateConsultation();
            }

            else if (m_stateData.m_state == STATE_GOING_TO_SINK)
            {
                UpdateStateGoingToSink();
            }

            else if (m_stateData.m_state == STATE_USE_SINK)
            {
                UpdateStateUseSink();
            }

            else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
            {
                UpdateStateProcedureFinished();
            }
        }

        public override void Activate()
        {
            // Look for the room that holds the examination equipment and compare it with the employee's work room
            Room currentRoom = MapScriptInterface.Instance.GetRoomAt(GetEquipment(0).m_state.m_position, GetEquipment(0).GetFloorIndex());
            Room workRoom = MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlacePosition, m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex);
            if (currentRoom != workRoom && workRoom.m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
            {
                UnityEngine.Debug.LogWarning("Wrong room, wrong object!");
            }

            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // Ambulatory patients are examined in the employee's home room, hospitalized ones in
            // the bed's room. The chosen room records this script as its current procedure owner.
            // If that room is null, m_room is left as it was.
            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() == false)
            {
                Room employeeHomeRoom = employee.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                if (employeeHomeRoom != null)
                {
                    m_stateData.m_procedureScene.m_room = employeeHomeRoom;
                    employeeHomeRoom.m_roomPersistentData.m_currentProcedureOwner = this;
                }
            }
            else
            {
                if (currentRoom != null)
                {
                    m_stateData.m_procedureScene.m_room = currentRoom;
                    currentRoom.m_roomPersistentData.m_currentProcedureOwner = this;
                }
            }

            // A doctor arriving in any state other than Idle, FinishedProcedure or
            // GoingToWorkPlace only causes an error log. The override message below is sent
            // regardless.
            if (employee.GetComponent<BehaviorDoctor>() != null && employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle &&
                employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure &&
                employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace)
            {
                employee.LogError("Doctor is in a wrong state: " + employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState);
            }

            // This message is paired at the end of the procedure with DOCTOR_FINISHED_PROCEDURE
            // for doctors, or CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT for any other employee.
            SendMessage(employee, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            // Check & Apply Discomfort Modifiers
            DiscomfortCheck();

            // Read doctor's skill to calculate speed factor
            float skillLevel = 1.0f;
            // skillLevel stays 1.0 for an employee with neither behavior, and PARAM_EMPLOYEE_SKILL
            // is then not written. An employee with both behaviors would end up with the lab
            // specialist's skill, because that block runs second.
            if (employee.GetComponent<BehaviorDoctor>() != null)
            {
                skillLevel = m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications);
                SetParam(PARAM_EMPLOYEE_SKILL, skillLevel);
            }

            // Read specialists's skill to calculate speed factor
            if (employee.GetComponent<BehaviorLabSpecialist>() != null)
            {
                skillLevel = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredStatLabQualificationRef.Entry);
                SetParam(PARAM_EMPLOYEE_SKILL, skillLevel);
            }

            // 20 is the base action time passed to GetActionTime together with the skill just
            // read. The result is how long UpdateStateProcedureIdleAnimation loops the examination
            // idle animation.
            SetParam(PARAM_PROCEDURE_TIME, GetActionTime(employee, 20, skillLevel));

            WalkComponent walkComponent = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>();
            TileObject equipment = GetEquipment(BED);

            // IF specialist, the patient is sent to the bed directly. ELSE the employee orders the patient to sit on the equipment (bed)
            if (employee.GetComponent<BehaviorLabSpecialist>() != null)
            {
                if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() == false)
                {
                    walkComponent.GoSit(GetEquipment(BED), MovementType.WALKING);
                    SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
                }
                else
                {
                    SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
                }
            }
            else if (equipment != null && walkComponent.IsSittingOn(equipment) == false && patient.GetComponent<HospitalizationComponent>().IsHospitalized() == false)
            {
                SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED");
                // The order bubble stays up for the 2 seconds that
                // UpdateStateEmployeeOrderingPatientSit waits before the patient moves.
                SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_SIT);
            }
            else if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                Room employeeCurrentRoom = MapScriptInterface.Instance.GetRoomAt(employee.GetComponent<WalkComponent>().GetCurrentTile(), employee.GetComponent<WalkComponent>().GetFloorIndex());
                Room patientCurrentRoom = m_stateData.m_procedureScene.m_room.GetEntity();

                // The procedure room compared here was set above; for a hospitalized patient it is
                // the bed's room.
                if (employeeCurrentRoom != patientCurrentRoom)
                {
                    // nurse works in another room than the patient => find free mobile_workstation first
                    TileObject mobileWorkstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null, walkComponent.GetCurrentTile(), patientCurrentRoom, "mobile_workstation", AccessRights.STAFF);

                    // The employee reserves and walks to the closest free mobile workstation in
                    // the patient's room, or falls back to the examination equipment.
                    // UpdateStateEmployeeGoingToEquipmentToWait later checks the
                    // MOBILE_WORKSTATION slot to tell which one was chosen.
                    if (mobileWorkstation != null)
                    {
                        // mobile workstation free
                        m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = mobileWorkstation;
                        employee.GetComponent<WalkComponent>().SetDestination(mobileWorkstation.GetDefaultUsePosition(), mobileWorkstation.GetFloorIndex(), MovementType.WALKING);
                        employee.GetComponent<UseComponent>().ReserveObject(mobileWorkstation);
                    }
                    else
                    {
                        // no free workstation, continue to patient
                        employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(), GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
                        employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));
                    }

                    SwitchState(STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT);
                }
                else
                {
                    // The employee is already in the patient's room, so waiting is skipped and the
                    // employee heads for the equipment.
                    ReserveCabinet();
                }
            }
            else
            {
                ReserveCabinet();
            }
        }

        /// <summary>
        /// Polls until the patient's walk ends. For a lab specialist the patient is then turned to
        /// the bed's stretcher orientation, moved onto its transport_point part and laid down.
        /// Other staff leave the patient seated. Both routes then send the employee to the
        /// equipment.
        /// </summary>
        private void UpdateStatePatientGoingToProcedure()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();

            if (patientWalkComponent.IsBusy() == false)
            {
                // IF specialist, the patient lies down on the equipment (bed)
                Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
                if (employee.GetComponent<BehaviorLabSpecialist>() != null)
                {
                    patient.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(BED).GetDefaultStretcherOrientation());
                    patient.GetComponent<WalkComponent>().MoveTo(GetEquipment(BED).GetPartWithTag("transport_point"), true);
                    patient.GetComponent<WalkComponent>().LieDown();
                }
                ReserveCabinet();
            }
        }

        /// <summary>
        /// On arrival, a reserved workstation is used until interrupted; without one, stand_wait
        /// loops. Either way the employee then waits for the patient in
        /// STATE_EMPLOYEE_WAITING_FOR_PATIENT.
        /// </summary>
        private void UpdateStateEmployeeGoingToEquipmentToWait()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (employee.GetComponent<WalkComponent>().IsBusy() == false)
            {
                if (GetEquipment(MOBILE_WORKSTATION) != null)
                {
                    // activate until interrupted
                    employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
                }
                else
                {
                    // no workstation, just stand near patient
                    employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
                }
                SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
            }
        }

        /// <summary>
        /// Shared by the use before the examination, the use after it and the biohazard bin, since
        /// each reserves its target and switches here. Arrival activates a single use, and
        /// UpdateStateEmployeeUsingCabinet interprets the result.
        /// </summary>
        private void UpdateStateEmployeeGoingToCabinet()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (employee.GetComponent<WalkComponent>().IsBusy() == false)
            {
                employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_EMPLOYEE_USING_CABINET);
            }
        }

        /// <summary>
        /// Polls the patient's StretcherComponent each frame until it reports idle. A
        /// non-specialist with a workstation then interrupts the open-ended use, while a lab
        /// specialist keeps using it.
        /// </summary>
        private void UpdateStateEmployeeWaitingForPatient()
        {
            // Wait until patient is idle
            if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
            {
                Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

                // Interrupt mobile workstation use but not for specialists who stays during the procedure and wait the results
                if (GetEquipment(MOBILE_WORKSTATION) != null && employee.GetComponent<BehaviorLabSpecialist>() == null)
                {
                    employee.GetComponent<UseComponent>().Interrupt();
                }

                SwitchState(STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT);
            }
        }

        /// <summary>
        /// Before going to the equipment, waits for the workstation use to end or, without a
        /// workstation, for the employee's animation to go idle. A lab specialist who was not
        /// interrupted stays here until that use ends by itself.
        /// </summary>
        private void UpdateStateEmployeeStoppedWaitingForPatient()
        {
            if (GetEquipment(MOBILE_WORKSTATION) != null)
            {
                // wait for workstation interrupt/finish
                if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy() == false)
                {
                    ReserveCabinet();
                }
            }
            else
            {
                // no workstation, just wait for idle animation
                if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle() == true)
                {
                    ReserveCabinet();
                }
            }
        }

        /// <summary>
        /// After the order bubble from Activate has shown for more than 2.0 of m_timeInState, the
        /// patient walks to sit on the bed.
        /// </summary>
        private void UpdateStateEmployeeOrderingPatientSit()
        {
            if (m_stateData.m_timeInState > 2.0f)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();
                patientWalkComponent.GoSit(GetEquipment(BED), MovementType.WALKING);
                SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
            }
        }

        /// <summary>
        /// Decides what the finished use meant. Before the examination (PARAM_PROCEDURE_FINISHED
        /// below 1.0) the employee walks to the patient. After it, the employee may first take
        /// waste to a biohazard bin, then files any lab procedure and moves on to the sink or the
        /// end step.
        /// </summary>
        private void UpdateStateEmployeeUsingCabinet()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (employee.GetComponent<UseComponent>().IsBusy() == false)
            {
                SilenceCharacter(employee);
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1.0f) // Procedure not finished
                {
                    // Equipment flagged AnimationOnlyForceFrame is held on frame 1 during the
                    // examination and reset to frame 0 afterwards. Heart monitoring is the
                    // exception and stays on frame 1.
                    if (GetEquipment(EQUIPMENT).m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame == true)
                    {
                        GetEquipment(EQUIPMENT).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                    }

                    WalkComponent walkComponent = employee.GetComponent<WalkComponent>();
                    BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();

                    // Hospitalized or lying patients are approached at the lying position picked
                    // by LyingInteractionPositionsCheck, seated patients face to face.
                    // UpdateStateEmployeeGoingToProcedure repeats this test to choose the matching
                    // orientation.
                    if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() == true || patient.GetComponent<WalkComponent>().m_state.m_lying == true)
                    {
                        walkComponent.SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositionsCheck()), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                    }
                    else
                    {
                        walkComponent.SetDestination(behaviorPatient.GetFacingInteractionPosition(), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                    }

                    SwitchState(STATE_EMPLOYEE_GOING_TO_PROCEDURE);
                }
                else // Procedure finished
                {
                    if (GetEquipment(EQUIPMENT).m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame == true && m_stateData.m_examination != Database.Instance.GetEntry<GameDBExamination>("EXM_HEART_MONITORING"))
                    {
                        GetEquipment(EQUIPMENT).GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    }

                    WalkComponent walkComponent = employee.GetComponent<WalkComponent>();

                    Vector2i start = walkComponent.GetCurrentTile();

                    // Check Biohazard
                    TileObject closestBiohazard = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, this, start, MapScriptInterface.Instance.GetRoomAt(walkComponent), "biohazard_trash", AccessRights.STAFF);

                    // Runs at most once. The flag is set before walking to the bin, so when the
                    // bin use ends and this handler runs again, control falls to the else branch.
                    // Example: a biohazard procedure with a free bin goes equipment use, bin walk,
                    // bin use, then lab procedure and sink. With no free bin in the employee's
                    // room, this step is skipped.
                    if (m_stateData.GetProcedure().Biohazard == true && closestBiohazard != null && GetParam(PARAM_EQUIPMENT_RETURNED) < 1.0f)
                    {
                        SetParam(PARAM_EQUIPMENT_RETURNED, 1.0f);
                        // Speechbubble BIOHAZARD
                        SpeakCharacter(employee, null, "BUBBLE_BIOHAZARD");
                        walkComponent.SetDestination(closestBiohazard.GetDefaultUsePosition(), closestBiohazard.GetFloorIndex(), MovementType.WALKING);
                        employee.GetComponent<UseComponent>().ReserveObject(closestBiohazard);
                        SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
                    }
                    // Create LabProcedure Instance And Continue Either To CheckSink Or To End Step
                    else
                    {
                        // Only examinations with a lab testing reference create a LabProcedure. It
                        // is built from the patient, the examination entry and the equipment, and
                        // registered with the patient's BehaviorPatient.
                        if (m_stateData.m_examination.Entry.LabTestingExaminationRef != null)
                        {
                            LabProcedure labProcedure = LabProcedureManager.Instance.AddLabProcedure(m_stateData.m_procedureScene.m_patient.GetEntity(), m_stateData.m_examination.Entry, GetEquipment(EQUIPMENT));
                            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().AddLabProcedure(labProcedure);
                        }
                        CheckSink();
                    }
                }
            }
        }

        /// <summary>
        /// Once the employee reaches the patient, stand_idle plays and the employee turns to the
        /// patient. Then the employee either asks for a clothing change or orders the examination,
        /// using the examination's icon as the bubble.
        /// </summary>
        private void UpdateStateEmployeeGoingToProcedure()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent walkComponent = employee.GetComponent<WalkComponent>();

            if (walkComponent.IsBusy() == false)
            {
                AnimModelComponent employeeAnimModelComponent = employee.GetComponent<AnimModelComponent>();
                
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

                // Set animation for examination.
                employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

                if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() == true || patient.GetComponent<WalkComponent>().m_state.m_lying == true)
                {
                    employeeAnimModelComponent.SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositionsCheck()));
                }
                else
                {
                    employeeAnimModelComponent.SetDirection(behaviorPatient.GetFacingInteractionOrientation());
                }

                // Check if patient must be dressed
                if (patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel)
                {
                    SilenceCharacter(patient);
                    SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f);
                    SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
                }
                else
                {
                    SilenceCharacter(employee);
                    SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex);

                    SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT);
                }
            }
        }

        /// <summary>
        /// Used on both sides of the examination, with the side read from PARAM_PROCEDURE_FINISHED.
        /// Before it, the procedure's DressLevel is applied and the examination ordered. After it,
        /// DressLevelAfter is applied and the employee goes back to the equipment. The 3-second
        /// wait matches the 3.0 passed with the dress bubble.
        /// </summary>
        private void UpdateStatePatientDress()
        {
            if (m_stateData.m_timeInState > 3.0f)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(patient);

                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1.0f)
                {
                    // Patient dressed, doctor orders to uncover
                    Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
                    SilenceCharacter(employee);
                    SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex);

                    patient.GetComponent<AnimModelComponent>().SetClothingLevel(m_stateData.GetProcedure().DressLevel);
                    SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT);
                }
                else
                {
                    patient.GetComponent<AnimModelComponent>().SetClothingLevel(m_stateData.GetProcedure().DressLevelAfter);
                    ReserveCabinet();
                }
            }
        }

        private void UpdateStateEmployeeOrderingPatient()
        {
            // After 1 second, an aggressive patient delays the procedure via
            // STATE_PROCEDURE_DELAYED. The check is made only here, so the retry after the
            // 5-second delay starts the procedure without asking again.
            if (m_stateData.m_timeInState > 1.0f)
            {
                // Check patient perks (Aggressive), an aggressive patient delays the procedure
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                PerkComponent perkComponent = patient.GetComponent<PerkComponent>();

                if (perkComponent.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
                {
                    SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE");
                    SwitchState(STATE_PROCEDURE_DELAYED);
                }
                else
                {
                    SwitchState(STATE_PROCEDURE_STARTED);
                }
            }
        }

        /// <summary>
        /// Runs for a single frame on each entry, including each retry after a delay, so
        /// CheckPerkModifiers is applied again every time. It then starts the in-animation, or the
        /// out-animation directly when the setup has no in-animation.
        /// </summary>
        private void UpdateProcedureStarted()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // Check & Apply Modifiers (Fear/Phobia/Morale)
            CheckPerkModifiers(patient, employee);

            AnimModelComponent employeeAnimModelComponent = employee.GetComponent<AnimModelComponent>();
            BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

            // Special case for "people person" perk: doctor talks to patient and some hidden perks are revealed
            if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
            {
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
                {
                    employee.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                }
                patient.GetComponent<PerkComponent>().RevealAllPerks(behaviorPatient.IsBookmarked());
            }

            AnimationSetup animationSetup = CheckAnimationSetup();

            // Without an in-animation, the looping idle phase and its PARAM_PROCEDURE_TIME are
            // skipped, so the examination lasts only as long as the out-animation.
            if (animationSetup.AnimationNameIn != null)
            {
                // IdleAnimationIn exists, play it first.
                employeeAnimModelComponent.PlayAnimation(animationSetup.AnimationNameIn, false);
                SwitchState(STATE_PROCEDURE_IDLE_ANIMATION_IN);
            }
            else
            {
                // No IdleAnimationIn, play Idle-Out
                employeeAnimModelComponent.PlayAnimation(animationSetup.AnimationNameOut, false);
                SwitchState(STATE_PROCEDURE_IDLE);
            }
        }

        /// <summary>
        /// Waits for the out-animation to finish, then marks the examination done. The blood draw
        /// statistic is counted at this point, and only for player-controlled patients.
        /// </summary>
        private void UpdateStateProcedureIdle()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (employee.GetComponent<AnimModelComponent>().IsIdle() == true)
            {
                // Do the stat update for bloodtest here, so only succesful bloodtests are counted
                if (m_stateData.m_examination == Database.Instance.GetEntry<GameDBExamination>("EXM_BLOOD_TEST_SAMPLING") &&
                    m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_controlMode == PatientControlMode.PlayerControl)
                {
                    PlayerStatistics.Instance.IncrementStatistic("STAT_EXM_BLOOD_DRAW", 1);
                }

                //set examination to finished
                SilenceCharacter(employee);
                SetParam(PARAM_PROCEDURE_FINISHED, 1.0f);

                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

                // Any dress level other than NONE sends the patient through
                // UpdateStatePatientDress again. With the finished flag now set, that handler
                // applies DressLevelAfter. Otherwise the employee returns to the equipment
                // directly.
                if (patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != DressLevel.NONE)
                {
                    SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f);
                    SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
                }
                else
                {
                    ReserveCabinet();
                }

            }
        }

        /// <summary>
        /// When the in-animation, played without looping, finishes, the setup is read again and its
        /// idle animation loops until the procedure time runs out.
        /// </summary>
        private void UpdateStateProcedureIdleAnimationIn()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            AnimModelComponent employeeAnimModelComponent = employee.GetComponent<AnimModelComponent>();

            if (employeeAnimModelComponent.IsIdle())
            {
                AnimationSetup animationSetup = CheckAnimationSetup();
                employeeAnimModelComponent.PlayAnimation(animationSetup.AnimationNameIdle, true);
                SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
            }
        }

        private void UpdateStateProcedureIdleAnimation()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // Plays one patient reaction after 1 second, guarded by PARAM_PATIENT_SAID_OUCH so it
            // is not repeated. The oral cavity inspection gets DIALOGUE_PATIENT_AAA, discomfort
            // above Low gets DIALOGUE_PATIENT_OUCH, and anything else gets nothing, though the
            // flag is set either way.
            if (m_stateData.m_timeInState > 1.0f && GetParam(PARAM_PATIENT_SAID_OUCH) < 1.0f)
            {
                SetParam(PARAM_PATIENT_SAID_OUCH, 1.0f);

                if (m_stateData.m_examination.Entry.DatabaseID.ToString() == "EXM_ORAL_CAVITY_INSPECTION")
                {
                    patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_AAA");
                }
                else if (m_stateData.m_examination.Entry.DiscomfortLevel > SymptomHazard.Low)
                {
                    patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_OUCH");
                }
            }

            // The examination lasts until m_timeInState exceeds PARAM_PROCEDURE_TIME from
            // Activate. The out-animation then plays, and UpdateStateProcedureIdle waits for it to
            // end.
            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
            {
                AnimationSetup animationSetup = CheckAnimationSetup();

                AnimModelComponent employeeAnimModelComponent = employee.GetComponent<AnimModelComponent>();
                employeeAnimModelComponent.PlayAnimation(animationSetup.AnimationNameOut, false);

                SwitchState(STATE_PROCEDURE_IDLE);
            }
        }

        /// <summary>
        /// Works like the walk to the equipment: arrival activates a single use of the reserved
        /// sink, and UpdateStateUseSink goes on to CheckEndStep when that use ends.
        /// </summary>
        private void UpdateStateGoingToSink()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (employee.GetComponent<WalkComponent>().IsBusy() == false)
            {
                employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_USE_SINK);
            }
        }

        private void UpdateStateUseSink()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (employee.GetComponent<UseComponent>().IsBusy() == false)
            {
                CheckEndStep();
            }
        }

        /// <summary>
        /// Entered after CheckEndStep starts the phone consultation animation. When it ends, the
        /// employee returns to stand_idle and the procedure finishes.
        /// </summary>
        private void UpdateStateConsultation()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            AnimModelComponent employeeAnimModelComponent = employee.GetComponent<AnimModelComponent>();

            if (employeeAnimModelComponent.IsIdle())
            {
                employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Runs for one frame. It restores full clothing, releases the employee with the message
        /// matching their role, reduces patient boredom by 10, awards 10 skill points and returns
        /// to STATE_IDLE.
        /// </summary>
        private void UpdateStateProcedureFinished()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            patient.GetComponent<AnimModelComponent>().SetClothingLevel(DressLevel.FULL);

            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

            // Send message to the doctor (or lab specialist) so it knows he's back on duty
            // Extra notification for doctors only for refresh the department overview
            if (employee.GetComponent<BehaviorDoctor>() != null)
            {
                SendMessage(employee, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
            }
            else
            {
                SendMessage(employee, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
            }

            // Reduce the patient's boredom
            patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10.0f));

            // Increment stat for employee's skill
            if (m_stateData.GetProcedure().RequiredStatLabQualificationRef != null)
            {
                employee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(new DatabaseEntryRef<GameDBSkill>[] { m_stateData.GetProcedure().RequiredStatLabQualificationRef }, 10);
            }
            else
            {
                employee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications, 10);
            }

            // back to default state
            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Shared route to the equipment: silences the employee, walks to and reserves
        /// GetEquipment(EQUIPMENT), then hands over to UpdateStateEmployeeGoingToCabinet. Whether
        /// the use that follows is before or after the examination is read later from
        /// PARAM_PROCEDURE_FINISHED.
        /// </summary>
        private void ReserveCabinet()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalkComponent = employee.GetComponent<WalkComponent>();

            SilenceCharacter(employee);

            employeeWalkComponent.SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(), GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
            employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));
            SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
        }

        /// <summary>
        /// Reserves the sink, sends the employee walking to it and switches to STATE_GOING_TO_SINK.
        /// CheckSink calls this only when the SINK slot is filled.
        /// </summary>
        private void ReserveSink()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

            employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(SINK));
            employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(SINK).GetDefaultUsePosition(), GetEquipment(SINK).GetFloorIndex(), MovementType.WALKING);

            SwitchState(STATE_GOING_TO_SINK);
        }

        /// <summary>
        /// Runs every frame of STATE_PROCEDURE_DELAYED. Orientation here depends only on
        /// hospitalization, while the arrival handler also looks at m_lying. The 5-second timer
        /// itself is checked in ProcedureDelayed.
        /// </summary>
        private void SetExaminationOrientation()
        {
            // Face the patient and wait; after a small delay the procedure starts again.

            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            AnimModelComponent employeeAnimModelComponent = employee.GetComponent<AnimModelComponent>();
            BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() == true)
            {
                employeeAnimModelComponent.SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositionsCheck()));
            }
            else
            {
                employeeAnimModelComponent.SetDirection(behaviorPatient.GetFacingInteractionOrientation());
            }

            // Set animation for examination.
            employeeAnimModelComponent.PlayAnimation("stand_idle", true);
            
            ProcedureDelayed();
        }

        private void ProcedureDelayed()
        {
            // Try in 5 seconds
            if (m_stateData.m_timeInState > 5.0f)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                // Clears the patient's angry bubble from UpdateStateEmployeeOrderingPatient before
                // the procedure restarts.
                SilenceCharacter(patient);
                SwitchState(STATE_PROCEDURE_STARTED);
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the lying setup is returned when it exists and
        /// the patient is hospitalized, or whenever there is no sitting setup. Otherwise the
        /// sitting setup is returned. Example: a non-hospitalized patient on a procedure with only
        /// a lying setup gets the lying setup.
        /// </summary>
        private AnimationSetup CheckAnimationSetup()
        {
            // If patient is hospitalized there must a lying animationsetup, otherwise use the sitting animationsetup
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            if (m_stateData.GetProcedure().AnimationSetupLying != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized() == true ||
                m_stateData.GetProcedure().AnimationSetupSitting == null)
            {
                return m_stateData.GetProcedure().AnimationSetupLying;
            }

            return m_stateData.GetProcedure().AnimationSetupSitting;
        }

        private void CheckSink()
        {
            // use sink if it exists
            if (GetEquipment(SINK) != null)
            {
                ReserveSink();
            }
            else
            {
                CheckEndStep();
            }
        }

        private void CheckEndStep()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

            // Check if the doctor has an Ambiguous result and the need more consultation step
            if (employee.GetComponent<BehaviorDoctor>() != null && employee.GetComponent<BehaviorDoctor>().m_state.m_nextDiagnosticApproach == DiagnosticApproach.AMBIGUOUS)
            {
                SpeakCharacter(employee, "DIALOGUE_STAFF_QUESTION", "BUBBLE_QUESTION", 3.0f);
                employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_consult_on_phone", false);
                SwitchState(STATE_PROCEDURE_CONSULTATION);
            }
            else
            {
                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Order matters: staff_use_close_left wins over staff_use_close_right, both tags win over
        /// the procedure's BottomProcedure flag, and RIGHT is the default. Example: equipment
        /// carrying both tags yields LEFT.
        /// </summary>
        private LyingInteractionPositions LyingInteractionPositionsCheck()
        {
            if (GetEquipment(EQUIPMENT).HasTag("staff_use_close_left"))
            {
                return LyingInteractionPositions.LEFT;
            }

            if (GetEquipment(EQUIPMENT).HasTag("staff_use_close_right"))
            {
                return LyingInteractionPositions.RIGHT;
            }

            if (m_stateData.GetProcedure().BottomProcedure == true)
            {
                return LyingInteractionPositions.RIGHT_BOTTOM;
            }
            return LyingInteractionPositions.RIGHT;
        }

        /// <summary>
        /// Called once from Activate. A comforting employee spares the patient the discomfort
        /// modifier, and the perk is revealed if hidden, using the main character's bookmark state.
        /// Otherwise the modifier comes from the active examination in the patient's procedure
        /// queue, not from m_stateData.
        /// </summary>
        private void DiscomfortCheck()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            
            if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
            {
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
                {
                    employee.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", MainCharacterBookmarked());
                }
            }
            else
            {
                // Apply Discomfort & Invasiveness modifier
                patient.GetComponent<MoodComponent>().AddDiscomfortModifier(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry);
            }
        }

        /// <summary>
        /// True when the scene's main character is a bookmarked doctor or a bookmarked lab
        /// specialist. Any other character, including one with neither behavior, gives false.
        /// </summary>
        private bool MainCharacterBookmarked()
        {
            Entity player = m_stateData.m_procedureScene.MainCharacter;

            if (player.GetComponent<BehaviorDoctor>() != null && player.GetComponent<BehaviorDoctor>().m_state.m_bookmarked == true)
            {
                return true;
            }

            if (player.GetComponent<BehaviorLabSpecialist>() != null && player.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only STATE_IDLE counts as idle. Every other state counts as busy, including the ones
        /// ScriptUpdate does not handle.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
