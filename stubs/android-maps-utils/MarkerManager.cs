// Replaces android-maps-utils' com.google.maps.android.MarkerManager: markers in collections, each with its own click listeners.
using System;
using System.Collections.Generic;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Headless;

namespace AndroidMapsUtils
{
	[JavaClass ("com/google/maps/android/MarkerManager")]
	sealed class MarkerManager
	{
		readonly GoogleMap _map;
		readonly Dictionary<Marker, Collection> _owners = new Dictionary<Marker, Collection> ();

		public MarkerManager (GoogleMap map)
		{
			_map = map;
		}

		public Collection NewCollection () => new Collection (this);

		/// <summary>A tap on a marker goes to the listener of the collection that holds it.</summary>
		public bool OnMarkerClick (Marker marker) => _owners.TryGetValue (marker, out var c) && c.MarkerClick != null && c.MarkerClick (marker);

		public void OnInfoWindowClick (Marker marker)
		{
			if (_owners.TryGetValue (marker, out var c))
				c.InfoWindowClick?.Invoke (marker);
		}

		[JavaClass ("com/google/maps/android/MarkerManager$Collection")]
		internal sealed class Collection
		{
			readonly MarkerManager _manager;

			public Collection (MarkerManager manager)
			{
				_manager = manager;
			}

			public Func<Marker, bool> MarkerClick { get; set; }
			public Action<Marker> InfoWindowClick { get; set; }

			public Marker AddMarker (MarkerOptions options)
			{
				var marker = _manager._map.AddMarker (options);
				_manager._owners [marker] = this;
				return marker;
			}

			public void Remove (Marker marker)
			{
				// Unlike the library, this removes the marker even if the collection doesn't hold
				// it.
				_manager._owners.Remove (marker);
				marker.Remove ();
			}
		}
	}
}
