// Stand-in for Android (Mono.Android): the Android.Locations surface the app calls, running headless.
using System;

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

	public sealed class Geocoder : Java.Lang.Object
	{
		internal Geocoder () { }
		public Geocoder (Android.Content.Context context) { throw new NotImplementedException (); }
		public System.Collections.Generic.IList<Android.Locations.Address>? GetFromLocation (double latitude, double longitude, int maxResults) { throw new NotImplementedException (); }
		public System.Collections.Generic.IList<Android.Locations.Address>? GetFromLocationName (string locationName, int maxResults) { throw new NotImplementedException (); }
	}

	public class Location : Java.Lang.Object
	{
		public virtual float Accuracy { get; set; }
		public virtual double Altitude { get; set; }
		public virtual double Latitude { get; set; }
		public virtual double Longitude { get; set; }
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public virtual Android.Locations.LocationProvider? GetProvider (string provider) { throw new NotImplementedException (); }
		public virtual bool IsProviderEnabled (string provider) { throw new NotImplementedException (); }
	}

	public class LocationProvider : Java.Lang.Object
	{
	}
}
