// Stand-in for Android (Mono.Android): the Android.Database surface the app calls, running headless.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Database
{
	public interface ICursor : Android.Runtime.IJavaObject
	{
		int Count { get; }
		bool MoveToFirst ();
		bool MoveToNext ();
		int GetColumnIndex (string columnName);
		long GetLong (int columnIndex);
		string GetString (int columnIndex);
		void Close ();
	}

	/// <summary>Rows of a content query, with the projected columns.</summary>
	sealed class Cursor : Java.Lang.Object, ICursor
	{
		readonly string[] _columns;
		readonly List<Android.Content.ContentValues> _rows;
		int _position = -1;

		internal Cursor (string[] columns, List<Android.Content.ContentValues> rows)
		{
			_columns = columns ?? new [] { "_id", "_display_name", "title", "mime_type", "_size" };
			_rows = rows;
		}

		public int Count => _rows.Count;
		public bool MoveToFirst () => (_position = 0) < _rows.Count;
		public bool MoveToNext () => ++_position < _rows.Count;
		public int GetColumnIndex (string columnName) => Array.IndexOf (_columns, columnName);
		public string GetString (int columnIndex) => _rows [_position].Get (_columns [columnIndex]);
		public long GetLong (int columnIndex) => long.TryParse (GetString (columnIndex), out var v) ? v : 0;
		/// <summary>
		/// Close does nothing here and rows can still be read afterwards, unlike Android, where a
		/// closed cursor is invalid.
		/// </summary>
		public void Close () { }
	}
}
