using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace TouchController.ui
{
    /// <summary>
    /// Tick strip beside a fader; the fader draws the ticks when OnDraw raises DrawEvent.
    /// </summary>
    public class TickBar : View
    {
        public event Action<Canvas> DrawEvent;

        public TickBar(Context context) : base(context)
        {
        }

        public TickBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TickBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (DrawEvent != null)
            {
                DrawEvent(canvas);
            }
        }
    }
}
