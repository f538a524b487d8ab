// Stand-in for Android (Mono.Android): the Android.Graphics.Drawables.Shapes surface the app calls, running headless.
using System;

namespace Android.Graphics.Drawables.Shapes
{
	public class OvalShape : Android.Graphics.Drawables.Shapes.RectShape
	{
		public OvalShape () { }
	}

	public class RectShape : Android.Graphics.Drawables.Shapes.Shape
	{
	}

	public class Shape : Java.Lang.Object
	{
	}
}
