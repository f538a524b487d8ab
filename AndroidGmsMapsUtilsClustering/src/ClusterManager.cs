/*
 * Exposes the Java clustering ClusterManager to managed code by forwarding each constructor,
 * property and method through JNI to a Java peer whose handle the base Java.Lang.Object holds.
 * Callers build it from a Context and a GoogleMap (optionally a MarkerManager), change items with
 * AddItem, AddItems, RemoveItem or ClearItems, configure SetAlgorithm, Renderer and the click
 * listeners, and call Cluster. The camera, marker and info-window methods let the same object
 * serve as the map's listener. Each virtual member pairs a lazily cached Java method id with a
 * static n_ callback, so Java calls on a managed subclass reach its overrides, and nested Invoker
 * and Implementor classes bridge the listener interfaces in both directions.
 */
using System;
using System.Collections.Generic;

using Android.Runtime;

namespace Android.Gms.Maps.Utils.Clustering
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']"
	[global::Android.Runtime.Register ("com/google/maps/android/clustering/ClusterManager", DoNotGenerateAcw=true)]
	[global::Java.Interop.JavaTypeParameters (new global::System.String [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
	public partial class ClusterManager : global::Java.Lang.Object, global::Android.Gms.Maps.GoogleMap.IOnCameraChangeListener, global::Android.Gms.Maps.GoogleMap.IOnInfoWindowClickListener, global::Android.Gms.Maps.GoogleMap.IOnMarkerClickListener
	{
		// Cached JNI field id of the Java mAlgorithm field. It stays zero until MAlgorithm is
		// first read or written; whichever accessor runs first fills it and the other reuses it.
		static IntPtr mAlgorithm_jfieldId;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/field[@name='mAlgorithm']"
		[Register ("mAlgorithm")]
		public global::Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm MAlgorithm {
			// Reads the Java field directly rather than calling a Java getter, so no Java-side
			// override takes part. The object comes back as a local reference, and
			// TransferLocalRef gives that reference to GetObject, which releases it after finding
			// or creating the managed IAlgorithm wrapper.
			get {
				if (mAlgorithm_jfieldId == IntPtr.Zero)
					mAlgorithm_jfieldId = JNIEnv.GetFieldID (class_ref, "mAlgorithm", "Lcom/google/maps/android/clustering/algo/Algorithm;");
				// If the Java field holds null, GetObjectField yields a zero handle and the
				// property reads as null.
				return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (JNIEnv.GetObjectField (Handle, mAlgorithm_jfieldId), JniHandleOwnership.TransferLocalRef);
			}
			// Stores straight into the Java field without calling the Java setAlgorithm method, so
			// only the field changes; SetAlgorithm further down goes through that method instead.
			set {
				if (mAlgorithm_jfieldId == IntPtr.Zero)
					mAlgorithm_jfieldId = JNIEnv.GetFieldID (class_ref, "mAlgorithm", "Lcom/google/maps/android/clustering/algo/Algorithm;");
				// A fresh local reference is made for the value so SetField has a handle this
				// method owns; the finally block deletes it even when SetField throws, so repeated
				// assignments do not accumulate local references in the current JNI frame.
				IntPtr local_value = JNIEnv.ToLocalJniHandle (value);
				try {
					JNIEnv.SetField (Handle, mAlgorithm_jfieldId, local_value);
				} finally {
					// The field keeps its own reference to the Java object once SetField returns,
					// so deleting this local reference does not affect the stored value.
					JNIEnv.DeleteLocalRef (local_value);
				}
			}
		}
		
		// Filled by JNIEnv.FindClass the first time class_ref is read and passed by ref so the
		// looked-up class is kept; later reads return the cached handle instead of searching
		// again.
		internal static IntPtr java_class_handle;
		// Java class against which every field id and method id of this type is looked up. The
		// nested ClusterTask and DelayTimer declare their own class_ref, so inside them the simple
		// name refers to their Java class rather than this one.
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/google/maps/android/clustering/ClusterManager", ref java_class_handle);
			}
		}

		// Together with ThresholdType, marks where a managed subclass begins: when GetType()
		// equals ThresholdType a member calls its Java method virtually, otherwise it calls the
		// Java implementation on this class non-virtually.
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		// A managed subclass has a different runtime type, which is exactly the test each
		// forwarding member uses to pick the non-virtual path.
		protected override global::System.Type ThresholdType {
			get { return typeof (ClusterManager); }
		}

		// Used when the runtime wraps a Java ClusterManager that already exists; transfer tells
		// the base whether the wrapper takes over the given reference. No Java object is created
		// here.
		protected ClusterManager (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Id of the Java constructor taking a Context and a GoogleMap; it is looked up only when
		// the exact type ClusterManager is constructed, because subclasses are created from a
		// signature string instead.
		static IntPtr id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/constructor[@name='ClusterManager' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='com.google.android.gms.maps.GoogleMap']]"
		[Register (".ctor", "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;)V", "")]
		public unsafe ClusterManager (global::Android.Content.Context p0, global::Android.Gms.Maps.GoogleMap p1)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java peer is already attached to this object, for example
			// when Java created the object and the runtime is now building its managed
			// counterpart, so a second Java object must not be made.
			if (Handle != IntPtr.Zero)
				return;

			// Two stack slots hold the JNI handles of the Context and the GoogleMap, in the order
			// the Java signature lists them.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			// A managed subclass has a Java class of its own, so the instance is created from
			// GetType() and the signature string; the Java object then belongs to the subclass's
			// class rather than plain ClusterManager, which is what lets Java calls reach the
			// subclass's overrides.
			if (GetType () != typeof (ClusterManager)) {
				// StartCreateInstance returns a local reference that SetHandle takes over; the
				// constructor body runs in FinishCreateInstance afterwards, so Handle is already
				// set if the Java constructor calls back into managed code and needs this
				// instance.
				SetHandle (
						global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;)V", __args),
						JniHandleOwnership.TransferLocalRef);
				global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;)V", __args);
				return;
			}

			// For the exact ClusterManager type the constructor id is fetched once against
			// class_ref and reused on every later construction.
			if (id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_ == IntPtr.Zero)
				id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;)V");
			// Same two-step creation as the subclass path, but by class handle and method id
			// rather than by runtime type and signature string.
			SetHandle (
					global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_, __args),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_, __args);
			// The JValue slots hold only raw handles, which do not keep the managed wrappers
			// reachable; KeepAlive holds the Context and GoogleMap until the Java constructor has
			// finished with them.
			GC.KeepAlive (p0);
			GC.KeepAlive (p1);
		}

		// Id of the overload that also takes a MarkerManager; its signature adds a third object
		// parameter, so it is cached separately from the two-argument constructor's id.
		static IntPtr id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_Lcom_google_maps_android_MarkerManager_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/constructor[@name='ClusterManager' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='com.google.android.gms.maps.GoogleMap'] and parameter[3][@type='com.google.maps.android.MarkerManager']]"
		[Register (".ctor", "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;Lcom/google/maps/android/MarkerManager;)V", "")]
		public unsafe ClusterManager (global::Android.Content.Context p0, global::Android.Gms.Maps.GoogleMap p1, global::Android.Gms.Maps.Utils.MarkerManager p2)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Same early return as the two-argument constructor: an existing peer is kept and no
			// Java object is created.
			if (Handle != IntPtr.Zero)
				return;

			// Three slots in signature order: Context, GoogleMap, then MarkerManager. Reordering
			// them would hand each Java parameter the wrong object, which JNI does not check.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			// Subclass path, identical to the two-argument constructor apart from the longer
			// signature string, which must match the overload the subclass's Java class declares.
			if (GetType () != typeof (ClusterManager)) {
				SetHandle (
						global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;Lcom/google/maps/android/MarkerManager;)V", __args),
						JniHandleOwnership.TransferLocalRef);
				global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;Lcom/google/maps/android/MarkerManager;)V", __args);
				return;
			}

			if (id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_Lcom_google_maps_android_MarkerManager_ == IntPtr.Zero)
				id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_Lcom_google_maps_android_MarkerManager_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Landroid/content/Context;Lcom/google/android/gms/maps/GoogleMap;Lcom/google/maps/android/MarkerManager;)V");
			SetHandle (
					global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_Lcom_google_maps_android_MarkerManager_, __args),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Landroid_content_Context_Lcom_google_android_gms_maps_GoogleMap_Lcom_google_maps_android_MarkerManager_, __args);
			// All three arguments, the MarkerManager included, stay reachable until
			// FinishCreateInstance has returned.
			GC.KeepAlive (p0);
			GC.KeepAlive (p1);
			GC.KeepAlive (p2);
		}

		// Cached delegate for the Java-to-managed getClusterMarkerCollection callback. Kept in a
		// static field, so it is built once and stays reachable for as long as Java may call
		// through it.
		static Delegate cb_getClusterMarkerCollection;
		#pragma warning disable 0169
		// Named as the connector in the Register attribute on ClusterMarkerCollection; the runtime
		// calls it while registering native methods for a Java class that stands for a managed
		// subclass, and it returns the wrapper around n_GetClusterMarkerCollection.
		static Delegate GetGetClusterMarkerCollectionHandler ()
		{
			if (cb_getClusterMarkerCollection == null)
				cb_getClusterMarkerCollection = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetClusterMarkerCollection);
			return cb_getClusterMarkerCollection;
		}

		// Runs when Java calls getClusterMarkerCollection on a managed subclass's peer. It maps
		// native__this back to the managed object without taking over the reference, reads the
		// possibly overridden property, and returns a new local reference for Java to own.
		static IntPtr n_GetClusterMarkerCollection (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.ClusterMarkerCollection);
		}
