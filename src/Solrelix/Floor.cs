/*
 * Represents one storey of the building as a set of parallel grids sized m_size: persistent tiles,
 * walls and foundations, the objects standing on each tile, the room covering each tile, and
 * derived arrays for textures, movement costs and reachability. Editing calls for walls, rooms,
 * objects, composite objects and prefab instances write into these grids and then rerun the
 * matching derivations, such as ValidateObjectsInARoom, ValidateRooms, UpdateStaticNavigationData
 * and the texture passes, so derived data and placement validity follow each change. The
 * constructor allocates everything through CreateEmpty; Load then swaps in saved persistent data
 * and rebuilds entities and derived data in a fixed order. Every tick Update advances the
 * navigation grid, the doors, a rotating quarter of the tiles, the moving objects and finally the
 * rooms. Reachability comes from iterative flood fills over byte grids, which feed room validity
 * and the per-tile elevator bitmasks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GLib;


namespace Solrelix
{
    //**************************************************************************
    // FloorInfo
    //**************************************************************************

    public class Floor : NavigationInfoProvider
    {
        /// <summary>
        /// Grid dimensions; every per-tile array of this class is allocated from this value in
        /// CreateEmpty, and the Size setter only replaces the value, so the arrays keep the size
        /// they were created with.
        /// </summary>
        public Vector2i m_size;
        /// <summary>
        /// Saved map state holding tiles, walls, foundations and the logistics access-rights layer;
        /// Load replaces the reference wholesale rather than copying into the existing object.
        /// </summary>
        public MapPersistentData m_mapPersistentData;
        /// <summary>
        /// One TileObjects holder per tile, created in CreateEmpty; each holds a center slot, an
        /// attachment slot hanging off the center object, and four edge slots named by direction,
        /// which AddObject, LoadEntities and the removal methods fill and clear.
        /// </summary>
        public TileObjects[,] m_tileObjects;
        /// <summary>
        /// Objects whose saved state marks them as moving; they live outside the tile slots and
        /// UpdateEntities updates them every tick with the unscaled deltaTime.
        /// </summary>
        public List<TileObject> m_movingObjects;
        /// <summary>
        /// Composite objects registered by AddCompositeObject and LoadEntities; their parts also
        /// sit in ordinary tile slots and point back through m_compositeParent, which Validate
        /// checks for consistency.
        /// </summary>
        public List<CompositeObject> m_compositeObjects;
        public List<PrefabInstance> m_prefabInstances;
        public List<Room> m_rooms;
        /// <summary>
        /// Per-tile room lookup kept in step with m_rooms by MarkTiles; null means the tile belongs
        /// to no room. Texture, access-rights, placement and flood-fill code read it directly.
        /// </summary>
        public Room[,] m_roomTiles;
        /// <summary>
        /// Access rights each tile inherits from its room, rebuilt in UpdateStaticNavigationData
        /// and read by IsAccessible and GetMovementCost together with the logistics layer's own
        /// per-tile rights.
        /// </summary>
        public AccessRights[,] m_roomAccessRights;
        public Grid m_grid;
        /// <summary>
        /// Final floor texture index per tile, produced by ComputeTileTextures as the floor type's
        /// base ID plus a neighbour mask and the tile's variation.
        /// </summary>
        public int[,] m_tileTextures;
        /// <summary>
        /// Room overlay texture per tile from ComputeRoomTextures; 0 for outdoor tiles that belong
        /// to no room.
        /// </summary>
        public int[,] m_tileRoomTextures;
        /// <summary>
        /// Static per-tile walking cost from UpdateStaticMovementCost, the base that both
        /// GetMovementCost overloads and the four look-ahead arrays add to.
        /// </summary>
        private float[,] m_movementCost;
        /// <summary>
        /// Look-ahead costs stored as bytes: the static cost plus a penalty for a wall or blocking
        /// object up to two tiles away along one axis, filled by UpdateStaticLookAheadMovementCost
        /// and chosen by direction in GetMovementCost.
        /// </summary>
        public byte[,] m_movementCostLookAheadSW;
        public byte[,] m_movementCostLookAheadSE;
        public byte[,] m_movementCostLookAheadNE;
        public byte[,] m_movementCostLookAheadNW;
        /// <summary>
        /// Staff reachability grid written by ValidateAccessibility and read by IsAccessible(Room,
        /// false); after the fill, cells still holding Hospital.FLOOR_FOUNDATIONS count as
        /// unreachable.
        /// </summary>
        public byte[,] m_accessibility;
        /// <summary>
        /// Patient counterpart of m_accessibility, flooded with PATIENT rights and read by
        /// IsAccessible(Room, true).
        /// </summary>
        public byte[,] m_accessibilityPatients;
        /// <summary>
        /// Bitmask per tile: bit k is set when the tile is reachable from the k-th elevator found
        /// by UpdateElevatorAccessibility; IsOnConnectedArea and GetClosestElevator read it.
        /// </summary>
        public int[,] m_elevatorAccessibility;
        /// <summary>
        /// Scratch grid reused for each elevator's flood fill, so its content only has meaning
        /// while UpdateElevatorAccessibility is running.
        /// </summary>
        public byte[,] m_elevatorAccessibilityWorkData;
        /// <summary>
        /// Placement previews; ClearPreviewObjects empties this list and clears the door preview's
        /// type.
        /// </summary>
        public List<TileObjectPreview> m_previewObjects;
        public DoorPreview m_previewDoor;
        public int m_floorIndex;
        /// <summary>
        /// Set true by DirtyAllObjects and DirtyAllRooms; nothing in this class clears it.
        /// </summary>
        public bool m_objectsDirty;
        /// <summary>
        /// Tick counter advanced by UpdateEntities; its value modulo SCATTERED_UPDATE_FRAMES picks
        /// which diagonal band of tiles updates on a given tick.
        /// </summary>
        private int m_frame;
        /// <summary>
        /// Tile objects update once every four ticks, so the elapsed time they receive is
        /// multiplied by this value to cover the ticks they skip.
        /// </summary>
        private const int SCATTERED_UPDATE_FRAMES = 4;
        /// <summary>
        /// Factor applied when rain cleans outdoor ground-floor tiles in UpdateEntities.
        /// </summary>
        private const float RAIN_CLEANING_POWER = 0.5f;
        private const int CONNECTED_OBJECT_RANGE = 3;
        /// <summary>
        /// Center objects tagged "marker_spawn" on this floor, refreshed by FindSpawners.
        /// </summary>
        public List<TileObject> m_spawners;
        /// <summary>
        /// Marker values of the flood fills: a seed cell still has to spread, a YES cell has been
        /// reached and processed, a NO cell has not been reached. Each fill method declares local
        /// byte constants with the same values.
        /// </summary>
        public const int FLOODFILL_SEED = 1;
        public const int FLOODFILL_YES = 0;
        public const int FLOODFILL_NO = 2;
        /// <summary>
        /// Elevators on this floor in the order found by UpdateElevatorAccessibility; a list index
        /// doubles as the elevator's bit in m_elevatorAccessibility, so GetClosestElevator must
        /// walk this same list. It stays null until UpdateElevatorAccessibility runs.
        /// </summary>
        private List<TileObject> m_elevators;

        /// <summary>
        /// Reusable buffer returned by GetCharacters; each call clears and refills it, so a caller
        /// holding the list sees its content change on the next call.
        /// </summary>
        public readonly List<Entity> m_characters = new List<Entity>();
        public readonly int[,] m_accessDirections = new int[96, 96];
        public readonly byte[,] m_accessConnections = new byte[96, 96];

        /// <summary>
        /// Shared placeholder returned by GetWallsSafe for coordinates outside the map; being
        /// static it is one instance for every floor, so callers should only read from it.
        /// </summary>
        private static TileWalls sm_emptyTileWalls = new TileWalls();

        //-----------------------------------------------------------------------------
        // Constructors
        //-----------------------------------------------------------------------------
        public Floor(Vector2i size, int index)
        {
            // m_size has to be set before CreateEmpty, which sizes every array from it;
            // MapPersistentData is built with the same size so its tile, wall and foundation
            // arrays line up with the local grids.
            m_size = size;
            m_floorIndex = index;
            m_mapPersistentData = new MapPersistentData(size);
            CreateEmpty();
        }

        //-----------------------------------------------------------------------------
        // Properties
        //-----------------------------------------------------------------------------
        public Vector2i Size
        {
            // The setter only replaces the stored size; no array is reallocated.
            get { return m_size; }
            set { m_size = value; }
        }

        //-----------------------------------------------------------------------------
        // Map building
        //-----------------------------------------------------------------------------
        public void CreateNew()
        {
            // Builds derived data for a fresh floor: textures first, then every wall and object is
            // marked dirty, then static movement costs and room access rights are computed.
            // m_rooms is empty at this point, so room textures come only from the indoor/outdoor
            // test.
            ComputeTileTextures();
            ComputeRoomTextures();

            DirtyAllWalls();
            DirtyAllObjects();

            UpdateStaticNavigationData();
        }

        //-----------------------------------------------------------------------------
        // CreateOnTopOf
        //-----------------------------------------------------------------------------
        public void CreateOnTopOf(Floor floor, bool tiles = true, bool walls = true)
        {
            // Copy Foundations
            var foundationNone = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
            // Builds this floor from the one below. Foundations are copied so IsOutdoors answers
            // the same on both floors; every tile is then reset to the NONE floor type, and only
            // tiles that are indoors below receive a floor. Walls are rebuilt in one pass over
            // interior tiles, because the wall tests read neighbours at i-1 and j-1.
            var foundationConstruction = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONSTRUCTION");

            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    // Straight copy of the foundation values, border included, before any floor
                    // type is chosen.
                    m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] = floor.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j];
                }
            }

            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    // Resetting every tile first leaves the tiles above outdoor ground as NONE,
                    // which IsInMidair reports as midair on upper floors and which
                    // FloodFillAllowDoors refuses to enter.
                    m_mapPersistentData.m_tiles[i, j].FloorType = foundationNone;
                }
            }

            // Copy walls
            for (var i = 1; i < m_size.m_x - 1; i++)
            {
                // The loop starts at 1 and stops before the last row and column so the i-1 and j-1
                // lookups below stay inside the arrays.
                for (var j = 1; j < m_size.m_y - 1; j++)
                {
                    // Outdoor tile below. m_wallSE of [i,j] is the edge shared with [i-1,j] and
                    // m_wallSW the edge with [i,j-1] (see IsAccessibleIgnoreDoors), so a wall is
                    // copied only where that neighbour is indoors, which keeps the building's
                    // outer shell on this tile's side of the edge.
                    if (floor.IsOutdoors(new Vector2i(i, j)))
                    {
                        if (walls)
                        {
                            if (!floor.IsOutdoors(new Vector2i(i - 1, j)))
                            {
                                m_mapPersistentData.m_tileWalls[i, j].m_wallSE = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE;
                                m_mapPersistentData.m_tileWalls[i, j].WallColorSE = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSE;
                                m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEOpposite = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEOpposite;

                                // Only doors whose database entry is not Passable are recreated;
                                // each is a new Door on this floor index, owned by this floor's
                                // wall holder, taking the lower door's type, orientation and
                                // color. Passable doors are not carried up.
                                if (floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null && !floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry.Passable)
                                {
                                    m_mapPersistentData.m_tileWalls[i, j].m_doorSE = new Door(
                                        floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry,
                                        new Vector2i(i, j),
                                        floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_orientation,
                                        m_floorIndex,
                                        m_mapPersistentData.m_tileWalls[i, j]);

                                    m_mapPersistentData.m_tileWalls[i, j].m_doorSE.Color = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.Color;
                                }
                            }

                            if (!floor.IsOutdoors(new Vector2i(i, j - 1)))
                            {
                                m_mapPersistentData.m_tileWalls[i, j].m_wallSW = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW;
                                m_mapPersistentData.m_tileWalls[i, j].WallColorSW = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSW;
                                m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWOpposite = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWOpposite;

                                if (floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null && !floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry.Passable)
                                {
                                    m_mapPersistentData.m_tileWalls[i, j].m_doorSW = new Door(
                                        floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry,
                                        new Vector2i(i, j),
                                        floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_orientation,
                                        m_floorIndex,
                                        m_mapPersistentData.m_tileWalls[i, j]);

                                    m_mapPersistentData.m_tileWalls[i, j].m_doorSW.Color = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.Color;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Indoor tile below: floor type and color are copied when tiles is true;
                        // otherwise the tile gets the construction floor type.
                        if (tiles)
                        {
                            m_mapPersistentData.m_tiles[i, j].FloorType = floor.m_mapPersistentData.m_tiles[i, j].FloorType;
                            m_mapPersistentData.m_tiles[i, j].Color = floor.m_mapPersistentData.m_tiles[i, j].Color;
                        }
                        else
                        {
                            m_mapPersistentData.m_tiles[i, j].FloorType = foundationConstruction;
                        }
                        // Both edges of an indoor tile keep their walls and colors, but an
                        // impassable door is recreated only on an edge whose neighbour below is
                        // outdoors, that is on the building's outer edge; doors between two indoor
                        // tiles are not copied.
                        if (walls)
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_wallSE = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSE;
                            m_mapPersistentData.m_tileWalls[i, j].WallColorSE = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSE;
                            m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEOpposite = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEOpposite;

                        }
                        if (walls)
                        {
                            if (floor.IsOutdoors(new Vector2i(i - 1, j)))
                            {
                                if (floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null && !floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry.Passable)
                                {
                                    m_mapPersistentData.m_tileWalls[i, j].m_doorSE = new Door(
                                        floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry,
                                        new Vector2i(i, j),
                                        floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_orientation,
                                        m_floorIndex,
                                        m_mapPersistentData.m_tileWalls[i, j]);

                                    m_mapPersistentData.m_tileWalls[i, j].m_doorSE.Color = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.Color;
                                }
                            }
                        }
                        if (walls)
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_wallSW = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW;
                            m_mapPersistentData.m_tileWalls[i, j].WallColorSW = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSW;
                            m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWOpposite = floor.m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWOpposite;
                        }
                        if (walls)
                        {
                            if (floor.IsOutdoors(new Vector2i(i, j - 1)))
                            {
                                if (floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null && !floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry.Passable)
                                {
                                    m_mapPersistentData.m_tileWalls[i, j].m_doorSW = new Door(
                                        floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry,
                                        new Vector2i(i, j),
                                        floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_orientation,
                                        m_floorIndex,
                                        m_mapPersistentData.m_tileWalls[i, j]);

                                    m_mapPersistentData.m_tileWalls[i, j].m_doorSW.Color = floor.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.Color;

                                }
                            }
                        }
                    }
                }
            }

            // Walls are marked dirty and both texture passes rerun because tiles and walls were
            // written directly without marking anything dirty.
            DirtyAllWalls();

            ComputeTileTextures();
            ComputeRoomTextures();
        }

        /// <summary>
        /// For each prefab instance on the given floor tagged "elevators_prefab", instantiates the
        /// dev prefab variant matching its orientation at the same position on this floor and
        /// registers it. An orientation other than the four diagonals leaves prefab null and the
        /// instance is skipped.
        /// </summary>
        public void CopyElevatorPrefabs(Floor floor)
        {
            foreach (PrefabInstance prefabInstance in floor.m_prefabInstances)
            {
                GameDBPrefabObject prefabObject = prefabInstance.m_persistentData.m_prefabObject != null ? prefabInstance.m_persistentData.m_prefabObject.Entry : null;
                if (prefabObject != null && prefabObject.HasTag("elevators_prefab"))
                {
                    Prefab prefab = null;
                    switch (prefabInstance.m_persistentData.m_orientation)
                    {
                        case Direction.NE:
                            prefab = PrefabManager.sm_instance.m_devPrefabs[prefabObject.PrefabNE];
                            break;
                        case Direction.SW:
                            prefab = PrefabManager.sm_instance.m_devPrefabs[prefabObject.PrefabSW];
                            break;
                        case Direction.SE:
                            prefab = PrefabManager.sm_instance.m_devPrefabs[prefabObject.PrefabSE];
                            break;
                        case Direction.NW:
                            prefab = PrefabManager.sm_instance.m_devPrefabs[prefabObject.PrefabNW];
                            break;
                    }
                    if (prefab != null)
                    {
                        var newPrefabInstance = prefab.Instantiate(
                            this,
                            prefabInstance.m_persistentData.m_position,
                            prefabInstance.m_persistentData.m_orientation,
                            null,
                            prefabInstance.m_persistentData.m_prefabObject.Entry,
                            prefabInstance.m_persistentData.m_prefabObject.Entry.GetLayers(),
                            true);

                        AddPrefabInstance(newPrefabInstance);
                    }
                }
            }
        }

        //-----------------------------------------------------------------------------
        // CreateRoofOnTopOf
        //-----------------------------------------------------------------------------
        public void CreateRoofOnTopOf(Floor floor)
        {
            // Copy Foundations
            var foundationRoof = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_ROOF");
            // Turns this floor into a roof over the given one: foundations are copied, tiles
            // indoors below become roof floor and all others NONE. Every tile's floor type is
            // overwritten, unlike UpdateRoofOnTopOf.
            var foundationNone = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");

            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] = floor.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j];
                    if (!floor.IsOutdoors(new Vector2i(i, j)))
                    {
                        m_mapPersistentData.m_tiles[i, j].FloorType = foundationRoof;
                    }
                    else
                    {
                        m_mapPersistentData.m_tiles[i, j].FloorType = foundationNone;
                    }                    
                }
            }
            
            DirtyAllWalls();

            ComputeTileTextures();
            ComputeRoomTextures();
        }

        /// <summary>
        /// Incremental roof refresh: border tiles are forced to NONE on every call, and other tiles
        /// are retyped only where this floor's foundation value differs from the floor below. Tiles
        /// whose foundation already matches keep whatever floor type they hold.
        /// </summary>
        public void UpdateRoofOnTopOf(Floor floor)
            {
                // Copy Foundations
                var foundationRoof = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_ROOF");
                var foundationNone = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");

                for (var i = 0; i < m_size.m_x; i++)
                {
                    for (var j = 0; j < m_size.m_y; j++)
                    {
                        if (i == 0 || j == 0 || i == m_size.m_x - 1 || j == m_size.m_y - 1)
                        {
                            m_mapPersistentData.m_tiles[i, j].FloorType = foundationNone;
                        }

                        // The foundation is copied after the comparison, so a second call with an
                        // unchanged lower floor finds no differences and retypes only the border.
                        if (m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] != floor.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j])
                        {
                            m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] = floor.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j];
                            if (!floor.IsOutdoors(new Vector2i(i, j)))
                            {
                                m_mapPersistentData.m_tiles[i, j].FloorType = foundationRoof;
                            }
                            else
                            {
                                m_mapPersistentData.m_tiles[i, j].FloorType = foundationNone;
                            }
                        }
                    }
                }

                DirtyAllWalls();

                ComputeTileTextures();
                ComputeRoomTextures();
            }

        //-----------------------------------------------------------------------------
        // Load
        //-----------------------------------------------------------------------------
        public void Load(MapPersistentData persistentData, EntityListSave entityList)
        {
            // Order matters: the persistent data must be in place before anything reads tiles or
            // walls; LoadEntities fills the tile slots and, through MarkTiles, m_roomTiles, so
            // ComputeRoomTextures and UpdateStaticNavigationData, which read both, run after it.
            // Tile textures depend only on the tiles and can run earlier.
            m_mapPersistentData = persistentData;
            DirtyAllWalls();
            DirtyAllObjects();
            ComputeTileTextures();
            LoadEntities(entityList);
            ComputeRoomTextures();
            UpdateStaticNavigationData();
            UpdateRoomLights();
        }

        //-----------------------------------------------------------------------------
        // CreateEmpty
        //-----------------------------------------------------------------------------
        void CreateEmpty()
        {
            // Allocates every per-floor grid and list at m_size. Tile, wall and foundation arrays
            // are not created here; they belong to m_mapPersistentData.
            m_grid = new Grid(m_size);

            m_tileTextures = new int[m_size.m_x, m_size.m_y];
            m_tileRoomTextures = new int[m_size.m_x, m_size.m_y];

            m_tileObjects = new TileObjects[m_size.m_x, m_size.m_y];
            m_movingObjects = new List<TileObject>();
            m_compositeObjects = new List<CompositeObject>();
            m_prefabInstances = new List<PrefabInstance>();
            m_rooms = new List<Room>();
            m_roomTiles = new Room[m_size.m_x, m_size.m_y];

            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    m_tileObjects[i, j] = new TileObjects(new Vector2i(i, j));
                    // Every holder starts dirty so the first pass that looks for dirty holders
                    // processes all of them.
                    m_tileObjects[i, j].SetDirty(true);
                }
            }

            m_previewObjects = new List<TileObjectPreview>();
            m_previewDoor = new DoorPreview();

            m_movementCost = new float[m_size.m_x, m_size.m_y];

            m_movementCostLookAheadNE = new byte[m_size.m_x, m_size.m_y];
            m_movementCostLookAheadNW = new byte[m_size.m_x, m_size.m_y];
            m_movementCostLookAheadSE = new byte[m_size.m_x, m_size.m_y];
            m_movementCostLookAheadSW = new byte[m_size.m_x, m_size.m_y];

            m_roomAccessRights = new AccessRights[m_size.m_x, m_size.m_y];

            m_accessibility = new byte[m_size.m_x, m_size.m_y];
            m_accessibilityPatients = new byte[m_size.m_x, m_size.m_y];

            m_elevatorAccessibility = new int[m_size.m_x, m_size.m_y];
            m_elevatorAccessibilityWorkData = new byte[m_size.m_x, m_size.m_y];

            m_spawners = new List<TileObject>();
        }

        /// <summary>
        /// Filters the hospital-wide character list to those whose WalkComponent reports this
        /// floor. Every character needs a WalkComponent, since the component is used without a null
        /// check.
        /// </summary>
        public List<Entity> GetCharacters()
        {
            m_characters.Clear();
            foreach (var character in Hospital.Instance.m_characters)
            {
                var walkComponent = character.GetComponent<WalkComponent>();
                if (walkComponent.Floor == this)
                {
                    m_characters.Add(character);
                }
            }
            return m_characters;
        }

        /// <summary>
        /// Registers a character with the hospital list, the navigation grid when it has a
        /// GridComponent, the active department when it is an employee, its behavior and the
        /// portrait UI, then revalidates rooms because staff presence affects their validity. A
        /// duplicate is logged and not added to the list again, but the remaining steps still run
        /// for it.
        /// </summary>
        public void AddCharacter(Entity character)
        {
            if (Hospital.Instance.m_characters.Contains(character))
            {
                Debug.LogError("Double-added " + character.Name);
            }
            else
            {
                Hospital.Instance.m_characters.Add(character);
            }
            
            if (character.GetComponent<GridComponent>() != null)
            {
                m_grid.AddGridObject(character.GetComponent<GridComponent>());
            }

            var employeeComponent = character.GetComponent<EmployeeComponent>();
            if (employeeComponent != null)
            {
                Hospital.Instance.m_activeDepartment.GetEntity().AddCharacter(character);
            }

            character.GetComponent<Behavior>().AddToHospital();
            
            PortraitManager.Instance.CreatePortraitSlot(character);

            ValidateRooms();
        }

        //-----------------------------------------------------------------------------
        // Update
        //-----------------------------------------------------------------------------
        public void Update(int updateCount, float deltaTime)
        {
            // Navigation grid first, then doors and tile objects, then rooms, so room logic sees
            // the object state of this tick.
            m_grid.Update();
            UpdateEntities(updateCount, deltaTime);
            foreach (var room in m_rooms)
            {
                room.Update(updateCount, deltaTime);
            }
        }

        /// <summary>
        /// Doors update on every tick. Tile objects update in diagonal bands, one band in four per
        /// tick, plus any holder that asks for an update; ground-floor outdoor tiles are also
        /// cleaned by rain on the ticks they update. Moving objects run last.
        /// </summary>
        private void UpdateEntities(int updateCount, float deltaTime)
        {
            ++m_frame;
            for (int i = 0; i < m_size.m_x; ++i)
            {
                for (int j = 0; j < m_size.m_y; ++j)
                {
                    if (m_mapPersistentData.m_tileWalls[i, j] != null)
                    {
                        if (m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null)
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_doorSE.Update(m_mapPersistentData.m_tileWalls[i, j], updateCount, deltaTime);
                        }

                        if (m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null)
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_doorSW.Update(m_mapPersistentData.m_tileWalls[i, j], updateCount, deltaTime);
                        }
                    }

                    // A tile runs when (i + j) % 4 equals m_frame % 4. Example: with m_frame at 6,
                    // tiles whose i + j is 2, 6, 10 and so on update this tick, and each tile
                    // comes round again four ticks later.
                    if ((i + j) % SCATTERED_UPDATE_FRAMES == m_frame % SCATTERED_UPDATE_FRAMES ||
                        m_tileObjects[i, j].RequiresUpdate())
                    {
                        // Four times deltaTime covers the three ticks a tile normally skips.
                        m_tileObjects[i, j].UpdateAllObjects(updateCount, deltaTime * SCATTERED_UPDATE_FRAMES);

                        // Rain cleaning needs the ground floor, running game time, rain opacity
                        // above 0.5 and an outdoor tile. Example: multiplier 1 and deltaTime 0.02
                        // remove 1 × 0.02 × 4 × 0.5 = 0.04 dirt per update.
                        if (m_floorIndex == 0)
                        {
                            if (GameTimeController.Instance.TimeMultiplier > 0)
                            {
                                if (DayTime.Instance != null && DayTime.Instance.GetRainOpacity() > 0.5f)
                                {
                                    if (IsOutdoors(new Vector2i(i, j)))
                                    {
                                        m_mapPersistentData.m_tiles[i, j].m_dirtLevel -=
                                            GameTimeController.Instance.TimeMultiplier * deltaTime * SCATTERED_UPDATE_FRAMES * RAIN_CLEANING_POWER;
                                        m_mapPersistentData.m_tiles[i, j].SetDirty(true);
                                    }
                                }
                            }
                        }
                        
                    }
                }
            }

            // Moving objects are not banded and receive the unscaled deltaTime.
            foreach (var movingObject in m_movingObjects)
            {
                movingObject.Update(updateCount, deltaTime);
            }
        }

        /// <summary>
        /// Calls OnDayStart on every employee in the hospital list and counts characters with
        /// BehaviorPedestrian. When there are none and this is the ground floor, five pedestrians
        /// are created at tile (0, 2) and registered through AddCharacter.
        /// </summary>
        public void OnDayStart()
        {
            int patientCount = 0;
            foreach (var character in Hospital.Instance.m_characters)
            {
                var employeeComponent = character.GetComponent<EmployeeComponent>();
                if (employeeComponent != null)
                {
                    employeeComponent.OnDayStart();
                }
                if (character.GetComponent<BehaviorPedestrian>() != null)
                {
                    ++patientCount;
                }
            }
            if (patientCount == 0 && m_floorIndex == 0)
            {
                for (int x = 0; x < 5; x++)
                {
                    AddCharacter(LopitalEntityFactory.CreateCharacterPedestrian(this, new Vector2i(0,2))); // Give them something to do
                }
            }
        }

        //-----------------------------------------------------------------------------
        // Query
        //-----------------------------------------------------------------------------
        public void DirtyAllWalls()
        {
            // Each wall holder is null-checked before marking; DirtyAllTiles and DirtyAllObjects
            // index their arrays without such a check.
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    if (m_mapPersistentData.m_tileWalls[i, j] != null)
                    {
                        m_mapPersistentData.m_tileWalls[i, j].SetDirty(true);
                    }
                }
            }
        }

        /// <summary>
        /// Marks every tile holder and every moving object dirty and raises m_objectsDirty.
        /// </summary>
        public void DirtyAllObjects()
        {
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    m_tileObjects[i, j].SetDirty(true);
                }
            }

            foreach (var movingObject in m_movingObjects)
            {
                movingObject.SetDirty(true);
            }

            m_objectsDirty = true;
        }

        public void DirtyAllRooms()
        {
            foreach (var room in m_rooms)
            {
                room.SetDirty(true);
            }

            m_objectsDirty = true;
        }

        /// <summary>
        /// Marks every persistent tile dirty; unlike DirtyTileSafe it covers row 0 and column 0.
        /// </summary>
        public void DirtyAllTiles()
        {
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    m_mapPersistentData.m_tiles[i, j].SetDirty(true);
                }
            }
        }

        /// <summary>
        /// No bounds check: a position outside m_size throws IndexOutOfRangeException. The same
        /// holds for SetTile.
        /// </summary>
        public Tile GetTile(Vector2i position)
        {
            return m_mapPersistentData.m_tiles[position.m_x, position.m_y];
        }

        /// <summary>
        /// Writes type and color only; nothing is marked dirty and no texture is recomputed, so
        /// ComputeTileTextures has to run afterwards for m_tileTextures to reflect the change.
        /// </summary>
        public void SetTile(Vector2i position, GameDBFloorType type, Color color)
        {
            m_mapPersistentData.m_tiles[position.m_x, position.m_y].FloorType = type;
            m_mapPersistentData.m_tiles[position.m_x, position.m_y].Color = color;
        }

        /// <summary>
        /// Toggle driven by tile [0,0]: when it holds no dirt, every tile gets a random level from
        /// 150 to 199 (Unity's integer Random.Range excludes the maximum); otherwise every tile is
        /// cleaned to 0.
        /// </summary>
        public void ClearDirtFromTiles()
        {
            bool clean = m_mapPersistentData.m_tiles[0, 0].m_dirtLevel == 0;
            for (int i = 0; i < m_size.m_x; i++)
            {
                for (int j = 0; j < m_size.m_y; j++)
                {
                    m_mapPersistentData.m_tiles[i, j].m_dirtLevel = clean ? UnityEngine.Random.Range(150, 200) : 0;
                    if (m_mapPersistentData.m_tiles[i, j].m_dirtLevel > 0)
                    {
                        // Range(0, 100) yields 0..99 and only 91..99 pass the test, so about 9 in
                        // 100 dirty tiles get blood; clean tiles keep their old dirt type.
                        m_mapPersistentData.m_tiles[i, j].m_dirtType = UnityEngine.Random.Range(0, 100) > 90 ? DirtType.BLOOD : DirtType.DIRT;
                    }
                    
                    m_mapPersistentData.m_tiles[i, j].SetDirty(true);
                }
            }
        }

        /// <summary>
        /// A null type deletes the SW wall, the edge shared with [x, y-1]. Deletion happens only
        /// when y &gt; 0 and the wall-mounted objects on both faces (this tile's SW slot, the
        /// neighbour's NE slot) pass CanDeleteWallObject; then those objects leave their department
        /// and slot, their area is revalidated, and wall and door are cleared. Otherwise nothing
        /// changes apart from the dirty mark.
        /// </summary>
        public void SetWallSW(Vector2i position, GameDBWall type, Color color)
        {
            if (type == null)
            {
                if (position.m_y > 0 
                    && CanDeleteWallObject(m_tileObjects[position.m_x, position.m_y].m_ObjectSW) 
                    && CanDeleteWallObject(m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE))
                {
                    var objectNE = m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE;
                    if (objectNE != null && objectNE.m_state.m_gameDBObject.Entry.AttachedToWall)
                    {
                        objectNE.m_state.m_department.GetEntity().RemoveObject(objectNE);
                        m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE = null;
                        ValidateObjectsInARoom(objectNE.m_state.m_position);
                    }
                    var objectSW = m_tileObjects[position.m_x, position.m_y].m_ObjectSW;
                    if (objectSW != null && objectSW.m_state.m_gameDBObject.Entry.AttachedToWall)
                    {
                        objectSW.m_state.m_department.GetEntity().RemoveObject(objectSW);
                        m_tileObjects[position.m_x, position.m_y].m_ObjectSW = null;
                        ValidateObjectsInARoom(objectSW.m_state.m_position);
                    }
                    
                    m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSW = type;
                    m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].WallColorSW = color;
                    m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW = null;
                }
            }
            else
            {
                // A non-null type replaces wall and color only; a door already in the wall is
                // kept.
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSW = type;
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].WallColorSW = color;
            }
            m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].SetDirty(true);
        }

        /// <summary>
        /// Mirror of SetWallSW for the SE edge, shared with [x-1, y]: x &gt; 0 is required and the
        /// faces checked are this tile's SE slot and the neighbour's NW slot.
        /// </summary>
        public void SetWallSE(Vector2i position, GameDBWall type, Color color)
        {
            if (type == null)
            {
                if (position.m_x > 0
                    && CanDeleteWallObject(m_tileObjects[position.m_x, position.m_y].m_ObjectSE)
                    && CanDeleteWallObject(m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW))
                {
                    var objectNW = m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW;
                    if (objectNW != null && objectNW.m_state.m_gameDBObject.Entry.AttachedToWall)
                    {
                        objectNW.m_state.m_department.GetEntity().RemoveObject(objectNW);
                        m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW = null;
                        ValidateObjectsInARoom(objectNW.m_state.m_position);
                    }                  
                    var objectSE = m_tileObjects[position.m_x, position.m_y].m_ObjectSE;               
                    if (objectSE != null && objectSE.m_state.m_gameDBObject.Entry.AttachedToWall)
                    {
                        objectSE.m_state.m_department.GetEntity().RemoveObject(objectSE);
                        m_tileObjects[position.m_x, position.m_y].m_ObjectSE = null;
                        ValidateObjectsInARoom(objectSE.m_state.m_position);
                    }
                    
                    m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE = null;
                    m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSE = null;
                    m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].WallColorSE = color;
                }
            }
            else
            {
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSE = type;
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].WallColorSE = color;
            }
            m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].SetDirty(true);
        }        

        /// <summary>
        /// Empty slots and objects not mounted on a wall never hold a wall back; a wall-mounted
        /// object holds it back while it has a user or an owner.
        /// </summary>
        private bool CanDeleteWallObject(TileObject tileObject)
        {

            if (tileObject == null)
            {
                return true;
            }
            if (!tileObject.m_state.m_gameDBObject.Entry.AttachedToWall)
            {
                return true;
            }
            return tileObject.User == null && tileObject.Owner == null;
        }

        /// <summary>
        /// Sets only the opposite-side wall type and color and marks the holder dirty; the main
        /// wall, doors and mounted objects are untouched.
        /// </summary>
        public void SetWallSWOpposite(Vector2i position, GameDBWall type, Color color)
        {
            m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSWOpposite = type;
            m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallColorSWOpposite = color;
            m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].SetDirty(true);
        }

        public void SetWallSEOpposite(Vector2i position, GameDBWall type, Color color)
        {
            m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSEOpposite = type;
            m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallColorSEOpposite = color;
            m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].SetDirty(true);
        }

        /// <summary>
        /// The low-side test is strict, so row 0 and column 0 are skipped along with anything past
        /// the map.
        /// </summary>
        public void DirtyTileSafe(Vector2i position)
        {
            if (position.m_x > 0 && position.m_y > 0 && position.m_x < m_size.m_x && position.m_y < m_size.m_y)
            {
                m_mapPersistentData.m_tiles[position.m_x, position.m_y].SetDirty(true);
            }
        }

        public int GetTileTextureIndex(Vector2i position)
        {
            return m_tileTextures[position.m_x, position.m_y];
        }

        /// <summary>
        /// Off-map coordinates receive the shared empty holder instead of throwing, which lets
        /// callers probe the neighbours of border tiles.
        /// </summary>
        public TileWalls GetWallsSafe(int x, int y)
        {
            if (x < 0 || y < 0 || x >= m_size.m_x || y >= m_size.m_y)
            {
                return sm_emptyTileWalls;
            }
            return m_mapPersistentData.m_tileWalls[x, y];
        }

        //-----------------------------------------------------------------------------
        // ComputeTileTextures
        //-----------------------------------------------------------------------------
        public void ComputeTileTextures()
        {
            // Connected floor types choose one of 16 variants from a 4-bit mask of matching
            // neighbours: +2 for x-1, +4 for y-1, +8 for x+1, +1 for y+1, with the map edge
            // counting as a match. ConnectedTilesByColor also requires the same hue
            // (m_colorHSV.r). Example: matches only at x-1 and y+1 give TextureID + 3. The tile's
            // variation is added last for every type.
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    var textureIndex = m_mapPersistentData.m_tiles[i, j].FloorType.TextureID;

                    if (m_mapPersistentData.m_tiles[i, j].FloorType.ConnectedTiles)
                    {
                        bool connectByColor = m_mapPersistentData.m_tiles[i, j].FloorType.ConnectedTilesByColor;

                        if (i == 0)
                        {
                            textureIndex += 2;
                        }                        
                        else if (m_mapPersistentData.m_tiles[i - 1, j].FloorType ==
                            m_mapPersistentData.m_tiles[i, j].FloorType)
                        {
                            if (!connectByColor || (m_mapPersistentData.m_tiles[i - 1, j].m_colorHSV.r == m_mapPersistentData.m_tiles[i, j].m_colorHSV.r))
                            {
                                textureIndex += 2;
                            }
                        }

                        if (j == 0)
                        {
                            textureIndex += 4;
                        }
                        else if (m_mapPersistentData.m_tiles[i, j - 1].FloorType ==
                            m_mapPersistentData.m_tiles[i, j].FloorType)
                        {
                            if (!connectByColor || (m_mapPersistentData.m_tiles[i, j - 1].m_colorHSV.r == m_mapPersistentData.m_tiles[i, j].m_colorHSV.r))
                            {
                                textureIndex += 4;
                            }
                        }

                        if (i == m_size.m_x - 1)
                        {
                            textureIndex += 8;
                        }
                        else if (m_mapPersistentData.m_tiles[i + 1, j].FloorType ==
                            m_mapPersistentData.m_tiles[i, j].FloorType)
                        {
                            if (!connectByColor || (m_mapPersistentData.m_tiles[i + 1, j].m_colorHSV.r == m_mapPersistentData.m_tiles[i, j].m_colorHSV.r))
                            {
                                textureIndex += 8;
                            }
                        }

                        if (j == m_size.m_y - 1)
                        {
                            textureIndex += 1;
                        }
                        else if (m_mapPersistentData.m_tiles[i, j + 1].FloorType ==
                            m_mapPersistentData.m_tiles[i, j].FloorType)
                        {
                            if (!connectByColor || (m_mapPersistentData.m_tiles[i, j + 1].m_colorHSV.r == m_mapPersistentData.m_tiles[i, j].m_colorHSV.r))
                            {
                                textureIndex += 1;
                            }
                        }                        
                    }
                    
                    m_tileTextures[i, j] = textureIndex + m_mapPersistentData.m_tiles[i, j].m_textureVariation;
                }
            }
        }

        //-----------------------------------------------------------------------------
        // ComputeRoomTextures
        //-----------------------------------------------------------------------------
        public void ComputeRoomTextures()
        {
            // Adds the same 4-bit neighbour mask as ComputeTileTextures on top of 400. A room tile
            // matches neighbours in the same room; an indoor tile outside any room matches indoor
            // neighbours that are also roomless; an outdoor roomless tile stays 0. The map edge
            // counts as a match. Example: a room tile with same-room neighbours only at y-1 and
            // x+1 gets 412.
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    var textureIndex = 0;

                    if (m_roomTiles[i, j] != null)
                    {
                        textureIndex = 400;
                        if (i == 0 || m_roomTiles[i - 1, j] == m_roomTiles[i, j])
                        {
                            textureIndex += 2;
                        }
                        if (j == 0 || m_roomTiles[i, j - 1] == m_roomTiles[i, j])
                        {
                            textureIndex += 4;
                        }
                        if (i == m_size.m_x - 1 || m_roomTiles[i + 1, j] == m_roomTiles[i, j])
                        {
                            textureIndex += 8;
                        }
                        if (j == m_size.m_y - 1 || m_roomTiles[i, j + 1] == m_roomTiles[i, j])
                        {
                            textureIndex += 1;
                        }
                    }

                    if (m_roomTiles[i, j] == null && !IsOutdoors(new Vector2i(i, j)))
                    {
                        textureIndex = 400;
                        if (i == 0 || (m_roomTiles[i - 1, j] == null && !IsOutdoors(new Vector2i(i - 1, j))))
                        {
                            textureIndex += 2;
                        }
                        if (j == 0 || (m_roomTiles[i, j - 1] == null && !IsOutdoors(new Vector2i(i, j - 1))))
                        {
                            textureIndex += 4;
                        }
                        if (i == m_size.m_x - 1 || (m_roomTiles[i + 1, j] == null && !IsOutdoors(new Vector2i(i + 1, j))))
                        {
                            textureIndex += 8;
                        }
                        if (j == m_size.m_y - 1 || (m_roomTiles[i, j + 1] == null && !IsOutdoors(new Vector2i(i, j + 1))))
                        {
                            textureIndex += 1;
                        }
                    }

                    m_tileRoomTextures[i, j] = textureIndex;
                }
            }
        }

        /// <summary>
        /// Returns null for off-map coordinates instead of throwing, so callers can probe around
        /// selections freely.
        /// </summary>
        public Room GetRoomTileSafe(int x, int y)
        {
            if (x < 0 || y < 0 || x >= m_size.m_x || y >= m_size.m_y)
            {
                return null;
            }
            return m_roomTiles[x, y];
        }

        //-----------------------------------------------------------------------------
        // AddRoom
        //-----------------------------------------------------------------------------
        public void AddRoom(GameDBRoomType roomType, Vector2i start, Vector2i end, Vector2i selectionStart)
        {
            // Start and end may arrive in any order; the range is normalised to min/max corners.
            // If the tile under selectionStart already has a room of the same type, the range
            // extends it; otherwise overlapping rooms are cropped and a new room is created in the
            // active department.
            var range = new Range2i(new Vector2i(Math.Min(end.m_x, start.m_x), Math.Min(end.m_y, start.m_y)),
                new Vector2i(Math.Max(end.m_x, start.m_x), Math.Max(end.m_y, start.m_y)));

            var room = GetRoomTileSafe(selectionStart.m_x, selectionStart.m_y);
            // StackRoomIfPossible
            if (room != null && room.m_roomPersistentData.m_roomType == roomType)
            {
                // The extended room is passed to CropRooms so its own tiles are not cropped away.
                CropRooms(range.m_start, range.m_end, room);
                room.AddRange(range);
            }
            else
            {
                CropRooms(range.m_start, range.m_end, null);
                room = new Room(roomType, range.m_start, range.m_end, this);
                m_rooms.Add(room);
                Hospital.Instance.m_activeDepartment.GetEntity().AddRoom(room);

                room.m_roomPersistentData.m_department = Hospital.Instance.m_activeDepartment.GetEntity();
            }

            // Tiles are marked, objects inside move to the active department, objects are
            // revalidated around start, and static navigation is rebuilt because room access
            // rights changed.
            MarkTiles(room);
            MarkRoomDepartmentToObjects(room);
            ValidateObjectsInARoom(start);
            UpdateStaticNavigationData();

            // Employees standing inside the room that have no home room adopt it; those that
            // already have one keep it.
            foreach (var character in Hospital.Instance.m_characters)
            {
                if (room.IsPositionInRoom(character.GetComponent<WalkComponent>().GetCurrentTile()))
                {
                    var employee = character.GetComponent<EmployeeComponent>();
                    if (employee != null && employee.m_state.m_homeRoom == null)
                    {
                        employee.m_state.m_homeRoom = room;
                    }                    
                }
            }
            
            GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
            {
                m_eventType = GlobalEventType.GAME_MODE_ROOM_PLAN_PLACED,  
                m_databaseID = roomType.DatabaseID.ToString()
            });
            room.SetDirty(true);
            Hospital.Instance.ValidateDepartments();
        }

        /// <summary>
        /// Without roomToDelete, every distinct room owning a tile in the inclusive start..end
        /// rectangle is removed whole, not just the part inside the rectangle. start must not
        /// exceed end on either axis and both must lie in the map, since m_roomTiles is indexed
        /// directly.
        /// </summary>
        public void RemoveRoom(Vector2i start, Vector2i end, Room roomToDelete = null)
        {
            var rooms = new HashSet<Room>();
            if (roomToDelete == null)
            {
                for (var i = start.m_x; i <= end.m_x; i++)
                {
                    for (var j = start.m_y; j <= end.m_y; j++)
                    {
                        if (m_roomTiles[i, j] != null)
                        {
                            rooms.Add(m_roomTiles[i, j]);
                        }
                    }
                }
            }
            else
            {
                rooms.Add(roomToDelete);
            }

            foreach (var room in rooms)
            {
                // Tiles are unmarked and the room's objects are handed to the default department
                // before the room itself is destroyed.
                MarkTiles(room, true);
                MarkRoomDepartmentToObjects(room, true);
                DeleteSingleRoom(room);
            }
            Hospital.Instance.ValidateDepartments();
        }

        /// <summary>
        /// For every room other than extendedRoom with a tile in the inclusive rectangle: unmark
        /// it, give its objects to the default department, crop the rectangle out, then delete it
        /// when no tiles remain or its size became invalid, or else re-mark it and hand its objects
        /// to the active department. Tiles taken from those rooms get logistics rights PEDESTRIAN.
        /// </summary>
        public void CropRooms(Vector2i start, Vector2i end, Room extendedRoom)
        {
            var rooms = new HashSet<Room>();
            for (var i = start.m_x; i <= end.m_x; i++)
            {
                for (var j = start.m_y; j <= end.m_y; j++)
                {
                    if (m_roomTiles[i, j] != null && m_roomTiles[i, j] != extendedRoom)
                    {
                        rooms.Add(m_roomTiles[i, j]);
                        m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[i, j] = AccessRights.PEDESTRIAN;
                    }
                }
            }

            // Rooms are gathered in a set first, so each is cropped once however many of its tiles
            // fall in the rectangle.
            foreach (var room in rooms)
            {
                MarkTiles(room, true);
                MarkRoomDepartmentToObjects(room, true);
                room.Crop(start, end);
                if (room.GetTileCount() == 0 || room.m_sizeInvalid)
                {
                    DeleteSingleRoom(room);
                }
                else
                {
                    MarkTiles(room);
                    MarkRoomDepartmentToObjects(room);
                }
            }
            Hospital.Instance.ValidateDepartments();
        }

        /// <summary>
        /// Removes the room from this floor and its department and clears every reference
        /// characters and procedure scenes hold to it: employees with it as home room lose the room
        /// and their workspace and head to the common room, janitors and waiting patients drop it.
        /// The achievement unlock runs on every deletion.
        /// </summary>
        private void DeleteSingleRoom(Room room)
        {
            m_rooms.Remove(room);
            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>(AchievementManager.ACHIEVEMENT_CRUSHER));
            
            if (room.m_roomPersistentData.m_department != null)
            {
                room.m_roomPersistentData.m_department.GetEntity().RemoveRoom(room);
            }
                
            foreach (var character in Hospital.Instance.m_characters)
            {
                if (character.GetComponent<EmployeeComponent>() != null &&
                    character.GetComponent<EmployeeComponent>().m_state.m_homeRoom == room)
                {
                    character.GetComponent<EmployeeComponent>().m_state.m_homeRoom = null;
                    character.GetComponent<EmployeeComponent>().ResetWorkspace();
                    character.GetComponent<EmployeeComponent>().GoToCommonRoom();
                }
                if (character.GetComponent<BehaviorJanitor>() != null &&
                    character.GetComponent<BehaviorJanitor>().m_state.m_room == room)
                {
                    character.GetComponent<BehaviorJanitor>().m_state.m_room = null;
                }
                BehaviorPatient behaviorPatient = character.GetComponent<BehaviorPatient>();
                if (behaviorPatient != null)
                {
                    if (behaviorPatient.m_state.m_waitingRoom == room)
                    {
                        behaviorPatient.m_state.m_waitingRoom = null;
                    }
                }
            }

            // Procedure scenes set in this room lose their room reference rather than being
            // stopped here.
            foreach (var procedureScripts in ProcedureManager.GetInstance().m_scriptEntities)
            {
                if (procedureScripts.m_stateData.m_procedureScene.m_room == room)
                {
                    procedureScripts.m_stateData.m_procedureScene.m_room = null;
                }                
            }

            // Tiles are unmarked again even when the caller already did so, which only writes the
            // same nulls and PEDESTRIAN rights a second time.
            MarkTiles(room, true);
            room.Destroy();
        }

        //-----------------------------------------------------------------------------
        // MarkTiles
        //-----------------------------------------------------------------------------
        public void MarkTiles(Room room, bool delete = false)
        {
            // Walks the room's bounding box and keeps only tiles IsPositionInRoom accepts, so
            // non-rectangular rooms mark just their own tiles. With delete, tiles are cleared and
            // their logistics rights return to PEDESTRIAN.
            for (var i = room.m_roomPersistentData.m_positionBottom.m_x; i <= room.m_roomPersistentData.m_positionTop.m_x; i++)
            {
                for (var j = room.m_roomPersistentData.m_positionBottom.m_y; j <= room.m_roomPersistentData.m_positionTop.m_y; j++)
                {
                    if (room.IsPositionInRoom(new Vector2i(i, j)))
                    {
                        m_roomTiles[i, j] = delete ? null : room;
                        if (delete)
                        {
                            m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[i, j] = AccessRights.PEDESTRIAN;
                        }
                    }
                }
            }
        }

        //-----------------------------------------------------------------------------
        // MarkRoomDepartmentToObjects
        //-----------------------------------------------------------------------------
        public void MarkRoomDepartmentToObjects(Room room, bool delete = false)
        {
            // Walks the room's tiles and hands every object on them to a department: the default
            // department when delete is set, otherwise the active department rather than the
            // room's stored department.
            for (var i = room.m_roomPersistentData.m_positionBottom.m_x; i <= room.m_roomPersistentData.m_positionTop.m_x; i++)
            {
                for (var j = room.m_roomPersistentData.m_positionBottom.m_y; j <= room.m_roomPersistentData.m_positionTop.m_y; j++)
                {
                    if (room.IsPositionInRoom(new Vector2i(i, j)))
                    {
                        if (delete)
                        {
                            SetDepartmentToAllObjects(new Vector2i(i, j), Hospital.Instance.m_defaultDepartment, room);
                        }
                        else
                        {
                            SetDepartmentToAllObjects(new Vector2i(i, j), Hospital.Instance.m_activeDepartment.GetEntity(), room);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same steps to all six slots of the tile: remove the object from its current
        /// department, store the new one, and add it there unless already listed. A null department
        /// leaves the objects detached. Only the attachment slot also updates workspace ownership.
        /// </summary>
        public void SetDepartmentToAllObjects(Vector2i position, Department department, Room room)
        {
            var tileObject = m_tileObjects[position.m_x, position.m_y];

            if (tileObject.m_centerObject != null)
            {
                if (tileObject.m_centerObject.m_state.m_department != null && 
                    tileObject.m_centerObject.m_state.m_department.GetEntity() != null)
                {
                    tileObject.m_centerObject.m_state.m_department.GetEntity()
                        .RemoveObject(m_tileObjects[position.m_x, position.m_y].m_centerObject);
                }
                tileObject.m_centerObject.m_state.m_department = department;
                if (department != null && !department.m_departmentPersistentData.m_objects.Contains(tileObject.m_centerObject))
                {
                    department.AddObject(tileObject.m_centerObject);
                }
            }
            if (tileObject.m_attachmentObject != null)
            {
                if (tileObject.m_attachmentObject.m_state.m_department != null &&
                    tileObject.m_attachmentObject.m_state.m_department.GetEntity() != null)
                {
                    tileObject.m_attachmentObject.m_state.m_department.GetEntity()
                        .RemoveObject(m_tileObjects[position.m_x, position.m_y].m_attachmentObject);
                }
                tileObject.m_attachmentObject.m_state.m_department = department;
                if (department != null)
                {
                    UpdateWorkspaceDepartment(tileObject.m_attachmentObject, department, room);
                }
                if (department != null && 
                    !department.m_departmentPersistentData.m_objects.Contains(tileObject.m_attachmentObject))
                {
                    department.AddObject(tileObject.m_attachmentObject);
                }
            }
            if (tileObject.m_ObjectNE != null)
            {
                if (tileObject.m_ObjectNE.m_state.m_department != null &&
                    tileObject.m_ObjectNE.m_state.m_department.GetEntity() != null)
                {
                    tileObject.m_ObjectNE.m_state.m_department.GetEntity().
                        RemoveObject(m_tileObjects[position.m_x, position.m_y].m_ObjectNE);
                }
                tileObject.m_ObjectNE.m_state.m_department = department;
                if (department != null && !department.m_departmentPersistentData.m_objects.Contains(tileObject.m_ObjectNE))
                {
                    department.AddObject(tileObject.m_ObjectNE);
                }
            }
            if (tileObject.m_ObjectNW != null)
            {
                if (tileObject.m_ObjectNW.m_state.m_department != null &&
                    tileObject.m_ObjectNW.m_state.m_department.GetEntity() != null)
                {
                    tileObject.m_ObjectNW.m_state.m_department.GetEntity()
                        .RemoveObject(m_tileObjects[position.m_x, position.m_y].m_ObjectNW);
                }
                tileObject.m_ObjectNW.m_state.m_department = department;
                if (department != null && !department.m_departmentPersistentData.m_objects.Contains(tileObject.m_ObjectNW))
                {
                    department.AddObject(tileObject.m_ObjectNW);
                }
            }
            if (tileObject.m_ObjectSE != null)
            {
                if (tileObject.m_ObjectSE.m_state.m_department != null &&
                    tileObject.m_ObjectSE.m_state.m_department.GetEntity() != null)
                {
                    tileObject.m_ObjectSE.m_state.m_department.GetEntity()
                        .RemoveObject(m_tileObjects[position.m_x, position.m_y].m_ObjectSE);
                }
                tileObject.m_ObjectSE.m_state.m_department = department;
                if (department != null && !department.m_departmentPersistentData.m_objects.Contains(tileObject.m_ObjectSE))
                {
                    department.AddObject(tileObject.m_ObjectSE);
                }
            }
            if (tileObject.m_ObjectSW != null)
            {
                if (tileObject.m_ObjectSW.m_state.m_department != null && 
                    tileObject.m_ObjectSW.m_state.m_department.GetEntity() != null)
                {
                    tileObject.m_ObjectSW.m_state.m_department.GetEntity()
                        .RemoveObject(m_tileObjects[position.m_x, position.m_y].m_ObjectSW);
                }
                tileObject.m_ObjectSW.m_state.m_department = department;
                if (department != null && !department.m_departmentPersistentData.m_objects.Contains(tileObject.m_ObjectSW))
                {
                    department.AddObject(tileObject.m_ObjectSW);
                }
            }
        }

        /// <summary>
        /// Only attachments tagged "pc" matter; an employee using one follows it into the new
        /// department and takes this room as home room.
        /// </summary>
        private void UpdateWorkspaceDepartment(TileObject tileObject, Department department, Room room)
        {
            if (tileObject.HasTag("pc"))
            {
                var user = tileObject.User;
                if (user != null && user.GetComponent<EmployeeComponent>() != null)
                {
                    var employee = user.GetComponent<EmployeeComponent>();
                    if (employee.m_state.m_department != department)
                    {
                        employee.SwitchDepartment(department);
                    }                    
                    user.GetComponent<EmployeeComponent>().m_state.m_homeRoom = room;
                }
            }
        }

        /// <summary>
        /// Off-map positions are logged and reported as not blocking, so callers scanning near the
        /// edge get false instead of an exception.
        /// </summary>
        public bool IsAnyBlockingObjectAt(Vector2i position)
        {
            if (position.m_x >= 0 && position.m_y >= 0 && position.m_x < m_size.m_x && position.m_y < m_size.m_y)
            {
                return m_tileObjects[position.m_x, position.m_y].IsAnyObjectBlocking();
            }
            Debug.LogWarning("Out of map " + position.m_x + ", " + position.m_y);
            return false;
        }

        /// <summary>
        /// Checks the center and the four edge slots; the attachment slot is not consulted, unlike
        /// the tag-based overload below.
        /// </summary>
        public bool IsAnyObjectAt(Vector2i position)
        {
            return m_tileObjects[position.m_x, position.m_y].m_centerObject != null
                || m_tileObjects[position.m_x, position.m_y].m_ObjectNW != null
                || m_tileObjects[position.m_x, position.m_y].m_ObjectNE != null
                || m_tileObjects[position.m_x, position.m_y].m_ObjectSE != null
                || m_tileObjects[position.m_x, position.m_y].m_ObjectSW != null;
        }

        public bool IsAnyObjectAt(Vector2i position, string[] tags)
        {
            return     (m_tileObjects[position.m_x, position.m_y].m_centerObject != null && m_tileObjects[position.m_x, position.m_y].m_centerObject.HasAnyTag(tags))
                    || (m_tileObjects[position.m_x, position.m_y].m_attachmentObject != null && m_tileObjects[position.m_x, position.m_y].m_attachmentObject.HasAnyTag(tags))
                    || (m_tileObjects[position.m_x, position.m_y].m_ObjectNW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNW.HasAnyTag(tags))
                    || (m_tileObjects[position.m_x, position.m_y].m_ObjectNE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNE.HasAnyTag(tags))
                    || (m_tileObjects[position.m_x, position.m_y].m_ObjectSE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSE.HasAnyTag(tags))
                    || (m_tileObjects[position.m_x, position.m_y].m_ObjectSW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSW.HasAnyTag(tags));
        }

        public bool IsAnyWallObjectAt(Vector2i position)
        {
            return   (m_tileObjects[position.m_x, position.m_y].m_ObjectNW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNW.m_state.m_gameDBObject.Entry.AttachedToWall)
                     || (m_tileObjects[position.m_x, position.m_y].m_ObjectNE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNE.m_state.m_gameDBObject.Entry.AttachedToWall)
                     || (m_tileObjects[position.m_x, position.m_y].m_ObjectSE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSE.m_state.m_gameDBObject.Entry.AttachedToWall)
                     || (m_tileObjects[position.m_x, position.m_y].m_ObjectSW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSW.m_state.m_gameDBObject.Entry.AttachedToWall);
        }

        /// <summary>
        /// Only the User of each object counts; an owner alone does not make the tile reserved.
        /// </summary>
        public bool IsAnyReservedObjectAt(Vector2i position)
        {
            return   (m_tileObjects[position.m_x, position.m_y].m_centerObject != null && m_tileObjects[position.m_x, position.m_y].m_centerObject.User != null)
                  || (m_tileObjects[position.m_x, position.m_y].m_attachmentObject != null && m_tileObjects[position.m_x, position.m_y].m_attachmentObject.User != null)
                  || (m_tileObjects[position.m_x, position.m_y].m_ObjectNW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNW.User != null)
                  || (m_tileObjects[position.m_x, position.m_y].m_ObjectNE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNE.User != null)
                  || (m_tileObjects[position.m_x, position.m_y].m_ObjectSE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSE.User != null)
                  || (m_tileObjects[position.m_x, position.m_y].m_ObjectSW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSW.User != null);
        }

        public bool IsOnlyCenterObjectAt(Vector2i position)
        {
            return m_tileObjects[position.m_x, position.m_y].m_centerObject != null
                   && m_tileObjects[position.m_x, position.m_y].m_ObjectNW == null
                   && m_tileObjects[position.m_x, position.m_y].m_ObjectNE == null
                   && m_tileObjects[position.m_x, position.m_y].m_ObjectSE == null
                   && m_tileObjects[position.m_x, position.m_y].m_ObjectSW == null;
        }

        /// <summary>
        /// Runs the placement checks in a fixed order and returns the first failure, so earlier
        /// checks take precedence. An object passing every check is CONNECTED when it fills a
        /// neighbour's connected slot and ALLOWED otherwise; a few branches return ALLOWED or
        /// ALLOWED_NOT_ACCESSIBLE early and skip the remaining checks.
        /// </summary>
        public PlacementValidationResult CanPlaceObject(GameDBObject objectType, Vector2i position, Direction orientation, bool ignoreWalls = false)
        {
            // Valid range is 1..size-2 on each axis, because later checks read tiles at ±1 without
            // bounds tests.
            if (position.m_x < 1 || position.m_x >= m_size.m_x - 1 || position.m_y < 1 || position.m_y >= m_size.m_y - 1)
            {
                return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
            }
            if (m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == Hospital.FLOOR_BLACK_SQUARE)
            {
                return PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA;
            }

            if (IsInMidair(position))
            {
                return PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR;
            }

            if (objectType.Placement == ObjectPlacement.OUTDOORS)
            {
                if (!IsOutdoors(position))
                {
                    return PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS;
                }
            }
            // Ceiling-mounted objects count as indoor-only whatever their Placement value.
            if (objectType.Placement == ObjectPlacement.INDOORS || objectType.AttachedToCeiling)
            {
                if (IsOutdoors(position))
                {
                    return PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS;
                }
            }
            // With objects set to false IsAnythingBehind looks only for walls, so this keeps a
            // wall-free gap of MinWallDistance along the diagonal behind the tile.
            if (objectType.MinWallDistance > 0)
            {
                if (IsAnythingBehind(new Vector2f(position.m_x, position.m_y), this, objectType.MinWallDistance, false))
                {
                    return PlacementValidationResult.NOT_ALLOWED_TOO_CLOSE;
                }
            }

            // An existing attachment blocks the tile unless it allows objects on walls above, the
            // new object is wall- or ceiling-mounted, and walls are not being ignored.
            if (m_tileObjects[position.m_x, position.m_y].m_attachmentObject != null)
            {
                if (!m_tileObjects[position.m_x, position.m_y].m_attachmentObject.m_state.m_gameDBObject.Entry.AllowsObjectsOnWallsAbove
                    || (!objectType.AttachedToWall && !objectType.AttachedToCeiling)
                    || ignoreWalls)
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }
            }
            // With only a center object present, a non-attachment may go here only under the same
            // three conditions, tested against the center object.
            if (IsOnlyCenterObjectAt(position))
            {
                if (!objectType.AttachedToObject)
                {
                    if (!m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AllowsObjectsOnWallsAbove
                        || (!objectType.AttachedToWall && !objectType.AttachedToCeiling)
                        || ignoreWalls)
                    {
                        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                    }
                }
            }
            else if (IsAnyObjectAt(position))
            {
                // Some edge object is present. A non-attachment that itself allows objects on
                // walls above is accepted at once when the tile has no center or attachment; this
                // return skips every later check.
                if (!objectType.AttachedToObject)
                {
                    if (objectType.AllowsObjectsOnWallsAbove
                        && m_tileObjects[position.m_x, position.m_y].m_attachmentObject == null
                        && m_tileObjects[position.m_x, position.m_y].m_centerObject == null)
                    {
                        return PlacementValidationResult.ALLOWED;
                    }
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }
            }
            // A neighbour's connected slot can force the orientation; the forced value replaces
            // the requested one for all checks below.
            var cornerOrientation = GetForcedOrientation(position, objectType);
            if (cornerOrientation != Direction.None)
            {
                orientation = cornerOrientation;
            }

            // A transport point needs its default stretcher tile free of blocking objects and in
            // the same room as the point.
            if (objectType.HasTag("transport_point"))
            {
                var stretcherPosition = TileObject.GetDefaultStretcherTile(position,orientation);
                if (IsAnyBlockingObjectAt(stretcherPosition))
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }
                if (MapScriptInterface.Instance.GetRoomAt(position, m_floorIndex) !=
                    MapScriptInterface.Instance.GetRoomAt(stretcherPosition, m_floorIndex))
                {
                    return PlacementValidationResult.NOT_ALLOWED_NO_ACCESS;
                }
            }

            // Attachments must sit on a center object whose attachment slot accepts this type,
            // with no attachment already present and no wall objects on the tile unless the type
            // allows them. When the slot forces orientation, the parent's orientation replaces the
            // requested one first.
            if (objectType.AttachedToObject)
            {
                if(m_tileObjects[position.m_x, position.m_y].m_centerObject != null 
                   && m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AttachmentSlot != null
                   && m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AttachmentSlot.ForcesAttachmentOrientation)
                {
                    orientation = m_tileObjects[position.m_x, position.m_y].m_centerObject.Orientation;
                }

                if (m_tileObjects[position.m_x, position.m_y].m_centerObject == null)
                {
                    return PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_NO_PARENT;
                }
                if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null && m_tileObjects[position.m_x, position.m_y].m_attachmentObject != null)
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }
                if (IsAnyWallObjectAt(position) && !objectType.AllowsObjectsOnWallsAbove)
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }
                if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null 
                    && m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AttachmentSlot == null)
                {
                    return PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_WRONG_PARENT;
                }
                if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null 
                    && !m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AcceptsAttachment(objectType))
                {
                    return PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_WRONG_PARENT;
                }
            }
            // Each orientation backs onto one edge: NW onto the SE wall of [x+1,y], NE onto the SW
            // wall of [x,y+1], SE onto this tile's SE wall, SW onto its SW wall. && binds tighter
            // than ||, so placement fails when that edge holds a door, or when it has no wall and
            // the neighbour tile holds no wall-type object either.
            if (objectType.AttachedToWall && !ignoreWalls)
            {
                if (orientation == Direction.NW)
                {
                    if (m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE != null
                        || m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_wallSE == null
                        && !m_tileObjects[position.m_x + 1, position.m_y].IsWall())
                    {
                        return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
                    }
                }
                else if (orientation == Direction.NE)
                {
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW != null
                        || m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_wallSW == null
                        && !m_tileObjects[position.m_x, position.m_y + 1].IsWall())
                    {
                        return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
                    }
                }
                else if (orientation == Direction.SE)
                {
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE != null
                        || m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSE == null
                        && !m_tileObjects[position.m_x - 1, position.m_y].IsWall())
                    {
                        return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
                    }
                }
                else if (orientation == Direction.SW)
                {
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW != null
                        || m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSW == null
                        && !m_tileObjects[position.m_x, position.m_y - 1].IsWall())
                    {
                        return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
                    }
                }
            }

            // Each access offset is rotated by the orientation and the resulting tile must be free
            // of blocking objects and reachable from the object's tile without crossing a wall.
            // AccessPositionsHaveToBeFree requires every position to qualify; otherwise one is
            // enough.
            if (objectType.AccessPositions != null && objectType.AccessPositions.Length > 0 && !objectType.NotInteractable)
            {
                if (objectType.AccessPositionsHaveToBeFree)
                {
                    foreach (var accessPosition in objectType.AccessPositions)
                    {
                        var transformedAccessPosition = position + TileObject.TransformUsePositionForDirection(accessPosition, orientation);
                        var isAccessible = IsAccessibleIgnoreDoors(transformedAccessPosition, position);
                        if (IsAnyBlockingObjectAt(transformedAccessPosition) || !isAccessible)
                        {
                            return PlacementValidationResult.NOT_ALLOWED_NO_ACCESS;
                        }
                    }
                }
                else
                {
                    bool atLeastOneAccessPositionValid = false;
                    foreach (var accessPosition in objectType.AccessPositions)
                    {
                        var transformedAccessPosition = position + TileObject.TransformUsePositionForDirection(accessPosition, orientation);
                        var isAccessible = IsAccessibleIgnoreDoors(transformedAccessPosition, position);
                        if (!IsAnyBlockingObjectAt(transformedAccessPosition) && isAccessible)
                        {
                            atLeastOneAccessPositionValid = true;
                            break;
                        }
                    }
                    if (!atLeastOneAccessPositionValid)
                    {
                        return PlacementValidationResult.NOT_ALLOWED_NO_ACCESS;
                    }
                }
            }
            else if (objectType.AccessPositions == null && !objectType.NotInteractable)
            {
                // Without access positions the single default use tile must be reachable;
                // edge-placed objects skip the blocking-object test on it.
                var defaultUsePosition = TileObject.GetDefaultUsePositionForDirection(position, orientation);
                if(!objectType.PlacedToEdge && IsAnyBlockingObjectAt(defaultUsePosition))
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }
                if (!IsAccessibleIgnoreDoors(defaultUsePosition, position))
                {
                    return PlacementValidationResult.NOT_ALLOWED_NO_ACCESS;
                }
            }

            // Objects blocked above others are accepted over an existing center object but
            // reported not accessible, and the connection checks are skipped.
            if (objectType.BlockedAboveOtherObjects && m_tileObjects[position.m_x, position.m_y].m_centerObject != null)
            {
                return PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
            }

            // Scans a 7 by 7 window, clipped by GetSafeRange, for objects with connected slots. A
            // slot applies when it has no room tag or the room of the scanned tile carries it. A
            // slot landing on the placement tile makes the placement valid when the new type has
            // one of its allowed tags, and invalid otherwise unless the new type is an attachment.
            // Once isValidConnection is true it stays true for the rest of the scan.
            bool isValidConnection = false;
            var safeRange = MapEditorController.sm_instance.GetSafeRange(position + new Vector2i(-3, -3), position + new Vector2i(3, 3));
            for (var i = safeRange.m_start.m_x; i <= safeRange.m_end.m_x; i++)
            {
                for (var j = safeRange.m_start.m_y; j <= safeRange.m_end.m_y; j++)
                {
                    var room = m_roomTiles[i, j];

                    TileObject placedObject = null;
                    // Prefer connected slots of attachments - beds
                    if (m_tileObjects[i, j].m_attachmentObject != null && m_tileObjects[i, j].m_attachmentObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
                    {
                        placedObject = m_tileObjects[i, j].m_attachmentObject;
                    }
                    else if (m_tileObjects[i, j].m_centerObject != null && m_tileObjects[i, j].m_centerObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
                    {
                        placedObject = m_tileObjects[i, j].m_centerObject;
                    }                    
                    
                    if (placedObject != null)
                    {
                        if (placedObject.HasTag("transport_point"))
                        {
                            // Nothing may be placed on the stretcher tile of an existing transport
                            // point.
                            var stretcherPosition = TileObject.GetDefaultStretcherTile(placedObject.m_state.m_position, placedObject.Orientation);
                            if (position == stretcherPosition)
                            {
                                return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
                            }
                        }

                        bool invalidConnection = false;
                        foreach (var connectedSlot in placedObject.m_state.m_gameDBObject.Entry.ConnectedSlots)
                        {
                            if (connectedSlot.RoomTag == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag)))
                            {
                                var transformedPosition = TileObject.TransformUsePositionForDirection(new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), placedObject.Orientation);
                                if (placedObject.m_state.m_position + transformedPosition == position)
                                {
                                    foreach (var allowedTag in connectedSlot.AllowedTags)
                                    {
                                        if (objectType.HasTag(allowedTag))
                                        {
                                            isValidConnection = true;
                                            break;
                                        }
                                    }
                                    if (!isValidConnection && !objectType.AttachedToObject)
                                    {
                                        invalidConnection = true;
                                    }  
                                }
                            }
                        }
                        // A neighbour with a slot on this tile rejects the object only when no
                        // slot seen so far has accepted it.
                        if (invalidConnection && !isValidConnection)
                        {
                            return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
                        }
                    }
                }
            }
            
            // Allow the connectedSlots items to be connected
            if (!isValidConnection)
            {
                // An unconnected object may not take away the last access of an object on any of
                // the four orthogonal neighbours; connected objects skip this so they can occupy a
                // neighbour's slot tile.
                if (AreObjectsOnlyAccessibleFrom(new Vector2i(position.m_x - 1, position.m_y), position))
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
                }
                if (AreObjectsOnlyAccessibleFrom(new Vector2i(position.m_x + 1, position.m_y), position))
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
                }
                if (AreObjectsOnlyAccessibleFrom(new Vector2i(position.m_x, position.m_y + 1), position))
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
                }
                if (AreObjectsOnlyAccessibleFrom(new Vector2i(position.m_x, position.m_y - 1), position))
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
                }
            }            

            // Reaching here means every check passed; the result only records whether a
            // neighbour's slot accepted the object.
            return isValidConnection
                ? PlacementValidationResult.CONNECTED
                : PlacementValidationResult.ALLOWED;
        }

        /// <summary>
        /// Decides whether an object on testedPosition would lose access if placementPosition were
        /// filled. Objects needing one free access position fail when each rotated position is the
        /// placement tile or blocked; objects needing all positions decide the result as soon as
        /// they are reached, true when any position is the placement tile; objects without access
        /// positions that are not edge-placed fail when their default use tile is the placement
        /// tile.
        /// </summary>
        private bool AreObjectsOnlyAccessibleFrom(Vector2i testedPosition, Vector2i placementPosition)
        {
            // testedPosition is indexed without a bounds check; CanPlaceObject keeps placements
            // off the border so its four neighbours stay inside the map.
            foreach (var tileObject in new TileObject[]{ m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_centerObject,
                        m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_attachmentObject,
                        m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_ObjectNE,
                        m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_ObjectNW,
                        m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_ObjectSE,
                        m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_ObjectSW })
            {
                if (tileObject != null)
                {
                    var objectType = tileObject.m_state.m_gameDBObject.Entry;
                    if (objectType.AccessPositions != null && objectType.AccessPositions.Length > 0)
                    {
                        if (!objectType.AccessPositionsHaveToBeFree)
                        {
                            bool atLeastOneAccessPositionValid = false;
                            foreach (var accessPosition in objectType.AccessPositions)
                            {
                                var transformedAccessPosition = testedPosition + TileObject.TransformUsePositionForDirection(accessPosition, tileObject.Orientation);
                                if (transformedAccessPosition != placementPosition && !IsAnyBlockingObjectAt(transformedAccessPosition))
                                {
                                    atLeastOneAccessPositionValid = true;
                                    break;
                                }
                            }
                            if (!atLeastOneAccessPositionValid)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            foreach (var accessPosition in objectType.AccessPositions)
                            {
                                var transformedAccessPosition = testedPosition + TileObject.TransformUsePositionForDirection(
                                    accessPosition, tileObject.Orientation);
                                if (transformedAccessPosition == placementPosition)
                                {
                                    return true;
                                }
                            }
                            return false;
                        }
                    }
                    else if (objectType.AccessPositions == null && !objectType.PlacedToEdge)
                    {
                        var defaultUsePosition = TileObject.GetDefaultUsePositionForDirection(testedPosition, tileObject.Orientation);
                        if (defaultUsePosition == placementPosition )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        //-----------------------------------------------------------------------------
        // AddCompositeObject
        //-----------------------------------------------------------------------------
        public CompositeObject AddCompositeObject(GameDBCompositeObject compositeObjectType, Vector2i position, Direction orientation, Color materialColor, PrefabInstance prefabParent = null, bool silent = false)
        {
            // Creates the composite and one part per CompositeObjectParts entry through AddObject:
            // each tile offset is rotated by the composite's orientation, and a part orientation
            // of None inherits the composite's orientation while any other is rotated with it.
            // Each part points back to the composite and, when given, to the prefab, and the dirt
            // under it is cleared.
            var compositeObject = new CompositeObject(compositeObjectType, position, orientation, materialColor);
            compositeObject.Init(73u);
            foreach (var objectPart in compositeObjectType.CompositeObjectParts)
            {
                var objectPosition = position + TileObject.TransformUsePositionForDirection(objectPart.TileOffset, orientation);
                var objectOrientation = objectPart.Orientation == Direction.None
                    ? orientation : TileObject.TransformOrientation(objectPart.Orientation, orientation);
                var newPart = AddObject(objectPart.ObjectRef.Entry, objectPosition, objectOrientation, materialColor);
                newPart.m_state.m_compositeParent = compositeObject;
                compositeObject.AddPart(newPart);

                m_mapPersistentData.m_tiles[objectPosition.m_x, objectPosition.m_y].m_dirtLevel = 0;

                if (prefabParent != null)
                {
                    newPart.m_state.m_prefabParent = prefabParent;
                }
            }
            m_compositeObjects.Add(compositeObject);

            if (prefabParent != null)
            {
                prefabParent.m_persistentData.m_compositeObjects.Add(compositeObject);
            }

            // Ambulance composites are registered with the ambulance manager and immobile patients
            // respawned, unless silent is set.
            if (compositeObjectType.HasTag("ambulance") && !silent)
            {
                AmbulanceManager.Instance.AddAmbulance(compositeObject);
                InsuranceManager.Instance.RespawnImmobilePatients();
            }

            return compositeObject;
        }

        //-----------------------------------------------------------------------------
        // AddPrefabInstance
        //-----------------------------------------------------------------------------
        public void AddPrefabInstance(PrefabInstance prefabInstance)
        {
            m_prefabInstances.Add(prefabInstance);
        }

        /// <summary>
        /// As in DirtyTileSafe, row 0 and column 0 count as outside and give null.
        /// </summary>
        public TileObject GetCenterTileObjectSafe(int x, int y)
        {
            if (x > 0 && y > 0 && x < m_size.m_x && y < m_size.m_y)
            {
                return m_tileObjects[x, y].m_centerObject;
            }
            return null;
        }

        //-----------------------------------------------------------------------------
        // AddObject
        //-----------------------------------------------------------------------------
        public TileObject AddObject(GameDBObject objectType, Vector2i position, Direction orientation, Color materialColor, Department department = null)
        {
            // Figure out the correct department
            if (department == null)
            {
                // Without an explicit department the object joins its room's department, or the
                // active department when the tile has no room.
                var room = m_roomTiles[position.m_x, position.m_y];
                if (room == null)
                {
                    department = Hospital.Instance.m_activeDepartment.GetEntity();
                }
                else
                {
                    department = room.m_roomPersistentData.m_department.GetEntity();
                }
            }

            // The holder is marked dirty before the slot is chosen, so even a call that places
            // nothing leaves it dirty. Non-edge types that are not attachments go to the center
            // slot, attachments onto the existing center object, edge types into the slot named by
            // the orientation.
            m_tileObjects[position.m_x, position.m_y].SetDirty(true);
            if (!objectType.PlacedToEdge)
            {
                if (objectType.AttachedToObject)
                {
                    if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null)
                    {
                        // The parent's AttachmentSlot is dereferenced without a null check, so the
                        // center object must have an attachment slot, as CanPlaceObject requires.
                        if (m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AttachmentSlot.ForcesAttachmentOrientation)
                        {
                            orientation = m_tileObjects[position.m_x, position.m_y].m_centerObject.Orientation;
                        }

                        // Attachment and parent are linked both ways; RemoveObjectsGradually
                        // clears the parent's side when the attachment is removed.
                        var attachemntObject = new TileObject(position, department, objectType, orientation, materialColor, this);
                        attachemntObject.m_state.m_attachmentParent = m_tileObjects[position.m_x, position.m_y].m_centerObject;
                        m_tileObjects[position.m_x, position.m_y].m_attachmentObject = attachemntObject;
                        m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_attachment = attachemntObject;
                        department.AddObject(m_tileObjects[position.m_x, position.m_y].m_attachmentObject);
                        ValidateObjectsInARoom(position);
                        return m_tileObjects[position.m_x, position.m_y].m_attachmentObject;
                    }
                }
                else
                {
                    // An occupied center slot is not replaced: the existing object receives the
                    // forced orientation if any, is added to the department again and is returned.
                    if (m_tileObjects[position.m_x, position.m_y].m_centerObject == null)
                    {
                        m_tileObjects[position.m_x, position.m_y].m_centerObject = new TileObject(position, department, objectType, orientation, materialColor, this);
                    }                    
                    var cornerOrientation = GetForcedOrientation(position, objectType);
                    if (cornerOrientation != Direction.None)
                    {
                        m_tileObjects[position.m_x, position.m_y].m_centerObject.Orientation = cornerOrientation;
                    }

                    department.AddObject(m_tileObjects[position.m_x, position.m_y].m_centerObject);
                    ValidateObjectsInARoom(position);
                    return m_tileObjects[position.m_x, position.m_y].m_centerObject;
                }
            }
            else
            {
                // The forced orientation is applied before the switch, so it also decides which
                // edge slot receives the object.
                var cornerOrientation = GetForcedOrientation(position, objectType);
                if (cornerOrientation != Direction.None)
                {
                    orientation = cornerOrientation;
                }

                switch (orientation)
                {
                    case Direction.NW:
                        if (m_tileObjects[position.m_x, position.m_y].m_ObjectNW == null)
                        {
                            m_tileObjects[position.m_x, position.m_y].m_ObjectNW = new TileObject(position, department, objectType, orientation, materialColor, this);
                        }
                        department.AddObject(m_tileObjects[position.m_x, position.m_y].m_ObjectNW);
                        ValidateObjectsInARoom(position);
                        return m_tileObjects[position.m_x, position.m_y].m_ObjectNW;

                    case Direction.NE:
                        if (m_tileObjects[position.m_x, position.m_y].m_ObjectNE == null)
                        {
                            m_tileObjects[position.m_x, position.m_y].m_ObjectNE = new TileObject(position, department, objectType, orientation, materialColor, this);
                        }
                        
                        department.AddObject(m_tileObjects[position.m_x, position.m_y].m_ObjectNE);
                        ValidateObjectsInARoom(position);
                        return m_tileObjects[position.m_x, position.m_y].m_ObjectNE;

                    case Direction.SE:
                        if (m_tileObjects[position.m_x, position.m_y].m_ObjectSE == null)
                        {
                            m_tileObjects[position.m_x, position.m_y].m_ObjectSE = new TileObject(position, department, objectType, orientation, materialColor, this);
                        }
                        department.AddObject(m_tileObjects[position.m_x, position.m_y].m_ObjectSE);
                        ValidateObjectsInARoom(position);
                        return m_tileObjects[position.m_x, position.m_y].m_ObjectSE;

                    case Direction.SW:
                        if (m_tileObjects[position.m_x, position.m_y].m_ObjectSW == null)
                        {
                            m_tileObjects[position.m_x, position.m_y].m_ObjectSW = new TileObject(position, department, objectType, orientation, materialColor, this);
                        }
                        department.AddObject(m_tileObjects[position.m_x, position.m_y].m_ObjectSW);
                        ValidateObjectsInARoom(position);
                        return m_tileObjects[position.m_x, position.m_y].m_ObjectSW;
                }
            }
            // Reached for an attachment with no center object under it, or for an edge type whose
            // orientation is none of the four diagonals.
            return null;
        }

        /// <summary>
        /// Looks for a direction forced by neighbours' connected slots: every applicable slot in
        /// the 7 by 7 window that lands on position, has a ForcedDirection and allows one of the
        /// type's tags is counted. Exactly one match yields its direction rotated by the owning
        /// object's orientation; two or more cancel to None, as does a position on or beyond the
        /// border.
        /// </summary>
        public Direction GetForcedOrientation(Vector2i position, GameDBObject objectType)
        {
            var result = Direction.None;
            if (!IsInBounds(position))
            {
                return result;
            }
            var placedObjectCount = 0;
            var safeRange =
                MapEditorController.sm_instance.GetSafeRange(position + new Vector2i(-3, -3), position + new Vector2i(3, 3));
            for (var i = safeRange.m_start.m_x; i <= safeRange.m_end.m_x; i++)
            {
                for (var j = safeRange.m_start.m_y; j <= safeRange.m_end.m_y; j++)
                {
                    TileObject placedObject = null;
                    // Prefer connected slots of attachments - beds
                    if (m_tileObjects[i, j].m_attachmentObject != null && m_tileObjects[i, j].m_attachmentObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
                    {
                        placedObject = m_tileObjects[i, j].m_attachmentObject;
                    }
                    else if (m_tileObjects[i, j].m_centerObject != null && m_tileObjects[i, j].m_centerObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
                    {
                        placedObject = m_tileObjects[i, j].m_centerObject;
                    }


                    if (placedObject != null)
                    {
                        var room = m_roomTiles[i, j];
                        foreach (var connectedSlot in placedObject.m_state.m_gameDBObject.Entry.ConnectedSlots)
                        {
                            if (connectedSlot.RoomTag == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag)))
                            {
                                var transformedPosition = TileObject.TransformUsePositionForDirection(new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), placedObject.Orientation);
                                if (placedObject.m_state.m_position + transformedPosition == position)
                                {
                                    if (connectedSlot.ForcedDirection != null
                                        && objectType.HasAnyTag(connectedSlot.AllowedTags))
                                    {
                                        placedObjectCount++;

                                        if (placedObjectCount == 1)
                                        {
                                            // ForcedDirection holds a Direction name as text;
                                            // Enum.Parse throws ArgumentException for a name that
                                            // is not a Direction member.
                                            var defaultForcedDirection =
                                                (Direction)
                                                    Enum.Parse(typeof(Direction), connectedSlot.ForcedDirection);
                                            result = placedObject.TransformOrientation(defaultForcedDirection);
                                        }
                                        else if (placedObjectCount > 1)
                                        {
                                            result = Direction.None;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Recomputes placement validity for every object in the room containing roomPosition, or
        /// only the tile's own objects when it lies outside any room. Each object starts ALLOWED
        /// and is downgraded by the access, connected-slot, required-object, stacking and
        /// transport-point checks; composites with a failing part are updated after the loop.
        /// </summary>
        public void ValidateObjectsInARoom(Vector2i roomPosition)
        {
            var room = m_roomTiles[roomPosition.m_x, roomPosition.m_y];
            var objects = room != null ? room.GetAllObjects(this) : m_tileObjects[roomPosition.m_x, roomPosition.m_y].GetAllObjects();
            var compositeObjectsToUpdate = new List<CompositeObject>();
            foreach (var tileObject in objects)
            {
                {
                    tileObject.m_state.m_placementValidity = PlacementValidationResult.ALLOWED;
                    var gameDBObject = tileObject.m_state.m_gameDBObject.Entry;
                    var tilePosition = tileObject.m_state.m_position;
                    var orientation = tileObject.Orientation;
                    // missingAccessPosition ends up true when the object does have usable access;
                    // leaving it false leads to NOT_ALLOWED_BLOCKED_ALREADY_PLACED further down.
                    var missingAccessPosition = false;
                    var missingRequirement = false;

                    if (gameDBObject.AccessPositions != null && gameDBObject.AccessPositions.Length > 0 && !gameDBObject.NotInteractable)
                    {
                        if (gameDBObject.AccessPositionsHaveToBeFree)
                        {
                            // Here the flag starts true and the first blocked or unreachable
                            // position clears it, so every position must be usable.
                            bool atLeastOneAccessPositionValid = true;
                            foreach (var accessPosition in gameDBObject.AccessPositions)
                            {
                                var transformedAccessPosition = tilePosition + TileObject.TransformUsePositionForDirection(accessPosition, orientation);
                                if (IsAnyBlockingObjectAt(transformedAccessPosition) || !IsAccessibleIgnoreDoors(transformedAccessPosition, tilePosition))
                                {
                                    atLeastOneAccessPositionValid = false;
                                    break;
                                }
                            }
                            missingAccessPosition = atLeastOneAccessPositionValid;
                        }
                        else
                        {
                            bool atLeastOneAccessPositionValid = false;
                            foreach (var accessPosition in gameDBObject.AccessPositions)
                            {
                                var transformedAccessPosition = tilePosition + TileObject.TransformUsePositionForDirection(accessPosition, orientation);

                                if (!IsAnyBlockingObjectAt(transformedAccessPosition) && IsAccessibleIgnoreDoors(transformedAccessPosition, tilePosition))
                                {
                                    atLeastOneAccessPositionValid = true;
                                    break;
                                }
                            }
                            missingAccessPosition = atLeastOneAccessPositionValid;
                        }
                    }
                    else if (gameDBObject.AccessPositions == null && !gameDBObject.NotInteractable)
                    {
                        var defaultUsePosition = TileObject.GetDefaultUsePositionForDirection(tilePosition, orientation);
                        // Edge-placed objects only need their default use tile reachable; others
                        // also need it free of blocking objects.
                        if(gameDBObject.PlacedToEdge || !IsAnyBlockingObjectAt(defaultUsePosition))
                        {
                            if (IsAccessibleIgnoreDoors(defaultUsePosition, tilePosition))
                            {
                                missingAccessPosition = true;
                            }
                        }
                    }
                    else if (gameDBObject.AccessPositions != null && gameDBObject.AccessPositions.Length == 0 || gameDBObject.NotInteractable)
                    {
                        // An empty access list or a non-interactable object always counts as
                        // accessible.
                        missingAccessPosition = true;
                    }

                    tileObject.ClearMissingRequirements();
                    // Required slots are checked first: a required slot whose tile lacks an object
                    // with one of its tags marks the object MISSING_REQUIREMENT and records those
                    // tags. Only when nothing is missing does an object sitting on any applicable
                    // slot tile count as access, so an object joined to neighbours through its
                    // slots is not reported as blocked.
                    if (gameDBObject.ConnectedSlots != null)
                    {
                        // search only for this requirements first
                        foreach (var connectedSlot in gameDBObject.ConnectedSlots)
                        {
                            if (connectedSlot.RoomTag == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag)))
                            {
                                var transformedPosition = TileObject.TransformUsePositionForDirection(
                                    new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), orientation);
                                if (connectedSlot.Required && !IsAnyObjectAt(tilePosition + transformedPosition, connectedSlot.AllowedTags))
                                {
                                    tileObject.m_state.m_placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
                                    missingRequirement = true;
                                    tileObject.GetMissingRequirements().AddRange(connectedSlot.AllowedTags);
                                    if (tileObject.m_state.m_compositeParent != null)
                                    {
                                        compositeObjectsToUpdate.Add(tileObject.m_state.m_compositeParent.GetEntity());
                                    }
                                }
                            }
                        }
                        if (!missingRequirement)
                        {
                            foreach (var connectedSlot in gameDBObject.ConnectedSlots)
                            {
                                if (connectedSlot.RoomTag == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag)))
                                {
                                    var transformedPosition = TileObject.TransformUsePositionForDirection(
                                        new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), orientation);
                                    if (IsAnyObjectAt(tilePosition + transformedPosition))
                                    {
                                        missingAccessPosition = true; // avoiding third foreach
                                        break;
                                    }
                                }
                            }    
                        }
                    }

                    // Lack of access is reported only when no requirement is missing, so
                    // MISSING_REQUIREMENT takes precedence here.
                    if (!missingAccessPosition && !missingRequirement)
                    {
                        tileObject.m_state.m_placementValidity = PlacementValidationResult.NOT_ALLOWED_BLOCKED_ALREADY_PLACED;
                    }

                    // Outside a room only entries without a room tag apply, and they always fail.
                    // Inside one, entries without a tag or with a tag the room carries need the
                    // closest object with the required tag within MaxDistance, compared squared.
                    // Example: MaxDistance 4 allows 16; an object offset by (3, 3) gives 18 and
                    // fails.
                    if (gameDBObject.RequiredObjectsInRoom != null && gameDBObject.RequiredObjectsInRoom.Length > 0)
                    {
                        foreach (var requiredObject in gameDBObject.RequiredObjectsInRoom)
                        {
                            if (room == null)
                            {
                                if (string.IsNullOrEmpty(requiredObject.RoomTag))
                                {
                                    tileObject.m_state.m_placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
                                    if (tileObject.m_state.m_compositeParent != null)
                                    {
                                        compositeObjectsToUpdate.Add(tileObject.m_state.m_compositeParent.GetEntity());
                                    }
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(requiredObject.RoomTag) ||
                                    room.m_roomPersistentData.m_roomType.Entry.HasTag(requiredObject.RoomTag))
                                {
                                    var closestObject = MapScriptInterface.Instance.FindClosestObjectWithTags(
                                        tileObject.m_state.m_position,
                                        room, new[] { requiredObject.Tag });
                                    if (closestObject == null)
                                    {
                                        tileObject.m_state.m_placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
                                        if (tileObject.m_state.m_compositeParent != null)
                                        {
                                            compositeObjectsToUpdate.Add(tileObject.m_state.m_compositeParent.GetEntity());
                                        }

                                        tileObject.GetMissingRequirements().Add(requiredObject.Tag);
                                    }
                                    else
                                    {
                                        var distanceSquared =
                                            (closestObject.m_state.m_position - tileObject.m_state.m_position).LengthSquared();
                                        if (distanceSquared > requiredObject.MaxDistance * requiredObject.MaxDistance)
                                        {
                                            tileObject.m_state.m_placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
                                            if (tileObject.m_state.m_compositeParent != null)
                                            {
                                                compositeObjectsToUpdate.Add(tileObject.m_state.m_compositeParent.GetEntity());
                                            }
                                            tileObject.GetMissingRequirements().Add(requiredObject.Tag);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // These checks override any earlier result with ALLOWED_NOT_ACCESSIBLE; a
                    // transport point is flagged when a center object stands on its stretcher tile
                    // or that tile lies in a different room.
                    if (tileObject.m_state.m_gameDBObject.Entry.BlockedAboveOtherObjects 
                        && m_tileObjects[tilePosition.m_x, tilePosition.m_y].m_centerObject != null)
                    {
                        tileObject.m_state.m_placementValidity = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
                    }
                    if (gameDBObject.HasTag("transport_point"))
                    {
                        if (MapScriptInterface.Instance.GetCenterObjectAt(tileObject.GetDefaultStretcherTile(), tileObject.GetFloorIndex()) != null)
                        {
                            tileObject.m_state.m_placementValidity = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
                        }
                        if (MapScriptInterface.Instance.GetRoomAt(tilePosition, m_floorIndex) !=
                            MapScriptInterface.Instance.GetRoomAt(tileObject.GetDefaultStretcherTile(), m_floorIndex))
                        {
                            tileObject.m_state.m_placementValidity = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
                        }
                    }

                    // Both the object and its tile holder are marked dirty so the new validity is
                    // picked up.
                    tileObject.SetDirty(true);
                    m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);
                }
            }
            // The list may hold the same composite several times; each entry pushes the
            // missing-requirement state to all of that composite's parts.
            foreach (var compositeObject in compositeObjectsToUpdate)
            {
                compositeObject.SetMissingRequirementToAllParts();
            }
        }

        /// <summary>
        /// Wall-type objects act as pillars carrying wall-mounted objects on the four neighbour
        /// slots facing them: [x-1,y].NW, [x+1,y].SE, [x,y-1].NE and [x,y+1].SW. A pillar can go
        /// only when each of those passes CanDeleteWallObject; other objects always can.
        /// </summary>
        private bool CanDeletePillar(TileObject tileObject)
        {
            var objectType = tileObject.m_state.m_gameDBObject.Entry;
            if (objectType.IsWall)
            {
                var objectPosition = tileObject.m_state.m_position;
                if (objectPosition.m_x > 0 && !CanDeleteWallObject(m_tileObjects[objectPosition.m_x - 1, objectPosition.m_y].m_ObjectNW))
                {
                    return false;
                }
                if (objectPosition.m_x < m_size.m_x - 1 && !CanDeleteWallObject(m_tileObjects[objectPosition.m_x + 1, objectPosition.m_y].m_ObjectSE))
                {
                    return false;
                }
                if (objectPosition.m_y > 0 && !CanDeleteWallObject(m_tileObjects[objectPosition.m_x, objectPosition.m_y - 1].m_ObjectNE))
                {
                    return false;
                }
                if (objectPosition.m_y < m_size.m_y - 1 && !CanDeleteWallObject(m_tileObjects[objectPosition.m_x, objectPosition.m_y + 1].m_ObjectSW))
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Removes wall-mounted objects from the same four neighbour slots CanDeletePillar checks
        /// and revalidates each one's area; the bounds tests skip neighbours outside the map.
        /// </summary>
        private void DeletePillar(Vector2i position)
        {
            if (position.m_x > 0)
            {
                var objectNW = m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW;
                if (objectNW != null && objectNW.m_state.m_gameDBObject.Entry.AttachedToWall)
                {
                    objectNW.m_state.m_department.GetEntity().RemoveObject(objectNW);
                    m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW = null;
                    ValidateObjectsInARoom(objectNW.m_state.m_position);
                }
            }
            if (position.m_x < m_size.m_x - 1)
            {
                var objectSE = m_tileObjects[position.m_x + 1, position.m_y].m_ObjectSE;
                if (objectSE != null && objectSE.m_state.m_gameDBObject.Entry.AttachedToWall)
                {
                    objectSE.m_state.m_department.GetEntity().RemoveObject(objectSE);
                    m_tileObjects[position.m_x + 1, position.m_y].m_ObjectSE = null;
                    ValidateObjectsInARoom(objectSE.m_state.m_position);
                }
            }
            if (position.m_y > 0)
            {
                var objectNE = m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE;
                if (objectNE != null && objectNE.m_state.m_gameDBObject.Entry.AttachedToWall)
                {
                    objectNE.m_state.m_department.GetEntity().RemoveObject(objectNE);
                    m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE = null;
                    ValidateObjectsInARoom(objectNE.m_state.m_position);
                }
            }
            if (position.m_y < m_size.m_y - 1)
            {
                var objectSW = m_tileObjects[position.m_x, position.m_y + 1].m_ObjectSW;
                if (objectSW != null && objectSW.m_state.m_gameDBObject.Entry.AttachedToWall)
                {
                    objectSW.m_state.m_department.GetEntity().RemoveObject(objectSW);
                    m_tileObjects[position.m_x, position.m_y + 1].m_ObjectSW = null;
                    ValidateObjectsInARoom(objectSW.m_state.m_position);
                }
            }
        }

        /// <summary>
        /// Removes one layer from a tile per call. A free-standing top object, with no composite or
        /// prefab parent, goes alone together with its department entry, workspace, seating and
        /// optional refund. Otherwise a prefab-owned center removes the whole prefab instance, or a
        /// composite center the whole composite. Locked tiles are left alone. RemoveAllObjects
        /// calls this repeatedly to clear a tile.
        /// </summary>
        public void RemoveObjectsGradually(Vector2i position, bool deleteElevatorsOnOtherFloors, bool doRefund)
        {
            if (m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == Hospital.FLOOR_BLACK_SQUARE)
            {
                return;
            }
            var tileObject = m_tileObjects[position.m_x, position.m_y].GetTopObject();
            if (tileObject != null && tileObject.m_state.m_compositeParent == null && tileObject.m_state.m_prefabParent == null
                && CanDeletePillar(tileObject))
            {
                if (tileObject.m_state.m_department != null)
                {
                    tileObject.m_state.m_department.GetEntity().RemoveObject(tileObject);
                }
                else
                {
                    tileObject.LogWarning("Object with no department!");
                }
                ClearWorkspace(tileObject);
                ResetSitting(tileObject);

                if (doRefund)
                {
                    // Refund is percent × cost / 100 in integer arithmetic, so fractions are
                    // dropped: 50 percent of 1250 pays 625, 50 percent of 5 pays 2.
                    var refundedAmount = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value
                                         * tileObject.m_state.m_gameDBObject.Entry.Cost / 100;
                    Hospital.Instance.Pay(refundedAmount, PaymentCategory.BUILDING_REFUNDS);
                    NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$" + refundedAmount, UISettings.Instance.COLOR_BUDGET_GREEN);
                }

                // A removed pillar takes the wall-mounted objects it carried with it.
                if (tileObject.m_state.m_gameDBObject.Entry.IsWall)
                {
                    DeletePillar(tileObject.m_state.m_position);
                }

                m_tileObjects[position.m_x, position.m_y].RemoveObject(tileObject);
                // The parent's attachment link is cleared so the center object no longer
                // references the removed attachment.
                if (tileObject.m_state.m_attachmentParent != null)
                {
                    tileObject.m_state.m_attachmentParent.GetEntity().m_state.m_attachment = null;
                }
                ValidateObjectsInARoom(position);
            }
            else if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null &&
                m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_prefabParent != null)
            {
                // The prefab is removed whole and dropped from this floor's list. Elevator prefabs
                // tagged "ui_elevators" are also removed from every other floor at the same
                // position; those calls pass false for both flags, so they neither recurse back
                // nor refund.
                if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null &&
                m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_prefabParent != null)
                {
                    var prefabInstance = m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_prefabParent.GetEntity();
                    if (prefabInstance.CanBeDeleted())
                    {
                        prefabInstance.Delete();
                        m_prefabInstances.Remove(prefabInstance);

                        if (prefabInstance.m_persistentData.m_prefabObject != null && prefabInstance.m_persistentData.m_prefabObject.Entry.HasTag("ui_elevators") && deleteElevatorsOnOtherFloors)
                        {
                            // Delete from other floors too
                            foreach (var floor in Hospital.Instance.m_floors)
                            {
                                if (floor != this)
                                {
                                    floor.RemoveObjectsGradually(position, false, false);
                                }
                            }
                        }
                    }
                }
            }
            else if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null)
            {
                // A composite center is removed only when the attachment slot is empty or holds a
                // composite part, and when no part of the composite has a user or owner.
                if (m_tileObjects[position.m_x, position.m_y].m_attachmentObject == null || m_tileObjects[position.m_x, position.m_y].m_attachmentObject.m_state.m_compositeParent != null)
                {
                    if (m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent != null
                        && m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent.GetEntity().GetFirstUser() == null
                        && m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent.GetEntity().GetFirstOwner() == null)
                    {
                        RemoveCompositeObjects(position, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Every employee using this object as work desk has its workspace reset.
        /// </summary>
        public void ClearWorkspace(TileObject tileObject)
        {
            foreach (var character in Hospital.Instance.m_characters)
            {
                var employee = character.GetComponent<EmployeeComponent>();
                if (employee != null)
                {
                    if (employee.m_state.m_workDesk == tileObject)
                    {
                        employee.ResetWorkspace();
                    }
                }
            }
        }

        //-----------------------------------------------------------------------------
        // RemoveCompositeObjects
        //-----------------------------------------------------------------------------
        public void RemoveCompositeObjects(Vector2i position , bool force, bool doRefund)
        {
            // Part positions are collected before anything is removed, because removal clears the
            // part references. When the composite refuses deletion the list stays empty and
            // nothing is removed. Parts are cleared with wall-mounted objects kept and without
            // per-part refunds; any refund is paid once for the whole composite.
            List<Vector2i> compositeParts = new List<Vector2i>();

            if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null 
                && m_tileObjects[position.m_x, position.m_y].m_centerObject .m_state.m_compositeParent != null)
            {
                var compositeObject = m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent.GetEntity();
                if (compositeObject.CanBeDeleted())
                {
                    m_compositeObjects.Remove(compositeObject);

                    if (doRefund)
                    {
                        var refundedAmount = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value
                            * compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.Cost / 100;
                        Hospital.Instance.Pay(refundedAmount, PaymentCategory.BUILDING_REFUNDS);
                        NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$" + refundedAmount, UISettings.Instance.COLOR_BUDGET_GREEN);
                    }

                    if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("ambulance"))
                    {
                        AmbulanceManager.Instance.RemoveAmbulance(compositeObject);
                    }

                    foreach (var compositeObjectPart in compositeObject.m_compositeObjectPersistentData.m_parts)
                    {
                        compositeParts.Add(compositeObjectPart.GetEntity().m_state.m_position);
                    }
                }
            }

            foreach (var compositeObjectPart in compositeParts)
            {
                RemoveAllObjectsInternal(compositeObjectPart, force, false);
                ValidateObjectsInARoom(compositeObjectPart);
            }
        }

        //-----------------------------------------------------------------------------
        // RemoveCompositeObject
        //-----------------------------------------------------------------------------
        public void RemoveCompositeObject(CompositeObject compositeObject)
        {
            // Same as RemoveCompositeObjects for a known composite, without refund, and with force
            // set so parts on locked tiles are removed too.
            List<Vector2i> compositeParts = new List<Vector2i>();

            if (compositeObject.CanBeDeleted())
            {
                m_compositeObjects.Remove(compositeObject);

                if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("ambulance"))
                {
                    AmbulanceManager.Instance.RemoveAmbulance(compositeObject);
                }

                foreach (var compositeObjectPart in compositeObject.m_compositeObjectPersistentData.m_parts)
                {
                    compositeParts.Add(compositeObjectPart.GetEntity().m_state.m_position);
                }
            }

            foreach (var compositeObjectPart in compositeParts)
            {
                RemoveAllObjectsInternal(compositeObjectPart, true, false);
                ValidateObjectsInARoom(compositeObjectPart);
            }
        }

        //-----------------------------------------------------------------------------
        // RemovePrefabInstanceObjects
        //-----------------------------------------------------------------------------
        public void RemovePrefabInstanceObjects(PrefabInstance prefabInstance)
        {
            // Positions are collected first; prefab entries whose entity no longer resolves are
            // logged and skipped. Each position is then cleared fully, wall objects included,
            // without force or refund.
            var prefabParts = new List<Vector2i>();

            foreach (var tileObjectPersistentData in prefabInstance.m_persistentData.m_tileObjects)
            {
                if (!tileObjectPersistentData.CheckEntity())
                {
                    Debug.LogWarning("Object in prefab isntance is missing, probably moved?");
                    continue;
                }
                var prefabPart = tileObjectPersistentData.GetEntity();
                prefabParts.Add(prefabPart.m_state.m_position);
            }

            foreach (var prefabObjectPart in prefabParts)
            {
                RemoveAllObjectsInternal(prefabObjectPart, false, true);
                ValidateObjectsInARoom(prefabObjectPart);
            }
        }

        /// <summary>
        /// Each door of the instance is found in whichever slot of its parent wall holder still
        /// refers to it, destroyed, and the slot cleared.
        /// </summary>
        public void RemovePrefabInstanceDoors(PrefabInstance prefabInstance)
        {
            foreach (var doorPersistentData in prefabInstance.m_persistentData.m_doors)
            {
                var door = doorPersistentData.GetEntity();
                var walls = door.m_parent;
                if (walls.m_doorSE == doorPersistentData)
                {
                    walls.m_doorSE.Destroy();
                    walls.m_doorSE = null;
                }
                else if (walls.m_doorSW == doorPersistentData)
                {
                    walls.m_doorSW.Destroy();
                    walls.m_doorSW = null;
                }
            }
        }

        //-----------------------------------------------------------------------------
        // RemoveAllObjects
        //-----------------------------------------------------------------------------
        public void RemoveAllObjects(Vector2i position)
        {
            // Peels free-standing objects off the tile one per call until only a composite part or
            // nothing remains. The counter stops after 101 attempts, so a top object that never
            // leaves the tile ends the loop with a warning instead of hanging.
            var securityCounter = 0;
            while (m_tileObjects[position.m_x, position.m_y].GetTopObject() != null 
                && m_tileObjects[position.m_x, position.m_y].GetTopObject().m_state.m_compositeParent == null)
            {
                RemoveObjectsGradually(position, true, true);
                securityCounter++;
                if (securityCounter > 100)
                {
                    m_tileObjects[position.m_x, position.m_y].GetTopObject().LogWarning("Failed to delete top object");
                    break;
                }
            }

            var compositeParts = new List<Vector2i>();            

            var destroyCompositeObject = false;
            // Then a composite whose part sits in the center slot is removed whole and its refund
            // paid once.
            if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null
                && m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent != null)
            {
                var compositeObject = m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent.GetEntity();
                if (compositeObject.CanBeDeleted())
                {
                    m_compositeObjects.Remove(compositeObject);

                    if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("ambulance"))
                    {
                        AmbulanceManager.Instance.RemoveAmbulance(compositeObject);
                    }

                    foreach (var compositeObjectPart in compositeObject.m_compositeObjectPersistentData.m_parts)
                    {
                        compositeParts.Add(compositeObjectPart.GetEntity().m_state.m_position);
                    }

                    destroyCompositeObject = true;

                    var refundedAmount = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value
                            * compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.Cost / 100;
                    Hospital.Instance.Pay(refundedAmount, PaymentCategory.BUILDING_REFUNDS);
                    NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$" + refundedAmount, UISettings.Instance.COLOR_BUDGET_GREEN);
                }
            }
            foreach (var compositeObjectPart in compositeParts)
            {
                // Parts are listed only when the composite was deleted, and destroyCompositeObject
                // is then true, so the per-part refund argument is false and no part is refunded
                // on top of the composite.
                RemoveAllObjectsInternal(compositeObjectPart, false, false, !destroyCompositeObject);
                ValidateObjectsInARoom(compositeObjectPart);
            }
        }

        /// <summary>
        /// Clears every character's tie to a removed chair: work chairs are reset, sitters stand up
        /// and their behavior is told, and characters walking over to sit on it stop. Every
        /// character needs a WalkComponent and a Behavior.
        /// </summary>
        private void ResetSitting(TileObject tileObject)
        {
            foreach (var character in Hospital.Instance.m_characters)
            {
                var employee = character.GetComponent<EmployeeComponent>();
                if (employee != null && employee.GetWorkChair() == tileObject)
                {
                    employee.ResetWorkChair();
                }
                if (character.GetComponent<WalkComponent>().IsSittingOn(tileObject))
                {
                    character.GetComponent<WalkComponent>().StandUp();
                    character.GetComponent<WalkComponent>().m_state.m_objectSittingOn = null;
                    character.GetComponent<Behavior>().OnChairDeleted();
                }
                if (character.GetComponent<WalkComponent>().IsWalkingTo(tileObject))
                {
                    character.GetComponent<WalkComponent>().ResetGoSit();
                }
            }
        }

        //-----------------------------------------------------------------------------
        // RemoveAllObjectsInternal
        //-----------------------------------------------------------------------------
        public void RemoveAllObjectsInternal(Vector2i position, bool force, bool clearObjectsOnWalls = true, bool refund = false)
        {
            // Skips locked tiles unless force is set. The center object goes only when it has no
            // attachment and no user or owner; other slots go when their object has a department
            // and no user or owner. Wall-mounted objects stay when clearObjectsOnWalls is false. A
            // center carrying an attachment survives this pass, while the attachment itself may be
            // removed.
            if (!force && m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == Hospital.FLOOR_BLACK_SQUARE)
            {
                return;
            }

            if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null 
                && m_tileObjects[position.m_x, position.m_y].m_attachmentObject == null
                && m_tileObjects[position.m_x, position.m_y].m_centerObject.User == null
                && m_tileObjects[position.m_x, position.m_y].m_centerObject.Owner == null)
            {
                ResetSitting(m_tileObjects[position.m_x, position.m_y].m_centerObject);
                if (m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department != null && 
                    m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department.GetEntity() != null)
                {
                    m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department.GetEntity().RemoveObject(m_tileObjects[position.m_x, position.m_y].m_centerObject);
                    if (refund)
                    {
                        var refundedAmount = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value
                            * m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_gameDBObject.Entry.Cost / 100;
                        Hospital.Instance.Pay(refundedAmount, PaymentCategory.BUILDING_REFUNDS);
                        NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$" + refundedAmount, UISettings.Instance.COLOR_BUDGET_GREEN);
                    }
                }
                else
                {
                    m_tileObjects[position.m_x, position.m_y].m_centerObject.LogWarning("Object with no department!");
                }
                // The slot is cleared even when the object had no department, so it leaves the
                // tile either way.
                m_tileObjects[position.m_x, position.m_y].m_centerObject = null;
            }
            foreach (var tileObject in m_tileObjects[position.m_x, position.m_y].GetAllNonCenterObjects())
            {
                if (!clearObjectsOnWalls && tileObject.m_state.m_gameDBObject.Entry.AttachedToWall)
                {
                    continue;
                } 
                if (tileObject != null && tileObject.m_state.m_department != null && tileObject.User == null && tileObject.Owner == null)
                {
                    tileObject.m_state.m_department.GetEntity().RemoveObject(tileObject);
                    m_tileObjects[position.m_x, position.m_y].RemoveObject(tileObject);
                }
            }
            m_tileObjects[position.m_x, position.m_y].SetDirty(true);
        }

        //-----------------------------------------------------------------------------
        // IsAccessible
        //-----------------------------------------------------------------------------
        public bool IsAccessible(Vector2i currentPosition, Vector2i nextPosition, Vector2i startPosition, Vector2i targetPosition, int accessRightsLevel, bool ignoreObjects)
        {
            // Check out of bounds
            if (nextPosition.m_x < 0 || nextPosition.m_x >= m_size.m_x || nextPosition.m_y < 0 || nextPosition.m_y >= m_size.m_y)
            {
                return false;
            }
            // Decides whether a step from currentPosition to the adjacent nextPosition is allowed
            // at accessRightsLevel: both tiles in the map, the current tile's room and logistics
            // rights not above the level, no closed wall on the crossed edge, no wall around a
            // diagonal step, the current tile's center object letting the walker out, and no
            // procedure holding an intermediate tile.
            if (currentPosition.m_x < 0 || currentPosition.m_x >= m_size.m_x || currentPosition.m_y < 0 || currentPosition.m_y >= m_size.m_y)
            {
                return false;
            }
            if (nextPosition.m_x < 0 || nextPosition.m_x >= m_size.m_x || nextPosition.m_y < 0 || nextPosition.m_y >= m_size.m_y)
            {
                return false;
            }
            
            // Check for patients forbidden areas
            if (((int)m_roomAccessRights[currentPosition.m_x, currentPosition.m_y]) > accessRightsLevel)
            {
                return false;
            }
            // Rights are compared as integers on the tile being left, from both the room and the
            // logistics layer; a walker steps out of a restricted tile only with a level at least
            // that high.
            if (((int)m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[currentPosition.m_x, currentPosition.m_y]) > accessRightsLevel)
            {
                return false;
            }

            // Check for walls
            if (currentPosition.m_x == nextPosition.m_x)
            {    	
                // Moving along y crosses the SW wall stored at the larger y; moving along x
                // crosses the SE wall at the larger x. Example: (5,3) to (5,4) tests
                // walls[5,4].m_wallSW. A walled edge passes only through a door that
                // CanBeOpenedBy(null) accepts.
                int smaller = Math.Max(currentPosition.m_y, nextPosition.m_y);
                if (m_mapPersistentData.m_tileWalls[currentPosition.m_x, smaller].m_wallSW != null)
                {
                    if (m_mapPersistentData.m_tileWalls[currentPosition.m_x, smaller].m_doorSW == null)
                    {
                        return false;
                    }
                    if (!m_mapPersistentData.m_tileWalls[currentPosition.m_x, smaller].m_doorSW.CanBeOpenedBy(null))
                    {
                        return false;
                    }
                }
            }
            if (currentPosition.m_y == nextPosition.m_y)
            {
                int smaller = Math.Max(currentPosition.m_x, nextPosition.m_x);
                if (m_mapPersistentData.m_tileWalls[smaller, currentPosition.m_y].m_wallSE != null)
                {
                    if (m_mapPersistentData.m_tileWalls[smaller, currentPosition.m_y].m_doorSE == null)
                    {
                        return false;
                    }
                    if (!m_mapPersistentData.m_tileWalls[smaller, currentPosition.m_y].m_doorSE.CanBeOpenedBy(null))
                    {
                        return false;
                    }
                }
            }
            // Check diagonal movement - disallow moving between two diagonal walls
            if (currentPosition.m_x != nextPosition.m_x && currentPosition.m_y != nextPosition.m_y)
            {
                // A diagonal step needs all four edges around the two-by-two block wall-free;
                // IsAccessibleIgnoreDoors treats walls with doors as closed, so diagonal steps
                // never pass through doorways.
                if (!IsAccessibleIgnoreDoors(new Vector2i(currentPosition.m_x, currentPosition.m_y), new Vector2i(currentPosition.m_x, nextPosition.m_y))
                || !IsAccessibleIgnoreDoors(new Vector2i(currentPosition.m_x, currentPosition.m_y), new Vector2i(nextPosition.m_x, currentPosition.m_y))
                || !IsAccessibleIgnoreDoors(new Vector2i(nextPosition.m_x, nextPosition.m_y), new Vector2i(currentPosition.m_x, nextPosition.m_y))
                || !IsAccessibleIgnoreDoors(new Vector2i(nextPosition.m_x, nextPosition.m_y), new Vector2i(nextPosition.m_x, currentPosition.m_y)))
                {
                    return false;
                }         
            }

            // Check for objects - only the original tile - other objects are checked at Object approach
            if (!ignoreObjects
                && m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject != null
                && !m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.NonBlocking
                && !m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.CanBeAccessedFrom(nextPosition, this))
            {
                // Non-blocking center objects never stop the step; a blocking one lets the walker
                // leave only toward tiles its CanBeAccessedFrom accepts.
                return false;
            }

            // Critical areas recording
            if (currentPosition != startPosition && currentPosition != targetPosition)
            {
                // Tiles held by a procedure script are off limits except as the path's start or
                // target.
                if (m_mapPersistentData.m_tiles[currentPosition.m_x, currentPosition.m_y].m_user != null &&
                    m_mapPersistentData.m_tiles[currentPosition.m_x, currentPosition.m_y].m_user.GetEntity() is ProcedureScript)
                {
                    return false;
                }
            }

            return true;
        }

        //-----------------------------------------------------------------------------
        // IsAccessible
        //-----------------------------------------------------------------------------
        public bool IsAccessibleIgnoreDoors(Vector2i startPosition, Vector2i endPosition)
        {
            // Check out of bounds
            if (startPosition.m_x < 0 || startPosition.m_x >= m_size.m_x || startPosition.m_y < 0 || startPosition.m_y >= m_size.m_y)
            {
                return false;
            }
            if (endPosition.m_x < 0 || endPosition.m_x >= m_size.m_x || endPosition.m_y < 0 || endPosition.m_y >= m_size.m_y)
            {
                return false;
            }            
            if (startPosition == endPosition)
            {
                return true;
            }
            // Any wall, with or without a door, counts as closed. Only the edge at the larger
            // coordinate along the shared axis is tested, so the check suits adjacent tiles;
            // positions differing on both axes pass with no wall test.
            if (startPosition.m_x == endPosition.m_x)
            {
                int smaller = Math.Max(startPosition.m_y, endPosition.m_y);
                if (m_mapPersistentData.m_tileWalls[startPosition.m_x, smaller].m_wallSW != null)
                {
                    return false;
                }
            }
            if (startPosition.m_y == endPosition.m_y)
            {
                int smaller = Math.Max(startPosition.m_x, endPosition.m_x);
                if (m_mapPersistentData.m_tileWalls[smaller, startPosition.m_y].m_wallSE != null)
                {
                    return false;
                }
            }
            return true;
        }

        //-----------------------------------------------------------------------------
        // UpdateStaticNavigationData
        //-----------------------------------------------------------------------------
        public void UpdateStaticNavigationData()
        {
            // Rebuilds static cost, look-ahead costs and room access rights for every tile. Each
            // tile's cost is computed before its look-ahead, which adds to it; the look-ahead
            // reads neighbours' walls and objects directly rather than their costs, so tile order
            // does not matter. Room rights default to PEDESTRIAN and take the room type's rights
            // only when above PATIENT.
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    UpdateStaticMovementCost(new Vector2i(i, j));
                    UpdateStaticLookAheadMovementCost(new Vector2i(i, j));
                    m_roomAccessRights[i, j] = AccessRights.PEDESTRIAN;
                    if (m_roomTiles[i, j] != null && m_roomTiles[i, j].m_roomPersistentData.m_roomType.Entry.AccessRights > AccessRights.PATIENT)
                    {
                        m_roomAccessRights[i, j] = m_roomTiles[i, j].m_roomPersistentData.m_roomType.Entry.AccessRights;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes each room's light level against this floor.
        /// </summary>
        public void UpdateRoomLights()
        {
            foreach (var room in m_rooms)
            {
                room.UpdateLightLevel(this);
            }
        }

        //-----------------------------------------------------------------------------
        // UpdateStaticMovementCost
        //-----------------------------------------------------------------------------
        void UpdateStaticMovementCost(Vector2i position)
        {
            // Static cost = floor PathCost + 50 for a blocking object, or 10 for any other object
            // in the center or edge slots, + 20 when a passable door with SlideDirection 0 sits in
            // one of four nearby wall slots with an opening offset of the tested sign. Only the
            // first matching door counts. Example: PathCost 1, a non-blocking object and such a
            // door give 31.
            var cost = 0f;
            var extraCost = 0f;

            if (position.m_x > 0 && position.m_y > 0 && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_doorSE != null &&
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_doorSE.m_state.m_gameDBDoor.Entry.Passable &&
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_doorSE.m_state.m_gameDBDoor.Entry.OpeningZOffsetSE > 0f &&
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_doorSE.m_state.m_gameDBDoor.Entry.SlideDirection == 0)
            {
                cost = 20f;
            }
            else if (position.m_x > 0 && position.m_y > 0 && m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_doorSW != null &&
                m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.Passable &&
                m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.OpeningZOffsetSW > 0f &&
                m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.SlideDirection == 0)
            {
                cost = 20f;
            }
            else if (position.m_x < m_size.m_x - 1 && position.m_y < m_size.m_y - 1 && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSE != null &&
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSE.m_state.m_gameDBDoor.Entry.Passable &&
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSE.m_state.m_gameDBDoor.Entry.OpeningZOffsetSE <= 0f &&
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSE.m_state.m_gameDBDoor.Entry.SlideDirection == 0)
            {
                cost = 20f;
            }
            else if (position.m_x < m_size.m_x - 1 && position.m_y < m_size.m_y - 1 && m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSW != null &&
                m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.Passable &&
                m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.OpeningZOffsetSW <= 0f &&
                m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.SlideDirection == 0)
            {
                cost = 20f;
            }
            
            var blocking = (IsAnyBlockingObjectAt(position) ? 50 : (IsAnyObjectAt(position) ? 10 : 0));
            m_movementCost[position.m_x, position.m_y] = m_mapPersistentData.m_tiles[position.m_x, position.m_y].FloorType.PathCost + blocking + cost + extraCost;
        }

        //-----------------------------------------------------------------------------
        // UpdateStaticLookAheadMovementCost
        //-----------------------------------------------------------------------------
        void UpdateStaticLookAheadMovementCost(Vector2i position)
        {
            // Penalises walls and blocking objects up to two tiles ahead on one axis: 10 for a
            // wall, 5 for a wall with a door, 10 for a blocking object, nearest hit first. SE
            // looks toward x-1 and x-2, SW toward y-1 and y-2, NW toward x+1 and x+2, NE toward
            // y+1 and y+2. Example: static cost 4 and a door on this tile's SE edge give 9 in the
            // SE array.
            byte lookAheadCost = 0;
            if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSE != null)
            {
                lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE != null ? 5 : 10);
            }
            else if (position.m_x > 0 && position.m_y > 0 && m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_wallSE != null)
            {
                lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_doorSE != null ? 5 : 10);
            }
            else if (position.m_x > 0 && position.m_y > 0 && IsAnyBlockingObjectAt(new Vector2i(position.m_x - 1, position.m_y)))
            {
                lookAheadCost = 10;
            }
            else if (position.m_x > 1 && position.m_y > 0 && m_mapPersistentData.m_tileWalls[position.m_x - 2, position.m_y].m_wallSE != null)
            {
                lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x - 2, position.m_y].m_doorSE != null ? 5 : 10);
            }
            else if (position.m_x > 1 && position.m_y > 0 && IsAnyBlockingObjectAt(new Vector2i(position.m_x - 2, position.m_y)))
            {
                lookAheadCost = 10;
            }
            // The float base cost is added and the sum cast to byte, dropping any fraction.
            m_movementCostLookAheadSE[position.m_x, position.m_y] = (byte)(lookAheadCost + m_movementCost[position.m_x, position.m_y]);

            byte lookAheadCost2 = 0;
            if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSW != null)
            {
                lookAheadCost2 = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW != null ? 5 : 10);
            }
            else if (position.m_x > 0 && position.m_y > 0 && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_wallSW != null)
            {
                lookAheadCost2 = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_doorSW != null ? 5 : 10);
            }
            else if (position.m_x > 0 && position.m_y > 0 && IsAnyBlockingObjectAt(new Vector2i(position.m_x, position.m_y - 1)))
            {
                lookAheadCost2 = 10;
            }
            else if (position.m_x > 0 && position.m_y > 1 && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 2].m_wallSW != null)
            {
                lookAheadCost2 = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 2].m_doorSW != null ? 5 : 10);
            }
            else if (position.m_x > 0 && position.m_y > 1 && IsAnyBlockingObjectAt(new Vector2i(position.m_x, position.m_y - 2)))
            {
                lookAheadCost2 = 10;
            }
            m_movementCostLookAheadSW[position.m_x, position.m_y] = (byte)(lookAheadCost2 + m_movementCost[position.m_x, position.m_y]);

            // NW and NE are written only away from the last two rows and columns; elsewhere they
            // keep their earlier value, zero from allocation on a fresh floor.
            if (position.m_x < m_size.m_x - 2 && position.m_y < m_size.m_y - 2)
            {
                byte lookAheadCost3 = 0;
                // Unlike SE and SW, this side tests both wall edges before either object tile.
                if (m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_wallSE != null)
                {
                    lookAheadCost3 = (byte)(m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE != null ? 5 : 10);
                }
                else if (m_mapPersistentData.m_tileWalls[position.m_x + 2, position.m_y].m_wallSE != null)
                {
                    lookAheadCost3 = (byte)(m_mapPersistentData.m_tileWalls[position.m_x + 2, position.m_y].m_doorSE != null ? 5 : 10);
                }
                else if (IsAnyBlockingObjectAt(new Vector2i(position.m_x + 1, position.m_y)))
                {
                    lookAheadCost3 = 10;
                }
                else if (IsAnyBlockingObjectAt(new Vector2i(position.m_x + 2, position.m_y)))
                {
                    lookAheadCost3 = 10;
                }
                m_movementCostLookAheadNW[position.m_x, position.m_y] = (byte)(lookAheadCost3 + m_movementCost[position.m_x, position.m_y]);
            }

            if (position.m_x < m_size.m_x - 2 && position.m_y < m_size.m_y - 2)
            {
                byte lookAheadCost4 = 0;
                if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_wallSW != null)
                {
                    lookAheadCost4 = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW != null ? 5 : 10);
                }
                else if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 2].m_wallSW != null)
                {
                    lookAheadCost4 = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 2].m_doorSW != null ? 5 : 10);
                }
                else if (IsAnyBlockingObjectAt(new Vector2i(position.m_x, position.m_y + 1)))
                {
                    lookAheadCost4 = 10;
                }
                else if (IsAnyBlockingObjectAt(new Vector2i(position.m_x, position.m_y + 2)))
                {
                    lookAheadCost4 = 10;
                }
                m_movementCostLookAheadNE[position.m_x, position.m_y] = (byte)(lookAheadCost4 + m_movementCost[position.m_x, position.m_y]);
            }
        }

        //-----------------------------------------------------------------------------
        // GetMovementCost
        //-----------------------------------------------------------------------------
        public float GetMovementCost(Vector2i position, int preferredAccessRights)
        {
            // Cost = congestion (0.25 per grid object, capped at 5 objects, so at most 1.25) +
            // static cost + 5 when the tile has a user + how far the stricter of room and
            // logistics rights exceeds preferredAccessRights. Example: 3 objects, static 11 and
            // rights two steps above the preference give 0.75 + 11 + 2 = 13.75.
            var congestionCost = 0.25f * Math.Min(m_grid.GetObjectCount(position), 5);
            var dynamicCost = (m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user != null ? 5 : 0);

            var roomAccessCost = Math.Max(0, Math.Max((int) m_roomAccessRights[position.m_x, position.m_y],
                                                      (int) m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[position.m_x, position.m_y])
                                              - preferredAccessRights);
            return congestionCost + m_movementCost[position.m_x, position.m_y] + dynamicCost + roomAccessCost;
        }

        //-----------------------------------------------------------------------------
        // GetMovementCost
        //-----------------------------------------------------------------------------
        public float GetMovementCost(Vector2i position, Direction direction)
        {
            // Same congestion and user terms added to a look-ahead array chosen by direction: NE
            // reads SW, SW reads NE, SE reads NW, NW reads SE. Any other direction costs 1.
            var congestionCost = 0.25f * Math.Min(m_grid.GetObjectCount(position), 5);
            var dynamicCost = (m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user != null ? 5 : 0);

            switch (direction)
            {
                case Direction.NE:
                    return m_movementCostLookAheadSW[position.m_x, position.m_y] + congestionCost + dynamicCost;
                case Direction.SW:
                    return m_movementCostLookAheadNE[position.m_x, position.m_y] + congestionCost + dynamicCost;
                case Direction.SE:
                    return m_movementCostLookAheadNW[position.m_x, position.m_y] + congestionCost + dynamicCost;
                case Direction.NW:
                    return m_movementCostLookAheadSE[position.m_x, position.m_y] + congestionCost + dynamicCost;
            }
            return 1;
        }

        //-----------------------------------------------------------------------------
        // GetSize
        //-----------------------------------------------------------------------------
        public Vector2i GetSize()
        {
            return m_size;
        }
        
        //-----------------------------------------------------------------------------
        // IsThroughDoor
        //-----------------------------------------------------------------------------
        public bool IsThroughDoor(Vector2i position, Direction direction)
        {
            // Maps a direction to the edge crossed: SW checks the SW door at y+1, SE the SE door
            // at x+1, NW this tile's SE door, NE its SW door. SW and SE read index +1 without
            // bounds checks, so position must not lie on the last row or column for them.
            switch (direction)
            {
                case Direction.SW:
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW != null)
                    {
                        return true;
                    }
                    break;
                case Direction.SE:
                    if (m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE != null)
                    {
                        return true;
                    }
                    break;
                case Direction.NW:
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE != null)
                    {
                        return true;
                    }
                    break;
                case Direction.NE:
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW != null)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        //-----------------------------------------------------------------------------
        // OpenDoor
        //-----------------------------------------------------------------------------
        public void OpenDoor(Vector2i position, Direction direction)
        {
            // Same edge mapping as IsThroughDoor, with bounds checks on the +1 cases; a missing
            // door is ignored.
            switch (direction)
            {
                case Direction.SW:
                    if (position.m_y < m_size.m_y -1 && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW != null)
                    {
                        m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW.OpenDoor(true);
                    }
                    break;
                case Direction.SE:
                    if (position.m_x < m_size.m_x - 1 && m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE != null)
                    {
                        m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE.OpenDoor(true);
                    }
                    break;
                case Direction.NW:
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE != null)
                    {
                        m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE.OpenDoor(true);
                    }
                    break;
                case Direction.NE:
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW != null)
                    {
                        m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW.OpenDoor(true);
                    }
                    break;
            }
        }

        //-----------------------------------------------------------------------------
        // CreateEntityListSave
        //-----------------------------------------------------------------------------
        public EntityListSave CreateEntityListSave()
        {
            // Serialises in a fixed order: this floor's characters, then per tile the center
            // object before its attachment, edge objects and doors, then moving objects,
            // composites, prefab instances and rooms. LoadEntities places an attachment only if
            // its tile's center is already loaded, which this order provides.
            Debug.Log(EntityManager.GetInstance().ToString());
            var entityListSave = new EntityListSave();

            // Serialize characters
            foreach (var character in GetCharacters())
            {
                var entitySave = new EntitySave(character);
                entityListSave.m_entities.Add(entitySave);
            }

            // Serialize static objects
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    if (m_tileObjects[i, j].m_centerObject != null)
                    {
                        var entitySave = new EntitySave(m_tileObjects[i, j].m_centerObject);
                        entityListSave.m_entities.Add(entitySave);
                    }
                    if (m_tileObjects[i, j].m_attachmentObject != null)
                    {
                        var entitySave = new EntitySave(m_tileObjects[i, j].m_attachmentObject);
                        entityListSave.m_entities.Add(entitySave);
                    }
                    if (m_tileObjects[i, j].m_ObjectNW != null)
                    {
                        var entitySave = new EntitySave(m_tileObjects[i, j].m_ObjectNW);
                        entityListSave.m_entities.Add(entitySave);
                    }
                    if (m_tileObjects[i, j].m_ObjectNE != null)
                    {
                        var entitySave = new EntitySave(m_tileObjects[i, j].m_ObjectNE);
                        entityListSave.m_entities.Add(entitySave);
                    }
                    if (m_tileObjects[i, j].m_ObjectSE != null)
                    {
                        var entitySave = new EntitySave(m_tileObjects[i, j].m_ObjectSE);
                        entityListSave.m_entities.Add(entitySave);
                    }
                    if (m_tileObjects[i, j].m_ObjectSW != null)
                    {
                        var entitySave = new EntitySave(m_tileObjects[i, j].m_ObjectSW);
                        entityListSave.m_entities.Add(entitySave);
                    }

                    if (m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null)
                    {
                        var entitySave = new EntitySave(m_mapPersistentData.m_tileWalls[i, j].m_doorSE);
                        entityListSave.m_entities.Add(entitySave);
                    }
                    if (m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null)
                    {
                        var entitySave = new EntitySave(m_mapPersistentData.m_tileWalls[i, j].m_doorSW);
                        entityListSave.m_entities.Add(entitySave);
                    }
                }
            }
            // Serialize dynamic objects
            foreach (var movingObject in m_movingObjects)
            {
                var entitySave = new EntitySave(movingObject);
                entityListSave.m_entities.Add(entitySave);
            }

            // Serialize composite objects
            foreach (var compositeObject in m_compositeObjects)
            {
                var entitySave = new EntitySave(compositeObject);
                entityListSave.m_entities.Add(entitySave);
            }

            // Serialize prefab instances
            foreach (var prefabInstance in m_prefabInstances)
            {
                var entitySave = new EntitySave(prefabInstance);
                entityListSave.m_entities.Add(entitySave);
            }

            // Serialize rooms
            foreach (var room in m_rooms)
            {
                var entitySave = new EntitySave(room);
                entityListSave.m_entities.Add(entitySave);
            }

            return entityListSave;
        }

        //-----------------------------------------------------------------------------
        // Destroy
        //-----------------------------------------------------------------------------
        public void Destroy()
        {
            // Destroys rooms, resets the grid and destroys every tile holder and wall holder; the
            // moving, composite and prefab lists are left as they are.
            foreach (var room in m_rooms)
            {
                room.Destroy();
            }
            m_rooms.Clear();

            m_grid.Reset();

            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    m_tileObjects[i, j].Destroy();
                    m_mapPersistentData.m_tileWalls[i, j].Destroy();
                }
            }
        }

        #region Real Load

        //-----------------------------------------------------------------------------
        // LoadEntities
        //-----------------------------------------------------------------------------
        public void LoadEntities(EntityListSave save)
        {
            // Rebuilds runtime structures from a save. Department data found here is skipped. Tile
            // objects go to the moving list or the slot matching their placement; composites,
            // prefab instances and rooms join their lists, rooms also marking their tiles; doors
            // go into the wall-holder slot for their orientation. Every loaded entity with a
            // GridComponent joins the grid.
            foreach (var entitySave in save.m_entities)
            {
                if (entitySave.m_persistentData is DepartmentPersistentData)
                {
                    Debug.LogWarning("Department data in map data - old format, skipping.");
                    continue;
                }

                // The entity factory builds each entity against this floor; a null result is
                // skipped without a warning.
                var entity = LopitalEntityFactory.LoadEntity(entitySave, this);
                if (entity != null)
                {
                    // Entity types numbered below CharacterLast are loaded as characters.
                    if (EntityIDHumanReadable.GetType(entity.GetEntityID()) < (uint) LopitalTypes.CharacterLast)
                    {
                        Hospital.Instance.m_characters.Add(entity);
                        PortraitManager.Instance.CreatePortraitSlot(entity);
                    }
                    else if (entity is TileObject)
                    {
                        var tileObject = (TileObject)entity;
                        var objectPosition = tileObject.m_state.m_position;

                        tileObject.SetDirty(true);
                        // Moving objects stay out of the tile slots.
                        if (tileObject.m_state.m_moving)
                        {
                            m_movingObjects.Add(tileObject);
                        }
                        else if (tileObject.m_state.m_gameDBObject.Entry.PlacedToEdge)
                        {
                            switch (tileObject.Orientation)
                            {
                                case Direction.NW:
                                    m_tileObjects[objectPosition.m_x, objectPosition.m_y].m_ObjectNW = tileObject;
                                    break;
                                case Direction.NE:
                                    m_tileObjects[objectPosition.m_x, objectPosition.m_y].m_ObjectNE = tileObject;
                                    break;
                                case Direction.SE:
                                    m_tileObjects[objectPosition.m_x, objectPosition.m_y].m_ObjectSE = tileObject;
                                    break;
                                case Direction.SW:
                                    m_tileObjects[objectPosition.m_x, objectPosition.m_y].m_ObjectSW = tileObject;
                                    break;
                                default:
                                    Debug.Log("Illegal orientation of " + tileObject.Name + ": " + tileObject.Orientation);
                                    break;
                            }
                        }
                        else if (tileObject.m_state.m_gameDBObject.Entry.AttachedToObject)
                        {
                            // An attachment whose tile has no center object, or whose center lost
                            // its slot, is logged and not placed; in the second case the center's
                            // link to it is cleared.
                            if (m_tileObjects[objectPosition.m_x, objectPosition.m_y].m_centerObject == null)
                            {
                                Debug.LogWarning("Attachement on deleted object at " + objectPosition.m_x + "," + objectPosition.m_y + ": " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID);
                            }
                            else if (m_tileObjects[objectPosition.m_x, objectPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AttachmentSlot == null)
                            {
                                Debug.LogWarning("Deleted attachement slot from object, ignoring attachment on " + m_tileObjects[objectPosition.m_x, objectPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.DatabaseID);
                                m_tileObjects[objectPosition.m_x, objectPosition.m_y].m_centerObject.m_state.m_attachment = null;
                            }
                            else
                            {
                                m_tileObjects[objectPosition.m_x, objectPosition.m_y].m_attachmentObject = tileObject;
                            }
                        }
                        else
                        {
                            m_tileObjects[objectPosition.m_x, objectPosition.m_y].m_centerObject = tileObject;
                        }
                    }
                    else if (entity is CompositeObject)
                    {
                        var compositeObject = entity as CompositeObject;
                        m_compositeObjects.Add(compositeObject);
                    }
                    else if (entity is Room)
                    {
                        var room = entity as Room;
                        m_rooms.Add(room);
                        MarkTiles(room);
                    }
                    else if (entity is PrefabInstance)
                    {
                        m_prefabInstances.Add(entity as PrefabInstance);
                    }
                    else if (entity is Door)
                    {
                        // NE and SW doors go into the SW slot, SE and NW doors into the SE slot,
                        // and the door gets its wall holder as parent. Any other orientation
                        // throws ArgumentOutOfRangeException and ends the load.
                        var door = entity as Door;
                        switch (door.m_state.m_orientation)
                        {
                            case Direction.NE:
                            case Direction.SW:
                                m_mapPersistentData.m_tileWalls[door.m_state.m_position.m_x, door.m_state.m_position.m_y].m_doorSW = door;
                                door.m_parent = m_mapPersistentData.m_tileWalls[door.m_state.m_position.m_x, door.m_state.m_position.m_y];
                                break;
                            case Direction.SE:
                            case Direction.NW:
                                m_mapPersistentData.m_tileWalls[door.m_state.m_position.m_x, door.m_state.m_position.m_y].m_doorSE = door;
                                door.m_parent = m_mapPersistentData.m_tileWalls[door.m_state.m_position.m_x, door.m_state.m_position.m_y];
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    if (entity.GetComponent<GridComponent>() != null)
                    {
                        m_grid.AddGridObject(entity.GetComponent<GridComponent>());
                    }
                }
            }
            Debug.Log(EntityManager.GetInstance().ToString());
        }

        /// <summary>
        /// Post-load repairs: prune composite parts whose entity is gone, run PostLoad on walkers,
        /// move an employee from User to Owner of its desk when only the User link is set, and
        /// rebuild a missing foundations layer.
        /// </summary>
        public void ValidateLoad()
        {
            // Remove deleted elements
            foreach (var compositeObject in m_compositeObjects)
            {
                // The index advances only when the part is kept, since RemoveAt shifts the later
                // parts down.
                for (var i = 0; i < compositeObject.m_compositeObjectPersistentData.m_parts.Count; )
                {
                    if (!compositeObject.m_compositeObjectPersistentData.m_parts[i].CheckEntity())
                    {
                        compositeObject.m_compositeObjectPersistentData.m_parts.RemoveAt(i);
                        Debug.LogWarning("Deleted missing part of composite object " + compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID);
                        continue;
                    }
                    ++i;
                }
            }

            foreach (var character in GetCharacters())
            {
                if (character.GetComponent<WalkComponent>() != null)
                {
                    character.GetComponent<WalkComponent>().PostLoad();
                }

                var employeeComponent = character.GetComponent<EmployeeComponent>();
                // The desk reference is dereferenced for every employee, so m_workDesk must be
                // non-null here.
                if (employeeComponent != null && employeeComponent.m_state.m_workDesk.GetEntity() != null
                    && employeeComponent.m_state.m_workDesk.GetEntity().User == character
                    && employeeComponent.m_state.m_workDesk.GetEntity().Owner != character)
                {
                    // Convert old workDesk
                    employeeComponent.m_state.m_workDesk.GetEntity().User = null;
                    employeeComponent.m_state.m_workDesk.GetEntity().Owner = character;
                }
            }

            // Ensure mostly correct foundations layer fro old save files
            if (m_mapPersistentData.m_foundationsLayer.m_missingInMap)
            {
                Debug.LogWarning("Missing foundations layer, fixing.");
                // Missing foundations are rebuilt from floor types, outdoor types becoming
                // FLOOR_GRASS and the rest FLOOR_FOUNDATIONS. FloodFill then spreads only from
                // cells holding 1 into cells holding 2 across wall-free edges, so what it changes
                // depends on the values of those two constants.
                m_mapPersistentData.m_foundationsLayer.m_foundations = new byte[m_size.m_x, m_size.m_y];

                for (var i = 0; i < m_size.m_x; i++)
                {
                    for (var j = 0; j < m_size.m_y; j++)
                    {
                        m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] = m_mapPersistentData.m_tiles[i, j].FloorType.Outdoors ? Hospital.FLOOR_GRASS : Hospital.FLOOR_FOUNDATIONS;
                    }
                }
                FloodFill(m_mapPersistentData.m_foundationsLayer.m_foundations);

                m_mapPersistentData.m_foundationsLayer.m_missingInMap = false;
            }
        }

        /// <summary>
        /// Seeds the staff grid and floods it with STAFF rights. On the ground floor the seeds are
        /// four cells near the map corners; above it, each tile whose center object is tagged
        /// "elevator" is a seed. FloodFillAllowDoors treats cells holding 1 as seeds and 2 as
        /// unreached, so the values of these two constants decide how the fill sees each cell.
        /// </summary>
        public void ValidateAccessibility()
        {
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    if (m_floorIndex == 0)
                    {
                        m_accessibility[i, j] = Hospital.FLOOR_FOUNDATIONS;
                    }
                    else if (m_tileObjects[i, j].m_centerObject != null
                             && m_tileObjects[i, j].m_centerObject.HasTag("elevator"))
                    {
                        m_accessibility[i, j] = Hospital.FLOOR_GRASS;
                    }
                    else
                    {
                        m_accessibility[i, j] = Hospital.FLOOR_FOUNDATIONS;
                    }
                }
            }
            if (m_floorIndex == 0)
            {
                // Ground-floor seeds: (1,1), (size.x-2, 0), (size.x-2, size.y-2) and (1,
                // size.y-2); on a 64 by 64 map that is (1,1), (62,0), (62,62) and (1,62).
                m_accessibility[1, 1] = Hospital.FLOOR_GRASS;
                m_accessibility[m_size.m_x - 2, 0] = Hospital.FLOOR_GRASS;
                m_accessibility[m_size.m_x - 2, m_size.m_y - 2] = Hospital.FLOOR_GRASS;
                m_accessibility[1, m_size.m_y - 2] = Hospital.FLOOR_GRASS;
            }

            FloodFillAllowDoors(m_accessibility, AccessRights.STAFF);
        }

        /// <summary>
        /// Same seeding as ValidateAccessibility, flooded with PATIENT rights, so rooms and
        /// logistics zones above that level stop the fill.
        /// </summary>
        public void ValidateAccessibilityPatients()
        {
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    if (m_floorIndex == 0)
                    {
                        m_accessibilityPatients[i, j] = Hospital.FLOOR_FOUNDATIONS;
                    }
                    else if (m_tileObjects[i, j].m_centerObject != null
                             && m_tileObjects[i, j].m_centerObject.HasTag("elevator"))
                    {
                        m_accessibilityPatients[i, j] = Hospital.FLOOR_GRASS;
                    }
                    else
                    {
                        m_accessibilityPatients[i, j] = Hospital.FLOOR_FOUNDATIONS;
                    }
                }
            }

            if (m_floorIndex == 0)
            {
                m_accessibilityPatients[1, 1] = Hospital.FLOOR_GRASS;
                m_accessibilityPatients[m_size.m_x - 2, 0] = Hospital.FLOOR_GRASS;
                m_accessibilityPatients[m_size.m_x - 2, m_size.m_y - 2] = Hospital.FLOOR_GRASS;
                m_accessibilityPatients[1, m_size.m_y - 2] = Hospital.FLOOR_GRASS;
            }

            FloodFillAllowDoors(m_accessibilityPatients, AccessRights.PATIENT);
        }
        #endregion

        #region Map Building

        //-----------------------------------------------------------------------------
        // ClearPreviewObjects
        //-----------------------------------------------------------------------------
        public void ClearPreviewObjects()
        {
            m_previewObjects.Clear();
            m_previewDoor.m_doorType = null;
        }

        //-----------------------------------------------------------------------------
        // AddPreviewObject
        //-----------------------------------------------------------------------------
        public void AddPreviewObject(TileObjectPreview previewObject)
        {
            m_previewObjects.Add(previewObject);
        }

        //-----------------------------------------------------------------------------
        // Validate
        //-----------------------------------------------------------------------------
        public void Validate()
        {
            // Per tile, repairs each object's references and then revalidates placement around the
            // tile; ValidateObjectsInARoom covers a whole room each time, so a 20-tile room is
            // revalidated 20 times. Then moving objects, legacy opposite walls, rooms, character
            // departments and desks, and composite objects are checked.
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    var tileObjects = m_tileObjects[i, j].GetAllObjects();
                    foreach (var tileObject in tileObjects)
                    {
                        ValidateObject(tileObject, i, j);
                    }
                    ValidateObjectsInARoom(new Vector2i(i, j));
                }
            }

            foreach (var movingObject in m_movingObjects)
            {
                ValidateObject(movingObject, movingObject.m_state.m_position.m_x, movingObject.m_state.m_position.m_y);
            }

            // Backward compatibility for old opposite walls
            for (var i = 0; i < m_size.m_x; i++)
            {
                // Walls without opposite-side data take the main wall type for that side.
                for (var j = 0; j < m_size.m_y; j++)
                {
                    if (m_mapPersistentData.m_tileWalls[i, j].m_wallSW != null && m_mapPersistentData.m_tileWalls[i, j].m_wallSWOpposite == null)
                    {
                        m_mapPersistentData.m_tileWalls[i, j].m_wallSWOpposite = m_mapPersistentData.m_tileWalls[i, j].m_wallSW;
                    }
                    if (m_mapPersistentData.m_tileWalls[i, j].m_wallSE != null && m_mapPersistentData.m_tileWalls[i, j].m_wallSEOpposite == null)
                    {
                        m_mapPersistentData.m_tileWalls[i, j].m_wallSEOpposite = m_mapPersistentData.m_tileWalls[i, j].m_wallSE;
                    }
                }
            }

            ValidateRooms();

            foreach (var character in Hospital.Instance.m_characters)
            {
                BehaviorPatient behaviorPatient = character.GetComponent<BehaviorPatient>();
                if (behaviorPatient != null)
                {
                    if (behaviorPatient.m_state.m_department == null)
                    {
                        Debug.LogWarning("Patient " + character.GetEntityID() + " has been assigned to default department.");
                        behaviorPatient.m_state.m_department = Hospital.Instance.m_defaultDepartment;
                    }
                }
                var employeeComponent = character.GetComponent<EmployeeComponent>();
                if (employeeComponent != null)
                {
                    if (employeeComponent.m_state.m_department == null)
                    {
                        Debug.LogWarning("Character " + character.GetEntityID() + " has been assigned to default department.");
                        employeeComponent.m_state.m_department = Hospital.Instance.m_defaultDepartment;
                    }
                    if (!employeeComponent.m_state.m_workDesk.CheckEntity())
                    {
                        Debug.LogWarning("Broken m_workDesk has been removed from " + character.GetEntityID());
                        employeeComponent.m_state.m_workDesk = null;
                    }
                }
            }

            // Composites are gathered in a separate list and removed afterwards, because removing
            // from m_compositeObjects while enumerating it would throw. A composite is dropped
            // when a part is missing, its position is zero, it has no parts, or a part belongs to
            // another composite. An exception inside a check also drops it.
            var compositeObjectsToBeDeleted = new List<CompositeObject>();
            foreach (var compositeObject in m_compositeObjects)
            {
                try
                {
                    foreach (var compositeObjectPart in compositeObject.m_compositeObjectPersistentData.m_parts)
                    {
                        if (compositeObjectPart.GetEntity() == null)
                        {
                            compositeObject.LogWarning("Removed composite object with a missing part: " + compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID
                                                        + " part: " + compositeObjectPart.m_entityID);
                            compositeObjectsToBeDeleted.Add(compositeObject);
                            break;
                        }                        
                    }

                    // The position is restored from the first part before the composite is queued
                    // for removal anyway; with an empty part list the index throws and the catch
                    // queues it instead.
                    if (compositeObject.m_compositeObjectPersistentData.m_position == Vector2i.ZERO_VECTOR)
                    {
                        compositeObject.LogWarning("Removed deprecated composite object missing position");
                        compositeObject.m_compositeObjectPersistentData.m_position = compositeObject.m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_position;
                        compositeObjectsToBeDeleted.Add(compositeObject);
                    }
                    if (compositeObject.m_compositeObjectPersistentData.m_parts.Count == 0)
                    {
                        compositeObject.LogWarning("Removed composite object with no parts");
                        compositeObjectsToBeDeleted.Add(compositeObject);
                    }
                }                
                catch
                {
                    Debug.LogWarning("Removed composite object of invalid type " + compositeObject.m_compositeObjectPersistentData.m_compositeObject);
                    compositeObjectsToBeDeleted.Add(compositeObject);
                }
            }
            // Parts are dereferenced without null checks here; a part that failed the first pass
            // throws and the catch queues the composite again. Duplicates are harmless since
            // List.Remove returns false for an item already removed. Removal only unlists the
            // composite; its parts stay in their tile slots.
            foreach (var compositeObject in m_compositeObjects)
            {
                try
                {
                    foreach (var compositeObjectPart in compositeObject.m_compositeObjectPersistentData.m_parts)
                    {
                        if (compositeObjectPart.GetEntity().m_state.m_compositeParent.GetEntity() != compositeObject)
                        {
                            compositeObject.LogWarning("Removed composite object with part belonging to a different one: " + compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID
                                                        + " part: " + compositeObjectPart.m_entityID);
                            compositeObjectsToBeDeleted.Add(compositeObject);
                            break;
                        }
                    }
                }                
                catch
                {
                    Debug.LogWarning("Removed composite object of invalid type " + compositeObject.m_compositeObjectPersistentData.m_compositeObject);
                    compositeObjectsToBeDeleted.Add(compositeObject);
                }
            }
            foreach (var compositeObject in compositeObjectsToBeDeleted)
            {
                m_compositeObjects.Remove(compositeObject);
            }
        }

        //-----------------------------------------------------------------------------
        // ValidateObject
        //-----------------------------------------------------------------------------
        void ValidateObject(TileObject tileObject, int i, int j)
        {
            // Repairs one object's references: a missing department becomes the default
            // department, dangling user, owner and prefab-parent links are cleared, and a dangling
            // composite parent is cleared with an error flag and NOT_ALLOWED_BLOCKED validity.
            if (tileObject.m_state.m_department == null || tileObject.m_state.m_department.GetEntity() == null)
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " has been assigned to default department.");
                tileObject.m_state.m_department = Hospital.Instance.m_defaultDepartment;
                Hospital.Instance.m_defaultDepartment.AddObject(tileObject);
            }
            if (tileObject.m_state.m_user != null && tileObject.m_state.m_user.GetEntity() == null)
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " invalid user has been cleared");
                tileObject.m_state.m_user = null;
            }
            if (tileObject.m_state.m_owner != null && tileObject.m_state.m_owner.GetEntity() == null)
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " invalid owner has been cleared");
                tileObject.m_state.m_owner = null;
            }
            if (tileObject.m_state.m_prefabParent != null && tileObject.m_state.m_prefabParent.GetEntity() == null)
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " invalid prefab parent has been cleared");
                tileObject.m_state.m_prefabParent = null;
            }
            if (tileObject.m_state.m_compositeParent != null && tileObject.m_state.m_compositeParent.GetEntity() == null)
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " invalid composite parent has been cleared");
                tileObject.m_state.m_compositeParent = null;
                tileObject.m_state.m_error = 1;
                tileObject.m_state.m_placementValidity = PlacementValidationResult.NOT_ALLOWED_BLOCKED;
            }
        }

        //-----------------------------------------------------------------------------
        // ValidateRooms
        //-----------------------------------------------------------------------------
        public void ValidateRooms()
        {
            // Recomputes each room's validity flags from scratch: the value starts at 0, failures
            // are ORed in, and 0 at the end becomes OK. m_accessibility and
            // m_accessibilityPatients are read as they stand, so ValidateAccessibility and
            // ValidateAccessibilityPatients have to run first for current results. When the value
            // changes, achievements are checked and the room is marked dirty.
            GameDBRoomType doctorsOffice = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_DOCTORS_OFFICE");
            GameDBRoomType surgicalDoctorsOffice = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_GENERAL_SURGERY_OFFICE");
            GameDBRoomType onCallRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");
			GameDBRoomType nursesStation = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION");
            GameDBRoomType reception = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION");
            AchievementManager achievementManager = AchievementManager.Instance;
            foreach (var room in m_rooms)
            {
                var oldValue = room.m_roomPersistentData.m_valid;
                room.m_roomPersistentData.m_valid = (RoomValidity)0;
                // A room without a department joins the default one; a room whose department is
                // closed is flagged and still gets every other check.
                if (room.m_roomPersistentData.m_department == null)
                {
                    Debug.LogWarning("Room " + room.m_roomPersistentData.m_roomType.Entry.DatabaseID + " has been assigned to default department.");
                    room.m_roomPersistentData.m_department = Hospital.Instance.m_defaultDepartment;
                    Hospital.Instance.m_defaultDepartment.AddRoom(room);
                }
                else if (room.m_roomPersistentData.m_department.GetEntity().IsClosed())
                {
                    room.m_roomPersistentData.m_valid = RoomValidity.DEPARTMENT_CLOSED;
                }
                if (room.m_roomPersistentData.m_roomType.Entry.RequiredEquipment != null)
                {
                    room.m_roomPersistentData.m_missingTags = new FakeMap<string, int>();
                    room.m_roomPersistentData.m_missingOptionalTags = new FakeMap<string, int>();
                    // A tag counts as missing when fewer than MinCount objects carry it. Example:
                    // MinCount 2 with one object sets MISSING_EQUIPMENT and stores 2 for that tag.
                    // Optional equipment (MinCount 0) with no object is recorded separately and
                    // does not affect validity.
                    foreach (var roomEquipment in room.m_roomPersistentData.m_roomType.Entry.RequiredEquipment)
                    {
                        if (room.GetObjectCountWithTags(new[] { roomEquipment.Tag }, this) < roomEquipment.MinCount)
                        {
                            room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_EQUIPMENT;                        
                            room.m_roomPersistentData.m_missingTags.Put(roomEquipment.Tag, roomEquipment.MinCount);
                        }
                        if (room.GetObjectCountWithTags(new[] { roomEquipment.Tag }, this) == 0 && roomEquipment.MinCount == 0)
                        {
                            room.m_roomPersistentData.m_missingOptionalTags.Put(roomEquipment.Tag, 1);
                        }
                    }
                }
                if (!IsAccessible(room, false))
                {
                    room.m_roomPersistentData.m_valid |= RoomValidity.INACCESSIBLE;
                }
                // Patient reachability is checked only for rooms whose access rights are PATIENT
                // or lower.
                if (room.m_roomPersistentData.m_roomType.Entry.AccessRights <= AccessRights.PATIENT
                    && !IsAccessible(room, true))
                {
                    room.m_roomPersistentData.m_valid |= RoomValidity.INACCESSIBLE_PATIENTS;
                }
                if (room.m_roomPersistentData.m_reservedByCharacter != null && room.m_roomPersistentData.m_reservedByCharacter.GetEntity() == null)
                {
                    Debug.LogWarning("Room " + room.m_roomPersistentData.m_roomType.Entry.DatabaseID + " was reserved by a deleted character (janitor?)");
                    room.m_roomPersistentData.m_reservedByCharacter = null;
                }
                // Staffed room types need a non-fired employee with the matching behavior whose
                // home room is this room: doctors for the office, surgery office and on-call room,
                // nurses for the nurses' station and reception, lab specialists for rooms tagged
                // "lab_specialist_workspace".
                if (room.m_roomPersistentData.m_roomType == doctorsOffice)
                {
                    if (!HasEmployee<BehaviorDoctor>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }
                else if (room.m_roomPersistentData.m_roomType == surgicalDoctorsOffice)
                {
                    if (!HasEmployee<BehaviorDoctor>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }
                else if (room.m_roomPersistentData.m_roomType == onCallRoom)
                {
                    if (!HasEmployee<BehaviorDoctor>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }
                else if (room.m_roomPersistentData.m_roomType == nursesStation)
                {
                    if (!HasEmployee<BehaviorNurse>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }
                else if (room.m_roomPersistentData.m_roomType == reception)
                {
                    if (!HasEmployee<BehaviorNurse>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }
                else if (room.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace")
                        && !HasEmployee<BehaviorLabSpecialist>(room))
                {
                    room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                }
                if (room.m_roomPersistentData.m_valid == 0)
                {
                    room.m_roomPersistentData.m_valid = RoomValidity.OK;
                }
                if (oldValue != room.m_roomPersistentData.m_valid)
                {
                    if(room.m_roomPersistentData.m_valid == RoomValidity.OK)
                        achievementManager.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>(AchievementManager.ACHIEVEMENT_BUILDER));
                    if ((room.m_roomPersistentData.m_valid & RoomValidity.MISSING_EQUIPMENT) > 0)
                        achievementManager.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>(AchievementManager.ACHIEVEMENT_SHALL_NOT_PASS));
                    room.SetDirty(true);
                }
            }
        }

        /// <summary>
        /// Staff check: any room tile left unreached in m_accessibility makes the room
        /// inaccessible. Patient check: a tile fails only when it is both unreached in
        /// m_accessibilityPatients and holds a blocking object.
        /// </summary>
        private bool IsAccessible(Room room, bool forPatients)
        {
            for (var i = room.m_roomPersistentData.m_positionBottom.m_x; i <= room.m_roomPersistentData.m_positionTop.m_x; i++)
            {
                for (var j = room.m_roomPersistentData.m_positionBottom.m_y; j <= room.m_roomPersistentData.m_positionTop.m_y; j++)
                {
                    var position = new Vector2i(i, j);
                    if (room.IsPositionInRoom(position))
                    {
                        if (!forPatients)
                        {
                            if (m_accessibility[i, j] == Hospital.FLOOR_FOUNDATIONS)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (m_accessibilityPatients[i, j] == Hospital.FLOOR_FOUNDATIONS && IsAnyBlockingObjectAt(position))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A character with component T is read as an employee without a check, so T must only
        /// appear on characters that also have an EmployeeComponent.
        /// </summary>
        private bool HasEmployee<T>(Room room) where T : GLib.Component
        {
            var hasEmployee = false;
            foreach (var character in Hospital.Instance.m_characters)
            {
                if (character.GetComponent<T>() != null
                    && character.GetComponent<EmployeeComponent>().m_state.m_homeRoom == room
                    && !character.GetComponent<EmployeeComponent>().IsFired())
                {
                    hasEmployee = true;
                    break;
                }
            }
            return hasEmployee;
        }
        #endregion

        //-----------------------------------------------------------------------------
        // IsOutdoors
        //-----------------------------------------------------------------------------
        public bool IsOutdoors(Vector2i position)
        {
            // Positions off the map count as outdoors; on the map, grass, construction and locked
            // foundations do.
            if (position.m_x < 0 || position.m_y < 0 || position.m_x >= m_mapPersistentData.m_size.m_x || position.m_y >= m_mapPersistentData.m_size.m_y)
            {
                return true;
            }
            
            return m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == Hospital.FLOOR_GRASS
                || m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == Hospital.FLOOR_CONSTRUCTION
                || m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == Hospital.FLOOR_BLACK_SQUARE;
        }

        /// <summary>
        /// The ground floor is never midair; on upper floors a tile is midair when its floor type
        /// is NONE, as CreateOnTopOf leaves tiles above outdoor ground.
        /// </summary>
        public bool IsInMidair(Vector2i position)
        {
            if (m_floorIndex == 0)
            {
                return false;
            }
            return m_mapPersistentData.m_tiles[position.m_x, position.m_y].FloorType == Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
        }

        public bool IsLocked(Vector2i position)
        {
            return m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == Hospital.FLOOR_BLACK_SQUARE;
        }

        /// <summary>
        /// True for the highest floor in the hospital's floor list.
        /// </summary>
        public bool IsRoof()
        {
            return m_floorIndex == (Hospital.Instance.m_floors.Count - 1);
        }

        /// <summary>
        /// On an intermediate floor an outdoor tile counts as roof; on the top floor a tile with
        /// FOUNDATIONS does.
        /// </summary>
        public bool IsRoof(Vector2i position)
        {
            return (m_floorIndex > 0 && !IsRoof() && IsOutdoors(position)) || (IsRoof() && m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == Hospital.FLOOR_FOUNDATIONS);
        }
        #region FloodFiifl

        //-----------------------------------------------------------------------------
        // FloodFill
        //-----------------------------------------------------------------------------
        public byte[,] FloodFill(Vector2i position)
        {
            // Returns a fresh grid where 0 marks tiles reachable from position without crossing a
            // wall and 2 marks the rest.
            var wasFilled = new byte[Size.m_x, Size.m_y];
            FloodFill(position, wasFilled);
            return wasFilled;
        }
        
        //-----------------------------------------------------------------------------
        // FloodFill
        //-----------------------------------------------------------------------------
        public void FloodFill(Vector2i position, byte[,] result)
        {
            // The grid is reset to 2 and the seed set to 1, then sweeps repeat until one changes
            // nothing. A sweep spreads each seed to orthogonal neighbours whose shared edge has no
            // wall, read as in IsAccessibleIgnoreDoors, and turns the seed to 0. Only interior
            // cells spread; border cells can be reached but go no further.
            const byte FLOODFILL_SEED = 1;
            const byte FLOODFILL_YES = 0;
            const byte FLOODFILL_NO = 2;

            // Reset
            for (var i = 0; i < Size.m_x; i++)
            {
                for (var j = 0; j < Size.m_y; j++)
                {
                    result[i, j] = FLOODFILL_NO;
                }
            }
            result[position.m_x, position.m_y] = FLOODFILL_SEED;

            // Fill        
            var didFill = true;
            // Spreading toward +x and +y reaches cells later in the same sweep, while toward -x
            // and -y it advances one step per sweep, so a ten-tile corridor running toward -x
            // takes about ten sweeps.
            while (didFill)
            {
                didFill = false;
                for (var i = 1; i < Size.m_x - 1; i++)
                {
                    for (var j = 1; j < Size.m_y - 1; j++)
                    {
                        if (result[i, j] == FLOODFILL_SEED &&
                            m_mapPersistentData.m_tileWalls[i + 1, j].m_wallSE == null &&
                            result[i + 1, j] == FLOODFILL_NO)
                        {
                            result[i + 1, j] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED && 
                            m_mapPersistentData.m_tileWalls[i, j + 1].m_wallSW == null &&
                            result[i, j + 1] == FLOODFILL_NO)
                        {
                            result[i, j + 1] = FLOODFILL_SEED;
                            didFill = true;                            
                        }
                        if (result[i, j] == FLOODFILL_SEED && 
                            m_mapPersistentData.m_tileWalls[i, j].m_wallSE == null &&
                            result[i - 1, j] == FLOODFILL_NO)
                        {
                            result[i - 1, j] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED &&
                            m_mapPersistentData.m_tileWalls[i, j].m_wallSW == null &&
                            result[i, j - 1] == FLOODFILL_NO)
                        {
                            result[i, j - 1] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED)
                        {
                            result[i, j] = FLOODFILL_YES;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same sweep as above, starting from the seeds already in result; cells holding neither 1
        /// nor 2 are never changed and stop the fill.
        /// </summary>
        public void FloodFill(byte[,] result)
        {
            const byte FLOODFILL_SEED = 1;
            const byte FLOODFILL_YES = 0;
            const byte FLOODFILL_NO = 2;

            // Fill        
            var didFill = true;
            while (didFill)
            {
                didFill = false;
                for (var i = 1; i < Size.m_x - 1; i++)
                {
                    for (var j = 1; j < Size.m_y - 1; j++)
                    {
                        if (result[i, j] == FLOODFILL_SEED &&
                            m_mapPersistentData.m_tileWalls[i + 1, j].m_wallSE == null &&
                            result[i + 1, j] == FLOODFILL_NO)
                        {
                            result[i + 1, j] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED &&
                            m_mapPersistentData.m_tileWalls[i, j + 1].m_wallSW == null &&
                            result[i, j + 1] == FLOODFILL_NO)
                        {
                            result[i, j + 1] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED &&
                            m_mapPersistentData.m_tileWalls[i, j].m_wallSE == null &&
                            result[i - 1, j] == FLOODFILL_NO)
                        {
                            result[i - 1, j] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED &&
                            m_mapPersistentData.m_tileWalls[i, j].m_wallSW == null &&
                            result[i, j - 1] == FLOODFILL_NO)
                        {
                            result[i, j - 1] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED)
                        {
                            result[i, j] = FLOODFILL_YES;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reachability fill that, besides open edges, crosses walls holding a Passable door. A
        /// cell is entered only when its logistics rights are at most accessRights, its floor type
        /// is not NONE and any room on it has rights at most accessRights. Seeds are not tested
        /// against these rules, and cells holding values other than 1 and 2 stay untouched.
        /// </summary>
        public void FloodFillAllowDoors(byte[,] result, AccessRights accessRights)
        {
            const byte FLOODFILL_SEED = 1;
            const byte FLOODFILL_YES = 0;
            const byte FLOODFILL_NO = 2;

            // Fill

            var didFill = true;

            // The NONE floor type is looked up once, since every neighbour test in every sweep
            // compares against it.
            GameDBFloorType noneFloor = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");

            while (didFill)
            {
                didFill = false;
                for (var i = 1; i < Size.m_x - 1; i++)
                {
                    for (var j = 1; j < Size.m_y - 1; j++)
                    {
                        if (result[i, j] == FLOODFILL_SEED && (m_mapPersistentData.m_tileWalls[i + 1, j].m_wallSE == null ||
                            (m_mapPersistentData.m_tileWalls[i + 1, j].m_doorSE != null && m_mapPersistentData.m_tileWalls[i + 1, j].m_doorSE.m_state.m_gameDBDoor.Entry.Passable)) &&
                            result[i + 1, j] == FLOODFILL_NO &&
                            accessRights >= m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[i + 1, j] &&
                            m_mapPersistentData.m_tiles[i + 1, j].FloorType != noneFloor &&
                            (m_roomTiles[i + 1, j] == null || m_roomTiles[i + 1, j].m_roomPersistentData.m_roomType.Entry.AccessRights <= accessRights))
                        {
                            result[i + 1, j] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED && (m_mapPersistentData.m_tileWalls[i, j + 1].m_wallSW == null ||
                            (m_mapPersistentData.m_tileWalls[i, j + 1].m_doorSW != null && m_mapPersistentData.m_tileWalls[i, j + 1].m_doorSW.m_state.m_gameDBDoor.Entry.Passable)) &&
                            result[i, j + 1] == FLOODFILL_NO &&
                            accessRights >= m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[i, j + 1] &&
                            m_mapPersistentData.m_tiles[i, j + 1].FloorType != noneFloor &&
                            (m_roomTiles[i, j + 1] == null || m_roomTiles[i, j + 1].m_roomPersistentData.m_roomType.Entry.AccessRights <= accessRights))
                        {
                            result[i, j + 1] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED && (m_mapPersistentData.m_tileWalls[i, j].m_wallSE == null ||
                            (m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null && m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry.Passable)) &&
                            result[i - 1, j] == FLOODFILL_NO &&
                            accessRights >= m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[i - 1, j] &&
                            m_mapPersistentData.m_tiles[i - 1, j].FloorType != noneFloor &&
                            (m_roomTiles[i - 1, j] == null || m_roomTiles[i - 1, j].m_roomPersistentData.m_roomType.Entry.AccessRights <= accessRights))
                        {
                            result[i - 1, j] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED && (m_mapPersistentData.m_tileWalls[i, j].m_wallSW == null ||
                            (m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null && m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry.Passable)) &&
                            result[i, j - 1] == FLOODFILL_NO &&
                            accessRights >= m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[i, j - 1] &&
                            m_mapPersistentData.m_tiles[i, j - 1].FloorType != noneFloor &&
                            (m_roomTiles[i, j - 1] == null || m_roomTiles[i, j - 1].m_roomPersistentData.m_roomType.Entry.AccessRights <= accessRights))
                        {
                            result[i, j - 1] = FLOODFILL_SEED;
                            didFill = true;
                        }
                        if (result[i, j] == FLOODFILL_SEED)
                        {
                            result[i, j] = FLOODFILL_YES;
                        }
                    }
                }
            }
        }

        //-----------------------------------------------------------------------------
        // ConnectDoors
        //-----------------------------------------------------------------------------
        public void ConnectDoors()
        {
            // Pairs sliding double doors: an SW door sliding left links to the SW door at x+1,
            // sliding right to the one at x-1; an SE door sliding right links to the SE door at
            // y+1, sliding left to the one at y-1. Without such a neighbour the link is cleared.
            // Only interior tiles are visited, so the ±1 lookups stay inside the map.
            for (var i = 1; i < Size.m_x - 1; i++)
            {
                for (var j = 1; j < Size.m_y - 1; j++)
                {
                    if (m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null && m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry.SlideDirection == Door.SLIDE_DIRECTION_LEFT)
                    {
                        if (m_mapPersistentData.m_tileWalls[i + 1, j].m_doorSW != null)
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_neighbourDoor = m_mapPersistentData.m_tileWalls[i + 1, j].m_doorSW;
                        }
                        else
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_neighbourDoor = null;
                        }
                    }
                    if (m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null && m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_gameDBDoor.Entry.SlideDirection == Door.SLIDE_DIRECTION_RIGHT)
                    {
                        if (m_mapPersistentData.m_tileWalls[i - 1, j].m_doorSW != null)
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_neighbourDoor = m_mapPersistentData.m_tileWalls[i - 1, j].m_doorSW;
                        }
                        else
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_doorSW.m_state.m_neighbourDoor = null;
                        }
                    }
                    if (m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null && m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry.SlideDirection == Door.SLIDE_DIRECTION_RIGHT)
                    {
                        if (m_mapPersistentData.m_tileWalls[i, j + 1].m_doorSE != null)
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_neighbourDoor = m_mapPersistentData.m_tileWalls[i, j + 1].m_doorSE;
                        }
                        else
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_neighbourDoor = null;
                        }
                    }
                    if (m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null && m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_gameDBDoor.Entry.SlideDirection == Door.SLIDE_DIRECTION_LEFT)
                    {
                        if (m_mapPersistentData.m_tileWalls[i, j - 1].m_doorSE != null)
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_neighbourDoor = m_mapPersistentData.m_tileWalls[i, j - 1].m_doorSE;
                        }
                        else
                        {
                            m_mapPersistentData.m_tileWalls[i, j].m_doorSE.m_state.m_neighbourDoor = null;
                        }
                    }
                }
            }
        }

        #endregion

        //-----------------------------------------------------------------------------
        // Routine management
        //-----------------------------------------------------------------------------
        public void OnCloseForPatients()
        {
            // Puts every "queue_next" object on frame 0 with its light off, then recomputes room
            // light levels. Objects are copied to an array before the loop, and each tagged object
            // needs an AnimatedObjectComponent.
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    var allTileObjects = m_tileObjects[x, y].GetAllObjects().ToArray();
                    foreach (var tileObject in allTileObjects)
                    {
                        if (tileObject.HasTag("queue_next"))
                        {
                            tileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                            tileObject.SetLightEnabled(false);
                        }
                    }
                }
            }
            UpdateRoomLights();
        }

        /// <summary>
        /// Same as OnCloseForPatients for objects tagged "tv".
        /// </summary>
        public void OnClosedForDayShift()
        {
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    var allTileObjects = m_tileObjects[x, y].GetAllObjects().ToArray();
                    foreach (var tileObject in allTileObjects)
                    {
                        if (tileObject.HasTag("tv"))
                        {
                            tileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                            tileObject.SetLightEnabled(false);
                        }
                    }
                }
            }
            UpdateRoomLights();
        }

        /// <summary>
        /// Reverse of OnCloseForPatients: frame 1 and light on.
        /// </summary>
        public void OnOpenForPatients()
        {
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    var allTileObjects = m_tileObjects[x, y].GetAllObjects().ToArray();
                    foreach (var tileObject in allTileObjects)
                    {
                        if (tileObject.HasTag("queue_next"))
                        {
                            tileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                            tileObject.SetLightEnabled(true);
                        }
                    }
                }                
            }
            UpdateRoomLights();
        }

        /// <summary>
        /// Rebuilds waiting-room neighbourhood data. Every room's lists are cleared first. Each
        /// waiting room then collects the distinct rooms within its range expanded by 7 and clamped
        /// to the map that accept outpatients or are lab workspaces, and counts its chairs. Finally
        /// each outpatient room is added to the waiting room MapScriptInterface finds closest in
        /// its department, unless already listed.
        /// </summary>
        public void UpdateWaitingRoomData()
        {
            var waitingRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");
            foreach (var waitingRoom in m_rooms)
            {
                waitingRoom.m_roomPersistentData.m_nearbyRooms.Clear();
                waitingRoom.m_roomPersistentData.m_nearbyRoomTypeCount.Clear();
                if (waitingRoom.m_roomPersistentData.m_roomType == waitingRoomType)
                {
                    var searchArea = waitingRoom.GetRange().Expand(7);
                    // The end is clamped to the map size and used as an exclusive bound by the
                    // loops, so x and y stay below m_size.
                    var boundsArea = new Range2i(
                        new Vector2i(Math.Max(0, searchArea.m_start.m_x), Math.Max(0, searchArea.m_start.m_y)),
                        new Vector2i(Math.Min(m_mapPersistentData.m_size.m_x, searchArea.m_end.m_x), Math.Min(m_mapPersistentData.m_size.m_y, searchArea.m_end.m_y)));
                    for (var x = boundsArea.m_start.m_x; x < boundsArea.m_end.m_x; x++)
                    {
                        for (var y = boundsArea.m_start.m_y; y < boundsArea.m_end.m_y; y++)
                        {
                            var nearbyRoom = m_roomTiles[x, y];
                            if (nearbyRoom != null && nearbyRoom != waitingRoom && nearbyRoom.GetFloorIndex() == waitingRoom.GetFloorIndex())
                            {
                                if (nearbyRoom.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients || nearbyRoom.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace"))
                                {
                                    if (!waitingRoom.m_roomPersistentData.m_nearbyRooms.Contains(nearbyRoom))
                                    {
                                        waitingRoom.m_roomPersistentData.m_nearbyRooms.Add(nearbyRoom);
                                        waitingRoom.CountNearbyRoomType(nearbyRoom.m_roomPersistentData.m_roomType.Entry);
                                    }
                                }
                            }
                        }                        
                    }
                    waitingRoom.CountChairs(this);
                }
            }
            foreach (var room in m_rooms)
            {
                if (room.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients)
                {
                    var waitingRoom = MapScriptInterface.Instance.FindRoomClosestToOtherRoom(waitingRoomType, room.m_roomPersistentData.m_department.GetEntity(), room);
                    if (waitingRoom != null)
                    {
                        if (!waitingRoom.m_roomPersistentData.m_nearbyRooms.Contains(room))
                        {
                            waitingRoom.m_roomPersistentData.m_nearbyRooms.Add(room);
                            waitingRoom.CountNearbyRoomType(room.m_roomPersistentData.m_roomType.Entry);
                        }
                    }                    
                }
            }            
        }

        /// <summary>
        /// Returns the side of an interior tile that carries its only wall: its own SW edge gives
        /// SW, its own SE edge gives SE, the SE edge of [x+1,y] gives NW and the SW edge of [x,y+1]
        /// gives NE. No wall, two or more walls, or a border tile give None. These are the same
        /// edges CanPlaceObject uses for wall-mounted orientations.
        /// </summary>
        public Direction GetWallDirection(Vector2i tilePosition)
        {
            if (tilePosition.m_x < 1 || tilePosition.m_x >= m_size.m_x - 1 || tilePosition.m_y < 1 || tilePosition.m_y >= m_size.m_y - 1)
            {
                return Direction.None;
            }
            if (m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSW != null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSE == null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x + 1, tilePosition.m_y].m_wallSE == null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y + 1].m_wallSW == null)
            {
                return Direction.SW;
            }
            if (m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSW == null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSE != null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x + 1, tilePosition.m_y].m_wallSE == null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y + 1].m_wallSW == null)
            {
                return Direction.SE;
            }
            if (m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSW == null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSE == null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x + 1, tilePosition.m_y].m_wallSE != null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y + 1].m_wallSW == null)
            {
                return Direction.NW;
            }
            if (m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSW == null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSE == null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x + 1, tilePosition.m_y].m_wallSE == null
                && m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y + 1].m_wallSW != null)
            {
                return Direction.NE;
            }

            return Direction.None;
        }

        /// <summary>
        /// Samples a 5 by 5 lattice at offsets -10, -5, 0, 5 and 10 around position; samples
        /// failing IsInBounds count as outdoor, so the total is always 25 and the division never by
        /// zero. Example: 15 indoor samples give 0.6.
        /// </summary>
        public float GetIndoorOutdoorRatio(Vector2i position)
        {
            var indoor = 0;
            var outdoor = 0;

            for (var i = position.m_x - 10; i <= position.m_x + 10; i += 5)
            {
                for (var j = position.m_y - 10; j <= position.m_y + 10; j += 5)
                {
                    var samplePosition = new Vector2i(i, j);
                    if (!IsInBounds(samplePosition))
                    {
                        outdoor++;
                        continue;
                    }
                    if (IsOutdoors(samplePosition))
                    {
                        outdoor++;
                    }
                    else
                    {
                        indoor++;
                    }
                }
            }
            return (float)indoor / (indoor + outdoor);
        }

        /// <summary>
        /// Excludes the border ring as well as off-map positions.
        /// </summary>
        private bool IsInBounds(Vector2i position)
        {
            return position.m_x > 0 && position.m_y > 0 && position.m_x < m_size.m_x - 1 && position.m_y < m_size.m_y - 1;
        }

        /// <summary>
        /// Counts tiles whose foundation is FLOOR_FOUNDATIONS; grass, construction and locked tiles
        /// are not counted.
        /// </summary>
        public int CountFoundations()
        {
            int sum = 0;
            for (int i = 0; i < m_size.m_x; i++)
            {
                for (int j = 0; j < m_size.m_y; j++)
                {
                    if (m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] == Hospital.FLOOR_FOUNDATIONS)
                    {
                        sum++;
                    }
                }
            }
            return sum;
        }

        // Spawner for patients
        public void FindSpawners()
        {
            // Replaces the spawner list with this floor's center objects tagged "marker_spawn".
            m_spawners = MapScriptInterface.Instance.FindAllCenterObjectsWithTag(m_floorIndex, "marker_spawn");
        }

        //-----------------------------------------------------------------------------
        // IsAnythingBehind
        //-----------------------------------------------------------------------------
        public static bool IsAnythingBehind(Vector2f worldPosition, Floor floor, int distance = 5, bool objects = true)
        {
            // Static check along the diagonal behind a position: tiles (x+i, y+i) for i from 1 to
            // distance-1, plus the side diagonals (x+i+1, y+i) and (x+i, y+i+1) for i from 1 to
            // distance-2. Any wall edge on those tiles counts, and any object too when objects is
            // set. Only upper map bounds are tested. Example: distance 3 checks (x+1,y+1),
            // (x+2,y+2), (x+2,y+1) and (x+1,y+2).
            for (var i = 1; i < distance; i++)
            {
                var position = new Vector2i((int) worldPosition.m_x + i, (int) worldPosition.m_y + i);
                if (position.m_x < floor.Size.m_x && position.m_y < floor.Size.m_y
                    && objects && floor.IsAnyObjectAt(position))
                {
                    return true;
                }
                if (position.m_x < floor.Size.m_x && position.m_y < floor.Size.m_y &&
                    (floor.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSE != null || floor.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSW != null))
                {
                    return true;
                }
            }

            for (var i = 1; i < distance - 1; i++)
            {
                var position = new Vector2i((int) worldPosition.m_x + i + 1, (int) worldPosition.m_y + i);
                if (position.m_x < floor.Size.m_x && position.m_y < floor.Size.m_y
                    && objects && floor.IsAnyObjectAt(position))
                {
                    return true;
                }
                if (position.m_x < floor.Size.m_x && position.m_y < floor.Size.m_y &&
                          (floor.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSE != null || floor.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSW != null))
                {
                    return true;
                }
            }

            for (var i = 1; i < distance - 1; i++)
            {
                var position = new Vector2i((int)worldPosition.m_x + i, (int)worldPosition.m_y + i + 1);
                if (position.m_x < floor.Size.m_x && position.m_y < floor.Size.m_y
                    && objects && floor.IsAnyObjectAt(position))
                {
                    return true;
                }
                if (position.m_x < floor.Size.m_x && position.m_y < floor.Size.m_y &&
                          (floor.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSE != null || floor.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSW != null))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the bitmask grid, then for each elevator on this floor, up to 32, seeds the
        /// scratch grid at the elevator tile, floods it with STAFF rights and sets the elevator's
        /// bit on every reached cell. Example: a tile reachable from elevators 0 and 2 ends with 5.
        /// Elevators past the 32nd get no bit.
        /// </summary>
        public void UpdateElevatorAccessibility()
        {
            for (var i = 0; i < m_size.m_x; i++)
            {
                for (var j = 0; j < m_size.m_y; j++)
                {
                    m_elevatorAccessibility[i, j] = 0;
                }
            }

            m_elevators = MapScriptInterface.Instance.FindAllCenterObjectsWithTag(m_floorIndex, "elevator");
            var elevatorNumber = 0;
            foreach (var elevator in m_elevators)
            {
                if (elevatorNumber == 32)
                {
                    break;
                }
                var elevatorFlag = 1 << elevatorNumber;
                for (var i = 0; i < m_size.m_x; i++)
                {
                    for (var j = 0; j < m_size.m_y; j++)
                    {
                        // 2 is the flood fill's unreached marker and 1 its seed, so the elevator
                        // tile alone starts the fill and reached cells end at 0.
                        m_elevatorAccessibilityWorkData[i, j] = 2;
                    }
                }

                m_elevatorAccessibilityWorkData[elevator.m_state.m_position.m_x, elevator.m_state.m_position.m_y] = 1;
                FloodFillAllowDoors(m_elevatorAccessibilityWorkData, AccessRights.STAFF);

                for (var i = 0; i < m_size.m_x; i++)
                {
                    for (var j = 0; j < m_size.m_y; j++)
                    {
                        if (m_elevatorAccessibilityWorkData[i, j] == 0)
                        {
                            m_elevatorAccessibility[i, j] |= elevatorFlag;
                        }
                    }
                }
                elevatorNumber++;
            }
        }

        /// <summary>
        /// Two positions are connected when they share at least one elevator bit. Example: 5 and 4
        /// share bit value 4 and give true; 5 and 2 share none and give false.
        /// </summary>
        public bool IsOnConnectedArea(Vector2i position1, Vector2i position2)
        {
            return (m_elevatorAccessibility[position1.m_x, position1.m_y] & m_elevatorAccessibility[position2.m_x, position2.m_y]) > 0;
        }

        /// <summary>
        /// Walks m_elevators in the order UpdateElevatorAccessibility used, so index k matches bit
        /// k, and keeps the nearest elevator by taxi distance among those reachable from position;
        /// ties keep the first one found. Returns null when none is reachable. m_elevators is null
        /// until UpdateElevatorAccessibility has run.
        /// </summary>
        public TileObject GetClosestElevator(Vector2i position)
        {
            var elevatorNumber = 0;
            var minDistance = float.MaxValue;
            TileObject result = null;

            foreach (var elevator in m_elevators)
            {
                var elevatorFlag = 1 << elevatorNumber;
                if ((m_elevatorAccessibility[position.m_x, position.m_y] & elevatorFlag) > 0)
                {
                    var distance = Pathfinder.getTaxiDistanceCost(elevator.m_state.m_position, position);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        result = elevator;
                    }
                }
                elevatorNumber++;
            }
            return result;
        }
    }
}
