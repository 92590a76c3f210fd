// Stand-in for the Unity engine: input, set by the host before each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A, D, S, W, Z, LeftArrow, RightArrow, UpArrow, DownArrow
    }

    public enum TouchPhase
    {
        Began, Moved, Stationary, Ended, Canceled
    }

    public struct Touch
    {
        public Vector2 position;
        public int fingerId;
        public TouchPhase phase;
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();
        static bool[] buttons = new bool[3];
        static bool[] released = new bool[3];

        public static Vector3 mousePosition { get; set; }

        // The host's part: a key or mouse button held from now on, or let go.
        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld && held.Add(key)) down.Add(key);
            if (!isHeld) held.Remove(key);
        }

        public static void SetMouseButton(int button, bool isHeld)
        {
            if (buttons[button] && !isHeld) released[button] = true;
            buttons[button] = isHeld;
        }

        internal static void EndFrame()
        {
            down.Clear();
            released = new bool[3];
        }

        internal static void Clear()
        {
            held.Clear();
            EndFrame();
            buttons = new bool[3];
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonUp(int button) { return released[button]; }

        // No touch screen here.
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { return default(Touch); }

        /// <summary>
        /// Unity's default axes ramp toward their target; here the value jumps straight to -1, 0 or
        /// 1. An unknown axis name gives 0, where Unity throws.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            if (axisName == "Horizontal") return Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
            if (axisName == "Vertical") return Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
            return 0;
        }

        static float Axis(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2)
        {
            return (GetKey(plus) || GetKey(plus2) ? 1 : 0) - (GetKey(minus) || GetKey(minus2) ? 1 : 0);
        }
    }
}