#pragma warning restore 0169

		// Method id for getClusterMarkerCollection, fetched on the first read of the property and
		// reused afterwards.
		static IntPtr id_getClusterMarkerCollection;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='getClusterMarkerCollection' and count(parameter)=0]"
		public virtual unsafe global::Android.Gms.Maps.Utils.MarkerManager.Collection ClusterMarkerCollection {
			// The third Register argument names GetGetClusterMarkerCollectionHandler, which ties
			// this getter to the n_ callback above.
			[Register ("getClusterMarkerCollection", "()Lcom/google/maps/android/MarkerManager$Collection;", "GetGetClusterMarkerCollectionHandler")]
			get {
				// Returns the collection the Java manager keeps for cluster markers, wrapped as a
				// MarkerManager.Collection; each read makes a JNI call and wraps the returned
				// local reference afresh.
				if (id_getClusterMarkerCollection == IntPtr.Zero)
					id_getClusterMarkerCollection = JNIEnv.GetMethodID (class_ref, "getClusterMarkerCollection", "()Lcom/google/maps/android/MarkerManager$Collection;");
				// Exact ClusterManager: a normal virtual call. Managed subclass: a non-virtual
				// call to the Java implementation on ThresholdClass, so an override that calls
				// base.ClusterMarkerCollection reaches the Java body instead of going back through
				// the Java subclass into the override and recursing. On this path the id is looked
				// up on every call rather than cached.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.MarkerManager.Collection> (JNIEnv.CallObjectMethod (Handle, id_getClusterMarkerCollection), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.MarkerManager.Collection> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getClusterMarkerCollection", "()Lcom/google/maps/android/MarkerManager$Collection;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		// Cached delegate for the getMarkerCollection callback, built on first request like the
		// cluster-marker one.
		static Delegate cb_getMarkerCollection;
		#pragma warning disable 0169
		static Delegate GetGetMarkerCollectionHandler ()
		{
			if (cb_getMarkerCollection == null)
				cb_getMarkerCollection = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetMarkerCollection);
			return cb_getMarkerCollection;
		}

		// Hands the subclass's MarkerCollection back to Java as a new local reference, mirroring
		// n_GetClusterMarkerCollection.
		static IntPtr n_GetMarkerCollection (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.MarkerCollection);
		}
#pragma warning restore 0169

		// Method id for getMarkerCollection; separate from the cluster-marker id because each Java
		// method has its own id.
		static IntPtr id_getMarkerCollection;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='getMarkerCollection' and count(parameter)=0]"
		public virtual unsafe global::Android.Gms.Maps.Utils.MarkerManager.Collection MarkerCollection {
			// Returns the collection used for individual item markers rather than cluster markers;
			// each read is a fresh JNI call.
			[Register ("getMarkerCollection", "()Lcom/google/maps/android/MarkerManager$Collection;", "GetGetMarkerCollectionHandler")]
			get {
				if (id_getMarkerCollection == IntPtr.Zero)
					id_getMarkerCollection = JNIEnv.GetMethodID (class_ref, "getMarkerCollection", "()Lcom/google/maps/android/MarkerManager$Collection;");
				// Same virtual or non-virtual choice as ClusterMarkerCollection, for the same
				// reason.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.MarkerManager.Collection> (JNIEnv.CallObjectMethod (Handle, id_getMarkerCollection), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.MarkerManager.Collection> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getMarkerCollection", "()Lcom/google/maps/android/MarkerManager$Collection;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		// Cached delegate for the getMarkerManager callback.
		static Delegate cb_getMarkerManager;
		#pragma warning disable 0169
		static Delegate GetGetMarkerManagerHandler ()
		{
			if (cb_getMarkerManager == null)
				cb_getMarkerManager = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetMarkerManager);
			return cb_getMarkerManager;
		}

		// Returns the subclass's MarkerManager to Java; null from the override becomes a zero
		// handle.
		static IntPtr n_GetMarkerManager (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.MarkerManager);
		}
#pragma warning restore 0169

		// Method id for getMarkerManager, looked up on first read.
		static IntPtr id_getMarkerManager;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='getMarkerManager' and count(parameter)=0]"
		public virtual unsafe global::Android.Gms.Maps.Utils.MarkerManager MarkerManager {
			// Exposes the MarkerManager the Java object holds, which is either the one given to
			// the three-argument constructor or whatever the Java side chose for the two-argument
			// one.
			[Register ("getMarkerManager", "()Lcom/google/maps/android/MarkerManager;", "GetGetMarkerManagerHandler")]
			get {
				if (id_getMarkerManager == IntPtr.Zero)
					id_getMarkerManager = JNIEnv.GetMethodID (class_ref, "getMarkerManager", "()Lcom/google/maps/android/MarkerManager;");
				// Same dispatch as the other getters: virtual for the exact type, non-virtual on
				// ThresholdClass for subclasses.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.MarkerManager> (JNIEnv.CallObjectMethod (Handle, id_getMarkerManager), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.MarkerManager> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getMarkerManager", "()Lcom/google/maps/android/MarkerManager;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		// Cached delegate for the getRenderer callback.
		static Delegate cb_getRenderer;
#pragma warning disable 0169
		static Delegate GetGetRendererHandler ()
		{
			if (cb_getRenderer == null)
				cb_getRenderer = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetRenderer);
			return cb_getRenderer;
		}

		// Reached when Java calls getRenderer on a managed subclass; returns the result of the
		// overriding Renderer getter as a new local reference.
		static IntPtr n_GetRenderer (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Renderer);
		}
#pragma warning restore 0169

		// Cached delegate for the setRenderer callback; the getter and setter are two Java methods
		// and so need two delegates.
		static Delegate cb_setRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_;
#pragma warning disable 0169
		static Delegate GetSetRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_Handler ()
		{
			if (cb_setRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_ == null)
				cb_setRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_);
			return cb_setRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_;
		}

		// Java passes the renderer without ownership, so GetObject uses DoNotTransfer, and the
		// assignment runs the subclass's Renderer setter.
		static void n_SetRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Renderer = p0;
		}
#pragma warning restore 0169

		// Renderer maps to two Java methods, getRenderer and setRenderer, so each keeps its own
		// id, both filled lazily.
		static IntPtr id_getRenderer;
		static IntPtr id_setRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='getRenderer' and count(parameter)=0]"
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='setRenderer' and count(parameter)=1 and parameter[1][@type='com.google.maps.android.clustering.view.DefaultClusterRenderer&lt;T&gt;']]"
		public virtual unsafe global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer Renderer {
			// The getter is registered against getRenderer with its own connector, separate from
			// the setter's.
			[Register ("getRenderer", "()Lcom/google/maps/android/clustering/view/DefaultClusterRenderer;", "GetGetRendererHandler")]
			get {
				if (id_getRenderer == IntPtr.Zero)
					id_getRenderer = JNIEnv.GetMethodID (class_ref, "getRenderer", "()Lcom/google/maps/android/clustering/view/DefaultClusterRenderer;");
				// A subclass reaches the Java getRenderer non-virtually, so calling base.Renderer
				// from an override does not recurse.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (JNIEnv.CallObjectMethod (Handle, id_getRenderer), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.View.DefaultClusterRenderer> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getRenderer", "()Lcom/google/maps/android/clustering/view/DefaultClusterRenderer;")), JniHandleOwnership.TransferLocalRef);
			}
			
			// The setter is registered against setRenderer; unlike the MAlgorithm setter it calls
			// a Java method instead of writing a field.
			[Register ("setRenderer", "(Lcom/google/maps/android/clustering/view/DefaultClusterRenderer;)V", "GetSetRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_Handler")]
			set {
				if (id_setRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_ == IntPtr.Zero)
					id_setRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_ = JNIEnv.GetMethodID (class_ref, "setRenderer", "(Lcom/google/maps/android/clustering/view/DefaultClusterRenderer;)V");
				// One slot carries the renderer's handle straight from the wrapper, with no extra
				// local reference to delete.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (value);
				// Same threshold test as the getter, so an overriding setter can call
				// base.Renderer = value safely.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_setRenderer_Lcom_google_maps_android_clustering_view_DefaultClusterRenderer_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setRenderer", "(Lcom/google/maps/android/clustering/view/DefaultClusterRenderer;)V"), __args);
				// Holds the renderer wrapper until the Java call has returned, since the slot
				// holds only its handle.
				GC.KeepAlive (value);
			}
		}

		// Cached delegate for the addItem callback.
		static Delegate cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_;
#pragma warning disable 0169
		static Delegate GetAddItem_Lcom_google_maps_android_clustering_ClusterItem_Handler ()
		{
			if (cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_ == null)
				cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_AddItem_Lcom_google_maps_android_clustering_ClusterItem_);
			return cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_;
		}

		// Items arrive as plain Java.Lang.Object because the Java parameter is the type variable
		// T; the signature fixes its erased type as ClusterItem.
		static void n_AddItem_Lcom_google_maps_android_clustering_ClusterItem_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.AddItem (p0);
		}
#pragma warning restore 0169

		// Method id for addItem, whose JNI signature names ClusterItem as the parameter type.
		static IntPtr id_addItem_Lcom_google_maps_android_clustering_ClusterItem_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='addItem' and count(parameter)=1 and parameter[1][@type='T']]"
		[Register ("addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V", "GetAddItem_Lcom_google_maps_android_clustering_ClusterItem_Handler")]
		public virtual unsafe void AddItem (global::Java.Lang.Object p0)
		{
			// No managed check confirms that p0's Java peer implements ClusterItem; the type is
			// fixed only by the Java signature.
			if (id_addItem_Lcom_google_maps_android_clustering_ClusterItem_ == IntPtr.Zero)
				id_addItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNIEnv.GetMethodID (class_ref, "addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V");
			// ToLocalJniHandle makes a new local reference for the item that this method owns; the
			// finally block deletes it whether or not the call throws.
			IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// Threshold test as elsewhere: virtual for the exact type, non-virtual for managed
				// subclasses so base.AddItem reaches Java.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_addItem_Lcom_google_maps_android_clustering_ClusterItem_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				// Keeps the item wrapper alive until after the local reference has been released.
				GC.KeepAlive (p0);
			}
		}

		// Cached delegate for the addItems callback.
		static Delegate cb_addItems_Ljava_util_Collection_;
