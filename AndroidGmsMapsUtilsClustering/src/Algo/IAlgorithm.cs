/*
 * Declares the managed form of the Java clustering Algorithm interface. Each accessor and method
 * carries a Register attribute giving the Java name and JNI signature, and the third argument
 * names the handler and the type and assembly that bridge the call. Items enter through AddItem
 * and AddItems, leave through RemoveItem, and ClearItems empties them. GetClusters takes a double
 * and a LatLngBounds and returns the Java Set of clusters as an untyped ICollection.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.Maps.Utils.Clustering.Algo
{
    // Metadata.xml XPath interface reference: path="/api/package[@name='com.google.maps.android.clustering.algo']/interface[@name='Algorithm']"
    [Register ("com/google/maps/android/clustering/algo/Algorithm", "", "Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithmInvoker")]
    [global::Java.Interop.JavaTypeParameters (new global::System.String [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
    public partial interface IAlgorithm : IJavaObject
    {
        // The Java getter returns java.util.List, but it is exposed as a non-generic IList, so
        // callers get untyped elements and must cast them.
        System.Collections.IList ClusterList {
            [Register ("getClusterList", "()Ljava/util/List;", "GetGetClusterListHandler:Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithmInvoker, GoogleMapsUtility")] get;
        }

        System.Collections.ICollection Items {
            [Register ("getItems", "()Ljava/util/Collection;", "GetGetItemsHandler:Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithmInvoker, GoogleMapsUtility")] get;
        }

        // MarkerCount is the one read-write member. Its getter and setter map to two separate Java
        // methods, getMarkerCount and setMarkerCount, both with int signatures.
        int MarkerCount {
            [Register ("getMarkerCount", "()I", "GetGetMarkerCountHandler:Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithmInvoker, GoogleMapsUtility")] get;
            [Register ("setMarkerCount", "(I)V", "GetSetMarkerCount_IHandler:Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithmInvoker, GoogleMapsUtility")] set;
        }

        // The parameter is typed Java.Lang.Object, yet the JNI signature expects a ClusterItem, so
        // the object passed must be a ClusterItem on the Java side. The T parameter recorded above
        // is erased here.
        [Register ("addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V", "GetAddItem_Lcom_google_maps_android_clustering_ClusterItem_Handler:Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithmInvoker, GoogleMapsUtility")]
        void AddItem (Java.Lang.Object p0);

        [Register ("addItems", "(Ljava/util/Collection;)V", "GetAddItems_Ljava_util_Collection_Handler:Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithmInvoker, GoogleMapsUtility")]
        void AddItems (System.Collections.ICollection p0);

        [Register ("clearItems", "()V", "GetClearItemsHandler:Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithmInvoker, GoogleMapsUtility")]
        void ClearItems ();

        [Register ("getClusters", "(DLcom/google/android/gms/maps/model/LatLngBounds;)Ljava/util/Set;", "GetGetClusters_DLcom_google_android_gms_maps_model_LatLngBounds_Handler:Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithmInvoker, GoogleMapsUtility")]
        System.Collections.ICollection GetClusters (double p0, global::Android.Gms.Maps.Model.LatLngBounds p1);

        [Register ("removeItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V", "GetRemoveItem_Lcom_google_maps_android_clustering_ClusterItem_Handler:Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithmInvoker, GoogleMapsUtility")]
        void RemoveItem (Java.Lang.Object p0);
    }
}
