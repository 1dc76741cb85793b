// Stand-in for the Input System's Keyboard device (UnityEngine.InputSystem), written from the calls the project makes.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>The one keyboard; Keyboard.current is never null.
    /// Stand-in extras for tests and the host: Press(Key) and Release(Key) change a key's state
    /// (a pressed key stays isPressed until released; wasPressedThisFrame / wasReleasedThisFrame
    /// stay true until the next frame), and the static AdvanceFrame(), which the engine stand-in
    /// calls at the end of each frame, clears the this-frame flags here and in UnityEngine.Input.</summary>
    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        private Keyboard()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key != Key.None)
                {
                    keys[key] = new KeyControl(key);
                }
            }
        }

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => keys.TryGetValue(key, out KeyControl control)
            ? control : throw new ArgumentOutOfRangeException(nameof(key));

        public KeyControl enterKey => keys[Key.Enter];
        public KeyControl numpadEnterKey => keys[Key.NumpadEnter];
        public KeyControl escapeKey => keys[Key.Escape];
        public KeyControl deleteKey => keys[Key.Delete];
        public KeyControl leftCtrlKey => keys[Key.LeftCtrl];
        public KeyControl rightCtrlKey => keys[Key.RightCtrl];
        public KeyControl leftAltKey => keys[Key.LeftAlt];
        public KeyControl rightAltKey => keys[Key.RightAlt];
        public KeyControl upArrowKey => keys[Key.UpArrow];
        public KeyControl downArrowKey => keys[Key.DownArrow];
        public KeyControl leftArrowKey => keys[Key.LeftArrow];
        public KeyControl rightArrowKey => keys[Key.RightArrow];
        public KeyControl cKey => keys[Key.C];
        public KeyControl hKey => keys[Key.H];
        public KeyControl lKey => keys[Key.L];
        public KeyControl nKey => keys[Key.N];
        public KeyControl oKey => keys[Key.O];
        public KeyControl rKey => keys[Key.R];
        public KeyControl f2Key => keys[Key.F2];
        public KeyControl f11Key => keys[Key.F11];
        public KeyControl f12Key => keys[Key.F12];

        public IEnumerable<KeyControl> allKeys => keys.Values;

        /// <summary>Stand-in extra: holds the key down from now on.</summary>
        public void Press(Key key)
        {
            this[key].SetPressed(true);
        }

        /// <summary>Stand-in extra: lets the key go.</summary>
        public void Release(Key key)
        {
            this[key].SetPressed(false);
        }

        /// <summary>Stand-in extra for the engine: ends the frame's key and mouse-button edges.</summary>
        public static void AdvanceFrame()
        {
            foreach (KeyControl control in current.keys.Values)
            {
                control.ClearFrameFlags();
            }
            Input.AdvanceFrame();
        }
    }
}