#pragma warning disable 0169
		static Delegate GetAddItems_Ljava_util_Collection_Handler ()
		{
			if (cb_addItems_Ljava_util_Collection_ == null)
				cb_addItems_Ljava_util_Collection_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_AddItems_Ljava_util_Collection_);
			return cb_addItems_Ljava_util_Collection_;
		}

		// The Java collection is wrapped as an ICollection with JavaCollection.FromJniHandle
		// without taking ownership, then passed to the possibly overridden AddItems.
		static void n_AddItems_Ljava_util_Collection_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::System.Collections.ICollection p0 = global::Android.Runtime.JavaCollection.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.AddItems (p0);
		}
#pragma warning restore 0169

		// Method id for addItems, whose parameter is the raw java.util.Collection type.
		static IntPtr id_addItems_Ljava_util_Collection_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='addItems' and count(parameter)=1 and parameter[1][@type='java.util.Collection&lt;? extends T&gt;']]"
		[Register ("addItems", "(Ljava/util/Collection;)V", "GetAddItems_Ljava_util_Collection_Handler")]
		public virtual unsafe void AddItems (global::System.Collections.ICollection p0)
		{
			if (id_addItems_Ljava_util_Collection_ == IntPtr.Zero)
				id_addItems_Ljava_util_Collection_ = JNIEnv.GetMethodID (class_ref, "addItems", "(Ljava/util/Collection;)V");
			// JavaCollection.ToLocalJniHandle yields a java.util.Collection handle standing for
			// p0, deleted as a local reference in the finally block; an empty collection still
			// produces the Java call.
			IntPtr native_p0 = global::Android.Runtime.JavaCollection.ToLocalJniHandle (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// Subclass calls go non-virtually to the Java addItems, as for the single-item
				// overload.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_addItems_Ljava_util_Collection_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "addItems", "(Ljava/util/Collection;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				// The managed collection stays reachable until the handle derived from it has been
				// released.
				GC.KeepAlive (p0);
			}
		}

		// Cached delegate for the clearItems callback.
		static Delegate cb_clearItems;
#pragma warning disable 0169
		static Delegate GetClearItemsHandler ()
		{
			if (cb_clearItems == null)
				cb_clearItems = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ClearItems);
			return cb_clearItems;
		}

		// Java's call to clearItems on a managed subclass lands here and runs the overriding
		// ClearItems.
		static void n_ClearItems (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ClearItems ();
		}
#pragma warning restore 0169

		// Method id for clearItems; the method takes no arguments, so no JValue buffer or
		// KeepAlive is needed.
		static IntPtr id_clearItems;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='clearItems' and count(parameter)=0]"
		[Register ("clearItems", "()V", "GetClearItemsHandler")]
		public virtual unsafe void ClearItems ()
		{
			if (id_clearItems == IntPtr.Zero)
				id_clearItems = JNIEnv.GetMethodID (class_ref, "clearItems", "()V");
			// Virtual for the exact type, non-virtual on ThresholdClass for subclasses, so an
			// override can chain to the Java clearItems.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_clearItems);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "clearItems", "()V"));
		}

		// Cached delegate for the cluster callback.
		static Delegate cb_cluster;
#pragma warning disable 0169
		static Delegate GetClusterHandler ()
		{
			if (cb_cluster == null)
				cb_cluster = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Cluster);
			return cb_cluster;
		}

		// Reached when Java calls cluster on a managed subclass's peer; runs the managed Cluster
		// override.
		static void n_Cluster (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Cluster ();
		}
#pragma warning restore 0169

		// Method id for the Java cluster method.
		static IntPtr id_cluster;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='cluster' and count(parameter)=0]"
		[Register ("cluster", "()V", "GetClusterHandler")]
		public virtual unsafe void Cluster ()
		{
			// Forwards to Java cluster() and adds no scheduling or threading of its own; whatever
			// that method does with the current items happens on the Java side.
			if (id_cluster == IntPtr.Zero)
				id_cluster = JNIEnv.GetMethodID (class_ref, "cluster", "()V");
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_cluster);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "cluster", "()V"));
		}

		// Cached delegate for the onCameraChange callback.
		static Delegate cb_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_;
#pragma warning disable 0169
		static Delegate GetOnCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_Handler ()
		{
			if (cb_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_ == null)
				cb_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_);
			return cb_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_;
		}

		// The map calls onCameraChange on the Java object; for a managed subclass that call
		// arrives here, with the CameraPosition wrapped without ownership.
		static void n_OnCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Model.CameraPosition p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.CameraPosition> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnCameraChange (p0);
		}
#pragma warning restore 0169

		// Method id for onCameraChange; implementing GoogleMap.IOnCameraChangeListener through it
		// lets this object be registered with the map directly.
		static IntPtr id_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='onCameraChange' and count(parameter)=1 and parameter[1][@type='com.google.android.gms.maps.model.CameraPosition']]"
		[Register ("onCameraChange", "(Lcom/google/android/gms/maps/model/CameraPosition;)V", "GetOnCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_Handler")]
		public virtual unsafe void OnCameraChange (global::Android.Gms.Maps.Model.CameraPosition p0)
		{
			if (id_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_ == IntPtr.Zero)
				id_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_ = JNIEnv.GetMethodID (class_ref, "onCameraChange", "(Lcom/google/android/gms/maps/model/CameraPosition;)V");
			// One slot carries the CameraPosition handle taken from its wrapper.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onCameraChange", "(Lcom/google/android/gms/maps/model/CameraPosition;)V"), __args);
			// Keeps the CameraPosition wrapper alive until the Java call returns.
			GC.KeepAlive (p0);
		}

		// Cached delegate for the onInfoWindowClick callback.
		static Delegate cb_onInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_;
#pragma warning disable 0169
		static Delegate GetOnInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_Handler ()
		{
			if (cb_onInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_ == null)
				cb_onInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_);
			return cb_onInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_;
		}

		// Map info-window clicks on a managed subclass's peer arrive here with the Marker wrapped
		// without ownership.
		static void n_OnInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Model.Marker p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.Marker> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnInfoWindowClick (p0);
		}
#pragma warning restore 0169

		// Method id for onInfoWindowClick; this method implements
		// GoogleMap.IOnInfoWindowClickListener.
		static IntPtr id_onInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='onInfoWindowClick' and count(parameter)=1 and parameter[1][@type='com.google.android.gms.maps.model.Marker']]"
		[Register ("onInfoWindowClick", "(Lcom/google/android/gms/maps/model/Marker;)V", "GetOnInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_Handler")]
		public virtual unsafe void OnInfoWindowClick (global::Android.Gms.Maps.Model.Marker p0)
		{
			if (id_onInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_ == IntPtr.Zero)
				id_onInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_ = JNIEnv.GetMethodID (class_ref, "onInfoWindowClick", "(Lcom/google/android/gms/maps/model/Marker;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// Subclass calls reach the Java body non-virtually, so an override can call
			// base.OnInfoWindowClick to keep the Java handling.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_onInfoWindowClick_Lcom_google_android_gms_maps_model_Marker_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onInfoWindowClick", "(Lcom/google/android/gms/maps/model/Marker;)V"), __args);
			// Keeps the Marker wrapper alive past the call.
			GC.KeepAlive (p0);
		}

		// Cached delegate for onMarkerClick; its Func type ends in bool because the Java method
		// returns a boolean.
		static Delegate cb_onMarkerClick_Lcom_google_android_gms_maps_model_Marker_;
#pragma warning disable 0169
		static Delegate GetOnMarkerClick_Lcom_google_android_gms_maps_model_Marker_Handler ()
		{
			if (cb_onMarkerClick_Lcom_google_android_gms_maps_model_Marker_ == null)
				cb_onMarkerClick_Lcom_google_android_gms_maps_model_Marker_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_OnMarkerClick_Lcom_google_android_gms_maps_model_Marker_);
			return cb_onMarkerClick_Lcom_google_android_gms_maps_model_Marker_;
		}

		// Returns the managed override's result to Java unchanged, so a subclass decides what the
		// map sees as the marker-click outcome.
		static bool n_OnMarkerClick_Lcom_google_android_gms_maps_model_Marker_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Model.Marker p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.Marker> (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.OnMarkerClick (p0);
			return __ret;
		}
