// Stands in for android-maps-utils' GeoJSON layer (com.google.maps.android.data and data.geojson): parses features and draws them.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Org.Json;

namespace Android.Gms.Maps.Utils.Data
{
	/// <summary>The shape of a feature; the GeoJSON classes below are its kinds.</summary>
	public abstract class Geometry : Java.Lang.Object
	{
	}

	/// <summary>Options shared by the styles; the polygon ones reach the map only through a polygon style.</summary>
	public abstract class Style : Java.Lang.Object
	{
		internal float PolygonStrokeWidth = 10;
		internal int PolygonFillColor;

		public void SetPolygonStrokeWidth (float strokeWidth) => PolygonStrokeWidth = strokeWidth;
		public void SetPolygonFillColor (int fillColor) => PolygonFillColor = fillColor;
	}

	public abstract class Layer : Java.Lang.Object
	{
		/// <summary>Puts the features on the map: polygons, lines and points (as markers).</summary>
		public abstract void AddLayerToMap ();
		/// <summary>Takes the features that AddLayerToMap put on the map off it again.</summary>
		public abstract void RemoveLayerFromMap ();
	}
}

namespace Android.Gms.Maps.Utils.Data.GeoJson
{
	public sealed class GeoJsonPoint : Geometry
	{
		internal LatLng Coordinates;
	}

	public sealed class GeoJsonLineString : Geometry
	{
		internal List<LatLng> Coordinates;
	}

	public sealed class GeoJsonPolygon : Geometry
	{
		internal List<List<LatLng>> Rings;
	}

	public sealed class GeoJsonPointStyle : Style
	{
	}

	public sealed class GeoJsonLineStringStyle : Style
	{
		public int Color { get; set; } = Android.Graphics.Color.Black;
	}

	public sealed class GeoJsonPolygonStyle : Style
	{
		public int StrokeColor { get; set; } = Android.Graphics.Color.Black;
		public int FillColor { get => PolygonFillColor; set => PolygonFillColor = value; }
	}

	public sealed class GeoJsonFeature : Java.Lang.Object
	{
		internal Dictionary<string, string> Properties;

		public Geometry Geometry { get; internal set; }
		public GeoJsonPointStyle PointStyle { get; set; } = new GeoJsonPointStyle ();
		public GeoJsonLineStringStyle LineStringStyle { get; set; } = new GeoJsonLineStringStyle ();
		public GeoJsonPolygonStyle PolygonStyle { get; set; } = new GeoJsonPolygonStyle ();
		public bool HasProperty (string property) => Properties.ContainsKey (property);
		public string GetProperty (string property) => Properties.TryGetValue (property, out var v) ? v : null;
	}

	/// <summary>A FeatureCollection, a Feature or a bare geometry. Point, LineString and Polygon are drawn; other geometries give a feature without geometry.</summary>
	public sealed class GeoJsonLayer : Layer
	{
		readonly GoogleMap _map;
		readonly List<GeoJsonFeature> _features = new List<GeoJsonFeature> ();
		readonly List<System.Action> _removals = new List<System.Action> ();

		public GeoJsonLayer (GoogleMap map, JSONObject geoJsonFile)
		{
			_map = map;
			try {
				var root = JsonDocument.Parse (geoJsonFile.ToString ()).RootElement;
				switch (root.GetProperty ("type").GetString ()) {
				case "FeatureCollection":
					foreach (var f in root.GetProperty ("features").EnumerateArray ())
						_features.Add (Feature (f));
					break;
				case "Feature":
					_features.Add (Feature (root));
					break;
				default:
					_features.Add (new GeoJsonFeature { Geometry = Shape (root), Properties = new Dictionary<string, string> () });
					break;
				}
			} catch (System.Exception e) when (e is KeyNotFoundException || e is System.InvalidOperationException || e is System.FormatException) {
				// The library's parser logs a warning and leaves out what it cannot parse; this
				// stub throws instead.
				throw new JSONException ("GeoJSON could not be parsed: " + e.Message);
			}
		}

		public IEnumerable<GeoJsonFeature> Features => _features;

		public override void AddLayerToMap ()
		{
			// Called twice, this draws every feature twice here; the library skips it while the
			// layer is on the map.
			foreach (var f in _features)
				switch (f.Geometry) {
				case GeoJsonPoint p:
					_removals.Add (_map.AddMarker (new MarkerOptions ().SetPosition (p.Coordinates)).Remove);
					break;
				case GeoJsonLineString l:
					var line = new PolylineOptions ().InvokeColor (f.LineStringStyle.Color).InvokeWidth (10);
					l.Coordinates.ForEach (c => line.Add (c));
					_removals.Add (_map.AddPolyline (line).Remove);
					break;
				case GeoJsonPolygon g:
					var polygon = new PolygonOptions ().InvokeStrokeColor (f.PolygonStyle.StrokeColor).InvokeStrokeWidth (f.PolygonStyle.PolygonStrokeWidth).InvokeFillColor (f.PolygonStyle.FillColor);
					g.Rings [0].ForEach (c => polygon.Add (c));
					foreach (var hole in g.Rings.Skip (1))
						polygon.AddHole (hole);
					_removals.Add (_map.AddPolygon (polygon).Remove);
					break;
				}
		}

		public override void RemoveLayerFromMap ()
		{
			_removals.ForEach (remove => remove ());
			_removals.Clear ();
		}

		static GeoJsonFeature Feature (JsonElement f)
		{
			var properties = new Dictionary<string, string> ();
			// A null property is dropped here, so HasProperty gives false; the library keeps the
			// key with a null value.
			if (f.TryGetProperty ("properties", out var ps) && ps.ValueKind == JsonValueKind.Object)
				foreach (var p in ps.EnumerateObject ())
					if (p.Value.ValueKind != JsonValueKind.Null)
						properties [p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString () : p.Value.GetRawText ();
			var g = f.GetProperty ("geometry");
			return new GeoJsonFeature { Geometry = g.ValueKind == JsonValueKind.Null ? null : Shape (g), Properties = properties };
		}

		static Geometry Shape (JsonElement g)
		{
			switch (g.GetProperty ("type").GetString ()) {
			case "Point":
				return new GeoJsonPoint { Coordinates = Position (g.GetProperty ("coordinates")) };
			case "LineString":
				return new GeoJsonLineString { Coordinates = g.GetProperty ("coordinates").EnumerateArray ().Select (Position).ToList () };
			case "Polygon":
				return new GeoJsonPolygon { Rings = g.GetProperty ("coordinates").EnumerateArray ().Select (r => r.EnumerateArray ().Select (Position).ToList ()).ToList () };
			default:
				return null;
			}
		}

		static LatLng Position (JsonElement c) => new LatLng (c [1].GetDouble (), c [0].GetDouble ());
	}

	public static class GeoJsonLayerExtensions
	{
		/// <summary>The layer's features, typed (the Java iterable of the binding yields GeoJsonFeature objects).</summary>
		public static IEnumerable<GeoJsonFeature> ToEnumerable (this IEnumerable<GeoJsonFeature> features) => features;
	}
}
