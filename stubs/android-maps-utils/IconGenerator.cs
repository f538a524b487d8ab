// Stands in for android-maps-utils' com.google.maps.android.ui.IconGenerator: makes a marker icon bitmap with a text label.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Gms.Maps.Utils.UI
{
	public class IconGenerator : Java.Lang.Object
	{
		readonly float _density;
		Drawable _background;

		public IconGenerator (Context context)
		{
			_density = context.Resources.DisplayMetrics.Density;
		}

		public void SetBackground (Drawable background) => _background = background;

		/// <summary>The stand-in draws every label in one style (black, 14 dp); a style resource changes nothing here.</summary>
		public void SetTextAppearance (int resid)
		{
		}

		/// <summary>The label centred in a box padded by 10 dp; an empty label gives a square box the height of a line.</summary>
		public Bitmap MakeIcon (string text)
		{
			var paint = new Paint (PaintFlags.AntiAlias) { Color = Color.Black, TextSize = 14 * _density, TextAlign = Paint.Align.Center };
			int height = (int) (paint.TextSize + 20 * _density);
			int width = System.Math.Max (height, (int) (paint.MeasureText (text) + 20 * _density));
			var bitmap = Bitmap.CreateBitmap (width, height, Bitmap.Config.Argb8888);
			_background?.SetBounds (0, 0, width, height);
			new Canvas (bitmap).DrawText (text ?? "", width / 2f, (height + paint.TextSize * 0.7f) / 2, paint);
			return bitmap;
		}
	}
}
