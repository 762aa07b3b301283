// Part of the stand-in for the Unity engine: Object (identity, destroy, instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal readonly int m_id = ++s_nextId;
        internal bool m_destroyed;
        string m_name = "";
        public virtual string name { get => m_name; set => m_name = value; }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.m_destroyed, bn = b is null || b.m_destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object x ? this == x : o is null && m_destroyed;
        public override int GetHashCode() => m_id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object o) { if (!(o is null)) Engine.s_destroyQueue.Add(o); }
        public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);
        /// <summary>
        /// A child object marks its root here without a warning, where Unity only accepts root
        /// objects and warns for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_keep = true;
        }

        public static Object Instantiate(Object original) => Clone(original, null, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation);

        static Object Clone(Object original, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // Objects that are neither a GameObject nor a component get a shallow member copy, so
            // reference fields stay shared with the original. Unity instead copies their
            // serialized data.
            if (srcGo == null)
            {
                var copy = (Object)original.MemberwiseCloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            Engine.s_defer++;
            try
            {
                var root = CopyTree(srcGo, map, pairs);
                root.name = srcGo.name + "(Clone)";
                foreach (var (s, d) in pairs) CopyFields(s, d, map, 0);
                var t = root.transform;
                if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
                return (Object)map[original];
            }
            finally { Engine.s_defer--; Engine.Flush(); }
        }

        object MemberwiseCloneObject()
        {
            var c = (Object)MemberwiseClone();
            typeof(Object).GetField(nameof(m_id), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, ++s_nextId);
            return c;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            map[src] = go;
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag; go.layer = src.layer;
            go.transform.CopyFrom(src.transform);
            map[src.transform] = go.transform;
            foreach (var c in src.m_components.ToArray())
            {
                if (c is Transform || c.m_destroyed) continue;
                var d = go.AddComponent(c.GetType());
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var child in src.transform.m_children.ToArray())
                CopyTree(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
            return go;
        }

        static readonly Assembly s_engineAsm = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] CopiedFields(Type t)
        {
            lock (s_fieldCache)
            {
                if (s_fieldCache.TryGetValue(t, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(Component) && b != typeof(MonoBehaviour); b = b.BaseType)
                    foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                        if (b.Assembly != s_engineAsm && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType))) continue;
                        list.Add(f);
                    }
                return s_fieldCache[t] = list.ToArray();
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // A struct from outside the core library counts as serializable here even without
            // [Serializable], which Unity requires for custom structs.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == s_engineAsm
                || ((t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly)
                || (t.IsValueType && t.Assembly != typeof(object).Assembly);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in CopiedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v is Delegate || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (depth > 8) return v;
            var t = v.GetType();
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (t.IsValueType && t.Assembly == s_engineAsm) return v;
            if (t.Assembly == typeof(object).Assembly || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null && !t.IsValueType) return v;
            var n = Activator.CreateInstance(t, true);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}
