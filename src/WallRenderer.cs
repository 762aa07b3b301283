/*
 * Keeps the Unity meshes for one isometric floor's walls and doors in step with the floor's
 * per-tile wall data. Each tile can carry a south-west and a south-east wall edge and a door on
 * either edge. Init sizes the per-tile object grids and the diagonal chunk meshes from the floor
 * size, and must run before any render or Destroy call. RenderWallChunks rebuilds dirty diagonals
 * (x + y) as batched meshes or, with the debug setting off, as per-tile objects. RenderWalls
 * redraws dirty tiles that cannot be batched, rebuilds every dirty tile's doors, then clears the
 * tile's dirty flag. Tiles with a passable door stay out of chunks and are drawn as separate
 * GameObjects.
 */
using Solrelix;
using GLib;
using System.Linq;
using UnityEngine;

/// <summary>
/// Owns every wall and door GameObject it creates under one "Walls" parent, tracked per tile and
/// per edge so one tile can be cleared and rebuilt without touching its neighbours.
/// </summary>
public class WallRenderer
{
	// Textures
	public static readonly string WALL_TEXTURE = "Textures/" + "walls_4096_atlas.png";
	public static readonly string WALL_PATTERN_TEXTURE = "Textures/" + "walls_patterns_atlas.png";
	public static readonly string DOOR_TEXTURE = "Textures/" + "doors_4096_atlas.png";

	/// <summary>
	/// Multiplies every wall and door vertex position, together with zoomScale; a full-height wall
	/// top at 3.5 units becomes 3.5 × 0.965 = 3.3775 × zoomScale.
	/// </summary>
	public static readonly float WALL_SCALE = 0.965f;
	/// <summary>
	/// Depth handed to CreateDoorObject for hinged doors whose definition has at most one animation
	/// frame; CreateDoorObject then subtracts a further 0.5.
	/// </summary>
	public static float WINDOW_Z_OFFSET = -0.001f;
	/// <summary>
	/// Scales the extra depth an animated hinged door gains as it opens; RenderDoor traces a worked
	/// value.
	/// </summary>
	public static float DOOR_Z_OFFSET = 0.34f;
	public static float SLIDING_DOOR_Z_OFFSET = 0.2f;

	/// <summary>
	/// Static and writable, so a change shifts the light map sample of every wall built afterwards.
	/// Each wall vertex samples the light map at its tile coordinate minus 0.5, plus this ratio
	/// times a per-vertex fraction of 0, 0.5 or 1.
	/// </summary>
	public static float sm_visibleWallRatio = 1.5f;

	/// <summary>
	/// Creates the "Walls" parent under the given scene object; every wall, door and chunk object
	/// is parented to it, so the render methods can move the whole floor by setting one local
	/// position. Both materials are loaded once here and assigned to each new object later.
	/// </summary>
	public WallRenderer(GameObject sceneObject)
	{
		m_wallsSceneGameObject = new GameObject("Walls");
		m_wallsSceneGameObject.transform.SetParent(sceneObject.transform);

		m_wallMaterial = Resources.Load("Materials/" + "walls", typeof(Material)) as Material;
		m_objectMaterial = Resources.Load("Materials/" + "objects", typeof(Material)) as Material;
	}

	/// <summary>
	/// Sizes the per-tile object grids to the floor and creates one chunk mesh per diagonal index
	/// from 1 to Size.m_x + Size.m_y - 1. Index 0 stays null, and every chunk loop starts at 1. A 3
	/// by 2 floor gets chunks 1 to 4. All later indexing relies on the dimensions captured here.
	/// </summary>
	public void Init(Floor floor, LightMap2DUnity lightMap)
	{
		m_wallObjectsSWFront = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_wallObjectsSEFront = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_wallObjectsSWBack = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_wallObjectsSEBack = new GameObject[floor.Size.m_x, floor.Size.m_y];
		
		m_doorObjectsSW = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_doorObjectsSE = new GameObject[floor.Size.m_x, floor.Size.m_y];

		m_wallChunks = new RendererObject[floor.Size.m_x + floor.Size.m_y];
		m_wallChunksDirty = new bool[floor.Size.m_x + floor.Size.m_y];

		for (int i = 1; i < floor.Size.m_x + floor.Size.m_y; i++)
		{
			m_wallChunks[i] = new RendererObject("WallChunk" + i, "Materials/walls", WALL_TEXTURE, 16, true, true, m_wallsSceneGameObject);
		}
	}

	/// <summary>
	/// Destroys each per-tile wall and door object and each chunk from index 1 upward. The grid
	/// entries are not reset, so they still hold references to the destroyed objects afterwards.
	/// </summary>
	public void Destroy(Floor floor)
	{
		for (int i = 0; i < floor.Size.m_x; i++)
		{
			for (int j = 0; j < floor.Size.m_y; j++)
			{
				if (m_wallObjectsSWFront[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_wallObjectsSWFront[i, j]);
				}

				if (m_wallObjectsSEFront[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_wallObjectsSEFront[i, j]);
				}

				if (m_wallObjectsSWBack[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_wallObjectsSWBack[i, j]);
				}

				if (m_wallObjectsSEBack[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_wallObjectsSEBack[i, j]);
				}

				if (m_doorObjectsSW[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_doorObjectsSW[i, j]);
				}

				if (m_doorObjectsSE[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_doorObjectsSE[i, j]);
				}
			}
		}

		for (int i = 1; i < floor.Size.m_x + floor.Size.m_y; i++)
		{
			m_wallChunks[i].Destroy();
		}
	}

	/// <summary>
	/// Rebuilds m_wallChunksDirty from scratch on every call. All flags are cleared, then a
	/// diagonal x + y is marked when any chunkable tile on it has dirty walls. Row 0 and column 0
	/// are never examined, matching RenderWalls. Example: a dirty chunkable tile at (3, 5) marks
	/// chunk 8.
	/// </summary>
	public void UpdateWallChunks(Floor floor)
	{
		// Dirty chunks
		for (int i = 0; i < floor.Size.m_x + floor.Size.m_y; i++)
		{
			m_wallChunksDirty[i] = false;
		}

		for (int x = 1; x < floor.Size.m_x; x++)
		{
			for (int y = 1; y < floor.Size.m_y; y++)
			{
				if (floor.m_mapPersistentData.m_tileWalls[x, y].IsDirty() && CanBeChunked(x, y, floor))
				{
					m_wallChunksDirty[x + y] = true;
				}
			}
		}
	}

