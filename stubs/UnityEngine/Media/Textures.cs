// Stand-in for Unity's UnityEngine.Texture, Texture2D, FilterMode, RenderTexture and Sprite (engine not
// available here): textures hold their size and pixels; nothing is drawn, so a render texture keeps the
// pixels it was created with (transparent black). Images are encoded through StbImageWriteSharp and
// decoded through StbImageSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        // Row 0 is the bottom row, as in Unity.
        internal Color32[] m_Pixels = new Color32[0];

        internal Color32 Pixel(int x, int y) =>
            x >= 0 && y >= 0 && x < width && y < height ? m_Pixels[y * width + x] : default(Color32);

        private protected void Reinitialize(int w, int h)
        {
            width = w;
            height = h;
            m_Pixels = new Color32[w * h];
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) => Reinitialize(width, height);

        public static RenderTexture active { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) => Reinitialize(width, height);

        // Uploads to the graphics card in Unity; the pixels here are already the texture.
        public void Apply() { }

        // Copies a region of RenderTexture.active (the blank screen when none) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Texture from = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int dx = destX + x, dy = destY + y;
                    if (dx >= 0 && dy >= 0 && dx < width && dy < height)
                        m_Pixels[dy * width + dx] = from != null ? from.Pixel(sx + x, sy + y) : default(Color32);
                }
        }

        // A JPEG has no alpha: the red, green and blue of each pixel, top row first as in the file.
        public byte[] EncodeToJPG(int quality)
        {
            var rgb = new byte[width * height * 3];
            for (int y = 0, o = 0; y < height; y++)
                for (int x = 0; x < width; x++, o += 3)
                {
                    Color32 c = m_Pixels[(height - 1 - y) * width + x];
                    rgb[o] = c.r; rgb[o + 1] = c.g; rgb[o + 2] = c.b;
                }
            var jpg = new MemoryStream();
            new ImageWriter().WriteJpg(rgb, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, jpg, quality);
            return jpg.ToArray();
        }

        // The texture that WWW.texture gives for image bytes; undecodable data gives Unity's 8x8 placeholder size.
        internal static Texture2D Decode(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return new Texture2D(8, 8); }     // StbImageSharp throws a plain Exception
            var texture = new Texture2D(image.Width, image.Height);
            for (int y = 0, o = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++, o += 4)
                    texture.m_Pixels[(image.Height - 1 - y) * image.Width + x] = new Color32(image.Data[o], image.Data[o + 1], image.Data[o + 2], image.Data[o + 3]);
            return texture;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }
}
