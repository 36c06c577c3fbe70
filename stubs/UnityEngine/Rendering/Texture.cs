// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture: Texture2D keeps real pixels (GetPixel/SetPixel with
// the wrap mode, GetPixelBilinear, GetPixels/SetPixels; 8-bit formats store 8-bit values); a new texture is blank
// (all pixels clear). Apply uploads nothing; a RenderTexture only holds its size and format.
namespace UnityEngine
{
    public class Texture : Object
    {
        protected int widthValue;
        protected int heightValue;

        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public FilterMode filterMode = FilterMode.Bilinear;
        public int anisoLevel = 1;
        public float mipMapBias;

        protected Texture() { }

        public virtual int width
        {
            get { return widthValue; }
            set { widthValue = value; }
        }

        public virtual int height
        {
            get { return heightValue; }
            set { heightValue = value; }
        }

        public Vector2 texelSize
        {
            get { return new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f); }
        }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        // Instantiate copies fields as they are; a copy takes its own pixels on first use.
        int pixelsOwner;
        TextureFormat formatValue;
        int mipmapCountValue;
        bool readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            widthValue = Mathf.Max(width, 1);
            heightValue = Mathf.Max(height, 1);
            formatValue = format;
            mipmapCountValue = mipChain ? MipCount(widthValue, heightValue) : 1;
            pixels = new Color[widthValue * heightValue];
            pixelsOwner = GetInstanceID();
        }

        static int MipCount(int w, int h)
        {
            int count = 1;
            int size = Mathf.Max(w, h);
            while (size > 1) { size /= 2; count++; }
            return count;
        }

        public override int width
        {
            get { return widthValue; }
            set { throw new System.InvalidOperationException("Texture2D width is read-only."); }
        }

        public override int height
        {
            get { return heightValue; }
            set { throw new System.InvalidOperationException("Texture2D height is read-only."); }
        }

        public TextureFormat format { get { return formatValue; } }
        public int mipmapCount { get { return mipmapCountValue; } }
        public bool isReadable { get { return readable; } }

        Color[] Pixels
        {
            get
            {
                if (pixelsOwner != GetInstanceID())
                {
                    pixels = (Color[])pixels.Clone();
                    pixelsOwner = GetInstanceID();
                }
                return pixels;
            }
        }

        // Where an out-of-range coordinate lands under the wrap mode.
        int Wrap(int i, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp:
                    return i < 0 ? 0 : (i >= size ? size - 1 : i);
                case TextureWrapMode.Mirror:
                    {
                        int period = size * 2;
                        int m = ((i % period) + period) % period;
                        return m < size ? m : period - 1 - m;
                    }
                case TextureWrapMode.MirrorOnce:
                    {
                        int m = i < 0 ? -i - 1 : i;
                        return m >= size ? size - 1 : m;
                    }
                default:
                    return ((i % size) + size) % size;
            }
        }

        // The colour as this format stores it: 8-bit channels are clamped and rounded to 1/255.
        Color Store(Color c)
        {
            switch (formatValue)
            {
                case TextureFormat.RHalf:
                case TextureFormat.RGHalf:
                case TextureFormat.RGBAHalf:
                case TextureFormat.RFloat:
                case TextureFormat.RGFloat:
                case TextureFormat.RGBAFloat:
                    return c;
            }
            // 4-bit and 5/6-bit formats keep full 8-bit channels here, and compressed formats are
            // written like RGBA32, where Unity stores fewer bits and its SetPixel throws for
            // compressed formats.
            c = new Color(Quantize(c.r), Quantize(c.g), Quantize(c.b), Quantize(c.a));
            if (formatValue == TextureFormat.RGB24 || formatValue == TextureFormat.RGB565) c.a = 1f;
            return c;
        }

        static float Quantize(float v)
        {
            return Mathf.Round(Mathf.Clamp01(v) * 255f) / 255f;
        }

        /// <summary>
        /// Any texture is read or written here, even after isReadable turns false, where Unity
        /// throws for a texture that is not readable.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            return Pixels[Wrap(y, heightValue) * widthValue + Wrap(x, widthValue)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            Pixels[Wrap(y, heightValue) * widthValue + Wrap(x, widthValue)] = Store(color);
        }

        // Bilinear sample at normalized coordinates (0..1 across the texture, texel centres at (i + 0.5) / size),
        // neighbours taken through the wrap mode.
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * widthValue - 0.5f;
            float y = v * heightValue - 0.5f;
            int x0 = Mathf.FloorToInt(x);
            int y0 = Mathf.FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;
            Color bottom = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.LerpUnclamped(bottom, top, fy);
        }

        // Rows from the bottom, left to right.
        public Color[] GetPixels()
        {
            return (Color[])Pixels.Clone();
        }

        /// <summary>
        /// miplevel is ignored and the full-size pixels come back for every level, where Unity
        /// returns that mip level's smaller array.
        /// </summary>
        public Color[] GetPixels(int miplevel)
        {
            return GetPixels();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            // A block that runs past the edge is filled through the wrap mode here, where Unity
            // throws for a rectangle out of bounds.
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, widthValue, heightValue, colors);
        }

        /// <summary>
        /// Only level 0 is written and any other level is silently ignored, where Unity writes the
        /// given mip level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (miplevel == 0) SetPixels(colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new System.ArgumentException("Texture2D.SetPixels: array size does not match the block.");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32()
        {
            Color[] source = Pixels;
            Color32[] result = new Color32[source.Length];
            for (int i = 0; i < source.Length; i++) result[i] = source[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            Color[] converted = new Color[colors.Length];
            for (int i = 0; i < colors.Length; i++) converted[i] = colors[i];
            SetPixels(converted);
        }

        public void Apply() { Apply(true, false); }

        public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }

        // Nothing to upload; the pixels stay readable here even when asked to drop them.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) readable = false;
        }
    }

    public class RenderTexture : Texture
    {
        bool created;

        public int depth;
        public RenderTextureFormat format;
        public int antiAliasing = 1;
        public bool useMipMap;

        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            widthValue = width;
            heightValue = height;
            this.depth = depth;
            this.format = format;
        }

        public bool Create()
        {
            created = true;
            return true;
        }

        public void Release()
        {
            created = false;
        }

        public bool IsCreated()
        {
            return created;
        }

        public void DiscardContents() { }
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        PVRTC_RGB2 = 30,
        PVRTC_RGBA2 = 31,
        PVRTC_RGB4 = 32,
        PVRTC_RGBA4 = 33,
        ETC_RGB4 = 34,
        ETC2_RGB = 45,
        ETC2_RGBA8 = 47,
        R8 = 63
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16
    }
}
