using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace TouchController.ui
{
    /// <summary>
    /// Plain view whose drawing is done by its owner: OnDraw raises DrawEvent with the canvas.
    /// </summary>
    public class MyView : View
    {
        public event Action<Canvas> DrawEvent;

        public MyView(Context context) : base(context)
        {
        }

        public MyView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MyView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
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
