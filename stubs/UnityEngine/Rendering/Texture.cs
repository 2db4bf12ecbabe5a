// Engine stand-in: textures; Texture2D keeps its pixels, a render texture a blank buffer.
using System;
using StandIn;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }

        public int height { get; internal set; }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture _active;

        internal Color[] _pixels;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            name = string.Empty;
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
            _pixels = new Color[Math.Max(0, width) * Math.Max(0, height)];
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        // What ReadPixels reads from; null is the screen.
        public static RenderTexture active
        {
            get { return _active; }
            set { _active = value; }
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && _active == temp)
            {
                _active = null;
            }
        }

        internal static void ResetActive()
        {
            _active = null;
        }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("Texture dimensions must be positive.");
            }
            name = string.Empty;
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height)
            {
                _pixels[y * width + x] = color;
            }
        }

        // Copies a rectangle of the active render texture (or the screen, which stays blank) to
        // the given place in this texture; both have their origin at the bottom left.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            int fromWidth = from != null ? from.width : Screen.width;
            int fromHeight = from != null ? from.height : Screen.height;
            int x0 = (int)source.x;
            int y0 = (int)source.y;
            int w = (int)source.width;
            int h = (int)source.height;
            if (x0 < 0 || y0 < 0 || x0 + w > fromWidth || y0 + h > fromHeight)
            {
                Debug.LogError("Trying to read pixel out of bounds");
            }
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int sx = x0 + x;
                    int sy = y0 + y;
                    if (sx < 0 || sy < 0 || sx >= fromWidth || sy >= fromHeight)
                    {
                        continue;
                    }
                    Color color = from != null ? from._pixels[sy * fromWidth + sx] : default(Color);
                    SetPixel(destX + x, destY + y, color);
                }
            }
        }

        // Nothing to upload: the pixels are already where they are read from.
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            return Png.Encode(width, height, _pixels);
        }

        // Takes the size and pixels of a PNG image; false, and unchanged, for other data.
        public bool LoadImage(byte[] data)
        {
            if (!Png.Decode(data, out int w, out int h, out Color[] pixels))
            {
                return false;
            }
            width = w;
            height = h;
            _pixels = pixels;
            return true;
        }
    }
}
