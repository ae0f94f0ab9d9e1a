// Stand-in for Mono.Android's Android.Text: the text paint (a paint that draws nothing).
using Android.Graphics;

namespace Android.Text
{
    public class TextPaint : Paint
    {
        public TextPaint(PaintFlags flags)
            : base(flags)
        {
        }
    }
}
