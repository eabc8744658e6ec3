/* Stand-in for the Unity engine's Input System: Key, Keyboard, Mouse and Gamepad (no gamepad is
 * ever connected). Their state comes from what StandIn.Player queues. */
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A subset of the Input System's keys; from Escape on, the numbers differ from Unity's Key
    /// values.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Escape, LeftArrow, RightArrow, LeftShift,
        A, D, E, F, Q, S, W,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        NumpadEnter, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F2, F3,
    }

    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        /// <summary>
        /// Never null here; in Unity it is null when no keyboard is connected.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();

        internal Keyboard() { foreach (Key k in Enum.GetValues(typeof(Key))) keys[k] = new KeyControl(); }
        internal IEnumerable<KeyControl> allKeys => keys.Values;

        public KeyControl this[Key key] => keys[key];
        public KeyControl spaceKey => keys[Key.Space];
        public KeyControl enterKey => keys[Key.Enter];
        public KeyControl numpadEnterKey => keys[Key.NumpadEnter];
        public KeyControl escapeKey => keys[Key.Escape];
        public KeyControl leftArrowKey => keys[Key.LeftArrow];
        public KeyControl rightArrowKey => keys[Key.RightArrow];
        public KeyControl leftShiftKey => keys[Key.LeftShift];
        public KeyControl digit0Key => keys[Key.Digit0];
        public KeyControl numpad0Key => keys[Key.Numpad0];
        public KeyControl aKey => keys[Key.A];
        public KeyControl dKey => keys[Key.D];
        public KeyControl eKey => keys[Key.E];
        public KeyControl qKey => keys[Key.Q];
        public KeyControl sKey => keys[Key.S];
        public KeyControl wKey => keys[Key.W];
    }

    // Position and delta in screen pixels, origin bottom left.
    public class Mouse
    {
        /// <summary>
        /// Never null here, unlike Unity with no mouse.
        /// </summary>
        public static Mouse current { get; internal set; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
    }

    public class Gamepad
    {
        public static Gamepad current => null;

        public DpadControl dpad { get; } = new DpadControl();
        public ButtonControl buttonSouth { get; } = new ButtonControl();
    }
}
