/*
 * Wraps the Java DefaultClusterRenderer so managed code can create it from a Context, a GoogleMap
 * and a ClusterManager, and subclass it to change how clusters and items are drawn. Most members
 * are protected virtual hooks. When a subclass overrides one, Java calls it through the matching
 * n_ callback, and the managed base calls Java non-virtually so the override is not re-entered.
 * GetMarker and SetAnimation are public calls into the Java object. Object arguments are passed by
 * wrapper handle or as local references freed in finally blocks.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Gms.Maps.Utils.Clustering.View
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.maps.android.clustering.view']/class[@name='DefaultClusterRenderer']"
	[global::Android.Runtime.Register ("com/google/maps/android/clustering/view/DefaultClusterRenderer", DoNotGenerateAcw=true)]
	[global::Java.Interop.JavaTypeParameters (new global::System.String [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
	public partial class DefaultClusterRenderer : global::Java.Lang.Object
	{
		// FindClass fills this on the first access of class_ref, and every method ID below is
		// resolved against that class.
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/google/maps/android/clustering/view/DefaultClusterRenderer", ref java_class_handle);
			}
		}

		// Subclass calls are steered to this class's Java methods through ThresholdClass.
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (DefaultClusterRenderer); }
		}

		// Only for wrapping a Java renderer that already exists; new renderers go through the
		// three-argument constructor.
		protected DefaultClusterRenderer (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Cached ID of the Java constructor that takes a Context, a GoogleMap and a
		// ClusterManager.
		static IntPtr id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_Lcom_google_maps_android_clustering_ClusterManager_;
		[Register (".ctor", "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;Lcom/google/maps/android/clustering/ClusterManager;)V", "")]
		public unsafe DefaultClusterRenderer (global::Android.Content.Context p0, global::Android.Gms.Maps.GoogleMap p1, global::Android.Gms.Maps.Utils.Clustering.ClusterManager p2)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Non-zero when the Java side created this object and is attaching the wrapper, so
			// nothing more is built.
			if (Handle != IntPtr.Zero)
				return;

			// Each argument is passed by its wrapper's handle and no local references are made,
			// which is why the wrappers are kept alive at the end instead.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			// A managed subclass needs a Java object of its own Java type, created by runtime type
			// and signature, so that Java can reach the subclass's overrides. This path returns
			// before the ID lookup below.
			if (GetType () != typeof (DefaultClusterRenderer)) {
				SetHandle (
						global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;Lcom/google/maps/android/clustering/ClusterManager;)V", __args),
						JniHandleOwnership.TransferLocalRef);
				global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;Lcom/google/maps/android/clustering/ClusterManager;)V", __args);
				return;
			}

			if (id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_Lcom_google_maps_android_clustering_ClusterManager_ == IntPtr.Zero)
				id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_Lcom_google_maps_android_clustering_ClusterManager_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;Lcom/google/maps/android/clustering/ClusterManager;)V");
			// SetHandle takes over the local reference from StartCreateInstance before
			// FinishCreateInstance completes construction on that handle.
			SetHandle (
					global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_Lcom_google_maps_android_clustering_ClusterManager_, __args),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_Lcom_google_maps_android_clustering_ClusterManager_, __args);
			// Keeps the three argument wrappers reachable until the Java constructor has returned,
			// since only their raw handles were passed.
			GC.KeepAlive (p0);
			GC.KeepAlive (p1);
			GC.KeepAlive (p2);
		}

		// Delegate for Java calls to getBucket on a managed subclass, created on first request and
		// reused after that.
		static Delegate cb_getBucket_Lcom_google_maps_android_clustering_Cluster_;
#pragma warning disable 0169
		static Delegate GetGetBucket_Lcom_google_maps_android_clustering_Cluster_Handler ()
		{
			if (cb_getBucket_Lcom_google_maps_android_clustering_Cluster_ == null)
				cb_getBucket_Lcom_google_maps_android_clustering_Cluster_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, int>) n_GetBucket_Lcom_google_maps_android_clustering_Cluster_);
			return cb_getBucket_Lcom_google_maps_android_clustering_Cluster_;
		}

		// The Cluster argument is borrowed and wrapped as an ICluster, through IClusterInvoker
		// when no other wrapper exists, before the override receives it.
		static int n_GetBucket_Lcom_google_maps_android_clustering_Cluster_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Utils.Clustering.ICluster p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ICluster> (native_p0, JniHandleOwnership.DoNotTransfer);
			return __this.GetBucket (p0);
		}
#pragma warning restore 0169

		static IntPtr id_getBucket_Lcom_google_maps_android_clustering_Cluster_;
		// Protected virtual hook. The int result goes back to Java unchanged, so an override's
		// value is exactly what the Java renderer sees.
		[Register ("getBucket", "(Lcom/google/maps/android/clustering/Cluster;)I", "GetGetBucket_Lcom_google_maps_android_clustering_Cluster_Handler")]
		protected virtual unsafe int GetBucket (global::Android.Gms.Maps.Utils.Clustering.ICluster p0)
		{
			if (id_getBucket_Lcom_google_maps_android_clustering_Cluster_ == IntPtr.Zero)
				id_getBucket_Lcom_google_maps_android_clustering_Cluster_ = JNIEnv.GetMethodID (class_ref, "getBucket", "(Lcom/google/maps/android/clustering/Cluster;)I");
			// The ICluster is passed by its handle, so no extra local reference is made.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				return JNIEnv.CallIntMethod (Handle, id_getBucket_Lcom_google_maps_android_clustering_Cluster_, __args);
			else
				return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getBucket", "(Lcom/google/maps/android/clustering/Cluster;)I"), __args);
		}

		// getClusterText takes an int and returns a string, so the string needs converting in both
		// directions.
		static Delegate cb_getClusterText_I;
#pragma warning disable 0169
		static Delegate GetGetClusterText_IHandler ()
		{
			if (cb_getClusterText_I == null)
				cb_getClusterText_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, IntPtr>) n_GetClusterText_I);
			return cb_getClusterText_I;
		}

		// The managed string from the override is copied into a new Java string, and Java receives
		// its local reference.
		static IntPtr n_GetClusterText_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.GetClusterText (p0));
		}
#pragma warning restore 0169

		static IntPtr id_getClusterText_I;
		[Register ("getClusterText", "(I)Ljava/lang/String;", "GetGetClusterText_IHandler")]
		protected virtual unsafe string GetClusterText (int p0)
		{
			if (id_getClusterText_I == IntPtr.Zero)
				id_getClusterText_I = JNIEnv.GetMethodID (class_ref, "getClusterText", "(I)Ljava/lang/String;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// GetString reads the returned Java string into a managed string and, because of
			// TransferLocalRef, frees the local reference.
			if (GetType () == ThresholdType)
				return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getClusterText_I, __args), JniHandleOwnership.TransferLocalRef);
			else
				return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getClusterText", "(I)Ljava/lang/String;"), __args), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_getColor_I;
#pragma warning disable 0169
		static Delegate GetGetColor_IHandler ()
		{
			if (cb_getColor_I == null)
				cb_getColor_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, int>) n_GetColor_I);
			return cb_getColor_I;
		}

		// getColor takes and returns an int, so no handle work is needed in either direction.
		static int n_GetColor_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.GetColor (p0);
		}
#pragma warning restore 0169

		// Protected virtual hook; a subclass can override it to choose the int colour value for a
		// given int input.
		static IntPtr id_getColor_I;
		[Register ("getColor", "(I)I", "GetGetColor_IHandler")]
		protected virtual unsafe int GetColor (int p0)
		{
			if (id_getColor_I == IntPtr.Zero)
				id_getColor_I = JNIEnv.GetMethodID (class_ref, "getColor", "(I)I");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				return JNIEnv.CallIntMethod (Handle, id_getColor_I, __args);
			else
				return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getColor", "(I)I"), __args);
		}

		static Delegate cb_getMarker_Lcom_google_maps_android_clustering_ClusterItem_;
#pragma warning disable 0169
		static Delegate GetGetMarker_Lcom_google_maps_android_clustering_ClusterItem_Handler ()
		{
			if (cb_getMarker_Lcom_google_maps_android_clustering_ClusterItem_ == null)
				cb_getMarker_Lcom_google_maps_android_clustering_ClusterItem_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetMarker_Lcom_google_maps_android_clustering_ClusterItem_);
			return cb_getMarker_Lcom_google_maps_android_clustering_ClusterItem_;
		}

		// The item arrives as a plain Java.Lang.Object wrapper. The Marker returned by the
		// override is handed back as a new local reference.
		static IntPtr n_GetMarker_Lcom_google_maps_android_clustering_ClusterItem_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.GetMarker (p0));
		}
#pragma warning restore 0169

		static IntPtr id_getMarker_Lcom_google_maps_android_clustering_ClusterItem_;
		// Public lookup from a cluster item to its map Marker. The JNI signature types p0 as a
		// ClusterItem.
		[Register ("getMarker", "(Lcom/google/maps/android/clustering/ClusterItem;)Lcom/google/android/gms/maps/model/Marker;", "GetGetMarker_Lcom_google_maps_android_clustering_ClusterItem_Handler")]
		public virtual unsafe global::Android.Gms.Maps.Model.Marker GetMarker (global::Java.Lang.Object p0)
		{
			if (id_getMarker_Lcom_google_maps_android_clustering_ClusterItem_ == IntPtr.Zero)
				id_getMarker_Lcom_google_maps_android_clustering_ClusterItem_ = JNIEnv.GetMethodID (class_ref, "getMarker", "(Lcom/google/maps/android/clustering/ClusterItem;)Lcom/google/android/gms/maps/model/Marker;");
			// p0 gets its own local reference for the call. The finally block releases it even
			// though the return value is produced inside try.
			IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// The Marker wrapper takes ownership of the returned local reference.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.Marker> (JNIEnv.CallObjectMethod (Handle, id_getMarker_Lcom_google_maps_android_clustering_ClusterItem_, __args), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.Marker> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getMarker", "(Lcom/google/maps/android/clustering/ClusterItem;)Lcom/google/android/gms/maps/model/Marker;"), __args), JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				GC.KeepAlive (p0);
			}
		}

		// Callback delegate for onBeforeClusterItemRendered, created on first request.
		static Delegate cb_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_;
#pragma warning disable 0169
		static Delegate GetOnBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_Handler ()
		{
			if (cb_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_ == null)
				cb_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_);
			return cb_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_;
		}

		// Both arguments are borrowed handles: the item is wrapped as Java.Lang.Object and the
		// options as MarkerOptions. Changes the override makes to the options act on the same Java
		// object that Java passed in.
		static void n_OnBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Model.MarkerOptions p1 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.MarkerOptions> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnBeforeClusterItemRendered (p0, p1);
		}
#pragma warning restore 0169

		static IntPtr id_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_;
		[Register ("onBeforeClusterItemRendered", "(Lcom/google/maps/android/clustering/ClusterItem;Lcom/google/android/gms/maps/model/MarkerOptions;)V", "GetOnBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_Handler")]
		protected virtual unsafe void OnBeforeClusterItemRendered (global::Java.Lang.Object p0, global::Android.Gms.Maps.Model.MarkerOptions p1)
		{
			if (id_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_ == IntPtr.Zero)
				id_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_ = JNIEnv.GetMethodID (class_ref, "onBeforeClusterItemRendered", "(Lcom/google/maps/android/clustering/ClusterItem;Lcom/google/android/gms/maps/model/MarkerOptions;)V");
			// Only the item gets a new local reference, while MarkerOptions goes by its wrapper
			// handle. So the finally block deletes one reference but keeps both wrappers alive.
			IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onBeforeClusterItemRendered", "(Lcom/google/maps/android/clustering/ClusterItem;Lcom/google/android/gms/maps/model/MarkerOptions;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				GC.KeepAlive (p0);
				GC.KeepAlive (p1);
			}
		}

		static Delegate cb_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_;
#pragma warning disable 0169
		static Delegate GetOnBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_Handler ()
		{
			if (cb_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_ == null)
				cb_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_);
			return cb_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_;
		}

		// Same as the item callback, except that the first argument is wrapped as an ICluster.
		static void n_OnBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Utils.Clustering.ICluster p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ICluster> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Model.MarkerOptions p1 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.MarkerOptions> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnBeforeClusterRendered (p0, p1);
		}
#pragma warning restore 0169

		static IntPtr id_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_;
		[Register ("onBeforeClusterRendered", "(Lcom/google/maps/android/clustering/Cluster;Lcom/google/android/gms/maps/model/MarkerOptions;)V", "GetOnBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_Handler")]
		protected virtual unsafe void OnBeforeClusterRendered (global::Android.Gms.Maps.Utils.Clustering.ICluster p0, global::Android.Gms.Maps.Model.MarkerOptions p1)
		{
			if (id_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_ == IntPtr.Zero)
				id_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_ = JNIEnv.GetMethodID (class_ref, "onBeforeClusterRendered", "(Lcom/google/maps/android/clustering/Cluster;Lcom/google/android/gms/maps/model/MarkerOptions;)V");
			// Both arguments go by their wrapper handles, so this method allocates and frees no
			// local references.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (Handle, id_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onBeforeClusterRendered", "(Lcom/google/maps/android/clustering/Cluster;Lcom/google/android/gms/maps/model/MarkerOptions;)V"), __args);
		}

		// Callback delegate for onClusterItemRendered, created on first request.
		static Delegate cb_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_;
#pragma warning disable 0169
		static Delegate GetOnClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_Handler ()
		{
			if (cb_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_ == null)
				cb_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_);
			return cb_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_;
		}

		// Here the second argument is the Marker object itself, wrapped from the borrowed handle.
		static void n_OnClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Model.Marker p1 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.Marker> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnClusterItemRendered (p0, p1);
		}
#pragma warning restore 0169

		static IntPtr id_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_;
		[Register ("onClusterItemRendered", "(Lcom/google/maps/android/clustering/ClusterItem;Lcom/google/android/gms/maps/model/Marker;)V", "GetOnClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_Handler")]
		protected virtual unsafe void OnClusterItemRendered (global::Java.Lang.Object p0, global::Android.Gms.Maps.Model.Marker p1)
		{
			if (id_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_ == IntPtr.Zero)
				id_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_ = JNIEnv.GetMethodID (class_ref, "onClusterItemRendered", "(Lcom/google/maps/android/clustering/ClusterItem;Lcom/google/android/gms/maps/model/Marker;)V");
			// Same reference handling as OnBeforeClusterItemRendered: one local reference for the
			// item, released in finally, with both wrappers kept alive.
			IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onClusterItemRendered", "(Lcom/google/maps/android/clustering/ClusterItem;Lcom/google/android/gms/maps/model/Marker;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				GC.KeepAlive (p0);
				GC.KeepAlive (p1);
			}
		}

		// Delegate for Java calls to setAnimation on a managed subclass.
		static Delegate cb_setAnimation_Z;
#pragma warning disable 0169
		static Delegate GetSetAnimation_ZHandler ()
		{
			if (cb_setAnimation_Z == null)
				cb_setAnimation_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetAnimation_Z);
			return cb_setAnimation_Z;
		}

		// The JNI boolean arrives already marshalled as a managed bool.
		static void n_SetAnimation_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAnimation (p0);
		}
#pragma warning restore 0169

		static IntPtr id_setAnimation_Z;
		// Public setter forwarded to Java's setAnimation with a single boolean argument.
		[Register ("setAnimation", "(Z)V", "GetSetAnimation_ZHandler")]
		public virtual unsafe void SetAnimation (bool p0)
		{
			if (id_setAnimation_Z == IntPtr.Zero)
				id_setAnimation_Z = JNIEnv.GetMethodID (class_ref, "setAnimation", "(Z)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (Handle, id_setAnimation_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAnimation", "(Z)V"), __args);
		}

		static Delegate cb_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_;
#pragma warning disable 0169
		static Delegate GetShouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_Handler ()
		{
			if (cb_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_ == null)
				cb_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_ShouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_);
			return cb_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_;
		}

		// Wraps the borrowed Cluster and returns the override's decision to Java as a boolean.
		static bool n_ShouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Utils.Clustering.ICluster p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ICluster> (native_p0, JniHandleOwnership.DoNotTransfer);
			return __this.ShouldRenderAsCluster (p0);
		}
#pragma warning restore 0169

		static IntPtr id_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_;
		[Register ("shouldRenderAsCluster", "(Lcom/google/maps/android/clustering/Cluster;)Z", "GetShouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_Handler")]
		protected virtual unsafe bool ShouldRenderAsCluster (global::Android.Gms.Maps.Utils.Clustering.ICluster p0)
		{
			if (id_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_ == IntPtr.Zero)
				id_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_ = JNIEnv.GetMethodID (class_ref, "shouldRenderAsCluster", "(Lcom/google/maps/android/clustering/Cluster;)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// The exact type calls virtually. A subclass calls this class's Java
			// shouldRenderAsCluster non-virtually and resolves the method ID on every call.
			if (GetType () == ThresholdType)
				return JNIEnv.CallBooleanMethod (Handle, id_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_, __args);
			else
				return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "shouldRenderAsCluster", "(Lcom/google/maps/android/clustering/Cluster;)Z"), __args);
		}
	}
}
