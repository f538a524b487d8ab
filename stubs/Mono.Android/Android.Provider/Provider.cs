// Stand-in for Android (Mono.Android): the Android.Provider surface the app calls, running headless.
using System;

namespace Android.Provider
{
	public sealed class ContactsContract : Java.Lang.Object
	{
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
		public sealed class Downloads : Java.Lang.Object
		{
			public static Android.Net.Uri ExternalContentUri { get => throw new NotImplementedException (); }
		}
	}

	public sealed class Settings : Java.Lang.Object
	{
		public const string ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS";
	}
}
