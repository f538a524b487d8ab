// Replaces android-maps-utils' com.google.maps.android.clustering.view.DefaultClusterRenderer: draws clusters and items as markers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Gms.Maps.Utils.UI;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Headless;

namespace AndroidMapsUtils
{
	/// <summary>
	/// Renders every cluster set it is given (no animation). The hooks (shouldRenderAsCluster, onBefore...Rendered,
	/// getBucket, getColor, getClusterText...) are called through the VM, so a managed subclass's overrides run.
	/// An item that stays single keeps its marker across re-clusterings.
	/// </summary>
	[JavaClass ("com/google/maps/android/clustering/view/DefaultClusterRenderer", "java/lang/Object", "com/google/maps/android/clustering/view/ClusterRenderer")]
	class DefaultClusterRenderer
	{
		const string ClusterSig = "Lcom/google/maps/android/clustering/Cluster;";
		const string ItemSig = "Lcom/google/maps/android/clustering/ClusterItem;";
		const string MarkerOptionsSig = "Lcom/google/android/gms/maps/model/MarkerOptions;";
		const string MarkerSig = "Lcom/google/android/gms/maps/model/Marker;";
		const int MinClusterSize = 4;
		static readonly int[] Buckets = { 10, 20, 50, 100, 200, 500, 1000 };

		readonly ClusterManager _manager;
		readonly IconGenerator _iconGenerator;
		readonly ShapeDrawable _coloredCircleBackground = new ShapeDrawable (new OvalShape ());
		readonly Dictionary<int, BitmapDescriptor> _icons = new Dictionary<int, BitmapDescriptor> ();
		readonly Dictionary<object, Marker> _itemMarkers = new Dictionary<object, Marker> (ReferenceEqualityComparer.Instance);
		readonly Dictionary<Marker, object> _markerItems = new Dictionary<Marker, object> ();
		readonly Dictionary<Marker, object> _markerClusters = new Dictionary<Marker, object> ();

		[JavaMethod ("<init>", "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;Lcom/google/maps/android/clustering/ClusterManager;)V")]
		public DefaultClusterRenderer (Context context, GoogleMap map, ClusterManager manager)
		{
			_manager = manager;
			_iconGenerator = new IconGenerator (context);
			var outline = new ShapeDrawable (new OvalShape ());
			outline.Paint.Color = Color.Argb (0x80, 255, 255, 255);
			var background = new LayerDrawable (new Drawable [] { outline, _coloredCircleBackground });
			int stroke = (int) (context.Resources.DisplayMetrics.Density * 3);
			background.SetLayerInset (1, stroke, stroke, stroke, stroke);
			// The library also gives the generator a square text view with its cluster text
			// appearance as content; here only the background is set, so how the label looks rests
			// on the IconGenerator in use.
			_iconGenerator.SetBackground (background);
		}

		[JavaMethod ("onAdd", "()V")]
		public void OnAdd ()
		{
			_manager.Markers.MarkerClick = m => _manager.ItemClickListener != null
				&& (bool) Jvm.Call (_manager.ItemClickListener, "onClusterItemClick", "(" + ItemSig + ")Z", _markerItems.GetValueOrDefault (m));
			_manager.Markers.InfoWindowClick = m => {
				if (_manager.ItemInfoWindowClickListener != null)
					Jvm.Call (_manager.ItemInfoWindowClickListener, "onClusterItemInfoWindowClick", "(" + ItemSig + ")V", _markerItems.GetValueOrDefault (m));
			};
			_manager.ClusterMarkers.MarkerClick = m => _manager.ClusterClickListener != null
				&& (bool) Jvm.Call (_manager.ClusterClickListener, "onClusterClick", "(" + ClusterSig + ")Z", _markerClusters.GetValueOrDefault (m));
			_manager.ClusterMarkers.InfoWindowClick = m => {
				if (_manager.ClusterInfoWindowClickListener != null)
					Jvm.Call (_manager.ClusterInfoWindowClickListener, "onClusterInfoWindowClick", "(" + ClusterSig + ")V", _markerClusters.GetValueOrDefault (m));
			};
		}

		[JavaMethod ("onRemove", "()V")]
		public void OnRemove ()
		{
			_manager.Markers.MarkerClick = null;
			_manager.Markers.InfoWindowClick = null;
			_manager.ClusterMarkers.MarkerClick = null;
			_manager.ClusterMarkers.InfoWindowClick = null;
		}

