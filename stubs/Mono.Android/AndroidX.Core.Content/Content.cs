// Stand-in for AndroidX: the AndroidX.Core.Content surface the app calls, running headless.
using System;
using Android.Content;

namespace AndroidX.Core.Content
{
	public class FileProvider : Android.Content.ContentProvider
	{
		/// <summary>content://authority/files/path, the path relative to the app data folder.</summary>
		public static Android.Net.Uri GetUriForFile (Context context, string authority, Java.IO.File file)
		{
			var relative = System.IO.Path.GetRelativePath (Android.Headless.HeadlessAndroid.DataFolder, file.AbsolutePath).Replace ('\\', '/');
			return Android.Net.Uri.Parse ("content://" + authority + "/files/" + relative);
		}
	}
}
