/*
 * Builds and refreshes the Unity scene objects that draw one Floor: chunked floor tiles, a dirt
 * overlay, rain, a cover quad, selection and access-direction overlays, a door preview and
 * notification labels, while walls, objects, rooms, characters and prefabs go to helper renderers.
 * The constructor builds a folder hierarchy and the fixed overlays, then UpdateMap allocates the
 * lightmap and chunk arrays and initialises the helpers. RenderMap runs each frame: it sets shader
 * globals, clears the lightmap's game data, lets each renderer feed it, then calls UpdateLights.
 * Overlays write quads straight into RendererObject mesh arrays and zero the unused indices.
 */
using UnityEngine;
using GLib;
using Solrelix;
using System.Xml.Serialization;
using System;
using System.Linq;

// One renderer object is reserved for each rendered map
public class MapRenderer
{
	/// <summary>
	/// Atlas used by the chunk objects; the constructor passes the same path as string literals for
	/// the overlays, so changing this constant alone leaves those overlays on the old path.
	/// </summary>
	public static readonly string TILE_TEXTURE = "Textures/tiles_4096_atlas.png";
	/// <summary>
	/// Scales the quad half-extents of floor and dirt tiles, so each tile shrinks slightly around
	/// its centre: a half-width of 1 becomes 0.975, multiplied again by the zoom scale for floor
	/// chunks.
	/// </summary>
	public const float FLOOR_SCALE = 0.975f;
	/// <summary>
	/// Written into the z of chunk and selection vertices so per-tile depth is dropped and depth
	/// comes from the object's position; it is also the base for overlay heights (value minus 0.5)
	/// and is written as the dirt vertex alpha.
	/// </summary>
	public const float SELECTION_FIXED_Z = 0.0f;
	/// <summary>
	/// Serves as both threshold and step for dirt: a non-blood tile at or below 25 draws nothing,
	/// and each further 25 raises the stage by one, so 80 gives (80 - 25) / 25 = 2.
	/// </summary>
	public const int DIRT_VISIBILITY_LIMIT = 25;
	
	/// <summary>
	/// Floor tiles are grouped into 16 by 16 chunks, each with its own meshes, so one changed tile
	/// rebuilds 256 quads rather than the whole floor.
	/// </summary>
	private static readonly int CHUNK_SIZE = 16;
	/// <summary>
	/// Local z of the chunk objects: front chunks sit at 16 + 100 = 116 and back chunks one more
	/// offset deeper at 216.
	/// </summary>
	private static readonly int CHUNK_ZOFFSET = 100;
	
	public static readonly int PREFAB_FLOOR_ZOFFSET = 50;
	
	private readonly Floor m_floor;
	/// <summary>
	/// Chunks per axis, from integer division of the floor size by CHUNK_SIZE: a 128 by 96 floor
	/// gives 8 by 6.
	/// </summary>
	private Vector2i m_chunkCount;

	// Top level game object
	private readonly GameObject m_sceneGameObject;

	// Contains all the children game objects
	private readonly GameObject m_sceneCharactersFolder;
	private readonly GameObject m_sceneFloorFolder;
	private readonly GameObject m_sceneRoomsFolder;
	private readonly GameObject m_sceneNotificationsFolder;

	// All the floor game objects (materials/floor)
	private RendererObject[,] m_floorChunkObjects;
	/// <summary>
	/// Front chunks hold tiles whose floor type is HighPriority and m_floorChunkObjects holds the
	/// rest; all three chunk arrays are indexed [chunkX, chunkY].
	/// </summary>
	private RendererObject[,] m_floorChunkObjectsFront;
	private RendererObject[,] m_floorDirtChunkObjects;
	/// <summary>
	/// Set for every chunk on a forced update or for the chunk containing a dirty tile, and cleared
	/// only once RenderFloor has actually rebuilt that chunk on its staggered frame.
	/// </summary>
	private bool[,] m_floorChunksDirty;

	// The access rights game object (materials/floor)
	private readonly RendererObject m_tilesReservedLayerObject;

	// Rain object (rain)
	private readonly RendererObject m_rainLayerObject;

	/// <summary>
	/// One large color-only quad moved each frame to the offset of the floor below; RenderMap shows
	/// it only for the current floor in the two building view modes.
	/// </summary>
	private readonly RendererObject m_floorCoverRendererObject;
	
	// Object access directions (materials/floor_selection)
	private readonly RendererObject m_objectAccessDirectionsObject;
	/// <summary>
	/// Second access-direction layer with the same material; it is drawn at z -90 with opacity 0.1,
	/// while the first sits at +90 with opacity 0.33.
	/// </summary>
	private readonly RendererObject m_objectAccessDirectionsObjectFront;

	// Temporary door preview game object (materials/floor)
	private GameObject m_doorPreviewObject;

	// Notification objects (TextMesh)
	private readonly GameObject[] m_notificationGameObjects;

	/// <summary>
	/// Per-tile values stored in Floor.m_accessConnections; they pick the arrow scale and colour in
	/// RenderObjectAccessDirectionGeometry, and tiles marked ACCESS_CONNECTED_ANIMATED are skipped
	/// there.
	/// </summary>
	public const int ACCESS_NONE = 0;
	public const int ACCESS_CONNECTED = 1;
	public const int ACCESS_STRETCHER = 2;
	public const int ACCESS_CONNECTED_ANIMATED = 3; //For rendering animated variant

	// Renderers for map data visualization
	private PrefabRenderer m_prefabRenderer;
	/// <summary>
	/// Read every frame by RenderMap: when non-null and this floor is the current one, its walls
	/// are drawn at m_prefabPosition.
	/// </summary>
	public Prefab m_prefab;
	public Vector2i m_prefabPosition;
	public WallRenderer m_wallRenderer;
	private readonly RoomRenderer m_roomRenderer;
	public readonly ObjectRenderer m_objectRenderer;
	public CharacterRenderer m_characterRenderer;
	/// <summary>
	/// Set from outside; either flag forces every floor chunk to rebuild on the next RenderMap, and
	/// a zoom change also dirties all walls and rooms and rebuilds objects. Both are reset at the
	/// end of RenderMap, after every renderer has read them.
	/// </summary>
	public bool m_zoomChanged;
	public bool m_floorChanged;
	/// <summary>
	/// Replaced by each UpdateMap call and passed to the wall, object, room and character
	/// renderers; chunk objects bind its texture when CreateFloor creates them.
	/// </summary>
	public LightMap2DUnity m_lightMap;
	public GameObject m_textureDebug;
	/// <summary>
	/// Makes the first RenderFloor call rebuild every chunk whatever the flags say, since the chunk
	/// meshes start empty.
	/// </summary>
	private bool m_firstForcedUpdate = true;

	/// <summary>
	/// Carries the display floor index and render mode handed to helper renderers; the ABOVE_HIDDEN
	/// mode hides floor chunks and objects in RenderMap.
	/// </summary>
	public FloorRenderData m_floorRenderData;

	/// <summary>
	/// Rain animation phase, advanced every frame by SetDayTimeParameters and wrapped by
	/// subtracting 1 once it passes 1.
	/// </summary>
	private float m_rainLooper = 0;

	/// <summary>
	/// Order matters here: the wall and object renderers and the overlay RendererObjects must exist
	/// before UpdateMap, because UpdateMap calls their Init and CreateRain and CreateCover write
	/// into the rain and cover meshes. The room renderer is created afterwards and initialised
	/// separately through Init.
	/// </summary>
	public MapRenderer(Floor floor, GameObject textureDebug)
	{
		this.m_floor = floor;

		// Create the top level game object which will contain all the floors managed by this renderer
		m_sceneGameObject = new GameObject("GeneratedScene");
		this.m_textureDebug = textureDebug;

		m_wallRenderer = new WallRenderer(m_sceneGameObject);
		m_objectRenderer = new ObjectRenderer(m_sceneGameObject);

		m_sceneCharactersFolder = new GameObject("Characters");
		m_sceneCharactersFolder.transform.SetParent(m_sceneGameObject.transform);

		m_sceneRoomsFolder = new GameObject("Rooms");
		m_sceneRoomsFolder.transform.SetParent(m_sceneGameObject.transform);

		m_sceneFloorFolder = new GameObject("Floor");
		m_sceneFloorFolder.transform.SetParent(m_sceneGameObject.transform);

		m_sceneNotificationsFolder = new GameObject("Notifications");
		m_sceneNotificationsFolder.transform.SetParent(m_sceneGameObject.transform);

		// Create the highlight layers

		// Create access rights reserved tiles highlight layer
		m_tilesReservedLayerObject = new RendererObject("AccessRightsLayer", "Materials/floor", "Textures/tiles_4096_atlas.png", 3072 * 3, m_sceneGameObject);
		
		// Create rain effect
		m_rainLayerObject = new RendererObject("Rain", "Materials/rain", "Textures/tiles_4096_atlas.png", 3072 * 3, false, true, m_sceneGameObject);

		// Create the object access direction layer
		m_objectAccessDirectionsObject = new RendererObject("ObjectAccessDirections", "Materials/floor_selection", "Textures/tiles_4096_atlas.png", 3072 * 3, false, true, m_sceneFloorFolder);
		// Same setup as the first access-direction layer. The fourth constructor argument is the
		// quad capacity: chunk objects pass CHUNK_SIZE * CHUNK_SIZE, and full-floor overlays like
		// this one get 3072 * 3 = 9216 quads, the m_capacity bound their fill loops clear up to.
		m_objectAccessDirectionsObjectFront = new RendererObject("ObjectAccessDirections", "Materials/floor_selection", "Textures/tiles_4096_atlas.png", 3072 * 3, false, true, m_sceneFloorFolder);
        
		// Create the next floor cover effect
		m_floorCoverRendererObject = new RendererObject("LowerFloorsCover", "Materials/color_only", null, 3072 * 3, false, true, m_sceneGameObject);

		// Create lightmap and map geometry
		UpdateMap();

        // Create notification objects
        m_notificationGameObjects = new GameObject[20];

		// Both RoomRenderer arguments receive the rooms folder.
		m_roomRenderer = new RoomRenderer(m_sceneRoomsFolder, m_sceneRoomsFolder);
		m_characterRenderer = new CharacterRenderer(m_sceneCharactersFolder);

		// Starts with default values; SetHeight later writes the display floor index into it.
		m_floorRenderData = new FloorRenderData();
    }
	
	/// <summary>
	/// Only the room renderer is initialised here; the wall and object renderers are initialised
	/// inside UpdateMap.
	/// </summary>
	public void Init()
	{
		m_roomRenderer.Init();
	}

