/*
 * Holds the XML-serializable records for a placed prefab, its template contents, and a room's
 * saved state. PrefabInstance wraps PrefabInstancePersistentData, whose pointer lists name the
 * tiles, walls, doors, tile objects and composite objects included in a placement. CanBeDeleted
 * checks those tile objects for a user or owner. Delete removes the composites, pays a refund, and
 * then clears doors and objects from the prefab's floor. PrefabRoom, PrefabTile,
 * PrefabTileObject(s) and PrefabTileWalls hold template entries, and RoomSegment provides
 * inclusive rectangular bounds with containment, size and center helpers.
 */
using GLib;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solrelix
{
    /// <summary>
    /// Serialized record of one placed prefab: its origin, facing, footprint and ID pointers to the
    /// entities included in it, so the placement can be handled as a unit.
    /// </summary>
    [XmlRootAttribute]
    public class PrefabInstancePersistentData
    {
        public Vector2i m_position;
        public Direction m_orientation;
        public Vector2i m_size;

        // Included objects
        public List<EntityIDPointer<Tile>> m_tiles;
        public List<EntityIDPointer<TileWalls>> m_tileWalls;
        public List<EntityIDPointer<Door>> m_doors;
        public List<EntityIDPointer<TileObject>> m_tileObjects;
        public List<EntityIDPointer<CompositeObject>> m_compositeObjects;

        /// <summary>
        /// Database entry of the prefab. Delete refunds against its cost only when this is set, so
        /// leaving it null skips the refund.
        /// </summary>
        public GameDBPointer<GameDBPrefabObject> m_prefabObject = null;

        /// <summary>
        /// Creates all five lists empty so that CanBeDeleted, Delete and DirtyAllObjects never
        /// iterate null on a fresh instance. XmlSerializer also needs this public parameterless
        /// constructor.
        /// </summary>
        public PrefabInstancePersistentData()
        {
            m_tiles = new List<EntityIDPointer<Tile>>();
            m_tileWalls = new List<EntityIDPointer<TileWalls>>();
            m_doors = new List<EntityIDPointer<Door>>();
            m_tileObjects = new List<EntityIDPointer<TileObject>>();
            m_compositeObjects = new List<EntityIDPointer<CompositeObject>>();
        }
    }

    public class PrefabInstance : Entity
    {
        public PrefabInstancePersistentData m_persistentData;

        public PrefabInstance()
        {
            m_persistentData = new PrefabInstancePersistentData();
        }

        /// <summary>
        /// Keeps the given data object by reference, so later changes made through this entity land
        /// in that same object.
        /// </summary>
        public PrefabInstance(PrefabInstancePersistentData prefabInstancePersistentData)
        {
            m_persistentData = prefabInstancePersistentData;
        }

        /// <summary>
        /// Returns the live data object itself, not a copy, so edits to the result affect this
        /// instance.
        /// </summary>
        override public object GetPersistentData()
        {
            return m_persistentData;
        }

        /// <summary>
        /// Returns false as soon as one still-existing tile object has a User or an Owner. Missing
        /// objects are logged and skipped, and only tile objects are checked, so an empty list
        /// yields true.
        /// </summary>
        public bool CanBeDeleted()
        {
            foreach (var tileObject in m_persistentData.m_tileObjects)
            {
                if (tileObject.CheckEntity() == false)
                {
                    UnityEngine.Debug.LogWarning("Object in prefab isntance is missing, probably moved?");
                    continue;
                }

                if (tileObject.GetEntity().User != null || tileObject.GetEntity().Owner != null)
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Works in order: composite objects first, each found by the position of its first part
        /// and removed from the current floor; then the refund; then doors and tile objects on the
        /// floor resolved below. Each composite must have at least one part, since m_parts[0] is
        /// read directly.
        /// </summary>
        public void Delete()
        {
            // Delete composite objects
            foreach (var compositeObject in m_persistentData.m_compositeObjects)
            {
                if (compositeObject.GetEntity() != null)
                {
                    Hospital.Instance.GetCurrentFloor().RemoveCompositeObjects(compositeObject.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_position, false, false);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Composite object in prefab isntance is missing, probably moved?");
                }
            }

            Floor floor = Hospital.Instance.GetCurrentFloor();
            if (m_persistentData.m_tileObjects.Count > 0 && m_persistentData.m_tileObjects[0].CheckEntity())
            {
                // The floor is taken from the first tile object rather than the current floor, so
                // removal of doors and objects happens on the floor the prefab was placed on.
                // When that object is missing, the current floor is kept.
                floor = Hospital.Instance.m_floors[m_persistentData.m_tileObjects[0].GetEntity().GetFloorIndex()];
            }

            // Refund money
            if (m_persistentData.m_prefabObject != null)
            {
                // The percent is multiplied in before dividing so integer math keeps precision.
                // For example, 50 percent of a cost of 1250 gives 50 * 1250 / 100 = 625, while 33
                // percent of 10 truncates 330 / 100 to 3.
                int cost = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * m_persistentData.m_prefabObject.Entry.Cost / 100;
                Hospital.Instance.Pay(cost, PaymentCategory.BUILDING_REFUNDS);
            }

            // Doors go before the remaining objects, and both use the same floor chosen above.
            floor.RemovePrefabInstanceDoors(this);
            floor.RemovePrefabInstanceObjects(this);
        }

        /// <summary>
        /// Marks every still-existing tile object of the instance dirty. When a floor is given, it
        /// also dirties the floor's per-tile object container at that object's position. Passing
        /// null skips the floor step, and missing objects are logged and skipped.
        /// </summary>
        public void DirtyAllObjects(Floor floor)
        {
            foreach (var tileObject in m_persistentData.m_tileObjects)
            {
                if (tileObject.CheckEntity() == false)
                {
                    UnityEngine.Debug.LogWarning("Object in prefab isntance is missing, probably moved?");
                    continue;
                }

                TileObject to = tileObject.GetEntity();
                to.SetDirty(true);
                if (floor != null)
                {
                    floor.m_tileObjects[to.m_state.m_position.m_x, to.m_state.m_position.m_y].SetDirty(true);
                }
            }
        }
    }

    [XmlRootAttribute]
    public class PrefabRoom
    {
        public GameDBPointer<GameDBRoomType> m_roomType;
        
        public Vector2i m_positionTop;
        public Vector2i m_positionBottom;

        public PrefabRoom()
        {

        }

        /// <summary>
        /// Stores the room bounds as offsets from position. For example, a room spanning (10,5) to
        /// (12,8) with position (10,5) becomes (0,0) to (2,3).
        /// </summary>
        public PrefabRoom(Room room, Vector2i position)
        {
            m_roomType = room.m_roomPersistentData.m_roomType;
            m_positionTop = room.m_roomPersistentData.m_positionTop - position;
            m_positionBottom = room.m_roomPersistentData.m_positionBottom - position;
        }
    }

    [XmlRootAttribute]
    public class PrefabTile
    {
        public GameDBPointer<GameDBFloorType> m_floorType;
        public Vector2i m_position; // Relative to prefab center
        public UnityEngine.Color m_materialColor;

        public int m_foundations;

        public PrefabTile()
        {

        }

        public PrefabTile(Vector2i position)
        {
            m_position = position;
        }
    }

    [XmlRootAttribute]
    public class PrefabTileObject
    {
        public GameDBPointer<GameDBObject> m_gameDBObject;
        public Vector2i m_position; // Relative to prefab center
        public Direction m_orientation;
        public UnityEngine.Color m_materialColor;

        public PrefabTileObject()
        {

        }

        public PrefabTileObject(GameDBObject gameDbObject, Vector2i position, Direction orientation, UnityEngine.Color materialColor)
        {
            m_gameDBObject = gameDbObject;
            m_position = position;
            m_orientation = orientation;
            m_materialColor = materialColor;
        }

        /// <summary>
        /// Captures a live object's database entry, facing and color. The position is taken
        /// unchanged from the object's state.
        /// </summary>
        public PrefabTileObject(TileObject tileObject)
        {
            m_gameDBObject = tileObject.m_state.m_gameDBObject.Entry;
            m_position = tileObject.m_state.m_position;
            m_orientation = tileObject.Orientation;
            m_materialColor = tileObject.m_state.m_materialColor;
        }
    }

    [XmlRootAttribute]
    public class PrefabTileObjects
    {
        public Vector2i m_position; // Center object position
        public PrefabTileObject m_centerObject = null;
        public PrefabTileObject m_attachmentObject = null;
        public PrefabTileObject m_objectNW = null;
        public PrefabTileObject m_objectNE = null;
        public PrefabTileObject m_objectSE = null;
        public PrefabTileObject m_objectSW = null;

        public PrefabTileObjects()
        {

        }

        public PrefabTileObjects(Vector2i position)
        {
            m_position = position;
        }

        /// <summary>
        /// Copies each of the six slots only when it holds an object with no composite parent.
        /// Parts of composite objects are therefore left out, and their slots stay null.
        /// </summary>
        public PrefabTileObjects(Vector2i position, TileObjects tileObjects)
        {
            m_position = position;
            if (tileObjects.m_centerObject != null && tileObjects.m_centerObject.m_state.m_compositeParent == null)
            {
                m_centerObject = new PrefabTileObject(tileObjects.m_centerObject);
            }

            if (tileObjects.m_attachmentObject != null && tileObjects.m_attachmentObject.m_state.m_compositeParent == null)
            {
                m_attachmentObject = new PrefabTileObject(tileObjects.m_attachmentObject);
            }

            if (tileObjects.m_ObjectNW != null && tileObjects.m_ObjectNW.m_state.m_compositeParent == null)
            {
                m_objectNW = new PrefabTileObject(tileObjects.m_ObjectNW);
            }

            if (tileObjects.m_ObjectNE != null && tileObjects.m_ObjectNE.m_state.m_compositeParent == null)
            {
                m_objectNE = new PrefabTileObject(tileObjects.m_ObjectNE);
            }

            if (tileObjects.m_ObjectSE != null && tileObjects.m_ObjectSE.m_state.m_compositeParent == null)
            {
                m_objectSE = new PrefabTileObject(tileObjects.m_ObjectSE);
            }

            if (tileObjects.m_ObjectSW != null && tileObjects.m_ObjectSW.m_state.m_compositeParent == null)
            {
                m_objectSW = new PrefabTileObject(tileObjects.m_ObjectSW);
            }
        }

        /// <summary>
        /// Returns a fixed six-element array in the order center, attachment, NE, NW, SE, SW. Empty
        /// slots appear as null entries, so callers must skip nulls.
        /// </summary>
        public PrefabTileObject[] AllObjects()
        {
            return new PrefabTileObject[] { m_centerObject, m_attachmentObject ,m_objectNE, m_objectNW, m_objectSE, m_objectSW };
        }
    }

    /// <summary>
    /// Template walls and doors at one wall position. Each kind has an SW and an SE field, with
    /// separate Opposite wall entries and colors for each side.
    /// </summary>
    [XmlRootAttribute]
    public class PrefabTileWalls
    {
        public Vector2i m_position; // Top right wall position

        // Wall objects
        public GameDBPointer<GameDBWall> m_wallSW;
        public GameDBPointer<GameDBWall> m_wallSE;

        // Wall object colors
        public UnityEngine.Color m_wallColorSW;
        public UnityEngine.Color m_wallColorSE;

        // Door objects
        public GameDBPointer<GameDBDoor> m_doorSW;
        public GameDBPointer<GameDBDoor> m_doorSE;

        // Door object colors
        public UnityEngine.Color m_doorColorSW;
        public UnityEngine.Color m_doorColorSE;

        // Door orientations
        public Direction m_doorSWOrientation;
        public Direction m_doorSEOrientation;

        // Wall objects opposite
        public GameDBPointer<GameDBWall> m_wallSWOpposite;
        public GameDBPointer<GameDBWall> m_wallSEOpposite;

        // Wall object opposite colors
        public UnityEngine.Color m_wallColorSWOpposite;
        public UnityEngine.Color m_wallColorSEOpposite;

        public PrefabTileWalls()
        {
        }
    }

    [XmlRootAttribute]
    /// <summary>
    /// Special parts of the room that have other parameter varanties (dest cabinet section for example)
    /// This also restricts the characters from moving in to that section when in the room
    /// </summary>
    public class RoomSegment
    {
        public Vector2i m_positionTop;
        public Vector2i m_positionBottom;

        public RoomSegment()
        {
        }

        public RoomSegment(Vector2i positionTop, Vector2i positionBotton)
        {
            m_positionTop = positionTop;
            m_positionBottom = positionBotton;
        }

        /// <summary>
        /// Bounds are inclusive on both ends, with bottom as the low corner and top as the high
        /// one. For example, bottom (2,3) and top (4,5) contain (4,3) but not (5,3). If top is
        /// below bottom on either axis, no position matches.
        /// </summary>
        public bool IsPositionInSegment(Vector2i position)
        {
            return position.m_x >= m_positionBottom.m_x && position.m_y >= m_positionBottom.m_y
                && position.m_x <= m_positionTop.m_x && position.m_y <= m_positionTop.m_y;
        }

        public Vector2i GetSize()
        {
            // One is added because both corner tiles are inside. For bottom (2,3) and top (4,3),
            // the size is (3,1).
            return new Vector2i(m_positionTop.m_x - m_positionBottom.m_x + 1, m_positionTop.m_y - m_positionBottom.m_y + 1);
        }

        public Vector2f GetCenter()
        {
            // Averages the corner tiles in float, so an even span lands between tiles: x from 2 to
            // 5 gives 3.5, while x from 2 to 4 gives 3.0.
            return new Vector2f((m_positionTop.m_x + m_positionBottom.m_x) / 2.0f, (m_positionTop.m_y + m_positionBottom.m_y) / 2.0f);
        }
    }

    [XmlRootAttribute]
    // This is a separate class from RoomState to avoid cyclic deps
    public class RoomPersistentData
    {
        public Vector2i m_positionTop;
        public Vector2i m_positionBottom;
        // There is code that depends on the exact order of this list, don't change it.
        public List<RoomSegment> m_segments;
        public GameDBPointer<GameDBRoomType> m_roomType;
        public EntityIDPointer<Department> m_department;
        public List<EntityIDPointer<Entity>> m_characterQueue;
        public List<EntityIDPointer<Entity>> m_characterQueueLab;
        // Occationally multiple characters can be queueing to use the room and then refer to it as
        //  reservedByCharacter. There is code in RoomController and FacilityPanel6 that relies on
        //  this behavior so don't change it unless you really know what you're doing!
        public EntityIDPointer<Entity> m_reservedByCharacter;
        public EntityIDPointer<Entity> m_currentProcedureOwner;
        public EntityIDPointer<Entity> m_currentLyingPatient;
        public RoomValidity m_valid;
        public List<EntityIDPointer<Room>> m_nearbyRooms;
        public FakeMap<GameDBPointer<GameDBRoomType>, int> m_nearbyRoomTypeCount;
        public int m_chairCount;
        public FakeMap<string, int> m_missingTags;
        public FakeMap<string, int> m_missingOptionalTags;
        public float m_characterLightTimer;
        public bool m_characterLightOn;
        public BoolArraySerializable m_coveredTiles;
        public int m_floorIndex;
        public float m_timeFreeLastHour;
        public float m_timeUsedLastHour;
        public float[] m_usageStatisticsDay;
        public float m_usageStatisticsAverageDay;
        public float[] m_usageStatisticsNight;
        public float m_usageStatisticsAverageNight;
        /// <summary>
        /// Starts as three zeros, so a new room has a three-entry array. The usage-statistics
        /// arrays above have no initializer and are null until assigned.
        /// </summary>
        public int[] m_lightLevel = new int[] { 0, 0, 0 };
        public bool m_closed;
    }
}
