/*
 * Copies a rectangular area of a floor into a storable record and can later check and stamp that
 * record back onto a floor at an offset. The record holds floor tiles and foundations, walls and
 * doors, per-tile objects, composite objects lying wholly inside, and a room that fills the whole
 * area. Its grid is one cell larger than the selection on each axis: tiles and objects use the
 * inner cells, while walls use every cell so the far edge walls are kept. A Prefab can also be
 * rebuilt from saved data, or rotated 90° clockwise by building a new record and constructing a
 * new Prefab from it; every constructor ends by recomputing a cost total. CanBePlaced is a
 * separate check, and Instantiate runs none of its own: it writes floors, then walls, doors,
 * objects and rooms, then revalidates the floor.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix {
/// <summary>
/// Keeps the storable record in m_persistentData and also grid arrays indexed by prefab-local
/// position. Both constructors put the same element objects into the lists and the arrays, so a
/// change made through one is seen through the other.
/// </summary>
public class Prefab : Entity {
    /// <summary>
    /// Default component mask for CanBePlaced; listing FLOORS twice does not change the OR result.
    /// </summary>
    public const int ALL_PREFAB_COMPONENTS = (int)PrefabComponents.FLOORS |
                                             (int)PrefabComponents.FLOORS |
                                             (int)PrefabComponents.WALLS |
                                             (int)PrefabComponents.DOORS |
                                             (int)PrefabComponents.OBJECTS;
    /// <summary>
    /// Indexed [x, y] in prefab-local cells; the last row and column stay null because tiles only
    /// fill the inner (size - 1) cells.
    /// </summary>
    public PrefabTile[,] m_tiles;
    /// <summary>
    /// Filled for every cell when copied from a floor; when loaded, only cells present in the
    /// stored list are filled.
    /// </summary>
    public PrefabTileWalls[,] m_tileWalls;
    /// <summary>
    /// Like m_tiles, only the inner cells get an entry.
    /// </summary>
    public PrefabTileObjects[,] m_tileObjects;
    /// <summary>
    /// The record returned by GetPersistentData; its lists are what the loading constructor and
    /// UpdateCostEstimation read.
    /// </summary>
    public PrefabPersistentData m_persistentData;
    /// <summary>
    /// Sum of database Cost values, set only by UpdateCostEstimation at the end of each
    /// constructor, so later edits to the record are not reflected until it runs again.
    /// </summary>
    public int m_costEstimation;


    
 /// <summary>
 /// Copies the inclusive tile rectangle start..end. Example: start (10,10), end (12,11) gives size
 /// (4,3); tiles and objects cover i 0..2, j 0..1 (floor x 10..12, y 10..11), and walls cover i
 /// 0..3, j 0..2 (floor x 10..13, y 10..12).
 /// </summary>
 public Prefab(Floor floor, Vector2i start, Vector2i end) {
        // Size is end - start plus 2: one for the inclusive end and one extra row and column for
        // the walls on the far side.
        m_persistentData = new PrefabPersistentData() {
            m_tiles = new List<PrefabTile>(),
            m_tileWalls = new List<PrefabTileWalls>(),
            m_compositeObjects = new List<CompositeObjectPersistentData>(),
            m_tileObjects = new List<PrefabTileObjects>(),
            m_rooms = new List<PrefabRoom>(),
            m_size = end - start + new Vector2i(2, 2)
        };
        // The arrays are allocated at full size even though tiles and objects leave the last row
        // and column empty.
        m_tiles = new PrefabTile[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
        m_tileWalls = new PrefabTileWalls[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
        m_tileObjects = new PrefabTileObjects[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];

        // Each tile takes the floor type, colour and foundations value of the matching floor cell,
        // offset by start.
        for (int i = 0; i < m_persistentData.m_size.m_x - 1; i++) {
            for (int j = 0; j < m_persistentData.m_size.m_y - 1; j++) {
                m_tiles[i, j] = new PrefabTile(new Vector2i(i, j)) {
                    m_floorType = floor.m_mapPersistentData.m_tiles[i + start.m_x, j + start.m_y].FloorType,
                    m_materialColor = floor.m_mapPersistentData.m_tiles[i + start.m_x, j + start.m_y].Color,
                    m_foundations = floor.m_mapPersistentData.m_foundationsLayer.m_foundations[i + start.m_x, j + start.m_y]
                };
                // The same PrefabTile object goes into both the grid and the stored list.
                m_persistentData.m_tiles.Add(m_tiles[i, j]);
            }
        }
        // Walls read one cell past end on each axis, so the floor must have wall data at end + 1.
        for (int i = 0; i < m_persistentData.m_size.m_x; i++) {
            for (int j = 0; j < m_persistentData.m_size.m_y; j++) {
                // An SE wall is kept only off the last row and an SW wall only off the last
                // column, so the extra row and column keep just the walls that bound the
                // selection. Colours are copied for every cell even where the wall itself is left
                // null.
                m_tileWalls[i, j] = new PrefabTileWalls {
                    m_position = new Vector2i(i, j),
                    m_wallSE = j < m_persistentData.m_size.m_y - 1 ? floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_wallSE : null,
                    m_wallSEOpposite = j < m_persistentData.m_size.m_y - 1 ? floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_wallSEOpposite : null,
                    m_wallSW = i < m_persistentData.m_size.m_x - 1 ? floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_wallSW : null,
                    m_wallSWOpposite = i < m_persistentData.m_size.m_x - 1 ? floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_wallSWOpposite : null,
                    m_wallColorSE = floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_wallColorSE,
                    m_wallColorSW = floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_wallColorSW,
                    m_wallColorSEOpposite = floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_wallColorSEOpposite,
                    m_wallColorSWOpposite = floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_wallColorSWOpposite
                };
                m_persistentData.m_tileWalls.Add(m_tileWalls[i, j]);
                // A door is copied only where its wall was kept; the prefab stores the door's
                // database entry, colour and orientation, not the Door object.
                if (floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_doorSE != null && m_tileWalls[i, j].m_wallSE != null) {
                    m_tileWalls[i, j].m_doorSE = floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_doorSE.m_state.m_gameDBDoor.Entry;
                    Direction doorDirection = floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_doorSE.m_state.m_orientation;
                    m_tileWalls[i, j].m_doorColorSE = floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_doorSE.Color;
                    // A door with orientation None is given NW on SE walls and NE on SW walls, and
                    // a warning is logged.
                    if (doorDirection == Direction.None) {
                        doorDirection = Direction.NW;
                        Debug.LogWarning("Missing door orientation fixed to NW");
                    }
                    m_tileWalls[i, j].m_doorSEOrientation = doorDirection;
                }
                if (floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_doorSW != null && m_tileWalls[i, j].m_wallSW != null) {
                    m_tileWalls[i, j].m_doorSW = floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_doorSW.m_state.m_gameDBDoor.Entry;
                    Direction doorDirection = floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_doorSW.m_state.m_orientation;
                    m_tileWalls[i, j].m_doorColorSW = floor.m_mapPersistentData.m_tileWalls[i + start.m_x, j + start.m_y].m_doorSW.Color;
                    if (doorDirection == Direction.None) {
                        doorDirection = Direction.NE;
                        Debug.LogWarning("Missing door orientation fixed to NE");
                    }
                    m_tileWalls[i, j].m_doorSWOrientation = doorDirection;
                }
            }
        }
        // Per-tile objects come from the floor's tile objects at the same offset cell; what gets
        // copied is decided by the PrefabTileObjects constructor.
        for (int i = 0; i < m_persistentData.m_size.m_x - 1; i++) {
            for (int j = 0; j < m_persistentData.m_size.m_y - 1; j++) {
                m_tileObjects[i, j] = new PrefabTileObjects(new Vector2i(i,j), floor.m_tileObjects[i + start.m_x, j + start.m_y]);
                m_persistentData.m_tileObjects.Add(m_tileObjects[i, j]);
            }
        }
        //Find composite objects
        foreach (CompositeObject compositeObject in floor.m_compositeObjects) {
            // A composite object is stored only if none of its parts lies outside start..end.
            // Parts whose entity is null are logged and skipped and do not exclude it. Example:
            // with end.x 12, a part at x 13 meets 13 >= 13 and excludes the composite.
            bool compositePartMissing = false;
            foreach (var objectEntity in compositeObject.m_compositeObjectPersistentData.m_parts) {
                if (objectEntity.GetEntity() == null) {
                    Debug.LogWarning("Missing composite object part of " + compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID + "at " + compositeObject.m_compositeObjectPersistentData.m_position);
                    continue;
                }
                // The upper bounds use end + 1 because end is inclusive.
                if (objectEntity.GetEntity().m_state.m_position.m_x < start.m_x || objectEntity.GetEntity().m_state.m_position.m_y < start.m_y || objectEntity.GetEntity().m_state.m_position.m_x >= end.m_x + 1 || objectEntity.GetEntity().m_state.m_position.m_y >= end.m_y + 1) {
                    compositePartMissing = true;
                }
            }
            if (compositePartMissing) continue;
            // The stored copy has its position made relative to start.
            m_persistentData.m_compositeObjects.Add(CopyCompositeObject(compositeObject, start));
        }
        //Find rooms
        HashSet<Room> rooms = new HashSet<Room>();
        // Gathers each distinct room that touches an inner cell; the HashSet drops duplicates
        // because many cells share a room.
        for (int i = 0; i < m_persistentData.m_size.m_x - 1; i++) {
            for (int j = 0; j < m_persistentData.m_size.m_y - 1; j++) {
                if (floor.m_roomTiles[i + start.m_x, j + start.m_y] != null) {
                    rooms.Add(floor.m_roomTiles[i + start.m_x, j + start.m_y]);
                }
            }
        }
        // The flag is cleared if any inner cell belongs to a different room or to none.
        foreach (Room room in rooms) {
            bool isRoomCompatiblePrefab = true;
            for (int i = 0; i < m_persistentData.m_size.m_x - 1; i++) {
                for (int j = 0; j < m_persistentData.m_size.m_y - 1; j++) {
                    if (floor.m_roomTiles[i + start.m_x, j + start.m_y] != room) {
                        isRoomCompatiblePrefab = false;
                        break;
                    }
                }
            }

            // A room is stored only if it covers every inner cell and has exactly as many tiles as
            // the inner area. Example: a 3x2 selection requires a 6-tile room, so the room must be
            // the selected rectangle. Because every cell must belong to it, this constructor
            // records at most one room.
            if (isRoomCompatiblePrefab && room.GetTileCount() == ((m_persistentData.m_size.m_x - 1) * (m_persistentData.m_size.m_y - 1))) {
                //we have room
                m_persistentData.m_rooms.Add(new PrefabRoom(room, start));
            }
        }
        // Runs last so the cost covers the composite objects added above.
        UpdateCostEstimation();
    }
    /// <summary>
    /// Rebuilds the lookup arrays from saved data by placing each stored element at its own
    /// m_position. No elements are copied, and cells missing from a list stay null.
    /// </summary>
    public Prefab(PrefabPersistentData prefabPersistentData) {
        m_persistentData = prefabPersistentData;
        m_tiles = new PrefabTile[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
        m_tileWalls = new PrefabTileWalls[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
        m_tileObjects = new PrefabTileObjects[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
        foreach (PrefabTile prefabTile in m_persistentData.m_tiles) {
            // Null tile entries in the saved list are skipped.
            if (prefabTile == null) continue;//edge missing tile
            m_tiles[prefabTile.m_position.m_x, prefabTile.m_position.m_y] = prefabTile;
        }
        // Wall entries are used as they are, with no null check.
        foreach (PrefabTileWalls prefabTileWall in m_persistentData.m_tileWalls) {
            m_tileWalls[prefabTileWall.m_position.m_x, prefabTileWall.m_position.m_y] = prefabTileWall;
        }
        foreach (PrefabTileObjects prefabTileObjects in m_persistentData.m_tileObjects) {
            m_tileObjects[prefabTileObjects.m_position.m_x, prefabTileObjects.m_position.m_y] = prefabTileObjects;
        }
        // The cost is recomputed from the loaded lists rather than read from the save.
        UpdateCostEstimation();
    }

    /// <summary>
    /// Sums database costs: the floor type of each tile, the SE and SW walls and doors of each wall
    /// cell, each of the six object slots, and each composite object. Opposite wall sides and
    /// colours add nothing. Example: one tile costing 5, one SE wall costing 3 and a centre object
    /// costing 10 give 18.
    /// </summary>
    void UpdateCostEstimation() {
        m_costEstimation = 0;
        foreach (PrefabTile prefabTile in m_persistentData.m_tiles) {
            if (prefabTile == null) continue;//edge missing tile
            // Also writes each tile into m_tiles at its position, keeping the grid in step with
            // the list.
            m_tiles[prefabTile.m_position.m_x, prefabTile.m_position.m_y] = prefabTile;
            m_costEstimation += prefabTile.m_floorType.Entry.Cost;
        }
        foreach (PrefabTileWalls prefabTileWall in m_persistentData.m_tileWalls) {
            m_costEstimation += prefabTileWall.m_wallSE != null ? prefabTileWall.m_wallSE.Entry.Cost : 0;
            m_costEstimation += prefabTileWall.m_wallSW != null ? prefabTileWall.m_wallSW.Entry.Cost : 0;
            m_costEstimation += prefabTileWall.m_doorSE != null ? prefabTileWall.m_doorSE.Entry.Cost : 0;
            m_costEstimation += prefabTileWall.m_doorSW != null ? prefabTileWall.m_doorSW.Entry.Cost : 0;
        }
        foreach (PrefabTileObjects prefabTileObjects in m_persistentData.m_tileObjects) {
            m_costEstimation += prefabTileObjects.m_centerObject != null ? prefabTileObjects.m_centerObject.m_gameDBObject.Entry.Cost : 0;
            m_costEstimation += prefabTileObjects.m_attachmentObject != null ? prefabTileObjects.m_attachmentObject.m_gameDBObject.Entry.Cost : 0;
            m_costEstimation += prefabTileObjects.m_objectNE != null ? prefabTileObjects.m_objectNE.m_gameDBObject.Entry.Cost : 0;
            m_costEstimation += prefabTileObjects.m_objectNW != null ? prefabTileObjects.m_objectNW.m_gameDBObject.Entry.Cost : 0;
            m_costEstimation += prefabTileObjects.m_objectSE != null ? prefabTileObjects.m_objectSE.m_gameDBObject.Entry.Cost : 0;
            m_costEstimation += prefabTileObjects.m_objectSW != null ? prefabTileObjects.m_objectSW.m_gameDBObject.Entry.Cost : 0;
        }
        // A composite object counts once, at its own entry cost.
        foreach (CompositeObjectPersistentData compositeObject in m_persistentData.m_compositeObjects) {
            m_costEstimation += compositeObject.m_compositeObject.Entry.Cost;
        }
    }

    /// <summary>
    /// Returns the live record itself, so a caller that stores it shares it with this Prefab.
    /// </summary>
    public override object GetPersistentData() { 
        return m_persistentData; }

    /// <summary>
    /// Keeps only the entry, orientation, colour and a position relative to start. Example: a
    /// composite at (12,11) with start (10,10) is stored at (2,1).
    /// </summary>
    private CompositeObjectPersistentData CopyCompositeObject(CompositeObject compositeObject,  Vector2i start) {
        Vector2i objPosition = compositeObject.m_compositeObjectPersistentData.m_position - start;
        CompositeObjectPersistentData objPersistent = new CompositeObjectPersistentData {
            m_compositeObject = compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry,
            m_position = objPosition,
            m_orientation = compositeObject.m_compositeObjectPersistentData.m_orientation,
            m_materialColor = compositeObject.m_compositeObjectPersistentData.m_materialColor,
        };
        return objPersistent;
    }

    /// <summary>
    /// Checks a placement with the prefab's local (0,0) at position. It returns the first failure
    /// in this order: roof, room unlock, bounds, door-wall match, inner walls, per-tile foundations
    /// and objects, composites, overlap with existing rooms, and outdoor tiles for room prefabs.
    /// </summary>
    public PlacementValidationResult CanBePlaced(Floor floor, Vector2i position, bool matchWalls = false, int components = ALL_PREFAB_COMPONENTS) {
        if (floor.IsRoof()) {
            return PlacementValidationResult.NOT_ALLOWED_ROOF;
        }
        // Only the first stored room's type is checked, against the active department and the
        // department's locked and hospitalisation-locked flags.
        if (m_persistentData.m_rooms.Count > 0) {//if is only room, check if is unlocked
            GameDBRoomType roomType = m_persistentData.m_rooms[0].m_roomType.Entry;
            Department activeDepartment = Hospital.Instance.GetActiveDepartment();
            GameDBDepartment departmentType = activeDepartment.m_departmentPersistentData.m_departmentType.Entry;
            PlacementValidationResult allowsRoomReason = departmentType.AllowsRoom(roomType, !activeDepartment.m_departmentPersistentData.m_locked, !activeDepartment.m_departmentPersistentData.m_hospitalizationLocked);
            if (allowsRoomReason != PlacementValidationResult.ALLOWED) {
                return allowsRoomReason;
            }
            // Even a type the department allows is rejected if insurance locks it.
            if (InsuranceManager.Instance.IsRoomLocked(roomType)) {
                return PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;
            }
        }
        // Position must be at least 1 and position + size must stay below the floor size. Example:
        // floor width 100 and prefab width 4 allow position.x 1..95, since 96 >= 100 - 4 is
        // rejected.
        if (position.m_x <= 0 || position.m_y <= 0 || position.m_x >= floor.Size.m_x - m_persistentData.m_size.m_x || position.m_y >= floor.Size.m_y - m_persistentData.m_size.m_y) {
            return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
        }
        floor.UpdateWaitingRoomData();
        // With matchWalls, every prefab door must land on an existing floor wall on the same side.
        // All cells are checked, including the extra row and column.
        if (matchWalls) {
            for (int x = 0; x < m_persistentData.m_size.m_x ; x++) {
                for (int y = 0; y < m_persistentData.m_size.m_y ; y++) {
                    Vector2i tilePosition = new Vector2i(x, y) + position;
                    if (m_tileWalls[x,y].m_doorSE != null && floor.m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSE == null) {
                        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                    }
                    if (m_tileWalls[x,y].m_doorSW != null && floor.m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSW == null) {
                        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                    }
                }
            }
        }
        // Only interior cells are checked, skipping the first and last row and column: an existing
        // floor wall where the prefab has none blocks placement, while walls along the outline may
        // remain.
        for (int x = 1; x < m_persistentData.m_size.m_x - 1; x++) {
            for (int y = 1; y < m_persistentData.m_size.m_y - 1 ; y++) {
                Vector2i tilePosition = new Vector2i(x, y) + position;
                if (m_tileWalls[x,y].m_wallSE == null && floor.m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSE != null) {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }
                if (m_tileWalls[x,y].m_wallSW == null && floor.m_mapPersistentData.m_tileWalls[tilePosition.m_x, tilePosition.m_y].m_wallSW != null) {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }
            }
        }
        // Counts inner cells whose foundations value is 0 or EDGE, but only for prefabs that carry
        // a room; any such count fails placement at the end.
        int prefabRoomTiles = 0;
        //go though each tile
        for (int x = 0; x < m_persistentData.m_size.m_x - 1 ; x++) {
            for (int y = 0; y < m_persistentData.m_size.m_y - 1 ; y++) {
                // A LOCKED foundation rejects placement only when the mask includes FLOORS or
                // OBJECTS.
                if ((components & (int)PrefabComponents.FLOORS) > 0 || (components & (int)PrefabComponents.OBJECTS) > 0) {
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x + x, position.m_y + y] == FoundationsLayer.LOCKED) {
                        return PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA;
                    }
                }
                if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x + x, position.m_y + y] == 0 || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x + x, position.m_y + y] == FoundationsLayer.EDGE) {
                    if (m_persistentData.m_rooms.Count > 0) {//additionally needs to be inside
                        prefabRoomTiles++;
                    }
                }
                Vector2i tilePosition = new Vector2i(x, y) + position;
                // Objects are tested with ignoreWalls: true. For the centre object, BLOCKED always
                // fails. Indoor, outdoor and mid-air results fail only when the prefab has no
                // room, and any other result is ignored.
                if (m_tileObjects[x, y] != null) {
                    if (m_tileObjects[x, y].m_centerObject != null) {
                        var placeObj = floor.CanPlaceObject(m_tileObjects[x, y].m_centerObject.m_gameDBObject.Entry, tilePosition, m_tileObjects[x, y].m_centerObject.m_orientation, ignoreWalls: true);
                        if (placeObj == PlacementValidationResult.NOT_ALLOWED_BLOCKED) {
                            return placeObj;
                        }
                        if (placeObj == PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS || 
                            placeObj == PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS || 
                            placeObj == PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR) {
                            //allow only for rooms
                            if (m_persistentData.m_rooms.Count == 0) {
                                return placeObj;
                            }
                        }
                    }
                    // Edge-slot objects fail placement only on BLOCKED; the attachment slot is not
                    // checked here.
                    if (m_tileObjects[x, y].m_objectNE != null && floor.CanPlaceObject(m_tileObjects[x, y].m_objectNE.m_gameDBObject.Entry, tilePosition, m_tileObjects[x, y].m_objectNE.m_orientation, ignoreWalls: true) == PlacementValidationResult.NOT_ALLOWED_BLOCKED) {
                        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                    }
                    if (m_tileObjects[x, y].m_objectNW != null && floor.CanPlaceObject(m_tileObjects[x, y].m_objectNW.m_gameDBObject.Entry, tilePosition, m_tileObjects[x, y].m_objectNW.m_orientation, ignoreWalls: true) == PlacementValidationResult.NOT_ALLOWED_BLOCKED) {
                        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                    }
                    if (m_tileObjects[x, y].m_objectSE != null && floor.CanPlaceObject(m_tileObjects[x, y].m_objectSE.m_gameDBObject.Entry, tilePosition, m_tileObjects[x, y].m_objectSE.m_orientation, ignoreWalls: true) == PlacementValidationResult.NOT_ALLOWED_BLOCKED) {
                        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                    }
                    if (m_tileObjects[x, y].m_objectSW != null && floor.CanPlaceObject(m_tileObjects[x, y].m_objectSW.m_gameDBObject.Entry, tilePosition, m_tileObjects[x, y].m_objectSW.m_orientation, ignoreWalls: true) == PlacementValidationResult.NOT_ALLOWED_BLOCKED) {
                        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                    }
                }
            }
        }
        //check if there are no composite objects that would block the place if moved
        foreach (CompositeObjectPersistentData compositeObjectPersistentData in m_persistentData.m_compositeObjects) {
            // The relative position is offset by position. The check is made against the
            // hospital's current floor rather than the floor argument.
            Vector2i pos =  compositeObjectPersistentData.m_position + position; 
            var placeComposite =  MapEditorController.sm_instance.CanPlaceCompositeObject(compositeObjectPersistentData.m_compositeObject.Entry, pos, compositeObjectPersistentData.m_orientation, Hospital.Instance.GetCurrentFloor());
            if (placeComposite == PlacementValidationResult.NOT_ALLOWED_BLOCKED) {
                return placeComposite;
            }
        }
        // The room footprint runs from m_positionBottom to m_positionTop inclusive. Overlapping an
        // existing room returns ALLOWED_CROPS_ROOM instead of failing, and that return skips the
        // indoor-tile check below.
        foreach (PrefabRoom prefabRoom in m_persistentData.m_rooms) {
            for (int x = prefabRoom.m_positionBottom.m_x;x <= prefabRoom.m_positionTop.m_x ; x++) {
                for (int y = prefabRoom.m_positionBottom.m_y;y <= prefabRoom.m_positionTop.m_y ; y++) {
                    if (floor.m_roomTiles[position.m_x + x, position.m_y + y] != null) {
                        return PlacementValidationResult.ALLOWED_CROPS_ROOM;//dont block placement, because it only is for childs, multiselect only
                    }
                }
            }
        }
        // Reached only by room prefabs, since the count is incremented only when a room is
        // present.
        if (prefabRoomTiles > 0) {
            return PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS;
        }
        return PlacementValidationResult.ALLOWED;
    }

    /// <summary>
    /// Writes the chosen components at position. Orientation is only stored on the instance record
    /// and does not turn the geometry, which Rotate90CW does beforehand. A non-null colorSet
    /// replaces every object's colour. Returns null unless createInstance is set; otherwise returns
    /// the record that collects the placed doors and objects.
    /// </summary>
    public PrefabInstance Instantiate(Floor floor, Vector2i position, Direction orientation, GameDBColorSet colorSet, GameDBPrefabObject gameDBPrefab, int prefabComponents = (int)(PrefabComponents.FLOORS | PrefabComponents.FLOORS | PrefabComponents.WALLS | PrefabComponents.DOORS | PrefabComponents.OBJECTS), bool createInstance = false) {
        PrefabInstance prefabInstance = null;
        if (createInstance) {
            prefabInstance = new PrefabInstance();
            // The instance is initialised with its type id before its data is filled in.
            prefabInstance.Init((uint)LopitalTypes.PrefabInstance);
            prefabInstance.m_persistentData.m_position = position;
            prefabInstance.m_persistentData.m_orientation = orientation;
            prefabInstance.m_persistentData.m_prefabObject = gameDBPrefab;
        }
        // Floors go in this order: foundations for tiles stored as FOUNDATIONS, one
        // UpdatePostFoundations, floor types and colours, dirtying the surrounding cells, then one
        // texture pass.
        if ((prefabComponents & (int)PrefabComponents.FLOORS) > 0) {
            for (int x = 0; x < m_persistentData.m_size.m_x ; x++) {
                for (int y = 0; y < m_persistentData.m_size.m_y ; y++) {
                    if (m_tiles[x,y] != null) {
                        Vector2i tilePosition = new Vector2i(x, y) + position;
                        // Start and end are the same cell, so FillFoundations fills a single tile.
                        if (m_tiles[x,y].m_foundations == FoundationsLayer.FOUNDATIONS)  MapEditorController.sm_instance.FillFoundations(tilePosition, tilePosition, true, true);
                    }
                }
            }
            MapEditorController.sm_instance.UpdatePostFoundations(floor);            
            for (int x = 0; x < m_persistentData.m_size.m_x ; x++) {
                for (int y = 0; y < m_persistentData.m_size.m_y ; y++) {
                    if (m_tiles[x,y] != null) {
                        floor.m_mapPersistentData.m_tiles[x + position.m_x, y + position.m_y].FloorType = m_tiles[x,y].m_floorType.Entry;
                        floor.m_mapPersistentData.m_tiles[x + position.m_x, y + position.m_y].Color = m_tiles[x,y].m_materialColor;
                    }
                }
            }
            // The dirty range runs from one cell before position to one past position + size on
            // each axis, so neighbours outside the prefab are refreshed too. Example: position.x
            // 20 and size.x 4 dirty x 19..25.
            for (int x = position.m_x - 1; x <= (position.m_x) + m_persistentData.m_size.m_x + 1; x++) {
                for (int y = position.m_y - 1; y <= (position.m_y) + m_persistentData.m_size.m_y + 1; y++) {
                    floor.DirtyTileSafe(new Vector2i(x,y));
                }
            }
            floor.ComputeTileTextures();
        }
        // For SE walls, the floor's existing wall is overwritten anywhere except the first column
        // (x == 0), where an existing wall keeps its type and colour; SW walls do the same on the
        // first row. Opposite sides are written only where the floor has none.
        if ((prefabComponents & (int)PrefabComponents.WALLS) > 0) {        
            for (int x = 0; x < m_persistentData.m_size.m_x; x++) {
                for (int y = 0; y < m_persistentData.m_size.m_y; y++) {
                    if (m_tileWalls[x, y] != null) {
                        if (m_tileWalls[x, y].m_wallSE != null) {
                            if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSE == null || x > 0) {
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSE = m_tileWalls[x, y].m_wallSE.Entry;
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].WallColorSE = m_tileWalls[x, y].m_wallColorSE;
                            }
                            if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSEOpposite == null) {
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSEOpposite = m_tileWalls[x, y].m_wallSEOpposite.Entry;
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallColorSEOpposite = m_tileWalls[x, y].m_wallColorSEOpposite;
                            }
                            // Marks each changed wall cell dirty.
                            floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].SetDirty(true);
                        }
                        if (m_tileWalls[x, y].m_wallSW != null) {
                            if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSW == null || y > 0) {
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSW = m_tileWalls[x, y].m_wallSW.Entry;
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].WallColorSW = m_tileWalls[x, y].m_wallColorSW;
                            }
                            if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSWOpposite == null) {
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSWOpposite = m_tileWalls[x, y].m_wallSWOpposite.Entry;
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallColorSWOpposite = m_tileWalls[x, y].m_wallColorSWOpposite;
                            }
                            floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].SetDirty(true);
                        }
                    }
                }
            }
        }
        // A door is placed only where the prefab also has the wall. Any door already there is
        // first taken out through SwitchDoor with a null door, then a new Door is built from the
        // prefab entry and orientation, the current floor index, the wall cell and the instance.
        if ((prefabComponents & (int)PrefabComponents.DOORS) > 0) {        
            bool dirtyAll = false;
            for (int x = 0; x < m_persistentData.m_size.m_x; x++) {
                for (int y = 0; y < m_persistentData.m_size.m_y; y++) {
                    if (m_tileWalls[x, y] != null) {
                        if (m_tileWalls[x, y].m_wallSE != null && m_tileWalls[x, y].m_doorSE != null) {
                            if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSE != null) {
                                MapEditorController.sm_instance.SwitchDoor(new Vector2i(x + position.m_x, y + position.m_y), floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSE.m_state.m_orientation, null, false);
                            }
                            floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSE =
                                new Door(this.m_tileWalls[x, y].m_doorSE.Entry, position + new Vector2i(x, y), this.m_tileWalls[x, y].m_doorSEOrientation, Hospital.Instance.m_currentFloorIndex, floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y], prefabInstance);
                            if (prefabInstance != null) {
                                prefabInstance.m_persistentData.m_doors.Add(floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSE);
                            }
                            // When the mask is exactly DOORS or DOORS|WALLS, the colour is the
                            // UI's current choice for the door's colour set; otherwise the colour
                            // stored in the prefab is used.
                            if (prefabComponents == ((int)(PrefabComponents.DOORS | PrefabComponents.WALLS)) || prefabComponents == (int)(PrefabComponents.DOORS)) {
                                GameDBColorSet colorSetDoors = MapEditorUIController.GetColorSet(this.m_tileWalls[x, y].m_doorSE.Entry);
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSE.Color = MapEditorController.GetUnityColor(colorSetDoors.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSetDoors]]);
                            } else {
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSE.Color = this.m_tileWalls[x, y].m_doorColorSE;
                            }
                            dirtyAll = true;
                        }
                        if (m_tileWalls[x, y].m_wallSW != null && m_tileWalls[x, y].m_doorSW != null) {
                            if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSW != null) {
                                MapEditorController.sm_instance.SwitchDoor(new Vector2i(x + position.m_x, y + position.m_y), floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSW.m_state.m_orientation, null, false);
                            }
                            floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSW =
                                new Door(this.m_tileWalls[x, y].m_doorSW.Entry, position + new Vector2i(x,y), this.m_tileWalls[x, y].m_doorSWOrientation, Hospital.Instance.m_currentFloorIndex, floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y], prefabInstance);
                            if (prefabInstance != null) {
                                prefabInstance.m_persistentData.m_doors.Add(floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSW);
                            }
                            if (prefabComponents == ((int)(PrefabComponents.DOORS | PrefabComponents.WALLS)) || prefabComponents == (int)(PrefabComponents.DOORS)) {
                                GameDBColorSet colorSetDoors = MapEditorUIController.GetColorSet(this.m_tileWalls[x, y].m_doorSW.Entry);
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSW.Color = MapEditorController.GetUnityColor(colorSetDoors.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSetDoors]]);
                            } else {
                                floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_doorSW.Color = this.m_tileWalls[x, y].m_doorColorSW;
                            }
                            dirtyAll = true;
                        }
                    }
                }
            }
            // Walls are dirtied and doors connected once, after all doors are placed, and only if
            // at least one door was placed.
            if (dirtyAll) {
                floor.DirtyAllWalls();
                floor.ConnectDoors();
            }
        }
        // Composite objects are added first, at their relative position plus position and linked
        // to the instance. Then every non-null object from each inner tile is added; each created
        // TileObject is recorded on the instance and points back to it.
        if ((prefabComponents & (int)PrefabComponents.OBJECTS) > 0) {        
            foreach (var compositeObjectPersistentData in m_persistentData.m_compositeObjects) {
                floor.AddCompositeObject(compositeObjectPersistentData.m_compositeObject.Entry, compositeObjectPersistentData.m_position + position, compositeObjectPersistentData.m_orientation, 
                    compositeObjectPersistentData.m_materialColor, prefabInstance, false);
            }
            for (int x = 0; x < m_persistentData.m_size.m_x - 1 ; x++) {
                for (int y = 0; y < m_persistentData.m_size.m_y - 1 ; y++) {
                    if (m_tileObjects[x, y] != null) {
                        Vector2i tilePosition = new Vector2i(x, y) + position;
                        foreach (PrefabTileObject prefabTileObject in m_tileObjects[x,y].AllObjects()) {
                            if (prefabTileObject == null) continue;
                            // With a colour set, every object takes the UI's current choice for
                            // that set; otherwise each keeps its stored colour.
                            TileObject tileObject = floor.AddObject(prefabTileObject.m_gameDBObject.Entry, tilePosition, prefabTileObject.m_orientation, colorSet != null ? MapEditorController.GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorObjects[colorSet]]) : prefabTileObject.m_materialColor);
                            if (prefabInstance != null) {
                                prefabInstance.m_persistentData.m_tileObjects.Add(tileObject);
                                tileObject.m_state.m_prefabParent = prefabInstance;
                            }
                        }
                    }
                }
            }
        }
        //create new rooms and refresh room data
        if (m_persistentData.m_rooms.Count == 1) {
            // Rooms are created only when exactly one is stored. The bottom corner is passed
            // twice, offset by position, and waiting-room data and room textures are then
            // refreshed.
            foreach (PrefabRoom prefabRoom in m_persistentData.m_rooms) {
                floor.AddRoom(prefabRoom.m_roomType.Entry, prefabRoom.m_positionBottom + position, prefabRoom.m_positionTop + position, prefabRoom.m_positionBottom + position);
            }
            floor.UpdateWaitingRoomData();
            floor.ComputeRoomTextures();
        }
        // These floor-wide and hospital-wide revalidations, plus the sound, run on every call
        // whatever the mask holds.
        floor.ValidateAccessibility();
        floor.ValidateAccessibilityPatients();
        floor.UpdateElevatorAccessibility();
        floor.ValidateRooms();
        Hospital.Instance.ValidateDepartments();
        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT");
        return prefabInstance;
    }

    /// <summary>
    /// Returns the shared sm_emptyTileWalls for out-of-range cells instead of null, so neighbour
    /// lookups at the edges see no walls.
    /// </summary>
    public PrefabTileWalls GetWallsSafe(int x, int y) {
        if (x < 0 || y < 0 || x >= m_persistentData.m_size.m_x || y >= m_persistentData.m_size.m_y) {
            return sm_emptyTileWalls;
        }
        return m_tileWalls[x, y];
    }

    /// <summary>
    /// One instance is shared by every out-of-range lookup, so writing to it would affect them all.
    /// </summary>
    public static PrefabTileWalls sm_emptyTileWalls = new PrefabTileWalls();

    /// <summary>
    /// Returns a new Prefab and leaves this one unchanged. Using the loading constructor rebuilds
    /// the arrays and the cost for the rotated record.
    /// </summary>
    public Prefab Rotate90CW() {
        PrefabPersistentData newPersistentData = CreateRotatedData();
        Prefab rotatedPrefab = new Prefab(newPersistentData);
        return rotatedPrefab;
    }

    /// <summary>
    /// Swaps the size axes. Tiles, objects and composites map (x, y) to (newSize.x - 2 - y, x),
    /// because they use the inner (size - 1) cells. Example: size (4,3) becomes (3,4), tile (0,0)
    /// goes to (1,0) and tile (2,1) goes to (0,2).
    /// </summary>
    public PrefabPersistentData CreateRotatedData() {

        PrefabPersistentData newPersistentData = new PrefabPersistentData() {
            m_tiles = new List<PrefabTile>(),
            m_tileWalls = new List<PrefabTileWalls>(),
            m_compositeObjects = new List<CompositeObjectPersistentData>(),
            m_tileObjects = new List<PrefabTileObjects>(),
            m_rooms = new List<PrefabRoom>(),
            m_size = new Vector2i(m_persistentData.m_size.m_y, m_persistentData.m_size.m_x)
        };        
        //rotate tiles from [x][y] to [size - y - 2][x] + copy foundations
        for (int x = 0; x < m_persistentData.m_size.m_x; x++) {
            for (int y = 0; y < m_persistentData.m_size.m_y; y++) {
                // The new tile keeps its type, colour and foundations; only its position changes.
                if (m_tiles[x, y] != null) {
                    PrefabTile newTile = new PrefabTile();
                    newTile.m_floorType = m_tiles[x, y].m_floorType.Entry;
                    newPersistentData.m_tiles.Add(new PrefabTile {
                        m_floorType = m_tiles[x, y].m_floorType.Entry,
                        m_position = new Vector2i(newPersistentData.m_size.m_x - 2 - y, x),
                        m_materialColor = m_tiles[x, y].m_materialColor,
                        m_foundations = m_tiles[x, y].m_foundations
                    });
                }
            }
        }
        //rotate walls from [x][y] to [size - y - 1][x]
        PrefabTileWalls[,] newTileWalls = new PrefabTileWalls[m_persistentData.m_size.m_y, m_persistentData.m_size.m_x];
        // Every cell starts with an empty PrefabTileWalls, so the assignments by position below
        // never hit null.
        for (int x = 0; x < m_persistentData.m_size.m_y; x++) {
            for (int y = 0; y < m_persistentData.m_size.m_x; y++) {
                newTileWalls[x, y] = new PrefabTileWalls();
            }
        }
        // An old SW wall becomes a new SE wall at (newSize.x - 1 - y, x), with main and opposite
        // sides and colours swapped. Doors follow their wall and have their orientation turned
        // with RotateDirection90CW. Example: size (4,3), so newSize.x is 3, and an SW wall at
        // (1,0) becomes SE at (2,1).
        foreach (PrefabTileWalls walls in m_persistentData.m_tileWalls) {//x from y, y from x
            if (walls.m_wallSW != null) {
                newTileWalls[newPersistentData.m_size.m_x - 1 - walls.m_position.m_y, walls.m_position.m_x].m_wallSE = walls.m_wallSWOpposite;
                newTileWalls[newPersistentData.m_size.m_x - 1 - walls.m_position.m_y, walls.m_position.m_x].m_wallSEOpposite = walls.m_wallSW;
                newTileWalls[newPersistentData.m_size.m_x - 1 - walls.m_position.m_y, walls.m_position.m_x].m_wallColorSE = walls.m_wallColorSWOpposite;
                newTileWalls[newPersistentData.m_size.m_x - 1 - walls.m_position.m_y, walls.m_position.m_x].m_wallColorSEOpposite = walls.m_wallColorSW;
            }
            if (walls.m_doorSW != null) {
                newTileWalls[newPersistentData.m_size.m_x - 1 - walls.m_position.m_y, walls.m_position.m_x].m_doorSE = walls.m_doorSW;
                newTileWalls[newPersistentData.m_size.m_x - 1 - walls.m_position.m_y, walls.m_position.m_x].m_doorSEOrientation = MapEditorController.RotateDirection90CW(walls.m_doorSWOrientation);
                newTileWalls[newPersistentData.m_size.m_x - 1 - walls.m_position.m_y, walls.m_position.m_x].m_doorColorSE = walls.m_doorColorSW;
            }
            if (walls.m_wallSE != null) {

                // An old SE wall becomes a new SW wall at (newSize.x - 2 - y, x), with sides kept.
                // Example: an SE wall at old (1,0) becomes SW at (1,1). On the old last row xPos
                // is -1 (3 - 2 - 2), and that wall is dropped with a warning.
                int xPos = newPersistentData.m_size.m_x - 2 - walls.m_position.m_y;
                if (xPos >= 0) {
                    newTileWalls[xPos, walls.m_position.m_x].m_wallSW = walls.m_wallSE;
                    newTileWalls[xPos, walls.m_position.m_x].m_wallSWOpposite = walls.m_wallSEOpposite;
                    newTileWalls[xPos, walls.m_position.m_x].m_wallColorSW = walls.m_wallColorSE;
                    newTileWalls[xPos, walls.m_position.m_x].m_wallColorSWOpposite = walls.m_wallColorSEOpposite;
                } else {
                    Debug.LogWarning("Prefab walls out of range");
                }
            }
            if (walls.m_doorSE != null) {
                // SE doors use the same mapping and skip the same out-of-range row.
                int xPos = newPersistentData.m_size.m_x - 2 - walls.m_position.m_y;
                if (xPos >= 0) {
                    newTileWalls[xPos, walls.m_position.m_x].m_doorSW = walls.m_doorSE;
                    newTileWalls[xPos, walls.m_position.m_x].m_doorSWOrientation = MapEditorController.RotateDirection90CW(walls.m_doorSEOrientation);
                    newTileWalls[xPos, walls.m_position.m_x].m_doorColorSW = walls.m_doorColorSE;
                } else {
                    Debug.LogWarning("Prefab walls out of range");
                }
            }
        }
        // Flattens the scratch grid into the list, so the rotated record has a wall entry for
        // every cell.
        for (int x = 0; x < newPersistentData.m_size.m_x; x++) {
            for (int y = 0; y < newPersistentData.m_size.m_y; y++) {
                newPersistentData.m_tileWalls.Add(new PrefabTileWalls {
                    m_position = new Vector2i(x,y),
                    m_wallSW = newTileWalls[x,y].m_wallSW,
                    m_wallSE = newTileWalls[x,y].m_wallSE,
                    m_wallSWOpposite =  newTileWalls[x,y].m_wallSWOpposite,
                    m_wallSEOpposite = newTileWalls[x,y].m_wallSEOpposite,
                    m_wallColorSE = newTileWalls[x,y].m_wallColorSE,
                    m_wallColorSW = newTileWalls[x,y].m_wallColorSW,
                    m_wallColorSEOpposite = newTileWalls[x,y].m_wallColorSEOpposite,
                    m_wallColorSWOpposite = newTileWalls[x,y].m_wallColorSWOpposite,
                    m_doorSW = newTileWalls[x,y].m_doorSW,
                    m_doorSE = newTileWalls[x,y].m_doorSE,
                    m_doorColorSE = newTileWalls[x,y].m_doorColorSE,
                    m_doorColorSW = newTileWalls[x,y].m_doorColorSW,
                    m_doorSEOrientation = newTileWalls[x,y].m_doorSEOrientation,
                    m_doorSWOrientation = newTileWalls[x,y].m_doorSWOrientation
                });
            }
        }
        //rotate objects from [x][y] to [size - y - 2][x]
        foreach (PrefabTileObjects objects in m_persistentData.m_tileObjects) {
            // The container moves like a tile, and each slot's own m_position uses the same
            // formula. Objects stay in the same named slot, and only their orientation is turned.
            PrefabTileObjects newObjects = new PrefabTileObjects(new Vector2i(newPersistentData.m_size.m_x - 2 - objects.m_position.m_y, objects.m_position.m_x));

            if (objects.m_centerObject != null) {
                newObjects.m_centerObject = new PrefabTileObject() {
                    m_position = new Vector2i(newPersistentData.m_size.m_x - 2 - objects.m_centerObject.m_position.m_y,
                    objects.m_centerObject.m_position.m_x),
                    m_gameDBObject = objects.m_centerObject.m_gameDBObject,
                    m_orientation = MapEditorController.RotateDirection90CW(objects.m_centerObject.m_orientation),
                    m_materialColor = objects.m_centerObject.m_materialColor
                };
            }
            if (objects.m_attachmentObject != null) {
                newObjects.m_attachmentObject = new PrefabTileObject() {
                    m_position = new Vector2i(newPersistentData.m_size.m_x - 2 - objects.m_attachmentObject.m_position.m_y,
                        objects.m_attachmentObject.m_position.m_x),
                    m_gameDBObject = objects.m_attachmentObject.m_gameDBObject,
                    m_orientation = MapEditorController.RotateDirection90CW(objects.m_attachmentObject.m_orientation),
                    m_materialColor = objects.m_attachmentObject.m_materialColor
                };
            }
            if (objects.m_objectNE != null) {
                newObjects.m_objectNE = new PrefabTileObject() {
                    m_position = new Vector2i(newPersistentData.m_size.m_x - 2 - objects.m_objectNE.m_position.m_y,
                    objects.m_objectNE.m_position.m_x),
                    m_gameDBObject = objects.m_objectNE.m_gameDBObject,
                    m_orientation = MapEditorController.RotateDirection90CW(objects.m_objectNE.m_orientation),
                    m_materialColor = objects.m_objectNE.m_materialColor
                };
            }
            if (objects.m_objectNW != null) {
                newObjects.m_objectNW = new PrefabTileObject() {
                    m_position = new Vector2i(newPersistentData.m_size.m_x - 2 - objects.m_objectNW.m_position.m_y,
                        objects.m_objectNW.m_position.m_x),
                    m_gameDBObject = objects.m_objectNW.m_gameDBObject,
                    m_orientation = MapEditorController.RotateDirection90CW(objects.m_objectNW.m_orientation),
                    m_materialColor = objects.m_objectNW.m_materialColor
                };
            }
            if (objects.m_objectSE != null) {
                newObjects.m_objectSE = new PrefabTileObject() {
                    m_position = new Vector2i(newPersistentData.m_size.m_x - 2 - objects.m_objectSE.m_position.m_y,
                        objects.m_objectSE.m_position.m_x),
                    m_gameDBObject = objects.m_objectSE.m_gameDBObject,
                    m_orientation = MapEditorController.RotateDirection90CW(objects.m_objectSE.m_orientation),
                    m_materialColor = objects.m_objectSE.m_materialColor
                };
            }
            if (objects.m_objectSW != null) {
                newObjects.m_objectSW = new PrefabTileObject() {
                    m_position = new Vector2i(newPersistentData.m_size.m_x - 2 - objects.m_objectSW.m_position.m_y,
                        objects.m_objectSW.m_position.m_x),
                    m_gameDBObject = objects.m_objectSW.m_gameDBObject,
                    m_orientation = MapEditorController.RotateDirection90CW(objects.m_objectSW.m_orientation),
                    m_materialColor = objects.m_objectSW.m_materialColor
                };
            }
            newPersistentData.m_tileObjects.Add(newObjects);
        }
        //rotate composite objects
        foreach (CompositeObjectPersistentData compositeObject in m_persistentData.m_compositeObjects) {
            // Composite positions use the tile formula, and their orientation is turned once.
            CompositeObjectPersistentData newCompositeObject = new CompositeObjectPersistentData {
                m_compositeObject = compositeObject.m_compositeObject.Entry,
                m_position = new Vector2i(newPersistentData.m_size.m_x - 2 - compositeObject.m_position.m_y, compositeObject.m_position.m_x),
                m_orientation = MapEditorController.RotateDirection90CW(compositeObject.m_orientation),
                m_materialColor = compositeObject.m_materialColor
            };
            newPersistentData.m_compositeObjects.Add(newCompositeObject);
        }
        //rotate rooms
        foreach (PrefabRoom room in m_persistentData.m_rooms) {
            // The bottom corner is copied unchanged and the top corner has its x and y swapped.
            // Example: top (2,1) becomes (1,2).
            PrefabRoom newRoom = new PrefabRoom() {
                m_roomType = room.m_roomType.Entry,
                m_positionBottom = room.m_positionBottom,
                m_positionTop = new Vector2i(room.m_positionTop.m_y, room.m_positionTop.m_x)
            };
            newPersistentData.m_rooms.Add(newRoom);
        }
        // The original record is never modified; callers get a fresh one.
        return newPersistentData;
    }
}
}
