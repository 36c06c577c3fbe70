// Stand-in for UnityEngine.Sprite and SpriteRenderer: a sprite is a region of a texture; the renderer holds its sprite
// and colour. Nothing is drawn.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Texture2D textureValue;
        Rect rectValue;
        Vector2 pivotValue;
        float pixelsPerUnitValue = 100f;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        // pivot is normalized (0..1 of the rect), as Unity takes it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
            s.textureValue = texture;
            s.rectValue = rect;
            s.pivotValue = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnitValue = pixelsPerUnit;
            return s;
        }

        public Texture2D texture { get { return textureValue; } }
        public Rect rect { get { return rectValue; } }
        public Rect textureRect { get { return rectValue; } }
        // In pixels from the rect's bottom-left corner.
        public Vector2 pivot { get { return pivotValue; } }
        public float pixelsPerUnit { get { return pixelsPerUnitValue; } }

        // In local units: the rect's size over pixelsPerUnit, around the pivot.
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rectValue.width, rectValue.height) / pixelsPerUnitValue;
                Vector2 centre = (new Vector2(rectValue.width * 0.5f, rectValue.height * 0.5f) - pivotValue) / pixelsPerUnitValue;
                return new Bounds(new Vector3(centre.x, centre.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public bool flipY;

        internal override bool LocalBounds(out Bounds local)
        {
            local = sprite != null ? sprite.bounds : new Bounds();
            return sprite != null;
        }
    }
}
