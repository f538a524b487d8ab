// Stand-in for Google Play services: the Android.Gms.Common surface the app calls, running headless.
using System;

namespace Android.Gms.Common
{
	public sealed class ConnectionResult : Java.Lang.Object
	{
		internal ConnectionResult () { }
	}
}
