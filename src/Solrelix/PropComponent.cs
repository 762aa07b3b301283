/*
 * Attaches one persisted string to an entity; the component does no per-frame work, and
 * GetPersistentData returns the very state object it holds.
 */
using System.Xml.Serialization;
using GLib;
using UnityEngine;

namespace Solrelix {
    public class PropComponentPersistentData {
        public string m_prop;
    }
    public class PropComponent : GLib.Component {
        public PropComponentPersistentData m_state;

        public PropComponent(Entity parent) : base(parent) {
            m_state = new PropComponentPersistentData();
        }

        /// <summary>
        /// Adopts the given object directly, so later changes through m_state also show up in the
        /// caller's object.
        /// </summary>
        public PropComponent(Entity parent, PropComponentPersistentData propComponentPersistentData) : base(parent) {
            m_state = propComponentPersistentData;
        }

        public override object GetPersistentData() {
            return m_state;
        }

        public override void Update(float deltaTime) { }
    }
}
