/*
 * Creates a set of shared drawing paints once and exposes them as public static fields. It builds
 * a white stroke paint of width 2, three filled paints, a dark gray filled mask paint and a
 * left-aligned text paint. The static constructor runs before the first access to any static
 * member of the class, so callers use the paints directly without any setup. Every field is
 * mutable and shared, so a change made by one caller is seen by all others.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Widget;
using Android.Content;
using TouchController.ui;
using Microsoft.Win32;

namespace TouchController
{
    public class AppResource
    {
        public static Paint mScalePaint = null;
        public static Paint mRectPaint1 = null;
        public static Paint mRectPaint2 = null;
        public static Paint mVUPaint1 = null;
        public static Paint mVUPaintMask = null;
        public static TextPaint mScaleValuePaint = null;
        public static float mScaleValueSize = 15f;
        /// <summary>
        /// Read only once, when the static constructor colors mScaleValuePaint, so assigning it
        /// later does not recolor that paint.
        /// </summary>
        public static Color mScaleValueColor = Color.White;
        static AppResource()
        {
            mScalePaint = new Paint(PaintFlags.AntiAlias);
            mScalePaint.SetStyle(Paint.Style.Stroke);
            mScalePaint.AntiAlias = true;
            mScalePaint.StrokeWidth = 2;
            mScalePaint.Color = Color.White;
            mRectPaint1 = new Paint(PaintFlags.AntiAlias);
            mRectPaint1.SetStyle(Paint.Style.Fill);
            mRectPaint1.AntiAlias = true;
            mRectPaint1.Color = Color.White;

            mRectPaint2 = new Paint(PaintFlags.AntiAlias);
            mRectPaint2.SetStyle(Paint.Style.Fill);
            mRectPaint2.AntiAlias = true;
            mRectPaint2.Color = Color.White;


            // No color is assigned here, so this paint keeps the Paint default until a caller sets
            // one.
            mVUPaint1 = new Paint(PaintFlags.AntiAlias);
            mVUPaint1.SetStyle(Paint.Style.Fill);
            mVUPaint1.AntiAlias = true;


            // Same fill setup as mVUPaint1, but dark gray.
            mVUPaintMask = new Paint(PaintFlags.AntiAlias);
            mVUPaintMask.SetStyle(Paint.Style.Fill);
            mVUPaintMask.AntiAlias = true;
            mVUPaintMask.Color = Color.DarkGray;

            mScaleValuePaint = new TextPaint(PaintFlags.AntiAlias);
            mScaleValuePaint.Color = mScaleValueColor;
            mScaleValuePaint.TextAlign = Android.Graphics.Paint.Align.Left;
 
        }
        
    }
}
