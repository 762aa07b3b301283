using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using GLib;
using Solrelix;
using UnityEngine;

/// <summary>
/// One saved game: every floor's map and entities, the entity lists of the managers, and the
/// player's view. Written and read whole with XmlSerializer.
/// </summary>
public class GameSave
{
    public List<FloorPersistentData> m_floors;
    public EntityListSave m_entityListGlobal;
    public EntityListSave m_entityListArchivedPatients;
    public EntityListSave m_entityListHiringManager;
    public EntityListSave m_entityListAmbulances;
    public EntityListSave m_entityListProcedures;
    public EntityListSave m_entityListLabProcedures;
    public EntityListSave m_entityListEvents;
    public GameSavePlayerData m_playerData;
    public List<uint> m_createdEntityCounts;

    public GameSave()
    {
        m_floors = new List<FloorPersistentData>();
        m_createdEntityCounts = new List<uint>();
    }

    /// <summary>
    /// The global list holds the departments and then the singletons that LopitalEntityFactory
    /// restores from their persistent data (hospital, day time, insurance, notifications,
    /// bookmarks, tutorial).
    /// </summary>
    public GameSave(Hospital hospital) : this()
    {
        foreach (Floor floor in hospital.m_floors)
        {
            m_floors.Add(new FloorPersistentData { m_mapPersistentData = floor.m_mapPersistentData, m_entityList = floor.CreateEntityListSave() });
        }

        m_entityListGlobal = hospital.CreateEntityListSave();
        foreach (Entity entity in new Entity[] { hospital, DayTime.Instance, InsuranceManager.Instance, NotificationManager.GetInstance(), BookmarkedCharacterManager.Instance })
        {
            m_entityListGlobal.m_entities.Add(new EntitySave(entity));
        }
        m_entityListGlobal.m_entities.Add(new EntitySave { m_persistentData = TutorialController.Instance.m_state });

        m_entityListArchivedPatients = ArchivedPatientManager.Instance.CreateEntityListSave();
        m_entityListHiringManager = HiringManager.Instance.CreateEntityListSave();
        m_entityListAmbulances = AmbulanceManager.Instance.CreateEntityListSave();
        m_entityListProcedures = ProcedureManager.GetInstance().CreateEntityListSave();
        m_entityListLabProcedures = LabProcedureManager.Instance.CreateEntityListSave();
        m_entityListEvents = GlobalScriptManager.GetInstance().CreateEntityListSave();
        m_createdEntityCounts.AddRange(EntityManager.GetInstance().m_createdEntityCounts.Values);

        m_playerData = new GameSavePlayerData
        {
            m_cameraPosition = CameraController.sm_instance.GetWorldPosition(true),
            m_cameraZoom = CameraController.sm_instance.GetZoomLevel(),
            m_currentFloorIndex = hospital.m_currentFloorIndex,
            m_gameSpeed = GameTimeController.Instance.TimeMultiplier,
            m_wallVisibility = SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value
        };
    }

    public List<FloorPersistentData> GetFloorPersistentData()
    {
        return m_floors;
    }

    public void Save(string path)
    {
        Write(typeof(GameSave), this, path);
    }

    /// <summary>
    /// Runs after the old game is torn down, so the ID counters go on from the saved game's and
    /// entities created after the load do not take the IDs of loaded ones.
    /// </summary>
    public static GameSave Load(string path)
    {
        GameSave gameSave = (GameSave)Read(typeof(GameSave), path);
        for (int i = 0; i < gameSave.m_createdEntityCounts.Count; ++i)
        {
            EntityManager.GetInstance().m_createdEntityCounts[(uint)i] = gameSave.m_createdEntityCounts[i];
        }
        return gameSave;
    }

    public static void SavePrefab(Prefab prefab, string path)
    {
        Write(typeof(PrefabPersistentData), prefab.GetPersistentData(), path);
    }

    /// <summary>
    /// A file that does not read as a prefab gives null, and the caller skips it.
    /// </summary>
    public static Prefab LoadPrefab(string path)
    {
        try
        {
            return new Prefab((PrefabPersistentData)Read(typeof(PrefabPersistentData), path));
        }
        catch (Exception e)
        {
            Debug.LogError("Prefab " + path + " not loaded: " + e.Message);
            return null;
        }
    }

    public static string SerializeEntityToString(EntitySave entitySave)
    {
        using (StringWriter writer = new StringWriter())
        {
            new XmlSerializer(typeof(EntitySave)).Serialize(writer, entitySave);
            return writer.ToString();
        }
    }

    private static void Write(Type type, object data, string path)
    {
        using (FileStream stream = new FileStream(path, FileMode.Create))
        {
            new XmlSerializer(type).Serialize(stream, data);
        }
    }

    private static object Read(Type type, string path)
    {
        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            return new XmlSerializer(type).Deserialize(stream);
        }
    }
}
