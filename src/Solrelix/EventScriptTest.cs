/*
 * Spawns mobile patients with staggered visit times under one shared cure objective and goes IDLE
 * once it is complete, writing a log line. Unlike the other event scripts, it posts no start
 * notification, sets no event flags on the patients, tracks no time and pays or charges nothing,
 * so it ends only when the objective is done.
 */
using UnityEngine;
using GLib;

namespace Solrelix
{
	public class EventScriptTest : GlobalScript
	{
		public const string STATE_ACTIVE = "ACTIVE";
		public const string STATE_IDLE = "IDLE";

		public override void Activate()
		{
			Floor groundFloor = Hospital.Instance.GetGroundFloor();
			for ( int i = 0; i < m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].PatientCount; ++i )
			{
				Vector2i randomSpawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();
				Entity patient = LopitalEntityFactory.CreateCharacterPatient( groundFloor, randomSpawnPosition, m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].MedicalConditions[ Random.Range( 0, m_stateData.m_event.Entry.Variations[m_stateData.m_variationIndex].MedicalConditions.Length ) ].Entry, PatientMobility.MOBILE, -1 );
				patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours() + ( i + Random.Range( 0, 3 ) ) * 0.016f; //add variation
				groundFloor.AddCharacter( patient );
				
				m_stateData.m_characters.Add( patient );
			}
			m_stateData.m_objectives.Add(new ObjectiveCurePatients( m_stateData.m_characters));

			SwitchState( STATE_ACTIVE );
		}

		public override void ScriptUpdate( float deltaTime )
		{
			// With no timeout and no death or sent-away check, the script stays ACTIVE until every
			// patient has been correctly treated.
			if( m_stateData.m_state == STATE_ACTIVE && ObjectivesComplete())
			{
				Debug.Log( "EventScriptTest complete!" );
				SwitchState( STATE_IDLE );
			}
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
