// Stand-in for Android (Mono.Android): the Android.Net surface the app calls, running headless.
using System;

namespace Android.Net
{
	public class ConnectivityManager : Java.Lang.Object
	{
		public virtual Android.Net.NetworkInfo? ActiveNetworkInfo { get => throw new NotImplementedException (); }
	}

	public class Uri : Java.Lang.Object
	{
		public static Android.Net.Uri? FromFile (Java.IO.File? file) { throw new NotImplementedException (); }
		public static Android.Net.Uri? Parse (string? uriString) { throw new NotImplementedException (); }
		public virtual string? ToString () { throw new NotImplementedException (); }
	}

	public class NetworkInfo : Java.Lang.Object
	{
	}
}