	// Updates map geometry
	public void UpdateMap()
	{
		int textureWidth = 80;
		// A new lightmap is built from the floor size on every call, with the debug object and the
		// width of 80 passed through unchanged; it has to exist before CreateFloor because the
		// chunk objects take its texture.
		m_lightMap = new LightMap2DUnity(m_floor.Size, m_textureDebug, textureWidth);

		// Calculate the number of chunks for this floor size
		m_chunkCount = new Vector2i(m_floor.Size.m_x / CHUNK_SIZE, m_floor.Size.m_y / CHUNK_SIZE);
		// The chunk arrays are rebuilt with the new chunk count; CreateFloor fills them right
		// after.
		m_floorChunkObjects = new RendererObject[m_chunkCount.m_x, m_chunkCount.m_y];
		m_floorChunkObjectsFront = new RendererObject[m_chunkCount.m_x, m_chunkCount.m_y];
		m_floorDirtChunkObjects = new RendererObject[m_chunkCount.m_x, m_chunkCount.m_y];
		m_floorChunksDirty = new bool[m_chunkCount.m_x, m_chunkCount.m_y];

		// Creates empty chunk objects only; their geometry is written later by RenderFloor, which
		// the first-update flag forces to cover every chunk.
		CreateFloor();

		// Rain geometry is generated only for the ground floor.
		if (m_floor.m_floorIndex == 0)
		{
			CreateRain();
		}
		// Cover geometry is built for every floor, whatever its index.
		CreateCover(m_floor.m_floorIndex);
		m_wallRenderer.Init(m_floor, m_lightMap);
		m_objectRenderer.Init(m_floor, m_lightMap);

		// A fresh prefab renderer is bound to this floor on each UpdateMap.
		m_prefabRenderer = new PrefabRenderer();
		m_prefabRenderer.SetMap(m_floor);
	}

	/// <summary>
	/// Creates three RendererObjects per chunk (back, front and dirt), each sized for 256 quads and
	/// sharing the floor material and lightmap texture; an 8 by 6 chunk grid yields 144 objects.
	/// </summary>
	public void CreateFloor()
	{
		for (int i = 0; i < m_chunkCount.m_x; i++)
		{
			for (int j = 0; j < m_chunkCount.m_y; j++)
			{
				m_floorChunkObjects[i, j] = new RendererObject("Chunk" + i + "_" + j, "Materials/floor", TILE_TEXTURE, CHUNK_SIZE * CHUNK_SIZE, false, true, m_sceneFloorFolder, m_lightMap.m_texture);
				m_floorChunkObjectsFront[i, j] = new RendererObject("ChunkFront" + i + "_" + j, "Materials/floor", TILE_TEXTURE, CHUNK_SIZE * CHUNK_SIZE, false, true, m_sceneFloorFolder, m_lightMap.m_texture);

				m_floorDirtChunkObjects[i, j] = new RendererObject("ChunkDirt" + i + "_" + j, "Materials/floor", TILE_TEXTURE, CHUNK_SIZE * CHUNK_SIZE, false, true, m_sceneFloorFolder, m_lightMap.m_texture);
			}
		}
	}

	/// <summary>
	/// Only the index is stored in m_floorRenderData; RenderMap uses it to offset the floor,
	/// character and notification folders and to decide notification visibility.
	/// </summary>
	public void SetHeight(float height, int index)
	{
		m_floorRenderData.m_floorIndex = index;
	}

	/// <summary>
	/// Setting null clears the prefab renderer's output at once; a non-null prefab is drawn on the
	/// next RenderMap, and only while this floor is current.
	/// </summary>
	public Prefab Prefab {
		get {return m_prefab;}
		set {
			m_prefab = value;
			if (m_prefab == null)
			{
				m_prefabRenderer.ClearAll (this);
			}
		}
	}

	/// <summary>
	/// Pushes day/night and rain values to global shader properties. lightPercentage is 1 in full
	/// day and falls to 0 at night; the _DayLight colour blends white with a blue-grey night tint
	/// by it, and _LightPower rises as light falls.
	/// </summary>
	private void SetDayTimeParameters()
	{
		Color dayColor = new Color(1.0f, 1.0f, 1.0f);
		Color nightColor = new Color(0.5f, 0.5f, 0.75f);

		//Ambient light
		float lightPercentage = 1.0f;
		// Morning ramp: hour values below 6 give 0, and the value climbs linearly to 1 at hour 7;
		// an hour value of 6.5 gives 0.5.
		if (DayTime.Instance.GetDayTimeHours() < 7) {
			lightPercentage = System.Math.Max(0.0f, DayTime.Instance.GetDayTimeHours() - 6.0f);
		} else if (DayTime.Instance.GetDayTimeHours() > 19) {
			// Evening ramp: from 1 at hour 19 down to 0 at hour 20 and after; an hour value of
			// 19.5 gives 0.5.
			lightPercentage = System.Math.Max(0.0f, 20.0f - DayTime.Instance.GetDayTimeHours());
		} else if (DayTime.Instance.IsRaining()) {
			// Rain only dims daytime: full rain opacity 1 gives 1 - 0.35 = 0.65, and at night the
			// ramps above take precedence over rain.
			lightPercentage = 1.0f - DayTime.Instance.GetRainOpacity() * 0.35f;
		}
		// With lightPercentage 0.5 the colour is 0.5 * (1, 1, 1) + 0.5 * (0.5, 0.5, 0.75) = (0.75,
		// 0.75, 0.875), and _LightPower below becomes 1 - 0.45 = 0.55.
		Shader.SetGlobalColor("_DayLight", dayColor * lightPercentage + nightColor * (1.0f - lightPercentage));
				
		//Saturation
		Shader.SetGlobalFloat("_Saturation", 1.0f);
				
		//LightPower
		Shader.SetGlobalFloat("_LightPower", 1.0f - lightPercentage * 0.9f);

		//Rain
		m_rainLooper += Time.deltaTime * Math.Min(10, GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI);
		// The step is deltaTime times the game speed, capped at 10 times deltaTime, and the phase
		// is wrapped once so _RainCycle keeps repeating from 0.
		if (m_rainLooper > 1) {
			m_rainLooper--;
		}
		Shader.SetGlobalFloat("_RainCycle", m_rainLooper);
		// The rain object is toggled here each frame even though CreateRain runs only for floor 0,
		// so on other floors this acts on a rain mesh this class never filled.
		m_rainLayerObject.m_gameObject.SetActive(DayTime.Instance.IsRaining());
		m_rainLayerObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", DayTime.Instance.GetRainOpacity());
	}

	// Re-create the map geometry (need to call this to update the map geometry)
	private int m_frame = 0;
	/// <summary>
	/// m_frame counts RenderFloor calls; with 4 slots a dirty chunk is rebuilt on the frame whose
	/// count modulo 4 matches (chunkX + chunkY) modulo 4, so within four frames.
	/// </summary>
	private const int SCATTERED_FLOOR_UPDATE_FRAMES = 4;
	/// <summary>
	/// Per-frame update. The lightmap's game data is cleared, floor, walls, objects, previews,
	/// rooms, characters, notifications and prefab are rendered, and UpdateLights runs only after
	/// all of them have added their data. Overlays follow, and the change flags are cleared last.
	/// </summary>
	public void RenderMap()
	{
		// Floor and character folders follow the display index in m_floorRenderData, while the
		// cover uses the floor's own index.
		m_sceneFloorFolder.transform.localPosition = IsometricUtils.GetFloorOffset(m_floorRenderData.m_floorIndex);
		
		m_sceneCharactersFolder.transform.localPosition = IsometricUtils.GetFloorOffset(m_floorRenderData.m_floorIndex);

		if (DayTime.Instance != null)
			SetDayTimeParameters();
		
		//Cover effect
		m_floorCoverRendererObject.m_gameObject.SetActive(m_floor.m_floorIndex == Hospital.Instance.m_currentFloorIndex && (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING
		                                                  || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS));

		// Specular highlights are switched off globally in the building, floor-building and
		// logistics view modes and on in every other mode.
		if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING
		    || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS
		    || ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS) {
			Shader.SetGlobalFloat ("_Specular", 0);
		} else {
			Shader.SetGlobalFloat ("_Specular", 1);
		}

		// Offset of the floor below this one, so the cover quad sits one level down; for floor 0
		// the index passed is -1.
		Vector3 offset = IsometricUtils.GetFloorOffset(m_floor.m_floorIndex - 1);

		m_floorCoverRendererObject.m_gameObject.transform.localPosition = offset;

		float zoomLevel = CameraController.sm_instance.GetZoomLevel();

		// Wall and shadow scales never drop below 1 and grow with zoom level: a zoom of 2.25 gives
		// walls (9.75 + 2.25) / 10 = 1.2, and a zoom of 3.25 gives shadows (14.75 + 3.25) / 15 =
		// 1.2.
		float zoomScaleWalls = Mathf.Max(1f, (9.75f + zoomLevel) / 10f);
		float zoomScaleShadow = Mathf.Max(1f, (14.75f + zoomLevel) / 15f);

		// Cleared before any renderer adds to it, so each frame's lightmap contributions start
		// fresh.
		m_lightMap.ClearGameData();

		// Render floor
		if (m_floorRenderData.m_floorRenderMode != FloorRenderMode.ABOVE_HIDDEN)
			RenderFloor(m_zoomChanged || m_floorChanged, zoomScaleWalls);
		else
			HideFloor();
		// Wall and room geometry depends on the zoom scale, so everything is dirtied when zoom
		// changes and rebuilt by the calls below.
		if (m_zoomChanged)
		{
			m_floor.DirtyAllWalls();
			m_floor.DirtyAllRooms();
		}
		// Walls are rendered in every mode, including ABOVE_HIDDEN; the render data passed in lets
		// the wall renderer decide what to show.
		m_wallRenderer.RenderWallChunks (zoomScaleWalls, m_floor, m_lightMap, m_floorRenderData);			
		m_wallRenderer.RenderWalls (zoomScaleWalls, m_floor, m_lightMap, m_floorRenderData);
		if (m_floorRenderData.m_floorRenderMode != FloorRenderMode.ABOVE_HIDDEN)
		{ 
			// Object timers advance only while objects are shown; the flare timer runs at game
			// speed times 8.
			m_objectRenderer.m_time += Time.deltaTime;
			m_objectRenderer.m_flareTime += Time.deltaTime * GameTimeController.Instance.TimeMultiplier * 8;

			m_objectRenderer.ClearAbandonedMovingObjectsAndLensflares(m_floor);
			// Objects rebuild when zoom changed or the floor flagged its objects dirty.
			m_objectRenderer.RenderCenterObjectChunks(m_zoomChanged || m_floor.m_objectsDirty, zoomScaleShadow, m_floor, m_lightMap, m_floorRenderData);
			m_objectRenderer.RenderObjects(m_zoomChanged || m_floor.m_objectsDirty, zoomScaleShadow, m_floor, m_lightMap, m_floorRenderData);
			
			// Attachment and connection highlights are drawn only for floors at most 96 tiles
			// tall.
			if(m_floor.Size.m_y <= 96){
				m_objectRenderer.RenderAttachmentHighlights(m_floor);
				m_objectRenderer.RenderConnectedHighlights(m_floor);
			}

			// Cleared only on this branch, so while the floor is ABOVE_HIDDEN the flag stays set
			// and objects rebuild once the floor is shown again.
			m_floor.m_objectsDirty = false;
		}
		else
		{
			m_objectRenderer.Hide ();
		}

		// Preview objects and the door preview are drawn whatever the render mode.
		m_objectRenderer.RenderPreviewObjects(m_floor);

		RenderDoorPreview();

		m_roomRenderer.RenderRooms (m_floor, m_floorRenderData, m_lightMap, zoomScaleWalls);
	
		// Update character positions
		m_characterRenderer.RenderCharacters(m_floorRenderData, m_floor, m_lightMap);

		// Update notification labels
		if (NotificationManager.GetInstance() != null)
			RenderNotifications();

