// Stand-in for Android (Mono.Android): the Android.Locations surface the app calls, running headless.
using System;
using System.Collections.Generic;
using Android.Headless;

namespace Android.Locations
{
	public class Address : Java.Lang.Object
	{
		public virtual string? AdminArea { get; set; }
		public virtual string? CountryCode { get; set; }
		public virtual string? FeatureName { get; set; }
		public virtual double Latitude { get; set; }
		public virtual string? Locality { get; set; }
		public virtual double Longitude { get; set; }
		public virtual string? PostalCode { get; set; }
		public virtual string? SubAdminArea { get; set; }
		public virtual string? SubThoroughfare { get; set; }
		public virtual string? Thoroughfare { get; set; }
	}

	/// <summary>There is no geocoding service on this device: no addresses are found.</summary>
	public sealed class Geocoder : Java.Lang.Object
	{
		public Geocoder (Android.Content.Context context) { }
		public System.Collections.Generic.IList<Android.Locations.Address>? GetFromLocation (double latitude, double longitude, int maxResults) => new List<Address> ();
		public System.Collections.Generic.IList<Android.Locations.Address>? GetFromLocationName (string locationName, int maxResults) => new List<Address> ();
	}

	public class Location : Java.Lang.Object
	{
		public Location (string provider)
		{
			Provider = provider;
		}

		public string Provider { get; }
		public virtual float Accuracy { get; set; }
		public virtual double Altitude { get; set; }
		public virtual double Latitude { get; set; }
		public virtual double Longitude { get; set; }
	}

	/// <summary>The GPS provider exists and is enabled while HeadlessAndroid.GpsEnabled.</summary>
	public class LocationManager : Java.Lang.Object
	{
		internal LocationManager () { }
		public const string GpsProvider = "gps";
		public virtual Android.Locations.LocationProvider? GetProvider (string provider) => provider == GpsProvider ? new LocationProvider () : null;
		public virtual bool IsProviderEnabled (string provider) => provider == GpsProvider && HeadlessAndroid.GpsEnabled;
	}

	public class LocationProvider : Java.Lang.Object
	{
		internal LocationProvider () { }
	}
}
