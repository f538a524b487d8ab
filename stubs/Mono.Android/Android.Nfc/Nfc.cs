// Stand-in for Android (Mono.Android): the Android.Nfc surface the app calls, running headless.
using System;
using Android.Headless;

namespace Android.Nfc
{
	/// <summary>Present when HeadlessAndroid.NfcAvailable; tags arrive through HeadlessAndroid.RaiseNfcTag.</summary>
	public sealed class NfcAdapter : Java.Lang.Object
	{
		static readonly NfcAdapter _default = new NfcAdapter ();

		NfcAdapter () { }

		public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
		public const string ExtraId = "android.nfc.extra.ID";
		internal Android.App.Activity Dispatching;
		public static Android.Nfc.NfcAdapter? GetDefaultAdapter (Android.Content.Context? context) => HeadlessAndroid.NfcAvailable ? _default : null;

		public void DisableForegroundDispatch (Android.App.Activity? activity)
		{
			if (Dispatching == activity)
				Dispatching = null;
		}

		public void EnableForegroundDispatch (Android.App.Activity? activity, Android.App.PendingIntent? intent, Android.Content.IntentFilter[]? filters, string[][]? techLists) => Dispatching = activity;
	}
}
