// Stand-in for Android (Mono.Android): the Android.Nfc surface the app calls: tags arrive from the device program (HeadlessAndroid.RaiseNfcTag).
using System;
using System.Linq;
using System.Text;
using Android.Headless;

namespace Android.Nfc
{
	/// <summary>Present and enabled while HeadlessAndroid.NfcAvailable.</summary>
	public sealed class NfcAdapter : Java.Lang.Object
	{
		static readonly NfcAdapter _default = new NfcAdapter ();

		NfcAdapter () { }

		internal const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
		public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
		public const string ExtraTag = "android.nfc.extra.TAG";
		internal static Android.App.Activity Dispatching;
		public static Android.Nfc.NfcAdapter? GetDefaultAdapter (Android.Content.Context? context) => HeadlessAndroid.NfcAvailable ? _default : null;
		public bool IsEnabled => HeadlessAndroid.NfcAvailable;

		public void DisableForegroundDispatch (Android.App.Activity? activity)
		{
			if (Dispatching == activity)
				Dispatching = null;
		}

		/// <summary>
		/// Records only the activity and ignores the intent, filters and tech lists. Android throws
		/// IllegalStateException unless this is called on the main thread while the activity is
		/// resumed.
		/// </summary>
		public void EnableForegroundDispatch (Android.App.Activity? activity, Android.App.PendingIntent? intent, Android.Content.IntentFilter[]? filters, string[][]? techLists) => Dispatching = activity;
	}

	/// <summary>A tag in the field: its id and the NDEF message it holds (written back by Ndef.WriteNdefMessage).</summary>
	public sealed class Tag : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly byte[] _id;

		internal Tag (byte[] id, NdefMessage message)
		{
			_id = id;
			Message = message;
		}

		internal NdefMessage Message;
		internal bool ReadOnly;
		public byte[] GetId () => _id;
	}

	public sealed class NdefMessage : Java.Lang.Object
	{
		readonly NdefRecord[] _records;

		public NdefMessage (NdefRecord[] records)
		{
			_records = records;
		}

		public NdefRecord[] GetRecords () => _records;
	}

	public sealed class NdefRecord : Java.Lang.Object
	{
		public const short TnfWellKnown = 1;
		public const short TnfMimeMedia = 2;
		static readonly string[] UriPrefixes = { "", "http://www.", "https://www.", "http://", "https://", "tel:", "mailto:", "ftp://anonymous:anonymous@", "ftp://ftp.",
			"ftps://", "sftp://", "smb://", "nfs://", "ftp://", "dav://", "news:", "telnet://", "imap:", "rtsp://", "urn:", "pop:", "sip:", "sips:", "tftp:", "btspp://",
			"btl2cap://", "btgoep://", "tcpobex://", "irdaobex://", "file://", "urn:epc:id:", "urn:epc:tag:", "urn:epc:pat:", "urn:epc:raw:", "urn:epc:", "urn:nfc:" };
		readonly byte[] _type, _id, _payload;

		public NdefRecord (short tnf, byte[] type, byte[] id, byte[] payload)
		{
			Tnf = tnf;
			_type = type ?? new byte [0];
			_id = id ?? new byte [0];
			_payload = payload ?? new byte [0];
		}

		public short Tnf { get; }
		public byte[] GetId () => _id;
		public byte[] GetTypeInfo () => _type;
		public byte[] GetPayload () => _payload;

		public static NdefRecord CreateTextRecord (string languageCode, string text)
		{
			var lang = Encoding.ASCII.GetBytes (languageCode ?? "en");
			var payload = new [] { (byte) lang.Length }.Concat (lang).Concat (Encoding.UTF8.GetBytes (text)).ToArray ();
			return new NdefRecord (TnfWellKnown, new [] { (byte) 'T' }, null, payload);
		}

		public static NdefRecord CreateMime (string mimeType, byte[] mimeData) => new NdefRecord (TnfMimeMedia, Encoding.ASCII.GetBytes (mimeType), null, mimeData);

		public static NdefRecord CreateUri (string uriString)
		{
			int prefix = Enumerable.Range (1, UriPrefixes.Length - 1).Where (i => uriString.StartsWith (UriPrefixes [i])).OrderByDescending (i => UriPrefixes [i].Length).FirstOrDefault ();
			var payload = new [] { (byte) prefix }.Concat (Encoding.UTF8.GetBytes (uriString.Substring (UriPrefixes [prefix].Length))).ToArray ();
			return new NdefRecord (TnfWellKnown, new [] { (byte) 'U' }, null, payload);
		}

		/// <summary>The URI of a well-known URI record, else null.</summary>
		public Android.Net.Uri? ToUri ()
		{
			// Android also reads absolute-URI and Smart Poster records; only plain well-known URI
			// records give a result here.
			if (Tnf != TnfWellKnown || _type.Length != 1 || _type [0] != 'U' || _payload.Length == 0 || _payload [0] >= UriPrefixes.Length)
				return null;
			return Android.Net.Uri.Parse (UriPrefixes [_payload [0]] + Encoding.UTF8.GetString (_payload, 1, _payload.Length - 1));
		}
	}
}

namespace Android.Nfc.Tech
{
	public sealed class Ndef : Java.Lang.Object
	{
		readonly Tag _tag;

		Ndef (Tag tag)
		{
			_tag = tag;
		}

		/// <summary>
		/// Wraps any non-null tag, whereas Android returns null for a tag without NDEF support.
		/// </summary>
		public static Ndef Get (Tag tag) => tag == null ? null : new Ndef (tag);
		public NdefMessage CachedNdefMessage => _tag.Message;
		/// <summary>
		/// Connect and Close do nothing, and writing works without Connect, whereas Android throws
		/// IllegalStateException.
		/// </summary>
		public void Connect () { }
		public void Close () { }

		public void WriteNdefMessage (NdefMessage msg)
		{
			if (_tag.ReadOnly)
				throw new Java.IO.IOException ("Tag is read-only");
			_tag.Message = msg;
		}

		public bool MakeReadOnly () => _tag.ReadOnly = true;
	}
}
