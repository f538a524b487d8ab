// Replaces android-maps-utils' NonHierarchicalDistanceBasedAlgorithm and NonHierarchicalViewBasedAlgorithm (clustering.algo).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;
using Android.Headless;

namespace AndroidMapsUtils
{
	/// <summary>
	/// Greedy clustering on the Web-Mercator plane: each item not yet taken gathers the items within a square of 100 px
	/// (at the integer zoom) around it; an item in reach of several clusters goes to the nearest one.
	/// </summary>
	[JavaClass ("com/google/maps/android/clustering/algo/NonHierarchicalDistanceBasedAlgorithm", "java/lang/Object", "com/google/maps/android/clustering/algo/Algorithm")]
	class NonHierarchicalDistanceBasedAlgorithm
	{
		const int MaxDistanceAtZoom = 100;
		const string PositionSig = "()Lcom/google/android/gms/maps/model/LatLng;";

		readonly List<object> _items = new List<object> ();
		List<object> _clusters = new List<object> ();

		[JavaMethod ("<init>", "()V")]
		public NonHierarchicalDistanceBasedAlgorithm ()
		{
		}

		[JavaMethod ("addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V")]
		public void AddItem (object item)
		{
			if (!_items.Contains (item))
				_items.Add (item);
		}

		[JavaMethod ("addItems", "(Ljava/util/Collection;)V")]
		public void AddItems (IEnumerable items)
		{
			foreach (var item in items)
				AddItem (item);
		}

		[JavaMethod ("removeItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V")]
		public void RemoveItem (object item) => _items.Remove (item);

		[JavaMethod ("clearItems", "()V")]
		public void ClearItems () => _items.Clear ();

		[JavaMethod ("getItems", "()Ljava/util/Collection;")]
		public List<object> GetItems () => new List<object> (_items);

		/// <summary>The clusters of the last getClusters call.</summary>
		[JavaMethod ("getClusterList", "()Ljava/util/List;")]
		public List<object> GetClusterList () => _clusters;

		[JavaMethod ("getClusters", "(DLcom/google/android/gms/maps/model/LatLngBounds;)Ljava/util/Set;")]
		public HashSet<object> GetClusters (double zoom, LatLngBounds bounds)
		{
			double span = MaxDistanceAtZoom / Math.Pow (2, (int) zoom) / 256;
			var points = new List<(object item, LatLng position, double x, double y)> ();
			foreach (var item in _items) {
				var position = (LatLng) Jvm.Call (item, "getPosition", PositionSig);
				if (Includes (position, bounds))
					points.Add ((item, position, (position.Longitude / 360) + 0.5, MercatorY (position.Latitude)));
			}
			var distance = new Dictionary<object, double> (ReferenceEqualityComparer.Instance);
			var owner = new Dictionary<object, StaticCluster> (ReferenceEqualityComparer.Instance);
			var result = new List<StaticCluster> ();
			foreach (var candidate in points) {
				if (distance.ContainsKey (candidate.item))
					continue;
				var cluster = new StaticCluster (candidate.position);
				result.Add (cluster);
				foreach (var p in points.Where (p => Math.Abs (p.x - candidate.x) <= span / 2 && Math.Abs (p.y - candidate.y) <= span / 2)) {
					double d = (p.x - candidate.x) * (p.x - candidate.x) + (p.y - candidate.y) * (p.y - candidate.y);
					if (distance.TryGetValue (p.item, out var existing)) {
						if (existing <= d)
							continue;
						owner [p.item].Items.Remove (p.item);
					}
					distance [p.item] = d;
					owner [p.item] = cluster;
					cluster.Items.Add (p.item);
				}
			}
			_clusters = result.Cast<object> ().ToList ();
			return new HashSet<object> (_clusters, ReferenceEqualityComparer.Instance);
		}

		/// <summary>Whether an item at this position takes part in clustering for the given view.</summary>
		protected virtual bool Includes (LatLng position, LatLngBounds bounds) => true;

		static double MercatorY (double latitude)
		{
			double sin = Math.Sin (latitude * Math.PI / 180);
			return 0.5 * Math.Log ((1 + sin) / (1 - sin)) / -(2 * Math.PI) + 0.5;
		}
	}

	/// <summary>The distance-based algorithm over the items inside the visible bounds only.</summary>
	[JavaClass ("com/google/maps/android/clustering/algo/NonHierarchicalViewBasedAlgorithm", "com/google/maps/android/clustering/algo/NonHierarchicalDistanceBasedAlgorithm")]
	sealed class NonHierarchicalViewBasedAlgorithm : NonHierarchicalDistanceBasedAlgorithm
	{
		/// <summary>The screen size fixes the view on a device; here the caller passes the visible bounds with each call.</summary>
		[JavaMethod ("<init>", "(II)V")]
		public NonHierarchicalViewBasedAlgorithm (int screenWidth, int screenHeight)
		{
		}

		protected override bool Includes (LatLng position, LatLngBounds bounds) => bounds == null || bounds.Contains (position);
	}
}
