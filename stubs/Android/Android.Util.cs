// Stand-in for Mono.Android's Android.Util: the attribute set a layout passes to a view's constructor
// and the display metrics of the phone's screen.
namespace Android.Util
{
    /// <summary>
    /// The attributes of a layout element, read by the views the inflater builds.
    /// </summary>
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}