#pragma warning restore 0169

		// Method id for onMarkerClick, whose signature ends in Z for a Java boolean result.
		static IntPtr id_onMarkerClick_Lcom_google_android_gms_maps_model_Marker_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='onMarkerClick' and count(parameter)=1 and parameter[1][@type='com.google.android.gms.maps.model.Marker']]"
		[Register ("onMarkerClick", "(Lcom/google/android/gms/maps/model/Marker;)Z", "GetOnMarkerClick_Lcom_google_android_gms_maps_model_Marker_Handler")]
		public virtual unsafe bool OnMarkerClick (global::Android.Gms.Maps.Model.Marker p0)
		{
			if (id_onMarkerClick_Lcom_google_android_gms_maps_model_Marker_ == IntPtr.Zero)
				id_onMarkerClick_Lcom_google_android_gms_maps_model_Marker_ = JNIEnv.GetMethodID (class_ref, "onMarkerClick", "(Lcom/google/android/gms/maps/model/Marker;)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// Set by whichever branch runs and returned after the Marker has been kept alive.
			bool __ret;
			// CallBooleanMethod and CallNonvirtualBooleanMethod return the Java boolean result;
			// the branch is chosen the same way as in the void members.
			if (GetType () == ThresholdType)
				__ret = JNIEnv.CallBooleanMethod  (Handle, id_onMarkerClick_Lcom_google_android_gms_maps_model_Marker_, __args);
			else
				__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onMarkerClick", "(Lcom/google/android/gms/maps/model/Marker;)Z"), __args);
			GC.KeepAlive (p0);
			return __ret;
		}

		// Cached delegate for the removeItem callback.
		static Delegate cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_;
#pragma warning disable 0169
		static Delegate GetRemoveItem_Lcom_google_maps_android_clustering_ClusterItem_Handler ()
		{
			if (cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ == null)
				cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RemoveItem_Lcom_google_maps_android_clustering_ClusterItem_);
			return cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_;
		}

		// Like n_AddItem, the item arrives as a plain Java.Lang.Object because the Java parameter
		// is the type variable T.
		static void n_RemoveItem_Lcom_google_maps_android_clustering_ClusterItem_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.RemoveItem (p0);
		}
#pragma warning restore 0169

		// Method id for removeItem, whose JNI signature uses ClusterItem as the parameter type.
		static IntPtr id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='removeItem' and count(parameter)=1 and parameter[1][@type='T']]"
		[Register ("removeItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V", "GetRemoveItem_Lcom_google_maps_android_clustering_ClusterItem_Handler")]
		public virtual unsafe void RemoveItem (global::Java.Lang.Object p0)
		{
			if (id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ == IntPtr.Zero)
				id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNIEnv.GetMethodID (class_ref, "removeItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V");
			// A new local reference for the item is made here and deleted in the finally block,
			// the same handling as AddItem.
			IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "removeItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				// The item wrapper stays alive until its local reference has been deleted.
				GC.KeepAlive (p0);
			}
		}

		// Cached delegate for the setAlgorithm callback.
		static Delegate cb_setAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_;
#pragma warning disable 0169
		static Delegate GetSetAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_Handler ()
		{
			if (cb_setAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_ == null)
				cb_setAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_);
			return cb_setAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_;
		}

		// Java passes the algorithm without ownership; the managed SetAlgorithm override receives
		// it as an IAlgorithm wrapper.
		static void n_SetAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetAlgorithm (p0);
		}
#pragma warning restore 0169

		// Method id for setAlgorithm.
		static IntPtr id_setAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='setAlgorithm' and count(parameter)=1 and parameter[1][@type='com.google.maps.android.clustering.algo.Algorithm&lt;T&gt;']]"
		[Register ("setAlgorithm", "(Lcom/google/maps/android/clustering/algo/Algorithm;)V", "GetSetAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_Handler")]
		public virtual unsafe void SetAlgorithm (global::Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm p0)
		{
			// Calls the Java setAlgorithm method, so whatever that method does beyond storing runs
			// too; assigning MAlgorithm changes only the field.
			if (id_setAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_ == IntPtr.Zero)
				id_setAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_ = JNIEnv.GetMethodID (class_ref, "setAlgorithm", "(Lcom/google/maps/android/clustering/algo/Algorithm;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setAlgorithm_Lcom_google_maps_android_clustering_algo_Algorithm_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAlgorithm", "(Lcom/google/maps/android/clustering/algo/Algorithm;)V"), __args);
			// Keeps the algorithm wrapper reachable until the Java call has returned.
			GC.KeepAlive (p0);
		}

		// Cached delegate for the setOnClusterClickListener callback.
		static Delegate cb_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_;
#pragma warning disable 0169
		static Delegate GetSetOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_Handler ()
		{
			if (cb_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_ == null)
				cb_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_);
			return cb_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_;
		}

		// A listener given by Java is wrapped as IOnClusterClickListener, which yields an
		// IOnClusterClickListenerInvoker when the object has no managed counterpart.
		static void n_SetOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterClickListener p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterClickListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetOnClusterClickListener (p0);
		}
#pragma warning restore 0169

		// Method id for setOnClusterClickListener.
		static IntPtr id_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='setOnClusterClickListener' and count(parameter)=1 and parameter[1][@type='com.google.maps.android.clustering.ClusterManager.OnClusterClickListener&lt;T&gt;']]"
		[Register ("setOnClusterClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterClickListener;)V", "GetSetOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_Handler")]
		public virtual unsafe void SetOnClusterClickListener (global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterClickListener p0)
		{
			if (id_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_ == IntPtr.Zero)
				id_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_ = JNIEnv.GetMethodID (class_ref, "setOnClusterClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterClickListener;)V");
			// The listener's own Java handle goes into the slot; an
			// IOnClusterClickListenerImplementor supplies the handle of its Java object, so
			// managed handlers are reached through it.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOnClusterClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterClickListener;)V"), __args);
			// Keeps the listener wrapper alive until Java has the listener.
			GC.KeepAlive (p0);
		}

		// Cached delegate for the setOnClusterInfoWindowClickListener callback.
		static Delegate cb_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_;
#pragma warning disable 0169
		static Delegate GetSetOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_Handler ()
		{
			if (cb_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_ == null)
				cb_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_);
			return cb_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_;
		}

		// Java's listener argument is wrapped as IOnClusterInfoWindowClickListener without taking
		// ownership before the override runs.
		static void n_SetOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterInfoWindowClickListener p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterInfoWindowClickListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetOnClusterInfoWindowClickListener (p0);
		}
#pragma warning restore 0169

		// Method id for setOnClusterInfoWindowClickListener.
		static IntPtr id_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='setOnClusterInfoWindowClickListener' and count(parameter)=1 and parameter[1][@type='com.google.maps.android.clustering.ClusterManager.OnClusterInfoWindowClickListener&lt;T&gt;']]"
		[Register ("setOnClusterInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterInfoWindowClickListener;)V", "GetSetOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_Handler")]
		public virtual unsafe void SetOnClusterInfoWindowClickListener (global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterInfoWindowClickListener p0)
		{
			if (id_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_ == IntPtr.Zero)
				id_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_ = JNIEnv.GetMethodID (class_ref, "setOnClusterInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterInfoWindowClickListener;)V");
			// Same single-slot forwarding as SetOnClusterClickListener, with the info-window
			// listener's handle.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOnClusterInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterInfoWindowClickListener;)V"), __args);
			GC.KeepAlive (p0);
		}

		// Cached delegate for the setOnClusterItemClickListener callback.
		static Delegate cb_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_;
#pragma warning disable 0169
		static Delegate GetSetOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_Handler ()
		{
			if (cb_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_ == null)
				cb_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_);
			return cb_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_;
		}

		// The item-click listener from Java is wrapped before reaching the managed override.
		static void n_SetOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemClickListener p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemClickListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetOnClusterItemClickListener (p0);
		}
#pragma warning restore 0169

		// Method id for setOnClusterItemClickListener.
		static IntPtr id_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='setOnClusterItemClickListener' and count(parameter)=1 and parameter[1][@type='com.google.maps.android.clustering.ClusterManager.OnClusterItemClickListener&lt;T&gt;']]"
		[Register ("setOnClusterItemClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemClickListener;)V", "GetSetOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_Handler")]
		public virtual unsafe void SetOnClusterItemClickListener (global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemClickListener p0)
		{
			if (id_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_ == IntPtr.Zero)
				id_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_ = JNIEnv.GetMethodID (class_ref, "setOnClusterItemClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemClickListener;)V");
			// Forwards the listener's handle in one slot; a subclass call goes non-virtually to
			// the Java setter.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOnClusterItemClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemClickListener;)V"), __args);
			GC.KeepAlive (p0);
		}

		// Cached delegate for the setOnClusterItemInfoWindowClickListener callback.
		static Delegate cb_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_;
#pragma warning disable 0169
		static Delegate GetSetOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_Handler ()
		{
			if (cb_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_ == null)
				cb_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_);
			return cb_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_;
		}

		// Wraps Java's listener and passes it to the overriding
		// SetOnClusterItemInfoWindowClickListener.
		static void n_SetOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemInfoWindowClickListener p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemInfoWindowClickListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetOnClusterItemInfoWindowClickListener (p0);
		}
#pragma warning restore 0169

		// Method id for setOnClusterItemInfoWindowClickListener.
		static IntPtr id_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='setOnClusterItemInfoWindowClickListener' and count(parameter)=1 and parameter[1][@type='com.google.maps.android.clustering.ClusterManager.OnClusterItemInfoWindowClickListener&lt;T&gt;']]"
		[Register ("setOnClusterItemInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemInfoWindowClickListener;)V", "GetSetOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_Handler")]
		public virtual unsafe void SetOnClusterItemInfoWindowClickListener (global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemInfoWindowClickListener p0)
		{
			if (id_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_ == IntPtr.Zero)
				id_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_ = JNIEnv.GetMethodID (class_ref, "setOnClusterItemInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemInfoWindowClickListener;)V");
			// The item info-window listener handle is passed as the only argument.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOnClusterItemInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemInfoWindowClickListener;)V"), __args);
			GC.KeepAlive (p0);
		}

		// Cached delegate for shouldRenderAsCluster; its Func type carries the float and int
		// parameters plus the bool result.
		static Delegate cb_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FI;
