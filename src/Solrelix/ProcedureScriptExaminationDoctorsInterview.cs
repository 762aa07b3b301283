/*
 * Runs a doctor's interview with a patient as a per-tick state machine, in which questions
 * alternate with patient answers and each answer can unhide one symptom. The interview ends when
 * no unknown complained-about symptoms remain. Activate takes control of the doctor and interviews
 * a walking patient at once. For a hospitalized patient, the doctor first walks to the patient's
 * room, optionally using a mobile workstation there while waiting for the stretcher to go idle,
 * then stands at the patient's COLLAPSE_RIGHT side. PARAM_QUESTION_TIME paces both talking states
 * and can be changed by the patient's perks, while PARAM_SYMPTOMS_UNCOVERED counts answers.
 * Finishing sends DOCTOR_FINISHED_PROCEDURE and returns to IDLE.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptExaminationDoctorsInterview : ProcedureScript
	{
		/// <summary>
		/// State names are matched by string equality in ScriptUpdate; IDLE has no branch, so once
		/// finished the script only counts time.
		/// </summary>
		public const string STATE_IDLE = "IDLE";
		public const string STATE_DOCTOR_GOING_TO_ROOM = "DOCTOR_GOING_TO_ROOM";
		public const string STATE_DOCTOR_WAITING_FOR_PATIENT = "DOCTOR_WAITING_FOR_PATIENT";
		public const string STATE_DOCTOR_STOPPED_WAITING_FOR_PATIENT = "DOCTOR_STOPPED_WAITING_FOR_PATIENT";
		public const string STATE_DOCTOR_GOING_TO_PATIENT = "DOCTOR_GOING_TO_PATIENT";
		public const string STATE_DOCTOR_TALKING = "DOCTOR_TALKING";
		public const string STATE_PATIENT_TALKING = "PATIENT_TALKING";

		/// <summary>
		/// PARAM_QUESTION_TIME starts at 3 in StartInterview and is compared against m_timeInState;
		/// the public PARAM_SYMPTOMS_UNCOVERED grows by one for each patient answer.
		/// </summary>
		const int PARAM_QUESTION_TIME = 0;
		public const int PARAM_SYMPTOMS_UNCOVERED = 1;
		/// <summary>
		/// The equipment slot is set only when SendDoctorToPatient finds a workstation; the waiting
		/// states branch on whether GetEquipment returns null for it.
		/// </summary>
		const int MOBILE_WORKSTATION = 0;

		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
			if(m_stateData.m_state == STATE_DOCTOR_TALKING)
			{
				UpdateStateDoctorTalking();
			}
			else if (m_stateData.m_state == STATE_PATIENT_TALKING)
			{
				UpdateStatePatientTalking();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_ROOM)
			{
				// STATE_DOCTOR_GOING_TO_ROOM is handled by UpdateStatePatientGoingToRoom, which
				// polls the doctor's walk.
				UpdateStatePatientGoingToRoom();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_WAITING_FOR_PATIENT)
			{
				UpdateStateDoctorWaitingForPatient();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_STOPPED_WAITING_FOR_PATIENT)
			{
				UpdateStateDoctorStoppedWaitingForPatient();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_PATIENT)
			{
				UpdateStateDoctorGoingToPatient();
			}
		}

		public override void Activate()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			// Hospitalization decides whether the doctor travels first or the interview starts
			// where the patient already is.
			if(patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				SendDoctorToPatient();
			}
			else
			{
				StartInterview();
			}
		}

		public void SendDoctorToPatient()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			// Compares the room under the doctor's current tile with the scene's room; in the same
			// room the doctor goes straight to the patient through GotoPatient.
			Room doctorRoom = MapScriptInterface.Instance.GetRoomAt(doctor.GetComponent<WalkComponent>().GetCurrentTile(), doctor.GetComponent<WalkComponent>().GetFloorIndex());
			Room patientRoom = m_stateData.m_procedureScene.m_room.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();
			if (doctorRoom != patientRoom)
			{
				// Searches the patient's room for the closest free staff-accessible
				// mobile_workstation near the patient's tile; if one is found, it is stored,
				// walked to and reserved, and otherwise the doctor walks to a random free staff
				// position in that room.
				TileObject mobileWorkstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null, 
					patientWalkComponent.GetCurrentTile(), patientRoom, "mobile_workstation", AccessRights.STAFF);
				if (mobileWorkstation != null)
				{
					m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = mobileWorkstation;
					doctor.GetComponent<WalkComponent>().SetDestination(mobileWorkstation.GetDefaultUsePosition(), mobileWorkstation.GetFloorIndex(), MovementType.WALKING);
					doctor.GetComponent<UseComponent>().ReserveObject(mobileWorkstation);
				}
				else
				{
					doctor.GetComponent<WalkComponent>().SetDestination(
						MapScriptInterface.Instance.GetRandomFreePosition(patientRoom, AccessRights.STAFF), patientRoom.GetFloorIndex(),MovementType.WALKING);
				}
				SwitchState(STATE_DOCTOR_GOING_TO_ROOM);
			}
			else
			{
				GotoPatient();
			}
		}

		private void UpdateStatePatientGoingToRoom()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
			// When the doctor's walk ends, the EmployeeCharacter plays stand_wait if there is no
			// workstation, or uses the reserved workstation until interrupted.
			if (!walkComponent.IsBusy())
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				if (GetEquipment(MOBILE_WORKSTATION) == null)
				{
					employee.GetComponent<AnimModelComponent>().PlayAnimation( "stand_wait", true);
				}
				else
				{
					employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				}
				SwitchState(STATE_DOCTOR_WAITING_FOR_PATIENT);
			}
		}

		private void UpdateStateDoctorWaitingForPatient()
		{
			// The patient's stretcher going idle ends the wait; a workstation use is interrupted
			// here, and the next state waits for that interruption to settle.
			if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				if (GetEquipment(MOBILE_WORKSTATION) != null)
				{
					employee.GetComponent<UseComponent>().Interrupt();
				}
				SwitchState(STATE_DOCTOR_STOPPED_WAITING_FOR_PATIENT);
			}
		}

		private void UpdateStateDoctorStoppedWaitingForPatient()
		{
			// With a workstation, the employee's animation must go idle; without one, the
			// employee's UseComponent must stop being busy; either way GotoPatient follows.
			if (GetEquipment(MOBILE_WORKSTATION) != null)
			{
				if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
				{
					GotoPatient();
				}
			}
			else if (!m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy())
			{
				GotoPatient();
			}
		}

		public void GotoPatient()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
			BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
			// The doctor is sent to the COLLAPSE_RIGHT lying position on the patient's floor; this
			// is also reached directly from SendDoctorToPatient when the doctor is already in the
			// room.
			walkComponent.SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.COLLAPSE_RIGHT),
				patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
			SwitchState(STATE_DOCTOR_GOING_TO_PATIENT);
		}

		public void UpdateStateDoctorGoingToPatient()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
			if (!walkComponent.IsBusy())
			{
				BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
				AnimModelComponent animModelComponent = doctor.GetComponent<AnimModelComponent>();
				// On arrival, the doctor faces the matching COLLAPSE_RIGHT orientation and plays
				// stand_idle before the interview begins from there.
				animModelComponent.SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.COLLAPSE_RIGHT));
				animModelComponent.PlayAnimation("stand_idle", false);
				StartInterview();
			}
		}

		public void StartInterview()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			Room currentRoom = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());
			// Both paths start here: the room under the patient, if any, becomes the scene room,
			// and this script is recorded as that room's current procedure owner.
			if (currentRoom != null)
			{
				m_stateData.m_procedureScene.m_room = currentRoom;
				currentRoom.m_roomPersistentData.m_currentProcedureOwner = this;
			}
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			doctor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1f);
			doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_QUESTION");
			patient.GetComponent<SpeechComponent>().HideBubble();
			// Possible diagnoses are refreshed before the first question, after every answer and
			// again when the interview ends.
			patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.UpdatePossibleDiagnoses(patient);
			// 3 is the base question time; the Cooperative check in UpdateStatePatientTalking
			// compares against exactly this value.
			SetParam(PARAM_QUESTION_TIME,3);
			SwitchState(STATE_DOCTOR_TALKING);
		}
		
		public override bool IsIdle()
		{
			return (m_stateData.m_state == STATE_IDLE);
		}

		private void UpdateStateDoctorTalking()
		{
			float doctorSkill = m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_GENERAL_MEDICINE");

			// Higher general medicine skill shortens the doctor's turn: the threshold is
			// PARAM_QUESTION_TIME minus SURGERY_OFFSET_HEAD times that skill, so with a time of 3
			// and a product of 1 the doctor moves on once the timer passes 2.
			if (m_stateData.m_timeInState > GetParam(PARAM_QUESTION_TIME) - SURGERY_OFFSET_HEAD * doctorSkill)
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
				// When no unknown complained-about symptoms are left, the interview ends;
				// otherwise the patient answers.
				if (behaviorPatient.m_state.m_medicalCondition.GetNumberOfUnknownComplainedAboutSymptoms() == 0)
				{
					m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().HideBubble();
					//Perk: Shy
					if (patient.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_SHY"))
					{
						patient.GetComponent<PerkComponent>().RevealPerk("PERK_SHY", behaviorPatient.IsBookmarked());
					}
					behaviorPatient.m_state.m_medicalCondition.UpdatePossibleDiagnoses(patient);
					if (SettingsManager.Instance.m_debugSettings.m_enableComplicatedDiagnosisPopup.m_value)
					{
						// This check runs only when the debug setting is on: an AI-controlled
						// patient with 3 or more possible diagnoses gets a notification and is
						// switched to BlockedByComplicatedDiagnosis.
						if (behaviorPatient.m_state.m_medicalCondition.m_possibleDiagnoses.Count >= 3 && behaviorPatient.m_state.m_controlMode == PatientControlMode.AI)
						{
							NotificationManager.GetInstance().AddMessage(m_stateData.m_procedureScene.m_patient.GetEntity(), "NOTIF_COMPLICATED_DIAGNOSIS");
							behaviorPatient.SwitchState(PatientState.BlockedByComplicatedDiagnosis);
						}
					}
					
					Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
					// DOCTOR_FINISHED_PROCEDURE is sent to the doctor before the script goes IDLE.
					SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
					SwitchState(STATE_IDLE);
				}
				else
				{
					// The result of ShowSpeechBubble is not checked, so the counter grows by one
					// even if the patient shows no bubble.
					ShowSpeechBubble();
					m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().HideBubble();
					float symptomsUncovered = GetParam(PARAM_SYMPTOMS_UNCOVERED);
					SetParam(PARAM_SYMPTOMS_UNCOVERED, symptomsUncovered + 1);
					SwitchState(STATE_PATIENT_TALKING);

				}
			}
		}

		private void UpdateStatePatientTalking()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			// These checks run on every tick of the answer. Foreigner doubles the question time,
			// for example from 3 to 6, and reveals the perk through the perk set. Cooperative
			// halves the time only while it is exactly 3, so 3 becomes 1.5 once and a doubled 6 is
			// never halved. The changed value carries into later thresholds for the doctor's turn.
			if (patient.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_FOREIGNER"))
			{
				SetParam(PARAM_QUESTION_TIME, GetParam(PARAM_QUESTION_TIME) * 2);
				patient.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_FOREIGNER");
			}
			if (patient.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COOPERATIVE") && GetParam(PARAM_QUESTION_TIME) == 3)
			{
				SetParam(PARAM_QUESTION_TIME, GetParam(PARAM_QUESTION_TIME) / 2);
			}

			// When the answer time is up, perk modifiers apply and one symptom is unhidden; the
			// state switches at once, but the rest of this block still runs in this tick.
			if (m_stateData.m_timeInState > GetParam(PARAM_QUESTION_TIME))
			{
				Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
				CheckPerkModifiers(patient, doctor);
				TryToResolveASymptom();
				SwitchState(STATE_DOCTOR_TALKING);
				BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
				behaviorPatient.m_state.m_medicalCondition.UpdatePossibleDiagnoses(patient);
				float doctorSkill = doctor.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_DIAGNOSIS");
				// With every complained-about symptom known, IsClear weighs diagnosis skill
				// against the department's threshold of certainty: a clear result gives 10
				// diagnosis skill points and an exclamation, and an unclear one gives 5 points and
				// another question bubble.
				if (behaviorPatient.m_state.m_medicalCondition.GetNumberOfUnknownComplainedAboutSymptoms() == 0)
				{
					int diagnosisThreshold = doctor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().m_departmentPersistentData.m_thresholdOfCertainty;
					if (behaviorPatient.m_state.m_medicalCondition.IsClear(doctorSkill, diagnosisThreshold))
					{
						doctor.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_QUALIF_DIAGNOSIS", 10);
						doctor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EXCLAMATION", -1f);
						doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
					}
					else
					{
						m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1f);
						m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_QUALIF_DIAGNOSIS", 5);
						doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_QUESTION");
					}
				}
				else
				{
					doctor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1f);
					doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_QUESTION");
				}
				// The patient's answer bubble is hidden at the end of each exchange.
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().HideBubble();
			}
		}

		public bool ShowSpeechBubble()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
			// Scans the first GetSpawnedSymptomCount symptoms in order and shows the icon of the
			// first one that is hidden and complained about. If the patient's Medical Education
			// perk is still hidden, a symptom that is not complained about and not a main symptom
			// also qualifies. The method returns false with no bubble when nothing matches.
			for (int i = 0; i < behaviorPatient.m_state.m_medicalCondition.GetSpawnedSymptomCount(); i++)
			{
				Symptom symptom = behaviorPatient.m_state.m_medicalCondition.m_symptoms[i];
				if (symptom.m_hidden && symptom.m_patientKnowsAndComplains)
				{
					patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_STATEMENT");
					patient.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", symptom.m_symptom.Entry.IconIndex, -1f);
					return true;
				}
				if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_MEDICAL_EDUCATION"))
				{
					if (!symptom.m_patientKnowsAndComplains && !symptom.m_symptom.Entry.IsMainSymptom)
					{
						patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_STATEMENT");
						patient.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", behaviorPatient.m_state.m_medicalCondition.m_symptoms[i].m_symptom.Entry.IconIndex, -1f);
						return true;
					}
				}
			}
			return false;
		}

		public bool TryToResolveASymptom()
		{
			BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
			// Unhides one symptom by the same rules as ShowSpeechBubble, but it scans all
			// GetSymptomCount entries and also requires m_spawned. The Medical Education path
			// reveals that perk as well. Mood discomfort modifiers are refreshed after the change,
			// and the result tells whether anything was unhidden.
			for (int i = 0; i < behaviorPatient.m_state.m_medicalCondition.GetSymptomCount(); i++)
			{
				Symptom symptom = behaviorPatient.m_state.m_medicalCondition.m_symptoms[i];
				if (symptom.m_hidden && symptom.m_patientKnowsAndComplains && symptom.m_spawned)
				{
					behaviorPatient.m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
					m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
					return true;
				}
				
				if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_MEDICAL_EDUCATION"))
				{
					if (!symptom.m_patientKnowsAndComplains && !symptom.m_symptom.Entry.IsMainSymptom && 
					    symptom.m_spawned)
					{
						m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<PerkComponent>().RevealPerk("PERK_MEDICAL_EDUCATION", behaviorPatient.IsBookmarked());
						behaviorPatient.m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
						m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
						return true;
					}
				}
			}
			return false;
		}
	}
}
