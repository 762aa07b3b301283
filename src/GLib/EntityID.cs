/*
 * Numeric entity IDs are handled in three ways here: a bit-packed encoding, a decimal encoding
 * that the EntityManager uses when it issues IDs, and a serializable struct that refers to an
 * entity by ID alone. The struct looks the ID up in the EntityManager on each access and holds no
 * reference to the entity itself. ID 0 stands for no entity, and the IDs the EntityManager issues
 * start at 1000000001, so they never equal it. Equality and hashing use only the ID, so two
 * pointers to the same ID are equal whether or not that entity still exists.
 */
using UnityEngine;

namespace GLib
{
	public class EntityID
	{
		public EntityID()
		{
		}

        public static uint CreateEntityID(uint type, uint instance)
        {
            // The value of type must not exceed 255 (8 bits)!
            // The value of instance must not exceed 16777215 (24 bits)!

            uint typeShifted = type << 24;

            // Example: type 3 and instance 5 give 0x03000005. An instance of 0x01000000 or more
            // would spill into the type bits, and any type bits above the lowest 8 are shifted
            // out.
            return (typeShifted | instance);
        }

        public static uint GetType(uint entityID)
        {
            // Masking before the shift keeps the result in 0..255; for 0x03000005 this returns 3.
            return (entityID & 0xFF000000) >> 24;
        }

        public static uint GetInstance(uint entityID)
        {
            return (entityID & 0x00FFFFFF);
        }
	}

    public class EntityIDHumanReadable
    {
        public EntityIDHumanReadable()
        {
        }

        public static uint CreateEntityID(uint type, uint instance)
        {
            // Example: type 3 and instance 5 give 1003000005. An instance of 1000000 or more
            // carries into the type digits.
            return 1000000000 + type * 1000000 + instance;
        }

        public static uint GetType(uint entityID)
        {
            // For 1003000005: 3000005 / 1000000 = 3. An ID below 1000000000 wraps around in the
            // unsigned subtraction and gives a very large type.
            return (entityID - 1000000000) / 1000000;
        }

        public static uint GetInstance(uint entityID)
        {
            // For 1003000005 the remainder after removing the offset is 5.
            return (entityID - 1000000000) % 1000000;
        }
    }

    /// <summary>
    /// This struct attempts to provide a safety net when managing
    /// references between entities.
    /// 
    /// Call pointer.SetPointer(entity) to register a new value
    /// Call pointer.GetEntity() to get a safe retrieval of the entity
    /// Call pointer.CheckEntity() to test whether the entity ID points to a valid entity
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public struct EntityIDPointer<T> : System.Xml.Serialization.IXmlSerializable  where T : Entity
    {
        public uint m_entityID;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EntityIDPointer(Entity entity)
        {
            m_entityID = entity == null ? 0 : entity.GetEntityID();
        }

        /// <summary>
        /// Uses 'as', so a missing entity, or one of a type other than T, gives null without a
        /// warning, unlike GetEntity.
        /// </summary>
        public T DEBUG_Entity { get { return EntityManager.GetInstance().GetEntity(m_entityID) as T; } }

        /// <summary>
        /// Retrieves the entity
        /// </summary>
        /// <returns>null or the entity</returns>
        public T GetEntity()
        {
            if (m_entityID == 0)
            {
                return null;
            }

            // The cast throws InvalidCastException if the ID belongs to a registered entity that
            // is not a T.
            T entity = (T)EntityManager.GetInstance().GetEntity(m_entityID);

            if (entity == null)
            {
                Debug.LogWarning("Broken pointer to entity ID " + m_entityID);
            }

            return entity;
        }

        /// <summary>
        /// Checks whether the entity is valid
        /// </summary>
        /// <returns>true/false</returns>
        public bool CheckEntity()
        {
            if (m_entityID == 0)
            {
                // An empty pointer counts as valid; only a non-zero ID with no registered entity
                // fails the check.
                return true;
            }

            T entity = (T)EntityManager.GetInstance().GetEntity(m_entityID);

            if (entity == null)
            {
                Debug.LogWarning("Broken pointer to entity ID " + m_entityID);
                return false;
            }
            else
            {
                return true;
            }
        }

        public static implicit operator EntityIDPointer<T>(T entity)
        {
            return new EntityIDPointer<T>(entity);
        }

        public static bool operator ==(EntityIDPointer<T> v1, EntityIDPointer<T> v2)
        {
            return v1.m_entityID == v2.m_entityID;
        }

        public static bool operator !=(EntityIDPointer<T> v1, EntityIDPointer<T> v2)
        {
            return !(v1.m_entityID == v2.m_entityID);
        }

        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o is EntityIDPointer<T>)
            {
                return (EntityIDPointer<T>)o == this;
            }
            else if ((o is Entity))
            {
                // Compares with the entity's current ID, so an Entity equals a pointer holding
                // that ID whether or not it is registered in the manager.
                return !(m_entityID != ((Entity)(o)).GetEntityID());
            }

            return false;
        }

        public override int GetHashCode()
        {
            return (int)m_entityID;
        }

        ////////////////////////////////
        // System.Xml.Serialization.IXmlSerializable stuff:

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("EntityIDPointer");
            writer.WriteAttributeString("Type", typeof(T).ToString());
            writer.WriteAttributeString("ID", m_entityID.ToString());
            writer.WriteEndElement();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            int depth = reader.Depth;
            // For <X><EntityIDPointer ID="1003000005"/></X>, depth is the depth of X, and
            // ReadToDescendant moves to the inner element. If no inner element is found,
            // m_entityID keeps its previous value. A non-numeric ID makes uint.Parse throw.
            if (reader.ReadToDescendant("EntityIDPointer"))
            {
                string id = reader.GetAttribute("ID");
                if (id != null)
                {
                    m_entityID = uint.Parse(id);
                }
            }
            // XmlSerializer reads on after this element, so its end tag is consumed here.
            while (reader.Depth > depth) reader.Read();
            reader.Read();
        }

        public override string ToString()
        {
            if (m_entityID == 0)
            {
                return "NULL";
            }

            T entity = (T)EntityManager.GetInstance().GetEntity(m_entityID);

            if (entity == null)
            {
                return "Broken pointer to entity ID " + m_entityID;
            }
            else
            {
                return entity.GetType().Name + " " + m_entityID + " " + entity.Name;
            }
        }
    }
}
