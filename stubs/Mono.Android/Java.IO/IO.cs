// Stand-in for Android (Mono.Android): the Java.IO surface the app calls, over System.IO.
using System;
using System.IO;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		readonly string _path;

		public File (Java.IO.File? parent, string child) : this (parent == null ? child : System.IO.Path.Combine (parent._path, child)) { }

		public File (string pathname)
		{
			_path = pathname;
		}

		public virtual string AbsolutePath => System.IO.Path.GetFullPath (_path);
		public virtual string Path => _path;
		public virtual bool Exists () => System.IO.File.Exists (_path) || Directory.Exists (_path);

		public virtual bool Mkdirs ()
		{
			if (Exists ())
				return false;
			Directory.CreateDirectory (_path);
			return true;
		}

		/// <summary>Files here are readable by the one user the device has.</summary>
		public virtual bool SetReadable (bool readable, bool ownerOnly) => Exists ();

		/// <summary>
		/// Both paths are resolved to absolute form before comparing here, while java.io.File
		/// compares the pathnames as given.
		/// </summary>
		public override bool Equals (Java.Lang.Object? obj) => obj is File f && f.AbsolutePath == AbsolutePath;
		public override int GetHashCode () => AbsolutePath.GetHashCode ();
		public override string ToString () => _path;
	}

	public class FileNotFoundException : Java.IO.IOException
	{
		public FileNotFoundException (string message) : base (message) { }
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException (string message) : base (message) { }
	}
}
