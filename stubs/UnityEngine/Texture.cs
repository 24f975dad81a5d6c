// Stand-in for the Unity engine's textures: pixels are kept in memory; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;
        public TextureFormat format { get; }
        public bool mipmap { get; }
        public bool isReadable { get; private set; } = true;
        /// <summary>The pixels last uploaded by Apply, as a screen would show them.</summary>
        public Color[] UploadedPixels { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            mipmap = mipChain;
            m_pixels = new Color[width * height];
        }

        /// <summary>Reads RGBA32 bytes, row by row from the bottom row up.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            // Four bytes are read per pixel whatever the format; Unity reads data in the texture's
            // own format.
            if (data.Length < m_pixels.Length * 4) throw new ArgumentException("Not enough data provided");
            for (int i = 0; i < m_pixels.Length; i++)
                m_pixels[i] = new Color(data[i * 4] / 255f, data[i * 4 + 1] / 255f, data[i * 4 + 2] / 255f, data[i * 4 + 3] / 255f);
        }

        public Color[] GetPixels() { CheckReadable(); return (Color[])m_pixels.Clone(); }
        /// <summary>
        /// An array of any length is accepted and replaces the pixels; Unity rejects one shorter
        /// than width × height.
        /// </summary>
        public void SetPixels(Color[] colors) { CheckReadable(); m_pixels = (Color[])colors.Clone(); }
        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
            CheckReadable();
            UploadedPixels = (Color[])m_pixels.Clone();
            if (makeNoLongerReadable) isReadable = false;
        }
        void CheckReadable() { if (!isReadable) throw new InvalidOperationException($"Texture '{name}' is not readable"); }
    }
}
