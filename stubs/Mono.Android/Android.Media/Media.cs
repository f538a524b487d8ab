// Stand-in for Android (Mono.Android): the Android.Media surface the app calls, running headless.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Media
{
	/// <summary>Reads the orientation of a JPEG through SkiaSharp; the stand-in knows no other tag.</summary>
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		readonly string _orientation;

		public ExifInterface (string filename)
		{
			using (var stream = File.OpenRead (filename))
			using (var codec = SKCodec.Create (stream))
				_orientation = codec == null ? null : ((int) codec.EncodedOrigin).ToString ();
		}

		public virtual string? GetAttribute (string tag) => tag == TagOrientation ? _orientation : null;
		public virtual double GetAttributeDouble (string tag, double defaultValue) => double.TryParse (GetAttribute (tag), out var v) ? v : defaultValue;
	}

	/// <summary>There is no speaker: a started sound is only counted.</summary>
	public class MediaPlayer : Java.Lang.Object
	{
		MediaPlayer (int resid)
		{
			Resource = resid;
		}

		internal int Resource { get; }
		internal int Starts;
		public static Android.Media.MediaPlayer? Create (Android.Content.Context? context, int resid) => new MediaPlayer (resid);
		public virtual void Start () => Starts++;
	}

	public class RingtoneManager : Java.Lang.Object
	{
		public static Android.Net.Uri? GetDefaultUri (Android.Media.RingtoneType type) => Android.Net.Uri.Parse ("content://settings/system/notification_sound");
	}

	public enum RingtoneType
	{
		Notification = 2,
	}
}
