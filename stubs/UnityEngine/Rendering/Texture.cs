// Stand-in for the Unity engine: textures. A Texture2D keeps its pixels (and gives them back raw
// in its format); a RenderTexture keeps what is cleared, blitted or read into it. Nothing is drawn.
using System;

namespace UnityEngine {

    public enum TextureFormat { RGBA32 = 4, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2, ARGBFloat = 11, RHalf = 15 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object {
        internal Color[] pixels;
        protected int w, h;

        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        internal Color[] Pixels => pixels ??= new Color[w * h];

        internal override Object CloneObject() {
            var copy = (Texture)base.CloneObject();
            copy.pixels = (Color[])pixels?.Clone();
            return copy;
        }
    }

    public class Texture2D : Texture {
        public TextureFormat format { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain here, and linear in the overload below, are taken and ignored. The stub keeps a
        /// single level of pixels and no colour-space setting, while the engine builds mip levels
        /// and honours the flag.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            w = width; h = height; format = textureFormat;
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public Color GetPixel(int x, int y) {
            if (wrapMode == TextureWrapMode.Repeat) { x = Mod(x, w); y = Mod(y, h); }
            else { x = Math.Clamp(x, 0, w - 1); y = Math.Clamp(y, 0, h - 1); }
            return Pixels[y * w + x];
        }
        public void SetPixel(int x, int y, Color color) {
            if (x >= 0 && y >= 0 && x < w && y < h) Pixels[y * w + x] = color;
        }
        public void SetPixels(Color[] colors) {
            if (colors.Length != w * h) throw new ArgumentException("Array size must be at least width*height");
            pixels = (Color[])colors.Clone();
        }
        /// <summary>
        /// Empty in this stub, where the engine uploads the pixels to the GPU. Here SetPixel,
        /// SetPixels and ReadPixels change the same array that GetPixel and GetRawTextureData read,
        /// so changes show without Apply.
        /// </summary>
        public void Apply() { }

        // Copies a block of RenderTexture.active into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY) {
            RenderTexture src = RenderTexture.active;
            // With no active RenderTexture, the engine reads from the screen instead; this stub
            // throws.
            if (src == null) throw new InvalidOperationException("ReadPixels needs an active RenderTexture");
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    if (sx < src.width && sy < src.height) SetPixel(destX + x, destY + y, src.Pixels[sy * src.width + sx]);
                }
        }

        public byte[] GetRawTextureData() {
            int size = PixelSize;
            var data = new byte[w * h * size];
            for (int i = 0; i < w * h; i++) Encode(Pixels[i], data.AsSpan(i * size, size));
            return data;
        }
        public void LoadRawTextureData(byte[] data) {
            int size = PixelSize;
            if (data.Length < w * h * size) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < w * h; i++) Pixels[i] = Decode(data.AsSpan(i * size, size));
        }

        int PixelSize => format switch { TextureFormat.RGBAFloat => 16, TextureFormat.RGBAHalf => 8, _ => 4 };

        void Encode(Color c, Span<byte> b) {
            float[] v = { c.r, c.g, c.b, c.a };
            switch (format) {
                case TextureFormat.RGBAFloat:
                    for (int k = 0; k < 4; k++) BitConverter.TryWriteBytes(b.Slice(k * 4), v[k]);
                    break;
                case TextureFormat.RGBAHalf:
                    for (int k = 0; k < 4; k++) BitConverter.TryWriteBytes(b.Slice(k * 2), (Half)v[k]);
                    break;
                default:
                    Color32 q = c;
                    b[0] = q.r; b[1] = q.g; b[2] = q.b; b[3] = q.a;
                    break;
            }
        }

        Color Decode(ReadOnlySpan<byte> b) => format switch {
            TextureFormat.RGBAFloat => new Color(BitConverter.ToSingle(b), BitConverter.ToSingle(b.Slice(4)), BitConverter.ToSingle(b.Slice(8)), BitConverter.ToSingle(b.Slice(12))),
            TextureFormat.RGBAHalf => new Color((float)BitConverter.ToHalf(b), (float)BitConverter.ToHalf(b.Slice(2)), (float)BitConverter.ToHalf(b.Slice(4)), (float)BitConverter.ToHalf(b.Slice(6))),
            _ => new Color32(b[0], b[1], b[2], b[3]),
        };

        static int Mod(int a, int n) => ((a % n) + n) % n;
    }

    public class RenderTexture : Texture {
        public static RenderTexture active { get; set; }

        public RenderTextureFormat format { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
            w = width; h = height; this.format = format;
        }

        public bool Create() { _ = Pixels; return true; }
        /// <summary>
        /// Empty in this stub. The engine frees the texture's GPU memory here, but this stub keeps
        /// the pixel array until the object goes.
        /// </summary>
        public void Release() { }

        internal void Fill(Color c) => Array.Fill(Pixels, c);

        // A plain copy, sampled nearest when the sizes differ.
        internal void CopyFrom(Texture src) {
            Color[] to = Pixels, from = src.Pixels;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    to[y * w + x] = from[(y * src.height / h) * src.width + x * src.width / w];
        }

        static RenderTexture() { StandIn.World.ResetStatics += () => active = null; }
    }
}
