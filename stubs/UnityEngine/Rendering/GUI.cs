// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin) and GUITexture: nothing is drawn and no
// control takes input here, so a Button is never pressed and a slider returns its value (kept within its range); the
// styles and the GUITexture hold the values set on them.
namespace UnityEngine
{
    public static class GUI
    {
        static GUISkin skinValue;

        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static bool enabled = true;
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        /// <summary>
        /// Made on first read as a blank skin with default styles, unlike Unity, which gives its
        /// built-in skin inside OnGUI.
        /// </summary>
        public static GUISkin skin
        {
            get
            {
                if (skinValue == null) skinValue = new GUISkin();
                return skinValue;
            }
            set { skinValue = value; }
        }

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }

        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content) { }

        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static bool Button(Rect position, Texture image) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return leftValue <= rightValue ? Mathf.Clamp(value, leftValue, rightValue) : Mathf.Clamp(value, rightValue, leftValue);
        }

        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue)
        {
            return HorizontalSlider(position, value, topValue, bottomValue);
        }

        public static void DrawTexture(Rect position, Texture image) { }
    }

    public class GUIStyle
    {
        public string name = "";
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public int fontSize;
        public bool wordWrap;
        public bool richText = true;
        public bool clipping;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            alignment = other.alignment;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
            normal = new GUIStyleState(other.normal);
            hover = new GUIStyleState(other.hover);
            active = new GUIStyleState(other.active);
        }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;

        public GUIStyleState() { }

        public GUIStyleState(GUIStyleState other)
        {
            textColor = other.textColor;
            background = other.background;
        }
    }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";

        /// <summary>
        /// A new object on each read, unlike Unity, where GUIContent.none is one shared instance.
        /// </summary>
        public static GUIContent none { get { return new GUIContent(""); } }

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
        public GUIStyle box = new GUIStyle();
        public GUIStyle horizontalSlider = new GUIStyle();
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset;
    }
}
