// Stand-in for the Unity engine (host program): Input — no touches, no mouse buttons; keys only when a test queues them (Input.QueueKeyPress).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
        PageUp = 280, PageDown = 281, F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290,
        F10 = 291, F11 = 292, F12 = 293, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307,
        LeftAlt = 308, LeftCommand = 310, RightCommand = 309, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public partial class Input
    {
        // key → frame in which it goes down (released the frame after)
        static readonly Dictionary<KeyCode, int> s_keys = new Dictionary<KeyCode, int>();

        internal static void Reset() { s_keys.Clear(); }

        /// <summary>
        /// For tests: the key goes down in the next frame (GetKeyDown/GetKey true) and up in the frame
        /// after (GetKeyUp true) — e.g. KeyCode.Escape for Android's back key.
        /// </summary>
        public static void QueueKeyPress(KeyCode key) { s_keys[key] = Time.frameCount + 1; }

        static bool KeyState(KeyCode key, int offset)
        {
            return s_keys.TryGetValue(key, out var f) && Time.frameCount == f + offset;
        }

        public static bool GetKey(KeyCode key) { return KeyState(key, 0); }
        public static bool GetKeyDown(KeyCode key) { return KeyState(key, 0); }
        public static bool GetKeyUp(KeyCode key) { return KeyState(key, 1); }
        /// <summary>
        /// Any name gives false here, as GetAxis gives 0. Unity throws ArgumentException for a
        /// button or axis that is not set up.
        /// </summary>
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static void ResetInputAxes() { s_keys.Clear(); }

        /// <summary>
        /// Always false, even in the frame a queued key is down. Unity reports true while any key
        /// is held.
        /// </summary>
        public static bool anyKey { get { return false; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static bool mousePresent { get { return false; } }
        public static bool touchSupported { get { return true; } }
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Portrait; } }
        public static Vector3 acceleration { get { return new Vector3(0, -1, 0); } }
    }
}
