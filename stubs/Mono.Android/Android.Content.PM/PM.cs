// Stand-in for Android (Mono.Android): the Android.Content.PM surface the app calls, running headless.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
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

		/// <summary>
		/// Unlike Android, which answers for any installed package, this stub knows only the app's
		/// own package and throws NameNotFoundException for every other name. The flags are
		/// ignored.
		/// </summary>
		public virtual Android.Content.PM.PackageInfo? GetPackageInfo (string packageName, Android.Content.PM.PackageInfoFlags flags)
		{
			if (packageName != HeadlessAndroid.PackageName)
				throw new NameNotFoundException (packageName);
			return new PackageInfo { VersionName = HeadlessAndroid.VersionName };
		}

		/// <summary>The app's activity whose intent filter in the manifest (AndroidManifest.xml next to the program) takes the intent's action and
		/// its data's scheme, or null.</summary>
		internal static Type ResolveActivity (Intent intent)
		{
			var manifest = Path.Combine (AppContext.BaseDirectory, "AndroidManifest.xml");
			if (!File.Exists (manifest))
				return null;
			XNamespace android = "http://schemas.android.com/apk/res/android";
			var name = XDocument.Load (manifest).Descendants ("activity").FirstOrDefault (a => a.Elements ("intent-filter").Any (f =>
				f.Elements ("action").Any (x => (string) x.Attribute (android + "name") == intent.Action)
				&& f.Elements ("data").Select (x => (string) x.Attribute (android + "scheme")).Contains (intent.Data?.Scheme)))?.Attribute (android + "name");
			return name == null ? null : AppDomain.CurrentDomain.GetAssemblies ().Where (a => !a.IsDynamic).Select (a => a.GetType ((string) name, false, true)).FirstOrDefault (t => t != null);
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
