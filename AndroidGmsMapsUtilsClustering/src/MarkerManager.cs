/*
 * Gives managed types for the Java MarkerManager and its nested Collection class. Neither type
 * exposes members or a public constructor, so each can only be built around an existing Java
 * reference through its protected handle constructor. Each also caches its own class handle,
 * because the nested class is a separate Java class.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Gms.Maps.Utils
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.maps.android']/class[@name='MarkerManager']"
	[global::Android.Runtime.Register ("com/google/maps/android/MarkerManager", DoNotGenerateAcw=true)]
	public partial class MarkerManager : global::Java.Lang.Object
	{
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/google/maps/android/MarkerManager", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (MarkerManager); }
		}

		protected MarkerManager (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.maps.android']/class[@name='MarkerManager.Collection']"
		[global::Android.Runtime.Register ("com/google/maps/android/MarkerManager$Collection", DoNotGenerateAcw=true)]
		public partial class Collection : global::Java.Lang.Object
		{
			/// <summary>
			/// Kept apart from the outer java_class_handle because MarkerManager$Collection is
			/// looked up under its own name.
			/// </summary>
			internal static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/google/maps/android/MarkerManager$Collection", ref java_class_handle);
				}
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (Collection); }
			}

			protected Collection (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}
		}
	}
}
