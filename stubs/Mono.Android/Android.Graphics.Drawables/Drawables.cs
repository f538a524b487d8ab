// Stand-in for Android (Mono.Android): the Android.Graphics.Drawables surface the app calls; drawables keep their settings.
using System;
using System.Collections.Generic;
using Android.Graphics;

namespace Android.Graphics.Drawables
{
	[Android.Runtime.Register ("android/graphics/drawable/BitmapDrawable", DoNotGenerateAcw = true)]
	public class BitmapDrawable : Android.Graphics.Drawables.Drawable
	{
		public BitmapDrawable (Android.Graphics.Bitmap? bitmap)
		{
			Bitmap = bitmap;
		}

		public Android.Graphics.Bitmap? Bitmap { get; set; }
		/// <summary>
		/// This is the bitmap's raw pixel width. Android instead scales it from the bitmap's
		/// density to the display's density.
		/// </summary>
		public override int IntrinsicWidth => Bitmap?.Width ?? -1;
		public override int IntrinsicHeight => Bitmap?.Height ?? -1;
	}

	[Android.Runtime.Register ("android/graphics/drawable/ColorDrawable", DoNotGenerateAcw = true)]
	public class ColorDrawable : Android.Graphics.Drawables.Drawable
	{
		public ColorDrawable (Android.Graphics.Color color)
		{
			Color = color;
		}

		internal Color Color { get; }
	}

	[Android.Runtime.Register ("android/graphics/drawable/Drawable", DoNotGenerateAcw = true)]
	public abstract class Drawable : Java.Lang.Object
	{
		internal Color? FilterColor;
		internal PorterDuff.Mode FilterMode;
		internal int Alpha = 255;
		public Android.Graphics.Rect Bounds { get; set; } = new Rect ();
		public virtual int IntrinsicHeight => -1;
		public virtual int IntrinsicWidth => -1;
		public virtual void SetAlpha (int alpha) => Alpha = alpha;
		public virtual void SetBounds (int left, int top, int right, int bottom) => Bounds = new Rect (left, top, right, bottom);

		public virtual void SetColorFilter (Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode)
		{
			FilterColor = color;
			FilterMode = mode;
		}
	}

	[Android.Runtime.Register ("android/graphics/drawable/DrawableContainer", DoNotGenerateAcw = true)]
	public class DrawableContainer : Android.Graphics.Drawables.Drawable
	{
	}

	[Android.Runtime.Register ("android/graphics/drawable/GradientDrawable", DoNotGenerateAcw = true)]
	public class GradientDrawable : Android.Graphics.Drawables.Drawable
	{
		internal float[] CornerRadii;
		internal float CornerRadius;
		internal GradientType Gradient;
		internal ShapeType Shape;
		internal int StrokeWidth;
		internal Color StrokeColor;

		public GradientDrawable () { }

		public GradientDrawable (Android.Graphics.Drawables.GradientDrawable.Orientation? orientation, int[]? colors)
		{
			GradientOrientation = orientation;
			Colors = colors;
		}

		internal Orientation GradientOrientation { get; }
		internal int[] Colors { get; private set; }
		public override void SetAlpha (int alpha) => Alpha = alpha;
		public virtual void SetCornerRadii (float[]? radii) => CornerRadii = radii;
		public virtual void SetCornerRadius (float radius) => CornerRadius = radius;
		public virtual void SetGradientType (Android.Graphics.Drawables.GradientType gradient) => Gradient = gradient;
		public virtual void SetShape (Android.Graphics.Drawables.ShapeType shape) => Shape = shape;

		public virtual void SetStroke (int width, Android.Graphics.Color color)
		{
			StrokeWidth = width;
			StrokeColor = color;
		}

		public sealed class Orientation : Java.Lang.Enum
		{
			Orientation (string name) : base (name) { }
			public static Android.Graphics.Drawables.GradientDrawable.Orientation TopBottom { get; } = new Orientation ("TOP_BOTTOM");
		}
	}

	public enum GradientType
	{
		LinearGradient = 0,
	}

	[Android.Runtime.Register ("android/graphics/drawable/LayerDrawable", DoNotGenerateAcw = true)]
	public class LayerDrawable : Android.Graphics.Drawables.Drawable
	{
		internal readonly Drawable[] Layers;
		internal readonly Rect[] Insets;

		public LayerDrawable (Android.Graphics.Drawables.Drawable[] layers)
		{
			Layers = layers;
			Insets = new Rect [layers.Length];
		}

		public virtual void SetLayerInset (int index, int l, int t, int r, int b) => Insets [index] = new Rect (l, t, r, b);
	}

	[Android.Runtime.Register ("android/graphics/drawable/ShapeDrawable", DoNotGenerateAcw = true)]
	public class ShapeDrawable : Android.Graphics.Drawables.Drawable
	{
		public ShapeDrawable (Android.Graphics.Drawables.Shapes.Shape? s)
		{
			Shape = s;
		}

		internal Android.Graphics.Drawables.Shapes.Shape Shape { get; }
		public virtual Android.Graphics.Paint? Paint { get; } = new Paint ();
	}

	public enum ShapeType
	{
		Rectangle = 0,
		Oval = 1,
	}

	[Android.Runtime.Register ("android/graphics/drawable/StateListDrawable", DoNotGenerateAcw = true)]
	public class StateListDrawable : Android.Graphics.Drawables.DrawableContainer
	{
		internal readonly List<(int[] states, Drawable drawable)> States = new List<(int[], Drawable)> ();

		public StateListDrawable () { }
		/// <summary>
		/// Pairs are only kept in order: nothing here picks a drawable by view state, as Android's
		/// StateListDrawable does when the state changes.
		/// </summary>
		public virtual void AddState (int[]? stateSet, Android.Graphics.Drawables.Drawable? drawable) => States.Add ((stateSet, drawable));
	}
}
