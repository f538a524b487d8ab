/*
 * Defines the managed view of the Java Cluster interface, with Items and Size. An internal invoker
 * implements it for Java objects that have no managed wrapper type of their own. The invoker
 * checks that the handle is a Cluster and keeps a global reference to the object's own Java class.
 * It resolves getItems and getSize on that class once per instance and calls them virtually, and
 * Dispose drops the class reference.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Gms.Maps.Utils.Clustering
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.maps.android.clustering']/interface[@name='Cluster']"
	[Register ("com/google/maps/android/clustering/Cluster", "", "Android.Gms.Maps.Utils.Clustering.IClusterInvoker")]
	[global::Java.Interop.JavaTypeParameters (new global::System.String [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
	public partial interface ICluster : IJavaObject
	{
		global::System.Collections.ICollection Items {
			[Register ("getItems", "()Ljava/util/Collection;", "GetGetItemsHandler:Android.Gms.Maps.Utils.Clustering.IClusterInvoker, GoogleMapsUtility")] get;
		}

		int Size {
			[Register ("getSize", "()I", "GetGetSizeHandler:Android.Gms.Maps.Utils.Clustering.IClusterInvoker, GoogleMapsUtility")] get;
		}
	}

	/// <summary>
	/// Invoker that lets any Java Cluster object be used as an ICluster.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/maps/android/clustering/Cluster", DoNotGenerateAcw=true)]
	internal class IClusterInvoker : global::Java.Lang.Object, ICluster
	{
		/// <summary>
		/// Resolved once when the type is initialised; Validate uses it only for the instance
		/// check.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/google/maps/android/clustering/Cluster");

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IClusterInvoker); }
		}

		/// <summary>
		/// Per-instance global reference to the wrapped object's actual class, so method IDs are
		/// looked up on the concrete implementation.
		/// </summary>
		IntPtr class_ref;

		public static ICluster GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<ICluster> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor stores the handle. A handle that is not a Cluster
		/// throws InvalidCastException naming its real Java class, so no wrapper is built around
		/// it.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.google.maps.android.clustering.Cluster"));
			return handle;
		}

		/// <summary>
		/// Deletes the global class reference and zeroes the field, so a second Dispose does not
		/// delete it again. The base then releases the object itself.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IClusterInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference. It is promoted to a global one that
			// outlives this call, and the local one is freed at once.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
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
			global::Android.Gms.Maps.Utils.Clustering.ICluster __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ICluster> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return global::Android.Runtime.JavaCollection.ToLocalJniHandle (__this.Items);
		}
#pragma warning restore 0169

		/// <summary>
		/// An instance field rather than a static, because the ID belongs to this instance's
		/// class_ref, which can differ from one object to the next.
		/// </summary>
		IntPtr id_getItems;
		public unsafe global::System.Collections.ICollection Items {
			get {
				if (id_getItems == IntPtr.Zero)
					id_getItems = JNIEnv.GetMethodID (class_ref, "getItems", "()Ljava/util/Collection;");
				// Invokers always call virtually, since no managed subclass stands between them
				// and the Java implementation.
				return global::Android.Runtime.JavaCollection.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_getItems), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getSize;
#pragma warning disable 0169
		static Delegate GetGetSizeHandler ()
		{
			if (cb_getSize == null)
				cb_getSize = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetSize);
			return cb_getSize;
		}

		static int n_GetSize (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.ICluster __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ICluster> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.Size;
		}
#pragma warning restore 0169

		IntPtr id_getSize;
		public unsafe int Size {
			get {
				if (id_getSize == IntPtr.Zero)
					id_getSize = JNIEnv.GetMethodID (class_ref, "getSize", "()I");
				return JNIEnv.CallIntMethod (Handle, id_getSize);
			}
		}
	}
}
