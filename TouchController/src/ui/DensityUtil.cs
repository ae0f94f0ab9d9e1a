/*
 * Converts between density-independent pixels and physical pixels using the screen's display
 * density, rounding to whole pixels.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace TouchController.ui   {
	public class DensityUtil
	{
		public static int DipToPixel(Context context,float dpValue){
		float scale=context.Resources.DisplayMetrics.Density;
		// Adding 0.5 before the cast rounds to nearest for positive input: 10 dp at density 2.75
		// gives 27.5 + 0.5, which becomes 28.
		return (int)(dpValue * scale + 0.5f);
		}
		public static int PixelToDip(Context context,float pxValue){
		float scale=context.Resources.DisplayMetrics.Density;
		return (int)(pxValue / scale + 0.5f);
	}
}
}
