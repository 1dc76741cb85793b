// Stand-in for the engine's legacy Input class and KeyCode enum (UnityEngine), written from the calls the project makes.
using System;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    /// <summary>Reads the stand-in devices: keys come from Keyboard.current (so Keyboard.Press
    /// shows here too); the mouse stays at rest at (0, 0) with no button down unless a test
    /// moves it. Stand-in extras for tests: SetMousePosition, PressMouseButton,
    /// ReleaseMouseButton. Keyboard.AdvanceFrame ends the mouse-button edges of the frame.</summary>
    public static class Input
    {
        private static readonly bool[] buttonHeld = new bool[3];
        private static readonly bool[] buttonDown = new bool[3];
        private static readonly bool[] buttonUp = new bool[3];

        public static Vector3 mousePosition { get; private set; } = Vector3.zero;

        public static bool GetMouseButton(int button) => InRange(button) && buttonHeld[button];

        public static bool GetMouseButtonDown(int button) => InRange(button) && buttonDown[button];

        public static bool GetMouseButtonUp(int button) => InRange(button) && buttonUp[button];

        public static bool GetKey(KeyCode key) => IsMouse(key) ? GetMouseButton(key - KeyCode.Mouse0) : Control(key)?.isPressed ?? false;

        public static bool GetKeyDown(KeyCode key) => IsMouse(key) ? GetMouseButtonDown(key - KeyCode.Mouse0) : Control(key)?.wasPressedThisFrame ?? false;

        public static bool GetKeyUp(KeyCode key) => IsMouse(key) ? GetMouseButtonUp(key - KeyCode.Mouse0) : Control(key)?.wasReleasedThisFrame ?? false;

        /// <summary>Stand-in extra: moves the mouse to a screen position.</summary>
        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        /// <summary>Stand-in extra: holds a mouse button (0 left, 1 right, 2 middle) down.</summary>
        public static void PressMouseButton(int button)
        {
            if (InRange(button) && !buttonHeld[button])
            {
                buttonHeld[button] = true;
                buttonDown[button] = true;
            }
        }

        /// <summary>Stand-in extra: lets a mouse button go.</summary>
        public static void ReleaseMouseButton(int button)
        {
            if (InRange(button) && buttonHeld[button])
            {
                buttonHeld[button] = false;
                buttonUp[button] = true;
            }
        }

        internal static void AdvanceFrame()
        {
            Array.Clear(buttonDown, 0, buttonDown.Length);
            Array.Clear(buttonUp, 0, buttonUp.Length);
        }

        private static bool InRange(int button) => button >= 0 && button < buttonHeld.Length;

        private static bool IsMouse(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2;

        private static KeyControl Control(KeyCode code)
        {
            switch (code)
            {
                case KeyCode.Return: return Keyboard.current[Key.Enter];
                case KeyCode.KeypadEnter: return Keyboard.current[Key.NumpadEnter];
                case KeyCode.LeftControl: return Keyboard.current[Key.LeftCtrl];
                case KeyCode.RightControl: return Keyboard.current[Key.RightCtrl];
            }
            string name = code.ToString();
            if (name.StartsWith("Alpha"))
            {
                name = "Digit" + name.Substring(5);
            }
            return Enum.TryParse(name, out Key key) && key != Key.None ? Keyboard.current[key] : null;
        }
    }
}
