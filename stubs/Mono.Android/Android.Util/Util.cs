// Stand-in for Android (Mono.Android): the Android.Util surface the app calls, running headless.
using System;

namespace Android.Util
{
	public enum ComplexUnitType
	{
		Dip = 1,
		Sp = 2,
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public DisplayMetrics () { throw new NotImplementedException (); }
		public float Density { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public int HeightPixels { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public int WidthPixels { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public float Xdpi { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public float Ydpi { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
	}

	public interface IAttributeSet : Android.Runtime.IJavaObject
	{
	}
}
