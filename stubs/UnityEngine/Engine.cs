// Part of the stand-in for the Unity engine: the player loop, scenes, destroys, prefabs and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_pending = new List<MonoBehaviour>();
        internal static readonly List<Object> s_destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> s_routines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        internal static int s_defer, s_frame;
        internal static bool s_inFrame;
        internal static string s_pendingScene, s_activeScene = "";

        public static void RegisterScene(string name, Action build) => s_scenes[name] = build;

        public static IEnumerable<GameObject> RootObjects
        {
            get
            {
                s_objects.RemoveAll(g => g.m_destroyed);
                foreach (var g in s_objects.ToArray()) if (g.m_transform.m_parent == null && !g.m_prefab && !g.m_destroyed) yield return g;
            }
        }

        public static void MakePrefab(GameObject go) => MarkPrefab(go, true);
        // Builds a prefab with its messages held back, so its Awake never runs.
        public static GameObject MakePrefab(Func<GameObject> build)
        {
            s_defer++;
            GameObject go;
            try { go = build(); MarkPrefab(go, true); }
            finally { s_defer--; Flush(); }
            return go;
        }
        internal static void MarkPrefab(GameObject go, bool prefab)
        {
            go.m_prefab = prefab;
            foreach (var c in go.m_transform.m_children) MarkPrefab(c.m_go, prefab);
            if (s_defer == 0) RefreshTree(go);
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }
        public static void RunFrame()
        {
            s_inFrame = true;
            try
            {
                Input.BeginFrame();
                s_behaviours.RemoveAll(b => b.m_destroyed);
                var list = s_behaviours.ToArray();
                foreach (var b in list) if (b.m_onEnabled && !b.m_started && !b.m_destroyed) { b.m_started = true; Send(b, "Start"); }
                foreach (var b in list) if (b.m_onEnabled && b.m_started && !b.m_destroyed) Send(b, "Update");
                StepRoutines();
                foreach (var b in list) if (b.m_onEnabled && b.m_started && !b.m_destroyed) Send(b, "LateUpdate");
                EndOfFrame();
            }
            finally { s_inFrame = false; }
            s_frame++;
            Time.Advance();
            Input.EndFrame();
        }

        static void EndOfFrame()
        {
            while (s_destroyQueue.Count > 0)
            {
                var q = s_destroyQueue.ToArray(); s_destroyQueue.Clear();
                foreach (var o in q) DestroyNow(o);
                s_objects.RemoveAll(g => g.m_destroyed);
            }
            if (s_pendingScene != null) { var s = s_pendingScene; s_pendingScene = null; LoadSceneNow(s); }
        }

        static void StepRoutines()
        {
            s_routines.RemoveAll(c => c.m_done);
            foreach (var c in s_routines.ToArray()) if (!c.m_done && c.Ready()) c.Step();
        }

        internal static void LoadScene(string name)
        {
            if (s_inFrame) s_pendingScene = name; else LoadSceneNow(name);
        }
        static void LoadSceneNow(string name)
        {
            if (!s_scenes.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered."); return; }
            foreach (var g in RootObjects) if (!g.m_keep) DestroyNow(g);
            s_activeScene = name;
            s_defer++;
            try { build(); }
            finally { s_defer--; Flush(); }
        }

        public static void Reset()
        {
            foreach (var g in s_objects.ToArray()) if (g.m_transform.m_parent == null) DestroyNow(g);
            s_objects.Clear(); s_behaviours.Clear(); s_pending.Clear(); s_destroyQueue.Clear(); s_routines.Clear(); s_scenes.Clear();
            s_defer = 0; s_frame = 0; QuitRequested = false; s_pendingScene = null; s_activeScene = ""; s_inFrame = false;
            Time.Reset(); Input.Reset(); Resources.s_assets.Clear();
        }

        internal static void Flush()
        {
            if (s_defer > 0) return;
            while (s_pending.Count > 0)
            {
                var l = s_pending.ToArray(); s_pending.Clear();
                foreach (var b in l) b.Refresh();
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.m_components.ToArray()) (c as MonoBehaviour)?.Refresh();
            foreach (var t in go.m_transform.m_children.ToArray()) RefreshTree(t.m_go);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.m_destroyed) return;
            if (o is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go, all);
                foreach (var g in all) foreach (var c in g.m_components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_onEnabled) { mb.m_onEnabled = false; Send(mb, "OnDisable"); }
                foreach (var g in all) foreach (var c in g.m_components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) { mb.StopAllCoroutines(); Send(mb, "OnDestroy"); }
                go.m_transform.m_parent?.m_children.Remove(go.m_transform);
                go.m_transform.m_parent = null;
                foreach (var g in all) { g.m_destroyed = true; foreach (var c in g.m_components) c.m_destroyed = true; }
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_onEnabled) { mb.m_onEnabled = false; Send(mb, "OnDisable"); }
                    if (mb.m_awoken) { mb.StopAllCoroutines(); Send(mb, "OnDestroy"); }
                }
                c.m_destroyed = true;
                c.m_go?.m_components.Remove(c);
            }
            else o.m_destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var t in go.m_transform.m_children) Collect(t.m_go, into);
        }

        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        internal static void Send(MonoBehaviour b, string message)
        {
            var t = b.GetType();
            if (!s_methods.TryGetValue((t, message), out var m))
            {
                for (var k = t; m == null && k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                    m = k.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[(t, message)] = m;
            }
            if (m == null) return;
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        public static bool QuitRequested { get; private set; }
        internal static void Quit()
        {
            QuitRequested = true;
            foreach (var b in s_behaviours.ToArray()) if (!b.m_destroyed && b.m_awoken) Send(b, "OnApplicationQuit");
        }
    }

    public sealed class Coroutine
    {
        readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_wait;
        int m_yieldFrame;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }

        internal bool Ready()
        {
            if (m_owner.m_destroyed || !m_owner.m_go.activeInHierarchy) { m_done = true; return false; }
            switch (m_wait)
            {
                case Coroutine c: return c.m_done;
                case WWW w: return w.isDone;
                // Any other yielded value resumes on the next frame, where Unity would keep to the
                // instruction's own wait, such as seconds of game time.
                default: return Engine.s_frame > m_yieldFrame;
            }
        }

        internal void Step()
        {
            while (m_stack.Count > 0 && !m_done)
            {
                var top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); m_done = true; return; }
                if (!more) { m_stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested) { m_stack.Push(nested); continue; }
                m_wait = cur;
                m_yieldFrame = Engine.s_frame;
                return;
            }
            m_done = true;
        }
    }
}
