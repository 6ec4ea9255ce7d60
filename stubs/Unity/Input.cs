// Stand-in for the Unity engine's keyboard and mouse input: KeyCode and a host-fed Input state.
// Not the engine: the host program presses, holds and releases keys and moves the mouse.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2
    }

    // The input of the current frame. The host changes it between frames: a key pressed this
    // frame is down (GetKeyDown) for that frame only and held (GetKey) until released.
    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> _downFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> _upFrame = new Dictionary<KeyCode, int>();

        public static Vector3 mousePosition { get; set; }
        private static Vector2 _scroll;
        public static Vector2 mouseScrollDelta => _scrollFrame == Time.frameCount ? _scroll : Vector2.zero;
        private static int _scrollFrame = -1;

        // The frame the press shows in: the next one the host runs.
        private static int Next => Time.frameCount + 1;

        public static void Press(KeyCode k) { _held.Add(k); _downFrame[k] = Next; }
        public static void Release(KeyCode k) { if (_held.Remove(k)) _upFrame[k] = Next; }
        public static void Scroll(float y) { _scroll = new Vector2(0, y); _scrollFrame = Next; }
        public static void ReleaseAll() { foreach (var k in new List<KeyCode>(_held)) Release(k); }

        public static bool GetKey(KeyCode k) => _held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => _downFrame.TryGetValue(k, out int f) && f == Time.frameCount;
        public static bool GetKeyUp(KeyCode k) => _upFrame.TryGetValue(k, out int f) && f == Time.frameCount;
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
        public static bool anyKeyDown { get { foreach (var k in _held) if (GetKeyDown(k)) return true; return false; } }
    }
}
