/*
 * Holds a global script's state as public fields: its name and current state, time spent in that
 * state, characters, objectives, ten float parameters, event, level and variation index. The lists
 * start empty and the parameters start at zero.
 */
using System.Collections.Generic;
using GLib;

namespace Solrelix
{
	public class GlobalScriptPersistentData
	{
		public string m_scriptName;
		public List<EntityIDPointer<Entity>> m_characters;
		public List<GlobalScriptObjective> m_objectives;
		public float[]  m_params = new float[10];
		public float m_timeInState;
		public string m_state;
		public GameDBPointer<GameDBEvent> m_event;
		public GameDBPointer<GameDBCampaignLevel> m_currentLevel;
		public int m_variationIndex;

		public GlobalScriptPersistentData()
		{
			m_characters = new List<EntityIDPointer<Entity>>();
			m_objectives = new List<GlobalScriptObjective>();
		}
	}
}
