using Android.Content;
using Android.Util;
using Android.Widget;

namespace TouchController.ui
{
    /// <summary>
    /// A checkable text item of a SelectBox; Index tells the items apart (a preset slot, a
    /// product id, a language entry).
    /// </summary>
    public class FileItem : CompoundButton
    {
        public int Index { get; set; }

        public FileItem(Context context) : base(context)
        {
        }

        public FileItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FileItem(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }
    }
}
