/*
 * A SeekBar that maps its integer progress onto a float range in steps of 0.01 and handles touch
 * itself. A touch starts a drag only when it lands on the thumb. Moves and the release then set
 * progress from the finger's X position, with ThumbDown raised at the start of the drag and
 * ThumbUp on release. A ProgressChanged handler reverts any progress change that did not come from
 * touch or from the CurrentValue setter, using the isdown, isup and oldProgress fields it shares
 * with OnTouchEvent. OnDraw paints a thin two-part track before the base class draws the thumb.
 */
using System;
using System.Linq;
using Android.Widget;
using Android.Util;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content;
using Android.Views;
using static Android.Views.GestureDetector;
using static Android.Views.View;

namespace TouchController.ui
{
    /// <summary>
    /// 增强进度条，支持竖向滑块，比例值
    /// </summary>
    public class MySeekBar : SeekBar
    {
        /// <summary>
        /// Can be set only from inside the assembly. This class stores the value but does not use
        /// it in its own drawing.
        /// </summary>
        public float MaskHeight { get; internal set; } = 1;
        /// <summary>
        /// 最大值
        /// </summary>
        float mMaxValue = 100;
        /// <summary>
        /// 最大值
        /// </summary>
        public float MaxValue
        {
            get
            {
                return mMaxValue;
            }
            set
            {
                mMaxValue = value;
                // Each unit of the range takes 100 progress steps, so MinValue -70 and MaxValue 20
                // give Max 9000. The other bound is read as it stands at that moment, so Max is
                // final only once both bounds are set.
                Max = (int)((mMaxValue - mMinValue) * 100);
            }
        }
        /// <summary>
        /// 最小值
        /// </summary>
        float mMinValue;
        /// <summary>
        /// 最小值
        /// </summary>
        public float MinValue
        {
            get
            {
                return mMinValue;
            }
            set
            {
                mMinValue = value;
                Max = (int)((mMaxValue - mMinValue) * 100);
            }
        }

        /// <summary>
        /// 滑块图片
        /// </summary>
        public Drawable MyThumb;

        private OnGestureListener gestureListener;
        private GestureDetector gestureDetector;

        private bool _showPercent;
        /// <summary>
        /// 是否使用百分比控制
        /// </summary>
        public bool ShowPercent
        {
            get
            { return _showPercent; }
            set { _showPercent = value; }
        }
        /// <summary>
        /// 当前值
        /// </summary>
        public float CurrentValue
        {
            // The inverse of GetProgressFromValue. With range -70..20 and Max 9000, progress 4500
            // gives -25.
            get { return (Progress * (mMaxValue - mMinValue) / Max) + mMinValue; }
            set
            {
                // isup marks the change as intended, so the ProgressChanged handler keeps it
                // instead of restoring oldProgress.
                isup = true;
                Progress = GetProgressFromValue(value);
            }
        }

        public MySeekBar(Context context)
            : base(context)
        {
            Init(context);
        }

        public MySeekBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init(context);
        }

