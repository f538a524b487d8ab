// Stand-in for Android (Mono.Android): the Android.Content.PM surface the app calls, running headless.
using System;
using Android.Headless;

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenSize = 1024,
	}

	public class PackageInfo : Java.Lang.Object
	{
		internal PackageInfo () { }
		public string? VersionName { get; set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal PackageManager () { }

		public virtual Android.Content.PM.PackageInfo? GetPackageInfo (string packageName, Android.Content.PM.PackageInfoFlags flags)
		{
			if (packageName != HeadlessAndroid.PackageName)
				throw new NameNotFoundException (packageName);
			return new PackageInfo { VersionName = HeadlessAndroid.VersionName };
		}

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException (string name) : base (name) { }
		}
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	[Flags]
	public enum PackageInfoFlags
	{
	}
}
