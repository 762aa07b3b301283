// Part of the stand-in for the Unity engine: Input, fed by the start through the Simulate* calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_nextDown = new HashSet<KeyCode>(), s_nextUp = new HashSet<KeyCode>();
        static float s_scroll, s_nextScroll;

        public static Vector3 mousePosition { get; private set; }

        public static void SimulateKeyDown(KeyCode key) { s_nextDown.Add(key); s_held.Add(key); }
        public static void SimulateKeyUp(KeyCode key) { s_nextUp.Add(key); s_held.Remove(key); }
        public static void SimulateMousePosition(Vector3 position) => mousePosition = position;
        public static void SimulateMouseButton(int button, bool down)
        {
            if (down) SimulateKeyDown(KeyCode.Mouse0 + button); else SimulateKeyUp(KeyCode.Mouse0 + button);
        }
        public static void SimulateScroll(float amount) => s_nextScroll += amount;

        public static bool GetKey(KeyCode key) => s_held.Contains(key) || s_down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// Unlike Unity, these axes are not smoothed: the arrow and WASD keys give -1, 0 or 1 at
        /// once. An axis name that is not set up gives 0 here, where Unity throws an
        /// ArgumentException.
        /// </summary>
        public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? s_scroll
            : axis == "Horizontal" ? Keys(KeyCode.RightArrow, KeyCode.D) - Keys(KeyCode.LeftArrow, KeyCode.A)
            : axis == "Vertical" ? Keys(KeyCode.UpArrow, KeyCode.W) - Keys(KeyCode.DownArrow, KeyCode.S) : 0;
        static float Keys(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1 : 0;

        internal static void BeginFrame()
        {
            s_down.Clear(); s_down.UnionWith(s_nextDown); s_nextDown.Clear();
            s_up.Clear(); s_up.UnionWith(s_nextUp); s_nextUp.Clear();
            s_scroll = s_nextScroll; s_nextScroll = 0;
        }
        internal static void EndFrame() { s_down.Clear(); s_up.Clear(); s_scroll = 0; }
        internal static void Reset()
        {
            s_held.Clear(); s_down.Clear(); s_up.Clear(); s_nextDown.Clear(); s_nextUp.Clear();
            s_scroll = s_nextScroll = 0; mousePosition = Vector3.zero;
        }
    }
}
