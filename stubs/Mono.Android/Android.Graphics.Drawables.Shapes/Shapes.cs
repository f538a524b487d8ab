// Stand-in for Android (Mono.Android): the Android.Graphics.Drawables.Shapes surface the app calls, running headless.
using System;

namespace Android.Graphics.Drawables.Shapes
{
	[Android.Runtime.Register ("android/graphics/drawable/shapes/OvalShape", DoNotGenerateAcw = true)]
	public class OvalShape : Android.Graphics.Drawables.Shapes.RectShape
	{
		public OvalShape () { }
	}

	[Android.Runtime.Register ("android/graphics/drawable/shapes/RectShape", DoNotGenerateAcw = true)]
	public class RectShape : Android.Graphics.Drawables.Shapes.Shape
	{
	}

	/// <summary>
	/// Nothing is drawn, unlike Android's Shape, which draws and resizes itself.
	/// </summary>
	[Android.Runtime.Register ("android/graphics/drawable/shapes/Shape", DoNotGenerateAcw = true)]
	public abstract class Shape : Java.Lang.Object
	{
	}
}
