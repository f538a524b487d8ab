/*
 * Wraps the Java NonHierarchicalViewBasedAlgorithm so managed code can create it and call its
 * Algorithm methods, and so a managed subclass can override them. Each member caches a JNI method
 * ID. A call goes virtually to Java for the exact type, and non-virtually to this class's Java
 * method for a subclass. Each n_ callback is reached through the handler named in its Register
 * attribute; it wraps the incoming Java handles and calls the managed member. Object arguments
 * become local references that are freed in finally blocks, and results are wrapped with ownership
 * of the returned local reference.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Gms.Maps.Utils.Clustering.Algorithm
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.maps.android.clustering.algo']/class[@name='NonHierarchicalViewBasedAlgorithm']"
	[global::Android.Runtime.Register ("com/google/maps/android/clustering/algo/NonHierarchicalViewBasedAlgorithm", DoNotGenerateAcw=true)]
	[global::Java.Interop.JavaTypeParameters (new global::System.String [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
	public partial class NonHierarchicalViewBasedAlgorithm : global::Java.Lang.Object, global::Android.Gms.Maps.Utils.Clustering.Algo.IAlgorithm
	{
		// Cache slot that FindClass fills on first use, so the lookup by class name happens once
		// and later reads of class_ref reuse the handle.
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/google/maps/android/clustering/algo/NonHierarchicalViewBasedAlgorithm", ref java_class_handle);
			}
		}

		// ThresholdClass and ThresholdType mark where the Java implementation starts. When the
		// runtime type equals ThresholdType, the calls below dispatch virtually; otherwise they
		// target ThresholdClass non-virtually.
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (NonHierarchicalViewBasedAlgorithm); }
		}

		// Used when wrapping a Java object that already exists; transfer says whether this wrapper
		// takes over the given reference.
		protected NonHierarchicalViewBasedAlgorithm (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Method ID of the (II)V Java constructor, looked up on first use and reused after that.
		static IntPtr id_ctor_II;
		[Register (".ctor", "(II)V", "")]
		public unsafe NonHierarchicalViewBasedAlgorithm (int p0, int p1)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero Handle means the Java peer already exists because the instance is being
			// activated from Java. Creating another object here would leave two Java objects for
			// one wrapper.
			if (Handle != IntPtr.Zero)
				return;

			// Both ints go to the Java constructor unchanged; the stack buffer holds them only for
			// the length of this call.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			// A managed subclass needs a Java object of its own Java type, so creation goes by the
			// runtime type and signature rather than by this class's constructor ID.
			if (GetType () != typeof (NonHierarchicalViewBasedAlgorithm)) {
				SetHandle (
						global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "(II)V", __args),
						JniHandleOwnership.TransferLocalRef);
				global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "(II)V", __args);
				return;
			}

			// Exact-type path: this class's constructor ID is resolved once, and SetHandle takes
			// over the local reference of the new object.
			if (id_ctor_II == IntPtr.Zero)
				id_ctor_II = JNIEnv.GetMethodID (class_ref, "<init>", "(II)V");
			SetHandle (
					global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_II, __args),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_II, __args);
		}

		// Delegate built on the first request and kept, so every later Java call to getClusterList
		// on a managed subclass reuses it.
		static Delegate cb_getClusterList;
#pragma warning disable 0169
		// Named in the Register attribute on the ClusterList getter. The runtime asks for it when
		// a managed subclass overrides that getter.
		static Delegate GetGetClusterListHandler ()
		{
			if (cb_getClusterList == null)
				cb_getClusterList = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetClusterList);
			return cb_getClusterList;
		}

		// Runs when Java calls getClusterList on an instance whose managed type overrides
		// ClusterList. The this handle is borrowed (DoNotTransfer), and the managed IList is
		// turned into a new local java.util.List handle for the Java caller.
		static IntPtr n_GetClusterList (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return global::Android.Runtime.JavaList.ToLocalJniHandle (__this.ClusterList);
		}
#pragma warning restore 0169

		static IntPtr id_getClusterList;
		// Virtual so that a subclass can override it. The result is a JavaList that owns the
		// returned local reference.
		public virtual unsafe global::System.Collections.IList ClusterList {
			[Register ("getClusterList", "()Ljava/util/List;", "GetGetClusterListHandler")]
			get {
				if (id_getClusterList == IntPtr.Zero)
					id_getClusterList = JNIEnv.GetMethodID (class_ref, "getClusterList", "()Ljava/util/List;");
				// For a subclass, the non-virtual call reaches this class's Java getClusterList
				// directly; a virtual call would route back into the managed override and recurse.
				// On that path the method ID is looked up on every call instead of being cached.
				if (GetType () == ThresholdType)
					return global::Android.Runtime.JavaList.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_getClusterList), JniHandleOwnership.TransferLocalRef);
				else
					return global::Android.Runtime.JavaList.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getClusterList", "()Ljava/util/List;")), JniHandleOwnership.TransferLocalRef);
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

		// Same bridging as n_GetClusterList, except that the managed ICollection becomes a
		// java.util.Collection handle.
		static IntPtr n_GetItems (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return global::Android.Runtime.JavaCollection.ToLocalJniHandle (__this.Items);
		}
#pragma warning restore 0169

		static IntPtr id_getItems;
		public virtual unsafe global::System.Collections.ICollection Items {
			[Register ("getItems", "()Ljava/util/Collection;", "GetGetItemsHandler")]
			get {
				if (id_getItems == IntPtr.Zero)
					id_getItems = JNIEnv.GetMethodID (class_ref, "getItems", "()Ljava/util/Collection;");
				// Same dispatch split as ClusterList; JavaCollection wraps the returned Collection
				// and owns its local reference.
				if (GetType () == ThresholdType)
					return global::Android.Runtime.JavaCollection.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_getItems), JniHandleOwnership.TransferLocalRef);
				else
					return global::Android.Runtime.JavaCollection.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getItems", "()Ljava/util/Collection;")), JniHandleOwnership.TransferLocalRef);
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

		// The int goes straight back to Java; primitives need no handle conversion.
		static int n_GetMarkerCount (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.MarkerCount;
		}
#pragma warning restore 0169

		// The MarkerCount getter and setter each keep their own method ID and callback delegate,
		// because Java sees them as two separate methods.
		static IntPtr id_getMarkerCount;
		static Delegate cb_setMarkerCount_I;
#pragma warning disable 0169
		static Delegate GetSetMarkerCount_IHandler ()
		{
			if (cb_setMarkerCount_I == null)
				cb_setMarkerCount_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetMarkerCount_I);
			return cb_setMarkerCount_I;
		}

		// Java-to-managed entry for setMarkerCount. It assigns through the managed property, so a
		// subclass override of the setter runs.
		static void n_SetMarkerCount_I (IntPtr jnienv, IntPtr native__this, int value)
		{
			global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.MarkerCount = value;
		}
#pragma warning restore 0169

		static IntPtr id_setMarkerCount_I;
		public virtual unsafe int MarkerCount {
			[Register ("getMarkerCount", "()I", "GetGetMarkerCountHandler")]
			get {
				if (id_getMarkerCount == IntPtr.Zero)
					id_getMarkerCount = JNIEnv.GetMethodID (class_ref, "getMarkerCount", "()I");
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod (Handle, id_getMarkerCount);
				else
					return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getMarkerCount", "()I"));
			}
			[Register ("setMarkerCount", "(I)V", "GetSetMarkerCount_IHandler")]
			set {
				if (id_setMarkerCount_I == IntPtr.Zero)
					id_setMarkerCount_I = JNIEnv.GetMethodID (class_ref, "setMarkerCount", "(I)V");
				// The new value is passed as the single JValue argument of setMarkerCount.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (value);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_setMarkerCount_I, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setMarkerCount", "(I)V"), __args);
			}
		}

		// Callback delegate for addItem, created once by the handler below.
		static Delegate cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_;
#pragma warning disable 0169
		static Delegate GetAddItem_Lcom_google_maps_android_clustering_ClusterItem_Handler ()
		{
			if (cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_ == null)
				cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_AddItem_Lcom_google_maps_android_clustering_ClusterItem_);
			return cb_addItem_Lcom_google_maps_android_clustering_ClusterItem_;
		}

		// The ClusterItem arrives as a borrowed handle and is wrapped as a plain Java.Lang.Object
		// before AddItem receives it.
		static void n_AddItem_Lcom_google_maps_android_clustering_ClusterItem_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.AddItem (p0);
		}
#pragma warning restore 0169

		static IntPtr id_addItem_Lcom_google_maps_android_clustering_ClusterItem_;
		[Register ("addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V", "GetAddItem_Lcom_google_maps_android_clustering_ClusterItem_Handler")]
		public virtual unsafe void AddItem (global::Java.Lang.Object p0)
		{
			if (id_addItem_Lcom_google_maps_android_clustering_ClusterItem_ == IntPtr.Zero)
				id_addItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNIEnv.GetMethodID (class_ref, "addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V");
			// Makes a fresh local reference to p0 that this method owns for the length of the
			// call.
			IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_addItem_Lcom_google_maps_android_clustering_ClusterItem_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "addItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V"), __args);
			} finally {
				// Runs whether the Java call returns or throws. Deleting the reference keeps
				// repeated calls from piling up local references, and KeepAlive stops p0's wrapper
				// from being collected before Java returns.
				JNIEnv.DeleteLocalRef (native_p0);
				GC.KeepAlive (p0);
			}
		}

		// Callback delegate for addItems, created on first request.
		static Delegate cb_addItems_Ljava_util_Collection_;
#pragma warning disable 0169
		static Delegate GetAddItems_Ljava_util_Collection_Handler ()
		{
			if (cb_addItems_Ljava_util_Collection_ == null)
				cb_addItems_Ljava_util_Collection_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_AddItems_Ljava_util_Collection_);
			return cb_addItems_Ljava_util_Collection_;
		}

		// The incoming Java collection is viewed through JavaCollection without taking over the
		// caller's reference.
		static void n_AddItems_Ljava_util_Collection_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::System.Collections.ICollection p0 = global::Android.Runtime.JavaCollection.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.AddItems (p0);
		}
#pragma warning restore 0169

		static IntPtr id_addItems_Ljava_util_Collection_;
		[Register ("addItems", "(Ljava/util/Collection;)V", "GetAddItems_Ljava_util_Collection_Handler")]
		public virtual unsafe void AddItems (global::System.Collections.ICollection p0)
		{
			if (id_addItems_Ljava_util_Collection_ == IntPtr.Zero)
				id_addItems_Ljava_util_Collection_ = JNIEnv.GetMethodID (class_ref, "addItems", "(Ljava/util/Collection;)V");
			// p0 may be any managed ICollection; JavaCollection.ToLocalJniHandle gives a Java
			// collection handle for it, and the finally block below releases that handle.
			IntPtr native_p0 = global::Android.Runtime.JavaCollection.ToLocalJniHandle (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_addItems_Ljava_util_Collection_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "addItems", "(Ljava/util/Collection;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				GC.KeepAlive (p0);
			}
		}

		// Callback delegate for clearItems, created on first request.
		static Delegate cb_clearItems;
#pragma warning disable 0169
		static Delegate GetClearItemsHandler ()
		{
			if (cb_clearItems == null)
				cb_clearItems = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ClearItems);
			return cb_clearItems;
		}

		// Callback for clearItems; it carries no arguments beyond the instance.
		static void n_ClearItems (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ClearItems ();
		}
#pragma warning restore 0169

		static IntPtr id_clearItems;
		[Register ("clearItems", "()V", "GetClearItemsHandler")]
		public virtual unsafe void ClearItems ()
		{
			// The Java method takes no arguments, so it is called without a JValue buffer.
			if (id_clearItems == IntPtr.Zero)
				id_clearItems = JNIEnv.GetMethodID (class_ref, "clearItems", "()V");
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (Handle, id_clearItems);
			else
				JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "clearItems", "()V"));
		}

		// Callback delegate for getClusters, with a signature of a double, a bounds handle and a
		// returned handle.
		static Delegate cb_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_;
#pragma warning disable 0169
		static Delegate GetGetClusters_DLcom_google_android_gms_maps_model_LatLngBounds_Handler ()
		{
			if (cb_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_ == null)
				cb_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, double, IntPtr, IntPtr>) n_GetClusters_DLcom_google_android_gms_maps_model_LatLngBounds_);
			return cb_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_;
		}

		// p0 crosses as a primitive double and p1 as a borrowed LatLngBounds handle. The managed
		// result is converted to a java.util.Set to match the Set return type in the JNI
		// signature.
		static IntPtr n_GetClusters_DLcom_google_android_gms_maps_model_LatLngBounds_ (IntPtr jnienv, IntPtr native__this, double p0, IntPtr native_p1)
		{
			global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Gms.Maps.Model.LatLngBounds p1 = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.LatLngBounds> (native_p1, JniHandleOwnership.DoNotTransfer);
			return global::Android.Runtime.JavaSet.ToLocalJniHandle (__this.GetClusters (p0, p1));
		}
#pragma warning restore 0169

		static IntPtr id_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_;
		[Register ("getClusters", "(DLcom/google/android/gms/maps/model/LatLngBounds;)Ljava/util/Set;", "GetGetClusters_DLcom_google_android_gms_maps_model_LatLngBounds_Handler")]
		public virtual unsafe global::System.Collections.ICollection GetClusters (double p0, global::Android.Gms.Maps.Model.LatLngBounds p1)
		{
			if (id_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_ == IntPtr.Zero)
				id_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_ = JNIEnv.GetMethodID (class_ref, "getClusters", "(DLcom/google/android/gms/maps/model/LatLngBounds;)Ljava/util/Set;");
			// JValue(p1) uses the wrapper's own handle, so unlike AddItem this method creates and
			// deletes no local reference.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			// JavaSet wraps the returned Set, takes ownership of its local reference, and exposes
			// it as ICollection.
			if (GetType () == ThresholdType)
				return global::Android.Runtime.JavaSet.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_getClusters_DLcom_google_android_gms_maps_model_LatLngBounds_, __args), JniHandleOwnership.TransferLocalRef);
			else
				return global::Android.Runtime.JavaSet.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getClusters", "(DLcom/google/android/gms/maps/model/LatLngBounds;)Ljava/util/Set;"), __args), JniHandleOwnership.TransferLocalRef);
		}

		// Callback delegate for removeItem, created on first request.
		static Delegate cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_;
#pragma warning disable 0169
		static Delegate GetRemoveItem_Lcom_google_maps_android_clustering_ClusterItem_Handler ()
		{
			if (cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ == null)
				cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RemoveItem_Lcom_google_maps_android_clustering_ClusterItem_);
			return cb_removeItem_Lcom_google_maps_android_clustering_ClusterItem_;
		}

		// Mirrors the AddItem callback: the borrowed item handle is wrapped as Java.Lang.Object
		// and passed to RemoveItem.
		static void n_RemoveItem_Lcom_google_maps_android_clustering_ClusterItem_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.Algorithm.NonHierarchicalViewBasedAlgorithm> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.RemoveItem (p0);
		}
#pragma warning restore 0169

		static IntPtr id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_;
		[Register ("removeItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V", "GetRemoveItem_Lcom_google_maps_android_clustering_ClusterItem_Handler")]
		public virtual unsafe void RemoveItem (global::Java.Lang.Object p0)
		{
			if (id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ == IntPtr.Zero)
				id_removeItem_Lcom_google_maps_android_clustering_ClusterItem_ = JNIEnv.GetMethodID (class_ref, "removeItem", "(Lcom/google/maps/android/clustering/ClusterItem;)V");
			// Same local-reference lifetime as AddItem: the reference is created here and released
			// in the finally block.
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
				GC.KeepAlive (p0);
			}
		}
	}
}
