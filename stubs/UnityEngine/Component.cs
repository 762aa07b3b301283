// Part of the stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_go;
        public GameObject gameObject => m_go;
        public Transform transform => m_go?.m_transform;
        public override string name { get => m_go?.name; set { if (m_go != null) m_go.name = value; } }
        public string tag { get => m_go.tag; set => m_go.tag = value; }
        internal virtual void OnAttached() { }

        public T GetComponent<T>() => m_go.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_go.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>(false);
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set { if (m_enabled == value) return; m_enabled = value; (this as MonoBehaviour)?.Refresh(); }
        }
        public bool isActiveAndEnabled => m_enabled && m_go != null && m_go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_onEnabled, m_started;
        internal List<Coroutine> m_routines;

        // Runs Awake / OnEnable / OnDisable as the object's state now asks for.
        internal void Refresh()
        {
            if (m_destroyed || m_go == null) return;
            if (Engine.s_defer > 0) { Engine.s_pending.Add(this); return; }
            bool live = m_go.activeInHierarchy;
            if (live && !m_awoken) { m_awoken = true; Engine.Send(this, "Awake"); if (m_destroyed) return; live = m_go.activeInHierarchy; }
            if (!live && m_routines != null) StopAllCoroutines();
            bool want = live && m_enabled && m_awoken;
            if (want != m_onEnabled) { m_onEnabled = want; Engine.Send(this, want ? "OnEnable" : "OnDisable"); }
        }

        /// <summary>
        /// Starts even when the object is inactive, unlike Unity, which logs an error and starts
        /// nothing; here the first step still runs before Ready ends the coroutine.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            (m_routines ??= new List<Coroutine>()).Add(c);
            Engine.s_routines.Add(c);
            c.Step();
            return c;
        }
        public void StopAllCoroutines()
        {
            if (m_routines == null) return;
            foreach (var c in m_routines) c.m_done = true;
            m_routines = null;
        }
    }
}