	/// <summary>
	/// Places the walls root for this floor's level, recomputes which diagonals are dirty and
	/// rebuilds only those. For each dirty diagonal it grows the chunk buffers if needed and zeroes
	/// its index buffer. It destroys the per-tile wall objects of each chunkable tile on the
	/// diagonal. Then it either redraws those tiles as standalone GameObjects or appends their
	/// walls into the chunk mesh and uploads it. Because it reads the tile dirty flags that
	/// RenderWalls clears, it has to run before RenderWalls in a frame for its chunks to be
	/// rebuilt.
	/// </summary>
	public void RenderWallChunks(float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
	{
		m_wallsSceneGameObject.transform.localPosition = IsometricUtils.GetFloorOffset(floorRenderData.m_floorIndex);

		UpdateWallChunks(floor);

		for (int chunkIndex = 1; chunkIndex < floor.Size.m_x + floor.Size.m_y; chunkIndex++)
		{
			if (m_wallChunksDirty[chunkIndex] == false)
			{
				continue;
			}

			// Reserve enough space
			ReserveChunk(chunkIndex, floor);

			ClearChunk(chunkIndex);

			// Slot counter shared by all tiles of this chunk. AppendWalls returns it raised by one
			// per non-invisible wall, so it decides where the next wall lands in the buffers and
			// whether the chunk is shown.
			int doubleQuadCounter = 0;
			int chunkSize = IsometricChunkHelper.GetChunkCount(chunkIndex, floor);
			for (int i = 0; i < chunkSize; i++)
			{
				// x walks down from chunkIndex and y is chunkSize - x - 1, so every visited cell
				// lies on the line x + y = chunkSize - 1; cells past the floor's upper bounds are
				// skipped by the next two checks. Example: chunkIndex 3, chunkSize 4 and i = 1
				// give x = 2, y = 1.
				int x = chunkIndex - i;
				int y = chunkSize - (x - 0) - 1;

				if (x >= floor.Size.m_x)
				{
					continue;
				}

				if (y >= floor.Size.m_y)
				{
					continue;
				}

				// Tiles with a passable door are left to RenderWalls, so their standalone wall
				// objects survive this pass.
				if (!CanBeChunked(x, y, floor))
				{
					continue;
				}

				// Clear walls first
				ClearWalls(x, y);

				// With chunk rendering off, the chunk only serves as a list of tiles. Each tile is
				// drawn as standalone GameObjects and its dirty flag is cleared here. A
				// RenderWalls call later in the same frame therefore skips the tile and does not
				// rebuild its doors.
				if (!SettingsManager.Instance.m_debugSettings.m_renderWallsAsChunks.m_value)
				{
					RenderWall(x, y, zoomScale, floor, lightMap, floorRenderData);
					floor.m_mapPersistentData.m_tileWalls[x, y].SetDirty(false);
				}
				else
				{
					// The counter is threaded through AppendWalls so consecutive tiles fill
					// consecutive 8-vertex slots of the same chunk buffers. The tile's dirty flag
					// stays set here, so RenderWalls still rebuilds its doors.
					doubleQuadCounter = AppendWalls(m_wallChunks[chunkIndex], doubleQuadCounter, x, y, zoomScale, floor, lightMap, floorRenderData);
				}
			}

			if (SettingsManager.Instance.m_debugSettings.m_renderWallsAsChunks.m_value == false)
			{
				// Hides the batched mesh so its old content is not drawn alongside the per-tile
				// objects just created.
				m_wallChunks[chunkIndex].m_gameObject.SetActive(false);
			}
			else
			{
				// The chunk stays visible when at least one non-invisible wall was counted on its
				// diagonal. Walls skipped in BELOW mode or beside animated doors still count.
				m_wallChunks[chunkIndex].m_gameObject.SetActive(doubleQuadCounter > 0);

				m_wallChunks[chunkIndex].UpdateMesh();

				// Add z offset manually to prevent ugly seams
				Vector3 worldMin = IsometricUtils.WorldToIsometric(new Vector3(chunkIndex, chunkIndex, 0));
				// The isometric depth of world point (chunkIndex, chunkIndex, 0) is halved and
				// shifted by -0.5, giving the whole chunk a single z. The append methods place
				// vertices with WorldToIsometricFixedZ, so this transform supplies the chunk's
				// depth.
				m_wallChunks[chunkIndex].m_gameObject.transform.localPosition = new Vector3(0, 0, worldMin.z * 0.5f - 0.5f);

				// Textures are reassigned on every rebuild. In Unity, reading Renderer.material
				// gives this renderer its own material instance, so these settings apply to this
				// chunk only.
				m_wallChunks[chunkIndex].m_gameObject.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTexture(WALL_TEXTURE));
				m_wallChunks[chunkIndex].m_gameObject.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTexture(WALL_PATTERN_TEXTURE));
				m_wallChunks[chunkIndex].m_gameObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
			}
		}
	}

	/// <summary>
	/// Counts the SW and SE walls on the diagonal, invisible ones included, and grows the chunk to
	/// eight units per wall only when its capacity is smaller; capacity never shrinks. Example: 5
	/// walls need 40, so a chunk holding 32 is reserved to 40, while one holding 48 is left alone.
	/// Cells are walked exactly as in RenderWallChunks, so both agree on which tiles belong to the
	/// chunk.
	/// </summary>
	private void ReserveChunk(int row, Floor floor)
	{
		int chunkSize = IsometricChunkHelper.GetChunkCount(row, floor);

		int doubleQuadCount = 0;
		for (int i = 0; i < chunkSize; i++)
		{
			int x = row - i;
			int y = chunkSize - (x - 0) - 1;

			if (x >= floor.Size.m_x)
			{
				continue;
			}

			if (y >= floor.Size.m_y)
			{
				continue;
			}

			if (!CanBeChunked(x, y, floor))
			{
				continue;
			}

			if (floor.m_mapPersistentData.m_tileWalls[x, y].m_wallSE != null)
			{
				doubleQuadCount++;
			}

			if (floor.m_mapPersistentData.m_tileWalls[x, y].m_wallSW != null)
			{
				doubleQuadCount++;
			}
		}

		int chunkCapacity = m_wallChunks[row].m_meshData.m_capacity;
		int neededCapacity = doubleQuadCount * 8;
		if (chunkCapacity < neededCapacity)
		{
			m_wallChunks[row].Reserve(neededCapacity);
		}
	}

	/// <summary>
	/// Writes 0 to six index entries per capacity unit. Every triangle left from an earlier build
	/// then points at vertex 0 three times and collapses to nothing. Triangles written afterwards
	/// by AppendWalls overwrite only the slots they use.
	/// </summary>
	private void ClearChunk(int row)
	{
		for (int i = 0; i < m_wallChunks[row].m_meshData.m_capacity; i++)
		{
			for (int j = 0; j < 6; j++)
			{
				m_wallChunks[row].m_meshData.m_indices[i * 6 + j] = 0;
			}
		}
	}

	/// <summary>
	/// Per-tile pass over dirty tiles from (1, 1) upward, skipping the outer row and column. A
	/// non-chunkable tile has its wall objects destroyed and recreated; a chunkable tile's walls
	/// are left to RenderWallChunks. Every dirty tile has its door objects rebuilt, then its dirty
	/// flag cleared. A tile clean at this point is untouched, doors included.
	/// </summary>
	public void RenderWalls(float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
	{
		m_wallsSceneGameObject.transform.localPosition = IsometricUtils.GetFloorOffset(floorRenderData.m_floorIndex);

		// SW & SE (without outer walls)
		for (int i = 1; i < floor.Size.m_x; i++)
		{
			for (int j = 1; j < floor.Size.m_y; j++)
			{
				if (floor.m_mapPersistentData.m_tileWalls[i, j].IsDirty() == false)
				{
					continue;
				}

				if (CanBeChunked(i, j, floor) == false)
				{
					// Clear walls first
					ClearWalls(i, j);

					RenderWall(i, j, zoomScale, floor, lightMap, floorRenderData);
				}

				ClearDoors(i, j);
				RenderDoor(i, j, zoomScale, floor, lightMap, floorRenderData);

				floor.m_mapPersistentData.m_tileWalls[i, j].SetDirty(false);
			}
		}
	}

	/// <summary>
	/// A tile is chunkable unless either edge holds a door whose definition is passable; an
	/// impassable door keeps the tile batchable. Example: a passable SW door returns false even
	/// when the SE edge is empty.
	/// </summary>
	private bool CanBeChunked(int x, int y, Floor floor)
	{
		if (floor.m_mapPersistentData.m_tileWalls[x, y].m_doorSE != null && floor.m_mapPersistentData.m_tileWalls[x, y].m_doorSE.m_state.m_gameDBDoor.Entry.Passable)
		{
			return false;
		}

		if (floor.m_mapPersistentData.m_tileWalls[x, y].m_doorSW != null && floor.m_mapPersistentData.m_tileWalls[x, y].m_doorSW.m_state.m_gameDBDoor.Entry.Passable)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Writes up to two wall segments of one tile into the shared chunk buffers and returns the
	/// advanced slot counter. The counter is raised before writing, so from an incoming 0 the SE
	/// wall takes slot 1 and the SW wall slot 2. Some counted walls are not written: in BELOW mode
	/// when the neighbour on the wall's outer side is indoors, or when the edge's door has more
	/// than one animation frame. Their slot keeps the indices ClearChunk zeroed.
	/// </summary>
	private int AppendWalls(RendererObject rendererObject, int currentDoubleQuad, int i, int j, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
	{
		if (floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE != null && !floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE.Invisible)
		{
			currentDoubleQuad++;

			// Segment
			bool crossSection = IsCrossSection(i, j, floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE, floor, floorRenderData);
			// Base atlas cell of the segment; the neighbour modifiers below add 0 to 3 columns to
			// it, separately for the A and B halves.
			Vector2i wallIndex = GetWallIndexSE(floor.m_mapPersistentData.m_tileWalls[i, j], crossSection);

			// Offset
			Vector2i wallModifiersSE = GetWallModifiersSE(i, j, floor);
			// Cross-section walls use height 2 instead of 4, which moves the top vertices from 3.5
			// to 1.5 units before scaling.
			float wallHeight = crossSection ? 2 : 4;

			int wallIndexA = wallIndex.m_x + wallModifiersSE.m_x;
			int wallIndexB = wallIndex.m_x + wallModifiersSE.m_y;

			float zOffset = 0.0f;

			// In BELOW mode an SE wall is drawn only when the tile at x - 1 is outdoors,
			// and an SW wall only when y - 1 is. Only walls facing outside remain.
			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || (floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(new Vector2i(i - 1, j))))
			{
				// A door frame is baked into the chunk only when the door has at most one
				// animation frame; with more frames nothing is written for this edge.
				if (floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE == null || floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry.AnimationFrames <= 1)
				{
					AppendWallObjectSE(rendererObject, currentDoubleQuad, i, j, wallIndexA, wallIndexB, wallIndex.m_y, floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE.TextureIDPattern, floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEHSV, crossSection, zoomScale, zOffset, floor, wallHeight);
				}
			}
		}

		if (floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW != null && !floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW.Invisible)
		{
			currentDoubleQuad++;

			// Segment
			bool crossSection = IsCrossSection(i, j, floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW, floor, floorRenderData);
			Vector2i wallIndex = GetWallIndexSW(floor.m_mapPersistentData.m_tileWalls[i, j], crossSection);

			// Offset
			Vector2i wallModifiersSW = GetWallModifiersSW(i, j, floor);
			float wallHeight = crossSection ? 2 : 4;

			int wallIndexA = wallIndex.m_x + wallModifiersSW.m_x;
			int wallIndexB = wallIndex.m_x + wallModifiersSW.m_y;

			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || (floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(new Vector2i(i, j - 1))))
			{
				if (floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW == null || floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry.AnimationFrames <= 1)
				{
					AppendWallObjectSW(rendererObject, currentDoubleQuad, i, j, wallIndexA, wallIndexB, wallIndex.m_y, floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW.TextureIDPattern, floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWHSV, crossSection, zoomScale, 0, floor, wallHeight);
				}
			}
		}

		return currentDoubleQuad;
	}

	/// <summary>
	/// Creates standalone GameObjects for one tile's visible walls, SW first, then SE, and stores
	/// them in the per-tile grids where ClearWalls can find them. With an animated door on the
	/// edge, the wall is built as two separate quads, an A half and a B half. Otherwise a single
	/// eight-vertex object holds both halves, and only the Front grid is filled. Invisible walls
	/// produce nothing, and so do walls in BELOW mode whose outer neighbour is indoors.
	/// </summary>
	private void RenderWall(int i, int j, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
	{
		if (floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW != null && !floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW.Invisible)
		{
			// Segment
			bool crossSection = IsCrossSection(i, j, floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW, floor, floorRenderData);
			Vector2i wallIndex = GetWallIndexSW(floor.m_mapPersistentData.m_tileWalls[i, j], crossSection);

			// Offset
			Vector2i wallModifiersSW = GetWallModifiersSW(i, j, floor);
			float wallHeight = crossSection ? 2 : 4;

			int wallIndexA = wallIndex.m_x + wallModifiersSW.m_x;
			int wallIndexB = wallIndex.m_x + wallModifiersSW.m_y;

			// Render
			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || (floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(new Vector2i(i, j - 1))))
			{
				if (floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null && floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry.AnimationFrames > 1)
				{
					// The A-half quad built by CreateWallObjectSWBack is stored in the Front grid,
					// and the B-half built by CreateWallObjectSWFront in the Back grid; ClearWalls
					// destroys entries of both grids alike.
					m_wallObjectsSWFront[i, j] =
						CreateWallObjectSWBack(i, j,
											   wallIndexA, wallIndex.m_y,
											   floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW.TextureIDPattern,
											   floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWHSV,
											   crossSection, zoomScale, 0, floor, lightMap, wallHeight);

					m_wallObjectsSWBack[i, j] =
						CreateWallObjectSWFront(i, j,
												wallIndexB, wallIndex.m_y,
												floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW.TextureIDPattern,
												floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWHSV,
												crossSection, zoomScale, 0, floor, lightMap, wallHeight);
				}
				else
				{
					m_wallObjectsSWFront[i, j] =
						CreateWallObjectSWWhole(i, j,
												wallIndexA, wallIndexB, wallIndex.m_y,
												floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW.TextureIDPattern,
												floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWHSV,
												crossSection, zoomScale, 0, floor, lightMap, wallHeight);
				}
			}
		}

		if (floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE != null && !floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE.Invisible)
		{
			bool crossSection = IsCrossSection(i, j, floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE, floor, floorRenderData);
			Vector2i wallIndex = GetWallIndexSE(floor.m_mapPersistentData.m_tileWalls[i, j], crossSection);

			Vector2i wallModifiersSE = GetWallModifiersSE(i, j, floor);
			float wallHeight = crossSection ? 2 : 4;

			int wallIndexA = wallIndex.m_x + wallModifiersSE.m_x;
			int wallIndexB = wallIndex.m_x + wallModifiersSE.m_y;

			float zOffset = 0.0f;
			// Example: SE walls at (4, 2) and (4, 3) plus an SW wall at (4, 3) give the (4, 3) SE
			// wall zOffset -0.01, added to its base depth of -0.5 or -0.375. Reading j - 1 relies
			// on callers starting j at 1.
			if (floor.m_mapPersistentData.m_tileWalls[i, j - 1].m_wallSE != null && floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW != null)
			{
				zOffset = -0.01f;
			}

			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || (floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(new Vector2i(i - 1, j))))
			{
				// With an animated door, the SE wall is split: the A half goes to the Front grid
				// at base depth -0.5, and the B half to the Back grid at -0.375.
				if (floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null && floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry.AnimationFrames > 1)
				{
					m_wallObjectsSEFront[i, j] =
						CreateWallObjectSEFront(i, j,
												wallIndexA, wallIndex.m_y,
												floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE.TextureIDPattern,
												floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEHSV,
												crossSection, zoomScale, zOffset, floor, lightMap, wallHeight);

					m_wallObjectsSEBack[i, j] =
						CreateWallObjectSEBack(i, j,
											   wallIndexB, wallIndex.m_y,
											   floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE.TextureIDPattern,
											   floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEHSV,
											   crossSection, zoomScale, zOffset, floor, lightMap, wallHeight);
				}
				else
				{
					m_wallObjectsSEFront[i, j] =
						CreateWallObjectSEWhole(i, j,
												wallIndexA, wallIndexB, wallIndex.m_y,
												floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE.TextureIDPattern,
												floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEHSV,
												crossSection, zoomScale, zOffset, floor, lightMap, wallHeight);
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the door objects of one tile. A hinged door (SlideDirection 0) picks its atlas cell
	/// from an orientation-dependent texture plus the current animation frame. A sliding door
	/// always uses its front texture and is moved along its wall by opening progress. Created
	/// objects go into the SW and SE door grids, where ClearDoors later removes them.
	/// </summary>
	private void RenderDoor(int i, int j, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
	{
		GameDBDoor doorSW = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null ? floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry : null;
		GameDBDoor doorSE = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null ? floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry : null;

		if (floor.m_mapPersistentData.m_tileWalls[i, j] != null && doorSW != null && doorSW.SlideDirection == 0)
		{
			// In the logistics view only passable doors are shown. Because && binds tighter than
			// ||, this flag gates only the NORMAL-mode case; in BELOW mode the neighbour's outdoor
			// test alone decides.
			bool doorVisible = ViewModeController.Instance.m_currentMode != ViewModes.LOGISTICS || doorSW.Passable;
			if (doorVisible && floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || (floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(new Vector2i(i, j - 1))))
			{
				// Segment
				int textureIndex = (floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_orientation == GLib.Direction.SW ? doorSW.TextureIDBackSW : doorSW.TextureIDSW) + floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.GetAnimationFrame();
				Vector2i doorIndex = TileTextureHelper.GetDoorTextureOffsets(textureIndex);

				// Offset
				float zOffset = doorSW.AnimationFrames > 1 ? 0.15f + DOOR_Z_OFFSET * floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.GetAnimationProgress() * doorSW.OpeningZOffsetSW : WINDOW_Z_OFFSET;

				if (SettingsManager.Instance.m_viewSettings.m_transparentOpenDoors.m_value)
				{
					// Alpha is set to 1 minus opening progress on the door's own color before that
					// color reaches CreateDoorObject; progress 0.8 gives 0.2.
					floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_colorHSV.a = 1f - floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.GetAnimationProgress();
				}

				GameObject doorObject = CreateDoorObject(i, j, doorIndex.m_x, doorIndex.m_y, zOffset, zoomScale, floor, lightMap, floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_colorHSV);
				m_doorObjectsSW[i, j] = doorObject;
			}
		}

		if (floor.m_mapPersistentData.m_tileWalls[i, j] != null && doorSE != null && doorSE.SlideDirection == 0)
		{
			bool doorVisible = ViewModeController.Instance.m_currentMode != ViewModes.LOGISTICS || doorSE.Passable;
			if (doorVisible && floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || (floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(new Vector2i(i - 1, j))))
			{
				// Segment
				int textureIndex = (floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_orientation == GLib.Direction.SE ? doorSE.TextureIDBackSE : doorSE.TextureIDSE) + floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.GetAnimationFrame();
				Vector2i doorIndex = TileTextureHelper.GetDoorTextureOffsets(textureIndex);

				// Offset
				float zOffset = doorSE.AnimationFrames > 1 ? 0.15f + DOOR_Z_OFFSET * floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.GetAnimationProgress() * doorSE.OpeningZOffsetSE : WINDOW_Z_OFFSET;

				if (SettingsManager.Instance.m_viewSettings.m_transparentOpenDoors.m_value)
				{
					floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_colorHSV.a = 1f - floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.GetAnimationProgress();
				}

				GameObject doorObject = CreateDoorObject(i, j, doorIndex.m_x, doorIndex.m_y, zOffset, zoomScale, floor, lightMap, floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_colorHSV);
				m_doorObjectsSE[i, j] = doorObject;
			}
		}

		// For a sliding door the atlas cell never changes with progress; the motion comes only
		// from offsetting the quad across the tile grid.
		if (floor.m_mapPersistentData.m_tileWalls[i, j] != null && floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null && floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry.SlideDirection != 0)
		{
			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || (floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(new Vector2i(i, j - 1))))
			{
				int textureIndex = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry.TextureIDSW;
				Vector2i doorIndex = TileTextureHelper.GetDoorTextureOffsets(textureIndex);

				// Offset
				float slidingOffset = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.GetAnimationProgress() * floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry.SlideDirection;
				// Above 0.99 progress the door sits at z 0, otherwise at 0.375; CreateDoorObject
				// subtracts 0.5 from either.
				float zOffset = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.GetAnimationProgress() > 0.99f ? 0 : 0.375f;

				GameObject doorObject = CreateDoorObject(i, j, doorIndex.m_x, doorIndex.m_y, zOffset, zoomScale, floor, lightMap, floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_colorHSV, slidingOffset, 0);
				m_doorObjectsSW[i, j] = doorObject;
			}
		}

		if (floor.m_mapPersistentData.m_tileWalls[i, j] != null && floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null && floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry.SlideDirection != 0)
		{
			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || (floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(new Vector2i(i - 1, j))))
			{
				int textureIndex = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry.TextureIDSE;
				Vector2i doorIndex = TileTextureHelper.GetDoorTextureOffsets(textureIndex);

				// Offset
				float slidingOffset = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.GetAnimationProgress() * floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry.SlideDirection;
				float zOffset = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.GetAnimationProgress() > 0.99f ? 0 : 0.375f;

				// The SE door slides along y with the offset negated, so a given SlideDirection
				// moves it the opposite way in y from the way an SW door moves in x.
				GameObject doorObject = CreateDoorObject(i, j, doorIndex.m_x, doorIndex.m_y, zOffset, zoomScale, floor, lightMap, floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_colorHSV, 0, -slidingOffset);
				m_doorObjectsSE[i, j] = doorObject;
			}
		}
	}

	/// <summary>
	/// A wall is cut to cross-section height when any one condition holds. Either the logistics
	/// view is open on the current floor. Or the setting forces cross sections on a NORMAL floor.
	/// Or automatic mode is on, the wall is not AlwaysVisible and its tile is indoors. The result
	/// also picks the door frame's cross-section texture.
	/// </summary>
	private bool IsCrossSection(int i, int j, GameDBWall gameDBWall, Floor floor, FloorRenderData floorRenderData)
	{
		// for wall building, wall mining and door building/modifying
		bool openEditor = ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS && floor == Hospital.Instance.GetCurrentFloor();

		// Render walls
		bool crossSectionForced = SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_ALWAYS && floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL;

		// Render walls and ceilings
		bool crossSectionByRoofCheck = floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL && SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_AUTO && !gameDBWall.AlwaysVisible && !floor.IsOutdoors(new Vector2i(i, j));

		return openEditor || crossSectionForced || crossSectionByRoofCheck;
	}

	private Vector2i GetWallIndexSE(TileWalls tileWalls, bool crossSection)
	{
		// A door on the edge replaces the wall's texture with its frame texture, using the
		// cross-section variant when the wall is cut. Without a door, the wall's own TextureID is
		// read, so m_wallSE must be set whenever m_doorSE is null.
		int wallID = tileWalls.m_doorSE != null ? crossSection ? tileWalls.m_doorSE.m_state.m_gameDBDoor.Entry.FrameCrossSectionTextureID : tileWalls.m_doorSE.m_state.m_gameDBDoor.Entry.FrameTextureID : tileWalls.m_wallSE.TextureID;

		// Two wall IDs share each atlas row, each in an 8-column block; SE walls start 4 columns
		// into their block. ID 5 gives column 8 × 1 + 4 = 12 and row 2.
		return new Vector2i(8 * (wallID % 2) + 4, wallID / 2);
	}

	private Vector2i GetWallIndexSW(TileWalls tileWalls, bool crossSection)
	{
		int wallID = tileWalls.m_doorSW != null ? crossSection ? tileWalls.m_doorSW.m_state.m_gameDBDoor.Entry.FrameCrossSectionTextureID : tileWalls.m_doorSW.m_state.m_gameDBDoor.Entry.FrameTextureID : tileWalls.m_wallSW.TextureID;

		// SW walls start at the beginning of their block: ID 5 gives column 8, row 2, and ID 4
		// gives column 0, row 2.
		return new Vector2i(8 * (wallID % 2), wallID / 2);
	}

	/// <summary>
	/// Picks per-half column offsets for an SW wall from its neighbours; in each half the first
	/// matching case wins. Half A gets 2 from any wall at (x + 1, y), else 1 from an SE wall at (x
	/// + 1, y - 1). Half B gets 2 from an SW wall at (x - 1, y), else 3 when (x, y - 1) has an SE
	/// wall and this tile has none, else 1 when this tile has an SE wall. Example: an SW wall whose
	/// tile also has an SE wall, with no neighbours, yields (0, 1).
	/// </summary>
	private Vector2i GetWallModifiersSW(int x, int y, Floor m_floor)
	{
		int modA = 0;
		int modB = 0;

		if (m_floor.GetWallsSafe(x + 1, y).m_wallSW != null)
		{
			modA += 2;
		}
		else if (m_floor.GetWallsSafe(x + 1, y).m_wallSE != null)
		{
			modA += 2;
		}
		else if (m_floor.GetWallsSafe(x + 1, y - 1).m_wallSE != null)
		{
			modA += 1;
		}

		if (m_floor.GetWallsSafe(x - 1, y).m_wallSW != null)
		{
			modB += 2;
		}
		else if (m_floor.GetWallsSafe(x, y - 1).m_wallSE != null && m_floor.GetWallsSafe(x, y).m_wallSE == null)
		{
			modB += 3;
		}
		else if (m_floor.GetWallsSafe(x, y).m_wallSE != null)
		{
			modB += 1;
		}

		return new Vector2i(modA, modB);
	}

	/// <summary>
	/// SE counterpart. Half A gets 2 from an SE wall at (x, y - 1), else 3 when (x - 1, y) has an
	/// SW wall and this tile has none, else 1 when this tile has an SW wall. Half B gets 2 from any
	/// wall at (x, y + 1), else 1 from an SW wall at (x - 1, y + 1). Example: SE walls at (5, 3)
	/// and (5, 4) give the (5, 4) wall a half-A offset of 2.
	/// </summary>
	private Vector2i GetWallModifiersSE(int x, int y, Floor m_floor)
	{
		int modA = 0;
		int modB = 0;

		if (m_floor.GetWallsSafe(x, y - 1).m_wallSE != null)
		{
			modA += 2;
		}
		else if (m_floor.GetWallsSafe(x - 1, y).m_wallSW != null && m_floor.GetWallsSafe(x, y).m_wallSW == null)
		{
			modA += 3;
		}
		else if (m_floor.GetWallsSafe(x, y).m_wallSW != null)
		{
			modA += 1;
		}

		if (m_floor.GetWallsSafe(x, y + 1).m_wallSE != null || m_floor.GetWallsSafe(x, y + 1).m_wallSW != null)
		{
			modB += 2;
		}
		else if (m_floor.GetWallsSafe(x - 1, y + 1).m_wallSW != null)
		{
			modB += 1;
		}

		return new Vector2i(modA, modB);
	}

	/// <summary>
	/// Destroys the tile's wall objects in all four grids and nulls the entries, so calling it
	/// again on a cleared tile does nothing.
	/// </summary>
	private void ClearWalls(int x, int y)
	{
		if (m_wallObjectsSWFront[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_wallObjectsSWFront[x, y]);
			m_wallObjectsSWFront[x, y] = null;
		}

		if (m_wallObjectsSWBack[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_wallObjectsSWBack[x, y]);
			m_wallObjectsSWBack[x, y] = null;
		}

		if (m_wallObjectsSEFront[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_wallObjectsSEFront[x, y]);
			m_wallObjectsSEFront[x, y] = null;
		}

		if (m_wallObjectsSEBack[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_wallObjectsSEBack[x, y]);
			m_wallObjectsSEBack[x, y] = null;
		}
	}

	/// <summary>
	/// RenderWalls calls this before each RenderDoor, so a tile keeps at most one door object per
	/// edge.
	/// </summary>
	private void ClearDoors(int x, int y)
	{
		if (m_doorObjectsSW[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_doorObjectsSW[x, y]);
			m_doorObjectsSW[x, y] = null;
		}

		if (m_doorObjectsSE[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_doorObjectsSE[x, y]);
			m_doorObjectsSE[x, y] = null;
		}
	}
	
	/// <summary>
	/// Builds the A half of an SW wall as a standalone quad. It spans -1 to -0.5 horizontally and
	/// -0.5 to height - 0.5 vertically, scaled by WALL_SCALE and zoomScale. Vertices run top-left,
	/// top-right, bottom-left, bottom-right, and triangles (0,1,2) and (2,1,3) cover them. Its base
	/// depth is -0.375 plus zOffset, against -0.5 for the B half.
	/// </summary>
	GameObject CreateWallObjectSWBack(int x, int y, int xIndexA, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, LightMap2DUnity lightMap, float height = 4.0f)
	{
		// atlas part:
		// xIndex:		could range from 0 to (cols - 1)
		// yIndex:		could range from 0 to (rows - 1)

		GameObject newObject = GameObjectManager.CreateGameObject("WallB_" + x + "_" + y, m_wallsSceneGameObject);

		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		int[] triangles = new int[]
		{
			0, 1, 2,	// upper triange
			2, 1, 3,	// lower triangle
		};

		vertices[0] = (-Vector3.right + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[1] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[3] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;

		Vector2[] texCoord = TileTextureHelper.GetWallTextureCoordsSWBack(xIndexA, yIndex, height, crossSection);
		Vector2[] texCoordPattern = TileTextureHelper.GetWallPatternTextureCoordsSWBack(patternIndex, height);

		// Per-vertex light map fractions: left vertices take 1.0 and right vertices 0.5 of
		// sm_visibleWallRatio beyond x - 0.5. With x 10, ratio 1.5 and a floor 100 wide, u is (9.5
		// + 1.5) / 100 = 0.11 and (9.5 + 0.75) / 100 = 0.1025.
		float[] lightMapCoordMod = new float[]
		{
			1.0f, 0.5f,
			1.0f, 0.5f,
		};

		Vector2[] uv2 = new Vector2[4];
		Color[] vertexColors = new Color[4];

		// Light map UVs
		if (floor != null)
		{
			for (int i = 0; i < 4; i++)
			{
				uv2[i] = new Vector2((x - 0.5f + lightMapCoordMod[i] * sm_visibleWallRatio) / floor.Size.m_x, (1.0f * y - 0.5f) / floor.Size.m_y);
				vertexColors[i] = color;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoord;
		mesh.uv2 = uv2;
		mesh.uv3 = texCoordPattern;
		mesh.colors = vertexColors;

		newObject.AddComponent<MeshFilter>().mesh = mesh;
		newObject.AddComponent<MeshRenderer>();
		// In Unity, reading Renderer.material after this assignment gives the object its own
		// material instance, so the textures set below leave m_wallMaterial unchanged.
		newObject.GetComponent<Renderer>().material = m_wallMaterial;
		newObject.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTexture(WALL_TEXTURE));

		if (lightMap != null)
		{
			newObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}

		newObject.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTexture(WALL_PATTERN_TEXTURE));

		newObject.transform.localPosition = IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.375f + zOffset));

		return newObject;
	}

	/// <summary>
	/// Builds the B half of an SW wall: a quad from -0.5 to 0.5 with light map fractions 0.5 and
	/// 0.0 at base depth -0.5. It has the same layout as the second four vertices of
	/// CreateWallObjectSWWhole.
	/// </summary>
	GameObject CreateWallObjectSWFront(int x, int y, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, LightMap2DUnity lightMap, float height = 4.0f)
	{
		// atlas part:
		// xIndex:		could range from 0 to (cols - 1)
		// yIndex:		could range from 0 to (rows - 1)

		GameObject newObject = GameObjectManager.CreateGameObject("WallF_" + x + "_" + y, m_wallsSceneGameObject);

		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		int[] triangles = new int[]
		{
			0, 1, 2,	// upper triange
			2, 1, 3,	// lower triangle
		};

		vertices[0] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[1] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[3] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;

		Vector2[] texCoord = TileTextureHelper.GetWallTextureCoordsSWFront(xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordPattern = TileTextureHelper.GetWallPatternTextureCoordsSWFront(patternIndex, height);

		float[] lightMapCoordMod = new float[]
		{
			0.5f, 0.0f,
			0.5f, 0.0f,
		};

		Vector2[] uv2 = new Vector2[4];
		Color[] vertexColors = new Color[4];

		// Light map UVs
		if (floor != null)
		{
			for (int i = 0; i < 4; i++)
			{
				uv2[i] = new Vector2((x - 0.5f + lightMapCoordMod[i] * sm_visibleWallRatio) / floor.Size.m_x, (1.0f * y - 0.5f) / floor.Size.m_y);
				vertexColors[i] = color;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoord;
		mesh.uv2 = uv2;
		mesh.uv3 = texCoordPattern;
		mesh.colors = vertexColors;

		newObject.AddComponent<MeshFilter>().mesh = mesh;
		newObject.AddComponent<MeshRenderer>();
		newObject.GetComponent<Renderer>().material = m_wallMaterial;
		newObject.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTexture(WALL_TEXTURE));

		if (lightMap != null)
		{
			newObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}

		newObject.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTexture(WALL_PATTERN_TEXTURE));

		newObject.transform.localPosition = IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.5f + zOffset));

		return newObject;
	}

	/// <summary>
	/// Builds both halves of an SW wall as one 8-vertex mesh. Vertices 0 to 3 form the A half from
	/// -1 to -0.5, and vertices 4 to 7 the B half from -0.5 to 0.5. The whole object sits at the
	/// single depth -0.5 plus zOffset. Unity requires every UV array to match the vertex count, so
	/// the texture helpers must return 8 entries in this vertex order.
	/// </summary>
	public GameObject CreateWallObjectSWWhole(int x, int y, int xIndexA, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, LightMap2DUnity lightMap, float height = 4.0f)
	{
		// atlas part:
		// xIndex:		could range from 0 to (cols - 1)
		// yIndex:		could range from 0 to (rows - 1)

		GameObject newObject = GameObjectManager.CreateGameObject("Wall_" + x + "_" + y, m_wallsSceneGameObject);

		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[8];
		vertices[0] = (-Vector3.right + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[1] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[3] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;

		vertices[4] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[5] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[6] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[7] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;

		int[] triangles = new int[]
		{
			0, 1, 2,	// upper triange
			2, 1, 3,	// lower triangle

			4, 5, 6,
			6, 5, 7
		};

		Vector2[] texCoord = TileTextureHelper.GetWallTextureCoordsSW(xIndexA, xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordPattern = TileTextureHelper.GetWallPatternTextureCoordsSW(patternIndex, height);

		Color[] vertexColors = new Color[8];

		// Four fractions per half, matching vertex order: 1.0 and 0.5 for the A half, 0.5 and 0.0
		// for the B half.
		float[] lightMapCoordMod = new float[]
		{
			1.0f, 0.5f,
			1.0f, 0.5f,
			0.5f, 0.0f,
			0.5f, 0.0f
		};

		Vector2[] uv2 = new Vector2[8];

		// Light map UVs
		if (floor != null)
		{
			for (int i = 0; i < 8; i++)
			{
				uv2[i] = new Vector2((x - 0.5f + lightMapCoordMod[i] * sm_visibleWallRatio) / floor.Size.m_x, (1.0f * y - 0.5f) / floor.Size.m_y);
				vertexColors[i] = color;
			}
		}


		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoord;
		mesh.uv2 = uv2;
		mesh.uv3 = texCoordPattern;
		mesh.colors = vertexColors;

		newObject.AddComponent<MeshFilter>().mesh = mesh;
		newObject.AddComponent<MeshRenderer>();
		newObject.GetComponent<Renderer>().material = m_wallMaterial;
		newObject.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTexture(WALL_TEXTURE));

		if (lightMap != null)
		{
			newObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}

		newObject.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTexture(WALL_PATTERN_TEXTURE));

		newObject.transform.localPosition = IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.5f + zOffset));

		return newObject;
	}

	/// <summary>
	/// Builds the A half of an SE wall: a quad from -0.5 to 0.5 at base depth -0.5. Unlike SW
	/// walls, its light map offset runs along y: u stays at (x - 0.5) / width while v moves by 0 or
	/// 0.5 times sm_visibleWallRatio.
	/// </summary>
	GameObject CreateWallObjectSEFront(int x, int y, int xIndexA, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, LightMap2DUnity lightMap, float height = 4.0f)
	{
		// atlas part:
		// xIndex:		could range from 0 to (cols - 1)
		// yIndex:		could range from 0 to (rows - 1)

		GameObject newObject = GameObjectManager.CreateGameObject("Wall_" + x + "_" + y, m_wallsSceneGameObject);

		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		int[] triangles = new int[]
		{
			0, 1, 2,	// upper triange
			2, 1, 3,	// lower triangle
		};

		vertices[0] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[1] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[3] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;

		Vector2[] texCoord = TileTextureHelper.GetWallTextureCoordsSEFront(xIndexA, yIndex, height, crossSection);
		Vector2[] texCoordPattern = TileTextureHelper.GetWallPatternTextureCoordsSEFront(patternIndex, height);

		float[] lightMapCoordMod = new float[]
		{
			0.0f, 0.5f,
			0.0f, 0.5f
		};

		Vector2[] uv2 = new Vector2[4];
		Color[] vertexColors = new Color[4];

		// Light map UVs
		if (floor != null)
		{
			for (int i = 0; i < 4; i++)
			{
				uv2[i] = new Vector2((1.0f * x - 0.5f) / floor.Size.m_x, (y - 0.5f + lightMapCoordMod[i] * sm_visibleWallRatio) / floor.Size.m_y);
				vertexColors[i] = color;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoord;
		mesh.uv2 = uv2;
		mesh.uv3 = texCoordPattern;
		mesh.colors = vertexColors;

		newObject.AddComponent<MeshFilter>().mesh = mesh;
		newObject.AddComponent<MeshRenderer>();
		newObject.GetComponent<Renderer>().material = m_wallMaterial;
		newObject.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTexture(WALL_TEXTURE));

		if (lightMap != null)
		{
			newObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}

		newObject.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTexture(WALL_PATTERN_TEXTURE));

		newObject.transform.localPosition = IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.5f + zOffset));

		return newObject;
	}

	/// <summary>
	/// Builds the B half of an SE wall: a quad from 0.5 to 1 at base depth -0.375, with light map v
	/// fractions 0.5 and 1.0. With y 4, ratio 1.5 and depth 50, v is (3.5 + 0.75) / 50 = 0.085 and
	/// (3.5 + 1.5) / 50 = 0.1.
	/// </summary>
	GameObject CreateWallObjectSEBack(int x, int y, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, LightMap2DUnity lightMap, float height = 4.0f)
	{
		// atlas part:
		// xIndex:		could range from 0 to (cols - 1)
		// yIndex:		could range from 0 to (rows - 1)

		GameObject newObject = GameObjectManager.CreateGameObject("Wall_" + x + "_" + y, m_wallsSceneGameObject);

		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		int[] triangles = new int[]
		{
			0, 1, 2,	// upper triange
			2, 1, 3,	// lower triangle
		};

		vertices[0] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[1] = (Vector3.right + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[2] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[3] = (Vector3.right - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;

		Vector2[] texCoord = TileTextureHelper.GetWallTextureCoordsSEBack(xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordPattern = TileTextureHelper.GetWallPatternTextureCoordsSEBack(patternIndex, height);

		float[] lightMapCoordMod = new float[]
		{
			0.5f, 1.0f,
			0.5f, 1.0f
		};

		Vector2[] uv2 = new Vector2[4];
		Color[] vertexColors = new Color[4];

		// Light map UVs
		if (floor != null)
		{
			for (int i = 0; i < 4; i++)
			{
				uv2[i] = new Vector2((1.0f * x - 0.5f) / floor.Size.m_x, (y - 0.5f + lightMapCoordMod[i] * sm_visibleWallRatio) / floor.Size.m_y);
				vertexColors[i] = color;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoord;
		mesh.uv2 = uv2;
		mesh.uv3 = texCoordPattern;
		mesh.colors = vertexColors;

		newObject.AddComponent<MeshFilter>().mesh = mesh;
		newObject.AddComponent<MeshRenderer>();
		newObject.GetComponent<Renderer>().material = m_wallMaterial;
		newObject.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTexture(WALL_TEXTURE));

		if (lightMap != null)
		{
			newObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}

		newObject.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTexture(WALL_PATTERN_TEXTURE));

		newObject.transform.localPosition = IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.375f + zOffset));

		return newObject;
	}

	/// <summary>
	/// Builds both halves of an SE wall as one 8-vertex mesh at depth -0.5 plus zOffset. The A half
	/// spans -0.5 to 0.5 and the B half 0.5 to 1. Light map v fractions run 0.0 and 0.5, then 0.5
	/// and 1.0.
	/// </summary>
	public GameObject CreateWallObjectSEWhole(int x, int y, int xIndexA, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, LightMap2DUnity lightMap, float height = 4.0f)
	{
		// atlas part:
		// xIndex:		could range from 0 to (cols - 1)
		// yIndex:		could range from 0 to (rows - 1)

		GameObject newObject = GameObjectManager.CreateGameObject("Wall_" + x + "_" + y, m_wallsSceneGameObject);

		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[8];
		int[] triangles = new int[]
		{
			0, 1, 2,	// upper triange
			2, 1, 3,	// lower triangle

			4, 5, 6,	// upper triange
			6, 5, 7,	// lower triangle
		};

		vertices[0] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[1] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[3] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;

		vertices[4] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[5] = (Vector3.right + Vector3.up * (height - 0.5f)) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[6] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;
		vertices[7] = (Vector3.right - Vector3.up * 0.5f) * WallRenderer.WALL_SCALE * zoomScale;

		Vector2[] texCoord = TileTextureHelper.GetWallTextureCoordsSE(xIndexA, xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordPattern = TileTextureHelper.GetWallPatternTextureCoordsSE(patternIndex, height);

		float[] lightMapCoordMod = new float[]
		{
			0.0f, 0.5f,
			0.0f, 0.5f,
			0.5f, 1.0f,
			0.5f, 1.0f,
		};

		Vector2[] uv2 = new Vector2[8];
		Color[] vertexColors = new Color[8];

		// Light map UVs
		if (floor != null)
		{
			for (int i = 0; i < 8; i++)
			{
				uv2[i] = new Vector2((1.0f * x - 0.5f) / floor.Size.m_x, (y - 0.5f + lightMapCoordMod[i] * sm_visibleWallRatio) / floor.Size.m_y);
				vertexColors[i] = color;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoord;
		mesh.uv2 = uv2;
		mesh.uv3 = texCoordPattern;
		mesh.colors = vertexColors;

		newObject.AddComponent<MeshFilter>().mesh = mesh;
		newObject.AddComponent<MeshRenderer>();
		newObject.GetComponent<Renderer>().material = m_wallMaterial;
		newObject.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTexture(WALL_TEXTURE));

		if (lightMap != null)
		{
			newObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}

		newObject.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTexture(WALL_PATTERN_TEXTURE));

		newObject.transform.localPosition = IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.5f + zOffset));

		return newObject;
	}

	/// <summary>
	/// Chunk counterpart of CreateWallObjectSWWhole: writes the same eight vertices, UVs, light map
	/// UVs and color into the chunk buffers at slot currentQuad. Each slot owns 8 vertices and 12
	/// indices, so slot 3 fills vertices 24 to 31 and indices 36 to 47. Positions include the
	/// tile's isometric offset directly, because one transform serves every tile of the chunk.
	/// floor is read unconditionally and must be non-null.
	/// </summary>
	public void AppendWallObjectSW(RendererObject rendererObject, int currentQuad, int x, int y, int xIndexA, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, float height = 4.0f)
	{
		int vertexStart = currentQuad * 8;
		int indexStart = currentQuad * 12;

		Vector3 worldToIsometricOffset = IsometricUtils.WorldToIsometricFixedZ(new Vector3(x, y, 0));

		rendererObject.m_meshData.m_vertices[vertexStart + 0] = (worldToIsometricOffset + (-Vector3.right + Vector3.up * (height - 0.5f)) * zoomScale * WallRenderer.WALL_SCALE);
		rendererObject.m_meshData.m_vertices[vertexStart + 1] = worldToIsometricOffset + (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 2] = worldToIsometricOffset + (-Vector3.right - Vector3.up * 0.5f) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 3] = worldToIsometricOffset + (-Vector3.right * 0.5f - Vector3.up * 0.5f) * zoomScale * WallRenderer.WALL_SCALE;

		rendererObject.m_meshData.m_vertices[vertexStart + 4] = worldToIsometricOffset + (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 5] = worldToIsometricOffset + (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 6] = worldToIsometricOffset + (-Vector3.right * 0.5f - Vector3.up * 0.5f) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 7] = worldToIsometricOffset + (Vector3.right * 0.5f - Vector3.up * 0.5f) * zoomScale * WallRenderer.WALL_SCALE;

		Vector2[] texCoord = TileTextureHelper.GetWallTextureCoordsSW(xIndexA, xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordPattern = TileTextureHelper.GetWallPatternTextureCoordsSW(patternIndex, height);

		Vector2[] uv2 = new Vector2[8];

		float[] lightMapCoordMod = new float[]
		{
			1.0f, 0.5f,
			1.0f, 0.5f,
			0.5f, 0.0f,
			0.5f, 0.0f
		};

		for (int i = 0; i < 8; i++)
		{
			rendererObject.m_meshData.m_texCoords[vertexStart + i] = texCoord[i];
			rendererObject.m_meshData.m_texCoordsPattern[vertexStart + i] = texCoordPattern[i];

			uv2[i] = new Vector2((x - 0.5f + sm_visibleWallRatio * lightMapCoordMod[i]) / floor.Size.m_x, (1.0f * y - 0.5f) / floor.Size.m_y);
			rendererObject.m_meshData.m_texCoordsLightmap[vertexStart + i] = uv2[i];

			rendererObject.m_meshData.m_vertexColors[vertexStart + i] = color;
		}

		// The vertex base, not the slot number, is passed in, so the returned indices already
		// point at this slot's vertices.
		int[] indices = GetIndicesForCurrentWallSegment(vertexStart);
		for (int i = 0; i < 12; i++)
		{
			rendererObject.m_meshData.m_indices[indexStart + i] = indices[i];
		}
	}

	/// <summary>
	/// SE counterpart of AppendWallObjectSW, with the same slot layout. Its light map offset runs
	/// along y, as in CreateWallObjectSEWhole.
	/// </summary>
	public void AppendWallObjectSE(RendererObject rendererObject, int currentQuad, int x, int y, int xIndexA, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, float height = 4.0f)
	{
		int vertexStart = currentQuad * 8;
		int indexStart = currentQuad * 12;

		Vector3 worldToIsometricOffset = IsometricUtils.WorldToIsometricFixedZ(new Vector3(x, y, 0));

		rendererObject.m_meshData.m_vertices[vertexStart + 0] = (worldToIsometricOffset + (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * zoomScale * WallRenderer.WALL_SCALE);
		rendererObject.m_meshData.m_vertices[vertexStart + 1] = worldToIsometricOffset + (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 2] = worldToIsometricOffset + (-Vector3.right * 0.5f - Vector3.up * 0.5f) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 3] = worldToIsometricOffset + (Vector3.right * 0.5f - Vector3.up * 0.5f) * zoomScale * WallRenderer.WALL_SCALE;

		rendererObject.m_meshData.m_vertices[vertexStart + 4] = worldToIsometricOffset + (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 5] = worldToIsometricOffset + (Vector3.right + Vector3.up * (height - 0.5f)) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 6] = worldToIsometricOffset + (Vector3.right * 0.5f - Vector3.up * 0.5f) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 7] = worldToIsometricOffset + (Vector3.right - Vector3.up * 0.5f) * zoomScale * WallRenderer.WALL_SCALE;

		Vector2[] texCoord = TileTextureHelper.GetWallTextureCoordsSE(xIndexA, xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordPattern = TileTextureHelper.GetWallPatternTextureCoordsSE(patternIndex, height);

		Vector2[] uv2 = new Vector2[8];

		float[] lightMapCoordMod = new float[]
		{
			0.0f, 0.5f,
			0.0f, 0.5f,
			0.5f, 1.0f,
			0.5f, 1.0f,
		};

		for (int i = 0; i < 8; i++)
		{
			rendererObject.m_meshData.m_texCoords[vertexStart + i] = texCoord[i];
			rendererObject.m_meshData.m_texCoordsPattern[vertexStart + i] = texCoordPattern[i];

			uv2[i] = new Vector2((x - 0.5f) / floor.Size.m_x, (y - 0.5f + sm_visibleWallRatio * lightMapCoordMod[i]) / floor.Size.m_y);
			rendererObject.m_meshData.m_texCoordsLightmap[vertexStart + i] = uv2[i];

			rendererObject.m_meshData.m_vertexColors[vertexStart + i] = color;
		}

		int[] indices = GetIndicesForCurrentWallSegment(vertexStart);
		for (int i = 0; i < 12; i++)
		{
			rendererObject.m_meshData.m_indices[indexStart + i] = indices[i];
		}
	}

	/// <summary>
	/// Door variant for a chunk buffer, using 4 vertices and 6 indices per slot, shifted by xOffset
	/// and yOffset before the isometric conversion. Only the first four lightMapCoordMod entries
	/// are read, giving u offsets 1.0, 0.5, 1.0, 0.5 from x with no -0.5 shift. Vertex colors and
	/// pattern UVs are not written.
	/// </summary>
	public void AppendDoorObject(RendererObject rendererObject, int currentQuad, int x, int y, int xIndex, int yIndex, float zOffset, float zoomScale, Floor floor, LightMap2DUnity lightMap, float xOffset = 0.0f, float yOffset = 0.0f)
	{
		int vertexStart = currentQuad * 4;
		int indexStart = currentQuad * 6;

		Vector3 worldToIsometricOffset = IsometricUtils.WorldToIsometricFixedZ(new Vector3(x + xOffset, y + yOffset, 0));

		rendererObject.m_meshData.m_vertices[vertexStart + 0] = (worldToIsometricOffset + (-Vector3.right + Vector3.up * 3.5f) * zoomScale * WallRenderer.WALL_SCALE);
		rendererObject.m_meshData.m_vertices[vertexStart + 1] = worldToIsometricOffset + (Vector3.right + Vector3.up * 3.5f) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 2] = worldToIsometricOffset + (-Vector3.right - Vector3.up * 0.5f) * zoomScale * WallRenderer.WALL_SCALE;
		rendererObject.m_meshData.m_vertices[vertexStart + 3] = worldToIsometricOffset + (Vector3.right - Vector3.up * 0.5f) * zoomScale * WallRenderer.WALL_SCALE;

		Vector2[] texCoord = TileTextureHelper.GetDoorTextureCoords(xIndex, yIndex);

		Vector2[] uv2 = new Vector2[4];

		float[] lightMapCoordMod = new float[]
		{
			1.0f, 0.5f,
			1.0f, 0.5f,
			0.5f, 0.0f,
			0.5f, 0.0f
		};

		for (int i = 0; i < 4; i++)
		{
			rendererObject.m_meshData.m_texCoords[vertexStart + i] = texCoord[i];

			uv2[i] = new Vector2((x + lightMapCoordMod[i]) / floor.Size.m_x, 1.0f * y / floor.Size.m_y);
			rendererObject.m_meshData.m_texCoordsLightmap[vertexStart + i] = uv2[i];
		}

		int[] indices = GetIndicesForCurrentWindowSegment(vertexStart);
		for (int i = 0; i < 6; i++)
		{
			rendererObject.m_meshData.m_indices[indexStart + i] = indices[i];
		}
	}

	/// <summary>
	/// Two triangles per half, in the same winding as the standalone meshes; base 16 gives 16, 17,
	/// 18, 18, 17, 19 and 20, 21, 22, 22, 21, 23.
	/// </summary>
	private int[] GetIndicesForCurrentWallSegment(int currentQuad)
	{
		int[] indices = new int[]
		{
			currentQuad + 0,
			currentQuad + 1,
			currentQuad + 2,
			currentQuad + 2,
			currentQuad + 1,
			currentQuad + 3,

			currentQuad + 4,
			currentQuad + 5,
			currentQuad + 6,
			currentQuad + 6,
			currentQuad + 5,
			currentQuad + 7,
		};

		return indices;
	}

	/// <summary>
	/// Single-quad version; base 8 gives 8, 9, 10, 10, 9, 11.
	/// </summary>
	private int[] GetIndicesForCurrentWindowSegment(int currentQuad)
	{
		int[] indices = new int[]
		{
			currentQuad + 0,
			currentQuad + 1,
			currentQuad + 2,
			currentQuad + 2,
			currentQuad + 1,
			currentQuad + 3,
		};

		return indices;
	}
	
	/// <summary>
	/// Builds a standalone door quad, -1 to 1 wide and -0.5 to 3.5 tall before scaling, textured
	/// from the door atlas with the object material. The slide offsets are added to x and y, and
	/// the depth is zOffset - 0.5. All four vertices sample the light map at the single point (x /
	/// width, y / height). lightMap is read unconditionally here, unlike in the wall builders.
	/// </summary>
	public GameObject CreateDoorObject(int x, int y, int xIndex, int yIndex, float zOffset, float zoomScale, Floor floor, LightMap2DUnity lightMap, Color colorHSV, float xOffset = 0.0f, float yOffset = 0.0f, bool highlightDoorMarkedForDelete = false)
	{
		GameObject newObject = GameObjectManager.CreateGameObject("Door_" + x + "_" + y, m_wallsSceneGameObject);

		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		int[] triangles = new int[]
		{
			0, 1, 2,	// upper triange
			2, 1, 3		// lower triangle
		};

		vertices[0] = (-Vector3.right + Vector3.up * 3.5f) * WALL_SCALE * zoomScale;
		vertices[1] = (Vector3.right + Vector3.up * 3.5f) * WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		vertices[3] = (Vector3.right - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		Vector2[] texCoord = TileTextureHelper.GetDoorTextureCoords(xIndex, yIndex);

		Vector2[] uv2 = new Vector2[4];
		Color[] vertexColors = new Color[4];

		for (int i = 0; i < 4; i++)
		{
			uv2[i] = new Vector2(1.0f * x / floor.Size.m_x, 1.0f * y / floor.Size.m_y);

			vertexColors[i] = colorHSV;

			// A highlighted door gets white at alpha 0.9. With transparent open doors, alpha is
			// (0.25 + 0.75 × incoming alpha) times 0.25 or 0.5, depending on the
			// transparent-windows setting; otherwise the factor alone is used. Example: incoming
			// 0.2 with transparent windows off gives (0.25 + 0.15) × 0.5 = 0.2.
			if (highlightDoorMarkedForDelete)
			{
				vertexColors[i] = new Color(1.0f, 1.0f, 1.0f, 0.9f);
			}
			else if (SettingsManager.Instance.m_viewSettings.m_transparentOpenDoors.m_value)
			{
				vertexColors[i].a = (0.25f + 0.75f * colorHSV.a) * (SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value ? 0.25f : 0.5f);
			}
			else
			{
				vertexColors[i].a = SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value ? 0.25f : 0.5f;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoord;
		mesh.uv2 = uv2;
		mesh.colors = vertexColors;

		newObject.AddComponent<MeshFilter>().mesh = mesh;
		newObject.AddComponent<MeshRenderer>();
		Material material = m_objectMaterial;
		newObject.GetComponent<Renderer>().material = material;

		newObject.GetComponent<Renderer>().material.mainTexture = StreamingAssetManager.GetInstance().GetTexture(DOOR_TEXTURE);
		newObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);

		newObject.transform.localPosition = IsometricUtils.WorldToIsometric(new Vector3(x + xOffset, y + yOffset, zOffset - 0.5f));

		return newObject;
	}

	/// <summary>
	/// Parent of every object built here; RenderWalls and RenderWallChunks move it to the floor's
	/// level.
	/// </summary>
	GameObject m_wallsSceneGameObject;
	Material m_wallMaterial;
	Material m_objectMaterial;

	/// <summary>
	/// Per-tile wall objects indexed [x, y], sized in Init. A whole wall lives only in the Front
	/// grid; a wall split beside an animated door uses both the Front and Back grids.
	/// </summary>
	GameObject[,] m_wallObjectsSWFront;
	GameObject[,] m_wallObjectsSEFront;

	GameObject[,] m_wallObjectsSWBack;
	GameObject[,] m_wallObjectsSEBack;

	/// <summary>
	/// At most one door object per tile edge, replaced by RenderDoor after ClearDoors.
	/// </summary>
	GameObject[,] m_doorObjectsSW;
	GameObject[,] m_doorObjectsSE;

	/// <summary>
	/// Indexed by diagonal x + y; entry 0 stays null.
	/// </summary>
	RendererObject[] m_wallChunks;
	/// <summary>
	/// Same indexing as m_wallChunks, rebuilt on each RenderWallChunks call by UpdateWallChunks.
	/// </summary>
	bool[] m_wallChunksDirty;

	public const float WALL_Z_OFFSET = 0;
}
