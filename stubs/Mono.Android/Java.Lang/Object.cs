// Stand-in for the Xamarin runtime (Java.Lang.Object): a peer with a handle that the JNIEnv stand-in resolves.
using System;
using Android.Runtime;

namespace Java.Lang
{
	[Register ("java/lang/Object", DoNotGenerateAcw = true)]
	public class Object : Java.Interop.JavaObject, IJavaObject
	{
		IntPtr _handle;
		bool _lazy;

		/// <summary>The Java object is made when the handle is first needed.</summary>
		protected Object ()
		{
			_lazy = true;
		}

		public Object (IntPtr handle, JniHandleOwnership transfer)
		{
			if (handle != IntPtr.Zero)
				SetHandle (handle, transfer);
		}

		public Class Class => Class.FromType (GetType ());

		public IntPtr Handle {
			get {
				if (_lazy) {
					_lazy = false;
					SetHandle (Android.Headless.Jvm.Allocate (Android.Headless.Jvm.ClassFor (GetType ())), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (_handle, "()V");
				}
				return _handle;
			}
		}

		protected virtual IntPtr ThresholdClass => JNIEnv.FindClass ("java/lang/Object");

		protected virtual Type ThresholdType => typeof (Object);

		public static T GetObject<T> (IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			return (T) Android.Headless.Jvm.GetPeer (handle, typeof (T));
		}

		public static T GetObject<T> (IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			return GetObject<T> (handle, transfer);
		}

		/// <summary>Only the Java side lets go of this wrapper; the object itself stays usable.</summary>
		protected override void Dispose (bool disposing)
		{
			if (_handle != IntPtr.Zero)
				Android.Headless.Jvm.RemovePeer (_handle, this);
		}

		public new void Dispose ()
		{
			Dispose (true);
		}

		/// <summary>
		/// Compares reference identity here, while Xamarin's Java.Lang.Object.Equals calls the Java
		/// object's equals method.
		/// </summary>
		public virtual bool Equals (Object obj)
		{
			return ReferenceEquals (this, obj);
		}

		public override bool Equals (object obj)
		{
			return obj is Object o && Equals (o);
		}

		public override int GetHashCode ()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode (this);
		}

		protected void SetHandle (IntPtr value, JniHandleOwnership transfer)
		{
			_lazy = false;
			_handle = value;
			if (value != IntPtr.Zero)
				Android.Headless.Jvm.AddPeer (value, this);
		}

		/// <summary>
		/// Uses the .NET type name and hash here, while Xamarin returns the Java object's toString
		/// result.
		/// </summary>
		public override string ToString ()
		{
			return GetType ().FullName + "@" + GetHashCode ().ToString ("x");
		}

		public static explicit operator int (Object value)
		{
			return ((Number) value).IntValue ();
		}

		public static implicit operator Object (int value)
		{
			return new Integer (value);
		}

		public static implicit operator Object (string value)
		{
			return value == null ? null : new String (value);
		}
	}
}
