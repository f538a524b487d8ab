// Stand-in for Android (Mono.Android): the Android.Content surface the app calls, running headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Headless;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1,
		LaunchedFromHistory = 1048576,
		NewDocument = 524288,
		NewTask = 268435456,
		NoHistory = 1073741824,
		SingleTop = 536870912,
		ClearTask = 32768,
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		/// <summary>
		/// The context is ignored and only the class is kept, whereas Android's ComponentName also
		/// records the package name taken from the context.
		/// </summary>
		public ComponentName (Android.Content.Context pkg, Java.Lang.Class cls)
		{
			Type = cls.Type;
		}

		internal Type Type { get; }
	}

	public class ContentProvider : Java.Lang.Object
	{
	}

	/// <summary>The media store: rows kept in memory by table, their files under "external" in the app data folder.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		readonly List<(string table, long id, ContentValues values)> _rows = new List<(string, long, ContentValues)> ();
		long _next;

		internal ContentResolver () { }

		/// <summary>
		/// Only a null selection or one of the form "column = ?", matched against the first
		/// argument, is understood here. Any other selection matches no row, whereas Android's
		/// media store evaluates it as SQL.
		/// </summary>
		IEnumerable<(string table, long id, ContentValues values)> Select (Android.Net.Uri url, string where, string[] args)
		{
			var u = url.ToString ();
			return _rows.Where (r => (r.table == u || r.table + "/" + r.id == u)
				&& (where == null || (where.EndsWith (" = ?") && r.values.Get (where.Substring (0, where.Length - 4)) == args [0]))).ToList ();
		}

		public int Delete (Android.Net.Uri url, string? where, string[]? selectionArgs)
		{
			lock (_rows) {
				var gone = Select (url, where, selectionArgs).ToList ();
				foreach (var r in gone) {
					File.Delete (PathOf (r));
					_rows.Remove (r);
				}
				return gone.Count;
			}
		}

		public Android.Net.Uri? Insert (Android.Net.Uri url, Android.Content.ContentValues? values)
		{
			lock (_rows) {
				var row = (url.ToString (), ++_next, values ?? new ContentValues ());
				row.Item3.Put ("_id", row.Item2.ToString ());
				_rows.Add (row);
				return Android.Net.Uri.Parse (row.Item1 + "/" + row.Item2);
			}
		}

		public Android.Database.ICursor? Query (Android.Net.Uri uri, string[]? projection, string? selection, string[]? selectionArgs, string? sortOrder)
		{
			lock (_rows) {
				var rows = Select (uri, selection, selectionArgs).Select (r => r.values);
				// Only the sort order "_id DESC" has an effect, reversing insertion order. Any
				// other order is ignored and rows come back as inserted, while Android passes the
				// order to the provider.
				if (sortOrder == "_id DESC")
					rows = rows.Reverse ();
				return new Android.Database.Cursor (projection, rows.ToList ());
			}
		}

		public System.IO.Stream? OpenInputStream (Android.Net.Uri uri)
		{
			if (uri.Scheme == "file")
				return File.OpenRead (uri.Path);
			lock (_rows)
				return File.OpenRead (PathOf (Select (uri, null, null).Single ()));
		}

		public System.IO.Stream? OpenOutputStream (Android.Net.Uri uri)
		{
			string path;
			lock (_rows)
				path = PathOf (Select (uri, null, null).Single ());
			Directory.CreateDirectory (Path.GetDirectoryName (path));
			return File.Create (path);
		}

		internal static string PathOf ((string table, long id, ContentValues values) row)
		{
			var folder = row.table.Contains ("/images") ? Android.OS.Environment.DirectoryPictures : Android.OS.Environment.DirectoryDownloads;
			return Path.Combine (HeadlessAndroid.DataFolder, "external", folder, row.values.Get ("_display_name") ?? row.values.Get ("title") ?? row.id.ToString ());
		}
	}

	public sealed class ContentValues : Java.Lang.Object
	{
		readonly Dictionary<string, string> _values = new Dictionary<string, string> ();

		public ContentValues () { }
		public void Put (string key, int value) => _values [key] = value.ToString ();
		public void Put (string? key, string? value) => _values [key] = value;
		internal string Get (string key) => _values.TryGetValue (key, out var v) ? v : null;
	}

	/// <summary>The uris another app hands back together (a multiple pick).</summary>
	public class ClipData : Java.Lang.Object
	{
		readonly List<Item> _items = new List<Item> ();

		/// <summary>
		/// The label and MIME types are dropped, while Android's ClipData keeps them in its
		/// description.
		/// </summary>
		public ClipData (string label, string[] mimeTypes, Item item)
		{
			_items.Add (item);
		}

		public static ClipData NewRawUri (string label, Android.Net.Uri uri) => new ClipData (label, new [] { "text/uri-list" }, new Item (uri));
		public int ItemCount => _items.Count;
		public void AddItem (Item item) => _items.Add (item);
		public Item GetItemAt (int index) => _items [index];

		public class Item : Java.Lang.Object
		{
			public Item (Android.Net.Uri uri)
			{
				Uri = uri;
			}

			public Android.Net.Uri Uri { get; }
		}
	}

	/// <summary>All contexts share the application's files folder, services and resources.</summary>
	public class Context : Java.Lang.Object
	{
		internal Context () { }
		protected Context (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public const string ActivityService = "activity";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string JobSchedulerService = "jobscheduler";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string PrintService = "print";
		public const string SensorService = "sensor";
		public const string WindowService = "window";
		public virtual Android.Content.ContentResolver? ContentResolver => Services.ContentResolver;
		public virtual Java.IO.File? FilesDir => new Java.IO.File (FilesPath);
		public virtual string? PackageName => HeadlessAndroid.PackageName;
		public virtual Android.Content.Res.Resources? Resources => Services.Resources;

		static string FilesPath {
			get {
				var dir = Path.Combine (HeadlessAndroid.DataFolder, "files");
				Directory.CreateDirectory (dir);
				return dir;
			}
		}

		public virtual Java.Lang.Object? GetSystemService (string name) => Services.Get (name);
		public virtual ISharedPreferences GetSharedPreferences (string name, FileCreationMode mode) => SharedPreferences.Get (name);

		/// <summary>
		/// Both arguments are ignored, unlike Android, which resolves the requested attributes from
		/// the set and the theme.
		/// </summary>
		public Android.Content.Res.TypedArray ObtainStyledAttributes (Android.Util.IAttributeSet? set, int[] attrs) => new Android.Content.Res.TypedArray ();

		public virtual System.IO.Stream? OpenFileInput (string? name)
		{
			var path = Path.Combine (FilesPath, name);
			if (!File.Exists (path))
				throw new Java.IO.FileNotFoundException (path + ": open failed: ENOENT (No such file or directory)");
			return File.OpenRead (path);
		}

		public virtual System.IO.Stream? OpenFileOutput (string? name, Android.Content.FileCreationMode mode) => File.Create (Path.Combine (FilesPath, name));

		public virtual void StartActivity (Android.Content.Intent? intent) => ActivityRuntime.Start (this, intent, -1);
		public void StartActivity (Type type) => StartActivity (new Intent (this, type));
		public virtual Android.Content.ComponentName? StartForegroundService (Android.Content.Intent? service) => Services.Start (service);
		public virtual Android.Content.ComponentName? StartService (Android.Content.Intent? service) => Services.Start (service);
	}

	public class ContextWrapper : Android.Content.Context
	{
		Context _base;

		internal ContextWrapper () { }
		protected ContextWrapper (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public virtual Android.Content.Context? ApplicationContext => Application.Context;
		internal Context BaseContext => _base;
		public virtual Android.Content.PM.PackageManager? PackageManager => Services.PackageManager;
		public override string? PackageName => base.PackageName;
		public override Android.Content.Res.Resources? Resources => base.Resources;
		protected virtual void AttachBaseContext (Android.Content.Context? @base) => _base = @base;
		internal void Attach (Context @base) => AttachBaseContext (@base);
		public override Java.Lang.Object? GetSystemService (string? name) => base.GetSystemService (name);
		public virtual void SendBroadcast (Android.Content.Intent? intent) => HeadlessAndroid.Record (HeadlessAndroid.Broadcasts, intent);
		public override void StartActivity (Android.Content.Intent? intent) => base.StartActivity (intent);
		public override Android.Content.ComponentName? StartService (Android.Content.Intent? service) => base.StartService (service);
	}

	public enum DialogButtonType
	{
		Negative = -2,
		Neutral = -3,
		Positive = -1,
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs (int which)
		{
			Which = which;
		}

		public int Which { get; }
	}

	public class DialogMultiChoiceClickEventArgs : EventArgs
	{
		public DialogMultiChoiceClickEventArgs (int which, bool isChecked)
		{
			Which = which;
			IsChecked = isChecked;
		}

		public int Which { get; }
		public bool IsChecked { get; }
	}

	public enum FileCreationMode
	{
		Private = 0,
	}

	public class Intent : Java.Lang.Object
	{
		readonly HashSet<string> _categories = new HashSet<string> ();

		public Intent () { }

		public Intent (Android.Content.Context packageContext, Type type)
		{
			Component = type;
		}

		public Intent (string? action)
		{
			Action = action;
		}

		public Intent (string? action, Android.Net.Uri? uri)
		{
			Action = action;
			Data = uri;
		}

		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
		public virtual string? Action { get; private set; }
		public virtual Android.Net.Uri? Data { get; private set; }
		public virtual Android.OS.Bundle? Extras { get; private set; }
		public virtual Android.Content.ActivityFlags Flags { get; private set; }
		public ClipData? ClipData { get; set; }
		/// <summary>The app class this intent names, if any.</summary>
		internal Type Component { get; private set; }
		public virtual string? Type { get; private set; }
		internal string ClassName { get; private set; }

		public virtual Android.Content.Intent AddCategory (string category)
		{
			_categories.Add (category);
			return this;
		}

		public virtual Android.Content.Intent AddFlags (Android.Content.ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public virtual bool HasCategory (string? category) => _categories.Contains (category);
		public virtual Android.OS.IParcelable? GetParcelableExtra (string? name) => Extras?.Get (name) as Android.OS.IParcelable;
		public virtual Android.Content.Intent PutExtra (string? name, Android.OS.IParcelable? value) => Put (name, value as Java.Lang.Object);
		public virtual Android.Content.Intent PutExtra (string? name, bool value) => Put (name, value ? Java.Lang.Boolean.True : Java.Lang.Boolean.False);
		public virtual Android.Content.Intent PutExtra (string? name, string? value) => Put (name, value);

		Intent Put (string name, Java.Lang.Object value)
		{
			(Extras ??= new Android.OS.Bundle ()).Put (name, value);
			return this;
		}

		public virtual Android.Content.Intent PutExtras (Android.OS.Bundle extras)
		{
			(Extras ??= new Android.OS.Bundle ()).PutAll (extras);
			return this;
		}

		public virtual Android.Content.Intent SetClassName (string packageName, string className)
		{
			ClassName = packageName + "/" + className;
			return this;
		}

		public virtual Android.Content.Intent SetData (Android.Net.Uri? data)
		{
			Data = data;
			Type = null;
			return this;
		}

		public virtual Android.Content.Intent SetDataAndType (Android.Net.Uri? data, string? type)
		{
			Data = data;
			Type = type;
			return this;
		}

		public virtual Android.Content.Intent SetType (string? type)
		{
			Type = type;
			Data = null;
			return this;
		}

		public override string ToString ()
		{
			return "Intent { " + string.Join (" ", new [] { Action == null ? null : "act=" + Action, _categories.Count == 0 ? null : "cat=[" + string.Join (",", _categories) + "]",
				Data == null ? null : "dat=" + Data, Type == null ? null : "typ=" + Type, ClassName == null ? null : "cmp=" + ClassName,
				Component == null ? null : "cmp=" + Component.FullName }.Where (s => s != null)) + " }";
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter (string? action)
		{
			Action = action;
		}

		internal string Action { get; }
	}
}
