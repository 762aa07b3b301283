/*
 * Wires a panel of Unity UI debug buttons to game-wide singletons, so a developer can change game
 * speed, spawn or delete characters, switch wall visibility, unlock or reset progress, and fire
 * test events. Start attaches one click handler per button and then runs a one-time hardware check
 * that may turn on low-resolution textures. Update runs every frame. It refreshes the 8-direction
 * label, an FPS, character and thread readout averaged over 10 frames, which of the three wall
 * buttons is inactive, and whether the inspector and procedures panels are shown. Nearly all state
 * changed here lives in other singletons; this class keeps only frame counters and static flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugControllerEngine : MonoBehaviour {

	public GameObject m_buttonDebugTools;
	public GameObject m_debugPanel;

	public GameObject m_buttonMemDump;
	public GameObject m_buttonMemStats;

	public GameObject m_buttonReset;
	public GameObject m_buttonResetMoney;
	
	public GameObject m_buttonTime20x;
	public GameObject m_buttonTimeStep;
	
	public GameObject m_buttonDebugAddPatients;
	public GameObject m_buttonDebugAddImmobilePatients;
	public GameObject m_buttonDebugAddPatient;
	public GameObject m_buttonDebugAddTestCharacter;
	public GameObject m_buttonDeleteCharacters;
	public GameObject m_buttonDeletePatients;

	public GameObject m_buttonCleanTiles;

	public GameObject m_buttonTransparentWalls0;
	public GameObject m_buttonTransparentWalls1;
	public GameObject m_buttonTransparentWalls2;

	public GameObject m_button8DirMovement;

	public GameObject m_buttonReloadTextures;

	public GameObject m_buttonAddFloor;

	public GameObject m_buttonTestEvent;

	public GameObject m_inspectorPanel;
	public GameObject m_proceduresPanel;

	public GameObject m_textFPS;
	
	/// <summary>
	/// Seconds and frames accumulated since the last FPS readout; Update resets both to zero
	/// together once the frame count reaches 10.
	/// </summary>
	private float m_time;
	private int m_frames;

	public GameObject m_buttonCollapseLow;
	public GameObject m_buttonCollapseMedium;
	public GameObject m_buttonCollapseHigh;
	
	public GameObject m_buttonLockArea;
	public GameObject m_buttonUnlockArea;
	public GameObject m_buttonUnlockAll;
	public GameObject m_buttonResetUnlocks;
	
	public GameObject m_buttonResetSpawnedCharacters;
	
	public GameObject m_buttonResetAchievementsAndStats;

	public GameObject m_buttonShowMarkers;

	public static bool DEVELOPER_BUILD = false;
	
	void Start() 
	{
		// Flips the panel's own activeSelf, so each click alternately shows and hides it.
		m_buttonDebugTools.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			m_debugPanel.SetActive(!m_debugPanel.activeSelf);
		});
		
		m_buttonMemDump.GetComponent<Button>().onClick.AddListener(() =>
		{
			OnMemDump();
		});

		m_buttonMemStats.GetComponent<Button>().onClick.AddListener(() =>
		{
			OnMemStats();
		});
		
		// Starts the CROSS_SECTION_AUTO button as inactive; from the first Update on, all three
		// wall buttons are re-derived from the current setting.
		m_buttonTransparentWalls1.GetComponent<IconButtonController>().SetInactive(true);

		m_buttonTime20x.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			// Also unpauses the sound engine, which the time-step button pauses.
			GameTimeController.Instance.TimeMultiplier = 20;
			UISoundManager.sm_instance.Beep(3.0f);
			
			GLib.SoundEngine.Instance.SetPaused(false);
		});

		m_buttonTimeStep.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			// The step button sets a multiplier of -1 and pauses sound to match; the 20x button
			// undoes the pause.
			GameTimeController.Instance.TimeMultiplier = -1;
			UISoundManager.sm_instance.Beep(1.0f);
			
			GLib.SoundEngine.Instance.SetPaused(true);
		});
		
		m_buttonDebugAddPatients.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			// Adds 20 mobile patients at once, while the immobile button below adds only 1.
			Solrelix.LopitalEntityFactory.DebugAddPatients(20, PatientMobility.MOBILE);
		});

		m_buttonDebugAddImmobilePatients.GetComponent<Button>().onClick.AddListener(() => 
		{
			Solrelix.LopitalEntityFactory.DebugAddPatients(1, PatientMobility.IMOBILE);
		});

		m_buttonDebugAddPatient.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			// Only switches the map editor into character placement with entity type 1 and no
			// database object; the character appears later, when a single tile is clicked.
			MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingCharacter;
			MapEditorController.sm_instance.m_currentEntityType = 1u;
			MapEditorController.sm_instance.m_currentObjectDatabaseID = null;
			
			MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.SingleTile;
		});

		m_buttonDebugAddTestCharacter.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			// Same placement mode with entity type 6; the database object ID is left as it was.
			MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingCharacter;
			MapEditorController.sm_instance.m_currentEntityType = 6u;
			
			MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.SingleTile;
		});

		m_buttonDeleteCharacters.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			Solrelix.Hospital.Instance.DebugDeleteCharacters();
		});

		m_buttonDeletePatients.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			Solrelix.Hospital.Instance.DebugDeletePatients();
		});

		m_buttonCleanTiles.GetComponent<Button>().onClick.AddListener(() => 
		{
			Solrelix.Hospital.Instance.GetCurrentFloor().ClearDirtFromTiles ();
		});

		// Each wall button dirties every wall and object on every floor, not just the current one,
		// so all floors redraw under the new setting. It then broadcasts
		// GAME_MODE_WALLS_CONFIGURATION_CLICKED for other listeners. These buttons use
		// IconButtonController's delegate instead of a Button listener.
		m_buttonTransparentWalls0.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{ 
			// Dirty all floors
			foreach (Solrelix.Floor floor in Solrelix.Hospital.Instance.m_floors)
			{
				floor.DirtyAllWalls();
				floor.DirtyAllObjects();
			}

			SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = WallVisibility.CROSS_SECTION_ALWAYS;
			
			Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent()
			{
				m_eventType = Solrelix.GlobalEventType.GAME_MODE_WALLS_CONFIGURATION_CLICKED,
			});
		});
			
		m_buttonTransparentWalls1.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{ 
			// Dirty all floors
			foreach (Solrelix.Floor floor in Solrelix.Hospital.Instance.m_floors)
			{
				floor.DirtyAllWalls();
				floor.DirtyAllObjects();
			}

			SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = WallVisibility.CROSS_SECTION_AUTO;
			
			Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent()
			{
				m_eventType = Solrelix.GlobalEventType.GAME_MODE_WALLS_CONFIGURATION_CLICKED,
			});
		});

		m_buttonTransparentWalls2.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{ 
			// Dirty all floors
			foreach (Solrelix.Floor floor in Solrelix.Hospital.Instance.m_floors)
			{
				floor.DirtyAllWalls();
				floor.DirtyAllObjects();
			}

			SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = WallVisibility.FULLY_VISIBLE;
			
			Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent()
			{
				m_eventType = Solrelix.GlobalEventType.GAME_MODE_WALLS_CONFIGURATION_CLICKED,
			});
		});

		m_button8DirMovement.GetComponent<Button>().onClick.AddListener(() => 
		{
			// Flips the setting; Update rewrites this button's label from it every frame.
			SettingsManager.Instance.m_gameSettings.m_8DirMovement = !SettingsManager.Instance.m_gameSettings.m_8DirMovement;
		});

		m_buttonReloadTextures.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			StreamingAssetManager.GetInstance().ReloadTextures();
		});
		
		m_buttonAddFloor.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			MapEditorController.sm_instance.AddFloor(true, true);
		});

		m_buttonTestEvent.GetComponent<Button>().onClick.AddListener(() => 
		{ 
			// Builds a global script from the EVENT_CRASH database entry, with null as the second
			// argument, and activates it at once.
			Solrelix.GlobalScript script = Solrelix.LopitalEntityFactory.InstantiateGlobalScript(Database.Instance.GetEntry<GameDBEvent>("EVENT_CRASH"), null);
			
			
			script.Activate();
		});
		
		m_buttonReset.GetComponent<Button>().onClick.AddListener(()	=>
		{
			// Resets the day time before the hospital statistics.
			Solrelix.DayTime.Instance.Reset();
			Solrelix.Hospital.Instance.ResetStatistics();
		});
		
		m_buttonCollapseLow.GetComponent<Button>().onClick.AddListener(() => 
		{
			// Each collapse button acts only when the character panel holds a character with a
			// BehaviorPatient component; otherwise the click does nothing. Low, medium and high
			// pass exhaustion, hypovolemic shock and heart failure respectively.
			if (CharacterPanelController.DEBUG_Instance.Character != null && CharacterPanelController.DEBUG_Instance.Character.GetComponent<Solrelix.BehaviorPatient>() != null)
			{
				CharacterPanelController.DEBUG_Instance.Character.GetComponent<Solrelix.BehaviorPatient>().DEBUG_Collapse(Database.Instance.GetEntry<GameDBSymptom>("SYM_EXHAUSTION"));
			}
		});

		m_buttonCollapseMedium.GetComponent<Button>().onClick.AddListener(() => 
		{
			if (CharacterPanelController.DEBUG_Instance.Character != null && CharacterPanelController.DEBUG_Instance.Character.GetComponent<Solrelix.BehaviorPatient>() != null)
			{
				CharacterPanelController.DEBUG_Instance.Character.GetComponent<Solrelix.BehaviorPatient>().DEBUG_Collapse(Database.Instance.GetEntry<GameDBSymptom>("SYM_HYPOVOLEMIC_SHOCK"));
			}
		});

		m_buttonCollapseHigh.GetComponent<Button>().onClick.AddListener(() => 
		{
			if (CharacterPanelController.DEBUG_Instance.Character != null && CharacterPanelController.DEBUG_Instance.Character.GetComponent<Solrelix.BehaviorPatient>() != null)
			{
				CharacterPanelController.DEBUG_Instance.Character.GetComponent<Solrelix.BehaviorPatient>().DEBUG_Collapse(Database.Instance.GetEntry<GameDBSymptom>("SYM_HEART_FAILURE"));
			}
		});
		
		m_buttonResetMoney.GetComponent<Button>().onClick.AddListener(() => 
		{
			// Sets the balance to exactly 100000, whatever it was, and replaces the daily
			// statistics with a fresh object.
			Solrelix.Hospital.Instance.m_state.m_budget.m_currentBalance = 100000;
			Solrelix.Hospital.Instance.m_state.m_dailyStatistics = new Solrelix.DailyStatistics();
		});

		m_buttonLockArea.GetComponent<Button>().onClick.AddListener(() => 
		{
			// The lock and unlock buttons take three steps in order: switch the view to building
			// floors, switch the game mode panel to building, and open the area category with an
			// empty sub-category.
			ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
			MapEditorUIController.Instance.m_gameModePanel.GetComponent<GameModePanelController>().SwitchToBuilding();
			BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.LOCKING_AREA, string.Empty);
		});

		m_buttonUnlockArea.GetComponent<Button>().onClick.AddListener(() => 
		{
			ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
			MapEditorUIController.Instance.m_gameModePanel.GetComponent<GameModePanelController>().SwitchToBuilding();
			BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.UNLOCKING_AREA, string.Empty);
		});

		m_buttonUnlockAll.GetComponent<Button>().onClick.AddListener(() => 
		{
			// Unlocks each department and its hospitalization, then the insurance rooms and
			// ambulances.
			foreach(Solrelix.Department dept in Solrelix.Hospital.Instance.m_departments)
			{
				dept.Unlock();
				dept.UnlockHospitalization();
			}

			Solrelix.InsuranceManager.Instance.m_state.DEBUG_UnlockRooms();

			Solrelix.InsuranceManager.Instance.m_state.m_ambulancesUnlocked = true;
		});

		m_buttonResetUnlocks.GetComponent<Button>().onClick.AddListener(() => 
		{
			// Reverses Unlock All. It also resets every insurance company's requirements and
			// objectives, and re-adds locked rooms rather than only clearing flags.
			foreach(Solrelix.Department dept in Solrelix.Hospital.Instance.m_departments)
			{
				dept.DEBUG_ResetUnlocks();
			}

			foreach(Solrelix.InsuranceCompany insurance in Solrelix.InsuranceManager.Instance.m_state.m_insuranceCompanies)
			{
				insurance.ResetRequirementsAndObjectives();
			}

			Solrelix.InsuranceManager.Instance.m_state.AddLockedRooms();

			Solrelix.InsuranceManager.Instance.m_state.m_ambulancesUnlocked = false;
		});

		m_buttonResetSpawnedCharacters.GetComponent<Button>().onClick.AddListener(() => 
		{
			// Respawns patients for each insurer. Then, for every department in the database, it
			// destroys that department's hire candidates, stores a new empty AvailableCharacters
			// in their place and regenerates into it. GenerateAllAvailableCharacters runs once
			// more after the loop.
			foreach (Solrelix.InsuranceCompany insurance in Solrelix.InsuranceManager.Instance.m_state.m_insuranceCompanies)
			{
				insurance.RespawnPatients();
			}

			foreach (GameDBDepartment department in Database.Instance.GetEntries<GameDBDepartment>())
			{
				Solrelix.HiringManager.Instance.DestroyAvailableCharacters(Solrelix.HiringManager.Instance.m_availableCharacters[department]);
				Solrelix.HiringManager.Instance.m_availableCharacters.Put(department, new Solrelix.AvailableCharacters());
				Solrelix.HiringManager.Instance.GenerateAvailableCharacters(Solrelix.HiringManager.Instance.m_availableCharacters[department], department);
			}

			Solrelix.HiringManager.Instance.GenerateAllAvailableCharacters();
		});

		m_buttonResetAchievementsAndStats.GetComponent<Button>().onClick.AddListener(() =>
		{
			PlayerStatistics.Instance.DEBUG_Reset();
			AchievementManager.Instance.DEBUG_Reset();
		});

		m_buttonShowMarkers.GetComponent<Button>().onClick.AddListener(() =>
		{
			// Opens the building objects category filtered to the "ui_developer" tag.
			GameModePanelController.Instance.SwitchToBuilding();
			BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.OBJECTS, string.Empty);
			MapEditorUIController.Instance.SetObjectFilter (new string[] { "ui_developer" });
		});
		
		// Hidden at start; each Update then sets it from the m_debugInspector setting.
		m_inspectorPanel.SetActive(false);

		CheckRequirements();
	}

	/// <summary>
	/// Static, so it is shared by every instance; only the first CheckRequirements call does the
	/// work.
	/// </summary>
	private static bool sm_requirementsChecked = false;
	public static void CheckRequirements()
	{
		if(!sm_requirementsChecked)
		{
			string CPU = SystemInfo.processorType;
			int CPUCount = SystemInfo.processorCount;
			int memory = SystemInfo.systemMemorySize; //MB
			int graphicsMemory = SystemInfo.graphicsMemorySize; //MB
			
			Debug.LogWarning("Hardware - CPU: " + CPUCount + " x " + CPU + " RAM " + memory + " MB/3072 MB" + " GPU memory " + graphicsMemory + "MB" + " /1024 MB");

			// True when GPU memory is below 1024 MB or RAM is below 3072 MB; for example, 4096 MB
			// RAM with 512 MB GPU gives true. The stored setting is overwritten either way.
			SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value = (graphicsMemory < 1024 || memory < 3072);

			sm_requirementsChecked = true;
		}
	}
	
	void Update()
	{
		// Shows "[X]" while 8-direction movement is on and blank brackets while it is off.
		m_button8DirMovement.GetComponentInChildren<Text>().text = (SettingsManager.Instance.m_gameSettings.m_8DirMovement ? "8 dir\n movement [X]" : "8 dir\n movement [  ]");

		m_frames++;
		m_time += Time.deltaTime;
		
		// FPS is averaged over 10 frames; for example, 10 frames in 0.25 s gives 40.
		if (m_frames == 10)
		{
			float fps = ((float)m_frames) / m_time;

			int characterCount = 0;
			// Rendered character count, left at 0 when there is no floor renderer.
			if (MapEditorController.sm_instance.CurrentFloorRenderer != null)
				characterCount = MapEditorController.sm_instance.CurrentFloorRenderer.m_characterRenderer.m_renderedCharacters;

			// Shows rendered and total characters plus two thread counters. When there is no
			// current floor, the total reads "0" and the thread counts are dropped, because the
			// conditional wraps them as well.
			m_textFPS.GetComponent<Text>().text = "FPS: " + (int)fps 
				+ " Char: " + characterCount + "/" + 
				(Solrelix.Hospital.Instance.GetCurrentFloor() == null? "0" : 
				 Solrelix.Hospital.Instance.m_characters.Count
				 + " Threads: " + GLib.ThreadedJob.sm_threadCount[0] + " + " + GLib.ThreadedJob.sm_threadCount[1])
				;
			
			// Turns red once more than 100 characters are rendered.
			m_textFPS.GetComponent<Text>().color = (characterCount > 100 ? Color.red : Color.black);
			
			m_frames = 0;
			m_time = 0.0f;
		}
		
		// A wall button is inactive when its mode is the current one, which marks the chosen
		// option.
		m_buttonTransparentWalls0.GetComponent<IconButtonController>().SetInactive(SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_ALWAYS);
		m_buttonTransparentWalls1.GetComponent<IconButtonController>().SetInactive(SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_AUTO);
		m_buttonTransparentWalls2.GetComponent<IconButtonController>().SetInactive(SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.FULLY_VISIBLE);

		m_proceduresPanel.SetActive(SettingsManager.Instance.m_debugSettings.m_debugProcedures.m_value);
		m_inspectorPanel.SetActive(SettingsManager.Instance.m_debugSettings.m_debugInspector.m_value);
	}
	
	private void OnMemDump()
	{
		// Writes a heap dump to XML through UnityHeapEx.
		UnityHeapEx.HeapDump.DumpToXml();
	}
	
	private void OnMemStats()
	{
		// Writes heap statistics to a text file through UnityHeapEx.
		UnityHeapEx.HeapStats.DumpToTxt();
	}
}
