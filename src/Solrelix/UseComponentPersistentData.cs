/*
 * Holds the XML-serializable saved state of a use action: its state and mode, the object in use
 * and the one reserved, and the animation and use timings.
 */
using GLib;
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class UseComponentPersistentData
    {
        public UseComponentState m_useComponentState;
        public UseComponentMode m_mode;

        public EntityIDPointer<TileObject> m_object;
        public EntityIDPointer<TileObject> m_reservedObject;

        public int m_currentAnimationIndex;
        public float m_currentAnimationTime;
        public float m_useTime;
    }
}
