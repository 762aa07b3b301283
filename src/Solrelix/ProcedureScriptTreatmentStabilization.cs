/*
 * Runs a doctor-and-nurse stabilization procedure at a patient's hospital bed as a string-keyed
 * state machine that ScriptUpdate advances each frame. Activate takes over both staff, derives the
 * procedure duration from the doctor's general medicine skill, binds the patient's bed and the
 * closest anesthetic machine in the room as equipment, and sends the doctor to the machine and the
 * nurse to the bed. The later states wait until both have arrived and the patient is
 * BeingStabilized, move the doctor to the bed, run the timed treatment and wait for the outro
 * animations. The finished state then hands out skill points, leaves the nurse watching the
 * patient and frees the bed tiles. Int-keyed params and equipment slots hold the values that the
 * states share.
 */
using GLib;

namespace Solrelix
{
    public class ProcedureScriptTreatmentStabilization : ProcedureScript
    {
        // States
        public const string STATE_IDLE = "IDLE";
        public const string STATE_WAIT_FOR_CHARACTERS = "WAIT_FOR_CHARACTERS";
        public const string STATE_GOING_TO_TABLE = "GOING_TO_TABLE";
        public const string STATE_START_STABILIZATION = "START_STABILIZATION";
        public const string STATE_STABILIZATION_END = "INTUBATION_END";
        public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

        // Params
        // PARAM_DOCTOR_CHECK
        // PARAM_NURSE_CHECK
        private const int PARAM_DOCTOR_CHECK = 1;
        private const int PARAM_NURSE_CHECK = 2;
        /// <summary>
        /// The skill is stored at activation, and the procedure time is computed from it at the
        /// same moment.
        /// </summary>
        private const int PARAM_EMPLOYEE_SKILL = 3;
        private const int PARAM_PROCEDURE_TIME = 4;


        // Equipment
        private const int MACHINE = 0;
        private const int BED = 1;

        public ProcedureScriptTreatmentStabilization()
        {
        }

        /// <summary>
        /// Frame time is added before dispatch, so the current frame counts toward the procedure
        /// timer.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_WAIT_FOR_CHARACTERS)
                UpdateStateWaitForCharacters();
            else if (m_stateData.m_state == STATE_GOING_TO_TABLE)
                    UpdateStateGoingToTable();
            else if (m_stateData.m_state == STATE_START_STABILIZATION)
                UpdateStateStartStabilization();
            else if (m_stateData.m_state == STATE_STABILIZATION_END)
                UpdateStateStabilizationEnd();
            else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
                UpdateStateProcedureFinished();
        }

