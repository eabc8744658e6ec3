/*
 * Stand-in for the Unity engine: textures, fonts and the 3D TextMesh as value stores; no glyph is
 * drawn. A Texture2D keeps its pixels.
 */
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        readonly Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        static Texture2D _white;

        public static Texture2D whiteTexture
        {
            get
            {
                if (_white == null)
                {
                    _white = new Texture2D(4, 4);
                    for (int i = 0; i < _white._pixels.Length; i++) _white._pixels[i] = Color.white;
                }
                return _white;
            }
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        /// <summary>
        /// Coordinates are not checked here: one past a row's end reads the next row, and a point
        /// outside the array throws. Unity clamps or repeats such coordinates by the texture's wrap
        /// mode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        /// <summary>Nothing to upload.</summary>
        public void Apply() { }
    }

    public class Font : Object
    {
        public Material material;
    }

    public enum TextAlignment { Left, Center, Right }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text;
        public Font font;
        public int fontSize;
        public float characterSize = 1f;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public Color color = Color.white;
    }
}
