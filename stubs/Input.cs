// Stand-in for the Unity engine (the host is not rebuilt): keyboard/mouse input and the cursor.
// PressKey/ReleaseKey/PressMouseButton/ReleaseMouseButton are the stand-in's own controls (not
// Unity API) for a caller acting as the keyboard and mouse.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, UpArrow, DownArrow, LeftArrow, RightArrow, Plus, Minus, KeypadPlus, KeypadMinus,
        Keypad2, Keypad3, Keypad4, Keypad6, Keypad8, Keypad9, F6, F8
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<int> s_buttons = new HashSet<int>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => s_held.Contains(key);

        // True only during the first frame step after the key was pressed.
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

        public static bool GetMouseButton(int button) => s_buttons.Contains(button);

        public static void PressKey(KeyCode key)
        {
            if (s_held.Add(key)) s_down.Add(key);
        }

        public static void ReleaseKey(KeyCode key) => s_held.Remove(key);

        public static void PressMouseButton(int button) => s_buttons.Add(button);

        public static void ReleaseMouseButton(int button) => s_buttons.Remove(button);

        internal static void EndFrame() => s_down.Clear();

        internal static void Clear()
        {
            s_held.Clear();
            s_down.Clear();
            s_buttons.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
