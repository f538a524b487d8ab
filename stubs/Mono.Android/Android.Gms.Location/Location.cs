// Stand-in for Google Play services: the Android.Gms.Location surface the app calls, running headless.
using System;
using System.Collections.Generic;
using Android.Gms.Common.Apis;

namespace Android.Gms.Location
{
	public interface IFusedLocationProviderApi
	{
		Android.Gms.Common.Apis.PendingResult RemoveLocationUpdates (Android.Gms.Common.Apis.GoogleApiClient client, ILocationListener listener);
		Android.Gms.Common.Apis.PendingResult RequestLocationUpdates (Android.Gms.Common.Apis.GoogleApiClient client, LocationRequest request, ILocationListener listener);
	}

	public interface ILocationListener
	{
		void OnLocationChanged (Android.Locations.Location location);
	}

	public sealed class LocationRequest : Java.Lang.Object
	{
		public const int PriorityHighAccuracy = 100;
		internal long Interval, FastestInterval;
		internal int Priority;

		LocationRequest () { }

		public static LocationRequest Create () => new LocationRequest ();

		public LocationRequest SetFastestInterval (long millis)
		{
			FastestInterval = millis;
			return this;
		}

		public LocationRequest SetInterval (long millis)
		{
			Interval = millis;
			return this;
		}

		public LocationRequest SetPriority (int priority)
		{
			Priority = priority;
			return this;
		}
	}

	/// <summary>Keeps the listeners the app registers; the device program's GPS fixes (HeadlessAndroid.RaiseLocation) reach them.</summary>
	public class LocationServices : Java.Lang.Object
	{
		static readonly List<ILocationListener> _listeners = new List<ILocationListener> ();

		public static Android.Gms.Common.Apis.Api API { get; } = new Api ();
		public static IFusedLocationProviderApi FusedLocationApi { get; } = new Fused ();

		internal static void Reset ()
		{
			lock (_listeners)
				_listeners.Clear ();
		}

		internal static void RaiseLocation (Android.Locations.Location location)
		{
			ILocationListener [] listeners;
			lock (_listeners)
				listeners = _listeners.ToArray ();
			foreach (var l in listeners)
				l.OnLocationChanged (location);
		}

		sealed class Fused : IFusedLocationProviderApi
		{
			public PendingResult RemoveLocationUpdates (GoogleApiClient client, ILocationListener listener)
			{
				lock (_listeners)
					_listeners.Remove (listener);
				return new PendingResult ();
			}

			/// <summary>
			/// The request's interval and priority are ignored: every registered listener gets each
			/// fix passed to RaiseLocation, whereas Play services paces the updates by the request.
			/// </summary>
			public PendingResult RequestLocationUpdates (GoogleApiClient client, LocationRequest request, ILocationListener listener)
			{
				if (!client.IsConnected)
					throw new Java.Lang.IllegalStateException ("GoogleApiClient is not connected yet.");
				lock (_listeners)
					_listeners.Add (listener);
				return new PendingResult ();
			}
		}
	}
}
