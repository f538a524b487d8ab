// Stand-in for Android (Mono.Android): the Java.Net surface the app calls, running headless.
using System;

namespace Java.Net
{
	public sealed class URL : Java.Lang.Object
	{
		readonly Uri _uri;

		public URL (string? spec)
		{
			_uri = new Uri (spec);
		}

		public override bool Equals (Java.Lang.Object? obj) => obj is URL u && u._uri == _uri;
		public override int GetHashCode () => _uri.GetHashCode ();
		public override string ToString () => _uri.OriginalString;
	}
}