		// Render the prefab
		if (m_floor != Hospital.Instance.GetCurrentFloor())
		{
			// Any prefab output is cleared whenever this floor is not the current floor, so only
			// one floor shows the prefab.
			m_prefabRenderer.ClearAll (this);
		}
		else
		{
			if (m_prefab != null)
			{
				m_prefabRenderer.RenderPrefabWalls (m_prefab, m_prefabPosition, this);
			}
		}

		// Runs after every renderer above has written its data into the lightmap for this frame.
		m_lightMap.UpdateLights();

		// Only the folder's visibility follows the setting; characters are still updated above
		// while it is hidden.
		m_sceneCharactersFolder.SetActive(!SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value);

		// Render the selection plane and states
		m_tilesReservedLayerObject.m_gameObject.SetActive(false);
		// The layer was just deactivated, and UpdateReservedTileHighlighting switches it back on
		// only when its debug setting is enabled.
		UpdateReservedTileHighlighting();
		
		// Render the object access directions
		if(m_floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL &&
            (MapEditorController.sm_instance != null && 
		    (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject ||
		    MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObjectToWall ||
		    MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject ||
		    MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject ||
		    MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject))){
			    	// While an object is being placed or moved, arrows come from the floor's
			    	// preview objects plus matching connectors on placed objects; the Floor's
			    	// access arrays are recomputed every frame.
			    	m_objectAccessDirectionsObject.m_gameObject.SetActive(true);
					m_objectAccessDirectionsObjectFront.m_gameObject.SetActive(true);
					UpdateObjectAccessDirectionGeometry();
					RenderObjectAccessDirectionGeometry();
		}else if (m_floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL && SettingsManager.Instance.m_debugSettings.m_debugObjectAccess.m_value)
		{
			m_objectAccessDirectionsObject.m_gameObject.SetActive(true);
			m_objectAccessDirectionsObjectFront.m_gameObject.SetActive(true);
			// Debug view: arrows are computed from every placed object instead of from previews.
			UpdateObjectAccessDirectionGeometryAll();
			RenderObjectAccessDirectionGeometry();
		}
		else
		{
			// Outside those cases both layers are deactivated and their meshes are left unchanged.
			m_objectAccessDirectionsObject.m_gameObject.SetActive(false);
			m_objectAccessDirectionsObjectFront.m_gameObject.SetActive(false);
		}
		
