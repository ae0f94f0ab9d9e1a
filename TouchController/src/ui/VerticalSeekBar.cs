/*
 * Turns the stock horizontal SeekBar into a vertical one by swapping the measure specs and sizes
 * it passes to the base, then rotating the canvas before the base draws. Values between MinValue
 * and MaxValue map to progress at 100 steps per unit. Touch input starts a drag only when the
 * press lands on the thumb. The ProgressChanged handler keeps a change only during a drag, right
 * after a release or when set through CurrentValue; any other change snaps back to oldProgress.
 * The bar also draws a tick scale onto a TickBar and a gradient level meter onto a MyView, both
 * placed using the thumb's intrinsic size, so a thumb must be set through SetThumb first.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TouchController.ui
{
    public class VerticalSeekBar : SeekBar
    {
        GestureDetector gestureDetector;
        private OnGestureListener gestureListener;

        public event EventHandler ThumbUp;

        public event EventHandler ThumbDown;

        /// <summary>
        /// Each value unit gets 100 progress steps, so MinValue 0 and MaxValue 100 give Max 10000.
        /// MaxValue must stay above MinValue so Max is positive for the divisions elsewhere.
        /// </summary>
        public float MaxValue { get => mMaxValue; set { mMaxValue = value;Max =(int)((mMaxValue - mMinValue) * 100) ; } }
        /// <summary>
        /// Fraction of the meter bar, measured from its top, that DrawVU covers with the mask
        /// paint; 1 covers the whole bar.
        /// </summary>
        public float MaskHeight { get; internal set; } = 1;
        public float MinValue { get => mMinValue; set { mMinValue = value; Max = (int)((mMaxValue - mMinValue) * 100); } }

        public bool ShowPercent { 
            get => _showPercent; 
            set { _showPercent = value; } }

        /// <summary>
        /// Assigned by SetThumb. While it is null, OnDraw, DrawTick, touch handling and thumb
        /// positioning all return early.
        /// </summary>
        public Drawable MyThumb;

        /// <summary>
        /// Value distance between consecutive ticks drawn by DrawTick.
        /// </summary>
        public int TickStep = 5;
        private float mMaxValue = 100;
        private float mMinValue = 0;
        private bool _showPercent;

        public float CurrentValue
        {
            get
            {
                // Reverses GetProgressFromValue: progress 2500 of Max 10000 on a 0..100 range
                // gives 25.
                return ((Progress * (mMaxValue - mMinValue)) / Max) + mMinValue;
            }
            set
            {
                // Marking the change as a release lets HandleProgressChanged keep it instead of
                // restoring oldProgress.
                isup = true;
                this.Progress = GetProgressFromValue(value);
            }
        }

        //手指按下
        private bool isdown;

        //手指按下后松开
        private bool isup;
        /// <summary>
        /// Last progress accepted by HandleProgressChanged or saved on touch down; any change made
        /// outside a drag or release is reverted to it.
        /// </summary>
        private int oldProgress;

        public VerticalSeekBar(Context context) : base(context)
        {
            Init(context);
        }

        public VerticalSeekBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init(context);
        }

        public VerticalSeekBar(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init(context);
        }

        public VerticalSeekBar(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init(context);
        }

        public virtual void Init(Context context)
        {
            gestureListener = new OnGestureListener(this);
            gestureDetector = new GestureDetector(context, gestureListener);
            // Holds until MaxValue or MinValue is assigned; either setter recomputes Max from the
            // value range.
            Max = 1000;

            ProgressChanged += HandleProgressChanged;
        }

        /// <summary>
        /// Acts as a gate on progress. A change made during a drag or right after a release is kept
        /// and recorded, while any other change is undone. In both cases the thumb is repositioned
        /// and the base track is resized through the swapped OnSizeChanged.
        /// </summary>
        private void HandleProgressChanged(object s, ProgressChangedEventArgs e)
        {
            if (MyThumb != null)
            {
                if (isup || isdown)
                {
                    // Clearing isup means one release admits only the single change it produced.
                    isup = false;
                    oldProgress = Progress;
                    SetThumbPos();
                }
                else
                {
                    Progress = oldProgress;
                    SetThumbPos();
                }
                Invalidate();
                // Reruns the swapped size pass so the base recomputes its track along the view's
                // height.
                OnSizeChanged(Width, Height, 0, 0);
            }

        }

        public VerticalSeekBar(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
                : base(javaReference, transfer)
        {


        }

        public override void SetThumb(Drawable thumb)
        {
            base.SetThumb(thumb);
            this.MyThumb = thumb;
        }

        public int GetProgressFromValue(float value)
        {
            // With range 0..100 and Max 10000, the value 25 maps to 2500; the cast truncates
            // toward zero.
            return (int)((value - mMinValue) / (mMaxValue - mMinValue) * Max);
        }

        public float GetValueFromProgress(int progress)
        {
            return ((progress * (mMaxValue - mMinValue)) / Max) + mMinValue;
        }

        private void drawScaleLine(Canvas canvas, float sx, float sy, float ex, float ey)
        {
            canvas.DrawLine(sx, sy, ex, ey, AppResource.mScalePaint);
        }

        public void DrawTick(TickBar tickbar, Canvas canvas)
        {
            if (MyThumb == null)
            {
                return;
            }
            int w = MyThumb.IntrinsicWidth;
            int h = MyThumb.IntrinsicHeight;
            // Both short and long tick lines start here. This point is set in from the bar by half
            // the width left beside the thumb, less 2 dp.
            float padding_line = (tickbar.Width - h) / 2 - DensityUtil.DipToPixel(Context, 2);
            float padding_line_short = DensityUtil.DipToPixel(Context, 2);

            // Short ticks end halfway between the shared start and the end of the long ticks.
            float padding_line_short2 = (padding_line - padding_line_short) / 2;
            float padding_text = padding_line;

            AppResource.mScaleValuePaint.TextSize = DensityUtil.DipToPixel(Context, 9);


            int lastscale = (int)MinValue;
            while (true)
            {
                // Long, labelled ticks appear at both ends of the range, at zero and at every
                // multiple of 15.
                bool isLong = (lastscale == MaxValue || lastscale == MinValue || lastscale == 0 || (lastscale % 15) == 0);
                // Maps the value linearly from Height - w/2 at MinValue up to w/2 at MaxValue,
                // then shifts it 3 dp down. With Height 500, thumb 40, range 0..100 and value 50,
                // this gives 250 plus 3 dp.
                float y = this.Height - w / 2 - (lastscale - MinValue) * (Height - w) / (MaxValue - MinValue) + DensityUtil.DipToPixel(Context, 3);

                {
                    //左
                    drawScaleLine(canvas, padding_line, y, isLong ? padding_line_short : padding_line_short2, y);

                }
                //文字
                string scaleText = lastscale.ToString();
                if(ShowPercent)
                {
                    // Integer division by 100 undoes the 100-steps-per-unit scale, leaving the
                    // offset from MinValue: on a 0..100 range, tick 40 is progress 4000 and shows
                    // 40.
                    scaleText= (GetProgressFromValue(lastscale) / 100).ToString();
                }

                if (isLong)
                {
                    // The label sits to the right of the lines, lowered by half the text size so
                    // it centers on the tick.
                    canvas.DrawText(scaleText, tickbar.Width - padding_text + 3, y + AppResource.mScaleValueSize / 2, AppResource.mScaleValuePaint);
                }

                if (lastscale >= (int)MaxValue)
                {
                    break;
                }
                // The last step is clamped to the whole part of MaxValue so the top tick is always
                // drawn and the loop ends. If TickStep is 0 or below, the loop never ends unless
                // the first value already reaches it.
                if (lastscale + TickStep > MaxValue)
                {
                    lastscale = (int)MaxValue;
                }
                else
                {
                    lastscale += TickStep;
                }

            }

        }
        protected override void OnDraw(Canvas canvas)
        {
            if (MyThumb == null)
            {
                return;
            }
            int w = MyThumb.IntrinsicWidth;
            int h = MyThumb.IntrinsicHeight;
            int bgLeft = Width / 2 - 1;
            int bgTop = w / 2;
            int bgWidth = 3;
            // The upper segment is the unfilled share of the track. With Height 500, thumb 40 and
            // Progress 250 of 1000, the result is 460*750/1000 = 345, so paint1 covers 20..365 and
            // paint2 covers 365..480.
            int bg1Height = (this.Height - w) * (Max - Progress) / Max;
            int bg2Height = Height - w / 2;
            canvas.DrawRect(new Rect(bgLeft, bgTop, bgLeft + bgWidth, bgTop + bg1Height), AppResource.mRectPaint1);
            canvas.DrawRect(new Rect(bgLeft, bgTop + bg1Height, bgLeft + bgWidth, bg2Height), AppResource.mRectPaint2);
            //现在Canvas内部旋转-90度
            canvas.Rotate(-90);
            //在这个基础上进行平移操作
            canvas.Translate(-(float)Height, 0);
            // The rotation and shift together map base x = 0 to the bottom edge and x = Height to
            // the top, so the stock horizontal drawing grows upward.
            base.OnDraw(canvas);
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {

            // Measures the bar as a horizontal one with the width and height specs exchanged, then
            // swaps the result so the view comes out tall and narrow.
            try
            {
                //宽，高
                base.OnMeasure(heightMeasureSpec, widthMeasureSpec);
                //进度条整体宽高swap
                SetMeasuredDimension(base.MeasuredHeight, base.MeasuredWidth);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            // The base sees the dimensions swapped, so its track length comes from the view's
            // height.
            base.OnSizeChanged(h, w, oldh, oldw);
        }

        /// <summary>
        /// Keeps a reference to the bar but overrides no gesture callbacks.
        /// </summary>
        private class OnGestureListener : GestureDetector.SimpleOnGestureListener
        {
            private VerticalSeekBar _sb;

            public OnGestureListener(VerticalSeekBar sb)
            {
                _sb = sb;
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {

            if (MyThumb == null)
            {
                return false;
            }
            if (!Enabled)
            {
                return false;
            }
            Android.Graphics.Drawables.Drawable d = MyThumb;
            // Track length runs along the height; progressWidth is the thumb's distance from the
            // bottom.
            int _mWidth = Height - PaddingLeft - PaddingRight;
            int progressWidth = (Progress * _mWidth) / Max;

            int w = d.IntrinsicWidth, h = d.IntrinsicHeight;
            int top, bottom;
            Rect mThumbRect = d.Bounds;
            top = mThumbRect.Top;
            bottom = mThumbRect.Bottom;
            // Left and Right hold the thumb's screen y bounds: Left is the lower edge (Height -
            // progressWidth) and Right is the upper edge (Left - w).
            var rect = new Rect(Height - progressWidth, top, Height - progressWidth - w, bottom);
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // A press outside that span is consumed without starting a drag, so both flags
                    // stay clear.
                    if (e.GetY() > rect.Left || e.GetY() < rect.Right)
                        return true;
                    isup = false;
                    isdown = true;
                    // Saved as the drag's baseline; ThumbDown fires before any move.
                    oldProgress = Progress;
                    ThumbDown?.Invoke(this, null);
                    break;
                case MotionEventActions.Up:

                    if (isdown)
                    {
                        isup = true;
                        isdown = false;
                        // Converts y to progress and clamps it. With Height 500 and Max 1000, y
                        // 125 gives 1000 - 250 = 750; a y beyond either edge clamps to 0 or Max.
                        Progress = Math.Max(Math.Min(Max - ((int)(Max * e.GetY() / Height)), Max), 0);
                        // Raised once the final position is set, so the release sends that value.
                        ThumbUp?.Invoke(this, null);
                    }
                    else
                    {

                        // With no drag both flags are clear, so HandleProgressChanged restores
                        // oldProgress and a release off the thumb leaves the value unchanged.
                        isup = false;
                        isdown = false;
                        Progress = Math.Max(Math.Min(Max - ((int)(Max * e.GetY() / Height)), Max), 0);

                        return true;
                    }

                    break;
                case MotionEventActions.Move:
                    // Moves count only after a press that landed on the thumb.
                    if (!isdown)
                    {
                        return true;
                    }

                    Progress = Math.Max(Math.Min(Max - ((int)(Max * e.GetY() / Height)), Max), 0);
                    break;
            }
            return true;
        }

        Android.Graphics.LinearGradient backGradient;

        /// <summary>
        /// Draws a level meter on another view: a gradient bar 10 px wide between the thumb insets,
        /// with the mask paint laid over its top MaskHeight share. It reads MyThumb without a null
        /// check, so a thumb must be set first. It leaves the canvas rotated and shifted the same
        /// way as OnDraw.
        /// </summary>
        internal void DrawVU(MyView vuPannel, Canvas canvas)
        {
            int barWidth = 10;
            int w = MyThumb.IntrinsicWidth;
            int h = MyThumb.IntrinsicHeight;
            int bgLeft = 0;
            int bgTop = w / 2;

            // With a panel height of 500 and a thumb of 40, bgTop is 20; MaskHeight 0.25 then
            // gives 460 * 0.25 + 20 = 135.
            var maskBottom = (int)((vuPannel.Height - w / 2 - bgTop) * MaskHeight) + bgTop;

            int bg2Height = vuPannel.Height - w / 2;

            // Built once from the first call's bar height and reused afterward, so later calls
            // keep that gradient.
            if (backGradient == null)
            {
                backGradient = new LinearGradient(0, 0, 0, bg2Height, new int[]{
                            Color.Argb(255, 0xFF, 0x1C, 0x24).ToArgb(),
                            Color.Argb(255, 0xFF, 0xF7, 0x85).ToArgb(),
                            Color.Argb(255, 0x1C, 0xE3, 0xB8).ToArgb()

                        }, new float[] { 0.075f, 0.2f, 0.3f }, Shader.TileMode.Clamp);

                AppResource.mVUPaint1.SetShader(backGradient);
            }
            canvas.DrawRect(new Rect(bgLeft, bgTop, bgLeft + barWidth, bg2Height), AppResource.mVUPaint1);
            canvas.DrawRect(new Rect(bgLeft, bgTop, bgLeft + barWidth, maskBottom), AppResource.mVUPaintMask);

            //现在Canvas内部旋转-90度
            canvas.Rotate(-90);
            //在这个基础上进行平移操作
            canvas.Translate(-(float)vuPannel.Height, 0);
        }

        /// <summary>
        /// Places the thumb along the unrotated track at the progress share of its length, keeping
        /// its current top and bottom. OnDraw's rotation turns this into a vertical position.
        /// </summary>
        private void SetThumbPos()
        {
            if (MyThumb == null)
            {
                return;
            }

            Android.Graphics.Drawables.Drawable d = MyThumb;

            int _mWidth = Height - PaddingLeft - PaddingRight;
            int w = d.IntrinsicWidth, h = d.IntrinsicHeight;
            int progressWidth = (Progress * _mWidth) / Max;
            int top, bottom;
            Rect mThumbRect = d.Bounds;
            top = mThumbRect.Top;
            bottom = mThumbRect.Bottom;
            d.Bounds = new Rect(progressWidth, top, progressWidth + w, bottom);
        }


        /// <summary>
        /// Decodes a resource and scales it to the given pixel size.
        /// </summary>
        public BitmapDrawable GetNewDrawable(int restId, int dstWidth, int dstHeight)
        {

            Bitmap bitmap = BitmapFactory.DecodeResource(Context.Resources, restId);
            Bitmap scaledBitmap = Bitmap.CreateScaledBitmap(bitmap, dstWidth, dstHeight, true);
            // CreateScaledBitmap can return the source itself when no scaling is needed, so the
            // original is recycled only when a distinct bitmap came back.
            if (scaledBitmap != bitmap)
            {
                bitmap.Recycle();
            }
            BitmapDrawable drawable = new BitmapDrawable(scaledBitmap);
            // A bitmap without density info takes the display's density, so it is not rescaled
            // when drawn.
            if (drawable.Bitmap.Density == 0)
            {
                drawable.SetTargetDensity(Context.Resources.DisplayMetrics);
            }
            return drawable;
        }
    }
}
