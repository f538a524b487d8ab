// Replaces android-maps-utils' com.google.maps.android.clustering.ClusterManager: items, algorithm, renderer and map listeners.
using System.Collections;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Headless;

namespace AndroidMapsUtils
{
	[JavaClass ("com/google/maps/android/clustering/ClusterManager")]
	sealed class ClusterManager
	{
		readonly GoogleMap _map;
		readonly MarkerManager _markerManager;
		DefaultClusterRenderer _renderer;

		[JavaField ("mAlgorithm")]
		object _algorithm;

		[JavaMethod ("<init>", "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;)V")]
		public ClusterManager (Context context, GoogleMap map) : this (context, map, new MarkerManager (map))
		{
		}

		/// <summary>
		/// The manager's managed peer becomes the map's marker and info-window listener, as the MarkerManager of
		/// android-maps-utils 1.x does, so taps reach the collections without the app wiring them.
		/// </summary>
		[JavaMethod ("<init>", "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;Lcom/google/maps/android/MarkerManager;)V")]
		public ClusterManager (Context context, GoogleMap map, MarkerManager markerManager)
		{
			_map = map;
			_markerManager = markerManager;
			ClusterMarkers = markerManager.NewCollection ();
			Markers = markerManager.NewCollection ();
			// The library wraps this algorithm in a pre-caching decorator (and, in later releases,
			// a screen-based adapter); here it is used bare, so each Cluster call computes its
			// clusters afresh.
			_algorithm = new NonHierarchicalDistanceBasedAlgorithm ();
			_renderer = new DefaultClusterRenderer (context, map, this);
			_renderer.OnAdd ();
			map.SetOnMarkerClickListener (Jvm.PeerOf<GoogleMap.IOnMarkerClickListener> (this));
			map.SetOnInfoWindowClickListener (Jvm.PeerOf<GoogleMap.IOnInfoWindowClickListener> (this));
		}

		public MarkerManager.Collection Markers { get; }
		public MarkerManager.Collection ClusterMarkers { get; }

		/// <summary>The listeners as Java values; the renderer calls them through the VM.</summary>
		public object ClusterClickListener { get; private set; }
		public object ClusterInfoWindowClickListener { get; private set; }
		public object ItemClickListener { get; private set; }
		public object ItemInfoWindowClickListener { get; private set; }

		[JavaMethod ("getMarkerManager", "()Lcom/google/maps/android/MarkerManager;")]
		public MarkerManager GetMarkerManager () => _markerManager;

		[JavaMethod ("getMarkerCollection", "()Lcom/google/maps/android/MarkerManager$Collection;")]
		public MarkerManager.Collection GetMarkerCollection () => Markers;

		[JavaMethod ("getClusterMarkerCollection", "()Lcom/google/maps/android/MarkerManager$Collection;")]
		public MarkerManager.Collection GetClusterMarkerCollection () => ClusterMarkers;

		[JavaMethod ("getRenderer", "()Lcom/google/maps/android/clustering/view/DefaultClusterRenderer;")]
		public DefaultClusterRenderer GetRenderer () => _renderer;

		[JavaMethod ("setRenderer", "(Lcom/google/maps/android/clustering/view/DefaultClusterRenderer;)V")]
		public void SetRenderer (DefaultClusterRenderer renderer)
		{
			_renderer.OnRemove ();
			_renderer = renderer;
			_renderer.OnAdd ();
			Cluster ();
		}

		[JavaMethod ("setAlgorithm", "(Lcom/google/maps/android/clustering/algo/Algorithm;)V")]
		public void SetAlgorithm (object algorithm)
		{
			Jvm.Call (algorithm, "addItems", "(Ljava/util/Collection;)V", Jvm.Call (_algorithm, "getItems", "()Ljava/util/Collection;"));
			_algorithm = algorithm;
			Cluster ();
		}

		[JavaMethod ("addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V")]
		public void AddItem (object item) => Jvm.Call (_algorithm, "addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V", item);

		[JavaMethod ("addItems", "(Ljava/util/Collection;)V")]
		public void AddItems (IEnumerable items) => Jvm.Call (_algorithm, "addItems", "(Ljava/util/Collection;)V", items);

		[JavaMethod ("removeItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V")]
		public void RemoveItem (object item) => Jvm.Call (_algorithm, "removeItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V", item);

		[JavaMethod ("clearItems", "()V")]
		public void ClearItems () => Jvm.Call (_algorithm, "clearItems", "()V");

		/// <summary>Clusters the items for the map's current zoom and visible bounds and renders the result (at once, on the calling thread).</summary>
		[JavaMethod ("cluster", "()V")]
		public void Cluster ()
		{
			var clusters = Jvm.Call (_algorithm, "getClusters", "(DLcom/google/android/gms/maps/model/LatLngBounds;)Ljava/util/Set;",
				(double) _map.CameraPosition.Zoom, _map.Projection.VisibleRegion.LatLngBounds);
			Jvm.Call (_renderer, "onClustersChanged", "(Ljava/util/Set;)V", clusters);
		}

		/// <summary>
		/// The camera position passed in is ignored, since Cluster reads the map's current camera,
		/// and both camera callbacks re-cluster every time; the library's onCameraIdle re-clusters
		/// only on a zoom change, unless the algorithm asks to re-cluster on map movement.
		/// </summary>
		[JavaMethod ("onCameraChange", "(Lcom/google/android/gms/maps/model/CameraPosition;)V")]
		public void OnCameraChange (CameraPosition position) => Cluster ();

		[JavaMethod ("onCameraIdle", "()V")]
		public void OnCameraIdle () => Cluster ();

		[JavaMethod ("onMarkerClick", "(Lcom/google/android/gms/maps/model/Marker;)Z")]
		public bool OnMarkerClick (Marker marker) => _markerManager.OnMarkerClick (marker);

		[JavaMethod ("onInfoWindowClick", "(Lcom/google/android/gms/maps/model/Marker;)V")]
		public void OnInfoWindowClick (Marker marker) => _markerManager.OnInfoWindowClick (marker);

		[JavaMethod ("setOnClusterClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterClickListener;)V")]
		public void SetOnClusterClickListener (object listener) => ClusterClickListener = listener;

		[JavaMethod ("setOnClusterInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterInfoWindowClickListener;)V")]
		public void SetOnClusterInfoWindowClickListener (object listener) => ClusterInfoWindowClickListener = listener;

		[JavaMethod ("setOnClusterItemClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemClickListener;)V")]
		public void SetOnClusterItemClickListener (object listener) => ItemClickListener = listener;

		[JavaMethod ("setOnClusterItemInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemInfoWindowClickListener;)V")]
		public void SetOnClusterItemInfoWindowClickListener (object listener) => ItemInfoWindowClickListener = listener;
	}
}
