/*
 * Base entity for scripted level logic, where every piece of mutable state lives in one
 * GlobalScriptPersistentData object. That object holds the state name, time in state, float params
 * and objectives, and GetPersistentData returns it. Subclasses override the empty virtual hooks
 * for updates, activation, events and shifts, and move between named states through SwitchState.
 */
using GLib;

namespace Solrelix
{
	public class GlobalScript : Entity
	{
		public GlobalScriptPersistentData m_stateData;
		
		public GlobalScript()
		: base( "EventScript", 97u )
		{
			// Records the concrete subclass name, such as "LevelScriptBenchmark", in the persisted
			// data.
			m_stateData = new GlobalScriptPersistentData();
			m_stateData.m_scriptName = this.GetType().Name;
		}
		
		public override object GetPersistentData()
		{
			return m_stateData;
		}
		
		public virtual void ScriptUpdate( float deltaTime )
		{
		}

		public virtual void Activate()
		{
		}
		
		public float GetParam( int index )
		{
			// The index must lie within m_params; constants such as PARAM_TIME = 0 name the slots.
			return m_stateData.m_params[index];
		}

		public void SetParam( int index, float value )
		{
			m_stateData.m_params[index] = value;
		}

		public virtual bool IsIdle()
		{
			return true;
		}
		
		public virtual void OnGlobalEvent(GlobalEvent globalEvent)
		{
		}
		
		public virtual void OnShiftStart(Shift shift)
		{
		}
		
		public virtual float GetRemainingTimeHours()
		{
			return 0.0f;
		}
		
		protected void SwitchState( string state )
		{
			if( SettingsManager.Instance.m_debugSettings.m_printStateChangesInProcedures.m_value )
			{
				Log( "EventScript " + this.GetType() + ": new state " + state );
			}
			// Resetting the timer makes waits such as the benchmark's two-second delay count from
			// the moment of the switch.
			m_stateData.m_timeInState = 0.0f;
			m_stateData.m_state = state;
		}

		public void ObjectiveRoomsCheck(string roomTypeName)
		{
			foreach ( GlobalScriptObjective objective in m_stateData.m_objectives)
			{
				if(objective is ObjectivePlaceRoom)
				{
					ObjectivePlaceRoom placeRoomObjective = objective as ObjectivePlaceRoom;
					// Compares by database ID text and keeps looping after a match, so every
					// matching place-room objective is marked finished.
					if( placeRoomObjective.m_roomType.Entry.DatabaseID.ToString() == roomTypeName)
					{
						placeRoomObjective.m_finished = true;
					}
				}

			}
		}

		public bool ObjectivesComplete()
		{
			foreach ( GlobalScriptObjective objective in m_stateData.m_objectives)
			{
				if (!objective.IsCompleted())
				{
					return false;
				}
			}
			// Also true when the objective list is empty.
			return true;
		}
		
		public bool CustomObjectiveComplete(GlobalScriptObjective objective)
		{
			if (objective.IsCompleted() )
			{
				return true;
			}

			return false;
			
		}
	}
}
