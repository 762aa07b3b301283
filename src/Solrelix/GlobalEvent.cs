/*
 * Carries game events to scripted level logic, and includes a benchmark script that measures frame
 * rate. A GlobalEvent is a type plus optional fields (database ID, entity, value, department), and
 * only the fields that event needs are filled. GlobalEventManager logs each event and hands it to
 * GlobalScriptManager for dispatch. LevelScriptBenchmark waits two seconds, then counts 60 frames
 * while summing their time, and then shows the average FPS and hardware details. A later
 * TUTORIAL_CLICKED_NEXT event returns the game to the title screen.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Solrelix
{
    public class GlobalEvent
    {
        public GlobalEventType m_eventType;
        public string m_databaseID;
        public GLib.EntityIDPointer<GLib.Entity> m_entity;
        public int m_value;
        public GameDBPointer<GameDBDepartment> m_department;
    }
    public class GlobalEventManager
    {
		/// <summary>
		/// Created eagerly when the class is first used, so Instance never returns null.
		/// </summary>
		private static readonly GlobalEventManager sm_instance = new GlobalEventManager();

		public static GlobalEventManager Instance
		{
			get
			{
				return sm_instance;
			}
		}
		public void OnGlobalEvent(GlobalEvent globalEvent)
		{
			// The database ID is added to the log line only when it is non-empty, so events
			// without one log just their type.
			Debug.Log("Global event " + globalEvent.m_eventType + " " + ((!string.IsNullOrEmpty(globalEvent.m_databaseID)) ? globalEvent.m_databaseID : string.Empty));
			GlobalScriptManager.GetInstance().OnGlobalEvent(globalEvent);
		}
    }
	public class LevelScriptBenchmark : GlobalScript
	{
		const string STATE_BENCHMARK_WAITING = "STATE_BENCHMARK_WAITING";
		const string STATE_BENCHMARK_RUNNING = "STATE_BENCHMARK_RUNNING";
		const string STATE_BENCHMARK_DONE = "STATE_BENCHMARK_DONE";
		const int PARAM_TIME = 0;
		const int PARAM_FRAMES = 1;
		public LevelScriptBenchmark()
		{
		}

		public override void Activate()
		{
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BENCHMARK", 384, false, string.Empty);
			SwitchState(STATE_BENCHMARK_WAITING);
		}
		public override void ScriptUpdate(float deltaTime)
		{
			// SwitchState sets this back to zero, so each state measures its own elapsed time.
			m_stateData.m_timeInState += deltaTime;
			if (m_stateData.m_state == STATE_BENCHMARK_WAITING)
			{
				// Gives the scene two seconds after Activate before measuring starts.
				if (m_stateData.m_timeInState > 2.0f)
				{
					SwitchState(STATE_BENCHMARK_RUNNING);
				}
			}
			else if (m_stateData.m_state == STATE_BENCHMARK_RUNNING)
			{
				// Frame count and total time are stored as float params in the persistent state,
				// not as fields.
				if (GetParam(PARAM_FRAMES) >= 60)
				{
					SwitchState(STATE_BENCHMARK_DONE);
					TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BENCHMARK_DONE", 384, true, string.Empty);
					TutorialController.Instance.ShowUIElement(TutorialUIElements.BenchmarkPanel);
					GameObject benchmarkPanel = TutorialController.Instance.GetUIElement(TutorialUIElements.BenchmarkPanel);
					// 60 frames divided by the summed seconds: for example, 60 frames over 1.5 s
					// gives 40. Once in DONE, neither branch matches, so later updates only
					// advance the time in state.
					float averageFrames = 60.0f / GetParam(PARAM_TIME);
					string cpu = SystemInfo.processorType;
					int cpuCount = SystemInfo.processorCount;
					int ram = SystemInfo.systemMemorySize;
					int gpuMemory = SystemInfo.graphicsMemorySize;
					benchmarkPanel.GetComponentInChildren<Text>().text = "Average FPS: " + averageFrames + "\n\nHardware - CPU: " + cpu + "(" + cpuCount + "threads)\nRAM " + ram + " MB\nGPU " + SystemInfo.graphicsDeviceName + " (memory " + gpuMemory + "MB)\n\nOS: " + SystemInfo.operatingSystem + "\n\nDisplay size: " + Screen.width + " x "  + Screen.height + "\n\nLow res textures: " + SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value;
				}
				else
				{
					// Each frame adds one to the count and adds Time.deltaTime to the total time,
					// until the count reaches 60.
					SetParam(PARAM_FRAMES, GetParam(PARAM_FRAMES) + 1.0f);
					SetParam(PARAM_TIME, GetParam(PARAM_TIME) + Time.deltaTime);
					
				}
			}
		}

		public override bool IsIdle()
		{
			// Overrides the base default of true, so this script reports not idle in every state.
			return false;
		}
		override public void OnGlobalEvent(GlobalEvent globalEvent)
		{
			switch (globalEvent.m_eventType)
			{
				case GlobalEventType.TUTORIAL_CLICKED_NEXT:
					{
						// Closes the in-game menu before the title_screen scene is loaded.
						InGameMenuController.Instance.Destroy();
						UnityEngine.SceneManagement.SceneManager.LoadScene("title_screen");
						break;
					}
			}
		}
    }
}
