// Stand-in for BepInEx's UnityInput (keyboard and mouse input seen by plug-ins),
// written for this project; not the real loader.
using UnityEngine;

namespace BepInEx
{
    /// <summary>The input a plug-in reads.</summary>
    public interface IInputSystem
    {
        bool GetKey(KeyCode key);
        bool GetKeyDown(KeyCode key);
        bool GetKeyUp(KeyCode key);
        bool GetMouseButton(int button);
        bool GetMouseButtonDown(int button);
        bool GetMouseButtonUp(int button);
        Vector3 mousePosition { get; }
        Vector2 mouseScrollDelta { get; }
    }

    public static class UnityInput
    {
        private static IInputSystem _current;

        /// <summary>The input in use: UnityEngine.Input unless a test sets its own (null puts it back).</summary>
        public static IInputSystem Current
        {
            get => _current ??= new LegacyInput();
            set => _current = value;
        }

        // Reads UnityEngine.Input.
        private sealed class LegacyInput : IInputSystem
        {
            public bool GetKey(KeyCode key) => Input.GetKey(key);
            public bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);
            public bool GetKeyUp(KeyCode key) => Input.GetKeyUp(key);
            public bool GetMouseButton(int button) => Input.GetMouseButton(button);
            public bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
            public bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
            public Vector3 mousePosition => Input.mousePosition;
            public Vector2 mouseScrollDelta => Input.mouseScrollDelta;
        }
    }
}
