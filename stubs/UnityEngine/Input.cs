/*
 * Stand-in for Unity's key codes and the Input System's keyboard and mouse: the host presses a
 * key for one frame, and the controls report it as pressed this frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public enum Key
    {
        None = 0, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter,
        F1 = 94, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class Keyboard
    {
        static readonly HashSet<Key> PressedNow = new HashSet<Key>();
        static readonly HashSet<Key> Queued = new HashSet<Key>();
        readonly Dictionary<Key, KeyControl> _keys;

        public static Keyboard current { get; } = new Keyboard();

        Keyboard()
        {
            _keys = Enum.GetValues(typeof(Key)).Cast<Key>().Where(k => k != Key.None)
                .ToDictionary(k => k, k => new KeyControl(k.ToString().ToLowerInvariant(), () => PressedNow.Contains(k)));
        }

        public KeyControl this[Key key] => _keys.TryGetValue(key, out var c) ? c : new KeyControl("none", () => false);
        public KeyControl escapeKey => this[Key.Escape];
        public IEnumerable<KeyControl> allKeys => _keys.Values;

        /// <summary>Host side: the key counts as pressed during the next frame. Names are Key
        /// names or KeyCode names (Return is the Enter key); the GUI also gets a key-down event.
        /// Returns false for an unknown name.</summary>
        public static bool Press(string name)
        {
            bool isCode = Enum.TryParse(name, true, out KeyCode code) && !int.TryParse(name, out _);
            if (string.Equals(name, "Return", StringComparison.OrdinalIgnoreCase)) name = "Enter";
            bool isKey = Enum.TryParse(name, true, out Key key) && !int.TryParse(name, out _);
            if (!isKey && !isCode) return false;
            if (isKey) Queued.Add(key);
            if (isCode) GUIRecorder.KeyDown(code, code >= KeyCode.A && code <= KeyCode.Z ? (char)code : '\0');
            return true;
        }

        internal static void BeginFrame() { PressedNow.Clear(); PressedNow.UnionWith(Queued); Queued.Clear(); }
        internal static void EndFrame() => PressedNow.Clear();
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl backButton { get; } = new ButtonControl("backButton", () => false);
        public ButtonControl forwardButton { get; } = new ButtonControl("forwardButton", () => false);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        readonly Func<bool> _pressed;
        public string name { get; }
        public ButtonControl(string name, Func<bool> pressed) { this.name = name; _pressed = pressed; }
        public bool wasPressedThisFrame => _pressed();
        public bool isPressed => _pressed();
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(string name, Func<bool> pressed) : base(name, pressed) { }
    }
}
