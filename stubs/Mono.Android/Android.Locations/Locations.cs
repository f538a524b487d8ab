// Stand-in for Android (Mono.Android): the Android.Locations surface the app calls, running headless.
using System;
using System.Collections.Generic;
using System.Linq;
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

	/// <summary>The geocoding service knows the places in HeadlessAndroid.Places: the nearest within a kilometre, or those whose address has every word of the name.</summary>
	public sealed class Geocoder : Java.Lang.Object
	{
		public Geocoder (Android.Content.Context context) { }

		/// <summary>
		/// Unlike Android's Geocoder, which queries a geocoding backend and throws
		/// IllegalArgumentException for a latitude outside ±90 or a longitude outside ±180, this
		/// stub checks no range. It returns only stored places within 1000 m, nearest first.
		/// </summary>
		public System.Collections.Generic.IList<Android.Locations.Address>? GetFromLocation (double latitude, double longitude, int maxResults)
		{
			double Metres (Address a) => 6371000 * Math.Acos (Math.Min (1, Math.Sin (R (latitude)) * Math.Sin (R (a.Latitude)) + Math.Cos (R (latitude)) * Math.Cos (R (a.Latitude)) * Math.Cos (R (a.Longitude - longitude))));
			lock (HeadlessAndroid.Places)
				return HeadlessAndroid.Places.Where (a => Metres (a) <= 1000).OrderBy (Metres).Take (maxResults).ToList ();
		}

		public System.Collections.Generic.IList<Android.Locations.Address>? GetFromLocationName (string locationName, int maxResults)
		{
			var words = locationName.Split (new [] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
			string Text (Address a) => string.Join (" ", a.FeatureName, a.SubThoroughfare, a.Thoroughfare, a.Locality, a.SubAdminArea, a.AdminArea, a.PostalCode, a.CountryCode);
			lock (HeadlessAndroid.Places)
				return HeadlessAndroid.Places.Where (a => words.Length > 0 && words.All (w => Text (a).Contains (w, StringComparison.OrdinalIgnoreCase))).Take (maxResults).ToList ();
		}

		static double R (double degrees) => degrees * Math.PI / 180;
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
