/*
 * Runs a radiology examination as a per-tick state machine. Activate picks the first state, and
 * ScriptUpdate adds deltaTime to m_timeInState and calls the one UpdateState method for the
 * current state; that method switches state once its walk, use, animation or time condition is
 * met. The run passes through the computer state twice, told apart by PARAM_PROCEDURE_FINISHED.
 * The first pass dresses the patient, slides them into the machine and sends the employee to the
 * viewer. The viewer step sets the flag to 1, so the second pass slides the patient out, redresses
 * them and ends in STATE_IDLE.
 */
using System.Collections.Generic;
using GLib;

namespace Solrelix
{
    public class ProcedureScriptExaminationRadiology : ProcedureScript
    {
        public const string STATE_SEND_CHARACTERS_TO_PLACE = "TEMP_SEND_CHARACTERS_TO_PLACE";
        /// <summary>
        /// STATE_IDLE has no branch in ScriptUpdate, so once it is reached the script only
        /// accumulates time and IsIdle reports true.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
        public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
        public const string STATE_EMPLOYEE_GOING_TO_CABINET = "EMPLOYEE_GOING_TO_CABINET";
        public const string STATE_EMPLOYEE_USING_CABINET = "EMPLOYEE_USING_CABINET";
        public const string STATE_EMPLOYEE_GOING_TO_PATIENT = "EMPLOYEE_GOING_TO_PATIENT";
        public const string STATE_PATIENT_TAKE_CONTRAST = "PATIENT_TAKE_CONTRAST";
        public const string STATE_EMPLOYEE_GOING_TO_PC = "EMPLOYEE_GOING_TO_PC";
        public const string STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";
        public const string STATE_EMPLOYEE_GOING_TO_VIEWER = "EMPLOYEE_GOING_TO_VIEWER";
        public const string STATE_EMPLOYEE_USING_VIEWER = "EMPLOYEE_USING_VIEWER";
        public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
        public const string STATE_PROCEDURE_PREPARATION = "PROCEDURE_PREPARATION";
        public const string STATE_PROCEDURE_OPERATION = "PROCEDURE_OPERATION";
        public const string STATE_PROCEDURE_START = "PROCEDURE_START";
        public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
        public const string STATE_ANIMATION_FINISHED = "ANIMATION_FINISHED";

        /// <summary>
        /// Slot indexes for SetParam and GetParam. PARAM_PROCEDURE_FINISHED is the pass flag that
        /// UpdateStateEmployeeUsingViewer sets to 1. PARAM_EMPLOYEE_SKILL is written only for lab
        /// specialists. PARAM_PROCEDURE_TIME is the wait used by both the operation state and the
        /// start state.
        /// </summary>
        private const int PARAM_PROCEDURE_FINISHED = 0;
        private const int PARAM_EMPLOYEE_SKILL = 1;
        private const int PARAM_PROCEDURE_TIME = 2;

        /// <summary>
        /// Slot indexes for GetEquipment. MEDICINE is checked for null, and its absence skips the
        /// contrast steps. BED and BED_LEGS are the two objects passed to SlideIn, MACHINE is read
        /// for its mri_scan tag, and VIEWER is the station used after the scan.
        /// </summary>
        private const int BED = 0;
        private const int BED_LEGS = 1;
        private const int VIEWER = 2;
        private const int MACHINE = 3;
        private const int MEDICINE = 4;

