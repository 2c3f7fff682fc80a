// Stand-in for Android.Graphics, Android.Graphics.Drawables, Android.Text and Android.Text.Style:
// pictures held as their encoded bytes and size, colours, and the drawing calls the app makes
// (which draw nothing). Only what the app calls.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Android.Graphics
{
    /// <summary>A picture: the encoded bytes of a PNG or JPEG and its size, read from the header.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal readonly byte[] Bytes;

        internal Bitmap(byte[] bytes, int width, int height, string name = null)
        {
            Bytes = bytes;
            Width = width;
            Height = height;
            Name = name;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>The drawable a bitmap was decoded from, when it came from the app's resources.</summary>
        internal string Name { get; private set; }

        public enum CompressFormat
        {
            Jpeg,
            Png
        }

        /// <summary>Writes the picture's bytes.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Format and quality are ignored; the bytes the bitmap was decoded from are written
            // unchanged, where Android would re-encode the pixels.
            stream.Write(Bytes, 0, Bytes.Length);
            return true;
        }

        public static Bitmap CreateBitmap(Bitmap src)
        {
            return src == null ? null : new Bitmap(src.Bytes, src.Width, src.Height, src.Name);
        }

        /// <summary>
        /// This does nothing, and the bitmap stays usable afterwards. Android frees the pixels.
        /// </summary>
        public void Recycle()
        {
        }

        public override string ToString()
        {
            return Name ?? string.Format("picture {0}x{1}", Width, Height);
        }

        /// <summary>The size from a PNG's IHDR or a JPEG's start-of-frame; null for anything else.</summary>
        internal static Bitmap Decode(byte[] data)
        {
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                return new Bitmap(data, BigEndian(data, 16, 4), BigEndian(data, 20, 4));
            if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    int marker = data[i + 1];
                    int length = BigEndian(data, i + 2, 2);
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return new Bitmap(data, BigEndian(data, i + 7, 2), BigEndian(data, i + 5, 2));
                    i += 2 + length;
                }
            }
            return null;
        }

        static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
                value = (value << 8) | data[offset + i];
            return value;
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int OutHeight { get; set; }

            public int OutWidth { get; set; }

            public int InSampleSize { get; set; }
        }

        public static Bitmap DecodeFile(string pathName)
        {
            return File.Exists(pathName) ? Bitmap.Decode(File.ReadAllBytes(pathName)) : null;
        }

        public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Task.FromResult(Bitmap.Decode(bytes));
        }

        /// <summary>A drawable of the app, known by its name; it has no bytes.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            // Android decodes the drawable's pixels; this gives a zero-sized bitmap with no bytes,
            // named after the resource.
            return new Bitmap(new byte[0], 0, 0, Android.Content.Res.Resources.NameOf("Drawable", id));
        }
    }

    /// <summary>A colour as alpha, red, green and blue.</summary>
    public struct Color
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public byte A { get; set; }

        internal byte R;

        internal byte G;

        internal byte B;

        public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }

        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            // Android also accepts colour names such as "red"; here any text that is not hex makes
            // Convert throw.
            var value = Convert.ToUInt32(colorString.TrimStart('#'), 16);
            if (colorString.Length == 7)
                value |= 0xFF000000;
            return new Color(unchecked((int)value));
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public int Width { get; set; }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawText(Java.Lang.ICharSequence text, int start, int end, float x, float y, Paint paint)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public bool AntiAlias { get; set; }

        /// <summary>Ten pixels a character.</summary>
        public float MeasureText(Java.Lang.ICharSequence text, int start, int end)
        {
            // Android measures with the font; here every character counts 10 pixels, so 3
            // characters give 30.
            return (end - start) * 10f;
        }

        public class FontMetricsInt : Java.Lang.Object
        {
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
        }
    }

    public class Point : Java.Lang.Object
    {
        public void Set(int x, int y)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Something to draw, known by its resource name or its colour.</summary>
    public class Drawable : Java.Lang.Object
    {
        readonly string name;

        internal Drawable(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) : base(color.ToString())
        {
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) : base(bitmap == null ? null : bitmap.ToString())
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }
    }
}

namespace Android.Text
{
    /// <summary>The app imports this namespace and calls nothing in it.</summary>
    static class Namespace
    {
    }
}

namespace Android.Text.Method
{
    public class ScrollingMovementMethod : Java.Lang.Object
    {
    }
}

namespace Android.Text.Style
{
    public abstract class ReplacementSpan : Java.Lang.Object
    {
        public abstract int GetSize(Android.Graphics.Paint paint, Java.Lang.ICharSequence text, int start, int end, Android.Graphics.Paint.FontMetricsInt fm);

        public abstract void Draw(Android.Graphics.Canvas canvas, Java.Lang.ICharSequence text, int start, int end, float x, int top, int y, int bottom, Android.Graphics.Paint paint);
    }
}
