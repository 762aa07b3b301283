/*
 * Runs a nurse's quick reception interview with a patient as a timed state machine, advanced by
 * ScriptUpdate on each frame. Activate takes the nurse away from its own behavior, then either
 * starts questioning at once or waits until the nurse reaches its workplace. The states then run
 * in a fixed order: nurse talking, patient talking, nurse deciding, idle. Each step waits on the
 * time spent in the current state. While the patient answers, the hazardous symptoms it complains
 * about are unhidden and counted, its priority is set, and an interview examination is scheduled.
 */
namespace Solrelix
{
	public class ProcedureScriptExaminationReceptionFast : ProcedureScript
	{
		public const string STATE_IDLE = "IDLE";
		public const string NURSE_GOING_TO_WORKSPACE = "NURSE_GOING_TO_WORKSPACE";
		public const string STATE_NURSE_TALKING = "NURSE_TALKING";
		public const string STATE_PATIENT_TALKING = "PATIENT_TALKING";
		public const string STATE_NURSE_DECIDING = "NURSE_DECIDING";
		private const float QUESTION_TIME = 2f;
		/// <summary>
		/// Parameter slot for the nurse's question time, which StartTalking sets from QUESTION_TIME
		/// and the nurse's efficiency.
		/// </summary>
		private const int PARAM_QUESTION_TIME = 0;

		/// <summary>
		/// Parameter slot for the count returned by ResolveComplainedAboutHazardousSymptoms.
		/// </summary>
		public const int PARAM_SYMPTOMS_UNCOVERED = 1;

		public override void ScriptUpdate(float deltaTime)
		{
			// Every timeout below compares against this running time. IDLE has no branch, so a
			// finished script only keeps counting.
			m_stateData.m_timeInState += deltaTime;

			if (m_stateData.m_state == NURSE_GOING_TO_WORKSPACE)
			{
				UpdateStateNurseGoingToWorkspace();
			}
			else if (m_stateData.m_state == STATE_NURSE_TALKING)
			{
				UpdateStateNurseTalking();
			}
			else if (m_stateData.m_state == STATE_PATIENT_TALKING)
			{
				UpdateStatePatientTalking();
			}
			else if (m_stateData.m_state == STATE_NURSE_DECIDING)
			{
				UpdateStateNurseDeciding();
			}
		}

