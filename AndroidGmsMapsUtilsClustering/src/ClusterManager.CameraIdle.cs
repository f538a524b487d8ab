/*
 * Adds GoogleMap.IOnCameraIdleListener to ClusterManager, so the manager itself can be handed to a
 * map as its camera-idle listener. Each idle event then runs the manager's Java onCameraIdle.
 */
using System;
using Android.Runtime;

namespace Android.Gms.Maps.Utils.Clustering
{
	public partial class ClusterManager : global::Android.Gms.Maps.GoogleMap.IOnCameraIdleListener
	{
		static Delegate cb_onCameraIdle;
#pragma warning disable 0169
		static Delegate GetOnCameraIdleHandler ()
		{
			if (cb_onCameraIdle == null)
				cb_onCameraIdle = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnCameraIdle);
			return cb_onCameraIdle;
		}

		/// <summary>
		/// Entered from Java when onCameraIdle is called on a managed subclass that overrides
		/// OnCameraIdle.
		/// </summary>
		static void n_OnCameraIdle (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Gms.Maps.Utils.Clustering.ClusterManager __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Utils.Clustering.ClusterManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnCameraIdle ();
		}
#pragma warning restore 0169

		static IntPtr id_onCameraIdle;
		[Register ("onCameraIdle", "()V", "GetOnCameraIdleHandler")]
		public virtual unsafe void OnCameraIdle ()
		{
			if (id_onCameraIdle == IntPtr.Zero)
				id_onCameraIdle = JNIEnv.GetMethodID (class_ref, "onCameraIdle", "()V");
			// A subclass takes the non-virtual path, so calling the base method from an override
			// does not loop back into that override.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (Handle, id_onCameraIdle);
			else
				JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onCameraIdle", "()V"));
		}
	}
}
