// Stand-in for Android (Mono.Android): the Android.Views.InputMethods surface the app calls, running headless.
using System;

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
	}

	public enum ImeAction
	{
		Done = 6,
		Next = 5,
	}

	/// <summary>There is no soft keyboard: hiding it always succeeds.</summary>
	public sealed class InputMethodManager : Java.Lang.Object
	{
		internal InputMethodManager () { }
		public bool HideSoftInputFromWindow (Android.OS.IBinder? windowToken, Android.Views.InputMethods.HideSoftInputFlags flags) => windowToken != null;
	}
}
