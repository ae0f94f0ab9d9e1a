using Android.Content;
using Android.Util;

namespace TouchController.ui
{
    /// <summary>
    /// Tick strip beside a fader; the fader draws the ticks when OnDraw raises DrawEvent.
    /// </summary>
    public class TickBar : MyView
    {
        public TickBar(Context context) : base(context)
        {
        }

        public TickBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TickBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }
    }
}
