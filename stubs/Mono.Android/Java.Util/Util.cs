// Stand-in for Android (Mono.Android): the Java.Util surface the app calls, running headless.
using System;
using System.Collections.Generic;

namespace Java.Util
{
	public interface IEnumeration : Android.Runtime.IJavaObject
	{
		bool HasMoreElements { get; }
		Java.Lang.Object? NextElement ();
	}

	public interface IIterator : Android.Runtime.IJavaObject
	{
		bool HasNext { get; }
		Java.Lang.Object Next ();
	}

	sealed class Enumeration : Java.Lang.Object, IEnumeration
	{
		readonly Queue<Java.Lang.Object> _items;

		internal Enumeration (IEnumerable<Java.Lang.Object> items)
		{
			_items = new Queue<Java.Lang.Object> (items);
		}

		public bool HasMoreElements => _items.Count > 0;
		/// <summary>
		/// Throws InvalidOperationException where Java throws NoSuchElementException.
		/// </summary>
		public Java.Lang.Object NextElement () => _items.Count > 0 ? _items.Dequeue () : throw new InvalidOperationException ("NoSuchElementException");
	}

	[Android.Runtime.Register ("java/util/TimerTask", DoNotGenerateAcw = true)]
	public abstract class TimerTask : Java.Lang.Object
	{
		protected TimerTask (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		protected override IntPtr ThresholdClass => Android.Runtime.JNIEnv.FindClass ("java/util/TimerTask");
		protected override Type ThresholdType => typeof (TimerTask);
		public abstract void Run ();
	}
}