#pragma warning disable 0169
		static Delegate GetShouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FIHandler ()
		{
			if (cb_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FI == null)
				cb_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FI = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, float, int, bool>) n_ShouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FI);
			return cb_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FI;
		}

		// The float and int arrive as JNI primitives and are passed on unchanged; only the cluster
		// handle needs wrapping. The override's Boolean result goes straight back to Java.
		static bool n_ShouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FI (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, float p1, int p2)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Utils.Clustering.ICluster p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ICluster> (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.ShouldRenderAsCluster (p0, p1, p2);
			return __ret;
		}
#pragma warning restore 0169

		// Method id for shouldRenderAsCluster, whose signature (Cluster, float, int) returns a
		// boolean.
		static IntPtr id_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FI;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/method[@name='shouldRenderAsCluster' and count(parameter)=3 and parameter[1][@type='com.google.maps.android.clustering.Cluster&lt;T&gt;'] and parameter[2][@type='float'] and parameter[3][@type='int']]"
		[Register ("shouldRenderAsCluster", "(Lcom/google/maps/android/clustering/Cluster;FI)Z", "GetShouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FIHandler")]
		public virtual unsafe bool ShouldRenderAsCluster (global::Android.Gms.Maps.Utils.Clustering.ICluster p0, float p1, int p2)
		{
			if (id_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FI == IntPtr.Zero)
				id_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FI = JNIEnv.GetMethodID (class_ref, "shouldRenderAsCluster", "(Lcom/google/maps/android/clustering/Cluster;FI)Z");
			// Three slots: the cluster's handle, then p1 and p2 copied by value into their JValue
			// slots.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			bool __ret;
			// Same threshold test, so a subclass overriding this method can call
			// base.ShouldRenderAsCluster to get the Java decision.
			if (GetType () == ThresholdType)
				__ret = JNIEnv.CallBooleanMethod  (Handle, id_shouldRenderAsCluster_Lcom_google_maps_android_clustering_Cluster_FI, __args);
			else
				__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "shouldRenderAsCluster", "(Lcom/google/maps/android/clustering/Cluster;FI)Z"), __args);
			// Only the cluster needs KeepAlive; the float and int were already copied into the
			// slots.
			GC.KeepAlive (p0);
			return __ret;
		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/interface[@name='ClusterManager.OnClusterClickListener']"
		[Register ("com/google/maps/android/clustering/ClusterManager$OnClusterClickListener", "", "Android.Gms.Maps.Utils.Clustering.ClusterManager/IOnClusterClickListenerInvoker")]
		[global::Java.Interop.JavaTypeParameters (new global::System.String [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
		public interface IOnClusterClickListener : IJavaObject, IDisposable
		{
			// The connector string names a handler on IOnClusterClickListenerInvoker, which the
			// runtime uses to route Java onClusterClick calls into a managed class that implements
			// this interface.
			[Register ("onClusterClick", "(Lcom/google/maps/android/clustering/Cluster;)Z", "GetOnClusterClick_Lcom_google_maps_android_clustering_Cluster_Handler:Android.Gms.Maps.Utils.Clustering.ClusterManager/IOnClusterClickListenerInvoker, GoogleMapsUtility")]
			bool OnClusterClick (global::Android.Gms.Maps.Utils.Clustering.ICluster p0);
		}
		
		// Wraps a Java object that implements OnClusterClickListener so managed code can call it
		// through IOnClusterClickListener.
		[global::Android.Runtime.Register ("com/google/maps/android/clustering/ClusterManager$OnClusterClickListener", DoNotGenerateAcw=true)]
		internal class IOnClusterClickListenerInvoker : global::Java.Lang.Object, global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterClickListener
		{
			/// <summary>
			/// Per-instance global reference to the wrapped object's concrete class; it shadows
			/// ClusterManager.class_ref inside this type, so method ids here are looked up on the
			/// listener's own class.
			/// </summary>
			IntPtr class_ref;
			
			/// <summary>
			/// The interface's Java class, found once when the type initializes and used only by
			/// Validate.
			/// </summary>
			static IntPtr java_class_ref = JNIEnv.FindClass ("com/google/maps/android/clustering/ClusterManager$OnClusterClickListener");

			/// <summary>
			/// Returns the wrapped object's concrete class rather than the interface.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (IOnClusterClickListenerInvoker); }
			}

			/// <summary>
			/// Returns the managed IOnClusterClickListener for a handle, reusing an existing
			/// wrapper when the runtime already has one.
			/// </summary>
			public static IOnClusterClickListener GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IOnClusterClickListener> (handle, transfer);
			}

			/// <summary>
			/// Runs before the base constructor takes the handle, so an object that does not
			/// implement OnClusterClickListener fails with InvalidCastException naming its actual
			/// Java class, and no wrapper is built around it.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
								JNIEnv.GetClassNameFromInstance (handle), "com.google.maps.android.clustering.ClusterManager.OnClusterClickListener"));
				return handle;
			}

			/// <summary>
			/// Deletes the global class reference made by the constructor and zeroes it, so a
			/// second Dispose skips the delete; the base call then releases the object handle
			/// itself.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}
			
			/// <summary>
			/// GetObjectClass returns a local reference to the object's concrete class; it is
			/// promoted to a global reference kept for the invoker's lifetime, and the local one is
			/// deleted at once.
			/// </summary>
			public IOnClusterClickListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}
			
			/// <summary>
			/// Cached delegate for the onClusterClick callback.
			/// </summary>
			static Delegate cb_onClusterClick_Lcom_google_maps_android_clustering_Cluster_;
#pragma warning disable 0169
			static Delegate GetOnClusterClick_Lcom_google_maps_android_clustering_Cluster_Handler ()
			{
				if (cb_onClusterClick_Lcom_google_maps_android_clustering_Cluster_ == null)
					cb_onClusterClick_Lcom_google_maps_android_clustering_Cluster_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_OnClusterClick_Lcom_google_maps_android_clustering_Cluster_);
				return cb_onClusterClick_Lcom_google_maps_android_clustering_Cluster_;
			}

			/// <summary>
			/// Reached when Java calls onClusterClick on a managed implementation: the Java object
			/// is mapped back to the managed listener, the cluster is wrapped, and the managed
			/// Boolean result goes to Java.
			/// </summary>
			static bool n_OnClusterClick_Lcom_google_maps_android_clustering_Cluster_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterClickListener __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterClickListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Gms.Maps.Utils.Clustering.ICluster p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ICluster> (native_p0, JniHandleOwnership.DoNotTransfer);
				bool __ret = __this.OnClusterClick (p0);
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Instance field rather than static, because it is looked up against this invoker's
			/// class_ref, which can be a different concrete class for each wrapped listener.
			/// </summary>
			IntPtr id_onClusterClick_Lcom_google_maps_android_clustering_Cluster_;
			/// <summary>
			/// Calls the wrapped Java object virtually in every case; the invoker stands for a Java
			/// implementation, so there is no managed subclass to dispatch around.
			/// </summary>
			public unsafe bool OnClusterClick (global::Android.Gms.Maps.Utils.Clustering.ICluster p0)
			{
				if (id_onClusterClick_Lcom_google_maps_android_clustering_Cluster_ == IntPtr.Zero)
					id_onClusterClick_Lcom_google_maps_android_clustering_Cluster_ = JNIEnv.GetMethodID (class_ref, "onClusterClick", "(Lcom/google/maps/android/clustering/Cluster;)Z");
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				// The cluster's handle goes in directly from its wrapper, with no extra local
				// reference.
				bool __ret = JNIEnv.CallBooleanMethod (Handle, id_onClusterClick_Lcom_google_maps_android_clustering_Cluster_, __args);
				return __ret;
			}
			
		}
		
		// Carries the clicked cluster to handlers together with a writable Handled flag that
		// IOnClusterClickListenerImplementor returns to Java as the listener's result.
		public class ClusterClickEventArgs : global::System.EventArgs
		{
			/// <summary>
			/// handled is the starting value of Handled; IOnClusterClickListenerImplementor passes
			/// true.
			/// </summary>
			public ClusterClickEventArgs (bool handled, global::Android.Gms.Maps.Utils.Clustering.ICluster p0)
			{
				this.handled = handled;
				this.p0 = p0;
			}

			bool handled;
			public bool Handled {
				get { return handled; }
				set { handled = value; }
			}

			global::Android.Gms.Maps.Utils.Clustering.ICluster p0;
			public global::Android.Gms.Maps.Utils.Clustering.ICluster P0 {
				get { return p0; }
			}
		}

		// Managed side of a Java listener object of the registered mono class; when that Java
		// object's onClusterClick reaches this instance, the call is forwarded to Handler, letting
		// an EventHandler act as an OnClusterClickListener.
		[global::Android.Runtime.Register ("mono/com/google/maps/android/clustering/ClusterManager_OnClusterClickListenerImplementor")]
		internal sealed class IOnClusterClickListenerImplementor : global::Java.Lang.Object, IOnClusterClickListener {

			/// <summary>
			/// Object passed as sender to every Handler call; fixed at construction.
			/// </summary>
			object sender;

			/// <summary>
			/// The Java object is created with its no-argument constructor, and the local reference
			/// from StartCreateInstance goes to the base with TransferLocalRef.
			/// </summary>
			public IOnClusterClickListenerImplementor (object sender) : base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/google/maps/android/clustering/ClusterManager_OnClusterClickListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
			{
				global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
				this.sender = sender;
			}

			#pragma warning disable 0649
			/// <summary>
			/// Multicast handler list; null means no subscriber. It is a public field so code
			/// outside this class can combine or remove delegates in it directly.
			/// </summary>
			public EventHandler<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.ClusterClickEventArgs> Handler;
			#pragma warning restore 0649

			/// <summary>
			/// Worked case: one handler that leaves Handled alone means the args start at true and
			/// true goes to Java; if it sets Handled = false, false goes back. With no handler the
			/// method returns false without making args. Several handlers share one args object, so
			/// the last write to Handled decides.
			/// </summary>
			public bool OnClusterClick (global::Android.Gms.Maps.Utils.Clustering.ICluster p0)
			{
				// Copying Handler into a local first means a handler removed by another thread
				// between the null check and the call does not turn the call into a
				// NullReferenceException.
				var __h = Handler;
				if (__h != null) {
					var __e = new global::Android.Gms.Maps.Utils.Clustering.ClusterManager.ClusterClickEventArgs (true, p0);
					__h (sender, __e);
					return __e.Handled;
				}
				return false;
			}

			/// <summary>
			/// Reports whether no handler is attached, which callers can use to tell when the
			/// implementor no longer forwards to anything.
			/// </summary>
			internal static bool __IsEmpty (global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterClickListenerImplementor value)
			{
				return value.Handler == null;
			}
		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/interface[@name='ClusterManager.OnClusterInfoWindowClickListener']"
		[Register ("com/google/maps/android/clustering/ClusterManager$OnClusterInfoWindowClickListener", "", "Android.Gms.Maps.Utils.Clustering.ClusterManager/IOnClusterInfoWindowClickListenerInvoker")]
		[global::Java.Interop.JavaTypeParameters (new global::System.String [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
		public interface IOnClusterInfoWindowClickListener : IJavaObject, IDisposable
		{
			// Registered with a handler on IOnClusterInfoWindowClickListenerInvoker; the Java
			// method returns void, so no result flows back.
			[Register ("onClusterInfoWindowClick", "(Lcom/google/maps/android/clustering/Cluster;)V", "GetOnClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_Handler:Android.Gms.Maps.Utils.Clustering.ClusterManager/IOnClusterInfoWindowClickListenerInvoker, GoogleMapsUtility")]
			void OnClusterInfoWindowClick (global::Android.Gms.Maps.Utils.Clustering.ICluster p0);
		}
		
		// Wraps a Java OnClusterInfoWindowClickListener so managed code can invoke it; built the
		// same way as IOnClusterClickListenerInvoker.
		[global::Android.Runtime.Register ("com/google/maps/android/clustering/ClusterManager$OnClusterInfoWindowClickListener", DoNotGenerateAcw=true)]
		internal class IOnClusterInfoWindowClickListenerInvoker : global::Java.Lang.Object, global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterInfoWindowClickListener
		{
			/// <summary>
			/// Global reference to the wrapped listener's concrete class, owned by this invoker and
			/// released in Dispose.
			/// </summary>
			IntPtr class_ref;
			
			static IntPtr java_class_ref = JNIEnv.FindClass ("com/google/maps/android/clustering/ClusterManager$OnClusterInfoWindowClickListener");

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (IOnClusterInfoWindowClickListenerInvoker); }
			}

			public static IOnClusterInfoWindowClickListener GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IOnClusterInfoWindowClickListener> (handle, transfer);
			}

			/// <summary>
			/// Rejects handles whose object is not an OnClusterInfoWindowClickListener with
			/// InvalidCastException before any wrapper exists.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
								JNIEnv.GetClassNameFromInstance (handle), "com.google.maps.android.clustering.ClusterManager.OnClusterInfoWindowClickListener"));
				return handle;
			}

			/// <summary>
			/// Releases the class reference once and zeroes it so repeated Dispose calls do not
			/// delete it twice.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}
			
			/// <summary>
			/// Promotes the object's class to a global reference and drops the temporary local one.
			/// </summary>
			public IOnClusterInfoWindowClickListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}
			
			static Delegate cb_onClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_;
