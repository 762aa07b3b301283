/*
 * One shared EntityManager maps entity IDs to entities and issues new IDs from a counter kept per
 * type. Entities call CreateEntityID and then AddEntity while they initialise, and RemoveEntity
 * when they are destroyed; pointers find their targets through GetEntity. CheckAllPointers goes
 * over each entity's persistence data by reflection and reports pointer fields whose target is
 * gone.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

namespace GLib
{
    public class EntityManager
    {
        private static EntityManager sm_instance;
        private Dictionary<uint, Entity> m_entities;
        /// <summary>
        /// Preset for types 0 to 255. CreateEntityID with any other type throws
        /// KeyNotFoundException, because ++ reads the missing key first.
        /// </summary>
        public Dictionary<uint, uint> m_createdEntityCounts;

        public static readonly uint MAX_TYPES = 256;

        public EntityManager()
        {
            m_entities = new Dictionary<uint, Entity>();
            m_createdEntityCounts = new Dictionary<uint, uint>();
            for (uint i = 0; i < MAX_TYPES; ++i)
            {
                m_createdEntityCounts[i] = 0;
            }
        }

        public static EntityManager GetInstance()
        {
            if (sm_instance == null)
            {
                // Created on first use. A manager built with the public constructor is a separate
                // instance and is not this one.
                sm_instance = new EntityManager();
            }
            return sm_instance;
        }

        public void Reset()
        {
            // Entities are only dropped from the map, not destroyed. The counters restart, so the
            // next ID of each type uses instance 1 again.
            m_entities.Clear();

            for (uint i = 0; i < MAX_TYPES; ++i)
            {
                m_createdEntityCounts[i] = 0;
            }
        }

        public uint CreateEntityID(uint entityType)
        {
            // The counter is incremented before use, so the first ID of type 3 is 1003000001.
            // Counts only go up, so IDs of removed entities are not issued again until Reset.
            m_createdEntityCounts[entityType]++;

            return EntityIDHumanReadable.CreateEntityID(entityType, m_createdEntityCounts[entityType]);
        }

        public void AddEntity(Entity entity)
        {
            if (m_entities.ContainsKey(entity.GetEntityID()))
            {
                Debug.LogError("Duplicate entity for id " + entity.GetEntityID());
            }
            // A duplicate ID is logged and then overwritten, so the earlier entity can no longer
            // be reached by that ID.
            m_entities[entity.GetEntityID()] = entity;
        }

        public void RemoveEntity(Entity entity)
        {
            m_entities.Remove(entity.GetEntityID());
        }

        public Entity GetEntity(uint entityID)
        {
            if (m_entities.ContainsKey(entityID))
            {
                return m_entities[entityID];
            }
            return null;
        }

        public override string ToString()
        {
            return "EntityManager Entities: " + m_entities.Count;
        }

        public void CheckAllPointers()
        {
            foreach (Entity entity in m_entities.Values)
            {
                object dataStruct = entity.GetPersistentData();
                // Entity.GetPersistentData returns null by default, so only entities that override
                // it are checked.
                if (dataStruct != null)
                {
                    // GetFields() with no flags returns only public fields, so non-public pointer
                    // fields are not checked.
                    FieldInfo[] fields = dataStruct.GetType().GetFields();
                    
                    foreach (FieldInfo field in fields)
                    {
                        System.Type fieldType = field.FieldType;
                        
                        if (fieldType.IsGenericType && (fieldType.GetGenericTypeDefinition() == typeof(EntityIDPointer<>)))
                        {
                            object val = field.GetValue(dataStruct);
                            if (val != null)
                            {
                                MethodInfo checkMethod = fieldType.GetMethod("CheckEntity");

                                object result = checkMethod.Invoke(val, null);

                                if (!(bool)result)
                                {
                                    entity.LogWarning("POINTER CHECK: Broken pointer " + field.Name);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
