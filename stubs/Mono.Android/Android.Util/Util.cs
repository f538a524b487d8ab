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
		public DisplayMetrics () { }
		public float Density { get; set; }
		public int HeightPixels { get; set; }
		public int WidthPixels { get; set; }
		public float Xdpi { get; set; }
		public float Ydpi { get; set; }
	}

	public interface IAttributeSet : Android.Runtime.IJavaObject
	{
	}

	/// <summary>Logcat: the lines are kept for the device program (HeadlessAndroid.Logcat).</summary>
	public static class Log
	{
		static int Write (string level, string tag, string msg)
		{
			Android.Headless.HeadlessAndroid.Record (Android.Headless.HeadlessAndroid.LogLines, level + "/" + tag + ": " + msg);
			return msg?.Length ?? 0;
		}

		public static int Debug (string tag, string msg) => Write ("D", tag, msg);
		public static int Error (string tag, string msg) => Write ("E", tag, msg);
		public static int Info (string tag, string msg) => Write ("I", tag, msg);
		public static int Warn (string tag, string msg) => Write ("W", tag, msg);
	}
}
