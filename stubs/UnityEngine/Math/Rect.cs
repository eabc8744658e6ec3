/*
 * Stand-in for the Unity engine: Rect, a GUI or viewport rectangle (x, y at its top-left in GUI space).
 */
namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);

        /// <summary>True for a point inside, the min edges included and the max edges not.</summary>
        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }
}
