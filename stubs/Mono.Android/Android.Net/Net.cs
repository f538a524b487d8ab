// Stand-in for Android (Mono.Android): the Android.Net surface the app calls, running headless.
using System;
using System.Linq;
using Android.Headless;

namespace Android.Net
{
	/// <summary>Online unless the device program set HeadlessAndroid.Online to false.</summary>
	public class ConnectivityManager : Java.Lang.Object
	{
		internal ConnectivityManager () { }
		public virtual Android.Net.NetworkInfo? ActiveNetworkInfo => HeadlessAndroid.Online ? new NetworkInfo () : null;
	}

	/// <summary>A URI string.</summary>
	public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		public string? Scheme => ToString () is string s && s.IndexOf (':') is int i && i > 0 ? s.Substring (0, i) : null;
		public string? Path => System.Uri.TryCreate (ToString (), UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString (u.AbsolutePath) : null;
		public string? LastPathSegment => Path?.Split ('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault ();
		public static Android.Net.Uri? FromFile (Java.IO.File? file) => new StringUri ("file://" + file.AbsolutePath);
		/// <summary>
		/// A null string gives a Uri whose ToString is null; Android throws instead.
		/// </summary>
		public static Android.Net.Uri? Parse (string? uriString) => new StringUri (uriString);
		public abstract override string ToString ();

		sealed class StringUri : Uri
		{
			readonly string _value;

			internal StringUri (string value)
			{
				_value = value;
			}

			public override string ToString () => _value;
			public override bool Equals (Java.Lang.Object? obj) => obj is StringUri u && u._value == _value;
			public override int GetHashCode () => _value?.GetHashCode () ?? 0;
		}
	}

	public class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo () { }
		/// <summary>
		/// Always true, whereas Android's NetworkInfo can describe a network that is still
		/// connecting.
		/// </summary>
		public bool IsConnected => true;
	}
}
