// Stand-in for the Unity engine (UnityEngine): Input with keys, virtual buttons, axes and the mouse's motion, fed by EngineHost.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Tracks keys per Step: NextFrame swaps the two sets, rebuilds current from the held keys and
    /// this Step's taps, then takes the queued mouse motion, so GetKeyDown and anyKeyDown compare
    /// current with previous; Clear resets all of it.
    /// </summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), taps = new HashSet<KeyCode>();
        static HashSet<KeyCode> current = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        // The mouse's motion for the next Step, and in the current one.
        internal static Vector2 nextMouse;
        static Vector2 mouse;

        /// <summary>
        /// A fixed table of four buttons, where Unity reads its buttons from the Input Manager
        /// settings; any other name throws.
        /// </summary>
        static readonly Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode>
        {
            ["Pause"] = KeyCode.Tab, ["Jump"] = KeyCode.Space, ["Run"] = KeyCode.LeftControl, ["Launch"] = KeyCode.LeftShift,
        };

        // At the start of each Step: the held keys plus this Step's taps are down.
        internal static void NextFrame()
        {
            (previous, current) = (current, previous);
            current.Clear();
            current.UnionWith(held);
            current.UnionWith(taps);
            taps.Clear();
            mouse = nextMouse;
            nextMouse = Vector2.zero;
        }

        internal static void Clear()
        {
            held.Clear();
            taps.Clear();
            current.Clear();
            previous.Clear();
            mouse = nextMouse = Vector2.zero;
        }

        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode k in current)
                    if (!previous.Contains(k)) return true;
                return false;
            }
        }

        public static bool GetKey(KeyCode key) => current.Contains(key);
        public static bool GetKeyDown(KeyCode key) => current.Contains(key) && !previous.Contains(key);

        public static bool GetButton(string buttonName) => GetKey(Button(buttonName));
        public static bool GetButtonDown(string buttonName) => GetKeyDown(Button(buttonName));

        // Keyboard axes without smoothing: -1, 0 or 1. The mouse axes: its motion in this frame.
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return (GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.S) ? 1f : 0f);
                case "Mouse X": return mouse.x;
                case "Mouse Y": return mouse.y;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        static KeyCode Button(string name) =>
            buttons.TryGetValue(name, out KeyCode key) ? key : throw new ArgumentException("Input Button " + name + " is not setup.");
    }

    // Unity's names and values.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }
}