        /// <summary>
        /// Time is added before dispatch, so a handler's timing check already includes this tick.
        /// At most one handler runs per tick, so a state switched to here is first handled on the
        /// next tick.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_SEND_CHARACTERS_TO_PLACE)
            {
                UpdateStateSendCharactersToPlace();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
            {
                UpdateStateEmployeeWaitingForPatient();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET)
            {
                UpdateStateEmployeeGoingToCabinet();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET)
            {
                UpdateStateEmployeeUsingCabinet();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PATIENT)
            {
                UpdateStateEmployeeGoingToPatient();
            }
            else if (m_stateData.m_state == STATE_PATIENT_TAKE_CONTRAST)
            {
                UpdateStatePatientTakeContrast();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PC)
            {
                UpdateStateEmployeeGoingToPc();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_VIEWER)
            {
                UpdateStateEmployeeGoingToViewer();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_USING_VIEWER)
            {
                UpdateStateEmployeeUsingViewer();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS)
            {
                UpdateStatePatientDress();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_PREPARATION)
            {
                UpdateStateProcedurePreparation();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_OPERATION)
            {
                UpdateStateProcedureOperation();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_START)
            {
                UpdateStateProcedureStart();
            }
            else if (m_stateData.m_state == STATE_ANIMATION_FINISHED)
            {
                UpdateStateAnimationFinished();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
            {
                UpdateStateProcedureFinished();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED)
            {
                UpdateStateProcedureDelayed();
            }
        }

        /// <summary>
        /// Sets up the run: puts the employee under script control, applies the comfort or
        /// discomfort effect once, and computes the procedure time. A hospitalized patient arrives
        /// by stretcher, so the script waits for it. Otherwise the patient is sent to sit on the
        /// bed and the employee to the work chair.
        /// </summary>
        public override void Activate()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patWalker = patient.GetComponent<WalkComponent>();

            // Paired with the cancel message sent in UpdateStateProcedureFinished at the end of
            // the run.
            SendMessage(employee, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            DiscomfortCheck();

            // A skill of 1 is used for employees without a BehaviorLabSpecialist. Only specialists
            // read the required lab qualification's level and store it in PARAM_EMPLOYEE_SKILL.
            float empSkill = 1f;
            if (employee.GetComponent<BehaviorLabSpecialist>() != null)
            {
                empSkill = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredStatLabQualificationRef.Entry);
                SetParam(PARAM_EMPLOYEE_SKILL, empSkill);
            }

            // Computed once here and reused as the wait in both UpdateStateProcedureOperation and
            // UpdateStateProcedureStart, so this one value sets both durations.
            SetParam(PARAM_PROCEDURE_TIME, GetActionTime(employee, 20, empSkill));

            // No sit order is given to a hospitalized patient. The waiting state hands over once
            // the stretcher reports idle.
            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
            }
            else
            {
                patWalker.GoSit(GetEquipment(BED), MovementType.WALKING);

                TileObject emplyeDesk = employee.GetComponent<EmployeeComponent>().GetWorkChair();
                // The sit order is skipped if the employee already sits on the chair, so a seated
                // employee is not made to walk again.
                if (emplyeDesk != null && employee.GetComponent<WalkComponent>().IsSittingOn(emplyeDesk) == false)
                {
                    employee.GetComponent<WalkComponent>().GoSit(emplyeDesk, MovementType.WALKING);
                }
                SwitchState(STATE_SEND_CHARACTERS_TO_PLACE);
            }
        }

