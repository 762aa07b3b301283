/*
 * Keeps the single shared list of running global scripts and passes updates, global events and
 * shift starts to each of them. Update runs every script and removes any that reports idle, which
 * is how finished events leave the list. The objectives of all scripts are exposed as one flat,
 * index-ordered list that follows the script order, for counting and lookup. Saving wraps each
 * script in an EntitySave, and Load hands each saved entry to LopitalEntityFactory.
 */
using System.Collections.Generic;
using GLib;

namespace Solrelix
{
	public class GlobalScriptManager 
	{
		private static readonly GlobalScriptManager sm_instance = new GlobalScriptManager();
		
		public List<GlobalScript> m_scriptEntities;
		public List<GlobalScript> m_scriptEntitiesToDelete;

		private GlobalScriptManager()
		{
			m_scriptEntities = new List<GlobalScript>();
			m_scriptEntitiesToDelete = new List<GlobalScript>();
		}
		
		public static GlobalScriptManager GetInstance()
		{
			return sm_instance;
		}
		
		public void AddScript(GlobalScript script)
		{
			m_scriptEntities.Add( script );
		}
		
		public void RemoveScript( GlobalScript script )
		{
			m_scriptEntities.Remove( script );
		}
		
		/// <summary>
		/// The script's time step is deltaTime × updateCount; for example, 3 updates of 0.02 s give
		/// a step of 0.06 s.
		/// </summary>
		public void Update(int updateCount, float deltaTime)
		{
			foreach( var script in m_scriptEntities )
			{
				script.ScriptUpdate( deltaTime * updateCount );

				// Idle scripts are collected here and removed after the loop, because a List
				// cannot be changed while foreach walks it.
				if( script.IsIdle() )
				{
					m_scriptEntitiesToDelete.Add( script );
				}
			}

			foreach( var script in m_scriptEntitiesToDelete )
			{
				m_scriptEntities.Remove( script );
			}
		}
		
		public void Reset()
		{
			m_scriptEntities.Clear();
		}

		public void OnGlobalEvent(GlobalEvent globalEvent)
		{
			foreach( var script in m_scriptEntities )
			{
				script.OnGlobalEvent( globalEvent );
			}
		}

		public EntityListSave CreateEntityListSave()
		{
			EntityListSave entityListSave = new EntityListSave();
			
			foreach( var script in m_scriptEntities )
			{
				entityListSave.m_entities.Add( new EntitySave( script ) );
			}
			
			return entityListSave;
		}
		
		public void Load( EntityListSave entityListSave )
		{
			if( entityListSave != null && null != entityListSave.m_entities )
			{
				foreach( EntitySave entity in entityListSave.m_entities )
				{
					LopitalEntityFactory.LoadEntity( entity, null );
				}
			}
		}

		public int GetTotalObjectiveCount()
		{
			int totalObjectivesCount = 0;

			foreach ( GlobalScript script in m_scriptEntities )
			{
				totalObjectivesCount += script.m_stateData.m_objectives.Count;
			}

			return totalObjectivesCount;
		}

		/// <summary>
		/// Objective counts are summed in list order; with scripts holding 2 and 3 objectives,
		/// index 3 is not below 2 but is below 5, so the second script is returned. An index past
		/// the total returns null.
		/// </summary>
		public GlobalScript GetScriptForObjective(int index)
		{
			int localObjectiveCount = 0;
			
			foreach ( GlobalScript script in m_scriptEntities )
			{
				
				localObjectiveCount += script.m_stateData.m_objectives.Count;
				if ( index < localObjectiveCount )
				{
					return script;
				}
			}

			return null;
		}

		public GlobalScript GetScriptForEvent(GameDBEvent gameDbEvent)
		{
			foreach ( GlobalScript script in m_scriptEntities )
			{
				// The cast to object forces a reference comparison, so only a script holding this
				// exact database entry matches.
				if( (object)script.m_stateData.m_event.Entry == (object)gameDbEvent )
				{
					return script;
				}
			}

			return null;
		}

		/// <summary>
		/// Walks the same flat order as GetScriptForObjective; with 2 and 3 objectives, index 3 is
		/// the second objective of the second script.
		/// </summary>
		public GlobalScriptObjective GetObjective(int index)
		{
			int localObjectiveCount = 0;
			
			foreach ( GlobalScript script in m_scriptEntities )
			{
				foreach ( GlobalScriptObjective objective in script.m_stateData.m_objectives )
				{
					if ( index == localObjectiveCount)
					{
						return objective;
					}
					localObjectiveCount++;
				}
			}

			return null;
		}

		/// <summary>
		/// Only scripts tied to a database event are counted; a script with no event entry is
		/// treated as a level script by HasLevelScript.
		/// </summary>
		public int GetEventCount()
		{
			int count = 0;
			foreach ( GlobalScript script in m_scriptEntities )
			{
				if( script.m_stateData.m_event.Entry != null)
				{
					count++;
				}
			}
			return count;
		}
		
		public bool HasLevelScript()
		{
			foreach ( GlobalScript script in m_scriptEntities )
			{
				if( script.m_stateData.m_event.Entry == null )
				{
					return true;
				}
			}
			return false;
		}

		public void OnShiftStart(Shift shift)
		{
			foreach( var script in m_scriptEntities )
			{
				script.OnShiftStart( shift );
			}
		}
	}
}
