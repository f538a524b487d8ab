/*
 * Binds the Java clustering Algorithm interface to managed code in both directions, using JNI. The
 * instance members take a Java object handle and forward each property or method to the same-named
 * Java method, looking up its method ID on the object's runtime class the first time it is used.
 * The static n_ handlers do the reverse: given a Java-side this pointer, they find the managed
 * IAlgorithm behind it, run the member, and convert results into local JNI handles. The
 * constructor checks the handle and pins its class as a global reference, and Dispose releases
 * that reference.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Android.Gms.Maps.Utils.Clustering.Algo
{
    /// <summary>
    /// The registration ties this invoker to the Java interface name, so a Java handle of that type
    /// can be wrapped by this class.
    /// </summary>
    [global::Android.Runtime.Register("com/google/maps/android/clustering/algo/Algorithm", DoNotGenerateAcw=true)]
    internal class IAlgorithmInvoker : global::Java.Lang.Object, global::Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm {
        /// <summary>
        /// Resolved once per process and used only by Validate to test whether incoming handles
        /// implement the Java interface.
        /// </summary>
        static IntPtr java_class_ref = JNIEnv.FindClass ("com/google/maps/android/clustering/algo/Algorithm");

        /// <summary>
        /// Global reference to the concrete class of the wrapped object, set in the constructor;
        /// every method ID below is looked up against it, so it must be non-zero before any member
        /// is called.
        /// </summary>
        IntPtr class_ref;

        /// <summary>
        /// Returns the concrete runtime class of the wrapped object, not the interface class held
        /// in java_class_ref.
        /// </summary>
        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override global::System.Type ThresholdType {
            get { return typeof (IAlgorithmInvoker); }
        }

        /// <summary>
        /// Lets callers turn a raw handle into an IAlgorithm; transfer decides whether the
        /// resulting wrapper takes over the handle's reference.
        /// </summary>
        public static new IAlgorithm GetObject (IntPtr handle, JniHandleOwnership transfer)
        {
            return global::Java.Lang.Object.GetObject<IAlgorithm> (handle, transfer);
        }

        /// <summary>
        /// Runs before the base constructor, so a handle of the wrong type is rejected before any
        /// wrapper holds it; for example, a handle to a plain java.lang.String throws
        /// InvalidCastException naming java.lang.String and the Algorithm interface.
        /// </summary>
        static IntPtr Validate (IntPtr handle)
        {
            if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
                throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
                        JNIEnv.GetClassNameFromInstance (handle), "com.google.maps.android.clustering.algo.Algorithm"));
            return handle;
        }

        /// <summary>
        /// Zeroing class_ref after deletion means a second Dispose call skips DeleteGlobalRef
        /// rather than deleting the same reference twice.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (class_ref != IntPtr.Zero)
                JNIEnv.DeleteGlobalRef (class_ref);
            class_ref = IntPtr.Zero;
            base.Dispose (disposing);
        }

        /// <summary>
        /// Validate runs as part of the base-constructor argument, so the type check happens before
        /// the handle is stored in Handle.
        /// </summary>
        public IAlgorithmInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
        {
            // GetObjectClass yields a local reference that is valid only in the current JNI frame,
            // so it is promoted to a global reference and the local one is freed at once to keep
            // the local reference table from growing.
            IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
            class_ref = JNIEnv.NewGlobalRef (local_ref);
            JNIEnv.DeleteLocalRef (local_ref);
        }

        /// <summary>
        /// Each cb_ field caches one delegate for its n_ handler; the Get…Handler method builds it
        /// on first request and returns the same instance after that.
        /// </summary>
        static Delegate cb_getClusterList;
#pragma warning disable 0169
        static Delegate GetGetClusterListHandler ()
        {
            if (cb_getClusterList == null)
                cb_getClusterList = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetClusterList);
            return cb_getClusterList;
        }

        /// <summary>
        /// Called from Java with a borrowed this pointer, hence DoNotTransfer: the managed lookup
        /// must not take over or free the caller's reference.
        /// </summary>
        static IntPtr n_GetClusterList (IntPtr jnienv, IntPtr native__this)
        {
            Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm __this = global::Java.Lang.Object.GetObject <Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The managed list is converted into a Java list handle as a local reference, which
            // the Java caller receives as the method's return value.
            return JavaList.ToLocalJniHandle (__this.ClusterList);
        }
#pragma warning restore 0169

        /// <summary>
        /// Method IDs are cached lazily per instance; zero means the lookup has not happened yet,
        /// and the next call fills it in.
        /// </summary>
        IntPtr id_getClusterList;
        public System.Collections.IList ClusterList {
            get {
                if (id_getClusterList == IntPtr.Zero)
                    id_getClusterList = JNIEnv.GetMethodID (class_ref, "getClusterList", "()Ljava/util/List;");
                // TransferLocalRef hands the local reference returned by CallObjectMethod to the
                // wrapper, so it is not deleted here.
                return JavaList.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getClusterList), JniHandleOwnership.TransferLocalRef);
            }
        }

        static Delegate cb_getItems;
#pragma warning disable 0169
        static Delegate GetGetItemsHandler ()
        {
            if (cb_getItems == null)
                cb_getItems = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetItems);
            return cb_getItems;
        }

        static IntPtr n_GetItems (IntPtr jnienv, IntPtr native__this)
        {
            Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm __this = global::Java.Lang.Object.GetObject <Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The managed Items collection becomes a Java Collection local reference for the Java
            // caller.
            return JavaCollection.ToLocalJniHandle (__this.Items);
        }
#pragma warning restore 0169

        IntPtr id_getItems;
        public System.Collections.ICollection Items {
            get {
                if (id_getItems == IntPtr.Zero)
                    id_getItems = JNIEnv.GetMethodID (class_ref, "getItems", "()Ljava/util/Collection;");
                // Same ownership rule as ClusterList: the returned collection wrapper owns the
                // local reference from the call.
                return JavaCollection.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getItems), JniHandleOwnership.TransferLocalRef);
            }
        }

        static Delegate cb_getMarkerCount;
#pragma warning disable 0169
        static Delegate GetGetMarkerCountHandler ()
        {
            if (cb_getMarkerCount == null)
                cb_getMarkerCount = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetMarkerCount);
            return cb_getMarkerCount;
        }

        /// <summary>
        /// An int crosses JNI by value, so no handle conversion or reference cleanup is needed in
        /// either direction.
        /// </summary>
        static int n_GetMarkerCount (IntPtr jnienv, IntPtr native__this)
        {
            Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm __this = global::Java.Lang.Object.GetObject <Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.MarkerCount;
        }
#pragma warning restore 0169

        static Delegate cb_setMarkerCount_I;
#pragma warning disable 0169
        static Delegate GetSetMarkerCount_IHandler ()
        {
            if (cb_setMarkerCount_I == null)
                cb_setMarkerCount_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetMarkerCount_I);
            return cb_setMarkerCount_I;
        }

        static void n_SetMarkerCount_I (IntPtr jnienv, IntPtr native__this, int p0)
        {
            Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm __this = global::Java.Lang.Object.GetObject <Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Forwards the Java-supplied int straight to the managed setter.
            __this.MarkerCount = p0;
        }
#pragma warning restore 0169

        /// <summary>
        /// Getter and setter have separate Java methods and so separate cached IDs, each resolved
        /// only when its accessor is first used.
        /// </summary>
        IntPtr id_getMarkerCount;
        IntPtr id_setMarkerCount_I;
        public unsafe int MarkerCount {
            get {
                if (id_getMarkerCount == IntPtr.Zero)
                    id_getMarkerCount = JNIEnv.GetMethodID (class_ref, "getMarkerCount", "()I");
                return JNIEnv.CallIntMethod  (Handle, id_getMarkerCount);
            }
            set {
                if (id_setMarkerCount_I == IntPtr.Zero)
                    id_setMarkerCount_I = JNIEnv.GetMethodID (class_ref, "setMarkerCount", "(I)V");
                // One stack-allocated JValue holds the single int argument; it lives only for this
                // call, so nothing needs freeing.
                JValue* __args = stackalloc JValue [1];
                __args [0] = new JValue (value);
                JNIEnv.CallVoidMethod  (Handle, id_setMarkerCount_I, __args);
            }
        }

        static Delegate cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_;
#pragma warning disable 0169
        static Delegate GetAddItem_Lcom_google_maps_android_clustering_ClusterItem_Handler ()
        {
            if (cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_ == null)
                cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_AddItem_Lcom_google_maps_android_clustering_ClusterItem_);
            return cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_;
        }

        static void n_AddItem_Lcom_google_maps_android_clustering_ClusterItem_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm __this = global::Java.Lang.Object.GetObject <Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The item arrives as a borrowed reference and is wrapped as a plain Java.Lang.Object,
            // not a more specific type.
            Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.AddItem (p0);
        }
#pragma warning restore 0169

        IntPtr id_addItem_Lcom_google_maps_android_clustering_ClusterItem_;
        /// <summary>
        /// The parameter is typed as Java.Lang.Object, so nothing here checks that it is a
        /// ClusterItem, which the Java signature names.
        /// </summary>
        public unsafe void AddItem (Java.Lang.Object p0)
        {
            if (id_addItem_Lcom_google_maps_android_clustering_ClusterItem_ == IntPtr.Zero)
                id_addItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNIEnv.GetMethodID (class_ref, "addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V");
            // A fresh local reference is made for the argument and deleted right after the call,
            // so repeated calls do not build up local references.
            IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (native_p0);
            JNIEnv.CallVoidMethod  (Handle, id_addItem_Lcom_google_maps_android_clustering_ClusterItem_, __args);
            JNIEnv.DeleteLocalRef (native_p0);
        }

        static Delegate cb_addItems_Ljava_util_Collection_;
#pragma warning disable 0169
        static Delegate GetAddItems_Ljava_util_Collection_Handler ()
        {
            if (cb_addItems_Ljava_util_Collection_ == null)
                cb_addItems_Ljava_util_Collection_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_AddItems_Ljava_util_Collection_);
            return cb_addItems_Ljava_util_Collection_;
        }

        static void n_AddItems_Ljava_util_Collection_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm __this = global::Java.Lang.Object.GetObject <Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The Java collection is borrowed from the caller, so DoNotTransfer keeps the wrapper
            // from taking over its reference.
            System.Collections.ICollection p0 = JavaCollection.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.AddItems (p0);
        }
#pragma warning restore 0169

        IntPtr id_addItems_Ljava_util_Collection_;
        public unsafe void AddItems (System.Collections.ICollection p0)
        {
            if (id_addItems_Ljava_util_Collection_ == IntPtr.Zero)
                id_addItems_Ljava_util_Collection_ = JNIEnv.GetMethodID (class_ref, "addItems", "(Ljava/util/Collection;)V");
            // Converts the managed collection into a Java collection local handle for the call;
            // the matching DeleteLocalRef follows it.
            IntPtr native_p0 = JavaCollection.ToLocalJniHandle (p0);
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (native_p0);
            JNIEnv.CallVoidMethod  (Handle, id_addItems_Ljava_util_Collection_, __args);
            JNIEnv.DeleteLocalRef (native_p0);
        }

        static Delegate cb_clearItems;
#pragma warning disable 0169
        static Delegate GetClearItemsHandler ()
        {
            if (cb_clearItems == null)
                cb_clearItems = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ClearItems);
            return cb_clearItems;
        }

        static void n_ClearItems (IntPtr jnienv, IntPtr native__this)
        {
            Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm __this = global::Java.Lang.Object.GetObject <Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.ClearItems ();
        }
#pragma warning restore 0169

        IntPtr id_clearItems;
        /// <summary>
        /// Takes no arguments, so no JValue buffer is needed and the call passes only the handle
        /// and method ID.
        /// </summary>
        public unsafe void ClearItems ()
        {
            if (id_clearItems == IntPtr.Zero)
                id_clearItems = JNIEnv.GetMethodID (class_ref, "clearItems", "()V");
            JNIEnv.CallVoidMethod  (Handle, id_clearItems);
        }

        static Delegate cb_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_;
#pragma warning disable 0169
        static Delegate GetGetClusters_DLcom_google_android_gms_maps_model_LatLngBounds_Handler ()
        {
            if (cb_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_ == null)
                cb_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, double, IntPtr, IntPtr>) n_GetClusters_DLcom_google_android_gms_maps_model_LatLngBounds_);
            return cb_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_;
        }

        /// <summary>
        /// p0 arrives as a primitive double; only the bounds object p1 needs wrapping, again
        /// without taking its reference.
        /// </summary>
        static IntPtr n_GetClusters_DLcom_google_android_gms_maps_model_LatLngBounds_ (IntPtr jnienv, IntPtr native__this, double p0, IntPtr native_p1)
        {
            Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm __this = global::Java.Lang.Object.GetObject <Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Android.Gms.Maps.Model.LatLngBounds p1 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.LatLngBounds> (native_p1, JniHandleOwnership.DoNotTransfer);
            // The managed result is converted with JavaSet because the Java signature returns
            // java.util.Set, although the managed member returns ICollection.
            return JavaSet.ToLocalJniHandle (__this.GetClusters (p0, p1));
        }
#pragma warning restore 0169

        IntPtr id_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_;
        /// <summary>
        /// The signature string pairs D with p0 and a LatLngBounds with p1, and the JValue slots
        /// must follow that same order.
        /// </summary>
        public unsafe System.Collections.ICollection GetClusters (double p0, global::Android.Gms.Maps.Model.LatLngBounds p1)
        {
            if (id_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_ == IntPtr.Zero)
                id_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_ = JNIEnv.GetMethodID (class_ref, "getClusters", "(DLcom/google/android/gms/maps/model/LatLngBounds;)Ljava/util/Set;");
            JValue* __args = stackalloc JValue [2];
            __args [0] = new JValue (p0);
            // p1 is packed directly from the managed object, so no extra local reference is made
            // here and none is deleted afterwards.
            __args [1] = new JValue (p1);
            // The Java Set result is wrapped with TransferLocalRef, so the returned ICollection
            // owns the reference.
            return JavaSet.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_, __args), JniHandleOwnership.TransferLocalRef);
        }

        static Delegate cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_;
#pragma warning disable 0169
        static Delegate GetRemoveItem_Lcom_google_maps_android_clustering_ClusterItem_Handler ()
        {
            if (cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ == null)
                cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RemoveItem_Lcom_google_maps_android_clustering_ClusterItem_);
            return cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_;
        }

        /// <summary>
        /// Mirrors the addItem handler: the item is borrowed and wrapped as Java.Lang.Object before
        /// the managed RemoveItem is called.
        /// </summary>
        static void n_RemoveItem_Lcom_google_maps_android_clustering_ClusterItem_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm __this = global::Java.Lang.Object.GetObject <Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.RemoveItem (p0);
        }
#pragma warning restore 0169

        IntPtr id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_;
        public unsafe void RemoveItem (Java.Lang.Object p0)
        {
            if (id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ == IntPtr.Zero)
                id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNIEnv.GetMethodID (class_ref, "removeItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V");
            // As in AddItem, the argument's local reference exists only for the duration of the
            // call and is freed once CallVoidMethod returns.
            IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (native_p0);
            JNIEnv.CallVoidMethod  (Handle, id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_, __args);
            JNIEnv.DeleteLocalRef (native_p0);
        }

    }

}
