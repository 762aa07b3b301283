/*
 * Runs a tile-based hospital map in Unity and applies the building tools' edits to it. Once
 * streaming assets are ready, Update builds a starting ground floor and a roof. From then on it
 * loads a level, advances the simulation each frame, fires the shift and day hooks, and renders
 * every floor. The edit methods read the drag selection and colours from
 * MapEditorUIController.Instance and the database entry chosen through SetState. They change the
 * current Floor's tile, wall and foundation data, charge the Hospital, and then re-run validation
 * and navigation updates. m_floorData mirrors the Hospital floors by index, with the roof kept as
 * its last entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GLib;
using Solrelix;
using System.Xml.Serialization;
using Ionic.Zip;


using UnityEngine.UI;
/// <summary>
/// Unity component that owns the per-floor data list and exposes the map editing operations; Start
/// must run before any other member, because it creates m_floorData and m_objectMover.
/// </summary>
public class MapEditorController :  MonoBehaviour{


	/// <summary>
	/// One entry per floor, whose position equals Floor.m_floorIndex and
	/// Hospital.m_currentFloorIndex; each pairs a Floor with its MapRenderer. The last entry is the
	/// roof once LateInit has run.
	/// </summary>
	private System.Collections.Generic.List<FloorData> m_floorData;
	/// <summary>
	/// Set once LateInit has run; until then Update only polls StreamingAssetManager and does
	/// nothing else.
	/// </summary>
	private bool m_initialized = false;

	/// <summary>
	/// Static access point; the first instance whose Start runs claims it, and later instances
	/// leave it unchanged.
	/// </summary>
	public static MapEditorController sm_instance = null;
	
	
	/// <summary>
	/// Current tool state; SetState writes it together with m_currentObjectDatabaseID, and
	/// Rotate90ClockWise reads it to decide whether to rotate the selected prefab.
	/// </summary>
	public MapEditorState m_mapEditorState = MapEditorState.None;
	/// <summary>
	/// Orientation used for object and composite placement; LateInit resets it to NW and
	/// Rotate90ClockWise steps it through NW, NE, SE, SW.
	/// </summary>
	public GLib.Direction m_currentObjectOrientation = GLib.Direction.NW;
	/// <summary>
	/// Counts rotations since the last placement; UpdateAfterObject and the statistics methods
	/// reset it, and reaching exactly 16 unlocks an achievement.
	/// </summary>
	public int m_objectRotationCounter = 0;
	/// <summary>
	/// Database key of the selected item, or MapEditorUIController.KEYWORD_DELETE for removal
	/// tools; LateInit sets it to an empty string.
	/// </summary>
	public String m_currentObjectDatabaseID;
	/// <summary>
	/// Read only by FillAccessRights, which casts it to AccessRights through int.
	/// </summary>
	public uint m_currentEntityType = 0;
	public GLib.Entity m_currentEntity = null;
	
	public GameObject m_textureDebug = null;
	
	/// <summary>
	/// Ambience sources created by CreateSounds; MainUpdate writes their volume multipliers each
	/// frame and OnDestroy stops them, so CreateSounds has to run before either of those.
	/// </summary>
	GLib.SoundSourceComponent m_ambienceSoundOutside = null;
	GLib.SoundSourceComponent m_ambienceSoundRain = null;
	GLib.SoundSourceComponent m_ambienceSoundInside = null;
	
	
	/// <summary>
	/// Upper bound for the simulated step, so a 0.5 s frame hitch is simulated as a 0.1 s step.
	/// </summary>
	const float MAX_DELTA_TIME = 0.1f;
	
	/// <summary>
	/// Incremented on every Update that passes the early return, including the frames before
	/// initialisation; the render throttle takes it modulo 3.
	/// </summary>
	private int m_frameCounter =0;
	
	/// <summary>
	/// Stops the level from being loaded again on later frames; RequestLevelLoad clears it so that
	/// Update reloads.
	/// </summary>
	bool m_levelLoaded =false;
	
	
	
	
	public ObjectMover m_objectMover;
	
	

	
	/// <summary>
	/// When true, Update returns at once, so neither the simulation nor rendering runs.
	/// </summary>
	public bool m_unloading = false;
	
	
	// Use this for early initialization
	public void Start () {
		// Only the first instance becomes sm_instance; a second one keeps running but is not
		// reachable through the static field.
		if (sm_instance == null)
		{
			sm_instance = this;
			
		}

		// Created here, not in LateInit, so that SetFloor and AddFloor can be used between Start
		// and initialisation.
		m_floorData = new System.Collections.Generic.List<FloorData>();
		
		m_objectMover = new ObjectMover();
	}
	
	/// <summary>
	/// Builds the default map: a 32x32 ground floor that is added to m_floorData directly, so its
	/// Hospital registration is done by hand below. It then starts the singletons that the
	/// simulation needs, adds the roof as floor 1 through AddRoof, centres the camera and switches
	/// to the game view without walls. A level loaded later is expected to replace this layout.
	/// </summary>
	private void LateInit () {		
		// Create Floors.
		m_floorData.Add(new FloorData(new global::Solrelix.Floor(new Vector2i(32,32), 0)));
		// CreateNew fills the fresh floor's persistent data; it must run before the Hospital
		// registers the floor and before AddRoof copies its size.
		m_floorData[0].m_floor.CreateNew();


		DayTime.InitInstance();
		NotificationManager.InitInstance();
		MapScriptInterface.InitInstance();
		
		// Reset comes before AddFloor, so the Hospital's floor list starts from just this ground
		// floor.
		Hospital.Instance.Reset();
		Hospital.Instance.AddFloor(m_floorData[0].m_floor);
		Hospital.Instance.CreateNew();
		
		// AddRoof sizes the roof from the current floor, so the ground floor must already be
		// current here.
		AddRoof();
		
		
		m_mapEditorState = MapEditorState.None;
		m_currentObjectDatabaseID = "";
		
		AnimatedModelRenderer.InitInstance();
		
		// Size / 2 gives the map centre, for example (16,16) on this 32x32 floor.
		CameraController.sm_instance.ForceTo(m_floorData[0].m_floor.Size / 2, 0);

		// Runs after AddRoof, so tile textures are computed with the roof already in place.
		m_floorData[0].m_floor.ComputeTileTextures();
		InsuranceManager.Instance.OnDayStart();
		ResetRotation();
		
		SetupTests();
		
		
		
		ViewModeController.Instance.SwitchMode(ViewModes.GAME_NO_WALLS);
	}
	
	public void SetupTests () {
	}
	
	public void CreateSounds()
	{
		m_ambienceSoundOutside = new SoundSourceComponent(null, SoundPositioning.IsometricAmbience);
        m_ambienceSoundOutside.SoundEngineUpdate(Time.deltaTime);
        m_ambienceSoundOutside.PlaySoundEvent("AMB_CITY", SoundEventCategory.SFX, 1f, 0, false, true);
		
		m_ambienceSoundRain = new SoundSourceComponent(null, SoundPositioning.IsometricAmbience);
        m_ambienceSoundRain.SoundEngineUpdate(Time.deltaTime);
        m_ambienceSoundRain.PlaySoundEvent("AMB_RAIN", SoundEventCategory.SFX, 1f, 0, false, true);
		
		m_ambienceSoundInside = new SoundSourceComponent(null, SoundPositioning.IsometricAmbienceNegative);
        m_ambienceSoundInside.SoundEngineUpdate(Time.deltaTime);
        m_ambienceSoundInside.PlaySoundEvent("AMB_HOSPITAL", SoundEventCategory.SFX, 1f, 0, false, true);
	}

	// Update is called once per frame
	public void Update () {
		// Nothing runs without the time controller or while unloading; the frame counter is not
		// advanced either.
		if (GameTimeController.Instance == null || m_unloading)
			return;
		
		m_frameCounter ++;
		if (!m_initialized)
		{
			// LateInit is deferred until streaming assets are ready, because it creates floors and
			// textures that depend on them.
			if (StreamingAssetManager.GetInstance().IsReady())
			{
				LateInit();
				m_initialized = true;
			}
		}
		else
		{
			// A pending campaign level or save takes priority over the empty fallback scenario.
			if (PlayerProfile.Instance.m_currentLevel != null || !string.IsNullOrEmpty(PlayerProfile.Instance.m_currentSave))
			{
				if (!m_levelLoaded)
				{
					LoadLevel();
				}
			}
			else
			{
				if (!m_levelLoaded)
				{
					// Fallback when there is no level or save: the empty scenario file is loaded
					// through the scenario dialog path, and the flag is set here because LoadLevel
					// is not used.
					InGameMenuController.Instance.m_activeDialogType = DialogType.LoadScenario;
        			InGameMenuController.Instance.Load ("beta_sc_empty.xml");
					m_levelLoaded = true;
				}
			}
			
			// Allocation statistics are cleared here and printed at the end of the frame, so they
			// cover only this frame's simulation and rendering.
			AllocStats.GetInstance().Clear();
			
			if (!m_initialized && StreamingAssetManager.GetInstance().IsReady())
			{
				LateInit();
				m_initialized = true;
			}
			if (m_initialized)
			{
				Hospital.Instance.UpdateCurrentStatistics();
		
				// The shift is read before MainUpdate advances time, so a shift change caused by
				// this frame's step can be detected right after it.
				Shift oldShift = DayTime.Instance.GetShift();
				MainUpdate();
				
				
				if (oldShift != DayTime.Instance.GetShift())
				{
					// Wages are paid for the shift that just ended, then scripts are told which
					// shift has begun.
					Hospital.Instance.PayWages(oldShift);
					GlobalScriptManager.GetInstance().OnShiftStart(DayTime.Instance.GetShift());
				}
				
				// Day-start order: floors first, then insurance requirements and hiring.
				// ResetNewDay comes next, so IsNewDay is false on the next frame. The hospital and
				// insurance day-start hooks follow, and statistics switch to the new day last.
				if (DayTime.Instance.IsNewDay())
				{
					foreach (FloorData floorData in m_floorData)
					{
						floorData.m_floor.OnDayStart();
					}
					InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.DAY_START);
					HiringManager.Instance.OnDayStart();
					
					DayTime.Instance.ResetNewDay();
					Hospital.Instance.OnDayStart();
					
					InsuranceManager.Instance.OnDayStart();
					Hospital.Instance.SwitchToNewStatistics();
				}
				// Render at maximum 30fps.
				if (GameTimeController.Instance.TimeMultiplier < 20 || m_frameCounter % 3 == 0 )
				{
					// Below a time multiplier of 20 every frame renders; at 20 or more only frames
					// whose counter is divisible by 3 render (3, 6, 9 and so on), and the
					// department rooms flag is cleared only on those frames.
					foreach (FloorData floorData in m_floorData)
					{
						floorData.m_mapRenderer.RenderMap();
					}
					MapEditorUIController.Instance.m_departmentRoomsDirty = false;
				}
			}
			
			AllocStats.GetInstance().Print();
		}
	}
	
	
	/// <summary>
	/// Only records the request; the next initialised Update calls LoadLevel because m_levelLoaded
	/// is now false.
	/// </summary>
	public void RequestLevelLoad(GameDBCampaignLevel level)
	{
		PlayerProfile.Instance.m_currentLevel = level;
		m_levelLoaded = false;
	}
	
	/// <summary>
	/// Loads the pending content. A campaign level is checked first: its map file is loaded as a
	/// scenario and its level script, if one is named, is created and activated. Otherwise the
	/// current save is loaded and then cleared. m_currentLevel is not cleared, so m_levelLoaded
	/// alone stops Update from loading the level again.
	/// </summary>
	public void LoadLevel()
	{
		if (PlayerProfile.Instance.m_currentLevel != null)
		{
	        InGameMenuController.Instance.m_activeDialogType = DialogType.LoadScenario;
	
	        InGameMenuController.Instance.Load (PlayerProfile.Instance.m_currentLevel.MapFile);
			if (!string.IsNullOrEmpty(PlayerProfile.Instance.m_currentLevel.LevelScript))
			{
				// The level script is created with a null owner and activated right after the map
				// has loaded, so it starts with the new map in place.
				Solrelix.GlobalScript levelScript = (Solrelix.GlobalScript)Solrelix.LopitalEntityFactory.InstantiateGlobalScript(PlayerProfile.Instance.m_currentLevel.LevelScript, null);
				levelScript.Activate();
			}
		}
		else
		{
	        InGameMenuController.Instance.m_activeDialogType = DialogType.Load;
	
	        	InGameMenuController.Instance.Load (PlayerProfile.Instance.m_currentSave);
			// Clearing the save name stops Update's level-or-save check from triggering another
			// load of it.
			PlayerProfile.Instance.m_currentSave = null;
		}
			m_levelLoaded = true;
	}
	
	
	/// <summary>
	/// Stops the three ambience loops; these fields are set only by CreateSounds.
	/// </summary>
	public void OnDestroy()
	{
		m_ambienceSoundOutside.Stop();
		m_ambienceSoundRain.Stop();
		m_ambienceSoundInside.Stop();
	}
	
	/// <summary>
	/// Advances the simulation by one frame. A TimeMultiplier of -1 means a single step: the
	/// hospital, day time and notifications advance at multiplier 1, then time is paused. With no
	/// dialog open, the systems advance at the combined multiplier, except in the building view
	/// modes. With a dialog open, only the ambience is muted. The sound engine is updated in every
	/// case.
	/// </summary>
	void MainUpdate ()
	{
		// The frame delta is capped, for example 0.25 s becomes MAX_DELTA_TIME, 0.1 s.
		float deltaTime = Math.Min(MAX_DELTA_TIME, Time.deltaTime);
		
		if (GameTimeController.Instance.TimeMultiplier == -1) {
			Hospital.Instance.Update (1, deltaTime);
			
			// Setting the multiplier to 0 after the one step pauses the game until the player
			// picks a speed again.
			GameTimeController.Instance.TimeMultiplier = 0;
			DayTime.Instance.MultiUpdate(1, deltaTime);
			NotificationManager.GetInstance().Update(1, deltaTime);
		} 
		else if (InGameMenuController.Instance.m_activeDialogType == DialogType.None)
		{
			// Combined speed, for example TimeMultiplier 5 times TimeMultiplierUI 2 gives 10; a
			// paused tutorial forces 0.
			int realtimeMultiplier = GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI * (TutorialController.Instance.IsPaused()?0:1);
			
			// In the two building view modes the hospital, procedures, lab, ambulances and day
			// time are frozen, and notifications advance with multiplier 0.
			if (ViewModeController.Instance.m_currentMode != ViewModes.BUILDING && ViewModeController.Instance.m_currentMode != ViewModes.BUILDING_FLOORS) 
			{
				Hospital.Instance.Update(realtimeMultiplier, deltaTime);
				ProcedureManager.GetInstance().Update(realtimeMultiplier);
				LabProcedureManager.Instance.UpdateLabProcedures(realtimeMultiplier, deltaTime);

				AmbulanceManager.Instance.Update(realtimeMultiplier,deltaTime);
				
				
				// accelerate time in non build mode if no characters are active.
				if (realtimeMultiplier >= 20 && !Hospital.Instance.hadAnyActiveCharactersThisFrame)
					DayTime.Instance.MultiUpdate(realtimeMultiplier * 10, deltaTime);
				else
					DayTime.Instance.MultiUpdate(realtimeMultiplier, deltaTime);

				// Notifications receive the plain multiplier, not the tenfold day-time rate used
				// above (200 when the multiplier is 20 and no character was active this frame).
				NotificationManager.GetInstance().Update(realtimeMultiplier, deltaTime);
			}

			else
				NotificationManager.GetInstance().Update(0, deltaTime);
			
			// Global scripts run in every view mode, building modes included, and always receive
			// the full combined multiplier.
			GlobalScriptManager.GetInstance().Update (realtimeMultiplier, deltaTime);
			
			// Ambience is audible only while time is moving; the rain layer is further scaled by
			// the current rain opacity, so dry weather silences it.
			m_ambienceSoundInside.m_gameStateVolumeMultiplier = (realtimeMultiplier > 0 ? 1f : 0f);
            m_ambienceSoundOutside.m_gameStateVolumeMultiplier = (realtimeMultiplier > 0 ? 1f : 0f);
			
			m_ambienceSoundRain.m_gameStateVolumeMultiplier =  (realtimeMultiplier > 0 ? 1f : 0f)*DayTime.Instance.GetRainOpacity();
		}
		else
		{
			// game paused
			m_ambienceSoundInside.m_gameStateVolumeMultiplier =  0f;
            m_ambienceSoundOutside.m_gameStateVolumeMultiplier =  0f;
			
			m_ambienceSoundRain.m_gameStateVolumeMultiplier =  0f;
		}
		
            // Runs on every MainUpdate call, whichever branch was taken above.
            SoundEngine.Instance.Update();
	}

	
	/// <summary>
	/// Sets the tool state and selected entry together; the default empty ID clears the selection.
	/// The object palette refreshes only for the three object placement states.
	/// </summary>
	public void SetState(MapEditorState state, String currentObjectDatabaseID = "")
	{
		m_mapEditorState = state;
		m_currentObjectDatabaseID = currentObjectDatabaseID;
		if (state == MapEditorState.PlacingObject ||
			state == MapEditorState.PlacingObjectToWall ||
			state == MapEditorState.PlacingPrefabObject)
		{
			MapEditorUIController.Instance.UpdateObjectPalette();
		}
	}
	
	/// <summary>
	/// Paints the selected floor type over the dragged rectangle. On the top entry (the roof) only
	/// roof tiles qualify. On lower floors a tile qualifies when its outdoor state matches the
	/// type's Outdoors flag and it is not LOCKED. Each qualifying tile whose type changes costs
	/// floorType.Cost; for example, 4 changed tiles at a cost of 10 spend 40. Neighbour tiles are
	/// then marked dirty, and textures and navigation are rebuilt.
	/// </summary>
	public void FillFloor ()
	{
		Floor f = Hospital.Instance.GetCurrentFloor();
		GameDBFloorType floorType = Database.Instance.GetEntry<GameDBFloorType>(m_currentObjectDatabaseID);
		Vector2i start = MapEditorUIController.Instance.m_selectionStart;
		Vector2i end = MapEditorUIController.Instance.m_selectionEnd;
		// Puts the drag's corners in order and clamps them to 0..Size-1; on a 32x32 floor, start
		// (5,-2) and end (1,3) give safeStart (1,0) and safeEnd (5,3).
		Vector2i safeStart = new Vector2i(Math.Max(0, Math.Min(start.m_x, end.m_x)), Math.Max (0, Math.Min(start.m_y, end.m_y)));
		Vector2i safeEnd = new Vector2i(Math.Min(Math.Max(start.m_x, end.m_x), f.Size.m_x - 1), Math.Min(Math.Max(start.m_y, end.m_y), f.Size.m_y - 1));
		
		int cost = 0;
		for (int x = safeStart.m_x; x <= safeEnd.m_x; x++) {
			for (int y = safeStart.m_y; y <= safeEnd.m_y; y++) {
				if ((f.m_floorIndex == Hospital.Instance.m_floors.Count - 1 && f.IsRoof(new Vector2i(x, y))) ||
					(f.m_floorIndex < Hospital.Instance.m_floors.Count - 1 && floorType.Outdoors == f.IsOutdoors(new Vector2i(x, y)) && f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED)) {
					// Sequential variations use the UI controller's shared per-type index. A tile
					// that already has this type moves to its next variation and wraps at
					// TextureVariations; with 3 variations, variation 2 becomes 0. A tile that
					// changes type resets the index to 0 and is charged.
					if (floorType.TextureVariationsSequential) {
						if (f.m_mapPersistentData.m_tiles[x,y].FloorType != floorType) {
							// New floor type, so lets reset variations.
							MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType] = 0;
							cost++;
						} else {
							MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType] = f.m_mapPersistentData.m_tiles[x,y].m_textureVariation;
							MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType]++;
							if (MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType] >= floorType.TextureVariations) {
								MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType] = 0;
							}
						}
						f.m_mapPersistentData.m_tiles[x,y].FloorType = floorType;
						f.m_mapPersistentData.m_tiles[x,y].Color = MapEditorUIController.Instance.m_materialColorFloors;
						f.m_mapPersistentData.m_tiles[x,y].m_textureVariation = MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType];
					} else {
						if (f.m_mapPersistentData.m_tiles[x,y].FloorType != floorType) {
							cost++;
						}
						// Without sequential variations, SetTile applies the type and colour, and
						// only a change of type is charged.
						f.SetTile(new Vector2i(x,y), floorType, MapEditorUIController.Instance.m_materialColorFloors);
					}
				}
				// CleanTile runs on every tile in the clamped rectangle, including tiles that the
				// eligibility test skipped.
				MapScriptInterface.Instance.CleanTile(new Vector2i(x,y), f.m_floorIndex);
				
			}
		}
		
		// dirty all neighbours for tile renormalization
		for (int x = safeStart.m_x - 1; x <= safeEnd.m_x + 1; x++) {
				// Marks a ring one tile past the selection as dirty so that the edges between
				// neighbouring tiles are re-evaluated; these coordinates can be -1 or equal to
				// Size.
				for (int y = safeStart.m_y - 1; y <= safeEnd.m_y + 1; y++) {
					
				
					f.DirtyTileSafe(new Vector2i(x,y));
				}
			}
			
		// Charged even when nothing changed, in which case the spend and the floating notification
		// are both 0.
		Hospital.Instance.Spend(cost * floorType.Cost, ExpenseCategory.BUILDING);
		NotificationManager.GetInstance().AddFloatingIngameNotification(safeEnd, "$" + cost * floorType.Cost, UnityEngine.Color.white);
		
			f.ComputeTileTextures();
		f.UpdateStaticNavigationData();
		// Tells this floor's renderer that the floor geometry changed, so the next RenderMap
		// rebuilds it.
		m_floorData[f.m_floorIndex].m_mapRenderer.m_floorChanged = true;
		UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_FLOOR", 1);
		
	}
	
	/// <summary>
	/// Gives the price FillFloor would charge for the given corners without changing anything: the
	/// same clamping, eligibility test and change-of-type count, multiplied by floorType.Cost.
	/// </summary>
	public int GetFloorCost(Vector2i selectionStart, Vector2i selectionEnd)
	{
		Floor f = Hospital.Instance.GetCurrentFloor();
		GameDBFloorType floorType = Database.Instance.GetEntry<GameDBFloorType>(m_currentObjectDatabaseID);
		Vector2i safeStart = new Vector2i(Math.Max(0, Math.Min(selectionStart.m_x, selectionEnd.m_x)), Math.Max (0, Math.Min(selectionStart.m_y, selectionEnd.m_y)));
		Vector2i safeEnd = new Vector2i(Math.Min(Math.Max(selectionStart.m_x, selectionEnd.m_x), f.Size.m_x - 1), Math.Min(Math.Max(selectionStart.m_y, selectionEnd.m_y), f.Size.m_y - 1));
		
		int cost = 0;
		for (int x = safeStart.m_x; x <= safeEnd.m_x; x++) {
			for (int y = safeStart.m_y; y <= safeEnd.m_y; y++) {
				if ((f.m_floorIndex == Hospital.Instance.m_floors.Count - 1 && f.IsRoof(new Vector2i(x, y))) ||
					(f.m_floorIndex < Hospital.Instance.m_floors.Count - 1 && floorType.Outdoors == f.IsOutdoors(new Vector2i(x, y)) && f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED)) {
					if (f.m_mapPersistentData.m_tiles[x,y].FloorType != floorType) {
						cost++;
					}
				}	
			}
		}
		
		return cost * floorType.Cost;
	}

	/// <summary>
	/// Writes the selected access-rights value to every non-LOCKED tile in the selection and marks
	/// the room tile at each written position dirty. It then re-checks patient accessibility and
	/// the rooms. The selection is clamped by GetSafeRange, so the last row and column of the floor
	/// are never written.
	/// </summary>
	public void FillAccessRights () {
        Floor f = Hospital.Instance.GetCurrentFloor();
        // m_currentEntityType is reused by this tool to hold an AccessRights value.
        AccessRights accessRights = (AccessRights)(int)m_currentEntityType;
        Range2i safeSelection = GetSafeRange(MapEditorUIController.Instance.m_selectionStart, MapEditorUIController.Instance.m_selectionEnd);
        Vector2i safeStart = new Vector2i(Math.Max(0, Math.Min(safeSelection.m_start.m_x, safeSelection.m_end.m_x)), Math.Max(0, Math.Min(safeSelection.m_start.m_y, safeSelection.m_end.m_y)));
        Vector2i safeEnd = new Vector2i(Math.Min(Math.Max(safeSelection.m_start.m_x, safeSelection.m_end.m_x), f.Size.m_x - 1), Math.Min(Math.Max(safeSelection.m_start.m_y, safeSelection.m_end.m_y), f.Size.m_y - 1));

        for (int x = safeStart.m_x; x <= safeEnd.m_x; x++) {
            for (int y = safeStart.m_y; y <= safeEnd.m_y; y++) {
                if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED) {
                    f.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[x,y] = accessRights;
                    if (f.m_roomTiles[x,y] != null)
                        f.m_roomTiles[x,y].m_dirty = true;
                }
            }
			}
		f.ValidateAccessibilityPatients();
		f.ValidateRooms();
		UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_ROOM", 1);
	}
	
	/// <summary>
	/// Puts the corners in order and clamps them to 0..Size-2. On a 32-wide floor a drag to x=40
	/// ends at 30, so end+1 stays inside the wall arrays that FillWalls, AddWalls and SwitchDoor
	/// index.
	/// </summary>
	public Range2i GetSafeRange(Vector2i selectionStart, Vector2i selectionEnd)
	{
		Floor f = Hospital.Instance.GetCurrentFloor();
		Vector2i safeStart = new Vector2i(Math.Max(0, Math.Min(selectionStart.m_x, selectionEnd.m_x)), Math.Max (0, Math.Min(selectionStart.m_y, selectionEnd.m_y)));
		Vector2i safeEnd = new Vector2i(Math.Min(Math.Max(selectionStart.m_x, selectionEnd.m_x), f.Size.m_x - 2), Math.Min(Math.Max(selectionStart.m_y, selectionEnd.m_y), f.Size.m_y - 2));
		return new Range2i(safeStart, safeEnd);
	}
	
	/// <summary>
	/// Clamps the corners to edge..Size-2-edge; FillFoundations passes 2, which gives 2..28 on a
	/// 32-wide floor. The ring one tile beyond that, scanned by the edge helpers, then spans 1..29.
	/// </summary>
	private static Range2i GetSafeRange(Floor floor, Vector2i selectionStart, Vector2i selectionEnd, int edge)
	{
		Vector2i safeStart = new Vector2i(Math.Max(edge, Math.Min(selectionStart.m_x, selectionEnd.m_x)), Math.Max (edge, Math.Min(selectionStart.m_y, selectionEnd.m_y)));
		Vector2i safeEnd = new Vector2i(Math.Min(Math.Max(selectionStart.m_x, selectionEnd.m_x), floor.Size.m_x - 2 - edge), Math.Min(Math.Max(selectionStart.m_y, selectionEnd.m_y), floor.Size.m_y - 2 - edge));
		return new Range2i(safeStart, safeEnd);
	}
	
	/// <summary>
	/// Like the overload above, but the upper bound is Size-edge instead of Size-2-edge; it is used
	/// with edge 0 by SetAreaLocked and Bulldoze.
	/// </summary>
	private static Range2i GetSafeRangeFoundations(Floor floor, Vector2i selectionStart, Vector2i selectionEnd, int edge)
	{
		Vector2i safeStart = new Vector2i(Math.Max(edge, Math.Min(selectionStart.m_x, selectionEnd.m_x)), Math.Max (edge, Math.Min(selectionStart.m_y, selectionEnd.m_y)));
		Vector2i safeEnd = new Vector2i(Math.Min(Math.Max(selectionStart.m_x, selectionEnd.m_x), floor.Size.m_x - edge), Math.Min(Math.Max(selectionStart.m_y, selectionEnd.m_y), floor.Size.m_y - edge));
		return new Range2i(safeStart, safeEnd);
	}
		
	/// <summary>
	/// Builds walls around the border of the selected rectangle. On each border segment one face
	/// gets the selected type and is charged wherever that face currently differs from it; the
	/// other face gets WALL_TYPE_CONCRETE_TILES when the checked slot is empty. With KEYWORD_DELETE
	/// both types are null, so both faces are cleared, nothing is charged and objects are marked
	/// dirty. A 3x2 selection has at most 3*2 + 2*2 = 10 segments.
	/// </summary>
	public void FillWalls ()
	{
		GameDBWall wallType = null;
		GameDBWall newWallType = Database.Instance.GetEntry<GameDBWall>("WALL_TYPE_CONCRETE_TILES");
		Floor f = Hospital.Instance.GetCurrentFloor();
		if (m_currentObjectDatabaseID != MapEditorUIController.KEYWORD_DELETE) {
			wallType = Database.Instance.GetEntry<GameDBWall>(m_currentObjectDatabaseID);
		} else {
			// In delete mode newWallType is null, so the null checks below clear both faces
			// instead of filling them.
			newWallType = null;
		}
		int cost = 0;
		
		Range2i safeSelection = GetSafeRange(MapEditorUIController.Instance.m_selectionStart, MapEditorUIController.Instance.m_selectionEnd);
		// The first pass covers the low-y border at start.y and the high-y border at end.y+1 for
		// each column; GetSafeRange keeps end.y+1 inside the array.
		for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; x++) {
			// When building, a border segment is skipped if the tile on the selection side is
			// outdoors, so walls only go up around indoor tiles.
			if ((newWallType == null || !f.IsOutdoors(new Vector2i(x, safeSelection.m_start.m_y)))) {
				if (newWallType == null || f.m_mapPersistentData.m_tileWalls[x,safeSelection.m_start.m_y].m_wallSW == null) {
					f.SetWallSW(new Vector2i(x,safeSelection.m_start.m_y), newWallType, MapEditorUIController.Instance.m_materialColorWalls);
				}
				
				if (f.m_mapPersistentData.m_tileWalls[x,safeSelection.m_start.m_y].m_wallSWOpposite != wallType) {
					cost++;
				}
			
				f.SetWallSWOpposite(new Vector2i(x,safeSelection.m_start.m_y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
			
			}
			if (wallType == null || !f.IsOutdoors(new Vector2i(x,safeSelection.m_end.m_y))) {
				if (newWallType == null || f.m_mapPersistentData.m_tileWalls[x,safeSelection.m_end.m_y + 1].m_wallSW == null) {
					f.SetWallSWOpposite(new Vector2i(x,safeSelection.m_end.m_y + 1),newWallType, MapEditorUIController.Instance.m_materialColorWalls);
				}
				
				if (f.m_mapPersistentData.m_tileWalls[x,safeSelection.m_end.m_y + 1].m_wallSW != wallType) {
					cost++;
				}
				
				f.SetWallSW(new Vector2i(x,safeSelection.m_end.m_y + 1),wallType, MapEditorUIController.Instance.m_materialColorWalls);
			}
		}
		// The second pass handles the low-x and high-x borders in the same way using SE wall
		// slots, with the high edge at end.x+1.
		for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; y++) {
			if (newWallType == null || !f.IsOutdoors(new Vector2i(safeSelection.m_start.m_x, y))) {
				if (newWallType == null || f.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x,y].m_wallSE == null) {
					f.SetWallSE(new Vector2i(safeSelection.m_start.m_x,y), newWallType, MapEditorUIController.Instance.m_materialColorWalls);
				}
				
				if (f.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x,y].m_wallSEOpposite != wallType) {
					cost++;
				}
				
				f.SetWallSEOpposite(new Vector2i(safeSelection.m_start.m_x,y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
			}
			if (wallType == null || !f.IsOutdoors(new Vector2i(safeSelection.m_end.m_x,y))) {
				if (newWallType == null ||  f.m_mapPersistentData.m_tileWalls[safeSelection.m_end.m_x + 1,y].m_wallSE == null) {
					f.SetWallSEOpposite(new Vector2i(safeSelection.m_end.m_x + 1,y),newWallType, MapEditorUIController.Instance.m_materialColorWalls);
				}
				
				if (f.m_mapPersistentData.m_tileWalls[safeSelection.m_end.m_x + 1,y].m_wallSE != wallType) {
					cost++;
				}
				
				f.SetWallSE(new Vector2i(safeSelection.m_end.m_x + 1,y),wallType, MapEditorUIController.Instance.m_materialColorWalls);
			}
		}
		// Walls are marked dirty in both modes; objects are marked dirty only on deletion.
		f.DirtyAllWalls();
		if (wallType == null) {
			f.DirtyAllObjects();
			
			
		} else {
			// The count becomes both the money spent (count times wallType.Cost) and the
			// walls-built statistic.
			Hospital.Instance.Spend(cost * wallType.Cost, ExpenseCategory.BUILDING);
			PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_WALLS", cost);
			NotificationManager.GetInstance().AddFloatingIngameNotification(safeSelection.m_end, "$" + cost * wallType.Cost, UnityEngine.Color.white);
		}

		// Navigation is rebuilt before accessibility, room and department validation, which read
		// the updated walls.
		f.UpdateStaticNavigationData();
		
		f.ValidateAccessibility();
		f.ValidateAccessibilityPatients();
		f.UpdateElevatorAccessibility();
		f.ValidateRooms();
		
		Hospital.Instance.ValidateDepartments();
		f.ComputeRoomTextures();
		
		// The walls-built event is sent in every case, deletions included.
		GlobalEvent globalEvent = new GlobalEvent ();
		globalEvent.m_eventType = GlobalEventType.GAME_MODE_WALLS_BUILT;
		GlobalEventManager.Instance.OnGlobalEvent (globalEvent);
		UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_WALL", 1);
	}
	
	/// <summary>
	/// Gives the price FillWalls would charge for an already clamped range: it counts border
	/// segments whose selection-side face differs from the selected type, applying the same outdoor
	/// skips, and multiplies the count by its Cost. It changes nothing.
	/// </summary>
	public int GetFillWallsPrice (Range2i safeSelection)
	{
		GameDBWall wallType = null;
		GameDBWall newWallType = Database.Instance.GetEntry<GameDBWall>("WALL_TYPE_CONCRETE_TILES");
		Floor f = Hospital.Instance.GetCurrentFloor();
		wallType = Database.Instance.GetEntry<GameDBWall>(m_currentObjectDatabaseID);
		int cost = 0;
		
		for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; x++) {
			if ((newWallType == null || !f.IsOutdoors(new Vector2i(x, safeSelection.m_start.m_y)))) {
				if (f.m_mapPersistentData.m_tileWalls[x,safeSelection.m_start.m_y].m_wallSWOpposite != wallType) {
					cost++;
				}
			}
			if (!f.IsOutdoors(new Vector2i(x,safeSelection.m_end.m_y))) {
				if (f.m_mapPersistentData.m_tileWalls[x,safeSelection.m_end.m_y + 1].m_wallSW != wallType) {
					cost++;
				}
			}
		}
		for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; y++) {
			if (newWallType == null || !f.IsOutdoors(new Vector2i(safeSelection.m_start.m_x, y))) {
				if (f.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x,y].m_wallSEOpposite != wallType) {
					cost++;
				}
			}
			if (!f.IsOutdoors(new Vector2i(safeSelection.m_end.m_x,y))) {
				if (f.m_mapPersistentData.m_tileWalls[safeSelection.m_end.m_x + 1,y].m_wallSE != wallType) {
					cost++;
				}
			}
		}
				
		return cost * wallType.Cost;
	}
	
	/// <summary>
	/// Places or removes a single straight wall line. When the clamped selection is one column,
	/// walls go into the SE slots at x+1 for rows start.y+1..end.y. When it is one row, they go
	/// into the SW slots at y+1. Dragging from (4,2) to (4,6) sets tiles (5,3) to (5,6), which is
	/// four segments. A selection that is neither a column nor a row places nothing, but the
	/// validation steps still run.
	/// </summary>
	public void AddWalls ()
	{
		GameDBWall wallType = null;
		Floor f = Hospital.Instance.GetCurrentFloor();
		if (m_currentObjectDatabaseID != MapEditorUIController.KEYWORD_DELETE) {
			wallType = Database.Instance.GetEntry<GameDBWall>(m_currentObjectDatabaseID);
		}
		Range2i safeSelection = GetSafeRange(MapEditorUIController.Instance.m_selectionStart, MapEditorUIController.Instance.m_selectionEnd);
		
		int cost = 0;
		if (safeSelection.m_start.m_x == safeSelection.m_end.m_x) {
			for (int y = safeSelection.m_start.m_y; y < safeSelection.m_end.m_y; y++) {
				// When building, a segment is skipped only if the tiles on both sides are
				// outdoors; deletion ignores this test. Both faces are set to the same type.
				if (!f.IsOutdoors(new Vector2i(safeSelection.m_start.m_x + 1, y + 1)) || !f.IsOutdoors(new Vector2i(safeSelection.m_start.m_x, y + 1)) || wallType == null) {
					if (f.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x + 1, y + 1].m_wallSE != wallType) {
						cost ++;
					}
					f.SetWallSE(new Vector2i(safeSelection.m_start.m_x + 1,y + 1),wallType, MapEditorUIController.Instance.m_materialColorWalls);
					f.SetWallSEOpposite(new Vector2i(safeSelection.m_start.m_x + 1,y + 1),wallType, MapEditorUIController.Instance.m_materialColorWalls);
				}
			}
			// Objects on both sides of every segment in the line are re-checked, including
			// segments that were skipped.
			for (int y = safeSelection.m_start.m_y; y < safeSelection.m_end.m_y; y++) {
				f.ValidateObjectsInARoom(new Vector2i(safeSelection.m_start.m_x + 1, y + 1));
				f.ValidateObjectsInARoom(new Vector2i(safeSelection.m_start.m_x, y + 1));
			}
			// Only building is charged; the count is the segments whose SE face differed before
			// the change.
			if (wallType != null) {
				Hospital.Instance.Spend(cost * wallType.Cost, ExpenseCategory.BUILDING);
				NotificationManager.GetInstance().AddFloatingIngameNotification(safeSelection.m_end, "$" + cost * wallType.Cost, UnityEngine.Color.white);
				PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_WALLS", cost);
			}
		} else if (safeSelection.m_start.m_y == safeSelection.m_end.m_y) {
			for (int x = safeSelection.m_start.m_x; x < safeSelection.m_end.m_x; x++) {
				if (!f.IsOutdoors(new Vector2i(x + 1, safeSelection.m_start.m_y + 1)) || !f.IsOutdoors(new Vector2i(x + 1, safeSelection.m_start.m_y)) || wallType == null) {
					if (f.m_mapPersistentData.m_tileWalls[x + 1, safeSelection.m_start.m_y + 1].m_wallSW != wallType) {
						cost ++;
					}
					f.SetWallSW(new Vector2i(x + 1,safeSelection.m_start.m_y + 1),wallType, MapEditorUIController.Instance.m_materialColorWalls);
					f.SetWallSWOpposite(new Vector2i(x + 1,safeSelection.m_start.m_y + 1),wallType, MapEditorUIController.Instance.m_materialColorWalls);
				}
			}
			for (int x = safeSelection.m_start.m_x; x < safeSelection.m_end.m_x; x++) {
				f.ValidateObjectsInARoom(new Vector2i(x + 1, safeSelection.m_start.m_y));
				f.ValidateObjectsInARoom(new Vector2i(x + 1, safeSelection.m_start.m_y + 1));
			}
			if (wallType != null) {
				Hospital.Instance.Spend(cost * wallType.Cost, ExpenseCategory.BUILDING);
				NotificationManager.GetInstance().AddFloatingIngameNotification(safeSelection.m_end, "$" + cost * wallType.Cost, UnityEngine.Color.white);
				PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_WALLS", cost);
			}
		}
		
		f.DirtyAllWalls();
		if (wallType == null) {
			f.DirtyAllObjects();
		}
		f.UpdateStaticNavigationData();
		f.ComputeRoomTextures();
		f.ValidateAccessibility();
		f.ValidateAccessibilityPatients();
		f.UpdateElevatorAccessibility();
		f.ValidateRooms();
		
		
		Hospital.Instance.ValidateDepartments();
		
		GlobalEvent globalEvent = new GlobalEvent ();
		globalEvent.m_eventType = GlobalEventType.GAME_MODE_WALLS_BUILT;
		GlobalEventManager.Instance.OnGlobalEvent (globalEvent);
		UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_WALL", 1);
	}
	
	/// <summary>
	/// Gives the price AddWalls would charge for an already clamped range. It has no delete case
	/// and returns 0 when the range is neither a single column nor a single row.
	/// </summary>
	public int GetAddWallsPrice (Range2i safeSelection)
	{
		GameDBWall wallType = Database.Instance.GetEntry<GameDBWall>(m_currentObjectDatabaseID);
		Floor f = Hospital.Instance.GetCurrentFloor();
		
		int cost = 0;
		if (safeSelection.m_start.m_x == safeSelection.m_end.m_x) {
			for (int y = safeSelection.m_start.m_y; y < safeSelection.m_end.m_y; y++) {
				if (!f.IsOutdoors(new Vector2i(safeSelection.m_start.m_x + 1, y + 1)) || !f.IsOutdoors(new Vector2i(safeSelection.m_start.m_x, y + 1))) {
					if (f.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x + 1, y + 1].m_wallSE != wallType) {
						cost ++;
					}
				}
			}
			return cost * wallType.Cost;
		} else if (safeSelection.m_start.m_y == safeSelection.m_end.m_y) {
			for (int x = safeSelection.m_start.m_x; x < safeSelection.m_end.m_x; x++) {
				if (!f.IsOutdoors(new Vector2i(x + 1, safeSelection.m_start.m_y + 1)) || !f.IsOutdoors(new Vector2i(x + 1, safeSelection.m_start.m_y))) {
					if (f.m_mapPersistentData.m_tileWalls[x + 1, safeSelection.m_start.m_y + 1].m_wallSW != wallType) {
						cost ++;
					}
				}
			}
			return cost * wallType.Cost;
		}
		return 0;
	}
	
	/// <summary>
	/// Turns the clamped selection into foundations. Each tile that is not yet FOUNDATIONS or
	/// LOCKED is marked FOUNDATIONS, painted with FLOOR_TYPE_CONSTRUCTION and cleared of objects;
	/// each tile whose floor type changes adds 1 to the count. On the ground floor an edge ring is
	/// added as well. Every counted tile costs 50; for a 4x4 area with all 20 ring tiles changed,
	/// that is 36*50 = 1800. silent skips the refresh and the notification but still charges.
	/// </summary>
	public void FillFoundations (Vector2i start, Vector2i end, bool disableWalls = false, bool silent = false)
	{
		Floor f = Hospital.Instance.GetCurrentFloor();
		// An edge of 2 leaves room for the edge ring and for AddFoundationWalls' neighbour lookups
		// around the selection.
		Range2i safeSelection = GetSafeRange(f, start, end, 2);
		GameDBFloorType wallType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONSTRUCTION");
		GameDBFloorType middleType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK");
	
		int cost = 0;
		for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; x++) {
			for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; y++) {
				if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.FOUNDATIONS && f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED) {
					f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] = FoundationsLayer.FOUNDATIONS;
			
					if (f.m_mapPersistentData.m_tiles[x,y].FloorType != wallType) {
						cost ++;
					}
					
					f.SetTile(new Vector2i(x,y), wallType, UnityEngine.Color.black);					
					f.RemoveAllObjects(new Vector2i(x,y));
				}
				// CleanTile runs on every tile in the range, including tiles that were already
				// foundations or locked.
				MapScriptInterface.Instance.CleanTile(new Vector2i(x,y), f.m_floorIndex);
			}
		}
		if (f.m_floorIndex == 0) {
			cost += AddFoundationEdge(f, middleType, safeSelection);
		}
		
		// Automatic walls need the game setting, a floor that is not the roof, and no disableWalls
		// request.
		if (SettingsManager.Instance.m_gameSettings.m_autoFoundationWalls.m_value && f != Hospital.Instance.GetRoof() && !disableWalls) {
			// AddFoundationWalls scans up to but not including end+(2,2), so the scan runs one
			// tile past the selection on the high sides: a selection of 5..8 scans 5..9.
			AddFoundationWalls(safeSelection.m_start, safeSelection.m_end + new Vector2i(2, 2));
		}
		if (!silent)
			UpdatePostFoundations(f);

		Hospital.Instance.Spend(cost * 50, ExpenseCategory.BUILDING);
		if (cost > 0 && !silent)
			NotificationManager.GetInstance().AddFloatingIngameNotification(safeSelection.m_end, "$" + cost * 50, UnityEngine.Color.white);

	}
	
	/// <summary>
	/// Gives the price FillFoundations would charge for the given corners. The edge part comes from
	/// CountFoundationEdge, which counts the one-tile ring around the selection, not from
	/// AddFoundationEdge's neighbour test. Each counted tile costs 50.
	/// </summary>
	public int GetFoundationsCost(Vector2i start, Vector2i end) {
		Floor f = Hospital.Instance.GetCurrentFloor();
		Range2i safeSelection = GetSafeRange(f, start, end, 2);
		GameDBFloorType wallType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONSTRUCTION");
		GameDBFloorType middleType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK");
	
		int cost = 0;
		for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; x++) {
			for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; y++) {
				if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.FOUNDATIONS && f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED) {
					
			
					if (f.m_mapPersistentData.m_tiles[x,y].FloorType != wallType) {
						cost ++;
					} 
					
				} 

			}
		}
		if (f.m_floorIndex == 0) {
			cost += CountFoundationEdge(f, middleType, safeSelection);
		}
		return cost * 50; 
	}
	
	/// <summary>
	/// Refresh that follows a foundation change: wall and texture updates, navigation,
	/// accessibility, the foundations-built event and a renderer rebuild. If the floor is the one
	/// directly under the roof (index Count-2, for example 1 when there are three entries), the
	/// roof is rebuilt on top of it.
	/// </summary>
	public void UpdatePostFoundations(Floor floor)
	{
		floor.DirtyAllWalls();
		floor.ComputeRoomTextures();
		floor.ComputeTileTextures();
		floor.UpdateStaticNavigationData();
		floor.ValidateAccessibility();
		floor.ValidateAccessibilityPatients();
		floor.UpdateElevatorAccessibility();
		UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_WALL", 1);
		
		GlobalEvent globalEvent = new GlobalEvent();
		globalEvent.m_eventType = GlobalEventType.GAME_MODE_FOUNDATIONS_BUILT;
		GlobalEventManager.Instance.OnGlobalEvent(globalEvent);
		
		m_floorData[floor.m_floorIndex].m_mapRenderer.m_floorChanged = true;
		if (floor.m_floorIndex == Hospital.Instance.m_floors.Count - 2) {
			Floor roof = Hospital.Instance.GetRoof();
			roof.UpdateRoofOnTopOf(floor);
		}
	}
	
	/// <summary>
	/// Sets every tile in the range to LOCKED or OUTDOORS, overwriting FOUNDATIONS and EDGE values;
	/// floor tiles, walls and objects are left as they are.
	/// </summary>
	public void SetAreaLocked(Vector2i start, Vector2i end, bool locked) {
		Floor f = Hospital.Instance.GetCurrentFloor();
		Range2i safeSelection = GetSafeRangeFoundations(f, start, end, 0);
	
		for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; x++) {
			for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; y++) {
				f.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] = locked ? FoundationsLayer.LOCKED : FoundationsLayer.OUTDOORS;
			}
		}
		f.UpdateStaticNavigationData();
		f.ValidateAccessibility();
		f.ValidateAccessibilityPatients();
		f.UpdateElevatorAccessibility();
		UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_WALL", 1);
		m_floorData[f.m_floorIndex].m_mapRenderer.m_floorChanged = true;
	}
	
	/// <summary>
	/// Walls the outline of the foundations. For each FOUNDATIONS tile in the half-open range, any
	/// of its four neighbours that is OUTDOORS, EDGE or LOCKED gets a concrete-tiles wall on the
	/// shared edge (both faces), but only where that edge's slot is empty. The x±1 and y±1 lookups
	/// mean callers must keep start at least 1 and end at most Size-1.
	/// </summary>
	public void AddFoundationWalls (Vector2i start, Vector2i end) {
		Floor f = Hospital.Instance.GetCurrentFloor();
		GameDBWall wallType = Database.Instance.GetEntry<GameDBWall>("WALL_TYPE_CONCRETE_TILES");
		int cost = 0;

		for (int x = start.m_x; x < end.m_x; x++) {
			for (int y = start.m_y; y < end.m_y; y++) {
				if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.FOUNDATIONS) {
					// The neighbour at +x shares the SE slot of tile (x+1,y); the next three
					// checks use SE at (x,y) for -x, SW at (x,y+1) for +y, and SW at (x,y) for -y.
					if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x+1,y] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x+1,y] == FoundationsLayer.EDGE || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x+1,y] == FoundationsLayer.LOCKED) {
						if (f.m_mapPersistentData.m_tileWalls[x+1,y].m_wallSE == null) {
							f.SetWallSE (new Vector2i(x+1,y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
							f.SetWallSEOpposite (new Vector2i(x+1,y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
							cost++;
						}
					}
				}
				if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.FOUNDATIONS) {
					if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x-1,y] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x-1,y] == FoundationsLayer.EDGE || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x-1,y] == FoundationsLayer.LOCKED) {
						if (f.m_mapPersistentData.m_tileWalls[x,y].m_wallSE == null) {
							f.SetWallSE (new Vector2i(x,y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
							f.SetWallSEOpposite (new Vector2i(x,y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
							cost++;
						}
					}
				}

				if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.FOUNDATIONS) {
					if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y+1] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y+1] == FoundationsLayer.EDGE || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y+1] == FoundationsLayer.LOCKED) {
						if (f.m_mapPersistentData.m_tileWalls[x,y+1].m_wallSW == null) {
							f.SetWallSW (new Vector2i(x,y+1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
							f.SetWallSWOpposite (new Vector2i(x,y+1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
							cost++;
						}
					}
				}
				if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.FOUNDATIONS) {
					if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y-1] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y-1] == FoundationsLayer.EDGE || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y-1] == FoundationsLayer.LOCKED) {
						if (f.m_mapPersistentData.m_tileWalls[x,y].m_wallSW == null) {
							f.SetWallSW (new Vector2i(x,y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
							f.SetWallSWOpposite (new Vector2i(x,y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
							cost++;
						}
					}
				}
			 }
		}
		// Charges and shows a notification even when the count is 0.
		Hospital.Instance.Spend(cost * wallType.Cost, ExpenseCategory.BUILDING);
		PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_WALLS", cost);
		NotificationManager.GetInstance().AddFloatingIngameNotification(end, "$" + cost * wallType.Cost, UnityEngine.Color.white);
		f.ValidateAccessibility();
		f.ValidateAccessibilityPatients();
		f.UpdateElevatorAccessibility();
		f.ValidateRooms();
		Hospital.Instance.ValidateDepartments();
			
	}
	
	
	/// <summary>
	/// Removes walls whose two sides are both OUTDOORS or EDGE, using the same four-neighbour edge
	/// mapping as AddFoundationWalls. A LOCKED tile does not count as either state, so walls next
	/// to locked areas stay. The range is clamped with edge 1 and both loops are half-open.
	/// </summary>
	public void RemoveFoundationWalls(Vector2i start, Vector2i end) {
		Floor f = Hospital.Instance.GetCurrentFloor();
		
		Range2i safeSelection = GetSafeRange(f, start, end, 1);
	
		for (int x = safeSelection.m_start.m_x; x < safeSelection.m_end.m_x; x++) {
			for (int y = safeSelection.m_start.m_y; y < safeSelection.m_end.m_y; y++) {

				if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.EDGE) {
					if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x+1,y] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x+1,y] == FoundationsLayer.EDGE) {
						f.SetWallSE (new Vector2i(x+1,y), null, MapEditorUIController.Instance.m_materialColorWalls);
						f.SetWallSEOpposite (new Vector2i(x+1,y), null, MapEditorUIController.Instance.m_materialColorWalls);
					}
				}
				if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.EDGE) {
					if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x-1,y] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x-1,y] == FoundationsLayer.EDGE) {
						f.SetWallSE (new Vector2i(x,y), null, MapEditorUIController.Instance.m_materialColorWalls);
						f.SetWallSEOpposite (new Vector2i(x,y), null, MapEditorUIController.Instance.m_materialColorWalls);
					}
				}

				if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.EDGE) {
					if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y+1] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y+1] == FoundationsLayer.EDGE) {
						f.SetWallSW (new Vector2i(x,y+1), null, MapEditorUIController.Instance.m_materialColorWalls);
						f.SetWallSWOpposite (new Vector2i(x,y+1), null, MapEditorUIController.Instance.m_materialColorWalls);
					}
				}
				if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] == FoundationsLayer.EDGE) {
					if (f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y-1] == FoundationsLayer.OUTDOORS || f.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y-1] == FoundationsLayer.EDGE) {
						f.SetWallSW (new Vector2i(x,y), null, MapEditorUIController.Instance.m_materialColorWalls);
						f.SetWallSWOpposite (new Vector2i(x,y), null, MapEditorUIController.Instance.m_materialColorWalls);
					}
				}
			 }
		}
		f.ValidateAccessibility();
		f.ValidateAccessibilityPatients();
		f.UpdateElevatorAccessibility();
		f.ValidateRooms();
		Hospital.Instance.ValidateDepartments();
			
	}

	
	/// <summary>
	/// Paints a border around new foundations and returns how many tiles changed type; the cost is
	/// not applied here. It scans the selection widened by one tile. A tile qualifies if one of its
	/// eight neighbours is FOUNDATIONS, its current floor type is outdoors, and it is not LOCKED or
	/// already EDGE. Each qualifying tile gets floorTypeEdge and loses its objects.
	/// </summary>
	public static int AddFoundationEdge (Floor floor, GameDBFloorType floorTypeEdge, Range2i safeSelection)
	{
		int cost = 0;
		for (int x = safeSelection.m_start.m_x - 1; x <= safeSelection.m_end.m_x + 1; x++) {
			for (int y = safeSelection.m_start.m_y - 1; y <= safeSelection.m_end.m_y + 1; y++) {
				
				
				if (IsNeighbouringFoundations(floor.m_mapPersistentData.m_foundationsLayer.m_foundations, new Vector2i(x,y), floor) && floor.m_mapPersistentData.m_tiles[x,y].FloorType.Outdoors &&
					floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.EDGE) {
					// Only the ground floor records the EDGE state; on other floors the tile is
					// repainted but keeps its foundation value.
					if (floor.m_floorIndex == 0) {
					floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] = FoundationsLayer.EDGE;
					}
			
					if (floor.m_mapPersistentData.m_tiles[x,y].FloorType != floorTypeEdge) {
						cost ++;
					}
					floor.SetTile(new Vector2i(x,y), floorTypeEdge, UnityEngine.Color.black);
					floor.RemoveAllObjects(new Vector2i(x,y));
				} 
			}
		}
		return cost;
	}
	
	/// <summary>
	/// Estimates the ring for pricing: it counts tiles on the one-tile frame around the selection
	/// that are outdoors, not LOCKED or EDGE, and of a different type, without checking for
	/// neighbouring foundations. A 4x4 selection has a 20-tile frame (6x6 minus 16).
	/// </summary>
	public static int CountFoundationEdge (Floor floor, GameDBFloorType floorTypeEdge, Range2i safeSelection)
	{
		int cost = 0;
		for (int x = safeSelection.m_start.m_x - 1; x <= safeSelection.m_end.m_x + 1; x++) {
			for (int y = safeSelection.m_start.m_y - 1; y <= safeSelection.m_end.m_y + 1; y++) {
				
				
				if ((x == safeSelection.m_start.m_x - 1  || x == safeSelection.m_end.m_x + 1 || y == safeSelection.m_start.m_y - 1 || y == safeSelection.m_end.m_y + 1)) {
					if (floor.m_mapPersistentData.m_tiles[x,y].FloorType.Outdoors &&
						floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.EDGE) {
						if (floor.m_mapPersistentData.m_tiles[x,y].FloorType != floorTypeEdge) {
							cost ++;
						}
					} 
				}
			}
		}
		return cost;
	}
	
	/// <summary>
	/// True when exactly one of (x,y-1) and (x,y) is outdoors, which is the pair of tiles an SW
	/// wall slot at position separates.
	/// </summary>
	bool IsWallEdgeWallSW(Floor floor, Vector2i position)
	{
		if (floor.IsOutdoors(new Vector2i(position.m_x, position.m_y - 1)) && !floor.IsOutdoors(new Vector2i(position.m_x, position.m_y))) {
			return true;
		}
		if (floor.IsOutdoors(new Vector2i(position.m_x, position.m_y)) && !floor.IsOutdoors(new Vector2i(position.m_x, position.m_y - 1))) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// True when exactly one of (x-1,y) and (x,y) is outdoors, which is the pair an SE wall slot at
	/// position separates.
	/// </summary>
	bool IsWallEdgeWallSE(Floor floor, Vector2i position)
	{
		if (floor.IsOutdoors(new Vector2i(position.m_x - 1, position.m_y)) && !floor.IsOutdoors(new Vector2i(position.m_x, position.m_y))) {
			return true;
		}
		if (floor.IsOutdoors(new Vector2i(position.m_x, position.m_y)) && !floor.IsOutdoors(new Vector2i(position.m_x - 1, position.m_y))) {
			return true;
		}
		return false;
	}

	
	/// <summary>
	/// A click on a single tile (start equals end) removes objects there gradually, using the raw
	/// unclamped position. A dragged box removes every object on non-LOCKED tiles inside the
	/// clamped range. Either way, object, navigation, light, room and department state is refreshed
	/// afterwards.
	/// </summary>
	public void DeleteObjects ()
	{
		Floor floor = Hospital.Instance.GetCurrentFloor();
		Range2i safeSelection = GetSafeRange(MapEditorUIController.Instance.m_selectionStart, MapEditorUIController.Instance.m_selectionEnd);
		if (MapEditorUIController.Instance.m_selectionStart == MapEditorUIController.Instance.m_selectionEnd) {
			floor.RemoveObjectsGradually(MapEditorUIController.Instance.m_selectionStart, true, true);
		} else {
		for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; x++) {
			for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; y++) {
					if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED) {
						floor.RemoveAllObjects(new Vector2i(x,y));
					}
				}
			}
		}
		UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1);
		floor.DirtyAllObjects();
		floor.UpdateStaticNavigationData();
		floor.UpdateRoomLights();
		floor.ValidateRooms();
		Hospital.Instance.ValidateDepartments();
	}
	
	/// <summary>
	/// Clears the box. Objects are removed from every non-LOCKED tile. With
	/// destroyFoundationsAndRooms, each tile also reverts to ground: grass on floor 0; on higher
	/// floors, road where the floor one index lower is indoors and FLOOR_TYPE_NONE elsewhere.
	/// Foundation state becomes OUTDOORS and rooms are cropped. Walls inside the box are removed in
	/// every case, and the foundation edge and automatic walls are rebuilt around whatever remains.
	/// </summary>
	public void Bulldoze(bool destroyFoundationsAndRooms) {
		Floor floor = Hospital.Instance.GetCurrentFloor();
		bool isGroundFloor = floor.m_floorIndex == 0;
		GameDBFloorType grass = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS");
		GameDBFloorType none = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
		GameDBFloorType road = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_ROAD");
		GameDBFloorType middle = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK");

		Range2i safeSelection = GetSafeRangeFoundations(floor, MapEditorUIController.Instance.m_selectionStart, MapEditorUIController.Instance.m_selectionEnd, 0);
	
		for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; x++) {
			for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; y++) {
				if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED) {
					floor.RemoveAllObjects(new Vector2i(x,y));
					if (destroyFoundationsAndRooms) {
						if (isGroundFloor) {
							floor.SetTile(new Vector2i(x,y), grass, UnityEngine.Color.black);
						} else {
							// The floor one index lower decides between road and the empty type
							// for this tile.
							bool aboveThisTileIsIndoor = ! Hospital.Instance.m_floors[floor.m_floorIndex-1].IsOutdoors(new Vector2i(x, y));
							floor.SetTile(new Vector2i(x,y), aboveThisTileIsIndoor ? road : none, UnityEngine.Color.black);
						}
						floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] = FoundationsLayer.OUTDOORS;
					}	
				}
			}
		}
		
		if (destroyFoundationsAndRooms) {
			floor.CropRooms(safeSelection.m_start, safeSelection.m_end, null);
		}
		
		if (destroyFoundationsAndRooms) {
			// Grows the selection by one tile and clamps it again, so the clean-up below also
			// covers the surrounding ring without leaving the wall-safe bounds.
			Range2i safeRange = GetSafeRange(MapEditorUIController.Instance.m_selectionStart, MapEditorUIController.Instance.m_selectionEnd).Expand(1);
			Range2i safeRangeSmallerBy1 = this.GetSafeRange(safeRange.m_start, safeRange.m_end);
			for (int x = safeRangeSmallerBy1.m_start.m_x; x <= safeRangeSmallerBy1.m_end.m_x; x++) {
				for (int y = safeRangeSmallerBy1.m_start.m_y; y <= safeRangeSmallerBy1.m_end.m_y; y++) {
					// On the ground floor, brick edge tiles left around the removed foundations
					// revert to grass and OUTDOORS; AddFoundationEdge below puts them back where
					// foundations still border them.
					if (isGroundFloor && floor.m_mapPersistentData.m_tiles[x,y].FloorType == middle && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED) {
						floor.SetTile(new Vector2i(x,y), grass, UnityEngine.Color.black);
						floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] = FoundationsLayer.OUTDOORS;
					}
					MapScriptInterface.Instance.CleanTile(new Vector2i(x,y), floor.m_floorIndex);
				}
			}
		}
		// Clears all four wall slots of tiles past the first row and column; those slots lie on
		// edges between two tiles of the box, so the box's own low boundary walls are kept.
		for (int x = safeSelection.m_start.m_x + 1; x <= safeSelection.m_end.m_x; x++) {
			for (int y = safeSelection.m_start.m_y + 1; y <= safeSelection.m_end.m_y; y++) {
				if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,y] != FoundationsLayer.LOCKED) {
					floor.SetWallSW(new Vector2i(x,y), null, MapEditorUIController.Instance.m_materialColorWalls);
					floor.SetWallSWOpposite(new Vector2i(x,y), null, MapEditorUIController.Instance.m_materialColorWalls);
					floor.SetWallSE(new Vector2i(x,y), null, MapEditorUIController.Instance.m_materialColorWalls);
					floor.SetWallSEOpposite(new Vector2i(x,y), null, MapEditorUIController.Instance.m_materialColorWalls);
				}
			}
		}
		// The first row keeps its SW boundary walls but loses the SE walls between its own tiles;
		// the loop after this one does the same for the first column with SW.
		for (int x = safeSelection.m_start.m_x + 1; x <= safeSelection.m_end.m_x; x++) {
			if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x,safeSelection.m_start.m_y] != FoundationsLayer.LOCKED) {
				floor.SetWallSE(new Vector2i(x, safeSelection.m_start.m_y), null, MapEditorUIController.Instance.m_materialColorWalls);
			}
		}
		
		for (int y = safeSelection.m_start.m_y + 1; y <= safeSelection.m_end.m_y; y++) {
			if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[safeSelection.m_start.m_x,y] != FoundationsLayer.LOCKED) {
				floor.SetWallSW(new Vector2i(safeSelection.m_start.m_x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
			}
		}
		if (isGroundFloor) {
			// The returned edge count is not charged here.
			AddFoundationEdge(floor, Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK"), safeSelection);

		}
		if (destroyFoundationsAndRooms && SettingsManager.Instance.m_gameSettings.m_autoFoundationWalls.m_value) {
			// The wall rebuild area starts one tile before the selection and extends further on
			// the high side; old walls between non-foundation tiles are removed first, then walls
			// are added around the foundations that are left.
			Range2i wallCleanSelection = GetSafeRange(safeSelection.m_start - new Vector2i(1,1), safeSelection.m_end + new Vector2i(2, 2));
			RemoveFoundationWalls(wallCleanSelection.m_start, wallCleanSelection.m_end + new Vector2i(2, 2));
			AddFoundationWalls(wallCleanSelection.m_start, wallCleanSelection.m_end);
			
		}
		floor.ComputeTileTextures();
		floor.DirtyAllWalls();
		floor.DirtyAllObjects();
		floor.UpdateStaticNavigationData();
		floor.ComputeRoomTextures();
		floor.ValidateAccessibility();
		floor.ValidateAccessibilityPatients();
		floor.UpdateElevatorAccessibility();
		floor.ValidateRooms();
		Hospital.Instance.ValidateDepartments();
		if (destroyFoundationsAndRooms) {
			m_floorData[floor.m_floorIndex].m_mapRenderer.m_floorChanged = true;
			
			}
		UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_WALL", 1);
	}
	
	/// <summary>
	/// Returns false on the outer one-tile frame of the floor, so the ±1 lookups stay in bounds,
	/// and false on foundation tiles themselves. Otherwise it returns true if any of the eight
	/// surrounding tiles is FOUNDATIONS.
	/// </summary>
	private static bool IsNeighbouringFoundations(byte[,] foundations, Vector2i position, Floor floor) {
		if (position.m_x <= 0 || position.m_y <= 0 || position.m_x >= floor.Size.m_x - 1 || position.m_y >= floor.Size.m_y - 1) {
			return false;
		}
		if (foundations[position.m_x, position.m_y] == FoundationsLayer.FOUNDATIONS) {
			return false;
		}
		if ( foundations[position.m_x + 1, position.m_y] == FoundationsLayer.FOUNDATIONS ||
			 foundations[position.m_x - 1, position.m_y] == FoundationsLayer.FOUNDATIONS ||
			 foundations[position.m_x, position.m_y + 1] == FoundationsLayer.FOUNDATIONS ||
			 foundations[position.m_x, position.m_y - 1] == FoundationsLayer.FOUNDATIONS) {
			return true;
		}
		if ( foundations[position.m_x + 1, position.m_y + 1] == FoundationsLayer.FOUNDATIONS ||
			 foundations[position.m_x + 1, position.m_y - 1] == FoundationsLayer.FOUNDATIONS ||
			 foundations[position.m_x - 1, position.m_y + 1] == FoundationsLayer.FOUNDATIONS ||
			 foundations[position.m_x - 1, position.m_y - 1] == FoundationsLayer.FOUNDATIONS) {
			return true;
		}
		return false;

	}
	
	/// <summary>
	/// Removes rooms in the clamped selection when the delete keyword is selected, and otherwise
	/// adds a room of the selected type; AddRoom also receives the raw drag start. Room textures,
	/// navigation, waiting rooms and departments are then refreshed.
	/// </summary>
	public void UpdateRoom ()
	{
		Floor f = Hospital.Instance.GetCurrentFloor();
		Range2i safeSelection = GetSafeRange(MapEditorUIController.Instance.m_selectionStart, MapEditorUIController.Instance.m_selectionEnd);
		if (m_currentObjectDatabaseID == MapEditorUIController.KEYWORD_DELETE)
			f.RemoveRoom(safeSelection.m_start, safeSelection.m_end, null);
		
		else {
			GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(m_currentObjectDatabaseID);
			f.AddRoom(roomType, safeSelection.m_start, safeSelection.m_end, 
					  MapEditorUIController.Instance.m_selectionStart);
		}
		f.ComputeRoomTextures();
		f.UpdateStaticNavigationData();
		f.ValidateRooms();
		f.UpdateWaitingRoomData();
		Hospital.Instance.ValidateDepartments();
		// Assumes an active department exists, since the result is used without a null check.
		MapScriptInterface.Instance.GetActiveDepartment().Validate();
		UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_ROOM", 1);
	}
	
	public static UnityEngine.Color GetUnityColor (GameDBColor gameDBColor)
	{
		// Channels are divided by 256, so 255 maps to about 0.996, not 1.0.
		UnityEngine.Color unityColor = new UnityEngine.Color(gameDBColor.R / 256f, gameDBColor.G / 256f, gameDBColor.B / 256f);
		return unityColor;
	}

	/// <summary>
	/// Places or deletes at the UI's placement position. A plain object entry takes priority over a
	/// composite with the same key. A plain object is placed unless CanPlaceObject returns
	/// NOT_ALLOWED_BLOCKED, so other refusal results still place it. A composite needs ALLOWED, and
	/// on failure the status bar blinks and a refusal sound plays. spendMoney false places for
	/// free. UpdateAfterObject runs in every case.
	/// </summary>
	public void UpdateObject (bool spendMoney = true)
	{
		Floor f = Hospital.Instance.GetCurrentFloor();
		Vector2i mapPosition = MapEditorUIController.Instance.m_objectPlacementPosition;
		if (m_currentObjectDatabaseID == MapEditorUIController.KEYWORD_DELETE) {
			f.RemoveObjectsGradually(mapPosition, false, true);
			f.DirtyAllObjects();
			UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1);
		} else {
			GameDBObject objectType = Database.Instance.GetEntry<GameDBObject>(m_currentObjectDatabaseID);
			GameDBCompositeObject compositeObjectType = Database.Instance.GetEntry<GameDBCompositeObject>(m_currentObjectDatabaseID);
			if (objectType != null) {
				if (f.CanPlaceObject(objectType, mapPosition, m_currentObjectOrientation, false) != PlacementValidationResult.NOT_ALLOWED_BLOCKED) {
					GameDBColorSet colorSet = MapEditorUIController.GetColorSet(objectType);
					// The colour set's chosen index, kept per set in m_materialColorObjects,
					// selects an entry from colorSet.Colors.
					f.AddObject(objectType, mapPosition, m_currentObjectOrientation, GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorObjects[colorSet]]), null);
					// A newly placed object leaves its tile with a dirt level of 0.
					f.m_mapPersistentData.m_tiles[mapPosition.m_x,mapPosition.m_y].m_dirtLevel = 0;
					if (spendMoney) {
						Hospital.Instance.Spend(objectType.Cost, ExpenseCategory.BUILDING);
						NotificationManager.GetInstance().AddFloatingIngameNotification(mapPosition, "$"+ objectType.Cost, UnityEngine.Color.white);
					}
					
					UpdateObjectStatistics(objectType);
					UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1);
					
				}
				
			} else if (compositeObjectType != null) {
				if (CanPlaceCompositeObject(compositeObjectType, mapPosition, m_currentObjectOrientation, f) == PlacementValidationResult.ALLOWED) {
					GameDBColorSet colorSet = MapEditorUIController.GetColorSet(compositeObjectType);
					f.AddCompositeObject(compositeObjectType, mapPosition, m_currentObjectOrientation, GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorObjects[colorSet]]), null, false);
					if (spendMoney) {
						Hospital.Instance.Spend(compositeObjectType.Cost, ExpenseCategory.BUILDING);
						NotificationManager.GetInstance().AddFloatingIngameNotification(mapPosition, "$" + compositeObjectType.Cost, UnityEngine.Color.white);
					}
					
					UpdateCompositeStatistics(compositeObjectType);
					
					UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1);
				} else {
					if (MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
					{
						MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
					}
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
				}
			}
		}
		UpdateAfterObject(f, mapPosition);
	}
	
	/// <summary>
	/// Follow-up after any object change: updates the light level of the tile's room if it has one,
	/// resets the rotation counter, re-checks rooms and navigation, and updates every department's
	/// workspace statistics. It then marks all patient examination lists dirty.
	/// </summary>
	public void UpdateAfterObject(Floor floor, Vector2i position)
	{
		if (floor.m_roomTiles[position.m_x, position.m_y] != null) {
			floor.m_roomTiles[position.m_x, position.m_y].UpdateLightLevel(floor);
		}
		m_objectRotationCounter = 0;
		floor.ValidateRooms();
		floor.UpdateStaticNavigationData();

		floor.UpdateWaitingRoomData();
		
		foreach (Department department in Hospital.Instance.m_departments) {
			department.UpdateWorkspaceStatistics();
			department.Validate();
		}
		Hospital.Instance.DirtyAllPatientExamintionLists();
	}
	
	/// <summary>
	/// Checks a multi-part object. Ambulances first pass checks in this order: insurance unlock,
	/// the AMBULANCE_LIMIT count, ground floor only, inside the parking rectangle with both ends
	/// inclusive, and an unreserved tile. Each part is then checked at its rotated offset, and only
	/// the refusal codes listed below stop the check. Finally, a wall on any edge between two tiles
	/// of the parts' bounding box blocks placement.
	/// </summary>
	public PlacementValidationResult CanPlaceCompositeObject(GameDBCompositeObject compositeObjectType, Vector2i position, Direction orientation, Floor floor) {
			if (compositeObjectType.HasTag("ambulance")) {
				if (!InsuranceManager.Instance.m_state.m_ambulancesUnlocked)
					return PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;

				if (AmbulanceManager.Instance.GetAmbulanceCount() >= Database.Instance.GetEntry<GameDBTweakableInt>("AMBULANCE_LIMIT").Value) {
					return PlacementValidationResult.NOT_ALLOWED_LIMIT_REACHED;

				}
				if (floor.m_floorIndex > 0) {
	            	return PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS;
	        	}
				if (position.m_x > AmbulanceManager.Instance.m_parkingTop.m_x || position.m_y > AmbulanceManager.Instance.m_parkingTop.m_y ||
	            position.m_x < AmbulanceManager.Instance.m_parkingBottom.m_x || position.m_y < AmbulanceManager.Instance.m_parkingBottom.m_y) {
					return PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA;
				}
	        	if (MapScriptInterface.Instance.GetTileReservedBy(position, 0) != null) {
		            return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
				}
			}
			int minX = int.MaxValue;
			int maxX = int.MinValue;
			int minY = int.MaxValue;
			int maxY = int.MinValue;
			foreach (GameDBCompositeObjectPart part in compositeObjectType.CompositeObjectParts) {
	            // Part offsets are rotated by the chosen orientation, and the minimum and maximum
	            // corners are tracked for the wall check afterwards.
	            Vector2i tilePosition = position + TileObject.TransformUsePositionForDirection(part.TileOffset, orientation);

				if (minX > tilePosition.m_x) {
					minX = tilePosition.m_x;
				}
				if (maxX < tilePosition.m_x) {
					maxX = tilePosition.m_x;
				}
				if (minY > tilePosition.m_y) {
					minY = tilePosition.m_y;
				}
				if (maxY < tilePosition.m_y) {
					maxY = tilePosition.m_y;
				}
	            // A part orientation of 0 inherits the object's orientation; any other value is
	            // combined with it.
	            Direction partOrientation = part.Orientation == 0 ? orientation : TileObject.TransformOrientation(orientation, part.Orientation);
	            PlacementValidationResult result = floor.CanPlaceObject (part.ObjectRef.Entry, tilePosition, partOrientation, false);
	            if (result == PlacementValidationResult.NOT_ALLOWED_BLOCKED ||
					result == PlacementValidationResult.NOT_ALLOWED_NO_ACCESS ||
					result == PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS ||
					result == PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS ||
					result == PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA ||
					result == PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR) {
	                return result;
				}
	        }
			for (int x = minX; x <= maxX; x++) {
				for (int y = minY; y <= maxY; y++) {
					// For a box with x 3..4 and y 7..9, SW walls at y 8 and 9 and SE walls at x 4
					// are tested; these are the edges inside the box, not its outline.
					if (y > minY && floor.m_mapPersistentData.m_tileWalls[x,y].m_wallSW != null) {
                		return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
					}
					if ( x > minX && floor.m_mapPersistentData.m_tileWalls[x,y].m_wallSE != null) {
                		return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
					}
				}
			}
	        return PlacementValidationResult.ALLOWED;
		}
		
	/// <summary>
	/// Adds, replaces or previews a door on a wall. The direction selects the slot: NW uses SE at
	/// (x+1,y), SW uses SW at (x,y), SE uses SE at (x,y), and NE uses SW at (x,y+1). A real edit
	/// deletes any existing door, including its prefab entity, and then places, colours and charges
	/// the new door if doorType is set; a null doorType just removes. A preview fills m_previewDoor
	/// and does not change the map.
	/// </summary>
	public void SwitchDoor (Vector2i position, Direction direction, GameDBDoor doorType, bool preview = false)
	{
		Floor f = Hospital.Instance.GetCurrentFloor();
		// Only positions from 0 to Size-2 are accepted, so the +1 wall indexes stay in bounds.
		if (position.m_x < 0 || position.m_y < 0 || position.m_x >= f.Size.m_x - 1 || position.m_y >= f.Size.m_y - 1) {
			return;
		}

		switch (direction) {
		case Direction.NW:
			if (f.m_mapPersistentData.m_tileWalls [position.m_x + 1, position.m_y].m_wallSE != null) {
				if (!preview) {
					if (f.m_mapPersistentData.m_tileWalls[position.m_x + 1,position.m_y].m_doorSE != null &&  f.m_mapPersistentData.m_tileWalls[position.m_x + 1,position.m_y].m_doorSE.m_state.m_prefabParent != null) {
						f.m_mapPersistentData.m_tileWalls[position.m_x + 1,position.m_y].m_doorSE.m_state.m_prefabParent.GetEntity().Delete();
					}
					f.m_mapPersistentData.m_tileWalls[position.m_x + 1,position.m_y].m_doorSE = null;
				}
				if (preview) {
					if (doorType != null) {
						f.m_previewDoor.m_position = new Vector2i(position.m_x + 1, position.m_y);
						f.m_previewDoor.m_orientation = direction;
						f.m_previewDoor.m_doorType = doorType;
                    	} else if (f.m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE != null) {
						f.m_previewDoor.m_position = new Vector2i(position.m_x + 1, position.m_y);
                        f.m_previewDoor.m_orientation = f.m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE.m_state.m_orientation;
                        f.m_previewDoor.m_doorType = f.m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE.m_state.m_gameDBDoor.Entry;
					}	
				} else if (doorType != null) {
					f.m_mapPersistentData.m_tileWalls[position.m_x + 1,position.m_y].m_doorSE = new Door(doorType,new Vector2i(position.m_x + 1, position.m_y), direction, Hospital.Instance.m_currentFloorIndex, f. m_mapPersistentData.m_tileWalls[position.m_x + 1,position.m_y], null);
					GameDBColorSet colorSet = MapEditorUIController.GetColorSet(doorType);
					f.m_mapPersistentData.m_tileWalls[position.m_x + 1,position.m_y].m_doorSE.Color = GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]]);
					Hospital.Instance.Spend(doorType.Cost , ExpenseCategory.BUILDING);
					NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$"+ doorType.Cost, UnityEngine.Color.white);
				}
				if (!preview) {
					f.DirtyAllWalls();
					UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1);
				}
			} else if (preview) {
				// With no wall in that slot the preview is cleared and the slot is marked dirty so
				// that the old preview is redrawn away.
				f.m_previewDoor.m_doorType = null;
				f.m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].SetDirty(true);
			}
			break;
		case Direction.SW:
			if (f.m_mapPersistentData.m_tileWalls [position.m_x, position.m_y].m_wallSW != null) {
				if (!preview) {
					if (f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSW != null &&  f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSW.m_state.m_prefabParent != null) {
						f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSW.m_state.m_prefabParent.GetEntity().Delete();
					}
					f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSW = null;
				}
				if (preview) {
					if (doorType != null) {
						f.m_previewDoor.m_position = new Vector2i(position.m_x, position.m_y);
						f.m_previewDoor.m_orientation = direction;
						f.m_previewDoor.m_doorType = doorType;
                    } else if (f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW != null) {
						
					
						f.m_previewDoor.m_position = new Vector2i(position.m_x, position.m_y);
						f.m_previewDoor.m_orientation = f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW.m_state.m_orientation;
                        f.m_previewDoor.m_doorType = f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry;
                    }
				} else if (doorType != null) {
					f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSW = new Door(doorType,position, direction, Hospital.Instance.m_currentFloorIndex, f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y], null);
					GameDBColorSet colorSet = MapEditorUIController.GetColorSet(doorType);
					f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSW.Color = GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]]);
					Hospital.Instance.Spend(doorType.Cost , ExpenseCategory.BUILDING);
					NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$"+ doorType.Cost, UnityEngine.Color.white);
				}
				if (!preview) {
					f.DirtyAllWalls();
					
					UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1);
				}
			} else if (preview) {
				f.m_previewDoor.m_doorType = null;
				f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].SetDirty(true);
			}
			break;
		case Direction.SE:
			if (f.m_mapPersistentData.m_tileWalls [position.m_x, position.m_y].m_wallSE != null) {
				if (!preview) {
					if (f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSE != null &&  f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSE.m_state.m_prefabParent != null) {
						f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSE.m_state.m_prefabParent.GetEntity().Delete();
					}
						f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSE = null;
				}
				if (preview) {
					if (doorType != null) {
						f.m_previewDoor.m_position = new Vector2i(position.m_x, position.m_y);
						f.m_previewDoor.m_orientation = direction;
						f.m_previewDoor.m_doorType = doorType;
                    } else if (f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE != null) {
						
						f.m_previewDoor.m_position = new Vector2i(position.m_x, position.m_y);
						f.m_previewDoor.m_orientation = f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE.m_state.m_orientation;
                        f.m_previewDoor.m_doorType = f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE.m_state.m_gameDBDoor.Entry;
                    }
				} else if (doorType != null) {
					f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSE = new Door(doorType,position, direction, Hospital.Instance.m_currentFloorIndex, f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y], null);
					GameDBColorSet colorSet = MapEditorUIController.GetColorSet(doorType);
					f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y].m_doorSE.Color = GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]]);
					Hospital.Instance.Spend(doorType.Cost , ExpenseCategory.BUILDING);
					NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$"+ doorType.Cost, UnityEngine.Color.white);
				}
				if (!preview) {
					f.DirtyAllWalls();
					UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1);
				}
				
			} else if (preview) {
				f.m_previewDoor.m_doorType = null;
				f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].SetDirty(true);
			}
			break;
		case Direction.NE:
			if (f.m_mapPersistentData.m_tileWalls [position.m_x, position.m_y + 1].m_wallSW != null) {
				if (!preview) {
					if (f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y + 1].m_doorSW != null &&  f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y + 1].m_doorSW.m_state.m_prefabParent != null) {
						f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y + 1].m_doorSW.m_state.m_prefabParent.GetEntity().Delete();
					}
					f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y + 1].m_doorSW = null;
				}
				if (preview) {
					if (doorType != null) {
						f.m_previewDoor.m_position = new Vector2i(position.m_x, position.m_y + 1);
						f.m_previewDoor.m_orientation = direction;
						f.m_previewDoor.m_doorType = doorType;
                    } else if (f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW != null) {
						f.m_previewDoor.m_position = new Vector2i(position.m_x, position.m_y + 1);
						f.m_previewDoor.m_orientation = f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW.m_state.m_orientation;
                        f.m_previewDoor.m_doorType = f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW.m_state.m_gameDBDoor.Entry;
                    }
				} else if (doorType != null) {
					f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y + 1].m_doorSW = new Door(doorType,new Vector2i(position.m_x, position.m_y + 1), direction, Hospital.Instance.m_currentFloorIndex, f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y + 1], null);
					GameDBColorSet colorSet = MapEditorUIController.GetColorSet(doorType);
					f.m_mapPersistentData.m_tileWalls[position.m_x,position.m_y + 1].m_doorSW.Color = GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]]);
					Hospital.Instance.Spend(doorType.Cost , ExpenseCategory.BUILDING);
					NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$"+ doorType.Cost, UnityEngine.Color.white);
				}
				if (!preview) {
					f.DirtyAllWalls();
					UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1);
				}
			} else if (preview) {
				f.m_previewDoor.m_doorType = null;
				f.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].SetDirty(true);
			}
			break;
		}
		
		
		// Validate...
		if (!preview) {
			// Runs only for real edits. ConnectDoors comes after the navigation update so that it
			// sees the changed doors.
			f.ValidateAccessibility();
			f.ValidateAccessibilityPatients();
			f.UpdateElevatorAccessibility();
			f.ValidateRooms();
			f.UpdateWaitingRoomData();
			f.UpdateStaticNavigationData();
			f.ConnectDoors();
			Hospital.Instance.ValidateDepartments();
		}
	}
	
	
	public void Destroy()
	{
		// Tears down the Hospital, then each floor and its renderer; m_floorData itself is not
		// cleared.
		Hospital.Instance.Destroy();
		
		foreach (FloorData floor in m_floorData) {
			floor.m_floor.Destroy();
			floor.m_mapRenderer.Destroy();
		}
	}
	
	
	/// <summary>
	/// Replaces the editor's floor list with a single floor, which becomes index 0 and the current
	/// floor, then restarts MapScriptInterface.
	/// </summary>
	public void SetFloor(Floor floor) {
		m_floorData.Clear();
		AddFloor(floor, true);
		MapScriptInterface.InitInstance();
	}
		
	/// <summary>
	/// Appends a floor. Its index is taken from the count before adding, so the indices stay
	/// 0..Count-1 in list order. The renderer's height is set to that index, the Hospital gets the
	/// floor, and it can optionally become current. Every floor's render mode is then refreshed.
	/// </summary>
	public void AddFloor(Floor floor, bool switchToNewFloor)
	{
		// save floor index to new floor.
		floor.m_floorIndex = m_floorData.Count;
		FloorData newFloorData = new FloorData(floor);
		newFloorData.m_mapRenderer.SetHeight(m_floorData.Count, m_floorData.Count);
		Hospital.Instance.AddFloor(newFloorData.m_floor);
		
		m_floorData.Add(newFloorData);
		if (switchToNewFloor) {
            Hospital.Instance.m_currentFloorIndex = m_floorData.Count - 1;
		}
		
		UpdateFloorRenderers();
	}
	
	
	
	/// <summary>
	/// Includes the roof entry.
	/// </summary>
	public int FloorCount {
		get {
			return m_floorData.Count;
		}
	}
	
	/// <summary>
	/// Null only when no floors exist; otherwise it relies on the Hospital's current index being
	/// within m_floorData.
	/// </summary>
	public MapRenderer CurrentFloorRenderer {
		get {
			if (m_floorData.Count == 0) {
				return null;
			}
			return m_floorData[Hospital.Instance.m_currentFloorIndex].m_mapRenderer;
		}
	}
	
	public void ResetRotation() {
	
			m_currentObjectOrientation = Direction.NW;
	}
	
	
	/// <summary>
	/// Steps the orientation clockwise. Sixteen rotations without placing anything (four full
	/// turns) unlock an achievement; only exactly 16 does, and further turns do not unlock it
	/// again. In prefab placement the selected prefab is swapped for a copy rotated to the new
	/// orientation.
	/// </summary>
	public void Rotate90ClockWise() {
		m_currentObjectOrientation = RotateDirection90CW(m_currentObjectOrientation);
		
		m_objectRotationCounter++;
		if (m_objectRotationCounter == 16) {
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_EAGLE"));
		}
		if (m_mapEditorState == MapEditorState.PlacingPrefab) {
			PrefabManager.sm_instance.m_selectedPrefab = PrefabManager.sm_instance.GetUserPrefabCopy(m_currentObjectOrientation);
		}
		
	}
	
	/// <summary>
	/// NW, NE, SE, SW form the cycle; any other value, None included, gives None.
	/// </summary>
	public static Direction RotateDirection90CW(Direction direction) {
		switch (direction) {
					case Direction.NW:
						return Direction.NE;
					case Direction.NE:
						return Direction.SE;
					case Direction.SE:
						return Direction.SW;
					case Direction.SW:
						return Direction.NW;
					default:
						return Direction.None;
				}
	}
	
	public void OnFloorDown()
	{
		// Preview objects are cleared on the floor being left, before the index changes.
		Hospital.Instance.GetCurrentFloor().ClearPreviewObjects();
		Hospital.Instance.m_currentFloorIndex --;
		OnFloorChanged();
	}

	public void OnFloorUp()
	{
		Hospital.Instance.GetCurrentFloor().ClearPreviewObjects();
		Hospital.Instance.m_currentFloorIndex ++;
		OnFloorChanged();
	}
	
	/// <summary>
	/// Clamps the Hospital's current index into range, for example 5 with 3 entries becomes 2 and
	/// -1 becomes 0. It then refreshes the workspace panels, marks the rooms dirty and updates the
	/// render modes.
	/// </summary>
	public void OnFloorChanged()
	{
		
		Hospital.Instance. m_currentFloorIndex = Math.Max(0, Hospital.Instance.m_currentFloorIndex);
		Hospital.Instance.m_currentFloorIndex = Math.Min(m_floorData.Count - 1, Hospital.Instance.m_currentFloorIndex);
		
		LogisticsUIController.Instance.UpdateWorkspacePanels(true);
		Floor floor =  Hospital.Instance.GetCurrentFloor();
		floor.DirtyAllRooms();
		
		UpdateFloorRenderers();
	}
	
	public void ForceFloor(int floor) {
		Hospital.Instance.m_currentFloorIndex = floor;
		OnFloorChanged();
	}
		
	/// <summary>
	/// Floors below the current one render as BELOW, the current one as NORMAL and those above as
	/// ABOVE_HIDDEN; with 4 entries and current index 1 that gives 0 BELOW, 1 NORMAL, and 2 and 3
	/// ABOVE_HIDDEN. Walls and objects on every floor are marked dirty.
	/// </summary>
	private void UpdateFloorRenderers()
	{
		for (int i = 0; i < Hospital.Instance.m_currentFloorIndex; i++) {
			m_floorData[i].m_mapRenderer.m_floorRenderData.m_floorRenderMode = FloorRenderMode.BELOW;
		}
		m_floorData[Hospital.Instance.m_currentFloorIndex].m_mapRenderer.m_floorRenderData.m_floorRenderMode = FloorRenderMode.NORMAL;
		for (int i = Hospital.Instance.m_currentFloorIndex + 1; i < m_floorData.Count; i++) {
			m_floorData[i].m_mapRenderer.m_floorRenderData.m_floorRenderMode = FloorRenderMode.ABOVE_HIDDEN;
		}
		
		// Redraw walls, which will change due to floor change.
		foreach (FloorData data in m_floorData)
		{
			data.m_floor.DirtyAllWalls();
			data.m_floor.DirtyAllObjects();
		}
	}
	
	/// <summary>
	/// Only raises the flag on each renderer; they react to it when they render.
	/// </summary>
	public void OnZoomChange () {
		foreach (FloorData floorData in m_floorData) {
			floorData.m_mapRenderer.m_zoomChanged = true;	
		}
	}
	
	/// <summary>
	/// Rebuilds every floor's renderer geometry and re-applies the object materials with its light
	/// map after textures have been reloaded.
	/// </summary>
	public void UpdateAfterTextureReload() {
		foreach (FloorData floorData in m_floorData) {
			floorData.m_floor.DirtyAllWalls();
			floorData.m_mapRenderer.DestroyFloor();
			floorData.m_mapRenderer.CreateFloor();
			floorData.m_mapRenderer.m_zoomChanged = true;
			floorData.m_mapRenderer.m_objectRenderer.SetupMaterials(floorData.m_mapRenderer.m_lightMap);
		}
	}
		
	/// <summary>
	/// Inserts a new storey under the roof. The roof is taken out of both lists and its renderer is
	/// destroyed. A floor is built on top of the current top floor, and the same roof Floor is
	/// re-added last with a new renderer. With ground and roof present, the result is ground 0, new
	/// floor 1, roof 2. This runs only while FloorCount is at most 4, so at most 5 entries exist
	/// afterwards.
	/// </summary>
	public void AddFloor(bool floor = true, bool walls = true) {
		if (FloorCount <= 4) {
			Floor previousFloor = Hospital.Instance.GetTopFloor();
			
			FloorData previousRoofFloorData = m_floorData[m_floorData.Count - 1];
			Floor previousRoof = Hospital.Instance.GetRoof();
			Hospital.Instance.m_floors.Remove(previousRoof);
			previousRoofFloorData.m_mapRenderer.Destroy();
			m_floorData.Remove(previousRoofFloorData);
			
			// The new floor's index equals the count after the roof was removed, which was the
			// roof's old index; AddFloor assigns it again anyway.
			Floor newFloor = new Floor(previousFloor.m_size, FloorCount);
			newFloor.CreateOnTopOf(previousFloor, floor, walls);
			AddFloor(newFloor, true);
			// copy elevator prefabs
			newFloor.CopyElevatorPrefabs(previousFloor);

			
			// The roof's Floor object is reused; AddFloor gives it the next index without
			// switching to it.
			AddFloor(previousRoofFloorData.m_floor, false);
			
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_GOING_UP"));
		}
		// Fires whenever the count is 5 after the call, including calls that added nothing because
		// the limit was already reached.
		if (FloorCount == 5) {
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_TOP_FLOOR"));
			
		}
		
	}
	
	/// <summary>
	/// Builds a roof on top of the current floor and appends it without switching to it; nothing
	/// happens once 5 entries exist.
	/// </summary>
	public void AddRoof() {
		if (FloorCount < 5) {
			Floor newRoof = new Floor(Hospital.Instance.GetCurrentFloor().m_size, FloorCount);
			newRoof.CreateRoofOnTopOf(Hospital.Instance.GetCurrentFloor());
			AddFloor(newRoof, false);
		}
	}
	
	/// <summary>
	/// Resets the rotation counter and adds one to the general object statistic plus one for each
	/// matching tag; a single object can raise several tag statistics.
	/// </summary>
	public void UpdateObjectStatistics (GameDBObject objectType)
	{
		m_objectRotationCounter = 0;
		PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ", 1);
		if (objectType.HasTag("decoration")) {
			PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ_DECORATIONS", 1);
		}
		if (objectType.HasTag("eye_test")) {
			PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ_EYE_POSTER", 1);
		}
		if (objectType.HasTag("tree")) {
			PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ_TREES", 1);
		}
		if (objectType.HasTag("wc")) {
			PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_TOILETS", 1);
		}
		if (objectType.HasTag("ui_trash_bins")) {
			PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ_TRASH", 1);
		}
		if (objectType.HasTag("biohazard_trash")) {
			PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ_BIOTRASH", 1);
		}
		if (objectType.HasTag("satellite")) {
			PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_SATELLITES", 1);
		}
	}
	
	/// <summary>
	/// Composites only count toward the general object statistic; their tags are not checked.
	/// </summary>
	public void UpdateCompositeStatistics (GameDBCompositeObject compositeObjectType)
	{
		m_objectRotationCounter = 0;
		PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ", 1);
	}
}
