/* Stand-in for the Unity engine: what StandIn.Player queued for the input devices, applied at the
 * start of the next frame. */
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.StandIn
{
    internal static class Devices
    {
        internal static readonly List<Key> keys = new List<Key>();
        internal static Vector2? click;
        internal static Vector2? pointTo;
        internal static Vector2? dragBy;
        internal static float scroll;

        // What the OnGUI passes of this frame see: a mouse press and an Enter key.
        internal static Vector2? clicked;
        internal static KeyCode keyCode;

        internal static void BeginFrame()
        {
            Keyboard keyboard = Keyboard.current;
            Mouse mouse = Mouse.current;
            foreach (KeyControl k in keyboard.allKeys) k.Release();
            mouse.leftButton.Release();
            mouse.rightButton.Release();
            keyCode = KeyCode.None;
            foreach (Key k in keys)
            {
                keyboard[k].Press();
                // Only Enter and keypad Enter become a KeyDown event for the OnGUI passes here,
                // while Unity's IMGUI gets a KeyDown event for every key pressed.
                if (k == Key.Enter) keyCode = KeyCode.Return;
                else if (k == Key.NumpadEnter) keyCode = KeyCode.KeypadEnter;
            }
            keys.Clear();
            mouse.delta.value = Vector2.zero;
            mouse.scroll.value = new Vector2(0f, scroll);
            scroll = 0f;
            if (pointTo is Vector2 to)
            {
                mouse.delta.value = to - mouse.position.value;
                mouse.position.value = to;
            }
            if (dragBy is Vector2 by)
            {
                mouse.delta.value = by;
                mouse.rightButton.Press();
            }
            pointTo = dragBy = null;
            clicked = click;
            click = null;
            if (clicked is Vector2 point)
            {
                mouse.delta.value = point - mouse.position.value;
                mouse.position.value = point;
                mouse.leftButton.Press();
            }
        }

        internal static void Clear()
        {
            keys.Clear();
            click = clicked = pointTo = dragBy = null;
            scroll = 0f;
            keyCode = KeyCode.None;
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }
    }
}
