// Stand-in for the engine's Texture2D (UnityEngine), written from the calls the project makes.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// A CPU-side pixel array. Row 0 is the bottom row, as in the engine. Apply uploads nothing.
    /// </summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        /// <summary>
        /// The mipChain and linear arguments are ignored in this stub, and the format is only
        /// recorded. Unity allocates mip levels and stores pixels at the format's precision, so an
        /// RGBA32 texture there rounds each colour to bytes, while this array keeps full floats.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Resize(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[Math.Max(0, w) * Math.Max(0, h)];
        }

        // Repeat wraps coordinates around the texture; the other modes clamp them to the edge.
        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, width - 1);
                y = Mathf.Clamp(y, 0, height - 1);
            }
            return y * width + x;
        }

        public Color GetPixel(int x, int y)
        {
            return pixels.Length == 0 ? new Color(0f, 0f, 0f, 0f) : pixels[Index(x, y)];
        }

        // Writes outside the texture are dropped.
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }

        /// <summary>
        /// Decodes PNG or JPEG data, taking the image's size and pixels (PNG becomes RGBA32, JPEG
        /// RGB24). Returns false, leaving the texture as it was, when the data is not an image.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            // markNonReadable is ignored in this stub, so the pixels stay readable; in Unity, true
            // frees the CPU copy after loading.
            if (data == null || data.Length == 0)
            {
                return false;
            }
            try
            {
                using (var stream = new MemoryStream(data))
                using (var bitmap = new Bitmap(stream))
                {
                    int w = bitmap.Width;
                    int h = bitmap.Height;
                    var argb = new int[w * h];
                    BitmapData locked = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    try
                    {
                        for (int row = 0; row < h; row++)
                        {
                            Marshal.Copy(IntPtr.Add(locked.Scan0, row * locked.Stride), argb, row * w, w);
                        }
                    }
                    finally
                    {
                        bitmap.UnlockBits(locked);
                    }
                    format = bitmap.RawFormat.Equals(ImageFormat.Jpeg) ? TextureFormat.RGB24 : TextureFormat.RGBA32;
                    Resize(w, h);
                    for (int row = 0; row < h; row++)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            int p = argb[row * w + x];
                            pixels[(h - 1 - row) * w + x] = new Color32((byte)(p >> 16), (byte)(p >> 8), (byte)p, (byte)(p >> 24));
                        }
                    }
                    return true;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
