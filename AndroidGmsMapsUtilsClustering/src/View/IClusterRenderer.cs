/*
 * Declares the .NET binding of the Java interface
 * com.google.maps.android.clustering.view.ClusterRenderer. Managed code can call a renderer that
 * lives in Java, or implement one that Java calls back. Each member's Register attribute carries
 * three things: the Java method name, its JNI signature, and a connector naming a handler getter
 * on IClusterRendererInvoker in the GoogleMapsUtility assembly. The Java type parameter T is
 * erased, so cluster items travel as Java.Lang.Object and the Java Set of clusters travels as a
 * non-generic ICollection.
 */
using System;
using System.Collections;
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Gms.Maps.Utils.Clustering.View
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.maps.android.clustering.view']/interface[@name='ClusterRenderer']"
	[Register ("com/google/maps/android/clustering/view/ClusterRenderer", "", "Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker")]
	[global::Java.Interop.JavaTypeParameters (new global::System.String [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
	public partial interface IClusterRenderer : IJavaObject
	{
		// Read-only property bound to the Java getter getMinClusterSize. The "()I" signature means
		// no arguments and a Java int result, which maps to a C# int.
		int MinClusterSize {
			[Register ("getMinClusterSize", "()I", "GetGetMinClusterSizeHandler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")] get;
		}

		// Per its JNI signature this takes a Marker and returns a ClusterItem. The managed return
		// type is Java.Lang.Object because T is erased, so callers must cast or convert the result
		// to their own item type.
		[Register ("getClusterItem", "(Lcom/google/android/gms/maps/model/Marker;)Lcom/google/maps/android/clustering/ClusterItem;", "GetGetClusterItem_Lcom_google_android_gms_maps_model_Marker_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		Java.Lang.Object GetClusterItem (Marker p0);

		// The Java names getmColoredCircleBackground and setmColoredCircleBackground keep their
		// casing inside the Register strings. Those strings, not the C# method names, bind to the
		// Java methods, so editing them breaks the binding.
		[Register ("getmColoredCircleBackground", "()Landroid/graphics/drawable/ShapeDrawable;", "GetGetmColoredCircleBackgroundHandler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		ShapeDrawable GetmColoredCircleBackground ();

		// OnAdd and OnRemove both have the "()V" signature: no arguments and no result. The
		// interface itself imposes no order between them.
		[Register ("onAdd", "()V", "GetOnAddHandler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void OnAdd ();

		// The two OnBefore methods receive MarkerOptions, while OnClusterItemRendered and
		// OnClusterRendered receive a Marker. Item callbacks take a Java.Lang.Object and cluster
		// callbacks take an ICluster. The managed parameter types must stay in step with the JNI
		// strings that encode these differences.
		[Register ("onBeforeClusterItemRendered", "(Lcom/google/maps/android/clustering/ClusterItem;Lcom/google/android/gms/maps/model/MarkerOptions;)V", "GetOnBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void OnBeforeClusterItemRendered (Java.Lang.Object p0, MarkerOptions p1);

		[Register ("onBeforeClusterRendered", "(Lcom/google/maps/android/clustering/Cluster;Lcom/google/android/gms/maps/model/MarkerOptions;)V", "GetOnBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void OnBeforeClusterRendered (ICluster p0, MarkerOptions p1);

		[Register ("onClusterItemRendered", "(Lcom/google/maps/android/clustering/ClusterItem;Lcom/google/android/gms/maps/model/Marker;)V", "GetOnClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void OnClusterItemRendered (Java.Lang.Object p0, Marker p1);

		[Register ("onClusterRendered", "(Lcom/google/maps/android/clustering/Cluster;Lcom/google/android/gms/maps/model/Marker;)V", "GetOnClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void OnClusterRendered (ICluster p0, Marker p1);

		// java.util.Set surfaces here as non-generic ICollection. Its elements are untyped, so an
		// implementer must cast or convert each one itself.
		[Register ("onClustersChanged", "(Ljava/util/Set;)V", "GetOnClustersChanged_Ljava_util_Set_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void OnClustersChanged (ICollection p0);

		[Register ("onRemove", "()V", "GetOnRemoveHandler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void OnRemove ();

		// The four listener setters take interfaces nested in ClusterManager. Each JNI signature
		// names the Java nested type with '$', for example ClusterManager$OnClusterClickListener.
		[Register ("setOnClusterClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterClickListener;)V", "GetSetOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void SetOnClusterClickListener (ClusterManager.IOnClusterClickListener p0);

		[Register ("setOnClusterInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterInfoWindowClickListener;)V", "GetSetOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void SetOnClusterInfoWindowClickListener (ClusterManager.IOnClusterInfoWindowClickListener p0);

		[Register ("setOnClusterItemClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemClickListener;)V", "GetSetOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void SetOnClusterItemClickListener (ClusterManager.IOnClusterItemClickListener p0);

		[Register ("setOnClusterItemInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemInfoWindowClickListener;)V", "GetSetOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void SetOnClusterItemInfoWindowClickListener (ClusterManager.IOnClusterItemInfoWindowClickListener p0);

		[Register ("setmColoredCircleBackground", "(Landroid/graphics/drawable/ShapeDrawable;)V", "GetSetmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_Handler:Android.Gms.Maps.Utils.Clustering.View.IClusterRendererInvoker, GoogleMapsUtility")]
		void SetmColoredCircleBackground (ShapeDrawable p0);
	}
}
