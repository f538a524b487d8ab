// Stand-in for ZXing.Net's Android build: a BarcodeWriter and BitmapRenderer that draw into an Android.Graphics.Bitmap.
using Android.Graphics;
using ZXing.Common;

namespace ZXing
{
	public class BarcodeWriter : BarcodeWriter<Bitmap>
	{
	}
}

namespace ZXing.Rendering
{
	public class BitmapRenderer : IBarcodeRenderer<Bitmap>
	{
		public Color Foreground { get; set; } = Color.Black;

		public Color Background { get; set; } = Color.White;

		public Bitmap Render (BitMatrix matrix, BarcodeFormat format, string content)
		{
			return Render (matrix, format, content, null);
		}

		public Bitmap Render (BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
		{
			var pixels = new int [matrix.Width * matrix.Height];
			for (int y = 0; y < matrix.Height; y++)
				for (int x = 0; x < matrix.Width; x++)
					pixels [y * matrix.Width + x] = matrix [x, y] ? Foreground.ToArgb () : Background.ToArgb ();
			return Bitmap.CreateBitmap (pixels, matrix.Width, matrix.Height, Bitmap.Config.Argb8888);
		}
	}
}
