/*
 * Runs a reception interview as a loop of nurse and patient turns. Activate turns the two
 * characters toward each other, puts the nurse under script control and opens with a question.
 * ScriptUpdate then alternates turns by m_timeInState. Each patient turn unhides at most one
 * hidden symptom the patient complains about and refreshes the possible diagnoses. Each nurse turn
 * either asks again or, when no unknown complained-about symptoms remain, releases the nurse, sets
 * the patient's priority, marks reception done and schedules the interview examination.
 */
using GLib;

namespace Solrelix
{
    public class ProcedureScriptExaminationReception : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string STATE_NURSE_TALKING = "NURSE_TALKING";
        public const string STATE_PATIENT_TALKING = "PATIENT_TALKING";

        /// <summary>
        /// Base turn length in seconds. The patient's turn always lasts the full value, while the
        /// nurse's turn is shortened by skill.
        /// </summary>
        private const float QUESTION_TIME = 2f;

        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_NURSE_TALKING)
            {
                UpdateStateNurseTalking();
            }
            else if (m_stateData.m_state == STATE_PATIENT_TALKING)
            {
                UpdateStatePatientTalking();
            }
        }

        public override void Activate()
        {
            Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

            SwitchState(STATE_NURSE_TALKING);

            // The patient faces the orientation the nurse computes toward the patient, and the
            // nurse takes its own orientation toward the patient.
            patientEntity.GetComponent<AnimModelComponent>().SetDirection(nurse.GetComponent<BehaviorNurse>().GetInteractionOrientation(patientEntity));
            nurse.GetComponent<AnimModelComponent>().SetDirection(nurse.GetComponent<BehaviorNurse>().GetInteractionOrientationSelf(patientEntity));

            nurse.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            nurse.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1f);
            nurse.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");

            patientEntity.GetComponent<SpeechComponent>().HideBubble();
            patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.UpdatePossibleDiagnoses(patientEntity);
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        private void UpdateStateNurseTalking()
        {
            float skill = m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_RECEPTIONIST");
            BehaviorPatient behavPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
            // The nurse's turn lasts QUESTION_TIME minus 0.2 per receptionist skill level. For
            // example, skill 3 gives 2 - 0.6 = 1.4 seconds. Skill is read again on every tick.
            if (m_stateData.m_timeInState > QUESTION_TIME - 0.2f * skill)
            {
                Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                if (nurse.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
                {
                    if (nurse.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
                    {
                        nurse.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                    }
                    patient.GetComponent<PerkComponent>().RevealAllPerks(patient.GetComponent<BehaviorPatient>().IsBookmarked());
                }
                // With no unknown complained-about symptoms left, the script ends: the priority
                // comes from the worst known hazard, and the patient is queued for EXM_INTERVIEW.
                if (behavPatient.m_state.m_medicalCondition.GetNumberOfUnknownComplainedAboutSymptoms() == 0)
                {
                    SwitchState(STATE_IDLE);
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));

                    BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
                    patientBehavior.m_state.m_priority = patientBehavior.GetWorstKnownHazard();
                    patientBehavior.m_state.m_finishedAtReception = true;
                    patientBehavior.ScheduleExamination(Database.Instance.GetEntry<GameDBExamination>("EXM_INTERVIEW"));
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_RECEPTIONIST", 20);
                }
                else
                {
                    // Otherwise the patient answers with a bubble and dialogue while the nurse's
                    // question bubble is hidden.
                    SwitchState(STATE_PATIENT_TALKING);
                    m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_ANSWER", -1f);
                    patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_STATEMENT");
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                }
            }
        }
        /// <summary>
        /// Once m_timeInState exceeds 2 seconds, unhides one symptom, refreshes the diagnoses and
        /// hands the turn back. The nurse's bubble previews the result: an exclamation when nothing
        /// unknown remains, so the next nurse turn ends the script, and otherwise another question.
        /// </summary>
        private void UpdateStatePatientTalking()
        {
            if (m_stateData.m_timeInState > QUESTION_TIME)
            {
                TryToResolveASymptom();
                BehaviorPatient behavPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
                SwitchState(STATE_NURSE_TALKING);
                behavPatient.m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_stateData.m_procedureScene.m_patient.GetEntity());
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                if (behavPatient.m_state.m_medicalCondition.GetNumberOfUnknownComplainedAboutSymptoms() == 0)
                {
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_EXCLAMATION", -1f);
                }
                else
                {
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1f);
                }                
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
            }
        }

        /// <summary>
        /// Scans the spawned symptoms in index order and unhides the first one that is hidden and
        /// that the patient knows about and complains of, then returns true. Returns false when
        /// none match. At most one symptom changes per call.
        /// </summary>
        public bool TryToResolveASymptom()
        {
            BehaviorPatient behavPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
            for (int i = 0; i < behavPatient.m_state.m_medicalCondition.GetSpawnedSymptomCount(); i++)
            {
                Symptom current = behavPatient.m_state.m_medicalCondition.m_symptoms[i];
                if (current.m_hidden && current.m_patientKnowsAndComplains)
                {
                    behavPatient.m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
                    return true;
                }
            }
            return false;
        }
    }
}
