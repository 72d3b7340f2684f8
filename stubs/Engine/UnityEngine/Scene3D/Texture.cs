// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture (Unity engine): a real pixel buffer, PNG/JPG through StbImageWriteSharp.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGBAHalf = 17, RFloat = 18, RGBAFloat = 20, ETC2_RGBA8 = 47, ASTC_4x4 = 48, ASTC_5x5 = 49, ASTC_6x6 = 50, ASTC_8x8 = 51, ASTC_10x10 = 52, ASTC_12x12 = 53, RG16 = 62, R8 = 63 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, Default = 7, DefaultHDR = 9, ARGBFloat = 11, RFloat = 14, RHalf = 15, R8 = 16, BGRA32 = 20, RG16 = 25 }

    public class Texture : Object
    {
        internal int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int mipmapCount { get; internal set; } = 1;
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Every format keeps its pixels as 8-bit Color32, so float, half and 16-bit formats lose
        /// precision that Unity keeps; R16 data keeps only its high byte.
        /// </summary>
        Color32[] px;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Reinitialize(width, height, textureFormat, mipChain); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, format, mipmapCount > 1);
        public bool Reinitialize(int width, int height, TextureFormat fmt, bool mipChain)
        {
            w = Math.Max(0, width); h = Math.Max(0, height); format = fmt; mipmapCount = mipChain ? 1 + (int)Math.Log(Math.Max(1, Math.Max(w, h)), 2) : 1;
            px = new Color32[w * h];
            return true;
        }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        public bool Resize(int width, int height, TextureFormat fmt, bool hasMipMap) => Reinitialize(width, height, fmt, hasMipMap);

        static Color ToC(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        static byte B(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);
        static Color32 To32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
        int Idx(int x, int y) { x = wrapMode == TextureWrapMode.Repeat ? ((x % w) + w) % w : Mathf.Clamp(x, 0, w - 1); y = wrapMode == TextureWrapMode.Repeat ? ((y % h) + h) % h : Mathf.Clamp(y, 0, h - 1); return y * w + x; }

        public Color GetPixel(int x, int y) => px.Length == 0 ? new Color(0, 0, 0, 0) : ToC(px[Idx(x, y)]);
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) px[y * w + x] = To32(c); }
        public Color32[] GetPixels32() => (Color32[])px.Clone();
        /// <summary>
        /// An empty body: there is nothing to upload, and makeNoLongerReadable leaves the pixels
        /// readable, unlike Unity.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        static int Bpp(TextureFormat f) => f switch
        {
            TextureFormat.Alpha8 => 1, TextureFormat.R8 => 1, TextureFormat.R16 => 2, TextureFormat.RG16 => 2, TextureFormat.RGB24 => 3,
            TextureFormat.RGBA32 => 4, TextureFormat.ARGB32 => 4, TextureFormat.BGRA32 => 4, _ => 0
        };
        public void LoadRawTextureData(byte[] data)
        {
            int n = Bpp(format);
            if (n == 0) return; // formats that are not decoded (ASTC...)
            if (data.Length < w * h * n) throw new Exception("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < px.Length; i++)
            {
                int o = i * n;
                px[i] = format switch
                {
                    TextureFormat.Alpha8 => new Color32(255, 255, 255, data[o]),
                    TextureFormat.R8 => new Color32(data[o], 0, 0, 255),
                    TextureFormat.R16 => new Color32(data[o + 1], 0, 0, 255),
                    TextureFormat.RG16 => new Color32(data[o], data[o + 1], 0, 255),
                    TextureFormat.RGB24 => new Color32(data[o], data[o + 1], data[o + 2], 255),
                    TextureFormat.ARGB32 => new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]),
                    TextureFormat.BGRA32 => new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]),
                    _ => new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]),
                };
            }
        }
        // There is no GPU: the active RenderTexture reads as blank.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x < w && destY + y < h && destX + x >= 0 && destY + y >= 0) px[(destY + y) * w + destX + x] = new Color32(0, 0, 0, 255);
        }

        // Rows top first, as image files store them.
        byte[] Rows(int comps)
        {
            var d = new byte[w * h * comps];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = px[(h - 1 - y) * w + x]; int o = (y * w + x) * comps;
                    d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b; if (comps == 4) d[o + 3] = c.a;
                }
            return d;
        }
        bool HasAlpha => format != TextureFormat.RGB24 && format != TextureFormat.R8 && format != TextureFormat.R16 && format != TextureFormat.RGB565;
        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            int comps = HasAlpha ? 4 : 3;
            new StbImageWriteSharp.ImageWriter().WritePng(Rows(comps), w, h, comps == 4 ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, ms);
            return ms.ToArray();
        }
        public byte[] EncodeToJPG(int quality = 75)
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(Rows(3), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, Mathf.Clamp(quality, 1, 100));
            return ms.ToArray();
        }
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { Reinitialize(8, 8, TextureFormat.RGBA32, false); for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 0, 255, 255); return false; }
            Reinitialize(img.Width, img.Height, img.SourceComp == StbImageSharp.ColorComponents.RedGreenBlue ? TextureFormat.RGB24 : TextureFormat.RGBA32, mipmapCount > 1);
            var d = img.Data;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int o = ((h - 1 - y) * w + x) * 4;
                    px[y * w + x] = new Color32(d[o], d[o + 1], d[o + 2], d[o + 3]);
                }
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { w = width; h = height; this.depth = depth; this.format = format; }
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        /// <summary>
        /// Create allocates no pixels and always reports success.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }
}
