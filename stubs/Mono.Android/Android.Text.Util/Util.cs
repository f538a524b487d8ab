// Stand-in for Android (Mono.Android): the Android.Text.Util surface the app calls, running headless.
using System;

namespace Android.Text.Util
{
	public enum MatchOptions
	{
		WebUrls = 1,
	}
}
