// Part of the stand-in for the Unity engine: Random, SystemInfo, 2D physics and Analytics.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random();
        /// <summary>
        /// The seed feeds System.Random, so a seed gives a different sequence of numbers than in
        /// Unity.
        /// </summary>
        public static void InitState(int seed) => s_rng = new System.Random(seed);
        public static int Range(int min, int max) => min < max ? s_rng.Next(min, max) : max < min ? s_rng.Next(max + 1, min + 1) : min;
        public static float Range(float min, float max) => min + (max - min) * (float)(s_rng.Next(0, (1 << 24) + 1) / (double)(1 << 24));
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.VersionString;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType
        {
            get
            {
                try { foreach (var l in File.ReadLines("/proc/cpuinfo")) if (l.StartsWith("model name")) return l.Substring(l.IndexOf(':') + 1).Trim(); }
                catch (IOException) { } catch (UnauthorizedAccessException) { }
                return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
            }
        }
        public static int systemMemorySize
        {
            get
            {
                try
                {
                    foreach (var l in File.ReadLines("/proc/meminfo"))
                        if (l.StartsWith("MemTotal:")) return (int)(long.Parse(l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024);
                }
                catch (IOException) { } catch (UnauthorizedAccessException) { }
                return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
            }
        }
        /// <summary>
        /// Unlike Unity, which reports the real device, this stub returns a fixed size and name.
        /// </summary>
        public static int graphicsMemorySize => 2048;
        public static string graphicsDeviceName => "Stand-in Graphics Device";
    }

    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> s_all = new List<Collider2D>();
        internal override void OnAttached() => s_all.Add(this);
        internal virtual Bounds WorldBounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        /// <summary>
        /// The box is axis-aligned and ignores the transform's rotation, where a Unity box collider
        /// turns with its object. Layer masks play no part in the raycast either.
        /// </summary>
        internal override Bounds WorldBounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        // Tests the ray (or, with no direction, the point) against the boxes of active 2D colliders; the nearest hit wins.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            Collider2D.s_all.RemoveAll(c => c.m_destroyed);
            var d = direction.normalized;
            foreach (var c in Collider2D.s_all)
            {
                if (!c.isActiveAndEnabled) continue;
                var b = c.WorldBounds;
                float t0 = 0, t1 = d == Vector2.zero ? 0 : distance;
                for (int i = 0; i < 2 && t0 <= t1; i++)
                {
                    float o = origin[i], v = d[i], lo = b.min[i], hi = b.max[i];
                    if (Math.Abs(v) < 1e-9f) { if (o < lo || o > hi) t0 = float.PositiveInfinity; continue; }
                    float a = (lo - o) / v, e = (hi - o) / v;
                    t0 = Math.Max(t0, Math.Min(a, e)); t1 = Math.Min(t1, Math.Max(a, e));
                }
                if (t0 <= t1 && t0 < best.distance) best = new RaycastHit2D { collider = c, distance = t0 };
            }
            return best.collider == null ? default : best;
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        /// <summary>
        /// Only the event name is printed; nothing is sent, and the result is always Ok, unlike
        /// Unity.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Console.Out.WriteLine("Analytics: " + customEventName);
            return AnalyticsResult.Ok;
        }
    }
}
