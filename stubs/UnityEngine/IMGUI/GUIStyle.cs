/* Stand-in for the Unity engine: GUIStyle, GUISkin, GUIContent and the IMGUI enums; values kept, nothing drawn. */
namespace UnityEngine
{
    /// <summary>
    /// Two of Unity's nine anchors; MiddleCenter is 1 here, 4 in Unity.
    /// </summary>
    public enum TextAnchor { UpperLeft, MiddleCenter }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int vertical => top + bottom;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public bool richText;
        public bool wordWrap;
        public TextAnchor alignment;
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            richText = other.richText;
            wordWrap = other.wordWrap;
            alignment = other.alignment;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
        }

        // A line of 1.2 font sizes per text line, plus padding.
        public float CalcHeight(GUIContent content, float width) =>
            content.text.Split('\n').Length * (fontSize > 0 ? fontSize : 13) * 1.2f + padding.vertical;
    }

    public class GUISkin
    {
        public Font font;
        public GUIStyle box = new GUIStyle();
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    /// <summary>
    /// A subset of Unity's event types with the same numbers; there is no Layout value.
    /// </summary>
    public enum EventType { MouseDown = 0, KeyDown = 4, Repaint = 7, Used = 12 }

    // Set during an OnGUI pass, null outside one. Mouse position in GUI pixels, origin top left.
    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type;
        public Vector2 mousePosition;
        public int button;
        public KeyCode keyCode;

        public void Use() => type = EventType.Used;
    }
}
