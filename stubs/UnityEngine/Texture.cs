// Stands in for Unity's engine types UnityEngine.Texture, Texture2D, RenderTexture, Sprite and TextureFormat (pixels kept, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored: only one pixel level is kept, where Unity builds mipmaps when it is
        /// true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Init(width, height);
        }

        private void Init(int w, int h)
        {
            width = w;
            height = h;
            m_Pixels = new Color[w * h];
        }

        public TextureFormat format { get; private set; }

        internal override Object CloneAsset()
        {
            Texture2D t = (Texture2D)base.CloneAsset();
            t.m_Pixels = (Color[])m_Pixels.Clone();
            return t;
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return Color.clear;
            // Out-of-range coordinates are always clamped here, whereas Unity clamps or repeats
            // them by the texture's wrap mode.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return m_Pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_Pixels[y * width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        public void SetPixels32(Color32[] colors) { SetPixels(Array.ConvertAll(colors, c => (Color)c)); }

        /// <summary>
        /// Empty here because pixels live only in the array, whereas Unity's Apply uploads the
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public bool Resize(int width, int height)
        {
            Init(width, height);
            return true;
        }

        /// <summary>Packs the textures into this one, shelf by shelf, and gives each one's rectangle in 0-1 units.</summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding) { return PackTextures(textures, padding, 2048); }

        /// <summary>
        /// Unity scales textures down when they exceed maximumAtlasSize; this stub keeps them full
        /// size and crops any pixels past the edge of the square atlas.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            int size = 1;
            List<Vector2Int> pos;
            while (!Place(textures, padding, size, out pos) && size < maximumAtlasSize) size *= 2;
            Init(size, size);
            Rect[] rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D t = textures[i];
                for (int y = 0; y < t.height && pos[i].y + y < size; y++)
                {
                    for (int x = 0; x < t.width && pos[i].x + x < size; x++) m_Pixels[(pos[i].y + y) * size + pos[i].x + x] = t.m_Pixels[y * t.width + x];
                }
                rects[i] = new Rect((float)pos[i].x / size, (float)pos[i].y / size, (float)t.width / size, (float)t.height / size);
            }
            return rects;
        }

        private static bool Place(Texture2D[] textures, int padding, int size, out List<Vector2Int> pos)
        {
            pos = new List<Vector2Int>();
            int x = 0, y = 0, row = 0;
            bool fits = true;
            foreach (Texture2D t in textures)
            {
                if (x > 0 && x + t.width > size)
                {
                    x = 0;
                    y += row + padding;
                    row = 0;
                }
                if (x + t.width > size || y + t.height > size) fits = false;
                pos.Add(new Vector2Int(x, y));
                x += t.width + padding;
                row = Math.Max(row, t.height);
            }
            return fits;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }

        /// <summary>pivot is given relative (0-1) and kept in pixels, as Unity does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture != null ? texture.name : "" };
        }
    }
}
