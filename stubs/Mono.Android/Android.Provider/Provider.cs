// Stand-in for Android (Mono.Android): the Android.Provider surface the app calls, running headless.
using System;
using Android.Headless;

namespace Android.Provider
{
	public sealed class ContactsContract : Java.Lang.Object
	{
		/// <summary>
		/// Empty here; the Android class holds data kind classes such as Phone and Email, none of
		/// which exist in this stub.
		/// </summary>
		public sealed class CommonDataKinds : Java.Lang.Object
		{
		}
	}

	public sealed class MediaStore : Java.Lang.Object
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
		public const string ExtraOutput = "output";

		public sealed class Audio : Java.Lang.Object
		{
			public sealed class Media : Java.Lang.Object
			{
				public const string RecordSoundAction = "android.provider.MediaStore.RECORD_SOUND";
			}
		}

		public sealed class Images : Java.Lang.Object
		{
			public sealed class Media : Java.Lang.Object
			{
				public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse ("content://media/external/images/media");
			}
		}

		public sealed class Downloads : Java.Lang.Object
		{
			public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse ("content://media/external/downloads");
		}
	}

	public sealed class Settings : Java.Lang.Object
	{
		public const string ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS";

		public sealed class Secure : Java.Lang.Object
		{
			public const string AndroidId = "android_id";

			/// <summary>The device id is the phone's HeadlessAndroid.DeviceId, made on its first start; other settings are unset.</summary>
			public static string GetString (Android.Content.ContentResolver resolver, string name) => name == AndroidId ? HeadlessAndroid.DeviceId : null;
		}
	}
}
