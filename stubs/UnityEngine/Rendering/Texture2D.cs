// Stand-in for UnityEngine.Texture2D (Unity 4 API), headless: a real RGBA pixel array, rows from the bottom up; PNG/JPG through StbImageSharp/StbImageWriteSharp; reading the screen or a render texture reads a frame where nothing was drawn but the cameras' clear colour.
using System;
using System.IO;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private int w;
        private int h;
        private TextureFormat textureFormat;
        private byte[] pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        /// <summary>
        /// The mipmap argument is ignored and no mip levels are kept, unlike Unity, which builds a
        /// mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Texture dimensions must not be negative");
            }
            w = width;
            h = height;
            textureFormat = format;
            pixels = new byte[width * height * 4];
        }

        public override int width
        {
            get { return w; }
        }

        public override int height
        {
            get { return h; }
        }

        public TextureFormat format
        {
            get { return textureFormat; }
        }

        /// <summary>
        /// Out-of-range coordinates always wrap around here, whatever the texture's wrap mode,
        /// while Unity clamps or repeats them according to wrapMode; for example, x = -1 on a width
        /// of 8 gives -1 % 8 = -1, plus 8, so column 7 is read.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            if (w == 0 || h == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            int i = PixelIndex(Wrap(x, w), Wrap(y, h));
            return new Color(ToFloat(pixels[i]), ToFloat(pixels[i + 1]), ToFloat(pixels[i + 2]), ToFloat(pixels[i + 3]));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (w == 0 || h == 0)
            {
                return;
            }
            Store(PixelIndex(Wrap(x, w), Wrap(y, h)), ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a));
        }

        public Color[] GetPixels()
        {
            int count = w * h;
            Color[] colors = new Color[count];
            for (int p = 0; p < count; p++)
            {
                int i = p * 4;
                colors[p] = new Color(ToFloat(pixels[i]), ToFloat(pixels[i + 1]), ToFloat(pixels[i + 2]), ToFloat(pixels[i + 3]));
            }
            return colors;
        }

        public void SetPixels(Color[] colors)
        {
            int count = w * h;
            if (colors == null || colors.Length < count)
            {
                Debug.LogError("SetPixels: size of data to be filled was larger than array");
                return;
            }
            for (int p = 0; p < count; p++)
            {
                Color c = colors[p];
                Store(p * 4, ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
            }
        }

        public Color32[] GetPixels32()
        {
            int count = w * h;
            Color32[] colors = new Color32[count];
            for (int p = 0; p < count; p++)
            {
                int i = p * 4;
                colors[p] = new Color32(pixels[i], pixels[i + 1], pixels[i + 2], pixels[i + 3]);
            }
            return colors;
        }

        public void SetPixels32(Color32[] colors)
        {
            int count = w * h;
            if (colors == null || colors.Length < count)
            {
                Debug.LogError("SetPixels32: size of data to be filled was larger than array");
                return;
            }
            for (int p = 0; p < count; p++)
            {
                Color32 c = colors[p];
                Store(p * 4, c.r, c.g, c.b, c.a);
            }
        }

        /// <summary>
        /// Apply does nothing in this stub because the pixels live only in this array and are read
        /// from it directly, while in Unity Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>
        /// makeNoLongerReadable is ignored, so the texture stays readable afterwards, unlike Unity,
        /// where the system-memory copy is released and later pixel reads fail.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>
        /// The format and pixels are left unchanged, unlike Unity, which converts the texture to a
        /// compressed format and changes its format property to match.
        /// </summary>
        public void Compress(bool highQuality)
        {
        }

        /// <summary>
        /// Only the width and height of source are used and its x and y are ignored, because the
        /// read frame is one flat colour; Unity copies the real pixels of that rectangle.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Fill(source, destX, destY, RenderTexture.active != null ? RenderTexture.active.content : Camera.screenColor);
        }

        internal void Fill(Rect source, int destX, int destY, Color color)
        {
            int rw = (int)source.width;
            int rh = (int)source.height;
            for (int y = 0; y < rh; y++)
            {
                int ty = destY + y;
                if (ty < 0 || ty >= h)
                {
                    continue;
                }
                for (int x = 0; x < rw; x++)
                {
                    int tx = destX + x;
                    if (tx < 0 || tx >= w)
                    {
                        continue;
                    }
                    Store(PixelIndex(tx, ty), ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a));
                }
            }
        }

        public bool LoadImage(byte[] data)
        {
            int width, height;
            byte[] rgba;
            bool isJpg;
            if (!ImageCodec.Decode(data, out width, out height, out rgba, out isJpg))
            {
                SetImage(8, 8, null, TextureFormat.ARGB32);
                for (int p = 0; p < 64; p++)
                {
                    Store(p * 4, 255, 0, 0, 255);
                }
                return false;
            }
            SetImage(width, height, rgba, isJpg ? TextureFormat.RGB24 : TextureFormat.ARGB32);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            return ImageCodec.EncodePng(w, h, pixels, textureFormat == TextureFormat.RGB24 ? 3 : 4);
        }

        internal void SetImage(int width, int height, byte[] rgba, TextureFormat format)
        {
            w = width;
            h = height;
            textureFormat = format;
            pixels = rgba ?? new byte[width * height * 4];
            if (rgba != null && format == TextureFormat.RGB24)
            {
                int count = width * height;
                for (int p = 0; p < count; p++)
                {
                    int i = p * 4;
                    Store(i, pixels[i], pixels[i + 1], pixels[i + 2], pixels[i + 3]);
                }
            }
        }

        private void Store(int i, byte r, byte g, byte b, byte a)
        {
            switch (textureFormat)
            {
                case TextureFormat.RGB24:
                    a = 255;
                    break;
                case TextureFormat.Alpha8:
                    r = 255;
                    g = 255;
                    b = 255;
                    break;
            }
            pixels[i] = r;
            pixels[i + 1] = g;
            pixels[i + 2] = b;
            pixels[i + 3] = a;
        }

        private int PixelIndex(int x, int y)
        {
            return (y * w + x) * 4;
        }

        private static int Wrap(int v, int size)
        {
            int m = v % size;
            return m < 0 ? m + size : m;
        }

        private static float ToFloat(byte b)
        {
            return b / 255f;
        }

        internal static byte ToByte(float f)
        {
            if (f <= 0f || float.IsNaN(f))
            {
                return 0;
            }
            if (f >= 1f)
            {
                return 255;
            }
            return (byte)(f * 255f + 0.5f);
        }
    }

    internal static class ImageCodec
    {
        public static bool Decode(byte[] data, out int width, out int height, out byte[] rgba, out bool isJpg)
        {
            width = 0;
            height = 0;
            rgba = null;
            isJpg = data != null && data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            if (data == null || data.Length == 0)
            {
                return false;
            }
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null || image.Width <= 0 || image.Height <= 0)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            rgba = FlipRows(image.Data, width, height, 4);
            return true;
        }

        public static byte[] EncodePng(int width, int height, byte[] rgba, int components)
        {
            byte[] flipped = FlipRows(rgba, width, height, 4);
            byte[] data = flipped;
            if (components == 3)
            {
                data = new byte[width * height * 3];
                for (int p = 0, count = width * height; p < count; p++)
                {
                    data[p * 3] = flipped[p * 4];
                    data[p * 3 + 1] = flipped[p * 4 + 1];
                    data[p * 3 + 2] = flipped[p * 4 + 2];
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                StbImageWriteSharp.ImageWriter writer = new StbImageWriteSharp.ImageWriter();
                writer.WritePng(data, width, height,
                    components == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha,
                    stream);
                return stream.ToArray();
            }
        }

        public static byte[] FlipRows(byte[] src, int width, int height, int components)
        {
            int stride = width * components;
            byte[] dst = new byte[stride * height];
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(src, y * stride, dst, (height - 1 - y) * stride, stride);
            }
            return dst;
        }
    }
}
