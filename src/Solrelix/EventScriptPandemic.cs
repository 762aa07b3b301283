/*
 * Runs a timed pandemic event that sends a stream of mobile patients to the hospital under a
 * single shared cure objective. Activate spawns the patients with staggered visit times, records
 * them in m_stateData, adds one ObjectiveCurePatients covering all of them and switches to ACTIVE.
 * ScriptUpdate adds elapsed time and, while ACTIVE, UpdateStateActive ends the event on timeout, a
 * death, a patient sent away, or completed objectives. It then pays a streak-scaled reward or
 * charges a penalty, marks the patients finished, clears the objectives and goes IDLE for
 * GlobalScriptManager to remove.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class EventScriptPandemic : GlobalScript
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
				Entity patient = LopitalEntityFactory.CreateCharacterPatient( groundFloor, randomSpawnPosition, m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].MedicalConditions[ Random.Range( 0, m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].MedicalConditions.Length ) ].Entry, PatientMobility.MOBILE, -1 );
				// The visit time is the current hour plus (i + r) × 0.016 with r in 0..2; patient
				// 0 with r = 0 is due at once, and later patients come steadily later.
				patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours() + ( i + Random.Range( 0, 3 ) ) * 0.016f; //add variation
				patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;
				patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
				groundFloor.AddCharacter( patient );
				
				m_stateData.m_characters.Add( patient );
			}

			// One objective covers the whole group, so the event succeeds only when every patient
			// has been correctly treated.
			m_stateData.m_objectives.Add(new ObjectiveCurePatients( m_stateData.m_characters));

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
			// The time limit is compared in real seconds, so the duration in hours is converted on
			// every check.
			if( m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds( m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].DurationHours )
			    || CheckDeadPatients()
			    || CheckSentAwayPatients()
				|| ObjectivesComplete() )
			{
				// A tick that meets both an end condition and completed objectives is counted as a
				// success.
				if( m_stateData.m_state == STATE_ACTIVE && ObjectivesComplete() )
				{
					++Hospital.Instance.m_state.m_dailyStatistics.m_successfullEvents;
					++Hospital.Instance.m_state.m_successfulEventsInARow;
					// Example: a fourth success in a row with a multiplier of 1 and a base of 250
					// pays 4 × 1 × 250 = 1000.
					int reward = Hospital.Instance.m_state.m_successfulEventsInARow * Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_EVENT_MONEY_MULTIPLIER" ).Value * Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_SUCCESSFUL_EVENT_MONEY_REWARD" ).Value;
					Hospital.Instance.Pay( reward, PaymentCategory.EVENTS );
					string message = StringTable.GetInstance().GetLocalizedText( "EVENT_SUCCESSFUL_TEXT", Hospital.Instance.m_state.m_successfulEventsInARow.ToString(), reward.ToString() );
					NotificationManager.GetInstance().AddMessage( null, "NOTIF_EVENT_SUCCESSFUL", message );
				}
				else
				{
					// A failure counts toward the daily statistics, resets the streak and spends
					// the penalty under the events category.
					++Hospital.Instance.m_state.m_dailyStatistics.m_failedEvents;
					Hospital.Instance.m_state.m_successfulEventsInARow = 0;
					int penatly = Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_FAILED_EVENT_MONEY_REWARD" ).Value;
					Hospital.Instance.Spend( penatly, ExpenseCategory.EVENTS );
					NotificationManager.GetInstance().AddMessage( null, "NOTIF_EVENT_FAILED", penatly.ToString() );
				}

				// Patients whose entity can no longer be found are skipped when they are marked
				// finished.
				foreach( EntityIDPointer<Entity> patientPointer in m_stateData.m_characters )
				{
					if( patientPointer.GetEntity() != null )
					{
						patientPointer.GetEntity().GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.EVENT_FINISHED;
					}
				}
				
				// After this the script adds no objectives to the manager's totals, and the IDLE
				// switch below gets it removed on the same update.
				m_stateData.m_objectives.Clear();
				
				SwitchState( STATE_IDLE );
			}
		}
		
		/// <summary>
		/// One dead patient is enough to end the pandemic early.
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
		/// One patient sent away is enough to end the pandemic early.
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
		/// The result is the time left in in-game hours and is negative once the duration has
		/// passed.
		/// </summary>
		public override float GetRemainingTimeHours()
		{
			float ingameTimeRemaining = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].DurationHours) - m_stateData.m_timeInState;
			return DayTime.Instance.RealTimeSecondsToIngameTimeHours(ingameTimeRemaining);
		}
	}
}
