// Plain stand-in for Unity's textures: CPU pixel arrays, row 0 at the bottom. JPEG encoding hands
// on to BitMiracle.LibJpeg.NET.
using System;
using System.IO;
using System.Linq;
using BitMiracle.LibJpeg;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public partial class Texture : Object
    {
        internal Color[] pixels;

        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;

        protected void Allocate(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        internal void Fill(Color color)
        {
            Array.Fill(pixels, color);
        }
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            Allocate(width, height);
        }

        /// <summary>
        /// The format and mipChain are ignored: the texture keeps Color values with no conversion
        /// to the requested format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public bool Reinitialize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        /// <summary>
        /// Coordinates past the edges are clamped.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            // Always clamps, whatever wrapMode says; Unity repeats the coordinates instead when
            // wrapMode is Repeat.
            x = Math.Max(0, Math.Min(x, width - 1));
            y = Math.Max(0, Math.Min(y, height - 1));
            return pixels[y * width + x];
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>
        /// Copies source (in pixels of the active render texture) to (destX, destY); a source
        /// reaching past the active target is refused with an error, as in Unity.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture from = RenderTexture.active;
            if (from == null || source.x < 0 || source.y < 0 || source.x + source.width > from.width || source.y + source.height > from.height)
            {
                Debug.LogError("ReadPixels was called to read pixels from system frame buffer, while not inside drawing frame, or out of bounds.");
                return;
            }
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
            {
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                {
                    pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
                }
            }
        }

        /// <summary>
        /// Empty, as the pixels live only in the array; Unity uploads them to the GPU here.
        /// </summary>
        public void Apply(bool updateMipmaps = true)
        {
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            SampleRow[] rows = Enumerable.Range(0, height).Select(r => new SampleRow(Enumerable.Range(0, width)
                .SelectMany(x =>
                {
                    Color32 c = pixels[(height - 1 - r) * width + x];
                    return new[] { c.r, c.g, c.b };
                }).ToArray(), width, 8, 3)).ToArray();
            using (JpegImage image = new JpegImage(rows, Colorspace.RGB))
            using (MemoryStream stream = new MemoryStream())
            {
                image.WriteJpeg(stream, new CompressionParameters { Quality = quality });
                return stream.ToArray();
            }
        }
    }

    public partial class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            Allocate(width, height);
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth)
        {
        }

        public bool Create()
        {
            return true;
        }

        public void Release()
        {
        }
    }
}
