// Stand-in for Unity's UnityEngine.Texture, Texture2D, TextureFormat, FilterMode, RenderTexture and Sprite
// (engine not available here): textures hold their size and pixels; nothing is drawn, so a render
// texture keeps the pixels it was created with (transparent black).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        // Row 0 is the bottom row, as in Unity.
        internal Color32[] m_Pixels = new Color32[0];

        internal Color32 Pixel(int x, int y) =>
            x >= 0 && y >= 0 && x < width && y < height ? m_Pixels[y * width + x] : default(Color32);
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color32[width * height];
        }

        public static RenderTexture active { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Reinitialize(width, height);
        }

        public TextureFormat format { get; private set; }
        public override int width { get => base.width; set => throw new NotSupportedException("Texture2D size is set by Resize or LoadImage."); }
        public override int height { get => base.height; set => throw new NotSupportedException("Texture2D size is set by Resize or LoadImage."); }

        private bool HasAlpha => format != TextureFormat.RGB24 && format != TextureFormat.RGB565;

        private void Reinitialize(int w, int h)
        {
            base.width = w;
            base.height = h;
            m_Pixels = new Color32[w * h];
            if (!HasAlpha) for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i].a = 255;
        }

        private Color32 Stored(Color32 c) { if (!HasAlpha) c.a = 255; return c; }

        public Color GetPixel(int x, int y) =>
            width == 0 || height == 0 ? default(Color) : Pixel(Mathf.Clamp(x, 0, width - 1), Mathf.Clamp(y, 0, height - 1));

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = Stored(color);
        }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("SetPixels32 needs width*height colours.");
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = Stored(colors[i]);
        }

        // Uploads to the graphics card in Unity; the pixels here are already the texture.
        public void Apply() { }

        // Copies a region of RenderTexture.active (the blank screen when none) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Texture from = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, from != null ? from.Pixel(sx + x, sy + y) : default(Color32));
        }

        public byte[] EncodeToPNG() => Png.Encode(this, true);

        // No JPEG encoder here: the bytes are a lossless PNG without alpha, as a JPEG has none.
        public byte[] EncodeToJPG() => Png.Encode(this, false);
        public byte[] EncodeToJPG(int quality) => Png.Encode(this, false);

        // Reads PNG bytes (what EncodeToPNG/EncodeToJPG write), resizing the texture to the image.
        public bool LoadImage(byte[] data)
        {
            if (!Png.TryDecode(data, out int w, out int h, out Color32[] pixels, out bool alpha)) return false;
            format = alpha ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            Reinitialize(w, h);
            SetPixels32(pixels);
            return true;
        }

        private static class Png
        {
            private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            private static uint[] s_Crc;

            public static byte[] Encode(Texture2D texture, bool alpha)
            {
                int w = texture.width, h = texture.height, channels = alpha ? 4 : 3;
                var raw = new MemoryStream();
                using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                {
                    var row = new byte[1 + w * channels];
                    for (int y = h - 1; y >= 0; y--)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            Color32 c = texture.m_Pixels[y * w + x];
                            int o = 1 + x * channels;
                            row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b;
                            if (alpha) row[o + 3] = c.a;
                        }
                        z.Write(row, 0, row.Length);
                    }
                }
                var header = new byte[13];
                WriteInt(header, 0, w);
                WriteInt(header, 4, h);
                header[8] = 8;
                header[9] = (byte)(alpha ? 6 : 2);
                var png = new MemoryStream();
                png.Write(Signature, 0, Signature.Length);
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", raw.ToArray());
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }

            // 8-bit, non-interlaced RGB and RGBA images (what Encode writes, and most PNGs).
            public static bool TryDecode(byte[] data, out int w, out int h, out Color32[] pixels, out bool alpha)
            {
                w = h = 0; pixels = null; alpha = false;
                if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return false;
                int colorType = -1;
                var idat = new MemoryStream();
                try
                {
                    for (int p = 8; p + 8 <= data.Length;)
                    {
                        int length = ReadInt(data, p), body = p + 8;
                        string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                        if (type == "IHDR")
                        {
                            w = ReadInt(data, body); h = ReadInt(data, body + 4);
                            colorType = data[body + 8] == 8 && data[body + 12] == 0 ? data[body + 9] : -1;
                        }
                        else if (type == "IDAT") idat.Write(data, body, length);
                        else if (type == "IEND") break;
                        p = body + length + 4;
                    }
                    if ((colorType != 2 && colorType != 6) || w <= 0 || h <= 0) return false;
                    alpha = colorType == 6;
                    int channels = alpha ? 4 : 3, stride = w * channels;
                    var prev = new byte[stride];
                    var cur = new byte[stride];
                    pixels = new Color32[w * h];
                    idat.Position = 0;
                    using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                        for (int y = 0; y < h; y++)
                        {
                            int filter = z.ReadByte();
                            z.ReadExactly(cur, 0, stride);
                            Unfilter(filter, cur, prev, channels);
                            for (int x = 0, o = 0; x < w; x++, o += channels)
                                pixels[(h - 1 - y) * w + x] = new Color32(cur[o], cur[o + 1], cur[o + 2], alpha ? cur[o + 3] : (byte)255);
                            (prev, cur) = (cur, prev);
                        }
                    return true;
                }
                catch (Exception e) when (e is IOException || e is InvalidDataException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    return false;
                }
            }

            private static void Unfilter(int filter, byte[] cur, byte[] prev, int bpp)
            {
                for (int i = 0; i < cur.Length; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    switch (filter)
                    {
                        case 0: break;
                        case 1: cur[i] += (byte)a; break;
                        case 2: cur[i] += (byte)b; break;
                        case 3: cur[i] += (byte)((a + b) / 2); break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            cur[i] += (byte)(pa <= pb && pa <= pc ? a : pb <= pc ? b : c);
                            break;
                        default: throw new InvalidDataException("Unknown PNG filter " + filter + ".");
                    }
                }
            }

            private static int ReadInt(byte[] b, int o) => (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];

            private static void WriteInt(byte[] b, int o, int v)
            {
                b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
            }

            private static void WriteChunk(Stream s, string type, byte[] body)
            {
                var head = new byte[8];
                WriteInt(head, 0, body.Length);
                for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
                uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), body, 0, body.Length) ^ 0xFFFFFFFFu;
                var tail = new byte[4];
                WriteInt(tail, 0, (int)crc);
                s.Write(head, 0, 8);
                s.Write(body, 0, body.Length);
                s.Write(tail, 0, 4);
            }

            private static uint Crc(uint crc, byte[] b, int start, int count)
            {
                if (s_Crc == null)
                {
                    var table = new uint[256];
                    for (uint n = 0; n < 256; n++)
                    {
                        uint c = n;
                        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                        table[n] = c;
                    }
                    s_Crc = table;
                }
                for (int i = start; i < start + count; i++) crc = s_Crc[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
                return crc;
            }
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect };
    }
}
