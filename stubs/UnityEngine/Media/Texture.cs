// Stand-in for UnityEngine.Texture / Texture2D / Sprite: real pixels in memory (allocated on first pixel access),
// PNG/JPEG decoding with StbImageSharp; uploading to a GPU is renderer work and does nothing here.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        BGRA32 = 14,
        PVRTC_RGBA4 = 33,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }

    public class Texture : Object
    {
        internal int w, h;

        public virtual int width { get { return w; } set { throw new NotSupportedException("Setting the width of a texture is not supported"); } }
        public virtual int height { get { return h; } set { throw new NotSupportedException("Setting the height of a texture is not supported"); } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public int mipmapCount { get; protected set; } = 1;
        public virtual bool isReadable { get { return false; } }
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;
        private bool readable = true;
        private readonly bool mipChain;

        public TextureFormat format { get; private set; }
        public override bool isReadable { get { return readable; } }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.mipChain = mipChain;
            format = textureFormat;
            SetSize(width, height);
        }

        private void SetSize(int width, int height)
        {
            w = width;
            h = height;
            pixels = null;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(w, h)), 2)) : 1;
        }

        private Color32[] Pixels
        {
            get
            {
                if (!readable) throw new UnityException(string.Format("Texture '{0}' is not readable, the texture memory can not be accessed from scripts.", name));
                if (pixels == null) pixels = new Color32[w * h];
                return pixels;
            }
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % w) + w) % w;
                y = ((y % h) + h) % h;
            }
            else
            {
                x = Mathf.Clamp(x, 0, w - 1);
                y = Mathf.Clamp(y, 0, h - 1);
            }
            return y * w + x;
        }

        public Color GetPixel(int x, int y) { return Pixels[Index(x, y)]; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) Pixels[y * w + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            Color32[] dst = Pixels;
            for (int i = 0; i < dst.Length && i < colors.Length; i++) dst[i] = colors[i];
        }

        public void Apply() { Apply(true, false); }
        public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }

        /// <summary>
        /// updateMipmaps is ignored and no mip levels are built, though mipmapCount still reports a
        /// full chain; Unity's Apply regenerates the mip levels when asked.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) readable = false;
        }

        /// <summary>Decodes PNG or JPEG bytes into this texture (its size and format change); false and unchanged otherwise.</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            bool png = data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpg = data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            if (!png && !jpg) return false;
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            readable = true;
            SetSize(img.Width, img.Height);
            format = img.SourceComp == ColorComponents.RedGreenBlueAlpha || img.SourceComp == ColorComponents.GreyAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            Color32[] dst = Pixels;
            byte[] src = img.Data;
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int i = row + x * 4;
                    dst[y * w + x] = new Color32(src[i], src[i + 1], src[i + 2], src[i + 3]);
                }
            }
            if (markNonReadable) readable = false;
            return true;
        }

        /// <summary>Unity's texture for an image it cannot decode: 8×8, a red question mark on white.</summary>
        internal void MakeQuestionMark()
        {
            readable = true;
            SetSize(8, 8);
            format = TextureFormat.RGB24;
            string[] rows = { "........", "..####..", ".#....#.", "....##..", "....#...", "....#...", "........", "....#..." };
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                    Pixels[y * 8 + x] = rows[7 - y][x] == '#' ? new Color32(255, 0, 0, 255) : new Color32(255, 255, 255, 255);
        }

        private static Texture2D white, black;

        public static Texture2D whiteTexture { get { return white != null ? white : (white = Filled("UnityWhite", new Color32(255, 255, 255, 255))); } }
        public static Texture2D blackTexture { get { return black != null ? black : (black = Filled("UnityBlack", new Color32(0, 0, 0, 255))); } }

        private static Texture2D Filled(string name, Color32 c)
        {
            Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
            for (int i = 0; i < 16; i++) t.Pixels[i] = c;
            return t;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        /// <summary>Pivot in pixels from the rect's lower-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f);
                Vector3 center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) return null;
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };
        }
    }
}
