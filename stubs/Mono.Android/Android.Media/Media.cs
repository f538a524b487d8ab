// Stand-in for Android (Mono.Android): the Android.Media surface the app calls, running headless.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Media
{
	/// <summary>The orientation and GPS tags of a JPEG's Exif segment, read and written.</summary>
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		public const string TagGpsLatitude = "GPSLatitude";
		public const string TagGpsLatitudeRef = "GPSLatitudeRef";
		public const string TagGpsLongitude = "GPSLongitude";
		public const string TagGpsLongitudeRef = "GPSLongitudeRef";
		static readonly Dictionary<string, ushort> GpsTags = new Dictionary<string, ushort> { [TagGpsLatitudeRef] = 1, [TagGpsLatitude] = 2, [TagGpsLongitudeRef] = 3, [TagGpsLongitude] = 4 };
		readonly string _path;
		readonly Dictionary<string, string> _tags = new Dictionary<string, string> ();

		public ExifInterface (string filename)
		{
			_path = filename;
			var bytes = File.ReadAllBytes (filename);
			var (start, length) = ExifSegment (bytes);
			if (start >= 0)
				Read (bytes.AsSpan (start + 10, length - 8).ToArray ());
		}

		public virtual string? GetAttribute (string tag) => _tags.TryGetValue (tag, out var v) ? v : null;
		public virtual double GetAttributeDouble (string tag, double defaultValue) => double.TryParse (GetAttribute (tag), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
		public void SetAttribute (string tag, string value) => _tags [tag] = value;

		/// <summary>Rewrites the file with an Exif segment holding these tags in place of the old one.</summary>
		public void SaveAttributes ()
		{
			// Unlike Android's ExifInterface, which keeps the other tags it read, this rewrite
			// writes a segment with only the orientation and the four GPS tags. Any other Exif
			// data in the old segment, such as camera details or a thumbnail, is dropped.
			var bytes = File.ReadAllBytes (_path);
			if (bytes.Length < 2 || bytes [0] != 0xFF || bytes [1] != 0xD8)
				throw new Java.IO.IOException ("ExifInterface only supports saving attributes on JPEG formats.");
			var (start, length) = ExifSegment (bytes);
			var tiff = Write ();
			var output = new MemoryStream ();
			output.Write (bytes, 0, 2);
			output.Write (new byte [] { 0xFF, 0xE1, (byte) ((tiff.Length + 8) >> 8), (byte) (tiff.Length + 8) });
			output.Write (Encoding.ASCII.GetBytes ("Exif\0\0"));
			output.Write (tiff);
			int rest = start >= 0 ? start + 2 + length : 2;
			output.Write (bytes, rest, bytes.Length - rest);
			File.WriteAllBytes (_path, output.ToArray ());
		}

		static (int start, int length) ExifSegment (byte[] b)
		{
			for (int i = 2; i + 4 < b.Length && b [i] == 0xFF && b [i + 1] != 0xDA; ) {
				int len = b [i + 2] << 8 | b [i + 3];
				if (b [i + 1] == 0xE1 && i + 10 < b.Length && Encoding.ASCII.GetString (b, i + 4, 4) == "Exif")
					return (i, len);
				i += 2 + len;
			}
			return (-1, 0);
		}

		void Read (byte[] t)
		{
			bool little = t [0] == (byte) 'I';
			uint U32 (int o) => little ? BitConverter.ToUInt32 (t, o) : (uint) (t [o] << 24 | t [o + 1] << 16 | t [o + 2] << 8 | t [o + 3]);
			ushort U16 (int o) => little ? BitConverter.ToUInt16 (t, o) : (ushort) (t [o] << 8 | t [o + 1]);
			void Ifd (int at, bool gps)
			{
				for (int n = U16 (at), e = at + 2; n > 0; n--, e += 12) {
					ushort tag = U16 (e), type = U16 (e + 2);
					uint count = U32 (e + 4);
					int value = count * (type == 5 ? 8 : type == 3 ? 2 : 1) > 4 ? (int) U32 (e + 8) : e + 8;
					if (!gps && tag == 0x0112)
						_tags [TagOrientation] = U16 (value).ToString ();
					else if (!gps && tag == 0x8825)
						Ifd ((int) U32 (e + 8), true);
					else if (gps && type == 2)
						_tags [GpsTags.First (g => g.Value == tag).Key] = Encoding.ASCII.GetString (t, value, (int) count).TrimEnd ('\0');
					else if (gps && type == 5 && GpsTags.ContainsValue (tag))
						_tags [GpsTags.First (g => g.Value == tag).Key] = string.Join (",", Enumerable.Range (0, (int) count).Select (k => U32 (value + 8 * k) + "/" + U32 (value + 8 * k + 4)));
				}
			}
			Ifd ((int) U32 (4), false);
		}

		byte[] Write ()
		{
			var ifd0 = new List<(ushort tag, ushort type, uint count, byte[] data)> ();
			var gps = new List<(ushort tag, ushort type, uint count, byte[] data)> ();
			if (GetAttribute (TagOrientation) is string o)
				ifd0.Add ((0x0112, 3, 1, new byte [] { 0, byte.Parse (o) }));
			foreach (var g in GpsTags)
				if (GetAttribute (g.Key) is string v)
					gps.Add (g.Value % 2 == 1 ? (g.Value, (ushort) 2, (uint) v.Length + 1, Encoding.ASCII.GetBytes (v + "\0"))
						: (g.Value, (ushort) 5, 3, v.Split (',').SelectMany (r => r.Split ('/').SelectMany (x => BigEndian (uint.Parse (x)))).ToArray ()));
			if (gps.Count > 0)
				ifd0.Add ((0x8825, 4, 1, new byte [4]));
			var t = new List<byte> { (byte) 'M', (byte) 'M', 0, 42, 0, 0, 0, 8 };
			int ifd0Size = 2 + ifd0.Count * 12 + 4, gpsAt = 8 + ifd0Size;
			if (gps.Count > 0)
				ifd0 [ifd0.Count - 1] = (0x8825, 4, 1, BigEndian ((uint) gpsAt));
			WriteIfd (t, ifd0, 8 + ifd0Size);
			if (gps.Count > 0)
				WriteIfd (t, gps, gpsAt + 2 + gps.Count * 12 + 4);
			return t.ToArray ();
		}

		static void WriteIfd (List<byte> t, List<(ushort tag, ushort type, uint count, byte[] data)> entries, int extraAt)
		{
			var extra = new List<byte> ();
			t.AddRange (new [] { (byte) (entries.Count >> 8), (byte) entries.Count });
			foreach (var e in entries) {
				t.AddRange (new [] { (byte) (e.tag >> 8), (byte) e.tag, (byte) (e.type >> 8), (byte) e.type });
				t.AddRange (BigEndian (e.count));
				if (e.data.Length <= 4)
					t.AddRange (e.data.Concat (new byte [4 - e.data.Length]));
				else {
					t.AddRange (BigEndian ((uint) (extraAt + extra.Count)));
					extra.AddRange (e.data);
				}
			}
			t.AddRange (new byte [4]);
			t.AddRange (extra);
		}

		static byte[] BigEndian (uint v) => new [] { (byte) (v >> 24), (byte) (v >> 16), (byte) (v >> 8), (byte) v };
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
		/// <summary>
		/// Always returns a new player, for any resid and even a null context, whereas Android
		/// returns null when creation fails.
		/// </summary>
		public static Android.Media.MediaPlayer? Create (Android.Content.Context? context, int resid) => new MediaPlayer (resid);
		/// <summary>
		/// Only counts the call: nothing plays, and no completion or error is ever reported.
		/// </summary>
		public virtual void Start () => Starts++;
	}

	public class RingtoneManager : Java.Lang.Object
	{
		/// <summary>
		/// The type is ignored: every type gets the notification-sound URI, whereas Android gives
		/// the ringtone and alarm types their own default URIs.
		/// </summary>
		public static Android.Net.Uri? GetDefaultUri (Android.Media.RingtoneType type) => Android.Net.Uri.Parse ("content://settings/system/notification_sound");
	}

	public enum RingtoneType
	{
		Notification = 2,
	}
}
