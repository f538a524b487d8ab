// Stand-in for Android (Mono.Android): the Android.Content.PM surface the app calls, running headless.
using System;

namespace Android.Content.PM
{
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenSize = 1024,
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string? VersionName { get; set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		public virtual Android.Content.PM.PackageInfo? GetPackageInfo (string packageName, Android.Content.PM.PackageInfoFlags flags) { throw new NotImplementedException (); }
	}

	public enum Permission
	{
		Granted = 0,
	}

	public enum PackageInfoFlags
	{
	}
}