        /// <summary>
        /// Must run before ScriptUpdate does any work, since it fills the equipment slots and
        /// params that every later state reads and it sets the first state.
        /// </summary>
        public override void Activate()
        {
            Entity doctorEnt = GetDoctor(0);
            Entity nurseEnt = m_stateData.m_procedureScene.Nurse.GetEntity();

            SendMessage(doctorEnt, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            SendMessage(nurseEnt, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            // The duration comes from GetActionTime with base value 20 and this skill level; how
            // the skill scales it is decided inside GetActionTime.
            float skill = doctorEnt.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_GENERAL_MEDICINE");
            SetParam(PARAM_EMPLOYEE_SKILL, skill);
            SetParam(PARAM_PROCEDURE_TIME, GetActionTime(doctorEnt, 20, skill));

            // The bed is read from the patient's hospitalization state, so the patient must
            // already have a bed assigned when the script activates.
            m_stateData.m_procedureScene.m_equipment[BED] = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
            TileObject bedObj = GetEquipment(BED);

            // Searches from the bed's default use tile, within the procedure room only, for the
            // closest object tagged anesthetic_machine; the result may be null.
            TileObject aneWall = MapScriptInterface.Instance.FindClosestObjectWithTags(bedObj.GetDefaultUseTile(),
                m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "anesthetic_machine" });


            m_stateData.m_procedureScene.m_equipment[MACHINE] = aneWall;
            // With a machine, the doctor runs to its access tile 1. Without one, the doctor goes
            // straight to the chest position on bed side 1.
            if (aneWall != null)
            {
                m_stateData.m_procedureScene.m_equipment[MACHINE] = aneWall;
                doctorEnt.GetComponent<WalkComponent>().SetDestination(aneWall.GetAccessTile(1), aneWall.GetFloorIndex(), MovementType.RUNNING);
            }
            else
            {
                doctorEnt.GetComponent<WalkComponent>().SetDestination(GetEquipment(BED).GetAccessPosition(1,
                    STABILIZATION_DISTANCE, STABILIZATION_OFFSET_CHEST), GetEquipment(BED).GetFloorIndex(), MovementType.RUNNING);
            }

            // The nurse takes bed side 0, opposite the doctor's side 1.
            nurseEnt.GetComponent<WalkComponent>().SetDestination(bedObj.GetAccessPosition(0, STABILIZATION_DISTANCE, STABILIZATION_OFFSET_CHEST),
               bedObj.GetFloorIndex(), MovementType.RUNNING);

            // Only side 0 is reserved here. Side 1 is reserved when the doctor moves to the bed,
            // and both are freed in the finished state.
            MapScriptInterface.Instance.ReserveTile(bedObj.GetAccessTile(0), this, bedObj.GetFloorIndex());

            SwitchState(STATE_WAIT_FOR_CHARACTERS);
        }

        /// <summary>
        /// Polled each frame; the arrival steps and the transition are checked independently, so
        /// all of them can happen on the same frame.
        /// </summary>
        private void UpdateStateWaitForCharacters()
        {
            Entity doctorEnt = GetDoctor(0);
            WalkComponent doctorWalk = doctorEnt.GetComponent<WalkComponent>();
            Entity nurseEnt = m_stateData.m_procedureScene.Nurse.GetEntity();
            WalkComponent nurseWalk = nurseEnt.GetComponent<WalkComponent>();
            Entity patientEnt = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent hosp = patientEnt.GetComponent<HospitalizationComponent>();

            // On arrival the doctor faces the machine's access tile 1, or bed side 1 when there is
            // no machine, and loops stand_wait.
            if (!doctorWalk.IsBusy() && GetParam(PARAM_DOCTOR_CHECK) < 1.0f)
            {
                SetParam(PARAM_DOCTOR_CHECK, 1.0f);
                AnimModelComponent amDoc = doctorEnt.GetComponent<AnimModelComponent>();
                if (GetEquipment(MACHINE) != null)
                    doctorEnt.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(MACHINE).GetAccessOrientation(GetEquipment(MACHINE).GetAccessTile(1)));
                else
                    doctorEnt.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(BED).GetAccessOrientation(GetEquipment(BED).GetAccessTile(1)));
                amDoc.PlayAnimation("stand_wait", true);
            }

            if (!nurseWalk.IsBusy() && GetParam(PARAM_NURSE_CHECK) < 1.0f)
            {
                SetParam(PARAM_NURSE_CHECK, 1.0f);

                AnimModelComponent amNurse = nurseEnt.GetComponent<AnimModelComponent>();
                TileObject bedObj = GetEquipment(BED);

                nurseEnt.GetComponent<AnimModelComponent>().SetDirection(bedObj.GetAccessOrientation(bedObj.GetAccessTile(0)));
                amNurse.PlayAnimation("stand_wait", true);
            }

