// Stand-in for AndroidX: the AndroidX.Activity surface the app calls, running headless.
using System;
using Android.Content;

namespace AndroidX.Activity
{
	public class ComponentDialog : Android.App.Dialog
	{
		internal ComponentDialog (Context context) : base (context) { }
	}
}
