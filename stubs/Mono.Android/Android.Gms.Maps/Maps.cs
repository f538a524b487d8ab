// Stand-in for Google Play services: the Android.Gms.Maps surface the app calls: a map that draws nothing but keeps its camera, overlays and listeners and calls them back (posted).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;
using Android.Headless;
using Android.OS;
using Android.Views;

namespace Android.Gms.Maps
{
	[Android.Runtime.Register ("com/google/android/gms/maps/CameraUpdate", DoNotGenerateAcw = true)]
	public sealed class CameraUpdate : Java.Lang.Object
	{
		internal CameraUpdate (Func<GoogleMap, CameraPosition> apply)
		{
			Apply = apply;
		}

		internal Func<GoogleMap, CameraPosition> Apply { get; }
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/CameraUpdateFactory", DoNotGenerateAcw = true)]
	public sealed class CameraUpdateFactory : Java.Lang.Object
	{
		public static CameraUpdate NewCameraPosition (CameraPosition cameraPosition) => new CameraUpdate (m => cameraPosition);

		public static CameraUpdate NewLatLngBounds (LatLngBounds bounds, int padding) => new CameraUpdate (m => Fit (bounds, m.WidthPx, m.HeightPx, padding));

		public static CameraUpdate NewLatLngBounds (LatLngBounds bounds, int width, int height, int padding) => new CameraUpdate (m => Fit (bounds, width, height, padding));

		public static CameraUpdate NewLatLngZoom (LatLng latLng, float zoom) => new CameraUpdate (m => new CameraPosition (latLng, zoom, m.Camera.Tilt, m.Camera.Bearing));

		/// <summary>The largest zoom at which the bounds fit the size (in pixels) less the padding, north up.</summary>
		static CameraPosition Fit (LatLngBounds b, int width, int height, int padding)
		{
			if (width <= 0 || height <= 0)
				throw new Java.Lang.IllegalStateException ("Error using newLatLngBounds(LatLngBounds, int): Map size can't be 0.");
			double d = HeadlessAndroid.Density;
			double lngFraction = ((b.Northeast.Longitude - b.Southwest.Longitude) + 360) % 360 / 360;
			double latFraction = (GoogleMap.MercatorY (b.Southwest.Latitude) - GoogleMap.MercatorY (b.Northeast.Latitude));
			double zx = lngFraction > 0 ? Math.Log2 ((width - 2 * padding) / d / 256 / lngFraction) : GoogleMap.MaxZoom;
			double zy = latFraction > 0 ? Math.Log2 ((height - 2 * padding) / d / 256 / latFraction) : GoogleMap.MaxZoom;
			return new CameraPosition (b.Center, (float) Math.Min (zx, zy), 0, 0);
		}
	}

	/// <summary>Camera changes post OnCameraMove then OnCameraIdle; taps come from the device program (HeadlessAndroid.TapMap...).</summary>
	[Android.Runtime.Register ("com/google/android/gms/maps/GoogleMap", DoNotGenerateAcw = true)]
	public sealed class GoogleMap : Java.Lang.Object
	{
		internal const float MinZoom = 2, MaxZoom = 21;
		public const int MapTypeHybrid = 4;
		public const int MapTypeNone = 0;
		public const int MapTypeNormal = 1;
		public const int MapTypeSatellite = 2;
		IInfoWindowAdapter _adapter;
		IOnCameraIdleListener _idle;
		IOnCameraMoveListener _move;
		IOnMapClickListener _click;
		IOnMapLongClickListener _longClick;
		IOnMarkerClickListener _markerClick;
		IOnInfoWindowClickListener _infoWindowClick;
		internal readonly List<Polygon> Polygons = new List<Polygon> ();
		internal readonly List<Polyline> Polylines = new List<Polyline> ();
		internal readonly List<Marker> Markers = new List<Marker> ();
		internal readonly List<TileOverlay> TileOverlays = new List<TileOverlay> ();
		internal CameraPosition Camera = new CameraPosition (new LatLng (0, 0), MinZoom, 0, 0);

		internal GoogleMap (int widthPx, int heightPx)
		{
			WidthPx = widthPx;
			HeightPx = heightPx;
			HeadlessAndroid.LastMap = this;
		}