		// Cleared only here, after every renderer in this frame has read them.
		m_zoomChanged = false;
		m_floorChanged = false;
	}

	// Update the preview door object
	private void RenderDoorPreview()
	{
		// The preview is destroyed and rebuilt every frame, so it always reflects the floor's
		// current preview door and no state carries between frames.
		GameObject.DestroyImmediate(m_doorPreviewObject);

		if (m_floor.m_previewDoor != null)
		{
			if (m_floor.m_previewDoor.m_doorType != null)
			{
				// SW and NE share a texture pair: SW uses TextureIDBackSW and NE uses TextureIDSW.
				if (m_floor.m_previewDoor.m_orientation == Direction.SW
						|| m_floor.m_previewDoor.m_orientation == Direction.NE)
				{
					Vector2i textureOffset = TileTextureHelper.GetDoorTextureOffsets (m_floor.m_previewDoor.m_orientation
							== Direction.SW ? m_floor.m_previewDoor.m_doorType.TextureIDBackSW : m_floor.m_previewDoor.m_doorType.TextureIDSW);
					// The door's colour comes from its colour set at the index chosen in the
					// editor UI and is converted from RGB to HSV before being passed on.
					GameDBColorSet colorSet = MapEditorUIController.GetColorSet(m_floor.m_previewDoor.m_doorType);


					// Built at negative DOOR_Z_OFFSET with scale 1; the last argument is whether
					// the editor's current object id equals the delete keyword.
					m_doorPreviewObject = m_wallRenderer.CreateDoorObject (m_floor.m_previewDoor.m_position.m_x, m_floor.m_previewDoor.m_position.m_y,
															textureOffset.m_x,
															textureOffset.m_y, -WallRenderer.DOOR_Z_OFFSET
									,1.0f, m_floor, m_lightMap, MathUtils.ConvertRGBToHSV(MapEditorController.GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]]))
									, 0, 0, MapEditorController.sm_instance.m_currentObjectDatabaseID == MapEditorUIController.KEYWORD_DELETE);
				}
				else if (m_floor.m_previewDoor.m_orientation == Direction.SE
						|| m_floor.m_previewDoor.m_orientation == Direction.NW)
				{
					// Mirror of the SW/NE case: SE uses TextureIDBackSE and NW uses TextureIDSE.
					Vector2i textureOffset = TileTextureHelper.GetDoorTextureOffsets (m_floor.m_previewDoor.m_orientation
							== Direction.SE ? m_floor.m_previewDoor.m_doorType.TextureIDBackSE : m_floor.m_previewDoor.m_doorType.TextureIDSE);
					GameDBColorSet colorSet = MapEditorUIController.GetColorSet(m_floor.m_previewDoor.m_doorType);
					m_doorPreviewObject = m_wallRenderer.CreateDoorObject (m_floor.m_previewDoor.m_position.m_x, m_floor.m_previewDoor.m_position.m_y,
															textureOffset.m_x,
															textureOffset.m_y, -WallRenderer.DOOR_Z_OFFSET
									,1.0f, m_floor, m_lightMap, MathUtils.ConvertRGBToHSV(MapEditorController.GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]])), 
					                                                                0, 0, MapEditorController.sm_instance.m_currentObjectDatabaseID == MapEditorUIController.KEYWORD_DELETE);
				}
			}
		}
	}

	// Destroy and remove all resources associated with this renderer
	public void Destroy()
	{
		if (m_floorChunkObjects != null)//some floors are discarded without ever being rendered
		{
			DestroyFloor ();
		}

		// Helper renderers release their objects before the folders that hold them are destroyed.
		m_roomRenderer.Destroy ();
		m_wallRenderer.Destroy (m_floor);
		m_objectRenderer.Destroy (m_floor);
		m_characterRenderer.Destroy ();

		m_tilesReservedLayerObject.Destroy ();
		m_rainLayerObject.Destroy ();
		m_objectAccessDirectionsObject.Destroy();
		m_objectAccessDirectionsObjectFront.Destroy ();

		GameObjectManager.DestroyGameObject (m_sceneCharactersFolder);
		GameObjectManager.DestroyGameObject (m_sceneFloorFolder);
		GameObjectManager.DestroyGameObject (m_sceneRoomsFolder);
		GameObjectManager.DestroyGameObject (m_sceneNotificationsFolder);
		// The top-level object goes last, after its child folders.
		GameObjectManager.DestroyGameObject(m_sceneGameObject);

		// The lightmap is nulled after destruction, so RenderMap cannot run after Destroy: its
		// first lightmap call would throw a NullReferenceException.
		m_lightMap.Destroy();
		m_lightMap = null;

	}
    
	/// <summary>
	/// Destroys the chunk game objects only; the arrays keep their entries, and the null checks
	/// cover slots that were never filled.
	/// </summary>
	public void DestroyFloor()
	{
		for (int i = 0; i < m_chunkCount.m_x; i++)
		{
			for (int j = 0; j < m_chunkCount.m_y; j++)
			{
				if(m_floorChunkObjects[i,j] != null){
					GameObjectManager.DestroyGameObject(m_floorChunkObjects[i,j].m_gameObject);
				}
					
				if(m_floorChunkObjectsFront[i,j] != null){
					GameObjectManager.DestroyGameObject(m_floorChunkObjectsFront[i,j].m_gameObject);
				}
					
				if(m_floorDirtChunkObjects[i,j] != null){
					GameObjectManager.DestroyGameObject(m_floorDirtChunkObjects[i,j].m_gameObject);
				}					
			}
		}
	}

	/// <summary>
	/// Deactivating the floor folder hides the chunks and also both access-direction layers, which
	/// are parented to it; RenderFloor reactivates the folder.
	/// </summary>
	private void HideFloor(){
		m_sceneFloorFolder.SetActive(false);
	}


	/// <summary>
	/// Works in three passes: mark every chunk dirty when forced, otherwise move tile dirty bits
	/// onto their chunks, then rebuild dirty chunks on their staggered frame. m_frame increases
	/// only here, so the stagger follows RenderFloor calls rather than wall time.
	/// </summary>
	private void RenderFloor(bool force, float zoomScale)//render layer to geometry
	{
		m_frame += 1;
		m_sceneFloorFolder.SetActive (true);

		// The first call forces a full rebuild because the chunk meshes start empty.
		if (m_firstForcedUpdate) {
			force = true;
			m_firstForcedUpdate = false;
		}

		//2. run through the whole map

		for (int i = 0; i<m_chunkCount.m_x; i++)
		{
			for (int j = 0; j<m_chunkCount.m_y; j++)
			{
				// A forced update marks every chunk dirty, and the rebuild pass below ignores the
				// stagger in that case.
				if (force)
				{
					m_floorChunksDirty[i,j] = true;
				}
			}
		}

		//Find if any tile needs to be updated
		if (!force) {
			// Each dirty tile marks its chunk and has its own flag cleared, so every change is
			// consumed once: tile (37, 5) marks chunk (2, 0).
			for (int i = 0; i<m_floor.Size.m_x; i++) {
				for (int j = 0; j<m_floor.Size.m_y; j++) {
					Tile tile = m_floor.GetTile (new Vector2i (i, j));
					if (tile.IsDirty ()) {
							m_floorChunksDirty [i / CHUNK_SIZE, j / CHUNK_SIZE] = true;
							tile.SetDirty (false);
					}
				}
			}
		}
		  
		//Do the actual updates
		for (int i = 0; i < m_chunkCount.m_x; i++) {
			for (int j = 0; j < m_chunkCount.m_y; j++) {
				if(m_floorChunksDirty[i,j]) {
					// Staggered rebuild: chunk (1, 2) has slot (1 + 2) % 4 = 3 and rebuilds on
					// frames 3, 7, 11 and so on, which spreads rebuild cost across frames; a
					// forced update rebuilds every chunk at once.
					if(m_frame % SCATTERED_FLOOR_UPDATE_FRAMES == ((i + j) % SCATTERED_FLOOR_UPDATE_FRAMES) || force) {
						Vector2i start = new Vector2i (i * CHUNK_SIZE, j * CHUNK_SIZE);
						Vector2i end = new Vector2i ((i + 1) * CHUNK_SIZE, (j + 1) * CHUNK_SIZE);

						// Front, back and dirt meshes of the chunk are all rebuilt together over
						// the same tile range.
						CreateChunkGeometry (i, j, start, end, true, zoomScale);//front
						CreateChunkGeometry (i, j, start, end, false, zoomScale);//back
						CreateDirtChunkGeometry (i, j, start, end);//back

						m_floorChunksDirty [i, j] = false;
					}
				}

				// Evaluated for every chunk each frame: the dirt layer is hidden in logistics view
				// and shown in every other mode.
				m_floorDirtChunkObjects[i,j].m_gameObject.SetActive(!(ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS));
			}
		}
	}

	/// <summary>
	/// Fills one chunk's front or back mesh, writing quads only for tiles whose floor type matches
	/// the layer, then zeroes the indices of the remaining quads up to 256 so leftovers from an
	/// earlier build draw nothing.
	/// </summary>
	public void CreateChunkGeometry (int x, int y, Vector2i start, Vector2i end, bool front, float zoomScale)
	{
		RendererObject rendererObject = front ? m_floorChunkObjectsFront[x, y] : m_floorChunkObjects[x, y];

		Vector3[] vertices = rendererObject.m_meshData.m_vertices;
		Vector2[] texCoords = rendererObject.m_meshData.m_texCoords;
		Vector2[] texLightmap = rendererObject.m_meshData.m_texCoordsLightmap;
		int[] indices = rendererObject.m_meshData.m_indices;
		Color[] colors = rendererObject.m_meshData.m_vertexColors;

		int numTiles = 0;
		float height = -0.01f;

		// Tiles are visited from the chunk's highest x and y down to its start, so quads sit in
		// the buffer in that descending order.
		for (int i = end.m_x - 1; i >= start.m_x; i--)
		{
			for (int j = end.m_y - 1; j >= start.m_y; j--)
			{
				Tile tile =  m_floor.m_mapPersistentData.m_tiles[i, j];

				// HighPriority decides front or back; transparent floor types get a quad in
				// neither mesh.
				if(tile.FloorType.HighPriority == front && !tile.FloorType.IsTransparent())
				{
					int textureIndex = m_floor.GetTileTextureIndex (new Vector2i(i,j));

					Vector2[] texCoordinates = TileTextureHelper.GetTileTextureCooridnates(textureIndex);

					Vector3 pos = IsometricUtils.WorldToIsometric(new Vector3(i, j, height));

					// Quad corners at plus or minus one unit horizontally and half a unit
					// vertically, scaled: with zoomScale 1.2 the half-width is 0.975 * 1.2 = 1.17
					// and the half-height 0.585.
					vertices[numTiles * 4 + 0] = (-Vector3.right + Vector3.up * 0.5f) * FLOOR_SCALE * zoomScale + pos;
					vertices[numTiles * 4 + 1] = ( Vector3.right + Vector3.up * 0.5f) * FLOOR_SCALE * zoomScale + pos;
					vertices[numTiles * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * FLOOR_SCALE * zoomScale + pos;
					vertices[numTiles * 4 + 3] = ( Vector3.right - Vector3.up * 0.5f) * FLOOR_SCALE * zoomScale + pos;

					// Depth is flattened so every tile in the chunk shares one z; the chunk
					// object's position supplies the layer depth.
					vertices[numTiles * 4 + 0].z = SELECTION_FIXED_Z;
					vertices[numTiles * 4 + 1].z = SELECTION_FIXED_Z;
					vertices[numTiles * 4 + 2].z = SELECTION_FIXED_Z;
					vertices[numTiles * 4 + 3].z = SELECTION_FIXED_Z;

					texCoords[numTiles * 4 + 0] = texCoordinates[0];
					texCoords[numTiles * 4 + 1] = texCoordinates[1];
					texCoords[numTiles * 4 + 2] = texCoordinates[2];
					texCoords[numTiles * 4 + 3] = texCoordinates[3];

					// Each corner samples the lightmap one tile away from the tile centre (i +
					// 0.5, j + 0.5): on a 64-wide floor, tile (10, 20) gives corner 0 the
					// coordinates (11.5 / 64, 20.5 / 64).
					texLightmap[numTiles * 4 + 0] = new Vector2((i + 1.5f) / m_floor.Size.m_x, (j + 0.5f) / m_floor.Size.m_y) ;
					texLightmap[numTiles * 4 + 1] = new Vector2((i + 0.5f) / m_floor.Size.m_x, (j + 1.5f) / m_floor.Size.m_y);
					texLightmap[numTiles * 4 + 2] = new Vector2((i + 0.5f) / m_floor.Size.m_x, (j - 0.5f) / m_floor.Size.m_y);
					texLightmap[numTiles * 4 + 3] = new Vector2((i - 0.5f) / m_floor.Size.m_x, (j + 0.5f) / m_floor.Size.m_y);

					// Two triangles per quad, (0, 1, 2) and (2, 1, 3), sharing the 1 to 2
					// diagonal.
					indices[numTiles * 6 + 0] = numTiles * 4 + 0;
					indices[numTiles * 6 + 1] = numTiles * 4 + 1;
					indices[numTiles * 6 + 2] = numTiles * 4 + 2;
					indices[numTiles * 6 + 3] = numTiles * 4 + 2;
					indices[numTiles * 6 + 4] = numTiles * 4 + 1;
					indices[numTiles * 6 + 5] = numTiles * 4 + 3;

					for(int k = 0; k < 4; k++)
					{
						// Vertex colour holds the tile's HSV colour, and alpha is overwritten with
						// the floor type's specular value.
						colors[numTiles * 4 + k] = tile.m_colorHSV;
						colors[numTiles * 4 + k].a = tile.FloorType.Specular;
					}

					numTiles++;
				}
			}
		}

		// Quads beyond those written get all-zero indices so they draw nothing.
		for(int i = numTiles; i < CHUNK_SIZE * CHUNK_SIZE; i++)
		{
			for(int j = 0; j < 6; j++)
				indices[i * 6 + j] = 0;
		}

		rendererObject.UpdateMesh();

		// Front chunks sit at z 116 and back chunks at 216; the dirt layer's own vertices use z
		// 100.
		rendererObject.m_gameObject.transform.localPosition = new Vector3(0, 0, CHUNK_SIZE + CHUNK_ZOFFSET + (front ? 0 : CHUNK_ZOFFSET));
	}

	// Geometry for the dirt layer
	public void CreateDirtChunkGeometry (int x, int y, Vector2i start, Vector2i end)
	{
		// Builds every tile of the chunk into the dirt mesh, all 256 quads, and gives tiles with
		// no visible dirt zero indices so they draw nothing.
		RendererObject rendererObject = m_floorDirtChunkObjects[x, y];

		Vector3[] vertices = rendererObject.m_meshData.m_vertices;
		Vector2[] texCoords = rendererObject.m_meshData.m_texCoords;
		Vector2[] texLightmap = rendererObject.m_meshData.m_texCoordsLightmap;
		int[] indices = rendererObject.m_meshData.m_indices;

		Color[] colors = rendererObject.m_meshData.m_vertexColors;

		int numTiles = 0;

		for (int i = start.m_x; i < end.m_x; i++)
		{
			for (int j = start.m_y; j < end.m_y; j++)
			{
				int textureIndex = 0;

				// Dirt stage from the tile's dirt level: 80 gives (80 - 25) / 25 = 2, capped at 3;
				// at or below 25 the result is 0 or negative, but non-blood tiles then skip the
				// texture branch.
				int dirtLevel = (int)m_floor.m_mapPersistentData.m_tiles[i, j].m_dirtLevel - DIRT_VISIBILITY_LIMIT;
				dirtLevel = Math.Min(3, dirtLevel / DIRT_VISIBILITY_LIMIT);

				// Blood ignores dirt level: with blood shown the texture is 33 + m_randomDirtType,
				// otherwise 18 + 5 * m_randomDirtType.
				if (m_floor.m_mapPersistentData.m_tiles[i, j].m_dirtType == DirtType.BLOOD)
				{
					if (SettingsManager.Instance.m_viewSettings.m_showBlood.m_value)
					{
						textureIndex = 33 +  m_floor.m_mapPersistentData.m_tiles[i, j].m_randomDirtType;
					}
					else
					{
						textureIndex = 18 + 5 * m_floor.m_mapPersistentData.m_tiles[i, j].m_randomDirtType;
					}
				}
				else if (m_floor.m_mapPersistentData.m_tiles[i, j].m_dirtLevel > DIRT_VISIBILITY_LIMIT)
				{
					// Above the game's maximum dirt setting the stage jumps to 4, then is capped
					// by the floor type's MaxDirtLevel.
					if (m_floor.m_mapPersistentData.m_tiles[i, j].m_dirtLevel > SettingsManager.Instance.m_gameSettings.m_maxDirtLevel)
						dirtLevel = 4;
					dirtLevel = Math.Min (dirtLevel, m_floor.m_mapPersistentData.m_tiles[i, j].FloorType.MaxDirtLevel);
					// Dirt level 80, random type 1 and MaxDirtLevel 3 give stage 2 and texture 16
					// + 2 + 5 = 23.
					textureIndex = 16 + dirtLevel + 5 * m_floor.m_mapPersistentData.m_tiles[i, j].m_randomDirtType;
				}

				Vector2[] texCoordinates = TileTextureHelper.GetTileTextureCooridnates(textureIndex);

				float height = -0.01f;

				Vector3 pos = IsometricUtils.WorldToIsometric(new Vector3(i, j, height));
				// Fixed depth for the dirt layer; unlike the floor chunks these quads are not
				// zoom-scaled.
				pos.z = 100.0f;

				vertices[numTiles * 4 + 0] = (-Vector3.right + Vector3.up * 0.5f) * FLOOR_SCALE + pos;
				vertices[numTiles * 4 + 1] = ( Vector3.right + Vector3.up * 0.5f) * FLOOR_SCALE + pos;
				vertices[numTiles * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * FLOOR_SCALE + pos;
				vertices[numTiles * 4 + 3] = ( Vector3.right - Vector3.up * 0.5f) * FLOOR_SCALE + pos;


				// Permutes the four texture corners per tile so the same dirt texture appears in
				// one of four orientations; any value other than 0, 1 or 2 takes the last
				// ordering.
				switch(m_floor.m_mapPersistentData.m_tiles[i,j].m_randomRotation)
				{
					case 0:
						texCoords[numTiles * 4 + 0] = texCoordinates[0];
						texCoords[numTiles * 4 + 1] = texCoordinates[1];
						texCoords[numTiles * 4 + 2] = texCoordinates[2];
						texCoords[numTiles * 4 + 3] = texCoordinates[3];
						break;
					case 1:
						texCoords[numTiles * 4 + 0] = texCoordinates[1];
						texCoords[numTiles * 4 + 1] = texCoordinates[0];
						texCoords[numTiles * 4 + 2] = texCoordinates[3];
						texCoords[numTiles * 4 + 3] = texCoordinates[2];
						break;
					case 2:
						texCoords[numTiles * 4 + 0] = texCoordinates[3];
						texCoords[numTiles * 4 + 1] = texCoordinates[2];
						texCoords[numTiles * 4 + 2] = texCoordinates[1];
						texCoords[numTiles * 4 + 3] = texCoordinates[0];
						break;
					default:
						texCoords[numTiles * 4 + 0] = texCoordinates[2];
						texCoords[numTiles * 4 + 1] = texCoordinates[3];
						texCoords[numTiles * 4 + 2] = texCoordinates[0];
						texCoords[numTiles * 4 + 3] = texCoordinates[1];
						break;

				}

				//Dirtless, no triangles
				if(textureIndex == 0)
				{
					// Texture index 0 means no visible dirt: vertices are still written, but all
					// six indices are 0.
					for(int k = 0; k < 6; k++)
					{
						indices[numTiles * 6 + k] = 0;
					}
				}
				else
				{
					indices[numTiles * 6 + 0] = numTiles * 4 + 0;
					indices[numTiles * 6 + 1] = numTiles * 4 + 1;
					indices[numTiles * 6 + 2] = numTiles * 4 + 2;
					indices[numTiles * 6 + 3] = numTiles * 4 + 2;
					indices[numTiles * 6 + 4] = numTiles * 4 + 1;
					indices[numTiles * 6 + 5] = numTiles * 4 + 3;
				}

				texLightmap[numTiles * 4 + 0] = new Vector2((i + 1.5f) / m_floor.Size.m_x, (j + 0.5f) / m_floor.Size.m_y) ;
				texLightmap[numTiles * 4 + 1] = new Vector2((i + 0.5f) / m_floor.Size.m_x, (j + 1.5f) / m_floor.Size.m_y);
				texLightmap[numTiles * 4 + 2] = new Vector2((i + 0.5f) / m_floor.Size.m_x, (j - 0.5f) / m_floor.Size.m_y);
				texLightmap[numTiles * 4 + 3] = new Vector2((i - 0.5f) / m_floor.Size.m_x, (j + 0.5f) / m_floor.Size.m_y);

				for (int k = 0; k < 4; k++)
				{
					// Only alpha is set, to the value of SELECTION_FIXED_Z (0); the colour
					// channels are left as they were.
					colors[numTiles * 4 + k].a = SELECTION_FIXED_Z;
				}

				numTiles++;
			}
		}

		rendererObject.UpdateMesh();
	}





	/**
	 * Renders a uniform 'square selection'
	 */
	public void UpdateSelectionGeometry(Vector2i start, Vector2i end, RendererObject rendererObject,
			int textureIndex, SelectionValidationHighlighting highlighting, bool belowObjects, bool addEdge = false)
	{
		// Fills rendererObject with one quad per tile of the inclusive rectangle from start to
		// end, tinted by highlighting, and zeroes indices up to the mesh capacity; the caller's
		// mesh must hold every quad written.
		Vector3[] vertices = rendererObject.m_meshData.m_vertices;
		Vector2[] texCoords = rendererObject.m_meshData.m_texCoords;
		Color[] colors = rendererObject.m_meshData.m_vertexColors;
		int[] indices = rendererObject.m_meshData.m_indices;

		Color colorRed = new Color(1, 0.5f, 0.5f, 1);
		Color colorYellow = new Color(1, 0.8f, 0.7f, 1);

		int numTiles = 0;

		// With addEdge the loop grows by one tile on every side, and those ring tiles use texture
		// 511.
		Vector2i realStart = addEdge ? start - new Vector2i(1, 1) : start;
		Vector2i realEnd = addEdge ? end + new Vector2i(1, 1) : end;

		Floor currentFloor = Hospital.Instance.GetCurrentFloor();

		if (belowObjects)
		{
			// Placed below objects at z 150 + 200 * (4 - floor index): 950 on floor 0, 550 on
			// floor 2; otherwise z is reset to 0.
			rendererObject.m_gameObject.transform.localPosition = new Vector3(
				rendererObject.m_gameObject.transform.localPosition.x,
				rendererObject.m_gameObject.transform.localPosition.y,
				150 + 200 * (4 - currentFloor.m_floorIndex));
		}
		else
		{
			rendererObject.m_gameObject.transform.localPosition = new Vector3(
				rendererObject.m_gameObject.transform.localPosition.x,
				rendererObject.m_gameObject.transform.localPosition.y,
				0);
		}

		// Both ends are inclusive: start (2, 2), end (4, 3) with addEdge loops over x 1 to 5 and y
		// 1 to 4, writing 20 quads.
		for (int i = realStart.m_x; i <= realEnd.m_x; i++)
		{
			for (int j = realStart.m_y; j <= realEnd.m_y; j++)
			{
				float height = SELECTION_FIXED_Z - 0.5f;

				// Inside the rectangle a textureIndex of -1 lets GetSelectionTextureID choose a
				// texture per tile; any other value is used for every tile.
				int curTextureIndex = i >= start.m_x && i <= end.m_x && j >= start.m_y && j <= end.m_y ? (textureIndex == -1 ? TileTextureHelper.GetSelectionTextureID(i, j, start, end) : textureIndex) : 511;
				
				Vector2[] texCoordinates = TileTextureHelper.GetTileTextureCooridnates(curTextureIndex);

				Vector3 pos = IsometricUtils.WorldToIsometric(new Vector3(i, j, height));
				pos.z = SELECTION_FIXED_Z;

				// Selection quads use a fixed 0.93 scale and no zoom factor.
				vertices[numTiles * 4 + 0] = (-Vector3.right + Vector3.up * 0.5f) * 0.93f + pos;
				vertices[numTiles * 4 + 1] = ( Vector3.right + Vector3.up * 0.5f) * 0.93f + pos;
				vertices[numTiles * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * 0.93f + pos;
				vertices[numTiles * 4 + 3] = ( Vector3.right - Vector3.up * 0.5f) * 0.93f + pos;

				texCoords[numTiles * 4 + 0] = texCoordinates[0];
				texCoords[numTiles * 4 + 1] = texCoordinates[1];
				texCoords[numTiles * 4 + 2] = texCoordinates[2];
				texCoords[numTiles * 4 + 3] = texCoordinates[3];

				indices[numTiles * 6 + 0] = numTiles * 4 + 0;
				indices[numTiles * 6 + 1] = numTiles * 4 + 1;
				indices[numTiles * 6 + 2] = numTiles * 4 + 2;
				indices[numTiles * 6 + 3] = numTiles * 4 + 2;
				indices[numTiles * 6 + 4] = numTiles * 4 + 1;
				indices[numTiles * 6 + 5] = numTiles * 4 + 3;

				// Red is the default, so any highlighting value not handled below, and tiles
				// failing a conditional test, stay red.
				Color colorToApply = colorRed;

				if (highlighting == SelectionValidationHighlighting.VALID)
				{
					colorToApply = Color.white;
				}
				else if (highlighting == SelectionValidationHighlighting.WARNING)
				{
					colorToApply = colorYellow;
				}
				else if (highlighting == SelectionValidationHighlighting.ONLY_INDOORS_VALID)
				{
					// Indoors rule: the tile must not be locked and must be roof or not outdoors.
					if (!currentFloor.IsLocked(new Vector2i(i, j))
						&& (currentFloor.IsRoof(new Vector2i(i, j))
							|| !currentFloor.IsOutdoors(new Vector2i(i, j))))
					{
						colorToApply = Color.white;
					}
				}
				else if (highlighting == SelectionValidationHighlighting.ONLY_OUTDOORS_VALID)
				{
					// Outdoors rule: the tile must not be locked, and either this is the top floor
					// and the tile is roof, or this is any lower floor. With three floors, floor 2
					// needs roof and floors 0 and 1 accept any unlocked tile.
					if (!currentFloor.IsLocked(new Vector2i(i, j))
						&& ((currentFloor.m_floorIndex == Hospital.Instance.m_floors.Count - 1
							&& currentFloor.IsRoof(new Vector2i(i, j)))
						|| currentFloor.m_floorIndex < Hospital.Instance.m_floors.Count - 1))
					{
						colorToApply = Color.white;
					}
				}
				else if (highlighting == SelectionValidationHighlighting.NOT_LOCKED
					&& !currentFloor.IsLocked(new Vector2i(i, j)))
				{
					colorToApply = Color.white;
				}

				for (int k = 0; k < 4; k++)
				{
					colors[numTiles * 4 + k] = colorToApply;
				}

				numTiles++;
			}
		}


		// Every index past the last written quad is zeroed up to the mesh capacity.
		for (int i = numTiles * 6; i < rendererObject.m_meshData.m_capacity * 6; i++)
		{
			indices[i] = 0;
		}

		rendererObject.UpdateMesh();
	}


	/**
	 * Renders a border selection that excludes its interior.
	 */
	public void UpdateSelectionGeometrySkipMiddle(Vector2i start, Vector2i end, RendererObject rendererObject,
			SelectionValidationHighlighting highlighting, bool belowObjects)
	{
		// Draws only the one-tile ring around the rectangle, with quads shifted half a tile; if
		// start has a zero coordinate nothing is written and the whole index buffer is zeroed,
		// hiding the mesh.
		Vector3[] vertices = rendererObject.m_meshData.m_vertices;
		Vector2[] texCoords = rendererObject.m_meshData.m_texCoords;
		Color[] colors = rendererObject.m_meshData.m_vertexColors;
		int[] indices = rendererObject.m_meshData.m_indices;

		Color colorRed = new Color(1, 0.5f, 0.5f, 1);
		Color colorYellow = new Color(1, 0.8f, 0.7f, 1);

		int numTiles = 0;

		Vector2i realStart = start;
		Vector2i realEnd = end;

		// The ring starts at start - 1, so a zero coordinate would reach -1; the whole drawing is
		// skipped in that case.
		if (realStart.m_x > 0 && realStart.m_y > 0)
		{
			Floor currentFloor = Hospital.Instance.GetCurrentFloor();

			if (belowObjects)
			{
				rendererObject.m_gameObject.transform.localPosition = new Vector3(
					rendererObject.m_gameObject.transform.localPosition.x,
					rendererObject.m_gameObject.transform.localPosition.y,
					150 + 200 * (4 - currentFloor.m_floorIndex));
			}
			else
			{
				rendererObject.m_gameObject.transform.localPosition = new Vector3(
					rendererObject.m_gameObject.transform.localPosition.x,
					rendererObject.m_gameObject.transform.localPosition.y,
					0);
			}


			// The loop covers start - 1 through end and skips the interior: start (3, 3), end (5,
			// 5) visits 16 cells, skips 4 and writes 12 quads.
			for (int i = realStart.m_x - 1; i <= realEnd.m_x; i++)
			{
				for (int j = realStart.m_y - 1; j <= realEnd.m_y; j++)
				{
					//ignore interior
					if (i > realStart.m_x - 1 && j > realStart.m_y - 1 && i < realEnd.m_x && j < realEnd.m_y)
						continue;

					float height = SELECTION_FIXED_Z - 0.5f;


					// Counts how many ring edges the cell lies on; two or more means a corner,
					// drawn with 464, and edge cells use 465.
					int numerOfSidesToExtend = (i == realStart.m_x - 1? 1: 0)
					                             + (j == realStart.m_y - 1? 1: 0)
					                             + (i == realEnd.m_x? 1: 0)
					                             + (j == realEnd.m_y? 1: 0);

					int curTextureIndex = numerOfSidesToExtend > 1 ? 464 : 465;


					Vector2[] texCoordinates = TileTextureHelper.GetTileTextureCooridnates(curTextureIndex);

					// The half-tile shift places each quad's centre at the corner between tiles.
					Vector3 pos = IsometricUtils.WorldToIsometric(new Vector3(i + 0.5f, j + 0.5f, height));
					pos.z = SELECTION_FIXED_Z;

					vertices[numTiles * 4 + 0] = (-Vector3.right + Vector3.up * 0.5f) * 0.93f + pos;
					vertices[numTiles * 4 + 1] = ( Vector3.right + Vector3.up * 0.5f) * 0.93f + pos;
					vertices[numTiles * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * 0.93f + pos;
					vertices[numTiles * 4 + 3] = ( Vector3.right - Vector3.up * 0.5f) * 0.93f + pos;

					texCoords[numTiles * 4 + 0] = texCoordinates[0];
					texCoords[numTiles * 4 + 1] = texCoordinates[1];
					texCoords[numTiles * 4 + 2] = texCoordinates[2];
					texCoords[numTiles * 4 + 3] = texCoordinates[3];

					indices[numTiles * 6 + 0] = numTiles * 4 + 0;
					indices[numTiles * 6 + 1] = numTiles * 4 + 1;
					indices[numTiles * 6 + 2] = numTiles * 4 + 2;
					indices[numTiles * 6 + 3] = numTiles * 4 + 2;
					indices[numTiles * 6 + 4] = numTiles * 4 + 1;
					indices[numTiles * 6 + 5] = numTiles * 4 + 3;

					Color colorToApply = colorRed;

					if (highlighting == SelectionValidationHighlighting.VALID)
					{
						colorToApply = Color.white;
					}
					else if (highlighting == SelectionValidationHighlighting.WARNING)
					{
						colorToApply = colorYellow;
					}
					else if (highlighting == SelectionValidationHighlighting.ONLY_INDOORS_VALID)
					{
						// In this ring the indoors and outdoors rules test roof and outdoors only,
						// with no lock check.
						if (currentFloor.IsRoof(new Vector2i(i, j))
							|| !currentFloor.IsOutdoors(new Vector2i(i, j)))
						{
							colorToApply = Color.white;
						}
					}
					else if (highlighting == SelectionValidationHighlighting.ONLY_OUTDOORS_VALID)
					{
						if ((currentFloor.m_floorIndex == Hospital.Instance.m_floors.Count - 1
								&& currentFloor.IsRoof(new Vector2i(i, j)))
							|| currentFloor.m_floorIndex < Hospital.Instance.m_floors.Count - 1)
						{
							colorToApply = Color.white;
						}
					}

					for (int k = 0; k < 4; k++)
					{
						colors[numTiles * 4 + k] = colorToApply;
					}

					numTiles++;

				}
			}
		}

		for (int i = numTiles * 6; i < rendererObject.m_meshData.m_capacity * 6; i++)
		{
			indices[i] = 0;
		}

		rendererObject.UpdateMesh();
	}

	// Update reserved tile highlighting (access rights highlight) at a different height
	// Used for debug visualizations
	public void UpdateReservedTileHighlighting(float z = 0.0f)
	{
		// A debug overlay that marks every tile whose m_user is set with a small quad at depth z,
		// then activates the layer; with the setting off the layer is only deactivated.
		if (SettingsManager.Instance.m_debugSettings.m_debugHighlightReservedTiles.m_value)
		{
			Vector3[] vertices = m_tilesReservedLayerObject.m_meshData.m_vertices;
			Vector2[] texCoords = m_tilesReservedLayerObject.m_meshData.m_texCoords;
			int[] indices = m_tilesReservedLayerObject.m_meshData.m_indices;

			int numTiles = 0;

			for (int i = 0; i < m_floor.Size.m_x; i++)
			{
				for (int j = 0; j < m_floor.Size.m_y; j++)
				{
					// Tiles with a non-null m_user count as reserved.
					if (m_floor.m_mapPersistentData.m_tiles[i, j].m_user != null)
					{
						float height = SELECTION_FIXED_Z - 0.5f;

						int textureIndex = 484;

						Vector2[] texCoordinates = TileTextureHelper.GetTileTextureCooridnates(textureIndex);

						Vector3 pos = IsometricUtils.WorldToIsometric(new Vector3(i, j, height));
						pos.z = z;

						// Markers are drawn at 0.4 scale so they read as dots on the tile.
						vertices[numTiles * 4 + 0] = (-Vector3.right + Vector3.up * 0.5f) * 0.4f + pos;
						vertices[numTiles * 4 + 1] = ( Vector3.right + Vector3.up * 0.5f) * 0.4f + pos;
						vertices[numTiles * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * 0.4f + pos;
						vertices[numTiles * 4 + 3] = ( Vector3.right - Vector3.up * 0.5f) * 0.4f + pos;

						texCoords[numTiles * 4 + 0] = texCoordinates[0];
						texCoords[numTiles * 4 + 1] = texCoordinates[1];
						texCoords[numTiles * 4 + 2] = texCoordinates[2];
						texCoords[numTiles * 4 + 3] = texCoordinates[3];

						indices[numTiles * 6 + 0] = numTiles * 4 + 0;
						indices[numTiles * 6 + 1] = numTiles * 4 + 1;
						indices[numTiles * 6 + 2] = numTiles * 4 + 2;
						indices[numTiles * 6 + 3] = numTiles * 4 + 2;
						indices[numTiles * 6 + 4] = numTiles * 4 + 1;
						indices[numTiles * 6 + 5] = numTiles * 4 + 3;

						numTiles++;
					}
				}
			}

			for (int i = numTiles * 6; i < m_tilesReservedLayerObject.m_meshData.m_capacity * 6; i++)
			{
				indices[i] = 0;
			}

			m_tilesReservedLayerObject.UpdateMesh();
			// Opacity is set on the renderer's material each time the overlay is rebuilt.
			m_tilesReservedLayerObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.33f);
			m_tilesReservedLayerObject.m_gameObject.SetActive(true);
		}
		else
		{
			m_tilesReservedLayerObject.m_gameObject.SetActive(false);
		}
	}

	public void CreateRain(float z = 0.0f)
	{
		// Builds the static rain mesh once per UpdateMap: one thin streak per outdoor tile with
		// random sideways jitter and a random animation phase. The layer is left inactive, and
		// SetDayTimeParameters shows it while it rains.
		Vector3[] vertices = m_rainLayerObject.m_meshData.m_vertices;
		Vector2[] texCoords = m_rainLayerObject.m_meshData.m_texCoords;
		Vector2[] texCoordsLightmap = m_rainLayerObject.m_meshData.m_texCoordsLightmap;

		int[] indices = m_rainLayerObject.m_meshData.m_indices;

		int numTiles = 0;

		for (int i = 0; i < m_floor.Size.m_x; i++)
		{
			for (int j = 0; j < m_floor.Size.m_y; j++)
			{
				// The pattern reflects which tiles were outdoors when it was built; later changes
				// are picked up only by another UpdateMap.
				if (m_floor.IsOutdoors(new Vector2i(i, j)))
				{
					float height = SELECTION_FIXED_Z - 0.5f;

					int textureIndex = 484;

					Vector2[] texCoordinates = TileTextureHelper.GetTileTextureCooridnates(textureIndex);

					Vector3 pos = IsometricUtils.WorldToIsometric(new Vector3(i, j, height));
					// Each streak is moved sideways by a random amount between -0.5 and 0.5.
					float offset = UnityEngine.Random.Range(-0.5f, 0.5f);
					pos.x += offset;
					pos.z = z;

					// Streaks are 0.4 wide and 4 tall, centred on the jittered tile position.
					vertices[numTiles * 4 + 0] = (-Vector3.right * 0.2f + Vector3.up * 2f) + pos;
					vertices[numTiles * 4 + 1] = ( Vector3.right * 0.2f + Vector3.up * 2f) + pos;
					vertices[numTiles * 4 + 2] = (-Vector3.right * 0.2f - Vector3.up * 2f) + pos;
					vertices[numTiles * 4 + 3] = ( Vector3.right * 0.2f - Vector3.up * 2f) + pos;

					float randomAnimOffset = UnityEngine.Random.Range(0f, 1f);
					for(int k = 0; k < 4; k++)
					{
						texCoords[numTiles * 4 + k] = texCoordinates[k];
						// The second UV channel carries a per-streak random value in 0 to 1 in x
						// instead of lightmap coordinates.
						texCoordsLightmap[numTiles * 4 + k] = new Vector2(randomAnimOffset, 0);
					}
					
					indices[numTiles * 6 + 0] = numTiles * 4 + 0;
					indices[numTiles * 6 + 1] = numTiles * 4 + 1;
					indices[numTiles * 6 + 2] = numTiles * 4 + 2;
					indices[numTiles * 6 + 3] = numTiles * 4 + 2;
					indices[numTiles * 6 + 4] = numTiles * 4 + 1;
					indices[numTiles * 6 + 5] = numTiles * 4 + 3;

					numTiles++;
				}
			}
		}

		for (int i = numTiles * 6; i < m_rainLayerObject.m_meshData.m_capacity * 6; i++)
		{
			indices[i] = 0;
		}

		m_rainLayerObject.UpdateMesh();
		m_rainLayerObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.33f);
		// Left hidden; SetDayTimeParameters sets its visibility each frame.
		m_rainLayerObject.m_gameObject.SetActive(false);
	}

	//Overlay to smoothen the floor transitions
	public void CreateCover(int index)
	{
		// A single 200 by 200 quad centred on the object's origin; RenderMap moves it to the
		// offset of the floor below.
		Vector3[] vertices = m_floorCoverRendererObject.m_meshData.m_vertices;
		int[] indices = m_floorCoverRendererObject.m_meshData.m_indices;
		float bounds = 100;
		vertices[0] = (-Vector3.right * bounds + Vector3.up * bounds);
		vertices[1] = ( Vector3.right * bounds + Vector3.up * bounds);
		vertices[2] = (-Vector3.right * bounds - Vector3.up * bounds);
		vertices[3] = ( Vector3.right * bounds - Vector3.up * bounds);
		
		indices[0] = 0;
		indices[1] = 1;
		indices[2] = 2;
		indices[3] = 2;
		indices[4] = 1;
		indices[5] = 3;
		
		m_floorCoverRendererObject.UpdateMesh();
		// Starts hidden; RenderMap decides its visibility each frame.
		m_floorCoverRendererObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.33f);
		m_floorCoverRendererObject.m_gameObject.SetActive(false);
	}

	// Update access direction geometry
	public void UpdateObjectAccessDirectionGeometry()
	{
		// Reset accessibility directions and connection information
		for (int i = 0; i < m_floor.Size.m_x; i++)
		{
			for (int j = 0; j < m_floor.Size.m_y; j++)
			{
				// Both arrays are cleared first, since the steps below only add or overwrite
				// marks.
				m_floor.m_accessDirections[i, j] = 0;
				m_floor.m_accessConnections[i, j] = 0;
			}
		}

		// Calculate object accessibility for placement rings
		foreach (TileObjectPreview previewObject in m_floor.m_previewObjects)
		{
			// Without AccessPositions an interactable preview object gets one use tile at (-1, 0)
			// rotated by its orientation; with AccessPositions each listed offset is tried
			// instead.
			if (previewObject.m_object.Entry.AccessPositions == null && !previewObject.m_object.Entry.NotInteractable)
			{
				Vector2i defaultUsePosition =
					previewObject.m_position + TileObject.TransformUsePositionForDirection (new Vector2i (-1, 0), previewObject.m_orientation);

				if (m_floor.IsAccessible (defaultUsePosition, previewObject.m_position, previewObject.m_position
						, previewObject.m_position
						, 30, false)
						&& m_floor.m_tileObjects[defaultUsePosition.m_x, defaultUsePosition.m_y].m_centerObject == null)
				{
					// Directions are combined with OR, so a tile used from several sides ends up
					// holding several bits.
					m_floor.m_accessDirections [defaultUsePosition.m_x, defaultUsePosition.m_y] |= (int)TileObject
							.GetAccessOrientation (defaultUsePosition, previewObject.m_position);
				}
			}
			else if (previewObject.m_object.Entry.AccessPositions != null)
			{
				foreach (Vector2i accessPosition in previewObject.m_object.Entry.AccessPositions)
				{
					Vector2i defaultUsePosition =
						previewObject.m_position + TileObject.TransformUsePositionForDirection (accessPosition, previewObject.m_orientation);

					if (m_floor.IsAccessible (defaultUsePosition, previewObject.m_position, previewObject.m_position
							, previewObject.m_position
							, 30, false)
							&& m_floor.m_tileObjects[defaultUsePosition.m_x, defaultUsePosition.m_y].m_centerObject == null)
					{
						m_floor.m_accessDirections [defaultUsePosition.m_x, defaultUsePosition.m_y] |= (int)TileObject
								.GetAccessOrientation (defaultUsePosition, previewObject.m_position);
					}
				}
			}

			// Add connected object slots to access directions
			Room room = MapScriptInterface.Instance.GetRoomAtSafe (
							previewObject.m_position, m_floor.m_floorIndex);
			
			// Connected slots need an accessible tile, and a RoomTag, if set, must be on the room
			// at the preview position; a match replaces that tile's direction bits rather than
			// adding to them.
			if (previewObject.m_object.Entry.ConnectedSlots != null)
			{
				// Add every connected slot to the access directions
				foreach (GameDBConnectedSlot gameDbSlot in previewObject.m_object.Entry.ConnectedSlots)
				{
					if (gameDbSlot.RoomTag != null
						&& (room == null || !room.m_roomPersistentData.m_roomType.Entry.HasTag(gameDbSlot.RoomTag)))
					{
						continue;
					}
					
					Vector2i pos = previewObject.m_position
							+ TileObject.TransformUsePositionForDirection (new Vector2i (gameDbSlot.PositionX, gameDbSlot.PositionY)
							, previewObject.m_orientation);
					if (m_floor.IsAccessible(pos, previewObject.m_position, previewObject.m_position, previewObject.m_position, 30, false))
					{
						// ForcedDirection is parsed by name with Enum.Parse, which throws
						// ArgumentException for a name not in Direction.
						Direction direction = (Direction)Enum.Parse (typeof(Direction), gameDbSlot.ForcedDirection);

						m_floor.m_accessDirections [pos.m_x, pos.m_y] = (int)TileObject.TransformOrientation (
								previewObject.m_orientation, direction);
						m_floor.m_accessConnections [pos.m_x, pos.m_y] = ACCESS_CONNECTED;
					}
				}
			}

			if (previewObject.m_object.Entry.HasTag ("transport_point"))
			{
				// Stretcher tiles are marked only when both coordinates are non-negative, and the
				// direction is added with OR.
				Vector2i defaultStretcherTile = TileObject.GetDefaultStretcherTile (previewObject.m_position, previewObject.m_orientation);

				if (defaultStretcherTile.m_x >= 0 && defaultStretcherTile.m_y >= 0)
				{
					m_floor.m_accessDirections [defaultStretcherTile.m_x, defaultStretcherTile.m_y] |= (int)MapEditorController.
						RotateDirection90CW (previewObject.m_orientation);
					m_floor.m_accessConnections [defaultStretcherTile.m_x, defaultStretcherTile.m_y] = ACCESS_STRETCHER;
				}
			}
		}

		// Calculate object accessibility for actual objects (for converter connected slots)
		if (m_floor.m_previewObjects.Count > 0)
		{
			// Connectors on placed objects are matched against the first preview object's tags
			// only.
			string[] objectTags = m_floor.m_previewObjects[0].m_object.Entry.Tags;

			for (int x = 0; x < m_floor.Size.m_x; x++)
			{
				for (int y = 0; y < m_floor.Size.m_y; y++)
				{
					Room room = MapScriptInterface.Instance.GetRoomAt (new Vector2i (x, y), m_floor.m_floorIndex);
				
					foreach (TileObject tileObject in m_floor.m_tileObjects[x, y].GetAllObjects())
					{
						if (tileObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
						{
							// Add every connected slot to the access directions
							foreach (GameDBConnectedSlot gameDbSlot in tileObject.m_state.m_gameDBObject.Entry.ConnectedSlots)
							{
								if (gameDbSlot.RoomTag != null
									&& (room == null || !room.m_roomPersistentData.m_roomType.Entry.HasTag(gameDbSlot.RoomTag)))
								{
									continue;
								}
								
								// Check if this slot can be attached by the objects we're looking for
								// This is deliberately basic (one tag has to match)
								bool allowed = false;
								if (objectTags != null)
								{
									foreach (string tag in objectTags)
									{
										// A single tag shared between the preview object and the
										// slot's AllowedTags is enough.
										if (Array.IndexOf(gameDbSlot.AllowedTags, tag) > -1)
										{
											allowed = true;
											break;
										}
									}
								}
		
								if (allowed)
								{

									Vector2i pos = tileObject.m_state.m_position
										+ TileObject.TransformUsePositionForDirection (new Vector2i (gameDbSlot.PositionX, gameDbSlot.PositionY)
										, tileObject.Orientation);
						
									Direction direction = (Direction)Enum.Parse (typeof(Direction), gameDbSlot.ForcedDirection);
						
									m_floor.m_accessDirections [pos.m_x, pos.m_y] = (int)TileObject.TransformOrientation (
											tileObject.Orientation, direction);
									// Placed-object connectors are marked animated, and
									// RenderObjectAccessDirectionGeometry skips those tiles.
									m_floor.m_accessConnections [pos.m_x, pos.m_y] = ACCESS_CONNECTED_ANIMATED;
								}
							}
						}

						if (tileObject.HasTag ("transport_point"))
						{
							Vector2i defaultStretcherTile = tileObject.GetDefaultStretcherTile ();
				
							// Placed transport points overwrite their stretcher tile's direction
							// instead of adding to it.
							m_floor.m_accessDirections [defaultStretcherTile.m_x, defaultStretcherTile.m_y] = (int)tileObject.
							                                                                          GetDefaultStretcherOrientation();
							m_floor.m_accessConnections [defaultStretcherTile.m_x, defaultStretcherTile.m_y] = ACCESS_STRETCHER;
						}
					}
				}
			}
		}
	}

	// Update access direction geometry for placed objects
	public void UpdateObjectAccessDirectionGeometryAll(float z = 0)
	{
		// Reset accessibility directions and connection information
		for (int i = 0; i < m_floor.Size.m_x; i++)
		{
			for (int j = 0; j < m_floor.Size.m_y; j++)
			{
				// Same reset as the preview-based version, so only placed objects contribute.
				m_floor.m_accessDirections[i, j] = 0;
				m_floor.m_accessConnections[i, j] = 0;
			}
		}

		for (int i = 0; i < m_floor.Size.m_x; i++)
		{
			for (int j = 0; j < m_floor.Size.m_y; j++)
			{
				// Only objects returned by GetAllAccessibleObjects are used here, while the
				// stretcher pass below walks all objects.
				foreach (TileObject tileObject in m_floor.m_tileObjects[i, j].GetAllAccessibleObjects())
				{
					if (tileObject.m_state.m_gameDBObject.Entry.AccessPositions == null)
					{
						Vector2i defaultUsePosition = tileObject.GetDefaultUseTile ();
				
						if (m_floor.IsAccessible (defaultUsePosition, tileObject.m_state.m_position, tileObject.m_state.m_position
								, tileObject.m_state.m_position
							, 30, false)
								&& m_floor.m_tileObjects[defaultUsePosition.m_x, defaultUsePosition.m_y].m_centerObject == null)
						{
							// The default use tile gets the object's own orientation OR-ed in, not
							// a direction computed from the tile.
							m_floor.m_accessDirections [defaultUsePosition.m_x, defaultUsePosition.m_y] |= (int)tileObject.Orientation;
						}
					}
					else
					{
						foreach (Vector2i accessPosition in tileObject.m_state.m_gameDBObject.Entry.AccessPositions)
						{
							Vector2i defaultUsePosition = tileObject.m_state.m_position + TileObject.TransformUsePositionForDirection (accessPosition
											, tileObject.Orientation);
				
							if (m_floor.IsAccessible (defaultUsePosition, tileObject.m_state.m_position, tileObject.m_state.m_position
									, tileObject.m_state.m_position, 30, false)
									&& m_floor.m_tileObjects[defaultUsePosition.m_x, defaultUsePosition.m_y].m_centerObject == null)
							{
								m_floor.m_accessDirections [defaultUsePosition.m_x, defaultUsePosition.m_y] |= (int)tileObject
										.GetAccessOrientation (defaultUsePosition);
							}
						}
					}

					// Add connected object slots to access directions
					Room room = MapScriptInterface.Instance.GetRoomAt (tileObject.m_state.m_position, tileObject.GetFloorIndex ());

					if (tileObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
					{
						// Add every connected slot to the access directions
						foreach (GameDBConnectedSlot gameDbSlot in tileObject.m_state.m_gameDBObject.Entry.ConnectedSlots)
						{
							if (gameDbSlot.RoomTag != null
								&& (room == null || !room.m_roomPersistentData.m_roomType.Entry.HasTag(gameDbSlot.RoomTag)))
							{
								continue;
							}
							
							Vector2i pos = tileObject.m_state.m_position
							               + TileObject.TransformUsePositionForDirection (new Vector2i (gameDbSlot.PositionX, gameDbSlot.PositionY)
								, tileObject.Orientation);
							if (m_floor.IsAccessible(pos, tileObject.m_state.m_position, tileObject.m_state.m_position, tileObject.m_state.m_position, 30, false))
							{
								Direction direction = (Direction)Enum.Parse (typeof(Direction), gameDbSlot.ForcedDirection);

								m_floor.m_accessDirections [pos.m_x, pos.m_y] = (int)TileObject.TransformOrientation (
										tileObject.Orientation, direction);
								m_floor.m_accessConnections [pos.m_x, pos.m_y] = ACCESS_CONNECTED;
							}
						}
					}
				}
			}
		}
		
		// Stretcher tiles are written in a separate pass after all slots, so they overwrite any
		// direction or connection set above.
		for (int i = 0; i < m_floor.Size.m_x; i++)
		{
			for (int j = 0; j < m_floor.Size.m_y; j++)
			{
				foreach (TileObject tileObject in m_floor.m_tileObjects[i, j].GetAllObjects())
				{
					if (tileObject.HasTag ("transport_point"))
					{
						Vector2i defaultStretcherTile = tileObject.GetDefaultStretcherTile ();
				
						m_floor.m_accessDirections [defaultStretcherTile.m_x, defaultStretcherTile.m_y] = (int)tileObject.
						                                                                          GetDefaultStretcherOrientation();
						m_floor.m_accessConnections [defaultStretcherTile.m_x, defaultStretcherTile.m_y] = ACCESS_STRETCHER;
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws the same arrow data into both layers at z +90 and -90, then uploads both meshes and
	/// sets their opacities, 0.33 for the first and 0.1 for the front.
	/// </summary>
	public void RenderObjectAccessDirectionGeometry()
	{
		RenderObjectAccessDirectionGeometry(m_objectAccessDirectionsObject, 90f);
		RenderObjectAccessDirectionGeometry(m_objectAccessDirectionsObjectFront, -90f);
		m_objectAccessDirectionsObject.UpdateMesh();
		m_objectAccessDirectionsObjectFront.UpdateMesh();
		m_objectAccessDirectionsObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.33f);
		m_objectAccessDirectionsObjectFront.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.1f);
	}

	/// <summary>
	/// Writes one quad per tile with direction bits, skipping animated connections, and zeroes the
	/// unused indices; the caller uploads the mesh.
	/// </summary>
	private void RenderObjectAccessDirectionGeometry(RendererObject rendererObject, float zOffset)
	{
		Vector3[] vertices = rendererObject.m_meshData.m_vertices;
		Vector2[] texCoords = rendererObject.m_meshData.m_texCoords;
		int[] indices = rendererObject.m_meshData.m_indices;

		Color[] colors = rendererObject.m_meshData.m_vertexColors;

		int numTiles = 0;

		for (int i = 0; i < m_floor.Size.m_x; i++)
		{
			for (int j = 0; j < m_floor.Size.m_y; j++)
			{
				// Include connected slots only for slot placement, not overall access visualization
				if (m_floor.m_accessDirections[i, j] > 0 && m_floor.m_accessConnections[i, j] != ACCESS_CONNECTED_ANIMATED)
				{
					// Connected and stretcher arrows are drawn at full size, plain access arrows
					// at 0.75.
					float lineScale = m_floor.m_accessConnections[i, j] != ACCESS_NONE ? 1f : 0.75f;
					
					int textureIdBase = 416;

					float height = SELECTION_FIXED_Z - 0.5f;
					// The direction bitmask is added to a base texture index, so a bitmask of 3
					// selects 419.
					int textureIndex = textureIdBase + m_floor.m_accessDirections[i, j];

					Vector2[] texCoordinates = TileTextureHelper.GetTileTextureCooridnates(textureIndex);

					Vector3 pos = IsometricUtils.WorldToIsometric(new Vector3(i, j, height));
					pos.z = zOffset;

					vertices[numTiles * 4 + 0] = (-Vector3.right + Vector3.up * 0.5f) * lineScale + pos;
					vertices[numTiles * 4 + 1] = ( Vector3.right + Vector3.up * 0.5f) * lineScale + pos;
					vertices[numTiles * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * lineScale + pos;
					vertices[numTiles * 4 + 3] = ( Vector3.right - Vector3.up * 0.5f) * lineScale + pos;

					texCoords[numTiles * 4 + 0] = texCoordinates[0];
					texCoords[numTiles * 4 + 1] = texCoordinates[1];
					texCoords[numTiles * 4 + 2] = texCoordinates[2];
					texCoords[numTiles * 4 + 3] = texCoordinates[3];

					indices[numTiles * 6 + 0] = numTiles * 4 + 0;
					indices[numTiles * 6 + 1] = numTiles * 4 + 1;
					indices[numTiles * 6 + 2] = numTiles * 4 + 2;
					indices[numTiles * 6 + 3] = numTiles * 4 + 2;
					indices[numTiles * 6 + 4] = numTiles * 4 + 1;
					indices[numTiles * 6 + 5] = numTiles * 4 + 3;

					// Connected slots use the UI's connected-arrow colour, stretcher tiles blue
					// and everything else black.
					Color color = m_floor.m_accessConnections[i, j] == ACCESS_CONNECTED ? UISettings.Instance.COLOR_CONNECTED_ARROWS : (m_floor.m_accessConnections[i, j] == ACCESS_STRETCHER ? Color.blue : Color.black) ;

					for (int k = 0; k < 4; k++)
					{
						colors[numTiles * 4 + k] = color;
					}

					numTiles++;
				}
			}
		}

		// No UpdateMesh here; the public overload uploads both layers afterwards.
		for (int i = numTiles * 6; i < rendererObject.m_meshData.m_capacity * 6; i++)
		{
			indices[i] = 0;
		}
	}

	/**
	 * Highlights a single tile with a texture, such as object blocking or strict highlighting of a ray.
	 */
	public void UpdateSingleTile(GLib.Vector2i worldPosition, int textureID, float zOffset, RendererObject rendererObject)
	{
		// Writes only the first quad and its six indices; any further quads already in the mesh
		// keep their previous data.
		Vector2[] texCoordinates = TileTextureHelper.GetTileTextureCooridnates(textureID);
		Vector3 pos = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
		rendererObject.m_meshData.m_vertices[0] = (-Vector3.right + Vector3.up * 0.5f) * 0.93f + pos;
		rendererObject.m_meshData.m_vertices[1] = ( Vector3.right + Vector3.up * 0.5f) * 0.93f + pos;
		rendererObject.m_meshData.m_vertices[2] = (-Vector3.right - Vector3.up * 0.5f) * 0.93f + pos;
		rendererObject.m_meshData.m_vertices[3] = ( Vector3.right - Vector3.up * 0.5f) * 0.93f + pos;

		rendererObject.m_meshData.m_texCoords[0] = texCoordinates[0];
		rendererObject.m_meshData.m_texCoords[1] = texCoordinates[1];
		rendererObject.m_meshData.m_texCoords[2] = texCoordinates[2];
		rendererObject.m_meshData.m_texCoords[3] = texCoordinates[3];

		rendererObject.m_meshData.m_indices[0] = 0;
		rendererObject.m_meshData.m_indices[1] = 1;
		rendererObject.m_meshData.m_indices[2] = 2;
		rendererObject.m_meshData.m_indices[3] = 2;
		rendererObject.m_meshData.m_indices[4] = 1;
		rendererObject.m_meshData.m_indices[5] = 3;

		rendererObject.UpdateMesh();
	}

	// Draw a line selection with yellow red highlighting
	public void CreateLineSelectionGeometry(Vector2i start, Vector2i end, RendererObject rendererObject)
	{
		// Only straight horizontal or vertical lines are drawn; for a diagonal the mesh is left
		// untouched.
		if (start.m_x != end.m_x && start.m_y != end.m_y)
		{
			return;
		}

		Vector2i dist = end - start;

		// Inclusive tile count: start (2, 5), end (6, 5) gives 4 + 1 = 5 tiles, and start equal to
		// end gives 1.
		int tileCount = Math.Max(Math.Abs(dist.m_x), Math.Abs(dist.m_y)) + 1;

		Vector2i realStart = new Vector2i(Math.Min(start.m_x, end.m_x), Math.Min(start.m_y, end.m_y));

		int numTiles = 0;

		int xMod = start.m_x == end.m_x ? 0 : 1;
		int yMod = start.m_y == end.m_y ? 0 : 1;

		for (int i = 0; i < tileCount; i++)
		{
			// The two end tiles use 464 and the ones between use 465, the same pair used for
			// corners and edges of the ring selection.
			int textureIndex = (i == 0 || i == tileCount - 1) ? 464 : 465;

			Vector2[] texCoordinates = TileTextureHelper.GetTileTextureCooridnates(textureIndex);

			// Unlike the other overlays, z is not overwritten afterwards, so this height reaches
			// the vertices through WorldToIsometric.
			float height = -10.0f;

			Vector3 pos = IsometricUtils.WorldToIsometric(new Vector3(realStart.m_x + i * xMod + 0.5f, realStart.m_y + i * yMod + 0.5f, height));

			rendererObject.m_meshData.m_vertices[numTiles * 4 + 0] = (-Vector3.right + Vector3.up * 0.5f) * 0.93f + pos;
			rendererObject.m_meshData.m_vertices[numTiles * 4 + 1] = ( Vector3.right + Vector3.up * 0.5f) * 0.93f + pos;
			rendererObject.m_meshData.m_vertices[numTiles * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * 0.93f + pos;
			rendererObject.m_meshData.m_vertices[numTiles * 4 + 3] = ( Vector3.right - Vector3.up * 0.5f) * 0.93f + pos;

			rendererObject.m_meshData.m_texCoords[numTiles * 4 + 0] = texCoordinates[0];
			rendererObject.m_meshData.m_texCoords[numTiles * 4 + 1] = texCoordinates[1];
			rendererObject.m_meshData.m_texCoords[numTiles * 4 + 2] = texCoordinates[2];
			rendererObject.m_meshData.m_texCoords[numTiles * 4 + 3] = texCoordinates[3];

			rendererObject.m_meshData.m_indices[numTiles * 6 + 0] = numTiles * 4 + 0;
			rendererObject.m_meshData.m_indices[numTiles * 6 + 1] = numTiles * 4 + 1;
			rendererObject.m_meshData.m_indices[numTiles * 6 + 2] = numTiles * 4 + 2;
			rendererObject.m_meshData.m_indices[numTiles * 6 + 3] = numTiles * 4 + 2;
			rendererObject.m_meshData.m_indices[numTiles * 6 + 4] = numTiles * 4 + 1;
			rendererObject.m_meshData.m_indices[numTiles * 6 + 5] = numTiles * 4 + 3;

			numTiles++;
		}

		// Clears by quad: every quad slot after the line gets six zero indices up to the mesh
		// capacity.
		for (int i = numTiles; i < rendererObject.m_meshData.m_capacity; i++)
		{
			for (int j = 0; j < 6; j++)
				rendererObject.m_meshData.m_indices[i * 6 + j] = 0;
		}

		rendererObject.UpdateMesh();
	}

	/// <summary>
	/// Syncs the fixed pool of text labels with the notification manager's slots, by matching
	/// index, every frame.
	/// </summary>
	private void RenderNotifications()
	{
		m_sceneNotificationsFolder.transform.localPosition = IsometricUtils.GetFloorOffset(m_floorRenderData.m_floorIndex);

        for (int i = 0; i < NotificationManager.GetInstance().m_ingameNotifications.Length; i++)
        {
            IngameNotification notification = NotificationManager.GetInstance().m_ingameNotifications[i];

			// A label is hidden when its notification is idle, belongs to another floor, or this
			// renderer is not showing the current floor.
			if (notification.m_idle || notification.m_floorIndex != Hospital.Instance.m_currentFloorIndex || m_floorRenderData.m_floorIndex != Hospital.Instance.m_currentFloorIndex)
			{
				if(m_notificationGameObjects[i]!=null){
            		m_notificationGameObjects[i].SetActive(false);
				}
            }
            else
            {
                // Labels are created on first use with shared text settings, then reused.
                if (m_notificationGameObjects[i] == null)
                {
                    m_notificationGameObjects[i] = new GameObject("Notification" + i);
                    m_notificationGameObjects[i].transform.SetParent(m_sceneGameObject.transform);
                    m_notificationGameObjects[i].AddComponent<TextMesh>().anchor = TextAnchor.MiddleCenter;
                    m_notificationGameObjects[i].GetComponent<TextMesh>().alignment = TextAlignment.Center;
                    m_notificationGameObjects[i].GetComponent<TextMesh>().characterSize = 0.2f;
                    m_notificationGameObjects[i].GetComponent<TextMesh>().fontSize = 20;
                    m_notificationGameObjects[i].GetComponent<TextMesh>().fontStyle = FontStyle.Bold;
                }

                m_notificationGameObjects[i].SetActive(true);
                m_notificationGameObjects[i].GetComponent<TextMesh>().color = notification.m_color;
                m_notificationGameObjects[i].GetComponent<TextMesh>().text = notification.m_text;
                // Reparented each frame from the scene root into the notifications folder, so the
                // local position is measured from the floor offset set above.
                m_notificationGameObjects[i].transform.SetParent(m_sceneNotificationsFolder.transform);
                m_notificationGameObjects[i].transform.localPosition = notification.m_worldPosition;
            }
        }
    }
}
