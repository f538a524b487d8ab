/*
 * Sets up the app's private, cache and public folders on Android and publishes private files where
 * other apps can read them. Files are published either as world-readable copies in a public folder
 * or as entries in the MediaStore Downloads collection. The constructor picks the public folder
 * once, and every public-path helper builds on it. Public copies are named after the file's name
 * alone, or after a friendly name when one is given, so two sources with the same name share one
 * public path.
 */
using System;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Uri = Android.Net.Uri;
using File = Java.IO.File;
using Android.Provider;

namespace Synotec.Droid.Abstraction
{
	public class FileSystem : FileSystemBase
	{
		/// <summary>
		/// Public Downloads folder, or a "public" folder under the app's files directory when
		/// Downloads does not exist; every public copy lives directly in it.
		/// </summary>
		string _pubDir;

		public FileSystem(Context context)
		{
			AppRoot = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			TempFilesRoot = System.IO.Path.Combine(AppRoot, ".cache");
			_pubDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path;
			if (!System.IO.Directory.Exists(_pubDir))
			{
				_pubDir = System.IO.Path.Combine(context.FilesDir.Path, "public");
				DirectoryCreate(_pubDir);
			}
		}

		public string GetPublicPath(string filePath)
		{
			return System.IO.Path.Combine(_pubDir, System.IO.Path.GetFileName(filePath));
		}

		public void FileSetWorldReadable(string filePath, string friendlyFileName)
		{
			// The friendly name only names the copy; the content still comes from filePath. For
			// example, "/data/x/a1.pdf" with "Report.pdf" is copied to "<pubDir>/Report.pdf".
			var pubPath = GetPublicPath(friendlyFileName.HasValue() ? friendlyFileName : filePath);
			// The old public copy is removed before the source is checked, so a missing source
			// leaves no public copy behind.
			if (FileExists(pubPath)) System.IO.File.Delete(pubPath);
			if (!FileExists(filePath)) return;
			var jf = new File(filePath);
			// SetReadable(true, false) clears owner-only, so the file becomes readable by every
			// app.
			jf.SetReadable(true, false);
			FileCopy(filePath, pubPath);
			jf = new File(pubPath);
			jf.SetReadable(true, false);
		}

		public Uri CopyFileToMediaStore(string filePath, string mimeType, string friendlyFileName, bool overwrite = true)
		{
			if (!filePath.HasValue() || !FileExists(filePath)) return null;
			var values = new ContentValues();
			var contentResolver = Android.App.Application.Context.ContentResolver;
			// The title has no extension and serves as the title, the display name and the key for
			// the overwrite delete.
			var title = System.IO.Path.GetFileNameWithoutExtension(friendlyFileName.HasValue() ? friendlyFileName : filePath);
			var length = System.IO.File.ReadAllBytes(filePath).Length;
			values.Put("title", title);
			values.Put("mime_type", mimeType);
			values.Put("_size", length);
			values.Put("_display_name", title);
			// Any existing Downloads row with the same title is deleted, whatever its extension,
			// so "a.pdf" would replace an entry made from "a.txt".
			if (overwrite) contentResolver.Delete(Android.Provider.MediaStore.Downloads.ExternalContentUri, "title = ?", new[] { title });
			var contentUri = contentResolver.Insert(Android.Provider.MediaStore.Downloads.ExternalContentUri, values);
			var outputStream = contentResolver.OpenOutputStream(contentUri);
			var ms = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(filePath));
			int lengthIn;
			var bfr = new byte[4096];
			// Copies the file into the MediaStore stream in 4096-byte chunks.
			while ((lengthIn = ms.Read(bfr)) > 0)
			{
				outputStream.Write(bfr, 0, lengthIn);
			}
			outputStream.Flush();
			outputStream.Close();
			return contentUri;
		}

		public bool RemoveMediaStoreFile(string filePath)
		{
			if (!filePath.HasValue() || !FileExists(filePath)) return false;
			// Matches on the title taken from filePath, not on a friendly name, and returns false
			// without querying when the local file is gone.
			var rows = Android.App.Application.Context.ContentResolver.Delete(Android.Provider.MediaStore.Downloads.ExternalContentUri, "title = ?", new[] { System.IO.Path.GetFileNameWithoutExtension(filePath) });
			return rows > 0;
		}

		public void FileSetPrivate(string filePath)
		{
			// Removes the public copy named after filePath's own file name.
			var pubPath = GetPublicPath(filePath);
			if (FileExists(pubPath)) FileDelete(pubPath);
		}

		public File CopyToPublicDir(string filePath, string publicDirPath)
		{
			// Works like FileSetWorldReadable but copies into a folder the caller chooses and
			// returns the copy's handle, or null when the source is missing.
			var pubPath = System.IO.Path.Combine(publicDirPath, System.IO.Path.GetFileName(filePath));
			if (FileExists(pubPath)) System.IO.File.Delete(pubPath);
			if (!FileExists(filePath)) return null;
			var jf = new File(filePath);
			jf.SetReadable(true, false);
			FileCopy(filePath, pubPath);
			jf = new File(pubPath);
			jf.SetReadable(true, false);
			return jf;
		}

		public override void FileCopy(string fromFilePath, string toFilePath)
		{
			try
			{
				// Overwrites the target. If copying fails for any reason, it falls back to reading
				// the whole source into memory and writing it out.
				System.IO.File.Copy(fromFilePath, toFilePath, true);
			}
			catch (System.Exception)
			{
				var bytes = System.IO.File.ReadAllBytes(fromFilePath);
				System.IO.File.WriteAllBytes(toFilePath, bytes);
			}
		}
	}
}
