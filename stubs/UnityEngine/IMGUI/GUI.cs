/* Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, GUIUtility). Nothing is drawn;
 * each control adds its text to the frame's screen (format in StandIn/Player.cs). */
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>
        /// Setting null stores null here; Unity falls back to its default skin.
        /// </summary>
        public static GUISkin skin { get; set; } = new GUISkin();
        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text, GUIStyle style) => Imgui.Label(text);
        public static void DrawTexture(Rect position, Texture image) { }

        public static void SetNextControlName(string name) => Imgui.nextName = name;
        public static string GetNameOfFocusedControl() => Imgui.focusedName;
        public static void FocusControl(string name)
        {
            Imgui.focusedName = name ?? "";
            // A null name clears focus; any other name sets keyboardControl to -1, marking focus
            // without a control id.
            GUIUtility.keyboardControl = name is null ? 0 : -1;
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) => Imgui.horizontal++;
        public static void EndHorizontal() => Imgui.EndHorizontal();
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options) => Imgui.Label(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Imgui.Label(text);
        public static bool Button(string text, params GUILayoutOption[] options) => Imgui.Button(text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Imgui.Toggle(value, text);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Imgui.Toggle(value, text);
        public static string TextField(string text, params GUILayoutOption[] options) => Imgui.TextField(text);
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
            Imgui.Slider(value, leftValue, rightValue);

        /// <summary>
        /// The size is dropped; Unity keeps it for layout.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }

    public sealed class GUILayoutOption { }

    public static class GUIUtility
    {
        // Not 0 while a text field has keyboard focus.
        public static int keyboardControl { get; set; }
        // Kept; the start shows it when it changes.
        public static string systemCopyBuffer { get; set; } = "";
    }
}
