/*
 * Runs a hospitalized patient's behaviour as a state machine whose saved state lives in m_state.
 * Each frame Update advances the timers and calls one UpdateState method chosen by
 * m_hospitalizationState. Those methods poll the walk, stretcher, procedure and patient-behaviour
 * components and call SwitchState once a step finishes, which resets the per-state timers. From
 * InBed and Sleeping, SelectNextStep picks the next action in priority order: death, discharge,
 * treatment, examination, department transfer or waiting for the player. CheckPatientPlacement,
 * CheckHospitalizationPlace and CheckForBed choose the hospitalization treatment and the bed, and
 * GetMonitored and StopMonitoring switch bedside equipment frames on and off.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Takes over a patient while a hospitalization treatment is set; BehaviorPatient is expected
	/// to sit in PatientState.OverriddenByHospitalization meanwhile, and Update logs an error when
	/// it does not.
	/// </summary>
	public class HospitalizationComponent : GLib.Component
	{
		/// <summary>
		/// Everything that must survive a save belongs here: current state, timers, bed, meal and
		/// medicine flags, stabilization flags and the treatment pointer. GetPersistentData returns
		/// this same object.
		/// </summary>
		public HospitalizationComponentPersistentData m_state;

		/// <summary>
		/// Random threshold in seconds, 0.5 to 0.9, that m_nextStepDelay must pass before InBed
		/// calls SelectNextStep again. It is not saved, so after construction it is 0 and the first
		/// check runs right away.
		/// </summary>
		public float m_updateDelay;

		/// <summary>
		/// Grows by deltaTime on every Update whatever the state. InBed resets it after a
		/// SelectNextStep that returns false, and Sleeping resets it each time it passes 2 seconds,
		/// so the two states share this counter.
		/// </summary>
		public float m_nextStepDelay;

		/// <summary>
		/// Fresh component: starts with an empty monitoring list so GetMonitored and StopMonitoring
		/// can use it without null checks; all other state fields keep their defaults.
		/// </summary>
		public HospitalizationComponent(Entity entity)
			: base(entity)
		{
			m_state = new HospitalizationComponentPersistentData
			{
				m_monitoringObjects = new List<EntityIDPointer<TileObject>>()
			};
		}

		/// <summary>
		/// Restores a component from saved data and keeps the given state object as it is, so
		/// changes write straight back into it.
		/// </summary>
		public HospitalizationComponent(Entity entity, HospitalizationComponentPersistentData state)
			: base(entity)
		{
			m_state = state;
			// Saved data can lack the monitoring list; it is replaced with an empty one so later
			// Clear and Add calls work.
			if (m_state.m_monitoringObjects == null)
			{
				m_state.m_monitoringObjects = new List<EntityIDPointer<TileObject>>();
			}
		}

		/// <summary>
		/// Every transition goes through here. Resetting m_timeInState means each timeout below
		/// counts from entry into the current state. Switching to the state already active also
		/// restarts its timer.
		/// </summary>
		public void SwitchState(HospitalizationState state)
		{
			m_state.m_hospitalizationState = state;
			m_state.m_timeInState = 0f;
			m_state.m_playerControlwaitingTime = 0f;
			// Logs only when the debug setting for printing behaviour state changes is on.
			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				m_entity.Log("Hospitalized character " + m_entity.Name + " switched to " + m_state.m_hospitalizationState);
			}
		}

		/// <summary>
		/// Puts BehaviorPatient into OverriddenByHospitalization before entering Collapsing, so the
		/// consistency check in Update does not fire. Collapsing then waits until the procedure
		/// component is idle and moves to InBed.
		/// </summary>
		public void StartAsCollapsed()
		{
			m_entity.GetComponent<BehaviorPatient>().SwitchState(PatientState.OverriddenByHospitalization);
			SwitchState(HospitalizationState.Collapsing);
		}

		/// <summary>
		/// The timers advance before the dispatch, so every handler sees this frame's time already
		/// added.
		/// </summary>
		public override void Update(float deltaTime)
		{
			m_state.m_timeInState += deltaTime;
			m_state.m_checkUpTime += deltaTime;
			// Hospitalization time only grows in states where the patient is actually staying in a
			// bed; transport, waiting and NoHospitalization are left out (see
			// ShouldCoundHospitalizationTime).
			if (ShouldCoundHospitalizationTime())
			{
				m_state.m_elapsedHospitalizationTime += deltaTime;
			}
			m_nextStepDelay += deltaTime;
			// With no hospitalization treatment, only two states move on and all others freeze.
			// The early return also skips the BehaviorPatient consistency check.
			if (m_state.m_hospitalizationTreatment == null)
			{
				// NoHospitalization runs here only while a bed is still assigned, so a patient
				// without a bed and without a treatment stays put.
				if (m_state.m_hospitalizationState == HospitalizationState.NoHospitalization && m_state.m_bed != null)
				{
					UpdateStateNoHospitalization();
				}
				else if (m_state.m_hospitalizationState == HospitalizationState.WaitingForTransport)
				{
					UpdateStateWaitingForTransport();
				}
				return;
			}
			// Consistency check only: it logs and carries on with the dispatch.
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.OverriddenByHospitalization)
			{
				m_entity.LogError("Both HospitalizationComponent and BehaviorPatient active!");
			}
			// ICU and trauma patients have their mood kept reset on every frame they are
			// hospitalized.
			if (m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") || m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				m_entity.GetComponent<MoodComponent>().KeepReset();
			}
			// States without a handler (TransportedAway, Leaving, the three Overriden states, Dead
			// and two AlmostDead states) are never left from Update. They only change when
			// SwitchState is called from outside this method.
			switch (m_state.m_hospitalizationState)
			{
			case HospitalizationState.Idle:
				UpdateStateIdle();
				break;
			case HospitalizationState.GoingToBed:
				UpdateStateGoingToBed();
				break;
			case HospitalizationState.InBed:
				UpdateStateInBed();
				break;
			case HospitalizationState.FulfillingNeeds:
				UpdateStateFulfillingNeeds();
				break;
			case HospitalizationState.FillingFreeTime:
				UpdateStateFulfillingFreeTime();
				break;
			case HospitalizationState.FillingFreeTimeLying:
				UpdateStateFulfillingFreeTimeLying();
				break;
			case HospitalizationState.Sleeping:
				UpdateStateSleeping();
				break;
			case HospitalizationState.Eating:
				UpdateStateEating();
				break;
			case HospitalizationState.Interrupted:
				UpdateStateInterrupted();
				break;
			case HospitalizationState.BeingExamined:
				UpdateStateBeingExamined();
				break;
			case HospitalizationState.AfterExaminationCheck:
				UpdateStateAfterExaminationCheck();
				break;
			case HospitalizationState.BeingTransportedToExamination:
				UpdateStateBeingTransportedToExamination();
				break;
			case HospitalizationState.BeingTransportedFromExamination:
				UpdateStateBeingTransportedFromExamination();
				break;
			case HospitalizationState.BeingTreated:
				UpdateStateBeingTreated();
				break;
			case HospitalizationState.AfterTreatmentCheck:
				UpdateStateAfterTreatmentCheck();
				break;
			case HospitalizationState.DeliveredByAmbulance:
				UpdateStateDeliveredByAmbulance();
				break;
			case HospitalizationState.BeingTransportedFromAmbulance:
				UpdateStateBeingTransportedFromAmbulance();
				break;
			case HospitalizationState.BeingTransportedToTreatment:
				UpdateStateBeingTransportedToTreatment();
				break;
			case HospitalizationState.BeingTransportedFromTreatment:
				UpdateStateBeingTransportedFromTreatment();
				break;
			case HospitalizationState.BeingTransportedBackToRoom:
				UpdateStateBeingTransportedBackToRoom();
				break;
			case HospitalizationState.BlockedByAmbiguousResults:
				UpdateStateBlockedByAmbiguousResults();
				break;
			case HospitalizationState.BlockedByNoTreatment:
				UpdateStateBlockedByNoTreatment();
				break;
			case HospitalizationState.WaitingForBed:
				UpdateStateWaitingForBed();
				break;
			case HospitalizationState.FindNewBed:
				UpdateStateFindingNewBed();
				break;
			case HospitalizationState.GoingToCollapse:
				UpdateStateGoingToCollapse();
				break;
			case HospitalizationState.Collapsing:
				UpdateStateCollapsing();
				break;
			case HospitalizationState.CollapsingInBed:
				UpdateStateCollapsingInBed();
				break;
			case HospitalizationState.WaitingForStabilization:
				UpdateStateWaitingForStabilization();
				break;
			case HospitalizationState.BeingStabilized:
				UpdateStateBeingStabilized();
				break;
			case HospitalizationState.WaitingForTransport:
				UpdateStateWaitingForTransport();
				break;
			case HospitalizationState.WaitingToBeReleased:
				UpdateStateWaitinToBeReleased();
				break;
			case HospitalizationState.WaitingForRoomFix:
				UpdateStateWaitingForRoomFix();
				break;
			case HospitalizationState.NoHospitalization:
				UpdateStateNoHospitalization();
				break;
			case HospitalizationState.TransportedAway:
				break;
			case HospitalizationState.Leaving:
				break;
			case HospitalizationState.OverridenByNurseCheckUp:
				break;
			case HospitalizationState.OverridenByDoctorsRounds:
				break;
			case HospitalizationState.OverridenByMedicine:
				break;
			case HospitalizationState.Dead:
				break;
			case HospitalizationState.AlmostDeadWaitingForTransport:
				UpdateStateDeadWaitingForTransport();
				break;
			case HospitalizationState.AlmostDeadTransportedAway:
				break;
			case HospitalizationState.AlmostDeadIdle:
				break;
			default:
				// Any enum value not listed here throws, so a new HospitalizationState value needs
				// its own case.
				throw new System.ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Does nothing without a bed. A patient whose BehaviorPatient reports Collapsing only gets
		/// a warning and stays Idle. Otherwise the patient walks to the bed or, if already sitting
		/// on it, is moved straight to InBed.
		/// </summary>
		private void UpdateStateIdle()
		{
			WalkComponent walk = m_entity.GetComponent<WalkComponent>();
			if (!(m_state.m_bed != null))
			{
				return;
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Collapsing)
			{
				m_entity.LogWarning("Collapsed patient is trying to break hospitalization!");
			}
			else if (!walk.IsSittingOn(m_state.m_bed.GetEntity()))
			{
				// GoSit starts the walk, and GoingToBed then waits for the walk component to stop
				// being busy.
				walk.GoSit(m_state.m_bed.GetEntity(), MovementType.WALKING);
				SwitchState(HospitalizationState.GoingToBed);
			}
			else
			{
				m_entity.LogWarning("Hospitalized patient is idle in bed!? Fixed.");
				SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Runs once the walk ends: covers the bed and picks a sleep time. Unity's integer
		/// Random.Range excludes the upper bound, so the value is 25 to 44 seconds of
		/// m_timeInState. It also changes clothes to pajamas unless on trauma and shows a 5-second
		/// sleep bubble.
		/// </summary>
		private void UpdateStateGoingToBed()
		{
			WalkComponent walk = m_entity.GetComponent<WalkComponent>();
			if (!walk.IsBusy())
			{
				GetCovered(LyingState.COVERED);
				m_state.m_sleepTime = Random.Range(25, 45);
				ChangeToPajamas();
				m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_SLEEP", 5f);
				SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Main resting state. The order of checks matters: room validity, pending stabilization,
		/// sent away, ambiguous diagnosis, death, collapse, closed department, night sleep, flag
		/// resets, and only then the throttled SelectNextStep and CheckNeeds. Each check that
		/// switches state returns first, so later steps wait for the next frame.
		/// </summary>
		private void UpdateStateInBed()
		{
			// Refreshes the nice or ugly environment modifier on every frame spent in bed.
			CheckRoomSatisfactionBonuses();
			// The big-comfort modifier follows the bed's tag: it is added while the bed is tagged
			// modern_hospital_bed and removed otherwise.
			if (m_state.m_bed != null && m_state.m_bed.GetEntity().HasTag("modern_hospital_bed"))
			{
				m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BIG_COMFORT");
			}
			else if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BIG_COMFORT"))
			{
				m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_BIG_COMFORT");
			}
			// Room checks only apply while the patient is in their own room, not while away for a
			// procedure.
			if (!m_state.m_oustideRoom)
			{
				Room roomAt = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
				// With no room under the patient, FreeDepartmentBedCheck first tries a transfer to
				// a valid room of the required type in the same department. Only if none exists
				// does the patient wait in WaitingForRoomFix.
				if (roomAt == null)
				{
					if (FreeDepartmentBedCheck())
					{
						return;
					}
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_HOSPITALIZED_PATIENT_NO_ROOM");
					SwitchState(HospitalizationState.WaitingForRoomFix);
					return;
				}
				// A room whose equipment is not OK sends the patient to WaitingForRoomFix, with
				// the room type's localized name shown in the notice.
				if (!roomAt.GetEquipmentOk())
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_HOSPITALIZED_PATIENT_BROKEN_ROOM", StringTable.GetInstance().GetLocalizedText(roomAt.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString()));
					SwitchState(HospitalizationState.WaitingForRoomFix);
					return;
				}
			}
			// A stabilization flag that still matches the current treatment keeps the patient
			// waiting for stabilization before anything else.
			if (SafetyStabilizationCheck())
			{
				SwitchState(HospitalizationState.WaitingForStabilization);
				return;
			}
			// Sent-away patients drop any reserved procedure and wait for an external ambulance.
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			// Repairs a patient hospitalized without a hospitalization entry in the procedure
			// component before any planning uses it.
			DEBUG_HackfixInvalidHospitalization();
			// An ambiguous diagnosis frees the assigned doctor by clearing that doctor's current
			// patient, then blocks in BlockedByAmbiguousResults until exams, a diagnosis or a
			// timeout resolve it.
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_ambiguous)
			{
				m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_UNHAPPY", 5f);
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_AMBIGUOUS_DIAGNOSIS");
				m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient = null;
				SwitchState(HospitalizationState.BlockedByAmbiguousResults);
			}
			else if (m_entity.GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
			{
				// The patient leaves the bed before Die so the bed can be released.
				m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				Die();
			}
			else
			{
				// Collapse attempts start only after 15 seconds in InBed. Because SwitchState
				// resets the timer, every new entry into InBed gets this grace period again.
				if (m_state.m_timeInState > 15f)
				{
					// TryToCollapseOnSymptom can set m_collapseProcedure, so the next check may
					// start the in-bed collapse in the same frame.
					if (m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom != null)
					{
						m_entity.GetComponent<BehaviorPatient>().TryToCollapseOnSymptom(false);
					}
					if (m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure != null && TryToCollapseInBed())
					{
						return;
					}
				}
				// A closed department only sets m_sentAway here; the sent-away branch above moves
				// the patient to WaitingForTransport on the next frame.
				if (m_entity.GetComponent<BehaviorPatient>().GetDepartment().IsClosed())
				{
					m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
					return;
				}
				// Outside staff hours the meal, medicine and rounds flags are cleared on every
				// frame, so each day starts with them all false.
				if (!DayTime.Instance.IsOpenForStaff())
				{
					ResetFlags();
				}
				// At night everyone except trauma patients goes to Sleeping; trauma patients stay
				// awake in InBed and keep planning.
				if (!DayTime.Instance.IsOpenForStaff() && m_state.m_hospitalizationTreatment != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
				{
					m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_SLEEP", 5f);
					SwitchState(HospitalizationState.Sleeping);
					return;
				}
				// Between the end of the morning pill schedule and the start of the evening one,
				// the medicine flag is cleared so the evening round can give pills again. With
				// hypothetical schedule hours 9 and 18, a flag set at 8 is cleared at 12.
				if (DayTime.Instance.GetDayTimeHours() > Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_PATIENTS_PILLS_MORNING").EndTime && DayTime.Instance.GetDayTimeHours() < Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_PATIENTS_PILLS_EVENING").StartTime && m_state.m_medicineReceived)
				{
					m_state.m_medicineReceived = false;
				}
				// In the gap after breakfast and before lunch, or after lunch and before dinner,
				// an eaten meal clears both meal flags so the next meal can be served and eaten.
				if (((DayTime.Instance.GetDayTimeHours() > Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_HOSPITALIZED_PATIENTS_BREAKFAST").EndTime && DayTime.Instance.GetDayTimeHours() < Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_HOSPITALIZED_PATIENTS_LUNCH").StartTime) || (DayTime.Instance.GetDayTimeHours() > Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_HOSPITALIZED_PATIENTS_LUNCH").EndTime && DayTime.Instance.GetDayTimeHours() < Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_HOSPITALIZED_PATIENTS_DINNER").StartTime)) && m_state.m_lunchEaten)
				{
					m_state.m_lunchEaten = false;
					m_state.m_lunchReady = false;
				}
				// The && short-circuits, so SelectNextStep runs only after the random delay has
				// passed. When it returns true the timers are left alone because the state has
				// usually changed. When it returns false, a new 0.5 to 0.9 second delay starts and
				// CheckNeeds may run.
				if (m_nextStepDelay > m_updateDelay && !SelectNextStep())
				{
					m_updateDelay = Random.Range(0.5f, 0.9f);
					m_nextStepDelay = 0f;
					// ICU and trauma patients, and patients waiting for the player, never leave
					// bed for needs or free time.
					if (m_state.m_hospitalizationTreatment != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") && m_state.m_hospitalizationTreatment != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") && !m_entity.GetComponent<BehaviorPatient>().m_state.m_waitingForPlayer)
					{
						CheckNeeds();
					}
				}
			}
		}

		/// <summary>
		/// Clears the daily meal, medicine and doctors'-rounds flags; InBed calls it on every frame
		/// outside staff hours.
		/// </summary>
		public void ResetFlags()
		{
			m_state.m_lunchReady = false;
			m_state.m_lunchEaten = false;
			m_state.m_medicineReceived = false;
			m_state.m_finishedDoctorsRounds = false;
		}

		/// <summary>
		/// Runs when the procedure component reports no hospitalization level. If a hospitalization
		/// treatment is first in the plan, it moves that entry into the active treatment states and
		/// takes it off the plan. Otherwise it ends the hospitalization and hands the patient back
		/// to BehaviorPatient as Idle.
		/// </summary>
		private void DEBUG_HackfixInvalidHospitalization()
		{
			if (m_entity.GetComponent<ProcedureComponent>().GetCurrentospitalizationLevel() == HospitalizationLevel.NONE)
			{
				m_entity.LogError("Patient was hospitalized without any treatment in procedures! RESET!");
				ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
				if (procedures.m_state.m_procedureQueue.m_plannedTreatments.Count > 0 && procedures.m_state.m_procedureQueue.m_plannedTreatments[0].Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
				{
					procedures.m_state.m_procedureQueue.m_activeTreatmentStates.Add(new TreatmentState
					{
						m_treatment = procedures.m_state.m_procedureQueue.m_plannedTreatments[0].Entry
					});
					procedures.m_state.m_procedureQueue.m_plannedTreatments.RemoveAt(0);
					return;
				}
				m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				ResetHospitalization();
				m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState = PatientState.Idle;
			}
		}

		/// <summary>
		/// Records the current treatment as a finished hospitalization, with the elapsed real
		/// seconds converted to in-game hours, before clearing it. After this, Update only handles
		/// NoHospitalization with a bed and WaitingForTransport.
		/// </summary>
		private void ResetHospitalization()
		{
			if (m_state.m_hospitalizationTreatment != null)
			{
				m_entity.GetComponent<ProcedureComponent>().AddFinishedHospitalization(m_state.m_hospitalizationTreatment.Entry, DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_state.m_elapsedHospitalizationTime));
			}
			m_state.m_hospitalizationTreatment = null;
			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				m_entity.Log("Character " + m_entity.Name + " hospitalization treatment reset.");
			}
		}

		/// <summary>
		/// Returns true when it started an action or changed state, and false when nothing could be
		/// done; InBed uses false to fall back to CheckNeeds. Checks run in priority order, and the
		/// first one that acts returns.
		/// </summary>
		private bool SelectNextStep()
		{
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			if (patient.m_state.m_deathTriggered)
			{
				m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				Die();
				return true;
			}
			if (IsHospitalizationOver())
			{
				return true;
			}
			// A missing doctor, or one whose shift is not the current shift, is released from this
			// patient and a replacement is reserved.
			if (patient.m_state.m_doctor == null || patient.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_shift != DayTime.Instance.GetShift())
			{
				if (patient.m_state.m_doctor != null && patient.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_entity)
				{
					patient.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
				}
				patient.m_state.m_doctor = null;
				ReserveDoctor();
			}
			// AI-controlled patients attempt a diagnosis on every call, using the department's
			// certainty threshold.
			if (patient.m_state.m_controlMode == PatientControlMode.AI)
			{
				TryToDiagnose();
			}
			// A known high hazard makes the AI plan all treatments for the condition before the
			// queue is read below.
			if (patient.GetWorstKnownHazard() == SymptomHazard.High && patient.m_state.m_controlMode == PatientControlMode.AI)
			{
				procedures.PlanAllTreatments(patient.m_state.m_medicalCondition, true, true);
			}
			// A non-hospitalization treatment at the head of the plan wins over everything else,
			// and its result is returned directly, so no examination is tried on the same call.
			if (procedures.m_state.m_procedureQueue.m_plannedTreatments.Count > 0 && procedures.m_state.m_procedureQueue.m_plannedTreatments[0].Entry.TreatmentType != TreatmentType.HOSPITALIZATION)
			{
				return TryToStartScheduledTreatment();
			}
			if (procedures.m_state.m_procedureQueue.m_plannedExaminations.Count == 0 && patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null && patient.m_state.m_controlMode == PatientControlMode.AI)
			{
				// Lower-priority patients yield while the department has critical patients: a
				// hazard below High on a non-trauma hospitalization returns false and waits.
				if (patient.GetWorstKnownHazard() < SymptomHazard.High && m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") && patient.GetDepartment().HasAnyCriticalPatients())
				{
					return false;
				}
				// A newly scheduled examination counts as an action; if nothing could be
				// scheduled, the checks below still run.
				if (patient.TryToScheduleExamination(false))
				{
					return true;
				}
			}
			if (procedures.m_state.m_procedureQueue.m_plannedExaminations.Count > 0)
			{
				return TryToStartScheduledExamination();
			}
			// AI patients in their own room outside the ICU may be moved to the department they
			// belong to; true means a transfer or replanning took place.
			if (patient.m_state.m_controlMode == PatientControlMode.AI && !m_state.m_oustideRoom && m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") && CheckPatientPlacement())
			{
				return true;
			}
			// Preemptive examinations are planned once per component state, because nothing in
			// this class sets the flag back to false. The same yield rule for critical patients
			// applies.
			if (!m_state.m_preemptiveExaminatioPlanned && patient.m_state.m_controlMode == PatientControlMode.AI)
			{
				if (patient.GetWorstKnownHazard() < SymptomHazard.High && m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") && patient.GetDepartment().HasAnyCriticalPatients())
				{
					return false;
				}
				m_state.m_preemptiveExaminatioPlanned = true;
				Room room = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
				procedures.PlanPreemptiveExaminationsForMedicalCondition(patient.m_state.m_medicalCondition, patient.m_state.m_department.GetEntity(), room, false);
			}
			// For AI patients in their room this branch always ends the call. It returns true only
			// if the doctor scheduled treatments; otherwise it returns false after at most one
			// unclear-department notice, sent once the state has lasted half an in-game hour.
			if (patient.m_state.m_controlMode == PatientControlMode.AI && !m_state.m_oustideRoom)
			{
				if (DoctorPlannedTreatment())
				{
					return true;
				}
				if (!m_state.m_unclearDepartmentReported && patient.DepartmentIsUnclear() && m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_UNCLEAR_DEPARTMENT");
					m_state.m_unclearDepartmentReported = true;
				}
				return false;
			}
			// Patients still away from their room after a procedure are sent back by stretcher.
			if (m_state.m_oustideRoom)
			{
				SendBackToRoom();
				return true;
			}
			// Pending lab procedures free the doctor and make the AI patient wait.
			if (procedures.m_state.m_procedureQueue.m_labProcedures.Count > 0 && patient.m_state.m_controlMode == PatientControlMode.AI)
			{
				if (patient.m_state.m_doctor != null)
				{
					patient.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
				}
				return false;
			}
			// Player-controlled patients raise a single waiting notice, guarded by
			// m_waitingForPlayer. The text names the last procedure when one is recorded and falls
			// back to the stabilization text otherwise. The waiting bubble is shown with duration
			// -1.
			if (patient.m_state.m_controlMode != PatientControlMode.AI && !patient.m_state.m_waitingForPlayer)
			{
				if (patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
				{
					if (m_entity.GetComponent<ProcedureComponent>().m_state.m_lastProcedureID != null)
					{
						NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS", StringTable.GetInstance().GetLocalizedText(m_entity.GetComponent<ProcedureComponent>().m_state.m_lastProcedureID));
					}
					else
					{
						NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS", StringTable.GetInstance().GetLocalizedText("STABILIZATION_TEXT"));
					}
				}
				else if (m_entity.GetComponent<ProcedureComponent>().m_state.m_lastProcedureID != null)
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_WAITING_FOR_PLAYER_TREATMENT", StringTable.GetInstance().GetLocalizedText(m_entity.GetComponent<ProcedureComponent>().m_state.m_lastProcedureID));
				}
				else
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS", StringTable.GetInstance().GetLocalizedText("STABILIZATION_TEXT"));
				}
				m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_WAITING", -1f);
				patient.m_state.m_waitingForPlayer = true;
			}
			else if (patient.m_state.m_waitingForPlayer && patient.m_state.m_sentHome)
			{
				m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
				patient.Leave(false, false);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Called from InBed only when SelectNextStep did nothing. A ready meal comes first.
		/// Otherwise nothing happens until m_timeInState passes m_sleepTime, and then the patient
		/// either leaves bed for needs or free time, or starts a new sleep countdown.
		/// </summary>
		private void CheckNeeds()
		{
			if (m_state.m_lunchReady && !m_state.m_lunchEaten)
			{
				// The food bubble stays up (duration -1) until Eating hides it.
				m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_FOOD", -1f);
				SwitchState(HospitalizationState.Eating);
			}
			else if (m_state.m_timeInState > m_state.m_sleepTime)
			{
				m_entity.GetComponent<SpeechComponent>().HideBubble();
				if (IsAllowedToWalk())
				{
					// The bed is uncovered before the patient leaves it for a needs procedure.
					if (m_entity.GetComponent<BehaviorPatient>().CheckNeeds(AccessRights.PATIENT))
					{
						GetCovered(LyingState.UNCOVERED);
						SwitchState(HospitalizationState.FulfillingNeeds);
						return;
					}
					GameDBProcedure freeTimeProcedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_HOSPITALZED_FREE_TIME");
					// Free time needs the procedure scene to be available with free equipment
					// only, and the debug setting must not disable free time.
					if (m_entity.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(freeTimeProcedure, m_entity, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), AccessRights.PATIENT, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE && !SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value)
					{
						GetCovered(LyingState.UNCOVERED);
						m_entity.GetComponent<ProcedureComponent>().StartProcedure(freeTimeProcedure, m_entity, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), AccessRights.PATIENT, EquipmentListRules.ONLY_FREE);
						SwitchState(HospitalizationState.FillingFreeTime);
					}
					else
					{
						// With nothing to do, a new 25 to 44 second countdown starts; entering
						// InBed again also resets m_timeInState.
						m_state.m_sleepTime = Random.Range(25, 45);
						m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_SLEEP", 5f);
						SwitchState(HospitalizationState.InBed);
					}
				}
				else if (m_entity.GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").m_currentValue > 80f)
				{
					m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_WC", 5f);
					m_entity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.BLADDER_REDUCED, 100f));
					m_state.m_sleepTime = Random.Range(25, 45);
					SwitchState(HospitalizationState.InBed);
				}
				else
				{
					// Lying free time keeps the patient in bed, so the cover stays as it is.
					GameDBProcedure lyingFreeTimeProcedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_HOSPITALZED_LYING_FREE_TIME");
					if (m_entity.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(lyingFreeTimeProcedure, m_entity, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), AccessRights.PATIENT, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE && !SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value)
					{
						m_entity.GetComponent<ProcedureComponent>().StartProcedure(lyingFreeTimeProcedure, m_entity, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), AccessRights.PATIENT, EquipmentListRules.ONLY_FREE);
						SwitchState(HospitalizationState.FillingFreeTimeLying);
					}
					else
					{
						m_state.m_sleepTime = Random.Range(25, 45);
						m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_SLEEP", 5f);
						SwitchState(HospitalizationState.InBed);
					}
				}
			}
		}

		/// <summary>
		/// Waits for the examination procedure to end. A lab specialist still held by the patient
		/// is freed here with a warning before the post-exam check.
		/// </summary>
		public void UpdateStateBeingExamined()
		{
			if (!m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				if (m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist != null)
				{
					m_entity.GetComponent<BehaviorPatient>().FreeLabSpecialist();
					m_entity.LogWarning("Hospitalized patient freed a lab specialist!");
				}
				SwitchState(HospitalizationState.AfterExaminationCheck);
			}
		}

		/// <summary>
		/// After an exam, a sent-away patient waits for transport. A patient away from the room
		/// first tries another step from where they are and is sent back only if nothing starts. A
		/// patient in the room returns to InBed.
		/// </summary>
		private void UpdateStateAfterExaminationCheck()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
			}
			else if (m_state.m_oustideRoom)
			{
				if (!SelectNextStep())
				{
					SendBackToRoom();
				}
			}
			else
			{
				SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Waits for the treatment procedure to finish.
		/// </summary>
		private void UpdateStateBeingTreated()
		{
			if (!m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				SwitchState(HospitalizationState.AfterTreatmentCheck);
			}
		}

		/// <summary>
		/// Same decisions as after an examination: transport if sent away, another step or a return
		/// trip if outside the room, otherwise InBed.
		/// </summary>
		private void UpdateStateAfterTreatmentCheck()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
			}
			else if (m_state.m_oustideRoom)
			{
				if (!SelectNextStep())
				{
					SendBackToRoom();
				}
			}
			else
			{
				SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Once the stretcher is idle the patient has arrived. Clearing m_waitingForBedReported
		/// lets later long-wait notices fire again, and monitors near the new spot are turned on.
		/// </summary>
		public void UpdateStateBeingTransportedToExamination()
		{
			if (m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				m_state.m_waitingForBedReported = false;
				GetMonitored();
				SwitchState(HospitalizationState.BeingExamined);
			}
		}

		/// <summary>
		/// Stabilization is checked on every frame of the ride back, so an ICU or trauma patient
		/// can have stabilization flagged or started in transit.
		/// </summary>
		public void UpdateStateBeingTransportedFromExamination()
		{
			StabilizationCheck();
			if (m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				m_state.m_waitingForBedReported = false;
				GetMonitored();
				ChangeToPajamas();
				// Clearing m_oustideRoom re-enables the room checks in InBed.
				m_state.m_oustideRoom = false;
				if (SafetyStabilizationCheck())
				{
					SwitchState(HospitalizationState.WaitingForStabilization);
				}
				else
				{
					SwitchState(HospitalizationState.InBed);
				}
			}
		}

		/// <summary>
		/// An ambulance patient with a treatment that needs a scene (not a prescription or receipt)
		/// is run by stretcher to a transport point in a room suited for that treatment. Without
		/// such a treatment, SelectNextStep decides instead.
		/// </summary>
		private void UpdateStateDeliveredByAmbulance()
		{
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			if (procedures.m_state.m_procedureQueue.m_plannedTreatments.Count > 0 && procedures.m_state.m_procedureQueue.m_plannedTreatments[0].Entry.TreatmentType != TreatmentType.PRESCRIPTION && procedures.m_state.m_procedureQueue.m_plannedTreatments[0].Entry.TreatmentType != TreatmentType.RECEIPT)
			{
				Room room = MapScriptInterface.Instance.FindRoomForTreatment(procedures.m_state.m_procedureQueue.m_plannedTreatments[0].Entry, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), true);
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(m_entity, m_entity, m_entity.GetComponent<WalkComponent>().GetCurrentTile(), room, new string[1] { "transport_point" }, AccessRights.STAFF, true, null, false);
				if (tileObject != null && m_entity.GetComponent<StretcherComponent>().SetDestination(tileObject, LyingState.UNCOVERED, StretcherUse.WAIT_WITH_PATIENT_RETURN_STRETCHER, BedReservation.FREE_BED, null, MovementType.RUNNING))
				{
					// The transport point is stored as the bed, so later bed-based code works from
					// that object.
					m_state.m_bed = tileObject;
					ReserveDoctor();
					SwitchState(HospitalizationState.BeingTransportedFromAmbulance);
				}
				// After two in-game hours without a stretcher a single long-wait notice is sent;
				// the flag stops repeats until an arrival clears it.
				if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !m_state.m_waitingForBedReported)
				{
					m_state.m_timeInState = 0f;
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_FOR_BED", StringTable.GetInstance().GetLocalizedText(m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString()));
					m_state.m_waitingForBedReported = true;
				}
			}
			else
			{
				SelectNextStep();
			}
		}

		/// <summary>
		/// While no procedure script is reserved, it tries to reserve a scene for the first planned
		/// treatment. On success it starts that treatment, advances the queue and moves to
		/// BeingTransportedToTreatment. With a script already reserved this state does nothing.
		/// </summary>
		public void UpdateStateBeingTransportedFromAmbulance()
		{
			if (!(m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null))
			{
				ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
				Room room = MapScriptInterface.Instance.FindRoomForTreatment(procedures.m_state.m_procedureQueue.m_plannedTreatments[0].Entry, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), true);
				if (ReserveSceneForTreatment(room, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity()))
				{
					m_entity.GetComponent<ProcedureComponent>().StartReservedTreatment(m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatments[0].Entry);
					m_entity.GetComponent<ProcedureComponent>().SwitchToNextTreatment();
					SwitchState(HospitalizationState.BeingTransportedToTreatment);
				}
			}
		}

		/// <summary>
		/// When the stretcher waits with the patient, the patient stays on it until the current
		/// procedure script reports ready, then is released and monitored. An idle stretcher moves
		/// straight to BeingTreated without turning on monitoring.
		/// </summary>
		public void UpdateStateBeingTransportedToTreatment()
		{
			if (m_entity.GetComponent<StretcherComponent>().IsWaitingWithPatient())
			{
				ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
				if (procedures.m_state.m_currentProcedureScript != null && procedures.m_state.m_currentProcedureScript.GetEntity().IsReady())
				{
					m_entity.GetComponent<StretcherComponent>().ReleaseMovingCharacter();
					m_state.m_waitingForBedReported = false;
					GetMonitored();
					SwitchState(HospitalizationState.BeingTreated);
				}
			}
			else if (m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				m_state.m_waitingForBedReported = false;
				SwitchState(HospitalizationState.BeingTreated);
			}
		}

		/// <summary>
		/// Same arrival handling as the ride back from an examination, including the per-frame
		/// stabilization check during the ride.
		/// </summary>
		public void UpdateStateBeingTransportedFromTreatment()
		{
			StabilizationCheck();
			if (m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				ChangeToPajamas();
				GetMonitored();
				m_state.m_oustideRoom = false;
				m_state.m_waitingForBedReported = false;
				if (SafetyStabilizationCheck())
				{
					SwitchState(HospitalizationState.WaitingForStabilization);
				}
				else
				{
					SwitchState(HospitalizationState.InBed);
				}
			}
		}

		/// <summary>
		/// The room the patient is passing through is marked as holding this lying patient on every
		/// frame of the trip.
		/// </summary>
		public void UpdateStateBeingTransportedBackToRoom()
		{
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
			if (roomAt != null)
			{
				roomAt.m_roomPersistentData.m_currentLyingPatient = m_entity;
			}
			StabilizationCheck();
			if (m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				ChangeToPajamas();
				GetMonitored();
				m_state.m_oustideRoom = false;
				m_state.m_waitingForBedReported = false;
				GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
				// Arriving back in an emergency department sets m_visitedEmergency.
				if (m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry == emergency)
				{
					m_state.m_visitedEmergency = true;
				}
				if (SafetyStabilizationCheck())
				{
					SwitchState(HospitalizationState.WaitingForStabilization);
				}
				else
				{
					SwitchState(HospitalizationState.InBed);
				}
			}
		}

		/// <summary>
		/// After a needs procedure, a patient not on the bed walks back and goes through
		/// GoingToBed, which covers them again; one already on it returns to InBed.
		/// </summary>
		private void UpdateStateFulfillingNeeds()
		{
			if (!m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				if (!m_entity.GetComponent<WalkComponent>().IsSittingOn(m_state.m_bed.GetEntity()))
				{
					m_entity.GetComponent<WalkComponent>().GoSit(m_state.m_bed.GetEntity(), MovementType.WALKING);
					SwitchState(HospitalizationState.GoingToBed);
				}
				else
				{
					SwitchState(HospitalizationState.InBed);
				}
			}
		}

		/// <summary>
		/// Same return logic as after fulfilling needs.
		/// </summary>
		private void UpdateStateFulfillingFreeTime()
		{
			if (!m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				if (!m_entity.GetComponent<WalkComponent>().IsSittingOn(m_state.m_bed.GetEntity()))
				{
					m_entity.GetComponent<WalkComponent>().GoSit(m_state.m_bed.GetEntity(), MovementType.WALKING);
					SwitchState(HospitalizationState.GoingToBed);
				}
				else
				{
					SwitchState(HospitalizationState.InBed);
				}
			}
		}

		/// <summary>
		/// Lying free time ends in place with a fresh 25 to 44 second sleep countdown.
		/// </summary>
		private void UpdateStateFulfillingFreeTimeLying()
		{
			if (!m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_SLEEP", 5f);
				m_state.m_sleepTime = Random.Range(25, 45);
				SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Night state. It handles sent away, death and collapse like InBed, but has no 15-second
		/// grace before collapse attempts.
		/// </summary>
		private void UpdateStateSleeping()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
			{
				m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				Die();
				return;
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom != null)
			{
				m_entity.GetComponent<BehaviorPatient>().TryToCollapseOnSymptom(false);
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure != null && TryToCollapseInBed())
			{
				return;
			}
			// Every time the shared delay passes 2 seconds, SelectNextStep runs; if it acts during
			// the night, the patient gets the rough-night modifier.
			if ((double)m_nextStepDelay > 2.0)
			{
				m_nextStepDelay = 0f;
				if (SelectNextStep())
				{
					m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_ROUGH_NIGHT");
				}
			}
			else if (DayTime.Instance.IsOpenForStaff())
			{
				m_state.m_sleepTime = Random.Range(1, 5);
				SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Eating lasts 5 seconds of m_timeInState. Then the meal counts as eaten, the object in
		/// the bed's first connected slot is reset to frame 0, and hunger is reduced with a value
		/// of 100.
		/// </summary>
		private void UpdateStateEating()
		{
			if (m_state.m_timeInState > 5f)
			{
				m_state.m_lunchEaten = true;
				m_entity.GetComponent<SpeechComponent>().HideBubble();
				TileObject connectedSlotObject = m_state.m_bed.GetEntity().GetConnectedSlotObject(0);
				if (connectedSlotObject != null)
				{
					m_state.m_bed.GetEntity().GetConnectedSlotObject(0).GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}
				m_entity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.HUNGER_REDUCED, 100f));
				m_state.m_sleepTime = Random.Range(25, 45);
				SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Interrupted moves straight on to BeingExamined on its next update.
		/// </summary>
		private void UpdateStateInterrupted()
		{
			SwitchState(HospitalizationState.BeingExamined);
		}

		/// <summary>
		/// Leaves the blocked state as soon as examinations are planned or a diagnosis exists,
		/// clearing the ambiguous flag. After half an in-game hour with neither, the patient is
		/// marked sent away, and the second branch turns that into WaitingForTransport on the next
		/// frame.
		/// </summary>
		private void UpdateStateBlockedByAmbiguousResults()
		{
			if (m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations.Count > 0)
			{
				m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_ambiguous = false;
				SwitchState(HospitalizationState.InBed);
			}
			else if (m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
			}
			else if (m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
			{
				m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_ambiguous = false;
				SwitchState(HospitalizationState.InBed);
			}
			else if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_TREATMENT_TAKEN_AWAY");
			}
		}

		/// <summary>
		/// Unblocks once the first listed treatment of the diagnosed main symptom becomes available
		/// to the procedure component. After half an in-game hour the patient is sent away instead.
		/// </summary>
		private void UpdateStateBlockedByNoTreatment()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			if (patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
			{
				GameDBTreatment treatment = (GameDBTreatment)patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom().Treatments[0];
				if (ProcedureScene.IsProcedureAvailable(procedures.m_treatmentAvailability[treatment]))
				{
					SwitchState(HospitalizationState.InBed);
					return;
				}
			}
			if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_TREATMENT_TAKEN_AWAY");
			}
		}

		/// <summary>
		/// After the walk ends, the patient lies down facing one of three direction values, 9, 10
		/// or 11, because the integer Random.Range excludes 3. The reserved collapse procedure then
		/// starts.
		/// </summary>
		private void UpdateStateGoingToCollapse()
		{
			if (!m_entity.GetComponent<WalkComponent>().IsBusy())
			{
				m_entity.GetComponent<AnimModelComponent>().SetDirection((Direction)(9 + Random.Range(0, 3)));
				m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_collapsed_idle", true);
				m_entity.GetComponent<WalkComponent>().m_state.m_lying = true;
				m_entity.GetComponent<ProcedureComponent>().StartReservedProcedure(m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure.Entry, m_entity);
				SwitchState(HospitalizationState.Collapsing);
			}
		}

		/// <summary>
		/// Collapse ends when the collapse procedure frees the procedure component.
		/// </summary>
		private void UpdateStateCollapsing()
		{
			if (!m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				SwitchState(HospitalizationState.InBed);
			}
		}

		private void UpdateStateCollapsingInBed()
		{
			if (!m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Sent-away patients only leave once no procedure is running. The long-wait notice repeats
		/// every two in-game hours because the timer is reset each time.
		/// </summary>
		private void UpdateStateWaitingForStabilization()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway && !m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f))
			{
				m_state.m_timeInState = 0f;
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_FOR_TREATMENT", StringTable.GetInstance().GetLocalizedText("STABILIZATION_TEXT"));
			}
			// Both checks run on the same frame, so a true from StabilizationProcedureCheck
			// replaces the InBed switch with BeingStabilized.
			if (!SafetyStabilizationCheck())
			{
				SwitchState(HospitalizationState.InBed);
			}
			if (StabilizationProcedureCheck())
			{
				SwitchState(HospitalizationState.BeingStabilized);
			}
		}

		/// <summary>
		/// Stabilization ends when its procedure frees the procedure component.
		/// </summary>
		private void UpdateStateBeingStabilized()
		{
			if (!m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Waits for a free external ambulance, hands the patient to it and moves to
		/// TransportedAway, which Update does not handle.
		/// </summary>
		private void UpdateStateWaitingForTransport()
		{
			Ambulance freeExternalAmbulance = AmbulanceManager.Instance.GetFreeExternalAmbulance();
			if (freeExternalAmbulance != null)
			{
				freeExternalAmbulance.m_state.m_patient = m_entity;
				SwitchState(HospitalizationState.TransportedAway);
			}
		}

		/// <summary>
		/// Player-controlled patients whose hospitalization is over wait here, still subject to
		/// death and collapse.
		/// </summary>
		private void UpdateStateWaitinToBeReleased()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
			{
				m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				Die();
				return;
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom != null)
			{
				m_entity.GetComponent<BehaviorPatient>().TryToCollapseOnSymptom(false);
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure != null && TryToCollapseInBed())
			{
				return;
			}
			// New plans send the patient back to bed with the unreleased modifier. The release
			// check below still runs on the same frame.
			if (!IsNothingPlanned())
			{
				m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_UNRELEASED");
				SwitchState(HospitalizationState.InBed);
			}
			// Release happens when the patient is not bookmarked or the player sent them home;
			// SendHome runs and the state becomes Leaving.
			if (!m_entity.GetComponent<BehaviorPatient>().m_state.m_bookmarked || m_entity.GetComponent<BehaviorPatient>().m_state.m_sentHome)
			{
				m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_GOING_HOME");
				SendHome();
				SwitchState(HospitalizationState.Leaving);
			}
		}

		/// <summary>
		/// Rechecks the room only after half an in-game hour. A room still missing or broken leads
		/// to a transfer to another valid room when possible, and otherwise to being taken away.
		/// </summary>
		private void UpdateStateWaitingForRoomFix()
		{
			if (!(m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f)))
			{
				return;
			}
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
			if (roomAt == null || !roomAt.GetEquipmentOk())
			{
				if (FreeDepartmentBedCheck())
				{
					return;
				}
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_HOSPITALIZED_PATIENT_NO_ROOM_TAKEN_AWAY");
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				SwitchState(HospitalizationState.WaitingForTransport);
			}
			else
			{
				SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Same ambulance hand-off as WaitingForTransport, used after Die when death is disabled in
		/// the hospital configuration.
		/// </summary>
		private void UpdateStateDeadWaitingForTransport()
		{
			Ambulance freeExternalAmbulance = AmbulanceManager.Instance.GetFreeExternalAmbulance();
			if (freeExternalAmbulance != null)
			{
				freeExternalAmbulance.m_state.m_patient = m_entity;
				SwitchState(HospitalizationState.AlmostDeadTransportedAway);
			}
		}

		private void UpdateStateDeadTransportedAway()
		{
		}

		/// <summary>
		/// Keeps an existing doctor. Otherwise it looks for doctors assigned to on-call rooms in
		/// the patient's department, with the surgery role for trauma and the
		/// examination-and-treatment role for other treatments. It first queries with the third
		/// argument true, falls back to false, and picks a random entry; the integer Random.Range
		/// keeps the index below the count.
		/// </summary>
		public void ReserveDoctor()
		{
			Entity entity = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity();
			if (entity != null)
			{
				return;
			}
			GameDBEmployeeRole roleType = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");
			if (GetHospitalizationTreatment() == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				roleType = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
			}
			List<EntityIDPointer<Entity>> list = MapScriptInterface.Instance.FindDoctorsAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), m_entity, true, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), roleType, 2);
			if (list.Count > 0)
			{
				m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor = list[Random.Range(0, list.Count)];
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
			{
				list = MapScriptInterface.Instance.FindDoctorsAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), m_entity, false, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), roleType, 2);
				if (list.Count > 0)
				{
					m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor = list[Random.Range(0, list.Count)];
				}
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
			{
				m_entity.LogWarning("No doctor available for hospitalized patient at all!");
			}
		}

		/// <summary>
		/// Diagnosis needs an undiagnosed condition, a control mode other than PlayerControl and an
		/// assigned doctor.
		/// </summary>
		public void TryToDiagnose()
		{
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			if (patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null && patient.m_state.m_controlMode != PatientControlMode.PlayerControl && m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null)
			{
				patient.Diagnose(patient.GetDepartment().m_departmentPersistentData.m_thresholdOfCertainty, false);
			}
		}

		/// <summary>
		/// Two paths. Treatments that need a procedure scene (anything but prescription, receipt or
		/// hospitalization) are reserved and started here, in place or after a stretcher trip.
		/// Other treatments go through BehaviorPatient once the doctor is free. Returns true only
		/// when a treatment actually started.
		/// </summary>
		public bool TryToStartScheduledTreatment()
		{
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			GameDBTreatment treatment = procedures.m_state.m_procedureQueue.m_plannedTreatments[0].Entry;
			if (treatment.TreatmentType != TreatmentType.PRESCRIPTION && treatment.TreatmentType != TreatmentType.RECEIPT && treatment.TreatmentType != TreatmentType.HOSPITALIZATION)
			{
				// The department is the treatment procedure's detached department when it has one,
				// and otherwise the patient's. A surgery ordered from the ICU uses the diagnosed
				// condition's own department.
				Department department = ((treatment.Procedure.DetachedDepartmentRef != null) ? MapScriptInterface.Instance.GetDepartmentOfType(treatment.Procedure.DetachedDepartmentRef.Entry) : patient.GetDepartment());
				if (treatment.TreatmentType == TreatmentType.SURGERY && patient.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
				{
					department = MapScriptInterface.Instance.GetDepartmentOfType(patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry);
				}
				if (department != null)
				{
					WalkComponent walk = m_entity.GetComponent<WalkComponent>();
					Room roomAt = MapScriptInterface.Instance.GetRoomAt(walk.GetCurrentTile(), walk.GetFloorIndex());
					// The current room is offered only when it is valid for the treatment; null
					// leaves the room choice to the reservation.
					Room room = (MapScriptInterface.Instance.IsRoomValidForTreatment(roomAt, treatment) ? roomAt : null);
					if (ReserveSceneForTreatment(room, department))
					{
						// If the reserved room is the one the patient is in, the treatment starts
						// in place; otherwise the patient must be carried there.
						if (room == MapScriptInterface.Instance.GetRoomAt(walk))
						{
							procedures.StartReservedTreatment(treatment);
							m_entity.GetComponent<SpeechComponent>().HideBubble();
							patient.m_state.m_waitingForPlayer = false;
							procedures.SwitchToNextTreatment();
							SwitchState(HospitalizationState.BeingTreated);
							return true;
						}
						if (GetTransportedToProcedure())
						{
							procedures.StartReservedTreatment(treatment);
							m_entity.GetComponent<SpeechComponent>().HideBubble();
							patient.m_state.m_waitingForPlayer = false;
							m_entity.GetComponent<ProcedureComponent>().SwitchToNextTreatment();
							m_state.m_oustideRoom = true;
							SwitchState(HospitalizationState.BeingTransportedToTreatment);
							return true;
						}
						// A reserved scene that no stretcher reaches for two in-game hours raises
						// a notice that repeats every two hours.
						if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f))
						{
							m_state.m_timeInState = 0f;
							NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_FOR_TRANSPORT");
						}
					}
					else if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !m_state.m_waitingForBedReported)
					{
						m_state.m_timeInState = 0f;
						m_state.m_waitingForBedReported = true;
						NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_FOR_TREATMENT", StringTable.GetInstance().GetLocalizedText(treatment.DatabaseID.ToString()));
					}
				}
				else
				{
					// No department of the required type exists, so a no-treatment notice is
					// raised on every call that reaches this point.
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_TREATMENT", StringTable.GetInstance().GetLocalizedText(treatment.DatabaseID.ToString()));
				}
				return false;
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
			{
				ReserveDoctor();
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
			{
				return false;
			}
			if (!m_state.m_oustideRoom && m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().IsFree())
			{
				// Observation patients may start only with free equipment; other hospitalizations
				// ignore the equipment rules.
				if (m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION"))
				{
					if (patient.TryToStartScheduledTreatment(EquipmentListRules.ONLY_FREE))
					{
						patient.m_state.m_waitingForPlayer = false;
						SwitchState(HospitalizationState.BeingTreated);
						return true;
					}
				}
				else if (patient.TryToStartScheduledTreatment(EquipmentListRules.IGNORE))
				{
					patient.m_state.m_waitingForPlayer = false;
					SwitchState(HospitalizationState.BeingTreated);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only non-observation examinations are started here, in place or after a stretcher trip.
		/// When one starts it is removed from the planned list and any watching nurse is released.
		/// Observation exams, and attempts that could not start, fall through and return false.
		/// </summary>
		public bool TryToStartScheduledExamination()
		{
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			GameDBExamination examination = procedures.m_state.m_procedureQueue.m_plannedExaminations[0].Entry;
			if (examination.ExaminationType != ExaminationType.OBSERVATION)
			{
				WalkComponent walk = m_entity.GetComponent<WalkComponent>();
				Department department = ((examination.Procedure.DetachedDepartmentRef != null) ? MapScriptInterface.Instance.GetDepartmentOfType(examination.Procedure.DetachedDepartmentRef.Entry) : patient.m_state.m_department.GetEntity());
				Room roomAt = MapScriptInterface.Instance.GetRoomAt(walk.GetCurrentTile(), walk.GetFloorIndex());
				Room room = (MapScriptInterface.Instance.IsRoomValidForExamination(roomAt, examination) ? roomAt : null);
				if (ReserveSceneForExamination(room, department))
				{
					if (room == MapScriptInterface.Instance.GetRoomAt(walk))
					{
						procedures.StartReservedExamination(examination, m_entity);
						m_entity.GetComponent<SpeechComponent>().HideBubble();
						patient.m_state.m_waitingForPlayer = false;
						procedures.m_state.m_procedureQueue.m_plannedExaminations.RemoveAt(0);
						ReleaseWatchingNurse();
						SwitchState(HospitalizationState.BeingExamined);
						return true;
					}
					if (GetTransportedToProcedure())
					{
						procedures.StartReservedExamination(examination, m_entity);
						m_state.m_oustideRoom = true;
						m_entity.GetComponent<SpeechComponent>().HideBubble();
						patient.m_state.m_waitingForPlayer = false;
						procedures.m_state.m_procedureQueue.m_plannedExaminations.RemoveAt(0);
						ReleaseWatchingNurse();
						// Monitoring equipment is turned off before the patient is taken away from
						// the bed.
						StopMonitoring();
						SwitchState(HospitalizationState.BeingTransportedToExamination);
						return true;
					}
					if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !m_state.m_waitingForBedReported)
					{
						m_state.m_timeInState = 0f;
						NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_FOR_EXAMINATION", StringTable.GetInstance().GetLocalizedText(examination.DatabaseID.ToString()));
						m_state.m_waitingForBedReported = true;
					}
				}
				else if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !m_state.m_waitingForBedReported)
				{
					m_state.m_timeInState = 0f;
					m_state.m_waitingForBedReported = true;
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_FOR_EXAMINATION", StringTable.GetInstance().GetLocalizedText(examination.DatabaseID.ToString()));
				}
			}
			// Only a warning; the method still returns false.
			if (!IsHospitalized())
			{
				m_entity.LogWarning("Patient is not hospitalized, but he should be - OBSERVATION");
			}
			return false;
		}

		/// <summary>
		/// Tells the watching nurse the procedure is finished and clears the link, so the nurse is
		/// no longer tied to this patient.
		/// </summary>
		private void ReleaseWatchingNurse()
		{
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			if (patient.m_state.m_watchingNurse != null)
			{
				patient.m_state.m_watchingNurse.GetEntity().GetComponent<BehaviorNurse>().ReceiveMessage(new Message(Messages.NURSE_FINISHED_PROCEDURE));
				patient.m_state.m_watchingNurse = null;
			}
		}

		/// <summary>
		/// Acts only for a diagnosed, not yet treated patient with no planned examinations and no
		/// planned treatments. After trying to schedule treatments it returns true even when
		/// nothing was scheduled. If the main symptom has no treatment in hand or planned, the
		/// patient blocks in BlockedByNoTreatment.
		/// </summary>
		public bool DoctorPlannedTreatment()
		{
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			if (patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null && procedures.m_state.m_procedureQueue.m_plannedExaminations.Count == 0)
			{
				if (patient.m_state.m_medicalCondition.HasBeenTreated(procedures.m_state.m_procedureQueue))
				{
					return false;
				}
				if (procedures.m_state.m_procedureQueue.m_plannedTreatments.Count == 0)
				{
					patient.TryToScheduleTreatments(false);
					GameDBSymptom mainSymptom = patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom();
					if (!procedures.HasTreatmentForSymptom(mainSymptom) && !procedures.HasPlannedTreatmentForSymptom(mainSymptom))
					{
						NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_TREATMENT", StringTable.GetInstance().GetLocalizedText(mainSymptom.Treatments[0].Entry.DatabaseID.ToString()));
						SwitchState(HospitalizationState.BlockedByNoTreatment);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// All five conditions must hold: condition treated, prescribed time passed, patient in
		/// their room, nothing planned, and patient hours open unless on observation. ICU stays end
		/// by resetting the hospitalization and returning whatever CheckPatientPlacement returns.
		/// Other stays end with a wait for the player or with SendHome.
		/// </summary>
		public bool IsHospitalizationOver()
		{
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			if (patient.m_state.m_medicalCondition.HasBeenTreated(procedures.m_state.m_procedureQueue) && IsHospitalizationTimeOver() && !m_state.m_oustideRoom && IsNothingPlanned() && (DayTime.Instance.IsOpenForPatients() || IsOnObservation()))
			{
				m_entity.GetComponent<SpeechComponent>().HideBubble();
				if (m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
				{
					ResetHospitalization();
					if (m_entity.GetComponent<BehaviorPatient>().IsBookmarked())
					{
						NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_ICU_HOSPITALIZATION_OVER");
					}
					return CheckPatientPlacement();
				}
				if (patient.m_state.m_waitingForPlayer || patient.m_state.m_controlMode != PatientControlMode.AI)
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_CONTROLLED_HOSPITALIZATION_OVER");
					SwitchState(HospitalizationState.WaitingToBeReleased);
				}
				else
				{
					SendHome();
					StopMonitoring();
					SwitchState(HospitalizationState.Leaving);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// A patient already on the bed returns to InBed. Otherwise a walking stretcher is sent to
		/// the bed, which is covered only for trauma. If neither works and the bed has another
		/// owner, only a warning is logged.
		/// </summary>
		private void SendBackToRoom()
		{
			if (m_state.m_bed != null && m_entity.GetComponent<WalkComponent>().IsSittingOn(m_state.m_bed.GetEntity()))
			{
				m_state.m_oustideRoom = false;
				SwitchState(HospitalizationState.InBed);
			}
			else if (m_state.m_bed != null && m_entity.GetComponent<StretcherComponent>().SetDestination(m_state.m_bed.GetEntity(), CheckLyingstate(), StretcherUse.RETURN_STRETCHER, BedReservation.FREE_BED, null, MovementType.WALKING))
			{
				StopMonitoring();
				SwitchState(HospitalizationState.BeingTransportedBackToRoom);
			}
			else if (m_state.m_bed.GetEntity().Owner != m_entity)
			{
				m_entity.LogWarning("Who stole my bed");
			}
		}

		/// <summary>
		/// Full discharge. It records the hospitalization, charges insurance when the patient
		/// should pay, updates statistics, objectives and mood, and notifies the doctor. It then
		/// frees the bed across all its composite parts, ends the visitor, restores clothes, turns
		/// monitors off and calls Leave.
		/// </summary>
		private void SendHome()
		{
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			ResetHospitalization();
			if (patient.ShouldPatientPay())
			{
				patient.GetDepartment().Pay(patient.GetInsurancePayment(true), PaymentCategory.INSURANCE_HOSPITALIZED, m_entity);
				m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_PAYS", SoundEventCategory.SFX, 1f, 0f, true, false);
				if (SettingsManager.Instance.m_gameSettings.m_showPaymentsInGame.m_value)
				{
					// The floating notice shows GetInsurancePayment(false), a separate call from
					// the charged GetInsurancePayment(true).
					NotificationManager.GetInstance().AddFloatingIngameNotification(m_entity, "$" + patient.GetInsurancePayment(false), new Color(0.5f, 1f, 0.5f));
				}
			}
			patient.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedPatients++;
			PlayerStatistics.Instance.IncrementStatistic("STAT_TREATED", 1);
			if (patient.m_state.m_fromAmbulance)
			{
				patient.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedAmbulancePatients++;
			}
			Hospital.Instance.UpdateCurrentStatistics();
			InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
			m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_PATIENT_CURED");
			if (patient.m_state.m_doctor.GetEntity() != null)
			{
				patient.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().ReceiveMessage(new Message(Messages.PATIENT_RELEASED));
			}
			if (patient.m_state.m_bookmarked)
			{
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_TREATED");
			}
			m_entity.GetComponent<ProcedureComponent>().FinishIntravenousTreatments();
			m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
			if (m_state.m_bed != null)
			{
				m_state.m_bed.GetEntity().User = null;
				m_state.m_bed.GetEntity().m_state.m_compositeParent.GetEntity().SetOwnerToAllParts(null);
			}
			if (patient.m_state.m_visitor != null)
			{
				patient.m_state.m_visitor.GetEntity().GetComponent<BehaviorVisitor>().Finish();
				patient.m_state.m_visitor = null;
			}
			patient.m_state.m_requestedHospitalizationTreatment = null;
			m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
			StopMonitoring();
			patient.Leave(false, false);
		}

		/// <summary>
		/// Counts the patient as untreated for the department and clears the visitor and the
		/// requested hospitalization. The Idle state set afterwards does not run in Update because
		/// the treatment has just been cleared.
		/// </summary>
		public void TranspotedAway()
		{
			ResetHospitalization();
			m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
			m_entity.GetComponent<BehaviorPatient>().m_state.m_untreated = true;
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor != null)
			{
				m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor.GetEntity().GetComponent<BehaviorVisitor>().Finish();
				m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor = null;
			}
			m_entity.GetComponent<BehaviorPatient>().m_state.m_requestedHospitalizationTreatment = null;
			SwitchState(HospitalizationState.Idle);
		}

		/// <summary>
		/// Chooses the hospitalization treatment and tries to get a bed for it. Returns true when a
		/// treatment was planned, and also when an observation stay simply ends. Returns false when
		/// nothing was planned.
		/// </summary>
		public bool CheckHospitalizationPlace(bool checkICUbed)
		{
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			bool hospitalizationPlanned = false;
			GameDBTreatment treatment;
			// checkICUbed forces an ICU hospitalization and skips the hazard-based choice.
			if (checkICUbed)
			{
				treatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU");
				SetHospitalized(treatment);
				procedures.PlanHospitalization(treatment, false, false);
				m_state.m_elapsedHospitalizationTime = 0f;
				m_state.m_prescribedHospitalizationTime = treatment.DurationHours;
				procedures.ForcePlannedHospitalizationToFront();
				hospitalizationPlanned = true;
			}
			else
			{
				// An observation patient whose worst possible hazard is Low leaves hospitalization
				// entirely, freeing the bed, and returns to BehaviorPatient as Idle.
				if (m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION") && m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetWorstPossibleHazard() == SymptomHazard.Low)
				{
					ResetHospitalization();
					m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
					m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
					if (m_state.m_bed != null)
					{
						m_state.m_bed.GetEntity().User = null;
						m_state.m_bed.GetEntity().m_state.m_compositeParent.GetEntity().SetOwnerToAllParts(null);
					}
					m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState = PatientState.Idle;
					return true;
				}
				GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
				bool isEmergency = m_entity.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType() == emergency;
				// Patients with no active event, a known hazard below High and no immobile symptom
				// get observation in emergency and normal elsewhere. All others get trauma in
				// emergency and high priority elsewhere.
				if (m_entity.GetComponent<BehaviorPatient>().m_state.m_eventState == PatientEventState.NONE && m_entity.GetComponent<BehaviorPatient>().GetWorstKnownHazard() < SymptomHazard.High && !m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.HasImmobileSymptom())
				{
					if (isEmergency)
					{
						treatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");
					}
					else
					{
						treatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL");
					}
				}
				else if (isEmergency)
				{
					treatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA");
				}
				else
				{
					treatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY");
				}
				// A treatment only replaces the current one when its procedure has a higher
				// hospitalization level, so a stay never drops to a lower level here. For example,
				// a high-priority patient re-evaluated as normal keeps high priority.
				if (m_state.m_hospitalizationTreatment == null || treatment.Procedure.HospitalizationLevel > m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel)
				{
					SetHospitalized(treatment);
					procedures.PlanHospitalization(treatment, false, false);
					m_state.m_elapsedHospitalizationTime = 0f;
					m_state.m_prescribedHospitalizationTime = treatment.DurationHours;
					procedures.ForcePlannedHospitalizationToFront();
					hospitalizationPlanned = true;
				}
				// A hospitalization tied to a planned surgery is applied the same way when its
				// level is higher than the current one.
				GameDBTreatment surgeryHospitalizationTreatment = procedures.GetSurgeryHospitalizationTreatment();
				if (m_state.m_hospitalizationTreatment == null || (surgeryHospitalizationTreatment != null && surgeryHospitalizationTreatment.Procedure.HospitalizationLevel > m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel))
				{
					SetHospitalized(surgeryHospitalizationTreatment);
					procedures.PlanHospitalization(surgeryHospitalizationTreatment, false, false);
					m_state.m_elapsedHospitalizationTime = 0f;
					m_state.m_prescribedHospitalizationTime = surgeryHospitalizationTreatment.DurationHours;
					procedures.ForcePlannedHospitalizationToFront();
					hospitalizationPlanned = true;
				}
			}
			// Whichever hospitalization treatment sits first in the plan becomes the current one,
			// and its elapsed time restarts from zero.
			if (procedures.m_state.m_procedureQueue.m_plannedTreatments.Count > 0 && procedures.m_state.m_procedureQueue.m_plannedTreatments[0].Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
			{
				GameDBTreatment plannedTreatment = procedures.m_state.m_procedureQueue.m_plannedTreatments[0].Entry;
				SetHospitalized(plannedTreatment);
				m_state.m_elapsedHospitalizationTime = 0f;
				m_state.m_prescribedHospitalizationTime = plannedTreatment.DurationHours;
				hospitalizationPlanned = true;
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
			{
				ReserveDoctor();
			}
			// A found bed starts the stretcher trip right away; otherwise the patient waits for a
			// bed.
			if (hospitalizationPlanned)
			{
				if (CheckForBed())
				{
					SwitchState(HospitalizationState.BeingTransportedBackToRoom);
				}
				else
				{
					SwitchState(HospitalizationState.WaitingForBed);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Looks for the closest free object tagged hospitalization in the patient's department, in
		/// a room of the first required room type for the current treatment. On success a running
		/// stretcher is sent there, covered for trauma, and the bed is switched.
		/// </summary>
		private bool CheckForBed()
		{
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			if (procedures.m_state.m_procedureQueue.m_plannedTreatments.Count == 0 && m_state.m_hospitalizationTreatment == null)
			{
				return false;
			}
			WalkComponent walk = m_entity.GetComponent<WalkComponent>();
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(walk.GetCurrentTile(), walk.GetFloorIndex(), patient.GetDepartment(), new string[1] { "hospitalization" }, AccessRights.STAFF, m_state.m_hospitalizationTreatment.Entry.Procedure.RequiredRoomTypes[0].Entry);
			if (tileObject != null && m_entity.GetComponent<StretcherComponent>().SetDestination(tileObject, (m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA")) ? LyingState.COVERED : LyingState.UNCOVERED, StretcherUse.RETURN_STRETCHER, BedReservation.FREE_BED, null, MovementType.RUNNING))
			{
				// The bed is only switched once the stretcher accepted the destination, so a
				// failed request leaves the old bed assigned.
				SwitchBed(tileObject);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Both checks run on the same frame. The long-wait notice is sent once per wait, because
		/// the flag is only cleared when a transport arrives.
		/// </summary>
		private void UpdateStateWaitingForBed()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			if (CheckForBed())
			{
				SwitchState(HospitalizationState.BeingTransportedBackToRoom);
			}
			if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !m_state.m_waitingForBedReported)
			{
				m_state.m_timeInState = 0f;
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_FOR_BED", StringTable.GetInstance().GetLocalizedText(m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString()));
				m_state.m_waitingForBedReported = true;
			}
		}

		/// <summary>
		/// Picks a normal or high-priority ward by known hazard and mobility, and on success
		/// switches both bed and treatment to match. Note that the bed search uses a walking
		/// stretcher, unlike the running one in CheckForBed.
		/// </summary>
		private void UpdateStateFindingNewBed()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			WalkComponent walk = m_entity.GetComponent<WalkComponent>();
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			GameDBRoomType roomType;
			GameDBTreatment treatment;
			if (m_entity.GetComponent<BehaviorPatient>().GetWorstKnownHazard() < SymptomHazard.High && !m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.HasImmobileSymptom())
			{
				roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INPATIENT_WARD");
				treatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL");
			}
			else
			{
				roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD");
				treatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY");
			}
			TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(walk.GetCurrentTile(), walk.GetFloorIndex(), patient.GetDepartment(), new string[1] { "hospitalization" }, AccessRights.STAFF, roomType);
			if (tileObject != null && m_entity.GetComponent<StretcherComponent>().SetDestination(tileObject, LyingState.COVERED, StretcherUse.RETURN_STRETCHER, BedReservation.FREE_BED, null, MovementType.WALKING))
			{
				SwitchBed(tileObject);
				// Passing the bed again also stores it through SetHospitalized, after SwitchBed
				// has already set it.
				SetHospitalized(treatment, tileObject);
				SwitchState(HospitalizationState.BeingTransportedBackToRoom);
			}
			// Same once-per-wait long-wait notice as in WaitingForBed.
			if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !m_state.m_waitingForBedReported)
			{
				m_state.m_timeInState = 0f;
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_FOR_BED", StringTable.GetInstance().GetLocalizedText(m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString()));
				m_state.m_waitingForBedReported = true;
			}
		}

		/// <summary>
		/// Gives up the old bed by clearing the owner on all of its composite parts, or only warns
		/// if that bed entity no longer exists. The new bed then gets this patient as owner, set on
		/// the given object only.
		/// </summary>
		public void SwitchBed(TileObject bed)
		{
			if (m_state.m_bed != null && !m_state.m_bed.CheckEntity())
			{
				Debug.LogWarning("Current bed got deleted!");
			}
			else if (m_state.m_bed != null && m_state.m_bed.GetEntity().Owner != null)
			{
				m_state.m_bed.GetEntity().m_state.m_compositeParent.GetEntity().SetOwnerToAllParts(null);
			}
			m_entity.GetComponent<HospitalizationComponent>().m_state.m_bed = bed;
			bed.Owner = m_entity;
		}

		/// <summary>
		/// Sends a walking stretcher to the transport_point part of the reserved procedure's first
		/// equipment. Whether the bed stays reserved depends on CheckBedReservation.
		/// </summary>
		private bool GetTransportedToProcedure()
		{
			TileObject partWithTag = m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().GetEquipment(0)
				.GetPartWithTag("transport_point");
			if (partWithTag != null && m_entity.GetComponent<StretcherComponent>().SetDestination(partWithTag, LyingState.UNCOVERED, StretcherUse.RETURN_STRETCHER, CheckBedReservation(), null, MovementType.WALKING))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The bed stays reserved when the patient is in the same room as their bed, and is freed
		/// when the patient is elsewhere or the bed entity is gone.
		/// </summary>
		private BedReservation CheckBedReservation()
		{
			BedReservation result = BedReservation.KEEP_BED_RESERVED;
			if (m_state.m_bed.GetEntity() != null)
			{
				Room roomAt = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
				if (roomAt == MapScriptInterface.Instance.GetRoomAt(m_state.m_bed.GetEntity().m_state.m_position, m_state.m_bed.GetEntity().GetFloorIndex()))
				{
					result = BedReservation.KEEP_BED_RESERVED;
				}
				else
				{
					result = BedReservation.FREE_BED;
				}
			}
			else
			{
				result = BedReservation.FREE_BED;
			}
			return result;
		}

		/// <summary>
		/// Any procedure script already reserved counts as success, whatever procedure it belongs
		/// to; otherwise the first planned examination is reserved.
		/// </summary>
		private bool ReserveSceneForExamination(Room room, Department department)
		{
			if (m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null)
			{
				return true;
			}
			if (m_entity.GetComponent<ProcedureComponent>().ReserveExamination(m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations[0].Entry, m_entity, department, room, AccessRights.PATIENT_PROCEDURE))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same as the examination version, but reserves the first planned treatment.
		/// </summary>
		private bool ReserveSceneForTreatment(Room room, Department department)
		{
			if (m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null)
			{
				return true;
			}
			if (m_entity.GetComponent<ProcedureComponent>().ReserveTreatment(m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatments[0].Entry, m_entity, department, room, AccessRights.PATIENT_PROCEDURE))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the live state object, not a copy made here.
		/// </summary>
		public override object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Decides whether the patient should move to another department. A transfer is considered
		/// when the stay is not ICU, or when the ICU time is over and the target department
		/// differs. A pending ICU surgery hospitalization forces a move to the ICU department. With
		/// no move, CheckHospitalizationPlace runs; checkICUbed is set only on the ICU surgery
		/// path.
		/// </summary>
		public bool CheckPatientPlacement()
		{
			GameDBDepartment targetDepartmentType = m_entity.GetComponent<BehaviorPatient>().BelongsToDepartment();
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			GameDBTreatment surgeryHospitalizationTreatment = procedures.GetSurgeryHospitalizationTreatment();
			Department department = null;
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			bool checkICUbed = false;
			if (m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") || DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_state.m_elapsedHospitalizationTime) > m_state.m_prescribedHospitalizationTime)
			{
				if (targetDepartmentType != m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry)
				{
					// Among departments of the target type, the least busy one is chosen.
					department = MapScriptInterface.Instance.GetLeastBusyDepartmentOfType(targetDepartmentType);
				}
			}
			if (surgeryHospitalizationTreatment != null && m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") && surgeryHospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
			{
				department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
				checkICUbed = true;
			}
			if (department != null)
			{
				// A department with working hospitalization takes the patient, and true is
				// returned without replanning here.
				if (department.HasWorkingHospitalization())
				{
					m_entity.Log("Department changed to " + department.GetDepartmentType().DatabaseID);
					patient.ChangeDepartment(department, true);
					return true;
				}
				// The notice and the switch to NoHospitalization happen only once, because
				// UpdateStateNoHospitalization keeps calling this method while already in that
				// state.
				if (m_state.m_hospitalizationState != HospitalizationState.NoHospitalization)
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_HOSPITALIZATION_ON_DEPARTMENT", StringTable.GetInstance().GetLocalizedText(department.GetDepartmentType()));
					SwitchState(HospitalizationState.NoHospitalization);
				}
				return false;
			}
			if (CheckHospitalizationPlace(checkICUbed))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sent-away or sent-home patients wait for an ambulance. Otherwise placement is retried on
		/// every frame; placement runs first in the condition, so the half-hour timeout only
		/// applies after a failed attempt.
		/// </summary>
		public void UpdateStateNoHospitalization()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway || m_entity.GetComponent<BehaviorPatient>().m_state.m_sentHome)
			{
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
			}
			else if (!CheckPatientPlacement() && m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_TREATMENT_TAKEN_AWAY");
				m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				SwitchState(HospitalizationState.WaitingForTransport);
			}
		}

		/// <summary>
		/// Cancels all planned hospitalizations, closes the previous treatment as finished when it
		/// is a different one, stores the new treatment and suppresses symptoms for it. The bed is
		/// replaced only when one is given.
		/// </summary>
		public void SetHospitalized(GameDBTreatment treatment, TileObject bed = null)
		{
			m_entity.GetComponent<ProcedureComponent>().CancelPlannedHospitalizations();
			if (m_state.m_hospitalizationTreatment != null && m_state.m_hospitalizationTreatment != treatment)
			{
				m_entity.GetComponent<ProcedureComponent>().AddFinishedHospitalization(m_state.m_hospitalizationTreatment.Entry, DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_state.m_elapsedHospitalizationTime));
			}
			m_state.m_hospitalizationTreatment = treatment;
			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				m_entity.Log("Character " + m_entity.Name + " hospitalization treatment set to " + treatment.DatabaseID);
			}
			m_entity.GetComponent<ProcedureComponent>().SuppressSymptoms(treatment);
			if (bed != null)
			{
				m_state.m_bed = bed;
			}
		}

		/// <summary>
		/// Requires a bed to be assigned.
		/// </summary>
		public bool IsInOwnBed()
		{
			return m_entity.GetComponent<WalkComponent>().IsSittingOn(m_state.m_bed.GetEntity());
		}

		/// <summary>
		/// Spawns a visitor at a random spawn point on the ground floor when the patient has none,
		/// and links it to the patient.
		/// </summary>
		private void CheckVisitor()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor == null)
			{
				Entity entity = LopitalEntityFactory.CreateVisitorForPatient(m_entity, Hospital.Instance.GetGroundFloor(), MapScriptInterface.Instance.GetRandomSpawnPosition());
				Hospital.Instance.GetGroundFloor().AddCharacter(entity);
				m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor = entity;
				m_entity.LogWarning("Visitor spawned!");
			}
		}

		public bool IsHospitalized()
		{
			return m_state.m_hospitalizationTreatment.Entry != null;
		}

		/// <summary>
		/// The first call for an ICU or trauma stay only sets the matching flag. Later calls, while
		/// a flag is set, try to start the stabilization procedure.
		/// </summary>
		public void StabilizationCheck()
		{
			if (m_state.m_icuStabilization || m_state.m_traumaStabilization)
			{
				StabilizationProcedureCheck();
			}
			else if (m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
			{
				m_state.m_icuStabilization = true;
			}
			else if (m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				m_state.m_traumaStabilization = true;
			}
		}

		/// <summary>
		/// Returns false only when a stabilization procedure applies but is not available in the
		/// bed's room. It returns true when one started, when the procedure component is busy, or
		/// when no flag is set. If both flags are set, the trauma procedure wins because it is
		/// assigned second.
		/// </summary>
		public bool StabilizationProcedureCheck()
		{
			if (!m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				GameDBProcedure stabilizationProcedure = null;
				if (m_state.m_icuStabilization)
				{
					stabilizationProcedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_ICU_STABILIZATION");
				}
				if (m_state.m_traumaStabilization)
				{
					stabilizationProcedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_TRAUMA_STABILIZATION");
				}
				if (stabilizationProcedure != null)
				{
					if (m_entity.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(stabilizationProcedure, m_entity, m_entity.GetComponent<BehaviorPatient>().GetDepartment(), MapScriptInterface.Instance.GetRoomAt(m_state.m_bed.GetEntity().m_state.m_position, m_state.m_bed.GetEntity().GetFloorIndex()), AccessRights.STAFF, EquipmentListRules.ANY) == ProcedureSceneAvailability.AVAILABLE)
					{
						m_entity.GetComponent<ProcedureComponent>().StartProcedure(stabilizationProcedure, m_entity, m_entity.GetComponent<BehaviorPatient>().GetDepartment(), MapScriptInterface.Instance.GetRoomAt(m_state.m_bed.GetEntity().m_state.m_position, m_state.m_bed.GetEntity().GetFloorIndex()), AccessRights.STAFF, EquipmentListRules.ANY);
						return true;
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true while a stabilization flag matches the current treatment. Otherwise it
		/// clears both flags as a side effect, so stale flags from an earlier treatment do not
		/// block the patient.
		/// </summary>
		public bool SafetyStabilizationCheck()
		{
			if (m_state.m_icuStabilization && m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
			{
				return true;
			}
			if (m_state.m_traumaStabilization && m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				return true;
			}
			m_state.m_traumaStabilization = false;
			m_state.m_icuStabilization = false;
			return false;
		}

		/// <summary>
		/// Immobile symptoms keep the patient in bed for needs and free time.
		/// </summary>
		public bool IsAllowedToWalk()
		{
			return !m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.HasImmobileSymptom();
		}

		public bool IsHospitalizedSleeping()
		{
			return m_state.m_hospitalizationState == HospitalizationState.Sleeping;
		}

		/// <summary>
		/// Drops any reserved procedure first, then reserves the collapse procedure with no room.
		/// The notice is chosen by priority: bookmarked patient, then ICU, high-priority or trauma
		/// stays, then the generic one.
		/// </summary>
		public bool TryToCollapseInBed()
		{
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient patient = m_entity.GetComponent<BehaviorPatient>();
			procedures.CancelReservation();
			if (procedures.ReserveProcedure(patient.m_state.m_collapseProcedure.Entry, m_entity, patient.GetDepartment(), null, AccessRights.PATIENT_PROCEDURE, true))
			{
				patient.m_state.m_collapseProcedure = patient.m_state.m_collapseProcedure.Entry;
				m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_COLLAPSE", 5f);
				if (m_entity.GetComponent<BehaviorPatient>().m_state.m_bookmarked)
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_COLLAPSING");
				}
				else if (m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY") || m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") || m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_MONITORED_PATIENT_COLLAPSING");
				}
				else
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PATIENT_COLLAPSING");
				}
				m_entity.GetComponent<ProcedureComponent>().StartReservedProcedure(m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure.Entry, m_entity);
				SwitchState(HospitalizationState.CollapsingInBed);
				return true;
			}
			return false;
		}

		/// <summary>
		/// An observation patient whose worst possible hazard is below Medium ends hospitalization
		/// and returns to BehaviorPatient as Idle; any other patient looks for a new bed.
		/// </summary>
		public void HospitalizationChange()
		{
			if (m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION") && m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetWorstPossibleHazard() < SymptomHazard.Medium)
			{
				m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState = PatientState.Idle;
				ResetHospitalization();
			}
			else
			{
				SwitchState(HospitalizationState.FindNewBed);
			}
		}

		/// <summary>
		/// Only bookmarked patients and high-priority or ICU stays react at once to a newly active
		/// symptom.
		/// </summary>
		public void ActivatedSymptomCheck()
		{
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_bookmarked)
			{
				PlanTheNextStep();
			}
			else if (m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY") || m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
			{
				PlanTheNextStep();
			}
		}

		/// <summary>
		/// A patient who is free now gets SelectNextStep right away. A busy patient only has
		/// preemptive examinations and all treatments planned, which SelectNextStep picks up later.
		/// </summary>
		private void PlanTheNextStep()
		{
			if (IsFree())
			{
				SelectNextStep();
				return;
			}
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			Room room = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
			procedures.PlanPreemptiveExaminationsForMedicalCondition(m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), room, true);
			m_entity.GetComponent<ProcedureComponent>().PlanAllTreatments(m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, true, false);
		}

		/// <summary>
		/// InBed, Eating and Sleeping count as free; every other state is busy.
		/// </summary>
		public bool IsFree()
		{
			if (m_state.m_hospitalizationState != HospitalizationState.InBed && m_state.m_hospitalizationState != HospitalizationState.Eating)
			{
				return m_state.m_hospitalizationState == HospitalizationState.Sleeping;
			}
			return true;
		}

		/// <summary>
		/// ICU gives 0.5, high priority 0.75 and any other stay 1.
		/// </summary>
		public float CheckUpTime()
		{
			if (m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
			{
				return 0.5f;
			}
			if (m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY"))
			{
				return 0.75f;
			}
			return 1f;
		}

		/// <summary>
		/// Only ICU and high-priority stays count as monitored, and only while the patient is free.
		/// </summary>
		public bool IsMonitored()
		{
			if (m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") && m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY"))
			{
				return false;
			}
			return IsFree();
		}

		/// <summary>
		/// Hospitalization time pauses during transports, waits for bed, transport or
		/// stabilization, and in NoHospitalization.
		/// </summary>
		public bool ShouldCoundHospitalizationTime()
		{
			if (m_state.m_hospitalizationState != HospitalizationState.WaitingForTransport && m_state.m_hospitalizationState != HospitalizationState.WaitingForBed && m_state.m_hospitalizationState != HospitalizationState.WaitingForStabilization && m_state.m_hospitalizationState != HospitalizationState.BeingTransportedFromAmbulance && m_state.m_hospitalizationState != HospitalizationState.BeingTransportedFromExamination && m_state.m_hospitalizationState != HospitalizationState.BeingTransportedFromTreatment && m_state.m_hospitalizationState != HospitalizationState.BeingTransportedToExamination && m_state.m_hospitalizationState != HospitalizationState.BeingTransportedToTreatment && m_state.m_hospitalizationState != HospitalizationState.BeingTransportedBackToRoom)
			{
				return m_state.m_hospitalizationState != HospitalizationState.NoHospitalization;
			}
			return false;
		}

		/// <summary>
		/// Releases the doctor only if that doctor's current patient is this patient, then frees
		/// the bed and updates the department's untreated and dead counts. It marks the last
		/// collapse symptom as the cause. With death enabled the patient fades out and ends in
		/// Dead; otherwise the case is lost and an ambulance takes the patient away.
		/// </summary>
		public void Die()
		{
			m_entity.GetComponent<ProcedureComponent>().CancelReservation();
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null)
			{
				BehaviorDoctor doctor = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
				if (doctor != null && doctor.CurrentPatient == m_entity)
				{
					doctor.CurrentPatient = null;
					m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor = null;
				}
			}
			if (m_state.m_bed != null)
			{
				// Only the bed object itself is cleared here, not the other composite parts.
				m_state.m_bed.GetEntity().User = null;
				m_state.m_bed.GetEntity().Owner = null;
			}
			if (m_entity.GetComponent<BehaviorPatient>().m_state.m_department != null)
			{
				Department department = m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity();
				department.RemovePatient(m_entity);
				department.m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
				department.m_departmentPersistentData.m_todaysStatistics.m_deadPatients++;
				m_entity.GetComponent<BehaviorPatient>().m_state.m_untreated = true;
			}
			m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetLastCollapseSymptom().m_killedPatient = true;
			m_entity.GetComponent<SpeechComponent>().HideBubble();
			InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
			if (Hospital.Instance.m_state.m_hospitalConfiguration.m_deathEnabled)
			{
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PATIENT_DIED");
				m_entity.GetComponent<AnimModelComponent>().FadeOut(20f);
				if (m_entity.GetComponent<BehaviorPatient>().m_state.m_eventState == PatientEventState.ACTIVE)
				{
					// An active patient event is moved on to HOSPITAL_FINISHED.
					m_entity.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.HOSPITAL_FINISHED;
				}
				SwitchState(HospitalizationState.Dead);
			}
			else
			{
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LOST_CASE");
				SwitchState(HospitalizationState.AlmostDeadWaitingForTransport);
			}
		}

		/// <summary>
		/// Sets the first two composite parts of the bed to frame 1 when covered and to frame 0
		/// otherwise. Only a covered patient gets the lying head animation, with the oxygen variant
		/// when the oxygen mask flag is set.
		/// </summary>
		public void GetCovered(LyingState lyingState)
		{
			int partIndex = 0;
			foreach (EntityIDPointer<TileObject> part in m_state.m_bed.GetEntity().m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts)
			{
				if (partIndex < 2)
				{
					TileObject bedPart = part.GetEntity();
					bedPart.GetComponent<AnimatedObjectComponent>().ForceFrame((lyingState == LyingState.COVERED) ? 1 : 0);
				}
				partIndex++;
			}
			if (lyingState != LyingState.COVERED)
			{
				return;
			}
			if (m_state.m_oxygenMask)
			{
				m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_oxygen", true);
			}
			else
			{
				m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head", true);
			}
		}

		/// <summary>
		/// Covered for trauma stays, uncovered for all others.
		/// </summary>
		private LyingState CheckLyingstate()
		{
			LyingState result = LyingState.UNCOVERED;
			if (m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				result = LyingState.COVERED;
				return result;
			}
			return LyingState.UNCOVERED;
		}

		private bool IsHospitalizationTimeOver()
		{
			// Elapsed real seconds are converted to in-game hours and must strictly exceed the
			// prescription, so with 24 prescribed hours, exactly 24 elapsed is not yet over.
			return DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_state.m_elapsedHospitalizationTime) > m_state.m_prescribedHospitalizationTime;
		}

		/// <summary>
		/// True only when both planned treatments and planned examinations are empty.
		/// </summary>
		private bool IsNothingPlanned()
		{
			ProcedureComponent procedures = m_entity.GetComponent<ProcedureComponent>();
			if (procedures.m_state.m_procedureQueue.m_plannedTreatments.Count == 0)
			{
				return procedures.m_state.m_procedureQueue.m_plannedExaminations.Count == 0;
			}
			return false;
		}

		private bool IsOnObservation()
		{
			return m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");
		}

		/// <summary>
		/// Safe to call without a treatment; it returns null then.
		/// </summary>
		public GameDBTreatment GetHospitalizationTreatment()
		{
			if (m_state.m_hospitalizationTreatment == null)
			{
				return null;
			}
			return m_state.m_hospitalizationTreatment.Entry;
		}

		/// <summary>
		/// Returns true whenever a valid room of the treatment's first required room type exists in
		/// the department, whether or not a bed was found. The patient is then either moved there
		/// or left waiting for a bed.
		/// </summary>
		private bool FreeDepartmentBedCheck()
		{
			Department department = m_entity.GetComponent<BehaviorPatient>().GetDepartment();
			GameDBRoomType roomType = m_state.m_hospitalizationTreatment.Entry.Procedure.RequiredRoomTypes[0].Entry;
			Room room = MapScriptInterface.Instance.FindValidRoomWithType(roomType, department);
			if (room != null)
			{
				if (CheckForBed())
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_HOSPITALIZED_PATIENT_ROOM_TRANSFER", StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString()));
					SwitchState(HospitalizationState.BeingTransportedBackToRoom);
				}
				else
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_HOSPITALIZED_PATIENT_ROOM_TRANSFER_BED_WAIT", StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString()));
					SwitchState(HospitalizationState.WaitingForBed);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Trauma patients keep their own clothes.
		/// </summary>
		private void ChangeToPajamas()
		{
			if (GetHospitalizationTreatment() != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				m_entity.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[2] { "CLTHSTL_MALE_PAJAMAS", "CLTHSTL_FEMALE_PAJAMAS" }, null);
			}
		}

		/// <summary>
		/// Turns on monitoring equipment within Manhattan distance 3 of the patient's tile;
		/// NORMAL-level stays get none. For example, a patient at (10,5) and a monitor at (12,6)
		/// are 2+1 = 3 apart, which is close enough. Life support and ventilators are only checked
		/// in an intensive care unit, and only after a heart monitor was found.
		/// </summary>
		public void GetMonitored()
		{
			if (m_state.m_hospitalizationTreatment == null || m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel == HospitalizationLevel.NORMAL)
			{
				return;
			}
			Vector2i currentTile = m_entity.GetComponent<WalkComponent>().GetCurrentTile();
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
			if (roomAt == null)
			{
				m_entity.LogWarning("Patient is not in a room when checking for heart monitors");
				return;
			}
			TileObject heartMonitor = MapScriptInterface.Instance.FindClosestObjectWithTags(currentTile, roomAt, new string[1] { "heart_monitoring" });
			if (heartMonitor != null)
			{
				int heartMonitorDistance = System.Math.Abs(currentTile.m_x - heartMonitor.m_state.m_position.m_x) + System.Math.Abs(currentTile.m_y - heartMonitor.m_state.m_position.m_y);
				if (heartMonitorDistance <= 3)
				{
					heartMonitor.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
					// The list is cleared only when a nearby heart monitor is found, so that
					// monitor becomes the first entry.
					m_state.m_monitoringObjects.Clear();
					m_state.m_monitoringObjects.Add(heartMonitor);
				}
				if (roomAt.m_roomPersistentData.m_roomType.Entry == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INTENSIVE_CARE_UNIT"))
				{
					TileObject lifeSupport = MapScriptInterface.Instance.FindClosestObjectWithTags(currentTile, roomAt, new string[1] { "life_support" });
					if (lifeSupport != null)
					{
						int lifeSupportDistance = System.Math.Abs(currentTile.m_x - lifeSupport.m_state.m_position.m_x) + System.Math.Abs(currentTile.m_y - lifeSupport.m_state.m_position.m_y);
						if (lifeSupportDistance <= 3)
						{
							lifeSupport.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
							m_state.m_monitoringObjects.Add(lifeSupport);
						}
					}
					TileObject ventilator = MapScriptInterface.Instance.FindClosestObjectWithTags(currentTile, roomAt, new string[1] { "mechanical_ventilator" });
					if (ventilator != null)
					{
						int ventilatorDistance = System.Math.Abs(currentTile.m_x - ventilator.m_state.m_position.m_x) + System.Math.Abs(currentTile.m_y - ventilator.m_state.m_position.m_y);
						if (ventilatorDistance <= 3)
						{
							ventilator.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
							m_state.m_monitoringObjects.Add(ventilator);
						}
					}
				}
			}
		}

		/// <summary>
		/// Resets every recorded object that still exists to frame 0 and empties the list, so a
		/// second call does nothing.
		/// </summary>
		public void StopMonitoring()
		{
			foreach (EntityIDPointer<TileObject> monitoringObject in m_state.m_monitoringObjects)
			{
				if (monitoringObject.GetEntity() != null)
				{
					monitoringObject.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}
			}
			m_state.m_monitoringObjects.Clear();
		}

		/// <summary>
		/// Skipped when the patient is not in a room or is in a trauma center. Otherwise a free
		/// decoration in the room gives the nice-environment modifier and its absence gives the
		/// ugly one, each replacing the other.
		/// </summary>
		private void CheckRoomSatisfactionBonuses()
		{
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
			if (!(roomAt != null) || !(roomAt.m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_TRAUMA_CENTER")))
			{
				return;
			}
			TileObject decoration = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, m_entity.GetComponent<GridComponent>().GetGridPosition(), roomAt, "decoration", AccessRights.PATIENT, false, null, false);
			if (decoration != null)
			{
				if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT"))
				{
					m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
				}
				m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
				return;
			}
			if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT"))
			{
				m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
			}
			m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
		}

		/// <summary>
		/// Covers the six stretcher transport states.
		/// </summary>
		public bool IsBeingTransported()
		{
			if (m_state.m_hospitalizationState != HospitalizationState.BeingTransportedBackToRoom && m_state.m_hospitalizationState != HospitalizationState.BeingTransportedToExamination && m_state.m_hospitalizationState != HospitalizationState.BeingTransportedToTreatment && m_state.m_hospitalizationState != HospitalizationState.BeingTransportedFromAmbulance && m_state.m_hospitalizationState != HospitalizationState.BeingTransportedFromExamination)
			{
				return m_state.m_hospitalizationState == HospitalizationState.BeingTransportedFromTreatment;
			}
			return true;
		}

		/// <summary>
		/// Covers waiting for stabilization and being stabilized.
		/// </summary>
		public bool IsBeingStabilized()
		{
			if (m_state.m_hospitalizationState != HospitalizationState.WaitingForStabilization)
			{
				return m_state.m_hospitalizationState == HospitalizationState.BeingStabilized;
			}
			return true;
		}
	}
}
