// Stand-in for Android (Mono.Android): the Android.Content.Res surface the app calls, running headless.
using System;

namespace Android.Content.Res
{
	public class ColorStateList : Java.Lang.Object
	{
		internal ColorStateList () { }
		public ColorStateList (int[][]? states, int[]? colors) { throw new NotImplementedException (); }
	}

	public sealed class Configuration : Java.Lang.Object
	{
		internal Configuration () { }
		public Configuration (Android.Content.Res.Configuration? o) { throw new NotImplementedException (); }
		public float FontScale { get; set; }
	}

	public enum Orientation
	{
		Landscape = 2,
	}

	public class Resources : Java.Lang.Object
	{
		public virtual Android.Content.Res.Configuration? Configuration { get => throw new NotImplementedException (); }
		public virtual Android.Util.DisplayMetrics? DisplayMetrics { get => throw new NotImplementedException (); }
	}

	public class TypedArray : Java.Lang.Object
	{
		public virtual bool GetBoolean (int index, bool defValue) { throw new NotImplementedException (); }
		public virtual void Recycle () { }
	}
}
