// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: colours, paints,
// rectangles, bitmaps and drawables as plain values, and a canvas that keeps its transform but
// draws nothing.
using System;
using Android.Content.Res;
using Android.Util;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        private Color(int argb)
        {
            this.argb = argb;
        }

        public static Color White
        {
            get { return new Color(unchecked((int)0xFFFFFFFF)); }
        }

        public static Color DarkGray
        {
            get { return new Color(unchecked((int)0xFFA9A9A9)); }
        }

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(((alpha & 0xFF) << 24) | ((red & 0xFF) << 16) | ((green & 0xFF) << 8) | (blue & 0xFF));
        }

        public int ToArgb()
        {
            return argb;
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    public class Paint
    {
        public Paint(PaintFlags flags)
        {
            AntiAlias = (flags & PaintFlags.AntiAlias) != 0;
        }

        public bool AntiAlias { get; set; }

        public float StrokeWidth { get; set; }

        public Color Color { get; set; }

        public float TextSize { get; set; }

        public Align TextAlign { get; set; }

        public void SetStyle(Style style)
        {
        }

        public Shader SetShader(Shader shader)
        {
            return shader;
        }

        public enum Style
        {
            Fill = 0,
            Stroke = 1
        }

        public enum Align
        {
            Left = 0
        }
    }

    public class Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    internal sealed class PointF
    {
        internal PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        internal float X { get; private set; }

        internal float Y { get; private set; }
    }

    public class Shader
    {
        internal Shader()
        {
        }

        public enum TileMode
        {
            Clamp = 0
        }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, Shader.TileMode tile)
        {
        }
    }

    /// <summary>
    /// Draws nothing. Rotate (by quarter turns) and Translate change its transform as on a
    /// phone, so a view can tell where a point it draws at ends up in its own coordinates.
    /// </summary>
    public class Canvas
    {
        // (x, y) maps to (a x + c y + e, b x + d y + f).
        private double a = 1, b = 0, c = 0, d = 1, e = 0, f = 0;

        internal Canvas()
        {
        }

        public void DrawRect(Rect r, Paint paint)
        {
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }

        public void Rotate(float degrees)
        {
            double cos, sin;
            int quarter = (((int)(degrees / 90) % 4) + 4) % 4;
            cos = new[] { 1, 0, -1, 0 }[quarter];
            sin = new[] { 0, 1, 0, -1 }[quarter];
            double na = a * cos + c * sin;
            double nb = b * cos + d * sin;
            double nc = -a * sin + c * cos;
            double nd = -b * sin + d * cos;
            a = na;
            b = nb;
            c = nc;
            d = nd;
        }

        public void Translate(float dx, float dy)
        {
            e += a * dx + c * dy;
            f += b * dx + d * dy;
        }

        internal PointF Map(float x, float y)
        {
            return new PointF((float)(a * x + c * y + e), (float)(b * x + d * y + f));
        }
    }

    public class Bitmap
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal int Width { get; private set; }

        internal int Height { get; private set; }

        /// <summary>
        /// 0: no density was set for this bitmap.
        /// </summary>
        public int Density
        {
            get { return 0; }
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(dstWidth, dstHeight);
        }

        /// <summary>
        /// The stand-in holds no pixels, so there is nothing to free.
        /// </summary>
        public void Recycle()
        {
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Images are not rebuilt here: a resource decodes to a blank 1 x 1 bitmap.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            return new Bitmap(1, 1);
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Something drawable with an intrinsic size (-1: none) and bounds set by its view.
    /// </summary>
    public class Drawable
    {
        private readonly int intrinsicWidth;
        private readonly int intrinsicHeight;

        internal Drawable(int intrinsicWidth, int intrinsicHeight)
        {
            this.intrinsicWidth = intrinsicWidth;
            this.intrinsicHeight = intrinsicHeight;
            Bounds = new Rect(0, 0, 0, 0);
        }

        public int IntrinsicWidth
        {
            get { return intrinsicWidth; }
        }

        public int IntrinsicHeight
        {
            get { return intrinsicHeight; }
        }

        public Rect Bounds { get; set; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
            : base(-1, -1)
        {
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
            : base(bitmap.Width, bitmap.Height)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }

        public void SetTargetDensity(DisplayMetrics metrics)
        {
        }
    }
}
