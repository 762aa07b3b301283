// Part of the stand-in for the Unity engine: Rect, Bounds, Debug, Time, attributes and small enums.
using System;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => Math.Min(x, x + width);
        public float xMax => Math.Max(x, x + width);
        public float yMin => Math.Min(y, y + height);
        public float yMax => Math.Max(y, y + height);
        public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get => extents * 2; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public void Encapsulate(Vector3 p)
        {
            var lo = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
            var hi = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            center = (lo + hi) * 0.5f; extents = (hi - lo) * 0.5f;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        /// <summary>
        /// The context object is ignored in this stub. In the Unity editor it marks which object
        /// the message belongs to.
        /// </summary>
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    public static class Time
    {
        public const float Step = 1f / 30f;
        public static float timeScale { get; set; } = 1;
        /// <summary>
        /// Each frame here lasts a fixed 1/30 second times timeScale, where Unity measures the real
        /// time between frames.
        /// </summary>
        public static float deltaTime => Step * timeScale;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        internal static void Advance() { time += deltaTime; unscaledTime += Step; frameCount++; }
        internal static void Reset() { time = unscaledTime = 0; frameCount = 0; timeScale = 1; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    [Flags] public enum HideFlags { HideAndDontSave = 61 }

    /// <summary>
    /// The numeric values of these keys are not Unity's, so casts to int or stored key numbers
    /// differ from the engine.
    /// </summary>
    public enum KeyCode
    {
        Return, Escape, Space, Delete, PageUp, PageDown,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        Alpha1, Alpha2, Alpha3,
        A, D, R, S, U, W,
        Keypad1, Keypad3, Keypad5, Keypad7, Keypad9, KeypadEnter,
        F5, F6, F7, F8,
        LeftControl, RightControl, Mouse0, Mouse1, Mouse2
    }
}
