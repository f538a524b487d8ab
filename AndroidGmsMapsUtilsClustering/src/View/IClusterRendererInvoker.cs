/*
 * Lets managed code call a Java object that implements the clustering renderer interface through
 * JNI, and lets Java call managed implementations of that interface back. The constructor checks
 * the handle against the interface class, then keeps a global reference to the object's own
 * runtime class. Each outgoing call looks up its method ID against that class on first use, caches
 * the ID in a per-instance field and invokes it on Handle. Reference arguments either pass their
 * existing handle or get a temporary local reference that is deleted after the call, and returned
 * objects are wrapped with TransferLocalRef. Each n_ static method takes the JNI environment and
 * the Java this pointer, finds the managed peer, wraps its arguments without taking ownership and
 * forwards to the interface member; each Get...Handler method builds that callback's delegate once
 * and caches it in a static field.
 */
using System;
using System.Collections;
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Gms.Maps.Utils.Clustering.View
{
	/// <summary>
	/// The attribute binds this type to the Java interface name, and DoNotGenerateAcw means no Java
	/// callable wrapper is produced for it, so an instance only wraps a handle passed to its
	/// constructor.
	/// </summary>
	[Register ("com/google/maps/android/clustering/view/ClusterRenderer", DoNotGenerateAcw=true)]
	internal class IClusterRendererInvoker : Java.Lang.Object, IClusterRenderer
	{
		/// <summary>
		/// Looked up once, when the type is first used, and shared by all instances; only Validate
		/// reads it, to check that a handle implements the interface.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/google/maps/android/clustering/view/ClusterRenderer");

		/// <summary>
		/// Global reference to the concrete Java class of the wrapped object, not the interface, so
		/// every method ID below resolves to that object's own implementation; it is zero before
		/// the constructor body runs and after Dispose.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Reports the per-instance class reference to the Java.Lang.Object base, so after Dispose
		/// it yields zero.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Managed side of the same pair, always this invoker type regardless of the wrapped Java
		/// class.
		/// </summary>
		protected override Type ThresholdType {
			get { return typeof (IClusterRendererInvoker); }
		}

		/// <summary>
		/// Hides the base GetObject with a version typed to the interface; transfer tells the base
		/// lookup whether the wrapper takes over the caller's reference or leaves it with the
		/// caller.
		/// </summary>
		public static new IClusterRenderer GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return Java.Lang.Object.GetObject<IClusterRenderer> (handle, transfer);
		}

		/// <summary>
		/// Runs inside the constructor's base initializer, so a handle of the wrong Java class is
		/// rejected before the base constructor ever receives it; the message names both the actual
		/// class of the instance and the expected interface.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.google.maps.android.clustering.view.ClusterRenderer"));
			return handle;
		}

		/// <summary>
		/// The zero check and the reset mean the global reference is deleted at most once, even if
		/// Dispose runs again; the base Dispose runs only after class_ref is cleared.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (class_ref);
			class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Validate runs first through the base initializer; the body can then read Handle because
		/// the base constructor has already stored it.
		/// </summary>
		public IClusterRendererInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference that lasts only for the current JNI frame,
			// so it is promoted to a global reference that outlives this call, and the local copy
			// is deleted at once so it does not hold a slot in the local reference table.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Static and shared by all instances; null until GetGetMinClusterSizeHandler first runs,
		/// then holds the JNI-callable delegate for n_GetMinClusterSize.
		/// </summary>
		static Delegate cb_getMinClusterSize;
		/// <summary>
		/// Builds the delegate on the first request and returns the cached one afterwards;
		/// JNINativeWrapper.CreateDelegate wraps the static method so it can be handed to JNI as a
		/// native callback.
		/// </summary>
		static Delegate GetGetMinClusterSizeHandler ()
		{
			if (cb_getMinClusterSize == null)
				cb_getMinClusterSize = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, int> (n_GetMinClusterSize));
			return cb_getMinClusterSize;
		}

		/// <summary>
		/// Entry from Java for getMinClusterSize: the peer for native__this is looked up with
		/// DoNotTransfer because that reference belongs to the Java caller, and the managed int
		/// goes back unchanged.
		/// </summary>
		static int n_GetMinClusterSize (IntPtr jnienv, IntPtr native__this)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.MinClusterSize;
		}

		/// <summary>
		/// Zero means getMinClusterSize has not been resolved for this instance yet; the first read
		/// of MinClusterSize fills it and later reads reuse it.
		/// </summary>
		IntPtr id_getMinClusterSize;
		public int MinClusterSize {
			get {
				// "()I" is the JNI signature of a method with no parameters that returns int, and
				// CallIntMethod hands that Java int back as is.
				if (id_getMinClusterSize == IntPtr.Zero)
					id_getMinClusterSize = JNIEnv.GetMethodID (class_ref, "getMinClusterSize", "()I");
				return JNIEnv.CallIntMethod (Handle, id_getMinClusterSize);
			}
		}

		/// <summary>
		/// Static cache for the getClusterItem callback delegate, filled by the handler method
		/// below on its first call.
		/// </summary>
		static Delegate cb_getClusterItem_Lcom_google_android_gms_maps_model_Marker_;
		static Delegate GetGetClusterItem_Lcom_google_android_gms_maps_model_Marker_Handler ()
		{
			if (cb_getClusterItem_Lcom_google_android_gms_maps_model_Marker_ == null)
				cb_getClusterItem_Lcom_google_android_gms_maps_model_Marker_ = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr, IntPtr> (n_GetClusterItem_Lcom_google_android_gms_maps_model_Marker_));
			return cb_getClusterItem_Lcom_google_android_gms_maps_model_Marker_;
		}

		/// <summary>
		/// The marker from Java is wrapped without taking ownership; the managed result is turned
		/// into a new local reference by ToLocalJniHandle, and that reference is what JNI returns
		/// to the Java caller.
		/// </summary>
		static IntPtr n_GetClusterItem_Lcom_google_android_gms_maps_model_Marker_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Marker p0 = Java.Lang.Object.GetObject<Marker> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.GetClusterItem (p0));
		}

		/// <summary>
		/// Per-instance method ID cache for getClusterItem; zero until the first call.
		/// </summary>
		IntPtr id_getClusterItem_Lcom_google_android_gms_maps_model_Marker_;
		/// <summary>
		/// The Java method's signature returns a ClusterItem, but the result is exposed only as
		/// Java.Lang.Object, so callers must cast it themselves.
		/// </summary>
		public unsafe Java.Lang.Object GetClusterItem (Marker p0)
		{
			if (id_getClusterItem_Lcom_google_android_gms_maps_model_Marker_ == IntPtr.Zero)
				id_getClusterItem_Lcom_google_android_gms_maps_model_Marker_ = JNIEnv.GetMethodID (class_ref, "getClusterItem", "(Lcom/google/android/gms/maps/model/Marker;)Lcom/google/maps/android/clustering/ClusterItem;");
			// One stack slot for the single argument; JValue(p0) carries the marker's existing
			// handle, so no reference is created here and none has to be deleted.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// CallObjectMethod returns a new local reference, and TransferLocalRef makes the
			// returned wrapper own it, which is why this method never deletes it.
			return Java.Lang.Object.GetObject<Java.Lang.Object> (JNIEnv.CallObjectMethod (Handle, id_getClusterItem_Lcom_google_android_gms_maps_model_Marker_, __args), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Static cache for the getmColoredCircleBackground callback delegate.
		/// </summary>
		static Delegate cb_getmColoredCircleBackground;
		static Delegate GetGetmColoredCircleBackgroundHandler ()
		{
			if (cb_getmColoredCircleBackground == null)
				cb_getmColoredCircleBackground = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr> (n_GetmColoredCircleBackground));
			return cb_getmColoredCircleBackground;
		}

		/// <summary>
		/// Java-to-managed path for the drawable getter: the managed ShapeDrawable is returned to
		/// Java as a new local reference made by ToLocalJniHandle.
		/// </summary>
		static IntPtr n_GetmColoredCircleBackground (IntPtr jnienv, IntPtr native__this)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.GetmColoredCircleBackground ());
		}

		/// <summary>
		/// Per-instance method ID cache; zero until the getter is first called.
		/// </summary>
		IntPtr id_getmColoredCircleBackground;
		/// <summary>
		/// Takes no arguments, so it needs no stack buffer and is not marked unsafe; the drawable
		/// is wrapped with TransferLocalRef in the same way as the GetClusterItem result.
		/// </summary>
		public ShapeDrawable GetmColoredCircleBackground ()
		{
			if (id_getmColoredCircleBackground == IntPtr.Zero)
				id_getmColoredCircleBackground = JNIEnv.GetMethodID (class_ref, "getmColoredCircleBackground", "()Landroid/graphics/drawable/ShapeDrawable;");
			return Java.Lang.Object.GetObject<ShapeDrawable> (JNIEnv.CallObjectMethod (Handle, id_getmColoredCircleBackground), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Static cache for the onAdd callback delegate; onAdd carries no arguments, so the
		/// delegate type has only the environment and this pointer.
		/// </summary>
		static Delegate cb_onAdd;
		static Delegate GetOnAddHandler ()
		{
			if (cb_onAdd == null)
				cb_onAdd = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr> (n_OnAdd));
			return cb_onAdd;
		}

		/// <summary>
		/// Forwards a Java onAdd call to the managed peer found for native__this.
		/// </summary>
		static void n_OnAdd (IntPtr jnienv, IntPtr native__this)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnAdd ();
		}

		/// <summary>
		/// Per-instance method ID for onAdd, resolved on the first call.
		/// </summary>
		IntPtr id_onAdd;
		/// <summary>
		/// "()V" means no parameters and no return value; the call runs on Handle with the ID
		/// looked up against this object's own class.
		/// </summary>
		public void OnAdd ()
		{
			if (id_onAdd == IntPtr.Zero)
				id_onAdd = JNIEnv.GetMethodID (class_ref, "onAdd", "()V");
			JNIEnv.CallVoidMethod (Handle, id_onAdd);
		}

		/// <summary>
		/// Static cache for the onBeforeClusterItemRendered callback delegate.
		/// </summary>
		static Delegate cb_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_;
		static Delegate GetOnBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_Handler ()
		{
			if (cb_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_ == null)
				cb_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr, IntPtr> (n_OnBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_));
			return cb_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_;
		}

		/// <summary>
		/// Both arguments are wrapped with DoNotTransfer; the cluster item is taken as a plain
		/// Java.Lang.Object because that is the type the managed interface member accepts.
		/// </summary>
		static void n_OnBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Java.Lang.Object p0 = Java.Lang.Object.GetObject<Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
			MarkerOptions p1 = Java.Lang.Object.GetObject<MarkerOptions> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnBeforeClusterItemRendered (p0, p1);
		}

		/// <summary>
		/// Per-instance method ID for onBeforeClusterItemRendered; the JNI signature below pairs a
		/// ClusterItem with a MarkerOptions and returns void.
		/// </summary>
		IntPtr id_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_;
		/// <summary>
		/// The two arguments are marshalled differently: p0 is a plain Java.Lang.Object and gets
		/// its own temporary local reference, while p1 passes its existing handle.
		/// </summary>
		public unsafe void OnBeforeClusterItemRendered (Java.Lang.Object p0, MarkerOptions p1)
		{
			if (id_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_ == IntPtr.Zero)
				id_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_ = JNIEnv.GetMethodID (class_ref, "onBeforeClusterItemRendered", "(Lcom/google/maps/android/clustering/ClusterItem;Lcom/google/android/gms/maps/model/MarkerOptions;)V");
			// ToLocalJniHandle makes a new local reference for p0 that this method owns; p1 goes
			// straight into a JValue from its existing handle, so only native_p0 needs cleanup.
			IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod (Handle, id_onBeforeClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_MarkerOptions_, __args);
			// Releases the temporary reference for p0 after the Java method has returned and no
			// longer needs it.
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate cb_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_;
		static Delegate GetOnBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_Handler ()
		{
			if (cb_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_ == null)
				cb_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr, IntPtr> (n_OnBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_));
			return cb_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_;
		}

		/// <summary>
		/// The cluster is wrapped as an ICluster peer and the options as MarkerOptions, both
		/// without taking over the Java caller's references.
		/// </summary>
		static void n_OnBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			ICluster p0 = Java.Lang.Object.GetObject<ICluster> (native_p0, JniHandleOwnership.DoNotTransfer);
			MarkerOptions p1 = Java.Lang.Object.GetObject<MarkerOptions> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnBeforeClusterRendered (p0, p1);
		}

		IntPtr id_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_;
		/// <summary>
		/// Unlike OnBeforeClusterItemRendered, both arguments are passed from their existing
		/// handles, so no temporary reference is made and nothing is deleted after the call.
		/// </summary>
		public unsafe void OnBeforeClusterRendered (ICluster p0, MarkerOptions p1)
		{
			if (id_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_ == IntPtr.Zero)
				id_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_ = JNIEnv.GetMethodID (class_ref, "onBeforeClusterRendered", "(Lcom/google/maps/android/clustering/Cluster;Lcom/google/android/gms/maps/model/MarkerOptions;)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod (Handle, id_onBeforeClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_MarkerOptions_, __args);
		}

		static Delegate cb_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_;
		static Delegate GetOnClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_Handler ()
		{
			if (cb_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_ == null)
				cb_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr, IntPtr> (n_OnClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_));
			return cb_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_;
		}

		/// <summary>
		/// Same callback path as the item-before-render callback, except that the second argument
		/// is wrapped as a Marker rather than MarkerOptions.
		/// </summary>
		static void n_OnClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Java.Lang.Object p0 = Java.Lang.Object.GetObject<Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
			Marker p1 = Java.Lang.Object.GetObject<Marker> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnClusterItemRendered (p0, p1);
		}

		IntPtr id_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_;
		/// <summary>
		/// Follows the OnBeforeClusterItemRendered pattern: the item gets a temporary local
		/// reference, and the marker passes its existing handle.
		/// </summary>
		public unsafe void OnClusterItemRendered (Java.Lang.Object p0, Marker p1)
		{
			if (id_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_ == IntPtr.Zero)
				id_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_ = JNIEnv.GetMethodID (class_ref, "onClusterItemRendered", "(Lcom/google/maps/android/clustering/ClusterItem;Lcom/google/android/gms/maps/model/Marker;)V");
			// This is the only reference this method creates, and the delete after CallVoidMethod
			// releases it.
			IntPtr native_p0 = JNIEnv.ToLocalJniHandle (p0);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod (Handle, id_onClusterItemRendered_Lcom_google_maps_android_clustering_ClusterItem_Lcom_google_android_gms_maps_model_Marker_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate cb_onClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_;
		static Delegate GetOnClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_Handler ()
		{
			if (cb_onClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_ == null)
				cb_onClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr, IntPtr> (n_OnClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_));
			return cb_onClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_;
		}

		/// <summary>
		/// The cluster and its marker are wrapped without ownership and handed to the managed
		/// OnClusterRendered.
		/// </summary>
		static void n_OnClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			ICluster p0 = Java.Lang.Object.GetObject<ICluster> (native_p0, JniHandleOwnership.DoNotTransfer);
			Marker p1 = Java.Lang.Object.GetObject<Marker> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnClusterRendered (p0, p1);
		}

		IntPtr id_onClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_;
		/// <summary>
		/// Like OnBeforeClusterRendered, both arguments are typed Java objects passed by their
		/// existing handles, so the method creates no references and deletes none.
		/// </summary>
		public unsafe void OnClusterRendered (ICluster p0, Marker p1)
		{
			if (id_onClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_ == IntPtr.Zero)
				id_onClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_ = JNIEnv.GetMethodID (class_ref, "onClusterRendered", "(Lcom/google/maps/android/clustering/Cluster;Lcom/google/android/gms/maps/model/Marker;)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod (Handle, id_onClusterRendered_Lcom_google_maps_android_clustering_Cluster_Lcom_google_android_gms_maps_model_Marker_, __args);
		}

		static Delegate cb_onClustersChanged_Ljava_util_Set_;
		static Delegate GetOnClustersChanged_Ljava_util_Set_Handler ()
		{
			if (cb_onClustersChanged_Ljava_util_Set_ == null)
				cb_onClustersChanged_Ljava_util_Set_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_OnClustersChanged_Ljava_util_Set_));
			return cb_onClustersChanged_Ljava_util_Set_;
		}

		/// <summary>
		/// JavaSet.FromJniHandle presents the incoming java.util.Set as a managed ICollection
		/// without taking over the caller's reference.
		/// </summary>
		static void n_OnClustersChanged_Ljava_util_Set_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			ICollection p0 = JavaSet.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnClustersChanged (p0);
		}

		IntPtr id_onClustersChanged_Ljava_util_Set_;
		/// <summary>
		/// The Java method expects a java.util.Set, so the managed ICollection is first turned into
		/// a local reference to such a set.
		/// </summary>
		public unsafe void OnClustersChanged (ICollection p0)
		{
			if (id_onClustersChanged_Ljava_util_Set_ == IntPtr.Zero)
				id_onClustersChanged_Ljava_util_Set_ = JNIEnv.GetMethodID (class_ref, "onClustersChanged", "(Ljava/util/Set;)V");
			// ToLocalJniHandle gives this method a local reference that it owns; the matching
			// delete comes right after the call.
			IntPtr native_p0 = JavaSet.ToLocalJniHandle (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod (Handle, id_onClustersChanged_Ljava_util_Set_, __args);
			// Releases the set reference once the Java method has returned.
			JNIEnv.DeleteLocalRef (native_p0);
		}

		/// <summary>
		/// Static cache for the onRemove callback delegate, the no-argument counterpart of the
		/// onAdd delegate.
		/// </summary>
		static Delegate cb_onRemove;
		static Delegate GetOnRemoveHandler ()
		{
			if (cb_onRemove == null)
				cb_onRemove = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr> (n_OnRemove));
			return cb_onRemove;
		}

		/// <summary>
		/// Forwards a Java onRemove call to the managed peer.
		/// </summary>
		static void n_OnRemove (IntPtr jnienv, IntPtr native__this)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnRemove ();
		}

		IntPtr id_onRemove;
		/// <summary>
		/// Resolves "onRemove" with signature "()V" once per instance, then calls it on Handle.
		/// </summary>
		public void OnRemove ()
		{
			if (id_onRemove == IntPtr.Zero)
				id_onRemove = JNIEnv.GetMethodID (class_ref, "onRemove", "()V");
			JNIEnv.CallVoidMethod (Handle, id_onRemove);
		}

		/// <summary>
		/// Static cache for the cluster click listener setter's callback delegate.
		/// </summary>
		static Delegate cb_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_;
		static Delegate GetSetOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_Handler ()
		{
			if (cb_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_ == null)
				cb_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_SetOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_));
			return cb_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_;
		}

		/// <summary>
		/// The listener from Java is wrapped as the managed listener interface, without ownership,
		/// and passed to the peer's setter.
		/// </summary>
		static void n_SetOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			ClusterManager.IOnClusterClickListener p0 = Java.Lang.Object.GetObject<ClusterManager.IOnClusterClickListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetOnClusterClickListener (p0);
		}

		/// <summary>
		/// Per-instance method ID for setOnClusterClickListener; the $ in the signature names the
		/// nested OnClusterClickListener interface of ClusterManager.
		/// </summary>
		IntPtr id_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_;
		/// <summary>
		/// All four listener setters follow this path: one stack slot holding the listener's
		/// existing handle, a void call, and no reference to delete afterwards.
		/// </summary>
		public unsafe void SetOnClusterClickListener (ClusterManager.IOnClusterClickListener p0)
		{
			if (id_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_ == IntPtr.Zero)
				id_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_ = JNIEnv.GetMethodID (class_ref, "setOnClusterClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterClickListener;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (Handle, id_setOnClusterClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterClickListener_, __args);
		}

		static Delegate cb_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_;
		static Delegate GetSetOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_Handler ()
		{
			if (cb_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_ == null)
				cb_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_SetOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_));
			return cb_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_;
		}

		static void n_SetOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			ClusterManager.IOnClusterInfoWindowClickListener p0 = Java.Lang.Object.GetObject<ClusterManager.IOnClusterInfoWindowClickListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetOnClusterInfoWindowClickListener (p0);
		}

		IntPtr id_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_;
		/// <summary>
		/// Same single-argument pattern as SetOnClusterClickListener, for the info window listener
		/// of a cluster.
		/// </summary>
		public unsafe void SetOnClusterInfoWindowClickListener (ClusterManager.IOnClusterInfoWindowClickListener p0)
		{
			if (id_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_ == IntPtr.Zero)
				id_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_ = JNIEnv.GetMethodID (class_ref, "setOnClusterInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterInfoWindowClickListener;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (Handle, id_setOnClusterInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterInfoWindowClickListener_, __args);
		}

		static Delegate cb_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_;
		static Delegate GetSetOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_Handler ()
		{
			if (cb_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_ == null)
				cb_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_SetOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_));
			return cb_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_;
		}

		static void n_SetOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			ClusterManager.IOnClusterItemClickListener p0 = Java.Lang.Object.GetObject<ClusterManager.IOnClusterItemClickListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetOnClusterItemClickListener (p0);
		}

		IntPtr id_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_;
		/// <summary>
		/// Same single-argument pattern, for the listener on individual cluster items.
		/// </summary>
		public unsafe void SetOnClusterItemClickListener (ClusterManager.IOnClusterItemClickListener p0)
		{
			if (id_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_ == IntPtr.Zero)
				id_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_ = JNIEnv.GetMethodID (class_ref, "setOnClusterItemClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemClickListener;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (Handle, id_setOnClusterItemClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemClickListener_, __args);
		}

		static Delegate cb_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_;
		static Delegate GetSetOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_Handler ()
		{
			if (cb_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_ == null)
				cb_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_SetOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_));
			return cb_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_;
		}

		static void n_SetOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			ClusterManager.IOnClusterItemInfoWindowClickListener p0 = Java.Lang.Object.GetObject<ClusterManager.IOnClusterItemInfoWindowClickListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetOnClusterItemInfoWindowClickListener (p0);
		}

		IntPtr id_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_;
		/// <summary>
		/// Same single-argument pattern, for the info window listener of individual cluster items.
		/// </summary>
		public unsafe void SetOnClusterItemInfoWindowClickListener (ClusterManager.IOnClusterItemInfoWindowClickListener p0)
		{
			if (id_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_ == IntPtr.Zero)
				id_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_ = JNIEnv.GetMethodID (class_ref, "setOnClusterItemInfoWindowClickListener", "(Lcom/google/maps/android/clustering/ClusterManager$OnClusterItemInfoWindowClickListener;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (Handle, id_setOnClusterItemInfoWindowClickListener_Lcom_google_maps_android_clustering_ClusterManager_OnClusterItemInfoWindowClickListener_, __args);
		}

		/// <summary>
		/// Static cache for the drawable setter's callback delegate.
		/// </summary>
		static Delegate cb_setmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_;
		static Delegate GetSetmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_Handler ()
		{
			if (cb_setmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_ == null)
				cb_setmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_SetmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_));
			return cb_setmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_;
		}

		/// <summary>
		/// The drawable from Java is wrapped as a ShapeDrawable without ownership before the
		/// managed setter receives it.
		/// </summary>
		static void n_SetmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			IClusterRenderer __this = Java.Lang.Object.GetObject<IClusterRenderer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			ShapeDrawable p0 = Java.Lang.Object.GetObject<ShapeDrawable> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetmColoredCircleBackground (p0);
		}

		IntPtr id_setmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_;
		/// <summary>
		/// Counterpart of GetmColoredCircleBackground: the drawable passes its existing handle in a
		/// single JValue, so nothing is created or deleted around the call.
		/// </summary>
		public unsafe void SetmColoredCircleBackground (ShapeDrawable p0)
		{
			if (id_setmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_ == IntPtr.Zero)
				id_setmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_ = JNIEnv.GetMethodID (class_ref, "setmColoredCircleBackground", "(Landroid/graphics/drawable/ShapeDrawable;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (Handle, id_setmColoredCircleBackground_Landroid_graphics_drawable_ShapeDrawable_, __args);
		}
	}
}