#pragma warning disable 0169
			static Delegate GetOnClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_Handler ()
			{
				if (cb_onClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_ == null)
					cb_onClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_);
				return cb_onClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_;
			}

			/// <summary>
			/// Java's onClusterInfoWindowClick on a managed implementation lands here and calls the
			/// managed method with the wrapped cluster.
			/// </summary>
			static void n_OnClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterInfoWindowClickListener __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterInfoWindowClickListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Android.Gms.Maps.Utils.Clustering.ICluster p0 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ICluster> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.OnClusterInfoWindowClick (p0);
			}
#pragma warning restore 0169

			/// <summary>
			/// Per-instance id, looked up on this listener's own class.
			/// </summary>
			IntPtr id_onClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_;
			/// <summary>
			/// A plain virtual void call on the wrapped Java object.
			/// </summary>
			public unsafe void OnClusterInfoWindowClick (global::Android.Gms.Maps.Utils.Clustering.ICluster p0)
			{
				if (id_onClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_ == IntPtr.Zero)
					id_onClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_ = JNIEnv.GetMethodID (class_ref, "onClusterInfoWindowClick", "(Lcom/google/maps/android/clustering/Cluster;)V");
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				JNIEnv.CallVoidMethod (Handle, id_onClusterInfoWindowClick_Lcom_google_maps_android_clustering_Cluster_, __args);
			}
			
		}

		// Carries only the cluster: the Java callback returns nothing, so there is no Handled flag
		// to report back.
		public class ClusterInfoWindowClickEventArgs : global::System.EventArgs
		{
			public ClusterInfoWindowClickEventArgs (global::Android.Gms.Maps.Utils.Clustering.ICluster p0)
			{
				this.p0 = p0;
			}

			global::Android.Gms.Maps.Utils.Clustering.ICluster p0;
			public global::Android.Gms.Maps.Utils.Clustering.ICluster P0 {
				get { return p0; }
			}
		}

		// Managed side of a Java OnClusterInfoWindowClickListener object; each callback raises
		// Handler with the stored sender.
		[global::Android.Runtime.Register ("mono/com/google/maps/android/clustering/ClusterManager_OnClusterInfoWindowClickListenerImplementor")]
		internal sealed class IOnClusterInfoWindowClickListenerImplementor : global::Java.Lang.Object, IOnClusterInfoWindowClickListener {

			object sender;

			/// <summary>
			/// Creates the Java object through its no-argument constructor and records the sender
			/// for later events.
			/// </summary>
			public IOnClusterInfoWindowClickListenerImplementor (object sender) : base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/google/maps/android/clustering/ClusterManager_OnClusterInfoWindowClickListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
			{
				global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
				this.sender = sender;
			}

			#pragma warning disable 0649
			/// <summary>
			/// Null until a handler is attached; the callback then does nothing.
			/// </summary>
			public EventHandler<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.ClusterInfoWindowClickEventArgs> Handler;
			#pragma warning restore 0649

			/// <summary>
			/// No result goes back to Java, so args are built only when a handler exists and
			/// nothing is read from them afterwards.
			/// </summary>
			public void OnClusterInfoWindowClick (global::Android.Gms.Maps.Utils.Clustering.ICluster p0)
			{
				var __h = Handler;
				if (__h != null)
					__h (sender, new global::Android.Gms.Maps.Utils.Clustering.ClusterManager.ClusterInfoWindowClickEventArgs (p0));
			}

			/// <summary>
			/// True when no handler remains attached.
			/// </summary>
			internal static bool __IsEmpty (global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterInfoWindowClickListenerImplementor value)
			{
				return value.Handler == null;
			}
		}
		
		// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/interface[@name='ClusterManager.OnClusterItemClickListener']"
		[Register ("com/google/maps/android/clustering/ClusterManager$OnClusterItemClickListener", "", "Android.Gms.Maps.Utils.Clustering.ClusterManager/IOnClusterItemClickListenerInvoker")]
		[global::Java.Interop.JavaTypeParameters (new global::System.String [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
		public interface IOnClusterItemClickListener : IJavaObject, IDisposable
		{
			// The item parameter is typed Java.Lang.Object because the Java parameter is the type
			// variable T; the handler receives the item's wrapper, not a narrower managed type.
			[Register ("onClusterItemClick", "(Lcom/google/maps/android/clustering/ClusterItem;)Z", "GetOnClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_Handler:Android.Gms.Maps.Utils.Clustering.ClusterManager/IOnClusterItemClickListenerInvoker, GoogleMapsUtility")]
			bool OnClusterItemClick (global::Java.Lang.Object p0);
		}
		
		// Wraps a Java OnClusterItemClickListener for calls from managed code, following the same
		// pattern as the other invokers.
		[global::Android.Runtime.Register ("com/google/maps/android/clustering/ClusterManager$OnClusterItemClickListener", DoNotGenerateAcw=true)]
		internal class IOnClusterItemClickListenerInvoker : global::Java.Lang.Object, global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemClickListener
		{
			/// <summary>
			/// Global reference to the wrapped object's concrete class, deleted in Dispose.
			/// </summary>
			IntPtr class_ref;
			
			static IntPtr java_class_ref = JNIEnv.FindClass ("com/google/maps/android/clustering/ClusterManager$OnClusterItemClickListener");

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (IOnClusterItemClickListenerInvoker); }
			}

			public static IOnClusterItemClickListener GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IOnClusterItemClickListener> (handle, transfer);
			}

			/// <summary>
			/// Checks the handle against the interface's class and throws InvalidCastException on a
			/// mismatch.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
								JNIEnv.GetClassNameFromInstance (handle), "com.google.maps.android.clustering.ClusterManager.OnClusterItemClickListener"));
				return handle;
			}

			/// <summary>
			/// Deletes the class reference and zeroes it before the base releases the object
			/// handle.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}
			
			/// <summary>
			/// The class reference is taken from the validated Handle, so it always describes the
			/// wrapped object's real class.
			/// </summary>
			public IOnClusterItemClickListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}
			
			static Delegate cb_onClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_;