            // The script moves on only when both characters have stopped walking and the patient
            // is BeingStabilized; until then they keep waiting even after arriving. The doctor
            // then runs to the chest position on bed side 1, and the nurse plays the treatment
            // intro followed by a looping idle.
            if (!doctorWalk.IsBusy() && !nurseWalk.IsBusy() && hosp.m_state.m_hospitalizationState == HospitalizationState.BeingStabilized)
            {
                TileObject bedObj = GetEquipment(BED);
                doctorEnt.GetComponent<WalkComponent>().SetDestination(bedObj.GetAccessPosition(1, STABILIZATION_DISTANCE, STABILIZATION_OFFSET_CHEST),
                      bedObj.GetFloorIndex(), MovementType.RUNNING);
                MapScriptInterface.Instance.ReserveTile(bedObj.GetAccessTile(1), this, bedObj.GetFloorIndex());

                AnimModelComponent amNurse = nurseEnt.GetComponent<AnimModelComponent>();
                amNurse.QueueAnimation("stand_treatment_in", false, true);
                amNurse.QueueAnimation("stand_treatment_idle", true, false);

                SwitchState(STATE_GOING_TO_TABLE);
            }
        }

        /// <summary>
        /// Runs once the doctor stops walking at the bed.
        /// </summary>
        private void UpdateStateGoingToTable()
        {
            Entity doctorEnt = GetDoctor(0);
            WalkComponent doctorWalk = doctorEnt.GetComponent<WalkComponent>();


            if (!doctorWalk.IsBusy())
            {
                // The machine frame is forced only when a machine was found.
                if (GetEquipment(MACHINE) != null)
                    GetEquipment(MACHINE).GetComponent<AnimatedObjectComponent>().ForceFrame(1);



                Entity patientEnt = m_stateData.m_procedureScene.m_patient.GetEntity();
                HospitalizationComponent hosp = patientEnt.GetComponent<HospitalizationComponent>();
                // The patient is put under monitoring when the doctor reaches the bed, before the
                // timed treatment starts.
                hosp.GetMonitored();


                AnimModelComponent amDoc = doctorEnt.GetComponent<AnimModelComponent>();
                TileObject bedObj = GetEquipment(BED);
                doctorEnt.GetComponent<AnimModelComponent>().SetDirection(bedObj.GetAccessOrientation(bedObj.GetAccessTile(1)));

                amDoc.QueueAnimation("stand_treatment_in", false, true);
                amDoc.QueueAnimation("stand_treatment_idle", true, false);

                SwitchState(STATE_START_STABILIZATION);
            }
        }

        /// <summary>
        /// Fires when m_timeInState exceeds the procedure time. The test is strictly greater, so
        /// with a procedure time of 15 and m_timeInState at exactly 15.0 it fails and passes on the
        /// next frame that adds time.
        /// </summary>
        private void UpdateStateStartStabilization()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
            {
                Entity doctorEnt = GetDoctor(0);
                Entity nurseEnt = m_stateData.m_procedureScene.Nurse.GetEntity();
                AnimModelComponent amDoc = doctorEnt.GetComponent<AnimModelComponent>();
                AnimModelComponent amNurse = nurseEnt.GetComponent<AnimModelComponent>();
                amDoc.QueueAnimation("stand_treatment_out", false, true);
                amNurse.QueueAnimation("stand_treatment_out", false, true);
                SwitchState(STATE_STABILIZATION_END);
            }
        }

        /// <summary>
        /// Waits until both animation components report idle, so the outro animations finish before
        /// rewards are handed out.
        /// </summary>
        private void UpdateStateStabilizationEnd()
        {
            Entity doctorEnt = GetDoctor(0);
            Entity nurseEnt = m_stateData.m_procedureScene.Nurse.GetEntity();

            AnimModelComponent amDoc = doctorEnt.GetComponent<AnimModelComponent>();
            AnimModelComponent amNurse = nurseEnt.GetComponent<AnimModelComponent>();

            if (amDoc.IsIdle() && amNurse.IsIdle())
                SwitchState(STATE_PROCEDURE_FINISHED);
        }

        /// <summary>
        /// Runs a single time, because it ends by switching to IDLE, which has no handler.
        /// </summary>
        private void UpdateStateProcedureFinished()
        {
            Entity patientEnt = m_stateData.m_procedureScene.m_patient.GetEntity();
            patientEnt.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_oxygen", true);


            Entity doctorEnt = GetDoctor(0);
            Entity nurseEnt = m_stateData.m_procedureScene.Nurse.GetEntity();

            // The doctor gains 10 points in acute medicine if they have that specialization,
            // otherwise 10 toward their main qualification; the nurse always gets 10 toward the
            // main qualification.
            if (doctorEnt.GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_ACUTE_MEDICINE"))
            {
                doctorEnt.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ACUTE_MEDICINE", 10);
            }
            else
            {
                doctorEnt.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(10);
            }

            nurseEnt.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(10);



            // The doctor is released, while the nurse is told to stay with the patient, who
            // records that nurse as m_watchingNurse.
            SendMessage(doctorEnt, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
            SendMessage(nurseEnt, new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));

            patientEnt.GetComponent<BehaviorPatient>().m_state.m_watchingNurse = nurseEnt;
            patientEnt.GetComponent<BehaviorPatient>().m_state.m_waitingForPlayer = false;
            patientEnt.GetComponent<HospitalizationComponent>().m_state.m_traumaStabilization = false;

            // Frees both bed access tiles reserved earlier, side 0 in Activate and side 1 when the
            // doctor moved to the bed.
            TileObject bedObj = GetEquipment(BED);
            MapScriptInterface.Instance.FreeTile(bedObj.GetAccessTile(0), bedObj.GetFloorIndex());
            MapScriptInterface.Instance.FreeTile(bedObj.GetAccessTile(1), bedObj.GetFloorIndex());

            SwitchState(STATE_IDLE);
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
