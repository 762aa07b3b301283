/*
 * Runs a timed crash event that puts immobile patients on the ground floor, each with its own cure
 * objective, and settles the outcome once. Activate spawns the patients, records them and their
 * objectives in m_stateData and switches to ACTIVE. ScriptUpdate then adds elapsed time each tick
 * and, while ACTIVE, lets UpdateStateActive test the end conditions. When one is met, the hospital
 * is paid or charged, the patients are marked finished, the objectives are cleared and the script
 * goes IDLE, which IsIdle reports so GlobalScriptManager drops it.
 */
using UnityEngine;
using GLib;

namespace Solrelix
{
	public class EventScriptCrash : GlobalScript
	{
		public const string STATE_ACTIVE = "ACTIVE";
		public const string STATE_IDLE = "IDLE";

		public override void Activate()
		{
			NotificationManager.GetInstance().AddMessage( null, "NOTIF_EVENT_START", StringTable.GetInstance().GetLocalizedText( m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].DescriptionLocID ) );

			Floor groundFloor = Hospital.Instance.GetGroundFloor();
			// The chosen variation sets how many patients spawn; a count of zero spawns none and
			// adds no objectives.
			for ( int i = 0; i < m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].PatientCount; ++i )
			{
				Vector2i randomSpawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();
				// The int overload of Random.Range excludes its upper bound, so the index runs
				// from 0 to Length - 1 and every listed condition can be drawn.
				Entity patient = LopitalEntityFactory.CreateCharacterPatient( groundFloor, randomSpawnPosition, m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].MedicalConditions[ Random.Range( 0, m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].MedicalConditions.Length ) ].Entry, PatientMobility.IMOBILE, -1 );
				patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;
				patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
				groundFloor.AddCharacter( patient );
				
				m_stateData.m_characters.Add( patient );

				// Each patient gets a separate objective, so the manager's flattened objective
				// list shows one entry per patient.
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
			// The event ends when the in-state time passes the variation's duration converted to
			// real seconds, when any patient has died or been sent away, or when all objectives
			// are complete.
			if( m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds( m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].DurationHours )
			    || CheckDeadPatients()
			    || CheckSentAwayPatients()
				|| ObjectivesComplete() )
			{
				// Success depends only on the objectives, so an end that also sees a timeout or a
				// death in the same tick still pays if every objective is done.
				if( m_stateData.m_state == STATE_ACTIVE && ObjectivesComplete() )
				{
					++Hospital.Instance.m_state.m_dailyStatistics.m_successfullEvents;
					++Hospital.Instance.m_state.m_successfulEventsInARow;
					// The streak is incremented first, so the first success counts as 1; for
					// example, a third success in a row with a multiplier of 2 and a base of 1000
					// pays 3 × 2 × 1000 = 6000.
					int reward = Hospital.Instance.m_state.m_successfulEventsInARow * Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_EVENT_MONEY_MULTIPLIER" ).Value * Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_SUCCESSFUL_EVENT_MONEY_REWARD" ).Value;
					Hospital.Instance.Pay( reward, PaymentCategory.EVENTS );
					string message = StringTable.GetInstance().GetLocalizedText( "EVENT_SUCCESSFUL_TEXT", Hospital.Instance.m_state.m_successfulEventsInARow.ToString(), reward.ToString() );
					NotificationManager.GetInstance().AddMessage( null, "NOTIF_EVENT_SUCCESSFUL", message );
				}
				else
				{
					++Hospital.Instance.m_state.m_dailyStatistics.m_failedEvents;
					// Any failure resets the streak, so the next success starts again at the base
					// reward.
					Hospital.Instance.m_state.m_successfulEventsInARow = 0;
					int penatly = Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_FAILED_EVENT_MONEY_REWARD" ).Value;
					Hospital.Instance.Spend( penatly, ExpenseCategory.EVENTS );
					NotificationManager.GetInstance().AddMessage( null, "NOTIF_EVENT_FAILED", penatly.ToString() );
				}

				// Pointers whose entity no longer resolves are skipped; only patients still
				// present are marked finished.
				foreach( EntityIDPointer<Entity> patientPointer in m_stateData.m_characters )
				{
					if( patientPointer.GetEntity() != null )
					{
						patientPointer.GetEntity().GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.EVENT_FINISHED;
					}
				}
				
				// Clearing the objectives removes them from the totals that GlobalScriptManager
				// counts across scripts.
				m_stateData.m_objectives.Clear();
				SwitchState( STATE_IDLE );
			}
		}

		/// <summary>
		/// Returns on the first patient whose death has been triggered; patients whose entity is
		/// gone do not count.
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
		/// Same scan as CheckDeadPatients, but for patients flagged as sent away.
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
		/// Converts the duration to real seconds, subtracts the time already spent, and converts
		/// back to in-game hours; once the duration has passed, the result is negative.
		/// </summary>
		public override float GetRemainingTimeHours()
		{
			float ingameTimeRemaining = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].DurationHours) - m_stateData.m_timeInState;
			return DayTime.Instance.RealTimeSecondsToIngameTimeHours(ingameTimeRemaining);
		}
	}
}