		internal int WidthPx { get; }
		internal int HeightPx { get; }
		/// <summary>A copy: changing it does not move the camera.</summary>
		public CameraPosition CameraPosition => new CameraPosition (Camera.Target, Camera.Zoom, Camera.Tilt, Camera.Bearing);
		public int MapType { get; set; } = MapTypeNormal;
		/// <summary>
		/// Setting this never checks location permission here, whereas the real map throws a
		/// SecurityException when the app lacks it.
		/// </summary>
		public bool MyLocationEnabled { get; set; }
		public Projection Projection => new Projection (this);
		public UiSettings UiSettings { get; } = new UiSettings ();

		public Marker AddMarker (MarkerOptions options)
		{
			var m = new Marker (this, options);
			Markers.Add (m);
			return m;
		}

		public Polygon AddPolygon (PolygonOptions options)
		{
			var p = new Polygon (this, options);
			Polygons.Add (p);
			return p;
		}

		public Polyline AddPolyline (PolylineOptions options)
		{
			var p = new Polyline (this, options);
			Polylines.Add (p);
			return p;
		}

		public TileOverlay AddTileOverlay (TileOverlayOptions options)
		{
			var t = new TileOverlay (options);
			TileOverlays.Add (t);
			return t;
		}

		public void MoveCamera (CameraUpdate update)
		{
			var c = update.Apply (this);
			var next = new CameraPosition (new LatLng (c.Target.Latitude, c.Target.Longitude), Math.Clamp (c.Zoom, MinZoom, MaxZoom), c.Tilt, c.Bearing);
			if (next.Equals (Camera))
				return;
			Camera = next;
			Looper.MainLooper.Post (() => {
				_move?.OnCameraMove ();
				_idle?.OnCameraIdle ();
			}, 0);
		}

		public void SetInfoWindowAdapter (IInfoWindowAdapter adapter) => _adapter = adapter;
		public void SetOnCameraIdleListener (IOnCameraIdleListener listener) => _idle = listener;
		public void SetOnCameraMoveListener (IOnCameraMoveListener listener) => _move = listener;
		public void SetOnMapClickListener (IOnMapClickListener listener) => _click = listener;
		public void SetOnMapLongClickListener (IOnMapLongClickListener listener) => _longClick = listener;
		public void SetOnMarkerClickListener (IOnMarkerClickListener listener) => _markerClick = listener;
		public void SetOnInfoWindowClickListener (IOnInfoWindowClickListener listener) => _infoWindowClick = listener;

		/// <summary>A marker tap: the listener first; unless it consumed the tap, the camera centres on the marker and its info window opens.</summary>
		internal void TapMarker (Marker marker)
		{
			if (_markerClick != null && _markerClick.OnMarkerClick (marker))
				return;
			MoveCamera (CameraUpdateFactory.NewLatLngZoom (marker.Position, Camera.Zoom));
			marker.ShowInfoWindow ();
		}

		internal void TapInfoWindow (Marker marker) => _infoWindowClick?.OnInfoWindowClick (marker);

		internal void Tap (LatLng point, bool longPress)
		{
			if (longPress)
				_longClick?.OnMapLongClick (point);
			else
				_click?.OnMapClick (point);
		}

		/// <summary>The adapter's window for the marker (GetInfoWindow, else GetInfoContents).</summary>
		internal View InfoWindow (Marker marker) => _adapter?.GetInfoWindow (marker) ?? _adapter?.GetInfoContents (marker);

		internal double WorldSize => 256 * Math.Pow (2, Camera.Zoom) * HeadlessAndroid.Density;
		internal static double MercatorY (double lat) => (1 - Math.Log (Math.Tan (Math.PI / 4 + lat * Math.PI / 360)) / Math.PI) / 2;

		/// <summary>The point at screen pixel (x, y) of the map, with the camera's bearing.</summary>
		internal LatLng FromScreen (double x, double y)
		{
			double w = WorldSize, b = Camera.Bearing * Math.PI / 180;
			double dx = x - WidthPx / 2.0, dy = y - HeightPx / 2.0;
			double wx = (Camera.Target.Longitude + 180) / 360 * w + dx * Math.Cos (b) - dy * Math.Sin (b);
			double wy = MercatorY (Camera.Target.Latitude) * w + dx * Math.Sin (b) + dy * Math.Cos (b);
			double lat = Math.Atan (Math.Sinh (Math.PI * (1 - 2 * wy / w))) * 180 / Math.PI;
			return new LatLng (lat, wx / w * 360 - 180);
		}

		public interface IInfoWindowAdapter
		{
			View GetInfoContents (Marker marker);
			View GetInfoWindow (Marker marker);
		}

