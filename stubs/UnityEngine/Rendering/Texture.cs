// Stand-in for Unity's UnityEngine.Texture and Texture2D: sized pixel buffers kept in memory; nothing is uploaded.
using System;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        BGRA32 = 14,
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public TextureFormat format { get; }

        // For blank placeholder assets: 0 x 0.
        internal Texture2D()
            : this(0, 0)
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        /// <summary>
        /// mipChain and linear are ignored here, so no mip levels or colour space are kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            m_Pixels = new Color[Math.Max(0, width * height)];
        }

        public override int width { get => base.width; set { } }
        public override int height { get => base.height; set { } }

        /// <summary>
        /// Coordinates outside the texture give Color.clear here; Unity clamps or repeats them by
        /// the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return Color.clear;
            return m_Pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            m_Pixels[y * width + x] = color;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[Math.Max(0, blockWidth * blockHeight)];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }
    }
}