		/// <summary>
		/// Renders synchronously on the calling thread; the library queues each set for a
		/// background render task, skips sets superseded while one is running, and animates markers
		/// between cluster and item positions.
		/// </summary>
		[JavaMethod ("onClustersChanged", "(Ljava/util/Set;)V")]
		public void OnClustersChanged (IEnumerable clusters)
		{
			foreach (var marker in _markerClusters.Keys)
				_manager.ClusterMarkers.Remove (marker);
			_markerClusters.Clear ();
			var single = new HashSet<object> (ReferenceEqualityComparer.Instance);
			foreach (var cluster in clusters) {
				var items = (IEnumerable) Jvm.Call (cluster, "getItems", "()Ljava/util/Collection;");
				if ((bool) Jvm.Call (this, "shouldRenderAsCluster", "(" + ClusterSig + ")Z", cluster)) {
					var options = new MarkerOptions ().SetPosition ((LatLng) Jvm.Call (cluster, "getPosition", "()Lcom/google/android/gms/maps/model/LatLng;"));
					Jvm.Call (this, "onBeforeClusterRendered", "(" + ClusterSig + MarkerOptionsSig + ")V", cluster, options);
					var marker = _manager.ClusterMarkers.AddMarker (options);
					_markerClusters [marker] = cluster;
					Jvm.Call (this, "onClusterRendered", "(" + ClusterSig + MarkerSig + ")V", cluster, marker);
					continue;
				}
				foreach (var item in items) {
					single.Add (item);
					if (_itemMarkers.ContainsKey (item))
						continue;
					var options = new MarkerOptions ().SetPosition ((LatLng) Jvm.Call (item, "getPosition", "()Lcom/google/android/gms/maps/model/LatLng;"));
					Jvm.Call (this, "onBeforeClusterItemRendered", "(" + ItemSig + MarkerOptionsSig + ")V", item, options);
					var marker = _manager.Markers.AddMarker (options);
					_itemMarkers [item] = marker;
					_markerItems [marker] = item;
					Jvm.Call (this, "onClusterItemRendered", "(" + ItemSig + MarkerSig + ")V", item, marker);
				}
			}
			foreach (var item in _itemMarkers.Keys.Where (i => !single.Contains (i)).ToList ()) {
				var marker = _itemMarkers [item];
				_itemMarkers.Remove (item);
				_markerItems.Remove (marker);
				_manager.Markers.Remove (marker);
			}
		}

		[JavaMethod ("shouldRenderAsCluster", "(" + ClusterSig + ")Z")]
		public bool ShouldRenderAsCluster (object cluster) => (int) Jvm.Call (cluster, "getSize", "()I") >= MinClusterSize;

		[JavaMethod ("onBeforeClusterItemRendered", "(" + ItemSig + MarkerOptionsSig + ")V")]
		public void OnBeforeClusterItemRendered (object item, MarkerOptions options)
		{
			// The library's default leaves the marker options as they are.
		}

		[JavaMethod ("onClusterItemRendered", "(" + ItemSig + MarkerSig + ")V")]
		public void OnClusterItemRendered (object item, Marker marker)
		{
			// The library's default does nothing once the marker is on the map.
		}

		/// <summary>The cluster icon: the bucket's label on the circle in the bucket's colour (one icon per bucket).</summary>
		[JavaMethod ("onBeforeClusterRendered", "(" + ClusterSig + MarkerOptionsSig + ")V")]
		public void OnBeforeClusterRendered (object cluster, MarkerOptions options)
		{
			int bucket = (int) Jvm.Call (this, "getBucket", "(" + ClusterSig + ")I", cluster);
			if (!_icons.TryGetValue (bucket, out var icon)) {
				int color = (int) Jvm.Call (this, "getColor", "(I)I", bucket);
				_coloredCircleBackground.Paint.Color = Color.Argb (color >> 24, color >> 16, color >> 8, color);
				icon = _icons [bucket] = BitmapDescriptorFactory.FromBitmap (_iconGenerator.MakeIcon ((string) Jvm.Call (this, "getClusterText", "(I)Ljava/lang/String;", bucket)));
			}
			options.SetIcon (icon);
		}

		[JavaMethod ("onClusterRendered", "(" + ClusterSig + MarkerSig + ")V")]
		public void OnClusterRendered (object cluster, Marker marker)
		{
			// The library's default does nothing once the marker is on the map.
		}

		[JavaMethod ("getBucket", "(" + ClusterSig + ")I")]
		public int GetBucket (object cluster)
		{
			int size = (int) Jvm.Call (cluster, "getSize", "()I");
			if (size <= Buckets [0])
				return size;
			for (int i = 0; i < Buckets.Length - 1; i++)
				if (size < Buckets [i + 1])
					return Buckets [i];
			return Buckets [Buckets.Length - 1];
		}

		[JavaMethod ("getClusterText", "(I)Ljava/lang/String;")]
		public string GetClusterText (int bucket) => bucket < Buckets [0] ? bucket.ToString () : bucket + "+";

		/// <summary>A hue from blue (small clusters) to red (300 items or more), at full saturation and 60% value.</summary>
		[JavaMethod ("getColor", "(I)I")]
		public int GetColor (int clusterSize)
		{
			const float hueRange = 220, sizeRange = 300;
			float size = Math.Min (clusterSize, sizeRange);
			float hue = (sizeRange - size) * (sizeRange - size) / (sizeRange * sizeRange) * hueRange;
			float v = 0.6f, x = v * (1 - Math.Abs (hue / 60 % 2 - 1));
			var (r, g, b) = (int) (hue / 60) switch { 0 => (v, x, 0f), 1 => (x, v, 0f), 2 => (0f, v, x), 3 => (0f, x, v), _ => (x, 0f, v) };
			return Color.Argb (255, (int) Math.Round (r * 255), (int) Math.Round (g * 255), (int) Math.Round (b * 255)).ToArgb ();
		}

		[JavaMethod ("setAnimation", "(Z)V")]
		public void SetAnimation (bool animate)
		{
			// Markers are placed at their final positions at once here, so there is nothing to animate.
		}

		[JavaMethod ("getMarker", "(" + ItemSig + ")" + MarkerSig)]
		public Marker GetMarker (object item) => item != null && _itemMarkers.TryGetValue (item, out var marker) ? marker : null;
	}
}
