/*
 * Entities are named containers of components that get their numeric ID from the EntityManager
 * singleton and stay listed there until destroyed. An ID comes from either Init (a fresh ID drawn
 * for a type) or Register (a given ID), and each of these adds the entity to the manager's map.
 * The parameterless constructor does neither, so its ID stays 0 until one of them runs. Each
 * update pass hands the update count and time step to every component in list order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityHeapEx;

namespace GLib
{
    public class Entity
    {
        private string m_name;
        private uint m_entityID;
        /// <summary>
        /// Kept in insertion order; GetComponent and Update both walk it from the front.
        /// </summary>
        protected List<Component> m_components;
        public bool DEBUG_destroyed;

        /// <summary>
        /// Some entities are not active in the scene but SHOULD still be updated each scene.
        /// This is a way to do that.
        /// </summary>
        public bool m_dirty = true;

        public Entity() 
        {
            m_name = null;
            m_components = new List<Component>();
        }

        public Entity(string name, uint entityType)
        {
            m_name = name;
            m_components = new List<Component>();
            Init(entityType);
        }

        /// <summary>
        /// This should be called from inherited class constructors as a way of 
        /// initializing more complicated entities
        /// </summary>
        /// <param name="entityType"></param>
        public void Init(uint entityType)
        {
            // The ID has to be set before AddEntity, because the manager keys its map by
            // GetEntityID().
            m_entityID = EntityManager.GetInstance().CreateEntityID(entityType);
            EntityManager.GetInstance().AddEntity(this);
        }

        public virtual void Destroy()
        {
            foreach (Component component in m_components)
            {
                component.Destroy();
            }
            m_components.Clear();

            // RemoveEntity finds the entity by its current ID, so the ID must not change between
            // registration and this call.
            EntityManager.GetInstance().RemoveEntity(this);
            DEBUG_destroyed = true;
        }

        /// <summary>
        /// Takes the given ID instead of drawing one from the type counter, so the counter does not
        /// advance. If an entity with this ID is already in the manager, it is replaced after an
        /// error is logged.
        /// </summary>
        public void Register(string name, uint entityID)
        {
            m_name = name;
            m_entityID = entityID;
            EntityManager.GetInstance().AddEntity(this);
        }

        public string Name 
        { 
            get { return m_name; }
            set { m_name = value; } 
        }

        public uint GetEntityID() { return m_entityID; }

        /// <summary>
        /// Unlike TransferComponent, this leaves the component's m_entity as it is, so the
        /// component keeps whatever entity its constructor was given.
        /// </summary>
        public void AddComponent(Component component)
        {
            m_components.Add(component);
        }

        public void TransferComponent(Component component)
        {
            m_components.Add(component);
            component.m_entity = this;
        }

        public T GetComponent<T>() 
            where T : Component
        {
            foreach (var component in m_components)
            {
                // The 'is' test also matches subclasses, so when several components match, the one
                // added first is returned.
                if (component is T)
                {
                    return (T)component;
                }
            }
            return null;
        }

        public ReadOnlyCollection<Component> GetComponents()
        {
            return m_components.AsReadOnly();
        }

        public bool IsDirty()
        {
            return m_dirty;
        }

        public void SetDirty(bool dirty)
        {
            m_dirty = dirty;
        }

        public virtual void Update(int updateCount, float deltaTime)
        {
            // Count is read on every pass, so a component added during the loop is updated in the
            // same pass. A foreach would throw an InvalidOperationException instead.
            for (int i = 0; i < m_components.Count; ++i)
            {
                m_components[i].MultiUpdate(updateCount, deltaTime);
            }
        }

        public virtual object GetPersistentData()
        {
            return null;
        }

        // Helper methods
        public void Log(string text)
        {
            Debug.Log("[" + m_name + ", " + m_entityID + "]: " + text);
        }

        public void LogWarning(string text)
        {
            Debug.LogWarning("[" + m_name + ", " + m_entityID + "]: " + text);
        }

        public void LogError(string text)
        {
            Debug.LogError("[" + m_name + ", " + m_entityID + "]: " + text);
        }

        public Component[] DEBUG_Components { get { return m_components.ToArray();} }
    }
}
