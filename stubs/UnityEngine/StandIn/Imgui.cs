/* Stand-in for the Unity engine: the IMGUI recorder. Runs a frame's OnGUI passes, writes the
 * Repaint pass's controls as text and answers the queued clicks, typing and slider values. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityEngine.StandIn
{
    internal static class Imgui
    {
        internal static string click;
        internal static readonly Dictionary<int, string> typed = new Dictionary<int, string>();
        internal static readonly Dictionary<int, float> sets = new Dictionary<int, float>();
        internal static string focusedName = "";
        internal static string nextName;
        internal static int horizontal;

        private static bool recording;
        private static int controls;
        private static readonly List<string> lines = new List<string>();
        private static readonly List<string> row = new List<string>();
        private static readonly Regex Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

        internal static string RunPasses(Vector2? mouseDown, KeyCode key)
        {
            var pointer = InputSystem.Mouse.current.position.ReadValue();
            var gui = new Vector2(pointer.x, Screen.height - pointer.y);
            if (mouseDown is object)
            {
                focusedName = "";
                GUIUtility.keyboardControl = 0;
                Pass(new Event { type = EventType.MouseDown, mousePosition = gui });
            }
            if (key != KeyCode.None) Pass(new Event { type = EventType.KeyDown, keyCode = key, mousePosition = gui });
            if (click is object)
            {
                focusedName = "";
                GUIUtility.keyboardControl = 0;
            }
            lines.Clear();
            recording = true;
            Pass(new Event { type = EventType.Repaint, mousePosition = gui });
            recording = false;
            click = null;
            typed.Clear();
            sets.Clear();
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Each OnGUI runs once per pass with only the given event, and no Layout event is sent,
        /// while Unity calls OnGUI with a Layout event before each other event.
        /// </summary>
        private static void Pass(Event e)
        {
            controls = 0;
            foreach (MonoBehaviour mb in World.behaviours.ToArray())
            {
                if (!World.Runs(mb)) continue;
                Event.current = e;
                GUI.enabled = true;
                GUI.color = Color.white;
                horizontal = 0;
                nextName = null;
                World.Send(mb, "OnGUI");
                if (horizontal > 0) { horizontal = 1; EndHorizontal(); }
            }
            Event.current = null;
        }

        internal static void EndHorizontal()
        {
            if (--horizontal > 0) return;
            horizontal = 0;
            if (row.Count > 0) lines.Add(string.Join(" ", row));
            row.Clear();
        }

        private static void Emit(string text)
        {
            nextName = null;
            if (!recording || text.Length == 0) return;
            if (horizontal > 0) row.Add(text); else lines.Add(text);
        }

        private static string Off => GUI.enabled ? "" : "(off) ";

        internal static void Label(string text) => Emit(Tags.Replace(text ?? "", ""));

        // The queued click names this control by number, or by label if no control drawn
        // before it in this pass took it.
        private static bool Hit(int n, string label)
        {
            // Buttons and toggles react to a queued click during the recorded Repaint pass only,
            // while in Unity GUI.Button returns true and GUI.Toggle flips on the mouse-up event,
            // never during Repaint.
            if (!recording || click is null) return false;
            if (click != n.ToString(CultureInfo.InvariantCulture)
                && !string.Equals(click.Trim(), label.Trim(), StringComparison.OrdinalIgnoreCase)) return false;
            click = null;
            return GUI.enabled;
        }

        internal static bool Button(string text)
        {
            int n = ++controls;
            string label = Tags.Replace(text, "");
            bool hit = Hit(n, label);
            Emit("[" + n + " " + Off + label + "]");
            return hit;
        }

        internal static bool Toggle(bool value, string text)
        {
            int n = ++controls;
            string label = Tags.Replace(text, "");
            if (Hit(n, label)) value = !value;
            Emit("[" + n + " " + Off + (value ? "x " : "  ") + label + "]");
            return value;
        }

        internal static string TextField(string text)
        {
            int n = ++controls;
            if (recording && GUI.enabled && typed.TryGetValue(n, out string entered))
            {
                text = entered;
                focusedName = nextName ?? "";
                GUIUtility.keyboardControl = n;
            }
            Emit("{" + n + " " + Off + text + "}");
            return text;
        }

        internal static float Slider(float value, float left, float right)
        {
            int n = ++controls;
            if (recording && GUI.enabled && sets.TryGetValue(n, out float set))
                value = Mathf.Clamp(set, Math.Min(left, right), Math.Max(left, right));
            Emit("<" + n + " " + Off + F(value) + " of " + F(left) + ".." + F(right) + ">");
            return value;
        }

        private static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        internal static void Clear()
        {
            click = null;
            typed.Clear();
            sets.Clear();
            focusedName = "";
            GUIUtility.keyboardControl = 0;
            GUIUtility.systemCopyBuffer = "";
            lines.Clear();
            row.Clear();
            horizontal = 0;
        }
    }
}
