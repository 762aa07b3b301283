/*
 * Runs a timed natural-disaster event in two waves of patients and settles the outcome once.
 * Activate first spawns mobile patients with staggered visit times under one shared cure
 * objective, then immobile disaster patients that each get their own cure objective, and switches
 * to ACTIVE. ScriptUpdate adds elapsed time and, while ACTIVE, UpdateStateActive ends the event on
 * timeout, a death, a patient sent away, or completed objectives. It then pays a streak-scaled
 * reward or charges a penalty, marks the patients finished, clears the objectives and goes IDLE so
 * GlobalScriptManager removes the script.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class EventScriptNaturalDisaster : GlobalScript
	{
		public const string STATE_ACTIVE = "ACTIVE";
		public const string STATE_IDLE = "IDLE";
		
		public override void Activate()
		{
			NotificationManager.GetInstance().AddMessage( null, "NOTIF_EVENT_START", StringTable.GetInstance().GetLocalizedText( m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].DescriptionLocID ) );
			
			Floor groundFloor = Hospital.Instance.GetGroundFloor();
			for ( int i = 0; i < m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].PatientCount; ++i )
			{
				Vector2i randomSpawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();
				// Patients in the first wave are mobile, unlike the immobile disaster patients
				// spawned below.
				Entity patient = LopitalEntityFactory.CreateCharacterPatient( groundFloor, randomSpawnPosition, m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].MedicalConditions[ Random.Range( 0, m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].MedicalConditions.Length ) ].Entry, PatientMobility.MOBILE, -1 );
				// Random.Range(0, 3) yields 0, 1 or 2, so patient i is due (i + r) × 0.016 hours
				// from now; for example, i = 2 and r = 1 gives 0.048 hours, which spreads the
				// arrivals out.
				patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours() + ( i + Random.Range( 0, 3 ) ) * 0.016f; //add variation
				patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;
				patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
				groundFloor.AddCharacter( patient );

				m_stateData.m_characters.Add( patient );
			}

			// ObjectiveCurePatients stores the list it is given, so this objective holds the same
			// m_characters list, and the disaster patients added to it below are counted in it as
			// well.
			m_stateData.m_objectives.Add(new ObjectiveCurePatients( m_stateData.m_characters));

			// The disaster wave uses its own count and condition list from the variation, and a
			// count of zero skips it.
			for ( int i = 0; i < m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].PatientCountDisaster; ++i )
			{
				Vector2i randomSpawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();
				// The condition index is drawn from MedicalConditionsDisaster, not from
				// MedicalConditions.
				Entity patient = LopitalEntityFactory.CreateCharacterPatient( groundFloor, randomSpawnPosition, m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].MedicalConditionsDisaster[ Random.Range( 0, m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].MedicalConditionsDisaster.Length ) ].Entry, PatientMobility.IMOBILE, -1 );
				patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;
				patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
				groundFloor.AddCharacter( patient );

				m_stateData.m_characters.Add( patient );

				// Each disaster patient also gets a personal objective, so that patient counts
				// both here and in the shared objective.
				m_stateData.m_objectives.Add( new ObjectiveCurePatient( patient ) );
			}
			
			SwitchState( STATE_ACTIVE );
		}
		
		public override void ScriptUpdate( float deltaTime )
		{
			m_stateData.m_timeInState += deltaTime;
			if( m_stateData.m_state == STATE_ACTIVE )
			{
				UpdateStateActive();
			}
		}
		
		private void UpdateStateActive()
		{
			// Any one of these ends the event: the duration is passed, a patient died or was sent
			// away, or every objective is done.
			if( m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds( m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].DurationHours )
			    || CheckDeadPatients()
			    || CheckSentAwayPatients()
				|| ObjectivesComplete() )
			{
				// Only completed objectives count as success, so an end triggered by a timeout or
				// a death in the same tick still pays if they are done.
				if( m_stateData.m_state == STATE_ACTIVE && ObjectivesComplete())
				{
					++Hospital.Instance.m_state.m_dailyStatistics.m_successfullEvents;
					++Hospital.Instance.m_state.m_successfulEventsInARow;
					// The reward is the streak after this success × multiplier × base; for
					// example, a second success in a row with a multiplier of 2 and a base of 500
					// pays 2000.
					int reward = Hospital.Instance.m_state.m_successfulEventsInARow * Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_EVENT_MONEY_MULTIPLIER" ).Value * Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_SUCCESSFUL_EVENT_MONEY_REWARD" ).Value;
					Hospital.Instance.Pay( reward, PaymentCategory.EVENTS );
					string message = StringTable.GetInstance().GetLocalizedText( "EVENT_SUCCESSFUL_TEXT", Hospital.Instance.m_state.m_successfulEventsInARow.ToString(), reward.ToString() );
					NotificationManager.GetInstance().AddMessage( null, "NOTIF_EVENT_SUCCESSFUL", message );
				}
				else
				{
					// Failure resets the streak to zero and charges a fixed penalty taken from the
					// database.
					++Hospital.Instance.m_state.m_dailyStatistics.m_failedEvents;
					Hospital.Instance.m_state.m_successfulEventsInARow = 0;
					int penatly = Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_FAILED_EVENT_MONEY_REWARD" ).Value;
					Hospital.Instance.Spend( penatly, ExpenseCategory.EVENTS );
					NotificationManager.GetInstance().AddMessage( null, "NOTIF_EVENT_FAILED", penatly.ToString() );
				}

				// Both waves are in m_characters, so every patient still present is marked
				// finished; entities that are gone are skipped.
				foreach( EntityIDPointer<Entity> patientPointer in m_stateData.m_characters )
				{
					if( patientPointer.GetEntity() != null )
					{
						patientPointer.GetEntity().GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.EVENT_FINISHED;
					}
				}
				
				// This drops both the shared objective and the personal objectives from the
				// manager's objective totals.
				m_stateData.m_objectives.Clear();
				
				SwitchState( STATE_IDLE );
			}
		}
		
		/// <summary>
		/// Scans both waves of patients and returns on the first one whose death has been
		/// triggered.
		/// </summary>
		private bool CheckDeadPatients()
		{
			foreach( EntityIDPointer<Entity> patientPointer in m_stateData.m_characters )
			{
				if( patientPointer.GetEntity() != null && patientPointer.GetEntity().GetComponent<BehaviorPatient>().m_state.m_deathTriggered )
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Returns true as soon as any patient that still exists has been sent away.
		/// </summary>
		private bool CheckSentAwayPatients()
		{
			foreach( EntityIDPointer<Entity> patientPointer in m_stateData.m_characters )
			{
				if( patientPointer.GetEntity() != null && patientPointer.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway )
				{
					return true;
				}
			}
			
			return false;
		}
		
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
		
		/// <summary>
		/// The duration is converted to real seconds and the elapsed time subtracted before
		/// converting back, so the result is in in-game hours and goes below zero after expiry.
		/// </summary>
		public override float GetRemainingTimeHours()
		{
			float ingameTimeRemaining = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].DurationHours) - m_stateData.m_timeInState;
			return DayTime.Instance.RealTimeSecondsToIngameTimeHours(ingameTimeRemaining);
		}
	}
}
