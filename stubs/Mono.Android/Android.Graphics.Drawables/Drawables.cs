// Stand-in for Android (Mono.Android): the Android.Graphics.Drawables surface the app calls, running headless.
using System;

namespace Android.Graphics.Drawables
{
	public class BitmapDrawable : Android.Graphics.Drawables.Drawable
	{
		internal BitmapDrawable () { }
		public BitmapDrawable (Android.Graphics.Bitmap? bitmap) { throw new NotImplementedException (); }
		public Android.Graphics.Bitmap? Bitmap { get; set; }
	}

	public class ColorDrawable : Android.Graphics.Drawables.Drawable
	{
		internal ColorDrawable () { }
		public ColorDrawable (Android.Graphics.Color color) { throw new NotImplementedException (); }
	}

	public class Drawable : Java.Lang.Object
	{
		public Android.Graphics.Rect Bounds { get; set; }
		public virtual int IntrinsicHeight { get => throw new NotImplementedException (); }
		public virtual int IntrinsicWidth { get => throw new NotImplementedException (); }
		public virtual void SetBounds (int left, int top, int right, int bottom) { throw new NotImplementedException (); }
		public virtual void SetColorFilter (Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode) { throw new NotImplementedException (); }
	}

	public class DrawableContainer : Android.Graphics.Drawables.Drawable
	{
	}

	public class GradientDrawable : Android.Graphics.Drawables.Drawable
	{
		internal GradientDrawable () { }
		public GradientDrawable (Android.Graphics.Drawables.GradientDrawable.Orientation? orientation, int[]? colors) { throw new NotImplementedException (); }
		public virtual void SetAlpha (int alpha) { throw new NotImplementedException (); }
		public virtual void SetCornerRadii (float[]? radii) { throw new NotImplementedException (); }
		public virtual void SetCornerRadius (float radius) { throw new NotImplementedException (); }
		public virtual void SetGradientType (Android.Graphics.Drawables.GradientType gradient) { throw new NotImplementedException (); }
		public virtual void SetShape (Android.Graphics.Drawables.ShapeType shape) { throw new NotImplementedException (); }
		public virtual void SetStroke (int width, Android.Graphics.Color color) { throw new NotImplementedException (); }
		public sealed class Orientation : Java.Lang.Enum
		{
			public static Android.Graphics.Drawables.GradientDrawable.Orientation TopBottom { get => throw new NotImplementedException (); }
		}
	}

	public enum GradientType
	{
		LinearGradient = 0,
	}

	public class LayerDrawable : Android.Graphics.Drawables.Drawable
	{
		internal LayerDrawable () { }
		public LayerDrawable (Android.Graphics.Drawables.Drawable[] layers) { throw new NotImplementedException (); }
		public virtual void SetLayerInset (int index, int l, int t, int r, int b) { throw new NotImplementedException (); }
	}

	public class ShapeDrawable : Android.Graphics.Drawables.Drawable
	{
		internal ShapeDrawable () { }
		public ShapeDrawable (Android.Graphics.Drawables.Shapes.Shape? s) { throw new NotImplementedException (); }
		public virtual Android.Graphics.Paint? Paint { get => throw new NotImplementedException (); }
	}

	public enum ShapeType
	{
		Rectangle = 0,
	}

	public class StateListDrawable : Android.Graphics.Drawables.DrawableContainer
	{
		public StateListDrawable () { }
		public virtual void AddState (int[]? stateSet, Android.Graphics.Drawables.Drawable? drawable) { throw new NotImplementedException (); }
	}
}
