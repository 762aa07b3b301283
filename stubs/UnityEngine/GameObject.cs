// Part of the stand-in for the Unity engine: GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true, m_keep, m_prefab;
        internal Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_go = this;
            m_components.Add(m_transform);
            Engine.s_objects.Add(this);
        }

        public Transform transform => m_transform;
        /// <summary>
        /// Accepts any string, unlike Unity, which throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Accepts any int, unlike Unity, which logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_activeSelf;
        internal bool ActiveChain => m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.m_go.ActiveChain);
        public bool activeInHierarchy => !m_destroyed && !m_prefab && ActiveChain;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(m_transform is RectTransform))
            {
                var rt = new RectTransform();
                rt.CopyFrom(m_transform);
                rt.m_go = this;
                var p = m_transform.m_parent; int i = p?.m_children.IndexOf(m_transform) ?? -1;
                if (p != null) { p.m_children[i] = rt; rt.m_parent = p; }
                foreach (var c in m_transform.m_children) { c.m_parent = rt; rt.m_children.Add(c); }
                m_components[0] = rt; m_transform.m_destroyed = true; rt.localPosition = m_transform.localPosition; m_transform = rt;
                return rt;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return m_transform;
            if ((type == typeof(Canvas) || type.Namespace == "UnityEngine.UI") && !(m_transform is RectTransform)) AddComponent(typeof(RectTransform));
            var comp = (Component)Activator.CreateInstance(type, true);
            comp.m_go = this;
            m_components.Add(comp);
            comp.OnAttached();
            if (comp is MonoBehaviour mb) { Engine.s_behaviours.Add(mb); mb.Refresh(); }
            return comp;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components) if (c is T t && !c.m_destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() { var l = new List<T>(); Collect(l, false, true, false); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>(); Collect(l, includeInactive, true, true, true);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, includeInactive, true, true); return l.ToArray(); }
        public T GetComponentInParent<T>()
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (t.m_go.ActiveChain) { var c = t.m_go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        // The object asked is always searched; its children only while they are themselves active, unless includeInactive
        // (as in the engine, an inactive parent above the object asked hides none of them).
        void Collect<T>(List<T> into, bool includeInactive, bool self, bool children, bool firstOnly = false, bool root = true)
        {
            if (!includeInactive && !m_activeSelf && !root) return;
            if (self) foreach (var c in m_components) if (c is T t && !c.m_destroyed) { into.Add(t); if (firstOnly) return; }
            if (children) foreach (var ch in m_transform.m_children)
                {
                    ch.m_go.Collect(into, includeInactive, true, true, firstOnly, false);
                    if (firstOnly && into.Count > 0) return;
                }
        }
    }
}