        /// <summary>
        /// Waits until neither character is walking. With a medicine cabinet in the equipment set,
        /// the employee reserves it and walks to its use position to fetch contrast. Without one,
        /// the contrast steps are skipped and the employee heads to the computer.
        /// </summary>
        private void UpdateStateSendCharactersToPlace()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent walkerPatient = patient.GetComponent<WalkComponent>();

            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent walkerEmployee = employee.GetComponent<WalkComponent>();
            if (walkerPatient.IsBusy() == false && walkerEmployee.IsBusy() == false)
            {
                // A null MEDICINE slot means no contrast. The else branch repeats Activate's chair
                // order because on the stretcher path the employee was never sent to the chair.
                if (GetEquipment(MEDICINE) != null)
                {
                    employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(MEDICINE));
                    employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(MEDICINE).GetDefaultUsePosition(), GetEquipment(MEDICINE).GetFloorIndex(), MovementType.WALKING);
                    SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
                }
                else
                {
                    TileObject emplyeDesk = employee.GetComponent<EmployeeComponent>().GetWorkChair();
                    if (emplyeDesk != null && employee.GetComponent<WalkComponent>().IsSittingOn(emplyeDesk) == false)
                    {
                        employee.GetComponent<WalkComponent>().GoSit(emplyeDesk, MovementType.WALKING);
                    }
                    SwitchState(STATE_EMPLOYEE_GOING_TO_PC);
                }
            }
        }

        /// <summary>
        /// Entered only for hospitalized patients. It polls the stretcher each tick and joins the
        /// normal placement step once the stretcher is idle.
        /// </summary>
        private void UpdateStateEmployeeWaitingForPatient()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            StretcherComponent stretcher = patientEntity.GetComponent<StretcherComponent>();

            if (stretcher.IsIdle() == true)
            {
                SwitchState(STATE_SEND_CHARACTERS_TO_PLACE);
            }
        }

        /// <summary>
        /// On arrival the employee uses the reserved cabinet once. The next state polls the
        /// UseComponent until that use ends.
        /// </summary>
        private void UpdateStateEmployeeGoingToCabinet()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent walker = employee.GetComponent<WalkComponent>();
            if (walker.IsBusy() == false)
            {
                employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_EMPLOYEE_USING_CABINET);
            }
        }
        /// <summary>
        /// After the cabinet use, the employee walks to the patient's interaction position on the
        /// patient's own floor index.
        /// </summary>
        private void UpdateStateEmployeeUsingCabinet()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            UseComponent userComp = employee.GetComponent<UseComponent>();
            if (userComp.IsBusy() == false)
            {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                WalkComponent walker = employee.GetComponent<WalkComponent>();
                walker.SetDestination(patientEntity.GetComponent<BehaviorPatient>().GetInteractionPosition(),
                    patientEntity.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                SwitchState(STATE_EMPLOYEE_GOING_TO_PATIENT);
            }
        }
        /// <summary>
        /// On arrival the employee faces the direction the patient gives for interaction and queues
        /// the in, idle and out clips of the standing examination. The next state waits for the
        /// animation to go idle.
        /// </summary>
        private void UpdateStateEmployeeGoingToPatient()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent walker = employee.GetComponent<WalkComponent>();
            if (walker.IsBusy() == false)
            {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

                AnimModelComponent anim = employee.GetComponent<AnimModelComponent>();
                BehaviorPatient behavPatient = patientEntity.GetComponent<BehaviorPatient>();
                Direction interactOrientation = behavPatient.GetFacingInteractionOrientation();

                anim.SetDirection(interactOrientation);
                employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_in", false, true);
                employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_idle", false, false);
                employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_out", false, false);
                SwitchState(STATE_PATIENT_TAKE_CONTRAST);
            }
        }

        /// <summary>
        /// Runs once the queued examination clips have finished. Both the chair path and the desk
        /// path lead to the computer state, which waits for the walk to end.
        /// </summary>
        private void UpdateStatePatientTakeContrast()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            TileObject employeeDesk = employee.GetComponent<EmployeeComponent>().GetWorkChair();
            // With no work chair the employee walks to the work desk instead.
            if (employee.GetComponent<AnimModelComponent>().IsIdle())
            {
                if (employeeDesk != null)
                {
                    employee.GetComponent<WalkComponent>().GoSit(employeeDesk, MovementType.WALKING);
                }
                else
                {
                    TileObject workDesk = employee.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
                    if (workDesk != null)
                    {
                        employee.GetComponent<WalkComponent>().SetDestination(workDesk.GetDefaultUsePosition(), workDesk.GetFloorIndex(), MovementType.WALKING);
                    }
                }
                SwitchState(STATE_EMPLOYEE_GOING_TO_PC);
            }
        }

        /// <summary>
        /// Branch point shared by both passes. While the pass flag is below 1 (before the viewer),
        /// perks are checked and the patient is told to change; an aggressive patient shouts first
        /// and is delayed. Once UpdateStateEmployeeUsingViewer has set the flag to 1, the script
        /// goes straight to typing, which leads to the slide-out.
        /// </summary>
        private void UpdateStateEmployeeGoingToPc()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent walker = employee.GetComponent<WalkComponent>();
            if (walker.IsBusy() == false)
            {
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1f)
                {
                    // Clears any bubble the employee still shows before a new one is set below.
                    SilenceCharacter(employee);
                    Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                    CheckPerkModifiers(patientEntity, employee);
                    PerkComponent patientPerks = patientEntity.GetComponent<PerkComponent>();
                    if (patientPerks.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
                    {
                        // A duration of -1 is passed here, unlike the timed order bubble.
                        // UpdateStateProcedureDelayed silences the patient after its 5-second
                        // wait.
                        SpeakCharacter(patientEntity, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1f);
                        SwitchState(STATE_PROCEDURE_DELAYED);
                    }
                    else
                    {
                        // The 3-second bubble matches the 3-second wait in
                        // UpdateStatePatientDress.
                        SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
                        SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
                    }
                }
                else
                {
                    SwitchState(STATE_PROCEDURE_PREPARATION);
                }
            }
        }
        /// <summary>
        /// Shared by both passes and entered after a 3-second order bubble or after the slide-out.
        /// In the first pass the patient takes the procedure's DressLevel and typing starts. In the
        /// second pass it also waits for the slide to go idle, stops any use either character is
        /// still in, applies DressLevelAfter and finishes.
        /// </summary>
        private void UpdateStatePatientDress()
        {
            if (m_stateData.m_timeInState > 3f)
            {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(patientEntity);
                SlideComponent slider = patientEntity.GetComponent<SlideComponent>();

                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1f)
                {
                    patientEntity.GetComponent<AnimModelComponent>().SetClothingLevel(m_stateData.GetProcedure().DressLevel);
                    SwitchState(STATE_PROCEDURE_PREPARATION);

                }
                else
                    if (slider.IsIdle() == true)
                    {
                        Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
                        if (employee.GetComponent<UseComponent>().IsBusy())
                        {
                            employee.GetComponent<UseComponent>().Interrupt();
                        }
                        if (patientEntity.GetComponent<UseComponent>().IsBusy())
                        {
                            patientEntity.GetComponent<UseComponent>().Interrupt();
                        }
                        patientEntity.GetComponent<AnimModelComponent>().SetClothingLevel(m_stateData.GetProcedure().DressLevelAfter);
                        SwitchState(STATE_PROCEDURE_FINISHED);
                    }
            }
        }
        /// <summary>
        /// Completes in a single tick: it queues the seated typing clips, the idle one looping,
        /// starts the typing sound, and hands over to the timed operation state.
        /// </summary>
        private void UpdateStateProcedurePreparation()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            employee.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
            employee.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);
            employee.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_COMPUTER_TYPE", SoundEventCategory.SFX, 1f);
            SwitchState(STATE_PROCEDURE_OPERATION);
        }
        /// <summary>
        /// Waits until m_timeInState exceeds PARAM_PROCEDURE_TIME, then queues the end of the
        /// typing clip. The first pass slides the patient from BED toward BED_LEGS, with different
        /// slide arguments for a machine tagged mri_scan. The second pass slides them out with the
        /// same second argument (4 or 2) and goes to redress.
        /// </summary>
        private void UpdateStateProcedureOperation()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
            {
                Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
                employee.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);

                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                TileObject stretcher = GetEquipment(BED_LEGS);
                TileObject bed = GetEquipment(BED);
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1f)
                {
                    if (GetEquipment(MACHINE).HasTag("mri_scan"))
                        patientEntity.GetComponent<SlideComponent>().SlideIn(bed, stretcher, 1.8f, 4);
                    else
                        patientEntity.GetComponent<SlideComponent>().SlideIn(bed, stretcher, STABILIZATION_DISTANCE, 2);
                    SwitchState(STATE_PROCEDURE_START);
                }
                else
                {
                    // In the second pass the typing idle clip is played again while the patient
                    // slides out.
                    employee.GetComponent<AnimModelComponent>().PlayAnimation("sit_type_idle", true);
                    if (GetEquipment(MACHINE).HasTag("mri_scan"))
                        patientEntity.GetComponent<SlideComponent>().SlideOut(4);
                    else
                        patientEntity.GetComponent<SlideComponent>().SlideOut(2);
                    SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
                }

            }


        }

        /// <summary>
        /// Keeps the patient in the machine until m_timeInState exceeds PARAM_PROCEDURE_TIME, the
        /// same value used for typing. Then the patient is silenced and any employee use is
        /// interrupted.
        /// </summary>
        private void UpdateStateProcedureStart()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
            {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(patientEntity);
                if (employee.GetComponent<UseComponent>().IsBusy())
                {
                    employee.GetComponent<UseComponent>().Interrupt();
                }
                // Needs PERK_PEOPLE_PERSON on the employee and at least one hidden perk on the
                // patient. The employee's own perk is revealed only if it is still hidden, and the
                // patient reveal is passed whether the patient is bookmarked.
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patientEntity.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
                {
                    if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
                    {
                        employee.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                    }
                    patientEntity.GetComponent<PerkComponent>().RevealAllPerks(patientEntity.GetComponent<BehaviorPatient>().IsBookmarked());
                }

                SwitchState(STATE_ANIMATION_FINISHED);
            }
        }
        /// <summary>
        /// Waits until the employee is not in a use and more than 2 seconds have passed. In the
        /// first pass the employee reserves the VIEWER equipment and walks to its use position.
        /// </summary>
        private void UpdateStateAnimationFinished()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (employee.GetComponent<UseComponent>().IsBusy() == false && m_stateData.m_timeInState > 2f)
            {
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1f)
                {
                    Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                    WalkComponent walker = employee.GetComponent<WalkComponent>();

                    // The search covers every radiology_viewer in the patient's room, not just the
                    // VIEWER slot. All of them are set to frame 1 here, and
                    // UpdateStateProcedureFinished sets them back to frame 0.
                    List<TileObject> viewerList = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(patientEntity.GetComponent<WalkComponent>()), new string[1] { "radiology_viewer" }, AccessRights.PATIENT_PROCEDURE);
                    foreach(TileObject viewer in viewerList)
                        viewer.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                    employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(VIEWER));
                    walker.SetDestination(GetEquipment(VIEWER).GetDefaultUsePosition(), GetEquipment(VIEWER).GetFloorIndex(), MovementType.WALKING);
                    SwitchState(STATE_EMPLOYEE_GOING_TO_VIEWER);
                }
                else
                {
                    SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
                }
            }
        }

        /// <summary>
        /// On arrival the employee uses the viewer once. The next state polls until that use ends.
        /// </summary>
        public void UpdateStateEmployeeGoingToViewer()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent walker = employee.GetComponent<WalkComponent>();
            if (walker.IsBusy() == false)
            {
                employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_EMPLOYEE_USING_VIEWER);
            }
        }

        /// <summary>
        /// Sets the pass flag to 1 once the viewer use ends, which sends the following computer,
        /// operation and dress states down their second-pass branches. The employee goes back to
        /// the chair or walks to the work desk. With neither, an error is logged and the state
        /// still switches.
        /// </summary>
        public void UpdateStateEmployeeUsingViewer()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (employee.GetComponent<UseComponent>().IsBusy() == false)
            {
                SetParam(PARAM_PROCEDURE_FINISHED, 1f);
                TileObject emplyeDesk = employee.GetComponent<EmployeeComponent>().GetWorkChair();
                if (emplyeDesk != null)
                {
                    employee.GetComponent<WalkComponent>().GoSit(emplyeDesk, MovementType.WALKING);
                }
                else
                {
                    TileObject workDesk = employee.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
                    if (workDesk == null)
                    {
                        employee.LogError("Radiology employee with no workspace is running script!");
                    }
                    else
                    {
                        employee.GetComponent<WalkComponent>().SetDestination(workDesk.GetDefaultUsePosition(), workDesk.GetFloorIndex(), MovementType.WALKING);
                    }
                }

                SwitchState(STATE_EMPLOYEE_GOING_TO_PC);
            }
        }

        /// <summary>
        /// Handled in one tick because STATE_IDLE has no handler. It grants 10 skill points toward
        /// the required lab qualification and sends the patient a boredom reduction of 10. It also
        /// resets the room's viewers to frame 0, ends the employee override and goes idle.
        /// </summary>
        private void UpdateStateProcedureFinished()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            employee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(new DatabaseEntryRef<GameDBSkill>[] { m_stateData.GetProcedure().RequiredStatLabQualificationRef }, 10);
            patientEntity.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));
            List<TileObject> viewerList = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(patientEntity.GetComponent<WalkComponent>()), new string[1] { "radiology_viewer" }, AccessRights.PATIENT_PROCEDURE);
            foreach (TileObject viewer in viewerList)
                viewer.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            SendMessage(employee, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Entered only for an aggressive patient. Once m_timeInState exceeds 5, the angry bubble
        /// is cleared and the employee gives the same dress order as the normal path, joining it.
        /// </summary>
        private void UpdateStateProcedureDelayed()
        {
            if (m_stateData.m_timeInState > 5)
            {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
                SilenceCharacter(patientEntity);
                SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
                SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
            }
        }

        /// <summary>
        /// Called once from Activate. An employee with PERK_COMFORTING spares the patient the
        /// discomfort modifier, and a still-hidden comforting perk is revealed. The reveal flag is
        /// true only for a lab specialist whose state is bookmarked. Otherwise the patient's mood
        /// gets a discomfort modifier for the active examination.
        /// </summary>
        private void DiscomfortCheck()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

            if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
            {
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
                {
                    employee.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING",
                        employee.GetComponent<BehaviorLabSpecialist>() != null && employee.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked);
                }
            }
            else
            {
                patientEntity.GetComponent<MoodComponent>().AddDiscomfortModifier(patientEntity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry);
            }
        }

        /// <summary>
        /// True only after UpdateStateProcedureFinished has switched to STATE_IDLE.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
