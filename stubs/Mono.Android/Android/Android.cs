// Stand-in for Android (Mono.Android): the Android surface the app calls, running headless.
using System;

namespace Android
{
	public sealed class Manifest : Java.Lang.Object
	{
		public sealed class Permission : Java.Lang.Object
		{
			public const string Camera = "android.permission.CAMERA";
			public const string ReadMediaAudio = "android.permission.READ_MEDIA_AUDIO";
			public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
			public const string ReadMediaVideo = "android.permission.READ_MEDIA_VIDEO";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	public sealed class Resource : Java.Lang.Object
	{
		public sealed class Attribute : Java.Lang.Object
		{
			public const int AlertDialogIcon = 16843605;
			public const int StateChecked = 16842912;
			public const int StateEnabled = 16842910;
			public const int StatePressed = 16842919;
		}
		public sealed class Id : Java.Lang.Object
		{
			public const int Content = 16908290;
			public const int Text1 = 16908308;
		}
		public sealed class Layout : Java.Lang.Object
		{
			public const int SimpleListItem1 = 17367043;
		}
	}
}