		public interface IOnCameraChangeListener
		{
			void OnCameraChange (CameraPosition position);
		}

		public interface IOnCameraMoveListener
		{
			void OnCameraMove ();
		}

		public interface IOnInfoWindowClickListener
		{
			void OnInfoWindowClick (Marker marker);
		}

		public interface IOnMapClickListener
		{
			void OnMapClick (LatLng point);
		}

		public interface IOnMapLongClickListener
		{
			void OnMapLongClick (LatLng point);
		}

		public interface IOnMarkerClickListener
		{
			bool OnMarkerClick (Marker marker);
		}

		public interface IOnCameraIdleListener : Android.Runtime.IJavaObject
		{
			void OnCameraIdle ();
		}
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/GoogleMapOptions", DoNotGenerateAcw = true)]
	public sealed class GoogleMapOptions : Java.Lang.Object
	{
		/// <summary>
		/// Both flags default to false, so a map made from fresh options shows no compass here. A
		/// device map shows the compass unless the option turns it off.
		/// </summary>
		internal bool CompassEnabled, ZoomControlsEnabled;
		internal int MapType = GoogleMap.MapTypeNormal;

		public GoogleMapOptions () { }

		public GoogleMapOptions InvokeCompassEnabled (bool enabled)
		{
			CompassEnabled = enabled;
			return this;
		}

		public GoogleMapOptions InvokeMapType (int mapType)
		{
			MapType = mapType;
			return this;
		}

		public GoogleMapOptions InvokeZoomControlsEnabled (bool enabled)
		{
			ZoomControlsEnabled = enabled;
			return this;
		}
	}

	public interface IOnMapReadyCallback
	{
		void OnMapReady (GoogleMap googleMap);
	}

	/// <summary>Its map exists once a transaction added the fragment; GetMapAsync then posts OnMapReady.</summary>
	[Android.Runtime.Register ("com/google/android/gms/maps/MapFragment", DoNotGenerateAcw = true)]
	public class MapFragment : Android.App.Fragment
	{
		readonly GoogleMapOptions _options;
		readonly List<IOnMapReadyCallback> _waiting = new List<IOnMapReadyCallback> ();
		GoogleMap _map;

		MapFragment (GoogleMapOptions options)
		{
			_options = options;
		}

		public static MapFragment NewInstance (GoogleMapOptions options) => new MapFragment (options ?? new GoogleMapOptions ());

		/// <summary>
		/// Any thread may call this here, unlike the Maps library, which throws
		/// IllegalStateException off the main thread. When the map already exists, callbacks arrive
		/// after a post rather than at once.
		/// </summary>
		public virtual void GetMapAsync (IOnMapReadyCallback callback)
		{
			_waiting.Add (callback);
			if (_map != null)
				Deliver ();
		}

		internal override void OnAttached ()
		{
			var container = Activity.FindViewById (ContainerId);
			_map = new GoogleMap (container?.Width ?? HeadlessAndroid.DisplayWidth, container?.Height ?? HeadlessAndroid.DisplayHeight) { MapType = _options.MapType };
			// The zoom-controls option is not carried over: UiSettings here keeps only the compass
			// flag, whereas the real fragment applies every option it was given.
			_map.UiSettings.CompassEnabled = _options.CompassEnabled;
			if (container != null)
				HeadlessAndroid.MapViews.AddOrUpdate (container, _map);
			Deliver ();
		}

		void Deliver ()
		{
			var callbacks = _waiting.ToArray ();
			_waiting.Clear ();
			Looper.MainLooper.Post (() => {
				foreach (var c in callbacks)
					c.OnMapReady (_map);
			}, 0);
		}
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/Projection", DoNotGenerateAcw = true)]
	public sealed class Projection : Java.Lang.Object
	{
		readonly GoogleMap _map;

		internal Projection (GoogleMap map)
		{
			_map = map;
		}

		/// <summary>
		/// The corners are worked out as for a flat, untilted view, so camera tilt never widens the
		/// far edge as it does on a device.
		/// </summary>
		public VisibleRegion VisibleRegion => new VisibleRegion (_map.FromScreen (0, _map.HeightPx), _map.FromScreen (_map.WidthPx, _map.HeightPx),
			_map.FromScreen (0, 0), _map.FromScreen (_map.WidthPx, 0));
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/UiSettings", DoNotGenerateAcw = true)]
	public sealed class UiSettings : Java.Lang.Object
	{
		internal UiSettings () { }
		public bool CompassEnabled { get; set; }
	}
}
