// Stand-in for Android (Mono.Android): the Android.Content.Res surface the app calls, running headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Headless;

namespace Android.Content.Res
{
	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList (int[][]? states, int[]? colors)
		{
			States = states;
			Colors = colors;
		}

		internal int[][] States { get; }
		internal int[] Colors { get; }
	}

	public sealed class Configuration : Java.Lang.Object
	{
		internal Configuration () { }

		public Configuration (Android.Content.Res.Configuration? o)
		{
			FontScale = o?.FontScale ?? 1f;
			Orientation = o?.Orientation ?? Orientation.Portrait;
		}

		public float FontScale { get; set; } = 1f;
		public Orientation Orientation { get; set; } = HeadlessAndroid.DisplayWidth > HeadlessAndroid.DisplayHeight ? Orientation.Landscape : Orientation.Portrait;
	}

	public enum Orientation
	{
		Landscape = 2,
		Portrait = 1,
	}

	/// <summary>The display of the device program's settings, and the app's drawable files the build copied to res/.</summary>
	public class Resources : Java.Lang.Object
	{
		static readonly string ResDir = Path.Combine (AppContext.BaseDirectory, "res");

		internal Resources () { }

		/// <summary>The framework's resources: none of its ids is known here.</summary>
		public static Resources System { get; } = new Resources ();
		public int GetIdentifier (string name, string defType, string defPackage) => 0;

		public virtual Android.Content.Res.Configuration? Configuration => new Configuration ();

		public virtual Android.Util.DisplayMetrics? DisplayMetrics => new Android.Util.DisplayMetrics {
			Density = HeadlessAndroid.Density, WidthPixels = HeadlessAndroid.DisplayWidth, HeightPixels = HeadlessAndroid.DisplayHeight,
			Xdpi = 160 * HeadlessAndroid.Density, Ydpi = 160 * HeadlessAndroid.Density,
		};

		/// <summary>res/drawable*/name.* of the drawable id in res/R.txt, or null.</summary>
		internal static string DrawableFile (int id)
		{
			var symbols = Path.Combine (ResDir, "R.txt");
			if (!File.Exists (symbols))
				return null;
			var name = File.ReadLines (symbols).Select (l => l.Split (' ')).FirstOrDefault (p => p.Length == 4 && p [1] == "drawable" && Convert.ToInt32 (p [3], 16) == id)? [2];
			return name == null ? null : Directory.GetDirectories (ResDir, "drawable*").SelectMany (d => Directory.GetFiles (d, name + ".*"))
				.FirstOrDefault (f => !f.EndsWith (".xml"));
		}
	}

	public class TypedArray : Java.Lang.Object
	{
		internal TypedArray () { }
		/// <summary>No attributes come from XML here, so the default is returned.</summary>
		public virtual bool GetBoolean (int index, bool defValue) => defValue;
		public virtual void Recycle () { }
	}
}
