// Stand-in for UnityEngine (rendering): textures and sprites. Texture2D keeps real pixels; nothing is drawn. Not the real engine.
using System;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    // Pixels are kept row by row from the bottom left, as the engine does. A new texture is white.
    public class Texture2D : Texture
    {
        private Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = Color.white;
            }
        }

        private int WrapCoordinate(int value, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp:
                    return Math.Clamp(value, 0, size - 1);
                case TextureWrapMode.Mirror:
                    {
                        int period = size * 2;
                        int m = ((value % period) + period) % period;
                        return m < size ? m : period - 1 - m;
                    }
                case TextureWrapMode.MirrorOnce:
                    {
                        int m = value < 0 ? -value - 1 : value;
                        return Math.Clamp(m, 0, size - 1);
                    }
                default:
                    return ((value % size) + size) % size;
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0)
            {
                return default(Color);
            }
            return m_Pixels[WrapCoordinate(y, m_Height) * m_Width + WrapCoordinate(x, m_Width)];
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture size.");
            }
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        // Uploads the pixels to the graphics card in the engine; here the pixels are already where they are read from.
        public void Apply()
        {
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot is stored as given; Unity takes a normalised pivot here but reports
            // Sprite.pivot in pixels.
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }
}
