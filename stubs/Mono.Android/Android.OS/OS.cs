// Stand-in for Android (Mono.Android): the Android.OS surface the app calls, running headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Headless;

namespace Android.OS
{
	public abstract class AsyncTask : Java.Lang.Object
	{
		protected AsyncTask (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		protected override IntPtr ThresholdClass => Android.Runtime.JNIEnv.FindClass ("android/os/AsyncTask");
		protected override Type ThresholdType => typeof (AsyncTask);
		protected abstract Java.Lang.Object? DoInBackground (params Java.Lang.Object[]? @params);
	}

	public class BaseBundle : Java.Lang.Object
	{
	}

	public class Build : Java.Lang.Object
	{
		public static string? Manufacturer => HeadlessAndroid.Manufacturer;
		public static string? Model => HeadlessAndroid.Model;

		public class VERSION : Java.Lang.Object
		{
			public static Android.OS.BuildVersionCodes SdkInt => HeadlessAndroid.SdkInt;
		}
	}

	public sealed class Bundle : Android.OS.BaseBundle
	{
		readonly Dictionary<string, Java.Lang.Object> _map = new Dictionary<string, Java.Lang.Object> ();

		public Bundle () { }

		/// <summary>
		/// A null key throws ArgumentNullException from the dictionary here, while an Android
		/// Bundle accepts null keys.
		/// </summary>
		public bool ContainsKey (string? key) => _map.ContainsKey (key);
		public Java.Lang.Object? Get (string? key) => _map.TryGetValue (key, out var v) ? v : null;
		public void PutString (string? key, string? value) => _map [key] = value;
		internal void Put (string key, Java.Lang.Object value) => _map [key] = value;
		internal void PutAll (Bundle other)
		{
			foreach (var kv in other._map)
				_map [kv.Key] = kv.Value;
		}
	}

	public class Environment : Java.Lang.Object
	{
		public const string MediaMounted = "mounted";
		public static string? DirectoryDownloads { get; set; } = "Download";
		public static string? DirectoryPictures { get; set; } = "Pictures";
		/// <summary>
		/// Always reports mounted in this stub; Android reports the current state of shared
		/// storage.
		/// </summary>
		public static string? ExternalStorageState => MediaMounted;

		/// <summary>A folder under "external" in the app data folder.</summary>
		public static Java.IO.File? GetExternalStoragePublicDirectory (string? type)
		{
			return new Java.IO.File (Path.Combine (HeadlessAndroid.DataFolder, "external", type ?? ""));
		}
	}

	public interface IBinder : Android.Runtime.IJavaObject
	{
	}

	public interface IParcelable : Android.Runtime.IJavaObject
	{
	}

	public enum BuildVersionCodes
	{
		Lollipop = 21,
		M = 23,
		N = 24,
		O = 26,
		Q = 29,
		R = 30,
		Tiramisu = 33,
		UpsideDownCake = 34,
	}

	/// <summary>The main looper is one dispatcher thread (the UI thread) with a queue of timed items.</summary>
	public sealed class Looper : Java.Lang.Object
	{
		static Looper _main;
		readonly Thread _thread;
		readonly List<(DateTime due, long seq, Action action)> _queue = new List<(DateTime, long, Action)> ();
		readonly List<Exception> _errors = new List<Exception> ();
		long _seq;
		bool _busy;

		Looper ()
		{
			_thread = new Thread (Loop) { IsBackground = true, Name = "main" };
			_thread.Start ();
		}

		public static Looper MainLooper {
			get {
				if (_main == null)
					Interlocked.CompareExchange (ref _main, new Looper (), null);
				return _main;
			}
		}

		/// <summary>
		/// Only the main looper exists here, so any other thread gets null; on Android a thread
		/// that called Looper.prepare gets its own looper.
		/// </summary>
		public static Looper? MyLooper () => _main != null && Thread.CurrentThread == _main._thread ? _main : null;

		internal bool IsCurrentThread => Thread.CurrentThread == _thread;

		internal void Post (Action action, long delayMillis)
		{
			lock (_queue) {
				_queue.Add ((DateTime.UtcNow.AddMilliseconds (Math.Max (0, delayMillis)), ++_seq, action));
				_queue.Sort ((a, b) => a.due != b.due ? a.due.CompareTo (b.due) : a.seq.CompareTo (b.seq));
				Monitor.PulseAll (_queue);
			}
		}

		internal void RunOrPost (Action action)
		{
			if (IsCurrentThread)
				action ();
			else
				Post (action, 0);
		}

		void Loop ()
		{
			while (true) {
				Action action;
				lock (_queue) {
					_busy = false;
					Monitor.PulseAll (_queue);
					while (_queue.Count == 0 || _queue [0].due > DateTime.UtcNow)
						Monitor.Wait (_queue, _queue.Count == 0 ? Timeout.Infinite : Math.Max (1, (int) (_queue [0].due - DateTime.UtcNow).TotalMilliseconds));
					action = _queue [0].action;
					_queue.RemoveAt (0);
					_busy = true;
				}
				// An exception from an item is kept for WaitForIdle instead of crashing the
				// process, as an uncaught exception on the Android main thread would.
				try {
					action ();
				} catch (Exception e) {
					lock (_queue)
						_errors.Add (e);
				}
			}
		}

		/// <summary>Waits until nothing runs and nothing is due within horizon; rethrows the first exception an item threw.</summary>
		internal bool WaitForIdle (TimeSpan timeout, TimeSpan horizon)
		{
			var end = DateTime.UtcNow + timeout;
			lock (_queue) {
				while (_busy || (_queue.Count > 0 && _queue [0].due <= DateTime.UtcNow + horizon)) {
					var left = end - DateTime.UtcNow;
					if (left <= TimeSpan.Zero)
						return false;
					Monitor.Wait (_queue, left < TimeSpan.FromMilliseconds (50) ? left : TimeSpan.FromMilliseconds (50));
				}
				if (_errors.Count > 0) {
					var e = _errors [0];
					_errors.Clear ();
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (e).Throw ();
				}
				return true;
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper _looper;

		public Handler (Looper looper)
		{
			_looper = looper;
		}

		public bool Post (Action action)
		{
			_looper.Post (action, 0);
			return true;
		}

		public bool PostDelayed (Action action, long delayMillis)
		{
			_looper.Post (action, delayMillis);
			return true;
		}
	}
}
