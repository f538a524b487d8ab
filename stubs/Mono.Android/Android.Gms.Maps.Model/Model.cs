// Stand-in for Google Play services: the Android.Gms.Maps.Model surface the app calls: value objects and the overlays a map keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Gms.Maps;

namespace Android.Gms.Maps.Model
{
	[Android.Runtime.Register ("com/google/android/gms/maps/model/BitmapDescriptor", DoNotGenerateAcw = true)]
	public sealed class BitmapDescriptor : Java.Lang.Object
	{
		internal BitmapDescriptor (Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		internal Bitmap Bitmap { get; }
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/BitmapDescriptorFactory", DoNotGenerateAcw = true)]
	public sealed class BitmapDescriptorFactory : Java.Lang.Object
	{
		public static BitmapDescriptor FromBitmap (Bitmap image) => new BitmapDescriptor (image);
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/CameraPosition", DoNotGenerateAcw = true)]
	public sealed class CameraPosition : Java.Lang.Object
	{
		public CameraPosition (LatLng target, float zoom, float tilt, float bearing)
		{
			Target = target;
			Zoom = zoom;
			Tilt = tilt;
			Bearing = bearing;
		}

		public LatLng Target { get; set; }
		public float Bearing { get; set; }
		public float Tilt { get; set; }
		public float Zoom { get; set; }
		public override bool Equals (Java.Lang.Object? obj) => obj is CameraPosition c && Equals (c.Target, Target) && c.Zoom == Zoom && c.Tilt == Tilt && c.Bearing == Bearing;
		public override int GetHashCode () => HashCode.Combine (Target, Zoom, Tilt, Bearing);
	}

	/// <summary>Latitude clamped to [-90, 90], longitude wrapped to [-180, 180), as on a device.</summary>
	[Android.Runtime.Register ("com/google/android/gms/maps/model/LatLng", DoNotGenerateAcw = true)]
	public sealed class LatLng : Java.Lang.Object
	{
		public LatLng (double latitude, double longitude)
		{
			Latitude = Math.Clamp (latitude, -90, 90);
			Longitude = longitude >= -180 && longitude < 180 ? longitude : ((longitude - 180) % 360 + 360) % 360 - 180;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public override bool Equals (Java.Lang.Object? obj) => obj is LatLng l && l.Latitude == Latitude && l.Longitude == Longitude;
		public override int GetHashCode () => HashCode.Combine (Latitude, Longitude);
		public override string ToString () => $"lat/lng: ({Latitude},{Longitude})";
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/LatLngBounds", DoNotGenerateAcw = true)]
	public sealed class LatLngBounds : Java.Lang.Object
	{
		/// <summary>
		/// There is no check here that the southwest latitude lies at or below the northeast
		/// latitude, unlike the Maps library, which throws IllegalArgumentException when it does
		/// not.
		/// </summary>
		public LatLngBounds (LatLng southwest, LatLng northeast)
		{
			Southwest = southwest;
			Northeast = northeast;
		}

		public LatLng Southwest { get; }
		public LatLng Northeast { get; }
		public LatLng Center => new LatLng ((Southwest.Latitude + Northeast.Latitude) / 2,
			Southwest.Longitude <= Northeast.Longitude ? (Southwest.Longitude + Northeast.Longitude) / 2 : (Southwest.Longitude + Northeast.Longitude + 360) / 2);

		public bool Contains (LatLng point) => point.Latitude >= Southwest.Latitude && point.Latitude <= Northeast.Latitude
			&& (Southwest.Longitude <= Northeast.Longitude ? point.Longitude >= Southwest.Longitude && point.Longitude <= Northeast.Longitude
				: point.Longitude >= Southwest.Longitude || point.Longitude <= Northeast.Longitude);

		public sealed class Builder : Java.Lang.Object
		{
			readonly List<LatLng> _points = new List<LatLng> ();

			public Builder () { }

			/// <summary>
			/// The corners are plain minimum and maximum latitude and longitude, so built bounds
			/// never cross the antimeridian. The Maps builder instead takes the shorter longitude
			/// span. For example, points at longitude 170 and -170 give bounds 340 degrees wide
			/// here, not 20 degrees across 180.
			/// </summary>
			public LatLngBounds Build ()
			{
				if (_points.Count == 0)
					throw new Java.Lang.IllegalStateException ("no included points");
				return new LatLngBounds (new LatLng (_points.Min (p => p.Latitude), _points.Min (p => p.Longitude)),
					new LatLng (_points.Max (p => p.Latitude), _points.Max (p => p.Longitude)));
			}

			public Builder Include (LatLng point)
			{
				_points.Add (point);
				return this;
			}
		}
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/Marker", DoNotGenerateAcw = true)]
	public sealed class Marker : Java.Lang.Object
	{
		internal GoogleMap Map;
		internal Android.Views.View InfoWindow;

		/// <summary>
		/// A position left unset is taken as null here, unlike the Maps library, whose AddMarker
		/// throws IllegalArgumentException when options have no position.
		/// </summary>
		internal Marker (GoogleMap map, MarkerOptions options)
		{
			Map = map;
			Position = options.Position;
			Title = options.Title;
			Snippet = options.Snippet;
			Icon = options.Icon;
		}

		internal BitmapDescriptor Icon { get; set; }
		public LatLng Position { get; set; }
		public string Snippet { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public string Title { get; set; }
		public bool IsInfoWindowShown { get; private set; }

		public void Remove ()
		{
			Map?.Markers.Remove (this);
			Map = null;
		}

		public void HideInfoWindow ()
		{
			IsInfoWindowShown = false;
			InfoWindow = null;
		}

		/// <summary>The info window is what the map's adapter gives (nothing when it gives no view and there is no title).</summary>
		public void ShowInfoWindow ()
		{
			InfoWindow = Map?.InfoWindow (this);
			IsInfoWindowShown = InfoWindow != null || Title != null;
		}
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/MarkerOptions", DoNotGenerateAcw = true)]
	public sealed class MarkerOptions : Java.Lang.Object
	{
		public MarkerOptions () { }
		internal LatLng Position;
		internal string Title, Snippet;
		internal BitmapDescriptor Icon;

		public MarkerOptions SetIcon (BitmapDescriptor icon)
		{
			Icon = icon;
			return this;
		}

		public MarkerOptions SetPosition (LatLng position)
		{
			Position = position;
			return this;
		}

		public MarkerOptions SetTitle (string title)
		{
			Title = title;
			return this;
		}

		public MarkerOptions SetSnippet (string snippet)
		{
			Snippet = snippet;
			return this;
		}
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/Polygon", DoNotGenerateAcw = true)]
	public sealed class Polygon : Java.Lang.Object
	{
		readonly GoogleMap _map;

		internal Polygon (GoogleMap map, PolygonOptions options)
		{
			_map = map;
			Points = options.Points.ToList ();
			Holes = options.Holes.ToList ();
			StrokeColor = options.StrokeColor;
			StrokeWidth = options.StrokeWidth;
			FillColor = options.FillColor;
		}

		internal IList<LatLng> Points { get; }
		internal IList<IList<LatLng>> Holes { get; }
		internal int StrokeColor { get; }
		internal float StrokeWidth { get; }
		internal int FillColor { get; }
		public void Remove () => _map.Polygons.Remove (this);
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/PolygonOptions", DoNotGenerateAcw = true)]
	public sealed class PolygonOptions : Java.Lang.Object
	{
		internal readonly List<LatLng> Points = new List<LatLng> ();
		internal readonly List<IList<LatLng>> Holes = new List<IList<LatLng>> ();
		internal int StrokeColor = unchecked ((int) 0xFF000000), FillColor;
		internal float StrokeWidth = 10;

		public PolygonOptions () { }

		public PolygonOptions Add (LatLng point)
		{
			Points.Add (point);
			return this;
		}

		public PolygonOptions AddHole (IEnumerable<LatLng> points)
		{
			Holes.Add (points.ToList ());
			return this;
		}

		public PolygonOptions InvokeFillColor (int color)
		{
			FillColor = color;
			return this;
		}

		public PolygonOptions InvokeStrokeColor (int color)
		{
			StrokeColor = color;
			return this;
		}

		public PolygonOptions InvokeStrokeWidth (float width)
		{
			StrokeWidth = width;
			return this;
		}
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/Polyline", DoNotGenerateAcw = true)]
	public sealed class Polyline : Java.Lang.Object
	{
		readonly GoogleMap _map;

		internal Polyline (GoogleMap map, PolylineOptions options)
		{
			_map = map;
			Points = options.Points.ToList ();
			Color = options.Color;
			Width = options.Width;
		}

		internal IList<LatLng> Points { get; }
		internal int Color { get; }
		internal float Width { get; }
		public void Remove () => _map.Polylines.Remove (this);
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/PolylineOptions", DoNotGenerateAcw = true)]
	public sealed class PolylineOptions : Java.Lang.Object
	{
		internal readonly List<LatLng> Points = new List<LatLng> ();
		internal int Color = unchecked ((int) 0xFF000000);
		internal float Width = 10;

		public PolylineOptions () { }

		public PolylineOptions Add (LatLng point)
		{
			Points.Add (point);
			return this;
		}

		public PolylineOptions InvokeColor (int color)
		{
			Color = color;
			return this;
		}

		public PolylineOptions InvokeWidth (float width)
		{
			Width = width;
			return this;
		}
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/TileOverlayOptions", DoNotGenerateAcw = true)]
	public sealed class TileOverlayOptions : Java.Lang.Object
	{
		internal ITileProvider TileProvider;
		internal bool IsVisible = true;

		public TileOverlayOptions () { }

		public TileOverlayOptions InvokeTileProvider (ITileProvider tileProvider)
		{
			TileProvider = tileProvider;
			return this;
		}

		public TileOverlayOptions Visible (bool visible)
		{
			IsVisible = visible;
			return this;
		}
	}

	/// <summary>No tiles are fetched; the device program can ask the provider for a tile's URL.</summary>
	[Android.Runtime.Register ("com/google/android/gms/maps/model/UrlTileProvider", DoNotGenerateAcw = true)]
	public abstract class UrlTileProvider : Java.Lang.Object, Android.Gms.Maps.Model.ITileProvider
	{
		public UrlTileProvider (int width, int height)
		{
			TileWidth = width;
			TileHeight = height;
		}

		internal int TileWidth { get; }
		internal int TileHeight { get; }
		public abstract Java.Net.URL GetTileUrl (int x, int y, int zoom);
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/VisibleRegion", DoNotGenerateAcw = true)]
	public sealed class VisibleRegion : Java.Lang.Object
	{
		public VisibleRegion (LatLng nearLeft, LatLng nearRight, LatLng farLeft, LatLng farRight)
		{
			NearLeft = nearLeft;
			NearRight = nearRight;
			FarLeft = farLeft;
			FarRight = farRight;
			var all = new [] { nearLeft, nearRight, farLeft, farRight };
			// These bounds come from the builder above, so they never cross the antimeridian even
			// when the four corners straddle it.
			LatLngBounds = all.Aggregate (new LatLngBounds.Builder (), (b, p) => b.Include (p)).Build ();
		}

		public LatLng NearLeft { get; set; }
		public LatLng NearRight { get; set; }
		public LatLng FarLeft { get; set; }
		public LatLng FarRight { get; set; }
		public LatLngBounds LatLngBounds { get; }
	}

	public interface ITileProvider : Android.Runtime.IJavaObject
	{
	}

	[Android.Runtime.Register ("com/google/android/gms/maps/model/TileOverlay", DoNotGenerateAcw = true)]
	public sealed class TileOverlay : Java.Lang.Object
	{
		internal TileOverlay (TileOverlayOptions options)
		{
			Provider = options.TileProvider;
			Visible = options.IsVisible;
		}

		internal ITileProvider Provider { get; }
		internal bool Visible { get; }
	}
}
