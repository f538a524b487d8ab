// Stand-in for Google Play services: the Android.Gms.Common surface the app calls, running headless.
using System;

namespace Android.Gms.Common
{
	public sealed class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
		internal ConnectionResult () { }
	}

	/// <summary>Play services are present on this device.</summary>
	public class GoogleApiAvailability : Java.Lang.Object
	{
		GoogleApiAvailability () { }
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability ();
		public virtual int IsGooglePlayServicesAvailable (Android.Content.Context context) => ConnectionResult.Success;
	}
}
