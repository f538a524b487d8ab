// Stand-in for Android (Mono.Android): the Android.Graphics surface the app calls, with real pixels through SkiaSharp.
using System;
using System.Globalization;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		internal SKBitmap Sk;
		/// <summary>The text drawn on it, as someone reading the screen sees it.</summary>
		internal string Text;

		internal Bitmap (SKBitmap sk)
		{
			Sk = sk;
		}

		public int Height {
			get => Sk.Height;
			set => Reconfigure (Sk.Width, value);
		}

		public int Width {
			get => Sk.Width;
			set => Reconfigure (value, Sk.Height);
		}

		void Reconfigure (int width, int height)
		{
			var sk = new SKBitmap (width, height);
			using (var canvas = new SKCanvas (sk))
				canvas.DrawBitmap (Sk, 0, 0);
			Sk = sk;
		}

		public bool IsRecycled { get; private set; }

		/// <summary>Frees the pixels; the bitmap must not be drawn afterwards.</summary>
		public void Recycle ()
		{
			// Only the flag is set here: the pixels stay and the bitmap can still be drawn, while
			// Android frees the native pixels and throws when a recycled bitmap is drawn.
			IsRecycled = true;
		}

		public void GetPixels (int[] pixels, int offset, int stride, int x, int y, int width, int height)
		{
			for (int r = 0; r < height; r++)
				for (int c = 0; c < width; c++)
					pixels [offset + r * stride + c] = (int) (uint) Sk.GetPixel (x + c, y + r);
		}

		public static Android.Graphics.Bitmap CreateBitmap (int width, int height, Android.Graphics.Bitmap.Config config)
		{
			// The config argument is not read; the bitmap gets SkiaSharp's default colour type.
			// Android builds it in the config it is given.
			var sk = new SKBitmap (width, height);
			sk.Erase (SKColors.Transparent);
			return new Bitmap (sk);
		}

		/// <summary>Android's colour ints lie in memory as unpremultiplied BGRA: copied in at once, then drawn onto a premultiplied bitmap.</summary>
		public static Android.Graphics.Bitmap CreateBitmap (int[] colors, int width, int height, Android.Graphics.Bitmap.Config config)
		{
			using var src = new SKBitmap (new SKImageInfo (width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
			System.Runtime.InteropServices.Marshal.Copy (colors, 0, src.GetPixels (), width * height);
			var sk = new SKBitmap (width, height);
			sk.Erase (SKColors.Transparent);
			using (var canvas = new SKCanvas (sk))
				canvas.DrawBitmap (src, 0, 0);
			return new Bitmap (sk);
		}

		public static Android.Graphics.Bitmap CreateBitmap (Android.Graphics.Bitmap source, int x, int y, int width, int height) => CreateBitmap (source, x, y, width, height, null, false);

		/// <summary>The region of the source transformed by the matrix, in a bitmap just big enough for the result.</summary>
		public static Android.Graphics.Bitmap CreateBitmap (Android.Graphics.Bitmap source, int x, int y, int width, int height, Android.Graphics.Matrix? m, bool filter)
		{
			var matrix = m?.Sk ?? SKMatrix.Identity;
			var bounds = matrix.MapRect (SKRect.Create (width, height));
			var sk = new SKBitmap ((int) Math.Round (bounds.Width), (int) Math.Round (bounds.Height));
			sk.Erase (SKColors.Transparent);
			using (var canvas = new SKCanvas (sk)) {
				canvas.Translate (-bounds.Left, -bounds.Top);
				canvas.Concat (in matrix);
				using (var image = SKImage.FromBitmap (source.Sk))
					canvas.DrawImage (image, SKRect.Create (x, y, width, height), SKRect.Create (width, height), Sampling (filter));
			}
			return new Bitmap (sk);
		}

		public static Android.Graphics.Bitmap CreateScaledBitmap (Android.Graphics.Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			return new Bitmap (src.Sk.Resize (new SKImageInfo (dstWidth, dstHeight), Sampling (filter))) { Text = src.Text };
		}

		internal static SKSamplingOptions Sampling (bool filter)
		{
			return filter ? new SKSamplingOptions (SKFilterMode.Linear, SKMipmapMode.None) : SKSamplingOptions.Default;
		}

		public bool Compress (Android.Graphics.Bitmap.CompressFormat format, int quality, System.IO.Stream stream)
		{
			using (var data = Sk.Encode (format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
				data.SaveTo (stream);
			// Any format other than Png is encoded as JPEG. The method returns true whether or not
			// encoding worked, while Android returns whether it succeeded.
			return true;
		}

		public sealed class CompressFormat : Java.Lang.Enum
		{
			CompressFormat (string name) : base (name) { }
			public static Android.Graphics.Bitmap.CompressFormat? Jpeg { get; } = new CompressFormat ("JPEG");
			public static Android.Graphics.Bitmap.CompressFormat? Png { get; } = new CompressFormat ("PNG");
		}

		public sealed class Config : Java.Lang.Enum
		{
			Config (string name) : base (name) { }
			public static Android.Graphics.Bitmap.Config? Argb8888 { get; } = new Config ("ARGB_8888");
		}
	}

	public class BitmapFactory : Java.Lang.Object
	{
		public static Android.Graphics.Bitmap? DecodeFile (string? pathName)
		{
			return DecodeFile (pathName, null);
		}

		public static Android.Graphics.Bitmap? DecodeFile (string? pathName, Android.Graphics.BitmapFactory.Options? opts)
		{
			if (pathName == null || !File.Exists (pathName))
				return null;
			using (var stream = File.OpenRead (pathName))
				return Decode (stream, opts);
		}

		static Bitmap Decode (Stream stream, Options opts)
		{
			using (var codec = SKCodec.Create (stream)) {
				if (codec == null)
					return null;
				if (opts != null) {
					opts.OutWidth = codec.Info.Width;
					opts.OutHeight = codec.Info.Height;
					if (opts.InJustDecodeBounds)
						return null;
				}
				var bitmap = SKBitmap.Decode (codec);
				// The width and height are divided by InSampleSize exactly, so a value of 3 gives
				// a third of the size. Android rounds the value down to a power of two, so 3 acts
				// as 2. InMutable and InPurgeable are not read.
				if (opts?.InSampleSize > 1)
					bitmap = bitmap.Resize (new SKImageInfo (Math.Max (1, bitmap.Width / opts.InSampleSize), Math.Max (1, bitmap.Height / opts.InSampleSize)), Bitmap.Sampling (true));
				return new Bitmap (bitmap);
			}
		}

		public static Android.Graphics.Bitmap? DecodeResource (Android.Content.Res.Resources? res, int id)
		{
			return DecodeResource (res, id, null);
		}

		/// <summary>Decodes the drawable file that the app's build copied to res/ for this id.</summary>
		public static Android.Graphics.Bitmap? DecodeResource (Android.Content.Res.Resources? res, int id, Android.Graphics.BitmapFactory.Options? opts)
		{
			// The file is found from the id alone and res is not used, while Android reads the
			// drawable through the given Resources.
			var path = Android.Content.Res.Resources.DrawableFile (id);
			if (path == null)
				return null;
			using (var stream = File.OpenRead (path))
				return Decode (stream, opts);
		}

		public class Options : Java.Lang.Object
		{
			public Options () { }
			public bool InInputShareable { get; set; }
			public bool InJustDecodeBounds { get; set; }
			public bool InMutable { get; set; }
			public bool InPurgeable { get; set; }
			public int InSampleSize { get; set; }
			public int OutHeight { get; set; }
			public int OutWidth { get; set; }
		}
	}

	public class Canvas : Java.Lang.Object
	{
		readonly SKCanvas _sk;
		readonly Bitmap _bitmap;

		public Canvas (Android.Graphics.Bitmap bitmap)
		{
			_bitmap = bitmap;
			_sk = new SKCanvas (bitmap.Sk);
		}

		public virtual int Height => _bitmap.Height;
		public virtual int Width => _bitmap.Width;

		public virtual void DrawBitmap (Android.Graphics.Bitmap bitmap, Android.Graphics.Matrix matrix, Android.Graphics.Paint? paint)
		{
			_sk.Save ();
			_sk.Concat (in matrix.Sk);
			_sk.DrawBitmap (bitmap.Sk, 0, 0, paint?.ToSk ());
			_sk.Restore ();
		}

		public virtual void DrawBitmap (Android.Graphics.Bitmap bitmap, float left, float top, Android.Graphics.Paint? paint) => _sk.DrawBitmap (bitmap.Sk, left, top, paint?.ToSk ());
		/// <summary>
		/// SkiaSharp's DrawColor replaces the pixels by default, so a half-transparent colour
		/// overwrites rather than blends. Android's drawColor draws with src-over.
		/// </summary>
		public virtual void DrawColor (Android.Graphics.Color color) => _sk.DrawColor ((SKColor) (uint) color.ToArgb ());
		public virtual void DrawPath (Android.Graphics.Path path, Android.Graphics.Paint paint) => _sk.DrawPath (path.Sk, paint.ToSk ());
		public virtual void DrawRect (float left, float top, float right, float bottom, Android.Graphics.Paint paint) => _sk.DrawRect (SKRect.Create (left, top, right - left, bottom - top), paint.ToSk ());

		public virtual void DrawText (string text, float x, float y, Android.Graphics.Paint paint)
		{
			var align = paint.TextAlign == Paint.Align.Center ? SKTextAlign.Center : paint.TextAlign == Paint.Align.Right ? SKTextAlign.Right : SKTextAlign.Left;
			using (var font = paint.Font ())
				_sk.DrawText (text, x, y, align, font, paint.ToSk ());
			// Every string drawn is also appended to the bitmap's Text, which Android's Canvas has
			// no counterpart for. CreateScaledBitmap carries that Text to the scaled copy.
			_bitmap.Text += text;
		}
	}

	public struct Color
	{
		uint _argb;

		Color (uint argb)
		{
			_argb = argb;
		}

		public static Android.Graphics.Color Black => new Color (0xFF000000);
		public static Android.Graphics.Color Blue => new Color (0xFF0000FF);
		public static Android.Graphics.Color DarkGray => new Color (0xFF444444);
		public static Android.Graphics.Color Gray => new Color (0xFF888888);
		public static Android.Graphics.Color Transparent => new Color (0);
		public static Android.Graphics.Color White => new Color (0xFFFFFFFF);
		public byte A => (byte) (_argb >> 24);
		public byte B { get => (byte) _argb; set => _argb = (_argb & 0xFFFFFF00) | value; }
		public byte G { get => (byte) (_argb >> 8); set => _argb = (_argb & 0xFFFF00FF) | ((uint) value << 8); }
		public byte R { get => (byte) (_argb >> 16); set => _argb = (_argb & 0xFF00FFFF) | ((uint) value << 16); }

		public static Android.Graphics.Color Argb (int alpha, int red, int green, int blue) => new Color ((uint) ((alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | (blue & 255)));

		public static void ColorToHSV (Android.Graphics.Color color, float[] hsv)
		{
			float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f;
			float max = Math.Max (r, Math.Max (g, b)), min = Math.Min (r, Math.Min (g, b)), d = max - min;
			float h = d == 0 ? 0 : max == r ? 60 * (((g - b) / d) % 6) : max == g ? 60 * ((b - r) / d + 2) : 60 * ((r - g) / d + 4);
			hsv [0] = h < 0 ? h + 360 : h;
			hsv [1] = max == 0 ? 0 : d / max;
			hsv [2] = max;
		}

		/// <summary>"#RRGGBB", "#AARRGGBB" or a colour name, as Android accepts them.</summary>
		public static Android.Graphics.Color ParseColor (string colorString)
		{
			if (colorString != null && colorString.StartsWith ("#") && (colorString.Length == 7 || colorString.Length == 9)
				&& uint.TryParse (colorString.Substring (1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
				return new Color (colorString.Length == 7 ? v | 0xFF000000 : v);
			switch (colorString?.ToLowerInvariant ()) {
			case "black": return Black;
			case "darkgray": case "darkgrey": return DarkGray;
			case "gray": case "grey": return Gray;
			case "lightgray": case "lightgrey": return new Color (0xFFCCCCCC);
			case "white": return White;
			case "red": return new Color (0xFFFF0000);
			case "green": return new Color (0xFF00FF00);
			case "blue": return Blue;
			case "yellow": return new Color (0xFFFFFF00);
			case "cyan": case "aqua": return new Color (0xFF00FFFF);
			case "magenta": case "fuchsia": return new Color (0xFFFF00FF);
			case "lime": return new Color (0xFF00FF00);
			case "maroon": return new Color (0xFF800000);
			case "navy": return new Color (0xFF000080);
			case "olive": return new Color (0xFF808000);
			case "purple": return new Color (0xFF800080);
			case "silver": return new Color (0xFFC0C0C0);
			case "teal": return new Color (0xFF008080);
			// "transparent" is accepted here; Android's ParseColor has no such name and throws for
			// it.
			case "transparent": return Transparent;
			}
			throw new ArgumentException ("Unknown color");
		}

		public int ToArgb () => (int) _argb;
		public override bool Equals (object obj) => obj is Color c && c._argb == _argb;
		public override int GetHashCode () => (int) _argb;
		public override string ToString () => "#" + _argb.ToString ("X8");
		public static bool operator == (Android.Graphics.Color left, Android.Graphics.Color right) => left._argb == right._argb;
		public static bool operator != (Android.Graphics.Color left, Android.Graphics.Color right) => left._argb != right._argb;
		public static implicit operator int (Android.Graphics.Color c) => (int) c._argb;
	}

	public class ColorFilter : Java.Lang.Object
	{
	}

	public enum Format
	{
		Rgba8888 = 1,
	}

	public class Matrix : Java.Lang.Object
	{
		internal SKMatrix Sk = SKMatrix.Identity;

		public Matrix () { }

		public virtual void GetValues (float[]? values) => Sk.GetValues (values);

		public virtual bool PostRotate (float degrees) => PostRotate (degrees, 0, 0);

		public virtual bool PostRotate (float degrees, float px, float py)
		{
			Sk = Sk.PostConcat (SKMatrix.CreateRotationDegrees (degrees, px, py));
			return true;
		}

		public virtual bool PostScale (float sx, float sy, float px, float py)
		{
			Sk = Sk.PostConcat (SKMatrix.CreateScale (sx, sy, px, py));
			return true;
		}

		public virtual bool PostTranslate (float dx, float dy)
		{
			Sk = Sk.PostConcat (SKMatrix.CreateTranslation (dx, dy));
			return true;
		}

		public virtual void Reset () => Sk = SKMatrix.Identity;

		/// <summary>Scales src uniformly to fit dst (ScaleToFit.Center), centred.</summary>
		public virtual bool SetRectToRect (Android.Graphics.RectF? src, Android.Graphics.RectF? dst, Android.Graphics.Matrix.ScaleToFit? stf)
		{
			if (src.Width <= 0 || src.Height <= 0) {
				Sk = SKMatrix.CreateScale (0, 0);
				return false;
			}
			// stf is not read, so Fill, Start or End also give this centred uniform fit, unlike
			// Android, which honours each ScaleToFit value.
			float s = Math.Min (dst.Width / src.Width, dst.Height / src.Height);
			float tx = dst.Left - src.Left * s + (dst.Width - src.Width * s) / 2, ty = dst.Top - src.Top * s + (dst.Height - src.Height * s) / 2;
			Sk = new SKMatrix (s, 0, tx, 0, s, ty, 0, 0, 1);
			return true;
		}

		public sealed class ScaleToFit : Java.Lang.Enum
		{
			ScaleToFit (string name) : base (name) { }
			public static Android.Graphics.Matrix.ScaleToFit Center { get; } = new ScaleToFit ("CENTER");
		}
	}

	public class Paint : Java.Lang.Object
	{
		public Paint () { }

		public Paint (Android.Graphics.PaintFlags flags)
		{
			AntiAlias = flags.HasFlag (PaintFlags.AntiAlias);
		}

		public virtual int Alpha { get => Color.ToArgb () >>> 24; set => Color = Color.Argb (value, Color.R, Color.G, Color.B); }
		public bool AntiAlias { get; set; }
		public virtual Android.Graphics.Color Color { get; set; } = Color.Black;
		public bool Dither { get; set; }
		public virtual Android.Graphics.Paint.Cap? StrokeCap { get; set; }
		public virtual Android.Graphics.Paint.Join? StrokeJoin { get; set; }
		public virtual float StrokeWidth { get; set; }
		public virtual Android.Graphics.Paint.Align? TextAlign { get; set; } = Align.Left;
		public virtual float TextSize { get; set; } = 12;
		internal ColorFilter ColorFilter { get; private set; }
		internal Style PaintStyle { get; private set; }

		internal SKFont Font () => new SKFont (SKTypeface.Default, TextSize);

		/// <summary>
		/// A PorterDuffColorFilter is always applied with SrcATop, whatever Mode it was made with,
		/// and any other ColorFilter is dropped. Android uses the filter's own mode. Dither is not
		/// passed on, and any cap other than Round becomes Butt.
		/// </summary>
		internal SKPaint ToSk () => new SKPaint {
			Color = (SKColor) (uint) Color.ToArgb (), IsAntialias = AntiAlias, StrokeWidth = StrokeWidth,
			Style = PaintStyle == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill,
			StrokeCap = StrokeCap == Cap.Round ? SKStrokeCap.Round : SKStrokeCap.Butt,
			StrokeJoin = StrokeJoin == Join.Round ? SKStrokeJoin.Round : SKStrokeJoin.Miter,
			ColorFilter = ColorFilter is PorterDuffColorFilter f ? SKColorFilter.CreateBlendMode ((SKColor) (uint) f.Color.ToArgb (), SKBlendMode.SrcATop) : null,
		};

		public virtual float Ascent ()
		{
			using (var font = Font ())
				return font.Metrics.Ascent;
		}

		public virtual float Descent ()
		{
			using (var font = Font ())
				return font.Metrics.Descent;
		}

		public virtual float MeasureText (string? text)
		{
			using (var font = Font ())
				return font.MeasureText (text ?? "");
		}

		public virtual Android.Graphics.ColorFilter? SetColorFilter (Android.Graphics.ColorFilter? filter)
		{
			ColorFilter = filter;
			return filter;
		}

		public virtual void SetStyle (Android.Graphics.Paint.Style? style) => PaintStyle = style;

		public sealed class Align : Java.Lang.Enum
		{
			Align (string name) : base (name) { }
			public static Android.Graphics.Paint.Align Center { get; } = new Align ("CENTER");
			public static Android.Graphics.Paint.Align Left { get; } = new Align ("LEFT");
			public static Android.Graphics.Paint.Align Right { get; } = new Align ("RIGHT");
		}

		public sealed class Cap : Java.Lang.Enum
		{
			Cap (string name) : base (name) { }
			public static Android.Graphics.Paint.Cap Round { get; } = new Cap ("ROUND");
		}

		public sealed class Join : Java.Lang.Enum
		{
			Join (string name) : base (name) { }
			public static Android.Graphics.Paint.Join Round { get; } = new Join ("ROUND");
		}

		public sealed class Style : Java.Lang.Enum
		{
			Style (string name) : base (name) { }
			public static Android.Graphics.Paint.Style Stroke { get; } = new Style ("STROKE");
		}
	}

	public enum PaintFlags
	{
		AntiAlias = 1,
	}

	public class Path : Java.Lang.Object
	{
		internal readonly SKPath Sk = new SKPath ();

		public Path () { }
		public virtual void LineTo (float x, float y) => Sk.LineTo (x, y);
		public virtual void MoveTo (float x, float y) => Sk.MoveTo (x, y);
		public virtual void QuadTo (float x1, float y1, float x2, float y2) => Sk.QuadTo (x1, y1, x2, y2);
		public virtual void Reset () => Sk.Reset ();
	}

	public class Point : Java.Lang.Object
	{
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Enum
		{
			Mode (string name) : base (name) { }
			public static Android.Graphics.PorterDuff.Mode? SrcAtop { get; } = new Mode ("SRC_ATOP");
		}
	}

	public class PorterDuffColorFilter : Android.Graphics.ColorFilter
	{
		public PorterDuffColorFilter (Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode)
		{
			Color = color;
			Mode = mode;
		}

		internal Color Color { get; }
		internal PorterDuff.Mode Mode { get; }
	}

	public sealed class Rect : Java.Lang.Object
	{
		public Rect () { }

		public Rect (int left, int top, int right, int bottom)
		{
			Set (left, top, right, bottom);
		}

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		internal void Set (int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public bool Contains (int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
		public int Height () => Bottom - Top;
		public int Width () => Right - Left;
		public override bool Equals (Java.Lang.Object? obj) => obj is Rect r && r.Left == Left && r.Top == Top && r.Right == Right && r.Bottom == Bottom;
		public override int GetHashCode () => HashCode.Combine (Left, Top, Right, Bottom);
		public override string ToString () => $"Rect({Left}, {Top} - {Right}, {Bottom})";
	}

	public class RectF : Java.Lang.Object
	{
		public RectF (float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		internal float Left, Top, Right, Bottom;
		internal float Width => Right - Left;
		internal float Height => Bottom - Top;
	}

	public enum TypefaceStyle
	{
		Bold = 1,
		Italic = 2,
		Normal = 0,
	}

	public class Typeface : Java.Lang.Object
	{
	}
}
