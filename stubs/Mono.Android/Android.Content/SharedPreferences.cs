// Stand-in for Android (Mono.Android): shared preferences, kept as JSON files under shared_prefs in the app data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Headless;

namespace Android.Content
{
	public interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		IDictionary<string, object> All { get; }
		bool Contains (string key);
		ISharedPreferencesEditor Edit ();
		bool GetBoolean (string key, bool defValue);
		float GetFloat (string key, float defValue);
		int GetInt (string key, int defValue);
		long GetLong (string key, long defValue);
		string GetString (string key, string defValue);
	}

	public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
	{
		void Apply ();
		ISharedPreferencesEditor Clear ();
		bool Commit ();
		ISharedPreferencesEditor PutBoolean (string key, bool value);
		ISharedPreferencesEditor PutFloat (string key, float value);
		ISharedPreferencesEditor PutInt (string key, int value);
		ISharedPreferencesEditor PutLong (string key, long value);
		ISharedPreferencesEditor PutString (string key, string value);
		ISharedPreferencesEditor Remove (string key);
	}

	sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> _open = new Dictionary<string, SharedPreferences> ();
		readonly string _file;
		readonly Dictionary<string, JsonElement> _values;

		SharedPreferences (string file)
		{
			_file = file;
			_values = File.Exists (file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>> (File.ReadAllText (file)) : new Dictionary<string, JsonElement> ();
		}

		internal static SharedPreferences Get (string name)
		{
			var file = Path.Combine (HeadlessAndroid.DataFolder, "shared_prefs", name + ".json");
			lock (_open) {
				if (!_open.TryGetValue (file, out var p))
					_open [file] = p = new SharedPreferences (file);
				return p;
			}
		}

		public IDictionary<string, object> All {
			get {
				lock (_values)
					return _values.ToDictionary (kv => kv.Key, kv => kv.Value.ValueKind switch {
						JsonValueKind.String => kv.Value.GetString (), JsonValueKind.True => true, JsonValueKind.False => false,
						_ => kv.Value.TryGetInt64 (out var l) ? (object) l : kv.Value.GetDouble (),
					});
			}
		}

		public bool Contains (string key)
		{
			lock (_values)
				return _values.ContainsKey (key);
		}

		public ISharedPreferencesEditor Edit () => new Editor (this);

		T Get<T> (string key, T defValue, Func<JsonElement, T> read)
		{
			lock (_values)
				return _values.TryGetValue (key, out var v) ? read (v) : defValue;
		}

		public bool GetBoolean (string key, bool defValue) => Get (key, defValue, v => v.GetBoolean ());
		public float GetFloat (string key, float defValue) => Get (key, defValue, v => v.GetSingle ());
		public int GetInt (string key, int defValue) => Get (key, defValue, v => v.GetInt32 ());
		public long GetLong (string key, long defValue) => Get (key, defValue, v => v.GetInt64 ());
		public string GetString (string key, string defValue) => Get (key, defValue, v => v.GetString ());

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences _prefs;
			readonly Dictionary<string, JsonElement?> _changes = new Dictionary<string, JsonElement?> ();
			bool _clear;

			internal Editor (SharedPreferences prefs)
			{
				_prefs = prefs;
			}

			ISharedPreferencesEditor Put (string key, object value)
			{
				_changes [key] = value == null ? null : JsonSerializer.SerializeToElement (value);
				return this;
			}

			/// <summary>
			/// Unlike Android, where Apply updates memory at once and writes the file in the
			/// background, this stub writes the file synchronously through Commit.
			/// </summary>
			public void Apply () => Commit ();

			public ISharedPreferencesEditor Clear ()
			{
				_clear = true;
				return this;
			}

			/// <summary>Applies the changes and writes the file.</summary>
			public bool Commit ()
			{
				lock (_prefs._values) {
					if (_clear)
						_prefs._values.Clear ();
					foreach (var c in _changes)
						if (c.Value == null)
							_prefs._values.Remove (c.Key);
						else
							_prefs._values [c.Key] = c.Value.Value;
					Directory.CreateDirectory (Path.GetDirectoryName (_prefs._file));
					File.WriteAllText (_prefs._file, JsonSerializer.Serialize (_prefs._values));
				}
				_changes.Clear ();
				_clear = false;
				// Always true here. A failed write throws from File.WriteAllText instead of
				// returning false as Android's Commit does.
				return true;
			}

			public ISharedPreferencesEditor PutBoolean (string key, bool value) => Put (key, value);
			public ISharedPreferencesEditor PutFloat (string key, float value) => Put (key, value);
			public ISharedPreferencesEditor PutInt (string key, int value) => Put (key, value);
			public ISharedPreferencesEditor PutLong (string key, long value) => Put (key, value);
			public ISharedPreferencesEditor PutString (string key, string value) => Put (key, value);
			public ISharedPreferencesEditor Remove (string key) => Put (key, null);
		}
	}
}