		public override void Activate()
		{
			// This must come before anything else, so that the nurse's normal behavior stops
			// steering it. UpdateStateNurseDeciding sends the matching cancel message.
			m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			if (m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().IsAtWorkplace(m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>()))
			{
				StartTalking();
			}
			else
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				// The patient turns to the interaction spot and idles there while the nurse walks
				// over.
				patient.GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().GetInteractionOrientation(m_stateData.m_procedureScene.m_patient.GetEntity()));
				patient.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				SwitchState(NURSE_GOING_TO_WORKSPACE);
			}
		}

		private void StartTalking()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// Higher efficiency shortens the question. For example, efficiency 2 gives 1 second
			// and efficiency 0.5 gives 4 seconds.
			SetParam(PARAM_QUESTION_TIME, QUESTION_TIME / m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().m_state.m_efficiency);
			patient.GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().GetInteractionOrientation(m_stateData.m_procedureScene.m_patient.GetEntity()));
			m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().GetInteractionOrientationSelf(m_stateData.m_procedureScene.m_patient.GetEntity()));
			m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1);
			m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
			patient.GetComponent<SpeechComponent>().HideBubble();

			BehaviorPatient tmp = patient.GetComponent<BehaviorPatient>();
			tmp.m_state.m_medicalCondition.UpdatePossibleDiagnoses(patient);

			SwitchState(STATE_NURSE_TALKING);
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

		private void UpdateStateNurseGoingToWorkspace()
		{
			// This is polled each frame until the nurse arrives, and the questioning then starts
			// from here.
			if (m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().IsAtWorkplace(m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>()))
			{
				StartTalking();
			}
			else if (m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState != NurseState.GoingToWorkplace)
			{
				// If the nurse is neither at its workplace nor heading there, it is sent again so
				// the wait can end.
				m_stateData.m_procedureScene.Nurse.GetEntity().LogWarning("Not at workplace, not going to workplace");
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().GoToWorkplace();
			}
		}

		private void UpdateStateNurseTalking()
		{
			// With the receptionist skill, the level shortens the wait. Without it, -5 lengthens
			// the wait by a full second. For example, a question time of 2 and skill level 3 give
			// a threshold of 2 - 0.6 = 1.4 seconds. With no skill, the threshold is 2 + 1 = 3
			// seconds.
			float skillModifier = 
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().HasSkill("SKILL_NURSE_SPEC_RECEPTIONIST") ? 
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_RECEPTIONIST") : -5f;

			if (m_stateData.m_timeInState > GetParam(PARAM_QUESTION_TIME) - 0.2f * skillModifier)
			{
				GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				// Perks are revealed only when the nurse has the people-person perk and the
				// patient still has hidden perks. The nurse's own perk is revealed first if it was
				// hidden.
				if (nurse.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
				{
					if (nurse.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
					{
						nurse.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
					}
					BehaviorPatient patientCharacter = patient.GetComponent<BehaviorPatient>();
					patient.GetComponent<PerkComponent>().RevealAllPerks(patientCharacter.IsBookmarked());
				}

				SwitchState(STATE_PATIENT_TALKING);
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_ANSWER", -1);
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_STATEMENT");
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().HideBubble();
				// Each completed question gives the nurse 5 receptionist skill points.
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_RECEPTIONIST", 5);
			}
		}

		private void UpdateStatePatientTalking()
		{
			// The patient's answer uses the fixed QUESTION_TIME, which the nurse's efficiency does
			// not scale.
			if (m_stateData.m_timeInState > QUESTION_TIME)
			{
				// This runs before the priority and diagnosis updates, so those read the patient's
				// condition after these symptoms are unhidden.
				SetParam(PARAM_SYMPTOMS_UNCOVERED, ResolveComplainedAboutHazardousSymptoms());

				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				BehaviorPatient behavior = patient.GetComponent<BehaviorPatient>();
				behavior.m_state.m_priority = behavior.GetWorstKnownHazard();
				behavior.m_state.m_finishedAtReception = true;

				behavior.ScheduleExamination(Database.Instance.GetEntry<GameDBExamination>("EXM_INTERVIEW"));

				BehaviorPatient tmp = patient.GetComponent<BehaviorPatient>();
				tmp.m_state.m_medicalCondition.UpdatePossibleDiagnoses(patient);

				patient.GetComponent<SpeechComponent>().HideBubble();

				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_EXCLAMATION", -1);
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
				SwitchState(STATE_NURSE_DECIDING);
			}
		}

		private void UpdateStateNurseDeciding()
		{
			// The nurse decides for the same efficiency-scaled time it spent asking.
			if (m_stateData.m_timeInState > GetParam(PARAM_QUESTION_TIME))
			{
				// This returns the nurse to its own behavior. The script then sits in IDLE, which
				// IsIdle reports.
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().HideBubble();
				SwitchState(STATE_IDLE);
			}
		}


		/// <summary>
		/// The loop checks only the first GetSpawnedSymptomCount entries. It unhides a symptom only
		/// if the symptom is hidden, at or above the reception hazard level, and one the patient
		/// complains about. For example, three spawned symptoms with two that qualify return 2. A
		/// second call would return 0, because those two are no longer hidden.
		/// </summary>
		public int ResolveComplainedAboutHazardousSymptoms()
		{
			int result = 0;
			BehaviorPatient behavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
			for (int i = 0; i < behavior.m_state.m_medicalCondition.GetSpawnedSymptomCount(); i++)
			{
				Symptom symptom = behavior.m_state.m_medicalCondition.m_symptoms[i];
				if (symptom.m_hidden && symptom.m_symptom.Entry.Hazard >= BehaviorPatient.HAZARD_LEVEL_FOR_RECEPTION && symptom.m_patientKnowsAndComplains)
				{
					behavior.m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
					result++;
				}
			}
			return result;
		}
	}
}