#pragma warning disable 0169
			static Delegate GetOnClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_Handler ()
			{
				if (cb_onClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_ == null)
					cb_onClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_OnClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_);
				return cb_onClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_;
			}

			/// <summary>
			/// Reached when Java calls onClusterItemClick on a managed implementation; the item is
			/// wrapped as Java.Lang.Object and the managed result returns to Java.
			/// </summary>
			static bool n_OnClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemClickListener __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemClickListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
				bool __ret = __this.OnClusterItemClick (p0);
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Per-instance method id for onClusterItemClick on this listener's class.
			/// </summary>
			IntPtr id_onClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_;
			/// <summary>
			/// Unlike OnClusterClick, the item is passed through ToLocalJniHandle, which makes a
			/// new local reference that is deleted after the call.
			/// </summary>
			public unsafe bool OnClusterItemClick (global::Java.Lang.Object p0)
			{
				if (id_onClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_ == IntPtr.Zero)
					id_onClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_ = JNIEnv.GetMethodID (class_ref, "onClusterItemClick", "(Lcom/google/maps/android/clustering/ClusterItem;)Z");
				IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// The Java listener's boolean comes back as the result of this method.
				bool __ret = JNIEnv.CallBooleanMethod (Handle, id_onClusterItemClick_Lcom_google_maps_android_clustering_ClusterItem_, __args);
				JNIEnv.DeleteLocalRef (native_p0);
				return __ret;
			}
			
		}
		
		// Carries the clicked item and a Handled flag that becomes the Java listener's return
		// value.
		public class ClusterItemClickEventArgs : global::System.EventArgs
		{
			/// <summary>
			/// handled seeds Handled; the implementor passes true so a handler that does nothing
			/// reports the click as handled.
			/// </summary>
			public ClusterItemClickEventArgs (bool handled, global::Java.Lang.Object p0)
			{
				this.handled = handled;
				this.p0 = p0;
			}

			bool handled;
			public bool Handled {
				get { return handled; }
				set { handled = value; }
			}

			global::Java.Lang.Object p0;
			public global::Java.Lang.Object P0 {
				get { return p0; }
			}
		}

		// Managed side of a Java OnClusterItemClickListener object; clicks are forwarded to
		// Handler with the stored sender.
		[global::Android.Runtime.Register ("mono/com/google/maps/android/clustering/ClusterManager_OnClusterItemClickListenerImplementor")]
		internal sealed class IOnClusterItemClickListenerImplementor : global::Java.Lang.Object, IOnClusterItemClickListener {

			object sender;

			/// <summary>
			/// Created through the Java no-argument constructor, as with the other implementors.
			/// </summary>
			public IOnClusterItemClickListenerImplementor (object sender) : base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/google/maps/android/clustering/ClusterManager_OnClusterItemClickListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
			{
				global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
				this.sender = sender;
			}

			#pragma warning disable 0649
			/// <summary>
			/// Multicast handler list; null means no subscriber.
			/// </summary>
			public EventHandler<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.ClusterItemClickEventArgs> Handler;
			#pragma warning restore 0649

			/// <summary>
			/// Worked case: a handler that sets Handled = false makes this return false; one that
			/// leaves it returns true; no handler returns false. With several handlers the last one
			/// to write Handled decides.
			/// </summary>
			public bool OnClusterItemClick (global::Java.Lang.Object p0)
			{
				var __h = Handler;
				if (__h != null) {
					var __e = new global::Android.Gms.Maps.Utils.Clustering.ClusterManager.ClusterItemClickEventArgs (true, p0);
					__h (sender, __e);
					return __e.Handled;
				}
				return false;
			}

			/// <summary>
			/// True when Handler is null, that is, when no subscriber is attached.
			/// </summary>
			internal static bool __IsEmpty (global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemClickListenerImplementor value)
			{
				return value.Handler == null;
			}
		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/interface[@name='ClusterManager.OnClusterItemInfoWindowClickListener']"
		[Register ("com/google/maps/android/clustering/ClusterManager$OnClusterItemInfoWindowClickListener", "", "Android.Gms.Maps.Utils.Clustering.ClusterManager/IOnClusterItemInfoWindowClickListenerInvoker")]
		[global::Java.Interop.JavaTypeParameters (new global::System.String [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
		public interface IOnClusterItemInfoWindowClickListener : IJavaObject, IDisposable
		{
			// The item arrives as Java.Lang.Object for the same type-variable reason as
			// OnClusterItemClick; the Java method returns void.
			[Register ("onClusterItemInfoWindowClick", "(Lcom/google/maps/android/clustering/ClusterItem;)V", "GetOnClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_Handler:Android.Gms.Maps.Utils.Clustering.ClusterManager/IOnClusterItemInfoWindowClickListenerInvoker, GoogleMapsUtility")]
			void OnClusterItemInfoWindowClick (global::Java.Lang.Object p0);
		}
		
		// Wraps a Java OnClusterItemInfoWindowClickListener for managed callers.
		[global::Android.Runtime.Register ("com/google/maps/android/clustering/ClusterManager$OnClusterItemInfoWindowClickListener", DoNotGenerateAcw=true)]
		internal class IOnClusterItemInfoWindowClickListenerInvoker : global::Java.Lang.Object, global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemInfoWindowClickListener
		{
			/// <summary>
			/// Concrete class of the wrapped listener, kept as a global reference for lookups of
			/// its method id.
			/// </summary>
			IntPtr class_ref;
			
			static IntPtr java_class_ref = JNIEnv.FindClass ("com/google/maps/android/clustering/ClusterManager$OnClusterItemInfoWindowClickListener");

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (IOnClusterItemInfoWindowClickListenerInvoker); }
			}

			public static IOnClusterItemInfoWindowClickListener GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IOnClusterItemInfoWindowClickListener> (handle, transfer);
			}

			/// <summary>
			/// Throws InvalidCastException for a handle whose object does not implement this
			/// listener interface.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
								JNIEnv.GetClassNameFromInstance (handle), "com.google.maps.android.clustering.ClusterManager.OnClusterItemInfoWindowClickListener"));
				return handle;
			}

			/// <summary>
			/// Deletes the class reference once, zeroes it, then lets the base release the object.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}
			
			/// <summary>
			/// Takes the object's class as a global reference and deletes the temporary local
			/// reference.
			/// </summary>
			public IOnClusterItemInfoWindowClickListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}
			
			static Delegate cb_onClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_;
#pragma warning disable 0169
			static Delegate GetOnClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_Handler ()
			{
				if (cb_onClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_ == null)
					cb_onClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_);
				return cb_onClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_;
			}

			/// <summary>
			/// Java's onClusterItemInfoWindowClick on a managed implementation arrives here with
			/// the item wrapped without ownership.
			/// </summary>
			static void n_OnClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemInfoWindowClickListener __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemInfoWindowClickListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
				__this.OnClusterItemInfoWindowClick (p0);
			}
#pragma warning restore 0169

			IntPtr id_onClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_;
			/// <summary>
			/// The item gets a new local reference for the call, deleted once the call returns.
			/// </summary>
			public unsafe void OnClusterItemInfoWindowClick (global::Java.Lang.Object p0)
			{
				if (id_onClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_ == IntPtr.Zero)
					id_onClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_ = JNIEnv.GetMethodID (class_ref, "onClusterItemInfoWindowClick", "(Lcom/google/maps/android/clustering/ClusterItem;)V");
				IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				JNIEnv.CallVoidMethod (Handle, id_onClusterItemInfoWindowClick_Lcom_google_maps_android_clustering_ClusterItem_, __args);
				JNIEnv.DeleteLocalRef (native_p0);
			}
			
		}

		// Carries only the item; the Java callback returns nothing, so no Handled flag exists.
		public class ClusterItemInfoWindowClickEventArgs : global::System.EventArgs
		{
			public ClusterItemInfoWindowClickEventArgs (global::Java.Lang.Object p0)
			{
				this.p0 = p0;
			}

			global::Java.Lang.Object p0;
			public global::Java.Lang.Object P0 {
				get { return p0; }
			}
		}

		// Managed side of a Java OnClusterItemInfoWindowClickListener object; each callback raises
		// Handler when one is attached.
		[global::Android.Runtime.Register ("mono/com/google/maps/android/clustering/ClusterManager_OnClusterItemInfoWindowClickListenerImplementor")]
		internal sealed class IOnClusterItemInfoWindowClickListenerImplementor : global::Java.Lang.Object, IOnClusterItemInfoWindowClickListener {

			object sender;

			public IOnClusterItemInfoWindowClickListenerImplementor (object sender) : base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/google/maps/android/clustering/ClusterManager_OnClusterItemInfoWindowClickListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
			{
				global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
				this.sender = sender;
			}

			#pragma warning disable 0649
			public EventHandler<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.ClusterItemInfoWindowClickEventArgs> Handler;
			#pragma warning restore 0649

			/// <summary>
			/// Args are built only when a handler is attached; nothing is returned to Java.
			/// </summary>
			public void OnClusterItemInfoWindowClick (global::Java.Lang.Object p0)
			{
				var __h = Handler;
				if (__h != null)
					__h (sender, new global::Android.Gms.Maps.Utils.Clustering.ClusterManager.ClusterItemInfoWindowClickEventArgs (p0));
			}

			/// <summary>
			/// True when no handler remains.
			/// </summary>
			internal static bool __IsEmpty (global::Android.Gms.Maps.Utils.Clustering.ClusterManager.IOnClusterItemInfoWindowClickListenerImplementor value)
			{
				return value.Handler == null;
			}
		}
		
		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager.ClusterTask']"
		[global::Android.Runtime.Register ("com/google/maps/android/clustering/ClusterManager$ClusterTask", DoNotGenerateAcw=true)]
		public class ClusterTask : global::Android.OS.AsyncTask {
			/// <summary>
			/// Wraps the Java ClusterTask, an AsyncTask subclass nested in ClusterManager; only
			/// this handle-taking constructor is declared, so a wrapper is built around a Java
			/// object that already exists.
			/// </summary>
			protected ClusterTask (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Declared with new so this nested class caches its own class handle; without it, the
			/// simple name class_ref here could resolve to a member inherited from AsyncTask or to
			/// the outer ClusterManager's.
			/// </summary>
			internal static new IntPtr java_class_handle;
			internal static new IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/google/maps/android/clustering/ClusterManager$ClusterTask", ref java_class_handle);
				}
			}

			/// <summary>
			/// ThresholdClass and ThresholdType refer to ClusterTask, so a managed subclass of it
			/// calls doInBackground non-virtually.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (ClusterTask); }
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager.ClusterTask']/method[@name='doInBackground' and count(parameter)=1 and parameter[1][@type='java.lang.Void...']]"

			static Delegate cb_doInBackground_arrayLjava_lang_Object_;
