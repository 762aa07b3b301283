/*
 * Runs a stabilization by a single employee at the patient's bed as a string-keyed state machine
 * that ScriptUpdate advances each frame. Activate takes over the scene's employee character,
 * derives the duration from general medicine skill, binds the patient's bed and sends the employee
 * to its chest position on side 0. The waiting state sets up the arrival pose and starts the
 * treatment once the patient is BeingStabilized. When the timer runs out, the patient gets the
 * respirator animation and is monitored. The finished state waits for the employee's animation to
 * go idle, then awards skill points and clears the patient's ICU stabilization flags.
 */
using GLib;

namespace Solrelix
{
    public class ProcedureScriptTreatmentStabilizationICU : ProcedureScript
    {
        // States
        public const string STATE_IDLE = "IDLE";
        public const string STATE_START_STABILIZATION = "START_STABILIZATION";
        public const string STATE_WAIT_FOR_CHARACTERS = "WAIT_FOR_CHARACTERS";
        public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

        // Params
        // PARAM_DOCTOR_CHECK
        private const int PARAM_DOCTOR_CHECK = 1;
        private const int PARAM_EMPLOYEE_SKILL = 2;
        private const int PARAM_PROCEDURE_TIME = 3;


        // Equipment
        private const int BED = 0;
        private const int VENTILATOR = 1;

        public ProcedureScriptTreatmentStabilizationICU()
        {
        }

        /// <summary>
        /// Frame time is added before dispatch, so it counts toward the procedure timer.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_WAIT_FOR_CHARACTERS)
                UpdateStateWaitForCharacters();
            else if (m_stateData.m_state == STATE_START_STABILIZATION)
                UpdateStateStartStabilization();
            else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
                UpdateStateProcedureFinished();
        }

        public override void Activate()
        {
            // The employee character is the only staff member involved and is re-read from the
            // scene in every state.
            Entity employeeEnt = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patientEnt = m_stateData.m_procedureScene.m_patient.GetEntity();

            SendMessage(employeeEnt, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            float skill = employeeEnt.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_GENERAL_MEDICINE");
            SetParam(PARAM_EMPLOYEE_SKILL, skill);
            SetParam(PARAM_PROCEDURE_TIME, GetActionTime(employeeEnt, 20, skill));

            BehaviorPatient bp = patientEnt.GetComponent<BehaviorPatient>();
            // The bed is read from the patient's hospitalization state, so a bed must be assigned
            // before activation.
            m_stateData.m_procedureScene.m_equipment[BED] = patientEnt.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
            TileObject bedObj = GetEquipment(BED);

            // Runs to the chest position on bed side 0 and reserves that access tile for this
            // script.
            employeeEnt.GetComponent<WalkComponent>().SetDestination(bedObj.GetAccessPosition(0, STABILIZATION_DISTANCE, STABILIZATION_OFFSET_CHEST),
                GetEquipment(BED).GetFloorIndex(), MovementType.RUNNING);

            MapScriptInterface.Instance.ReserveTile(bedObj.GetAccessTile(0), this, bedObj.GetFloorIndex());

            SwitchState(STATE_WAIT_FOR_CHARACTERS);
        }

        private void UpdateStateWaitForCharacters()
        {
            Entity employeeEnt = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalk = employeeEnt.GetComponent<WalkComponent>();
            Entity patientEnt = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent hosp = patientEnt.GetComponent<HospitalizationComponent>();

            // On arrival the employee faces bed side 0 and loops stand_wait.
            if (!employeeWalk.IsBusy() && GetParam(PARAM_DOCTOR_CHECK) < 1.0f)
            {
                SetParam(PARAM_DOCTOR_CHECK, 1.0f);
                AnimModelComponent amDoc = employeeEnt.GetComponent<AnimModelComponent>();

                TileObject bedObj = GetEquipment(BED);
                employeeEnt.GetComponent<AnimModelComponent>().SetDirection(bedObj.GetAccessOrientation(bedObj.GetAccessTile(0)));

                amDoc.PlayAnimation("stand_wait", true);
            }


            // Starts only when the employee has stopped walking and the patient is
            // BeingStabilized. The facing comes from the patient's COLLAPSED_LEFT lying
            // orientation rather than from the bed side.
            if (!employeeWalk.IsBusy() && hosp.m_state.m_hospitalizationState == HospitalizationState.BeingStabilized)
            {
                AnimModelComponent amDoc = employeeEnt.GetComponent<AnimModelComponent>();

                var direction = patientEnt.GetComponent<BehaviorPatient>().GetLyingInteractionOrientation(LyingInteractionPositions.COLLAPSED_LEFT);
                amDoc.SetDirection(direction);
                amDoc.QueueAnimation("stand_treatment_in", false, true);
                amDoc.QueueAnimation("stand_treatment_idle", true, false);

                SwitchState(STATE_START_STABILIZATION);
            }
        }

        private void UpdateStateStartStabilization()
        {
            // Fires when m_timeInState is strictly greater than the procedure time. The state
            // switches on the same frame the outro is queued, without waiting for it to play.
            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
            {
                Entity employeeEnt = m_stateData.m_procedureScene.EmployeeCharacter;

                AnimModelComponent amDoc = employeeEnt.GetComponent<AnimModelComponent>();
                amDoc.QueueAnimation("stand_treatment_out", false, true);

                Entity patientEnt = m_stateData.m_procedureScene.m_patient.GetEntity();
                patientEnt.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_respirator", true);

                patientEnt.GetComponent<HospitalizationComponent>().GetMonitored();

                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Polled until the animation component is idle, so the rewards and release happen only
        /// after the queued outro has finished.
        /// </summary>
        private void UpdateStateProcedureFinished()
        {
            Entity doctorEnt = m_stateData.m_procedureScene.EmployeeCharacter;
            AnimModelComponent amDoc = doctorEnt.GetComponent<AnimModelComponent>();

            if (amDoc.IsIdle())
            {
                // The employee gains 10 points in critical care if they have that specialization,
                // otherwise 10 toward their main qualification.
                if (doctorEnt.GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_CRITICAL_CARE"))
                {
                    doctorEnt.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_CRITICAL_CARE", 10);
                }
                else
                {
                    doctorEnt.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(10);
                }

                SendMessage(doctorEnt, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));

                Entity patientEnt = m_stateData.m_procedureScene.m_patient.GetEntity();
                // Clearing these flags marks the ICU stabilization as done and stops the patient
                // waiting for the player.
                patientEnt.GetComponent<HospitalizationComponent>().m_state.m_icuStabilization = false;
                patientEnt.GetComponent<BehaviorPatient>().m_state.m_waitingForPlayer = false;
                SwitchState(STATE_IDLE);
            }
        }

        /// <summary>
        /// Returns true only in IDLE, after the finished state has run.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