        public MySeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init(context);
        }

        public MySeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
    : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init(context);
        }


        public virtual void Init(Context context)
        {
            Console.WriteLine("进入Init");
            // Until MaxValue or MinValue is set, CurrentValue spreads the default range 0..100
            // over these 1000 steps, which is 0.1 per step.
            Max = 1000;
            gestureListener = new OnGestureListener(this);
            gestureDetector = new GestureDetector(context, gestureListener);
            this.ProgressChanged += (s, e) =>
            {
                // When a thumb is set, a change is kept only while a drag is under way or after
                // isup was raised, and isup is then cleared. Any other change is undone by writing
                // oldProgress back.
                if (MyThumb != null)
                {
                    if (isup || isdown)
                    {
                        isup = false;
                        oldProgress = Progress;
                    }
                    else
                    {
                        Progress = oldProgress;
                    }

                    this.Invalidate();
                    this.OnSizeChanged(this.Width, this.Height, 0, 0);
                }
            };

        }

        public MySeekBar(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// 当用户抬起滑块时发生
        /// </summary>
        public event EventHandler ThumbUp;
        /// <summary>
        /// 当用户按下滑块时发生
        /// </summary>
        public event EventHandler ThumbDown;

        /// <summary>
        /// 鼠标按下
        /// </summary>
        bool isdown;
        bool isup;   //设置seekbar自动滑动
        int oldProgress;

        public override bool OnTouchEvent(MotionEvent e)
        {
            // The touch is not handled when there is no thumb drawable or the control is disabled.
            if (this.MyThumb == null)
                return false;
            if (!this.Enabled)
            {
                return false;
            }

            Drawable thumb = MyThumb;
            int thumbW = thumb.IntrinsicWidth;
            int thumbH = thumb.IntrinsicHeight;
            int halfWidth = thumbW / 2;
            int mWidth = this.Width - thumbW;
            // The thumb's centre X in pixels: the travel is the width minus one thumb, offset by
            // half a thumb. For example, width 400, thumb 40 and progress 4500 of 9000 give 4500 *
            // 360 / 9000 + 20 = 200.
            int thumbX = this.Progress * mWidth / this.Max + halfWidth;
            Rect bound = thumb.Bounds;

            int bound_ThumbTop = bound.Top;
            int bound_ThumbBottom = bound.Bottom;
            float X = e.GetX();

            Rect thumb_rect = new Rect(thumbX - halfWidth, bound_ThumbTop, thumbX + halfWidth, bound_ThumbBottom);

            switch (e.Action)
            {
                case MotionEventActions.Down:   //鼠标按下
                    // A press that misses the thumb horizontally is consumed but starts no drag,
                    // so the moves that follow are ignored.
                    if ((X < thumb_rect.Left) || (X > thumb_rect.Right))
                    {
                        return true;
                    }
                    isup = false;
                    isdown = true;
                    oldProgress = Progress;

                    if (ThumbDown != null)
                    {
                        ThumbDown(this, null);
                    }
                    break;
                case MotionEventActions.Up:     //鼠标抬起
                    if (isdown)
                    {
                        isup = true;
                        isdown = false;
                        // Progress is X as a fraction of the full width, clamped to 0..Max. With
                        // width 400 and Max 9000, X 100 gives 2250.
                        Progress = Math.Max(Math.Min((int)(Max * X / Width), Max), 0);
                        // Raised once the final position is set, so the release sends that value.
                        if (ThumbUp != null)
                        {
                            ThumbUp(this, null);
                        }
                    }
                    else
                    {
                        // A release without a drag sets progress with both flags cleared, so the
                        // handler in Init puts oldProgress back.
                        isup = false;
                        isdown = false;
                        Progress = Math.Max(Math.Min((int)(Max * X / Width), Max), 0);
                        return true;
                    }
                    break;
                case MotionEventActions.Move:   //鼠标拖动
                    // Moves count only during a drag that started on the thumb.
                    if (!isdown)
                        return true;
                    if (isdown)
                    {
                        Progress = Math.Max(Math.Min((int)(Max * X / Width), Max), 0);
                    }

                    break;
            }
            return true;
        }

        public override void SetThumb(Drawable thumb)
        {
            base.SetThumb(thumb);
            MyThumb = thumb;
        }
        public int GetProgressFromValue(float value)
        {
            // The cast truncates toward zero, so a value between two steps lands on the lower step
            // when it is above MinValue.
            return (int)((value - mMinValue) / (mMaxValue - mMinValue) * Max);
        }

        public float GetValueFromProgress(int progress)
        {
            return progress * (mMaxValue - mMinValue) / Max + mMinValue;
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (MyThumb == null)
                return;
            int thumbW = MyThumb.IntrinsicWidth;
            int thumbH = MyThumb.IntrinsicHeight;
            float halfWidth = thumbW / 2;

            int backHeight = 3;
            int backTop = Height / 2 - 1;
            int backBottom = backTop + backHeight;

            int backLeft = (int)halfWidth;
            // The plain track runs from the left edge to a point that moves left as progress
            // grows, and the second rectangle fills from there to the right. At progress 0 the
            // first rectangle covers the whole travel; at Max it has zero width and only the
            // second is drawn.
            int backRight = (Width - thumbW) * (Max - Progress) / Max + (int)halfWidth;

            var backRect = new Rect(backLeft, backTop, backRight, backBottom);

            int progressLeft = backRight;
            int progressRight = Width - (int)halfWidth;

            var progressRect = new Rect(progressLeft, backTop, progressRight, backBottom);

            canvas.DrawRect(backRect, AppResource.mRectPaint1);
            canvas.DrawRect(progressRect, AppResource.mRectPaint2);
            base.OnDraw(canvas);
        }
        /// <summary>
        /// Keeps a reference to the seek bar but overrides no callbacks, so the detector built in
        /// Init has default behaviour.
        /// </summary>
        private class OnGestureListener : GestureDetector.SimpleOnGestureListener
        {
            MySeekBar _sb;
            public OnGestureListener(MySeekBar sb)
            {
                _sb = sb;
            }
        }
    }
}