#pragma warning disable 0169
			/// <summary>
			/// Connector named in the Register attribute on DoInBackground; builds and caches the
			/// delegate for n_DoInBackground.
			/// </summary>
			static Delegate GetDoInBackground_arrayLjava_lang_Object_Handler ()
			{
				if (cb_doInBackground_arrayLjava_lang_Object_ == null)
					cb_doInBackground_arrayLjava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_DoInBackground_arrayLjava_lang_Object_);
				return cb_doInBackground_arrayLjava_lang_Object_;
			}

			/// <summary>
			/// Java's Object[] argument is copied into a managed array and passed to the override;
			/// afterwards the managed array is copied back into the Java array so elements the
			/// override replaced are visible to Java, and the result returns as a new local
			/// reference.
			/// </summary>
			static IntPtr n_DoInBackground_arrayLjava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::Android.Gms.Maps.Utils.Clustering.ClusterManager.ClusterTask __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.ClusterTask> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// GetArray copies the elements into a new managed array rather than giving a view
				// of the Java one, which is why the copy back is needed.
				global::Java.Lang.Object[] p0 = (global::Java.Lang.Object[]) JNIEnv.GetArray (native_p0, JniHandleOwnership.DoNotTransfer, typeof (global::Java.Lang.Object));
				IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.DoInBackground (p0));
				if (p0 != null)
					JNIEnv.CopyArray (p0, native_p0);
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Method id for doInBackground on ClusterTask's Java class.
			/// </summary>
			static IntPtr id_doInBackground_arrayLjava_lang_Object_;
			/// <summary>
			/// params lets callers pass any number of objects, including none; they are copied into
			/// a new Java Object[] for the call.
			/// </summary>
			[Register ("doInBackground", "([Ljava/lang/Object;)Ljava/lang/Object;", "GetDoInBackground_arrayLjava_lang_Object_Handler")]
			protected override unsafe global::Java.Lang.Object DoInBackground (params global::Java.Lang.Object[] p0)
			{
				if (id_doInBackground_arrayLjava_lang_Object_ == IntPtr.Zero)
					id_doInBackground_arrayLjava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "doInBackground", "([Ljava/lang/Object;)Ljava/lang/Object;");
				// NewArray builds a Java array from p0: for a managed array of two wrappers, the
				// Java method receives a two-element Object[] holding their handles.
				IntPtr native_p0 = JNIEnv.NewArray (p0);
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_p0);
					global::Java.Lang.Object __ret;
					// Subclasses of ClusterTask call the Java doInBackground non-virtually, so
					// base.DoInBackground from an override reaches the Java body.
					if (GetType () == ThresholdType)
						__ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallObjectMethod  (Handle, id_doInBackground_arrayLjava_lang_Object_, __args), JniHandleOwnership.TransferLocalRef);
					else
						__ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "doInBackground", "([Ljava/lang/Object;)Ljava/lang/Object;"), __args), JniHandleOwnership.TransferLocalRef);
					// The finally block below still runs after this return, before control leaves
					// the method.
					return __ret;
				} finally {
					// Only when p0 exists are the Java array's elements copied back into it,
					// picking up any element the Java method replaced, and the local array
					// reference deleted.
					if (p0 != null) {
						JNIEnv.CopyArray (native_p0, p0);
						JNIEnv.DeleteLocalRef (native_p0);
					}
					GC.KeepAlive (p0);
				}
			}
		}
		
		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager.DelayTimer']"
		[global::Android.Runtime.Register ("com/google/maps/android/clustering/ClusterManager$DelayTimer", DoNotGenerateAcw=true)]
		public class DelayTimer : global::Java.Util.TimerTask {
			/// <summary>
			/// Cached JNI field id of DelayTimer's Java boolean field canRun.
			/// </summary>
			static IntPtr canRun_jfieldId;

			// Metadata.xml XPath field reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/class[@name='DelayTimer']/field[@name='canRun']"
			[Register ("canRun")]
			public bool CanRun {
				// Reads the Java field by id, with no Java getter involved; the value is whatever
				// was last stored there from either side.
				get {
					if (canRun_jfieldId == IntPtr.Zero)
						canRun_jfieldId = JNIEnv.GetFieldID (class_ref, "canRun", "Z");
					return JNIEnv.GetBooleanField (Handle, canRun_jfieldId);
				}
				// Writes the Java field directly; the managed side adds no locking around the
				// write.
				set {
					if (canRun_jfieldId == IntPtr.Zero)
						canRun_jfieldId = JNIEnv.GetFieldID (class_ref, "canRun", "Z");
					JNIEnv.SetField (Handle, canRun_jfieldId, value);
				}
			}
			
			/// <summary>
			/// Wraps an existing Java DelayTimer handle without creating a new Java object.
			/// </summary>
			protected DelayTimer (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Declared with new so DelayTimer caches its own class rather than one inherited from
			/// TimerTask or the outer ClusterManager's.
			/// </summary>
			internal static new IntPtr java_class_handle;
			internal static new IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/google/maps/android/clustering/ClusterManager$DelayTimer", ref java_class_handle);
				}
			}

			/// <summary>
			/// Points the threshold at DelayTimer, so managed subclasses call run non-virtually.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (DelayTimer); }
			}

			/// <summary>
			/// Id of the Java constructor that takes a ClusterManager.
			/// </summary>
			static IntPtr id_ctor_Lcom_google_maps_android_clustering_ClusterManager_;
			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/class[@name='DelayTimer']/constructor[@name='ClusterManager.DelayTimer' and count(parameter)=1 and parameter[1][@type='com.google.maps.android.clustering.ClusterManager&lt;T&gt;']]"
			[Register (".ctor", "(Lcom/google/maps/android/clustering/ClusterManager;)V", "")]
			public unsafe DelayTimer (global::Android.Gms.Maps.Utils.Clustering.ClusterManager __self)
				: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// An existing peer means the Java object was already made, so construction stops
				// here.
				if (Handle != IntPtr.Zero)
					return;

				// The only argument is the owning ClusterManager, passed as its Java handle.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (__self);
				// For a managed subclass the signature is built from the JNI name of the
				// subclass's declaring type: nested in a type named a/b/Owner in JNI, the string
				// becomes (La/b/Owner;)V, and that constructor is used for the subclass's Java
				// class.
				if (GetType () != typeof (DelayTimer)) {
					SetHandle (
							global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "(L" + JNIEnv.GetJniName (GetType ().DeclaringType) + ";)V", __args),
							JniHandleOwnership.TransferLocalRef);
					// FinishCreateInstance must receive the same signature string as
					// StartCreateInstance so the same constructor runs on the allocated object.
					global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "(L" + JNIEnv.GetJniName (GetType ().DeclaringType) + ";)V", __args);
					return;
				}

				// Exact DelayTimer: the constructor id is looked up once against DelayTimer's own
				// class_ref.
				if (id_ctor_Lcom_google_maps_android_clustering_ClusterManager_ == IntPtr.Zero)
					id_ctor_Lcom_google_maps_android_clustering_ClusterManager_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/google/maps/android/clustering/ClusterManager;)V");
				SetHandle (
						global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_google_maps_android_clustering_ClusterManager_, __args),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_google_maps_android_clustering_ClusterManager_, __args);
				// Keeps the ClusterManager wrapper alive until the Java constructor has taken its
				// handle.
				GC.KeepAlive (__self);
			}

			/// <summary>
			/// Cached delegate for the run callback.
			/// </summary>
			static Delegate cb_run;
#pragma warning disable 0169
			static Delegate GetRunHandler ()
			{
				if (cb_run == null)
					cb_run = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Run);
				return cb_run;
			}

			/// <summary>
			/// Reached when Java calls run on a managed subclass's peer; the managed Run override
			/// executes on whichever thread made that Java call.
			/// </summary>
			static void n_Run (IntPtr jnienv, IntPtr native__this)
			{
				global::Android.Gms.Maps.Utils.Clustering.ClusterManager.DelayTimer __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager.DelayTimer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.Run ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method id for run on DelayTimer's Java class.
			/// </summary>
			static IntPtr id_run;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.maps.android.clustering']/class[@name='ClusterManager']/class[@name='DelayTimer']/method[@name='run' and count(parameter)=0]"
			[Register ("run", "()V", "GetRunHandler")]
			public override unsafe void Run ()
			{
				if (id_run == IntPtr.Zero)
					id_run = JNIEnv.GetMethodID (class_ref, "run", "()V");
				// Virtual for the exact DelayTimer, non-virtual for subclasses, so an override
				// calling base.Run runs the Java body instead of itself again.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_run);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "run", "()V"));
			}
		}
	}
}
