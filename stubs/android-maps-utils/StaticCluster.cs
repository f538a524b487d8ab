// Replaces android-maps-utils' com.google.maps.android.clustering.algo.StaticCluster: a cluster at a fixed position.
using System.Collections.Generic;
using Android.Gms.Maps.Model;
using Android.Headless;

namespace AndroidMapsUtils
{
	[JavaClass ("com/google/maps/android/clustering/algo/StaticCluster", "java/lang/Object", "com/google/maps/android/clustering/Cluster")]
	sealed class StaticCluster
	{
		readonly LatLng _center;

		public StaticCluster (LatLng center)
		{
			_center = center;
		}

		/// <summary>The Java values of the items (the ClusterItem objects as the Java side sees them).</summary>
		public List<object> Items { get; } = new List<object> ();

		[JavaMethod ("getPosition", "()Lcom/google/android/gms/maps/model/LatLng;")]
		public LatLng GetPosition () => _center;

		[JavaMethod ("getItems", "()Ljava/util/Collection;")]
		public List<object> GetItems () => Items;

		[JavaMethod ("getSize", "()I")]
		public int GetSize () => Items.Count;
	}
}
