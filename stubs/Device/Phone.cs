// The device program, standing in for the phone's launcher and input: starts the app on the Android stand-in, passes on taps, typing and outside answers, and shows the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Headless;
using Android.Provider;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace Synotec.Headless
{
	/// <summary>
	/// The phone: launches the app's MainLauncher activity, runs one command at a time, waits until the UI thread and
	/// the app's workers are idle, and returns the screen as text. Program.Main and the job tests drive it.
	/// </summary>
	public sealed class Phone
	{
		readonly Dictionary<int, string> _names = new Dictionary<int, string>();
		Assembly _app;
		Spinner _picker;
		int _toasts, _launches;
		DateTime _lastTap;

		/// <summary>How long one command may keep the app busy before the screen is shown anyway.</summary>
		public int TimeoutMs { get; set; } = 60000;

		/// <summary>
		/// Loads the app (null: the Synotec assembly next to the program), gives it its data folder and API URL as
		/// Xamarin's runtime and environment file would (HOME and the personal folder are the files folder), starts it and returns the first screen.
		/// </summary>
		public string Start(string appAssemblyPath, string dataDir, string apiUrl)
		{
			HeadlessAndroid.Reset();
			HeadlessAndroid.DataFolder = Path.GetFullPath(dataDir);
			var files = Path.Combine(HeadlessAndroid.DataFolder, "files");
			Directory.CreateDirectory(files);
			Environment.SetEnvironmentVariable("HOME", files);
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
			Environment.SetEnvironmentVariable("SYNOTEC_API_URL", apiUrl);
			var name = appAssemblyPath == null ? "Synotec" : Path.GetFileNameWithoutExtension(appAssemblyPath);
			_app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
				?? (appAssemblyPath == null ? Assembly.Load(name) : Assembly.LoadFrom(Path.GetFullPath(appAssemblyPath)));
			ReadNames();
			_picker = null;
			_toasts = _launches = 0;
			HeadlessAndroid.Launch(_app);
			return Settle() + Screen();
		}

		/// <summary>Runs one command line and returns the screen after it, or "error: ..." when the command cannot be done.</summary>
		public string Run(string command)
		{
			var (verb, rest) = Split(command.Trim());
			var picker = _picker;
			_picker = null;
			string error, crash = "";
			try
			{
				error = verb switch
				{
					"screen" => null,
					"tap" => Tap(rest),
					"type" => TypeInto(rest),
					"back" => Do(HeadlessAndroid.Back),
					"home" => Do(HeadlessAndroid.Home),
					"open" => Do(() => HeadlessAndroid.Launch(_app)),
					"swipe" => Swipe(rest),
					"draw" => Draw(rest),
					"zoom" => Zoom(rest),
					"hold" => Hold(rest),
					"pick" => Pick(rest, picker),
					"camera" => Answer(rest, MediaStore.ActionImageCapture, MediaStore.ActionVideoCapture, MediaStore.Audio.Media.RecordSoundAction),
					"gallery" or "file" => Answer(rest, Intent.ActionGetContent),
					"scan" => Scan(rest),
					"gps" => Gps(rest),
					"nfc" => Nfc(rest),
					"push" => Push(rest),
					"link" => Link(rest),
					"place" => Place(rest),
					_ => "unknown command " + Q(verb),
				};
			}
			catch (Exception e)
			{
				error = null;
				crash = Crash(e);
			}
			return error != null ? "error: " + error + "\n" : crash + Settle() + Screen();
		}

		static string Do(Action action)
		{
			action();
			return null;
		}

		static (string first, string rest) Split(string s)
		{
			if (s.StartsWith('"') && s.IndexOf('"', 1) is int end && end > 0)
				return (s.Substring(1, end - 1), s.Substring(end + 1).Trim());
			var space = s.IndexOf(' ');
			return space < 0 ? (s, "") : (s.Substring(0, space), s.Substring(space + 1).Trim());
		}

		static string Q(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

		static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

		static string Crash(Exception e)
		{
			Console.Error.WriteLine(e);
			return "crash: " + e.GetType().Name + ": " + e.Message + "\n";
		}

		#region Waiting

		/// <summary>Waits twice in a row for the UI thread and the app's workers, so work they hand each other is waited for too.</summary>
		string Settle()
		{
			var report = new StringBuilder();
			for (int round = 0, crashes = 0; round < 2; round++)
			{
				try
				{
					HeadlessAndroid.WaitForIdle(TimeoutMs, 500, AppIdle);
				}
				catch (TimeoutException)
				{
					return report + "busy: still working after " + TimeoutMs / 1000 + " s\n";
				}
				catch (Exception e)
				{
					report.Append(Crash(e));
					if (++crashes < 10)
						round = -1;
				}
				Thread.Sleep(50);
			}
			return report.ToString();
		}

		/// <summary>The app's workers: the transfer worker, the background upload and download, and each activity's presenter (busy while a call is out), its worker and its page's input worker.</summary>
		bool AppIdle()
		{
			// the uploader and downloader need the app's file system from their first use: they are asked once someone is signed in
			var workers = _app.GetType("Synotec.Mobile.AppConfig")?.GetProperty("User")?.GetValue(null) != null ? new[] { "TransferWorker", "FileUploader", "FileDownloader" } : new[] { "TransferWorker" };
			if (workers.Any(w => _app.GetType("Synotec.Mobile.Workers." + w)?.GetProperty("IsRunning")?.GetValue(null) is true))
				return false;
			// the user is in another app the app opened (a browser sign-in): a presenter waiting for its return is idle
			if (HeadlessAndroid.OtherAppsOnTop.Count > 0)
				return true;
			// a location capture someone waits on, still without a fix, waits for the GPS: the next command gives one
			if (GeoWaiting())
				return true;
			// an NFC read or write is armed: the busy widget waits for a tag to come near, which the next command brings
			if (TagWaiting())
				return true;
			// a presenter without its worker is disposed (a logout cleared the navigation stack under the activity): nothing it started answers any more
			return HeadlessAndroid.Activities.Select(a => Get(a, "IPresenter")).Where(p => Get(p, "BgWorker") != null)
				.All(p => Get(p, "IsBusy") is not true && Get(Get(p, "BgWorker"), "IsBusy") is not true && Get(Get(Get(p, "VPage"), "InputWorker"), "IsBusy") is not true);
		}

		bool GeoWaiting()
		{
			try
			{
				var geo = _app.GetType("Synotec.Mobile.AppConfig")?.GetProperty("Geo")?.GetValue(null);
				var callback = geo?.GetType().BaseType?.GetField("_capturedCallback", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(geo);
				return callback != null && Get(geo, "IsCapturing") is true && Get(geo, "LastPosition") == null;
			}
			catch (TargetInvocationException)
			{
				return false;
			}
		}

		bool TagWaiting()
		{
			var device = Get(_app.GetType("Synotec.Mobile.AppConfig")?.GetProperty("DeviceInfo")?.GetValue(null), "NFCManager");
			return device?.GetType().GetField("_timeout", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(device) != null;
		}

		static object Get(object o, string name)
		{
			try
			{
				return o?.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0)?.GetValue(o);
			}
			catch (TargetInvocationException)
			{
				return null;
			}
		}

		#endregion

		#region Screen

		/// <summary>
		/// View names as a developer sees them: the app's resource ids, and the names its code gives views, turned into
		/// ids by the app's own DroidUtils.GetIdFromString.
		/// </summary>
		void ReadNames()
		{
			_names.Clear();
			Type[] types;
			try
			{
				types = _app.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t != null).ToArray();
			}
			foreach (var f in types.Where(t => t.Name == "Id" && t.DeclaringType?.Name == "Resource").SelectMany(t => t.GetFields()).Where(f => f.FieldType == typeof(int)))
				_names.TryAdd((int)f.GetValue(null), f.Name);
			var id = _app.GetType("Synotec.Droid.Utils.DroidUtils")?.GetMethod("GetIdFromString", new[] { typeof(string) });
			if (id == null || string.IsNullOrEmpty(_app.Location))
				return;
			using var pe = new PEReader(File.OpenRead(_app.Location));
			var md = pe.GetMetadataReader();
			if (md.GetHeapSize(HeapIndex.UserString) <= 1)
				return;
			for (var h = MetadataTokens.UserStringHandle(1); !h.IsNil; h = md.GetNextHandle(h))
			{
				var s = md.GetUserString(h);
				if (Regex.IsMatch(s, @"^[A-Za-z_]\w*$"))
					_names.TryAdd((int)id.Invoke(null, new object[] { s }), s);
			}
		}

		/// <summary>A picker that fills a named frame goes by the frame's name.</summary>
		string NameOf(View v) => _names.TryGetValue(v.Id, out var n) ? n : v is Spinner && v.Parent is ViewGroup g && g.ChildCount == 1 ? NameOf(g) : null;

		/// <summary>The activity (or the home screen), its visible views, the open dialogs and picker, the other apps waiting or opened, the new toasts and the notifications showing.</summary>
		public string Screen() => HeadlessAndroid.Run(() =>
		{
			var s = new StringBuilder();
			var activity = HeadlessAndroid.InBackground ? null : HeadlessAndroid.CurrentActivity;
			s.AppendLine(HeadlessAndroid.InBackground ? "home screen: the app is in the background" : "activity " + (activity?.GetType().Name ?? "none"));
			if (activity != null)
				Describe(activity.Window.DecorView, s, "  ");
			foreach (var d in HeadlessAndroid.Dialogs)
			{
				s.Append("dialog ").Append(Q(HeadlessAndroid.DialogTitle(d)));
				if (HeadlessAndroid.DialogMessage(d) is string message)
					s.Append(' ').Append(Q(message));
				s.AppendLine();
				foreach (var item in HeadlessAndroid.DialogItems(d))
					s.AppendLine("  item " + Q(item));
				if (HeadlessAndroid.DialogView(d) is View view)
					Describe(view, s, "  ");
				foreach (var b in HeadlessAndroid.DialogButtons(d).OrderByDescending(b => b.Key))
					s.AppendLine("  button " + Q(b.Value));
			}
			if (_picker != null)
			{
				s.AppendLine("picker " + (NameOf(_picker) ?? ""));
				foreach (var item in Items(_picker))
					s.AppendLine("  item " + Q(item));
			}
			foreach (var r in HeadlessAndroid.ExternalRequests)
				s.AppendLine("waiting for an answer: " + r.Intent);
			var launches = HeadlessAndroid.ExternalApps;
			foreach (var i in launches.Skip(_launches))
				s.AppendLine("opened " + i);
			_launches = launches.Count;
			var toasts = HeadlessAndroid.Toasts;
			foreach (var t in toasts.Skip(_toasts))
				s.AppendLine("toast " + Q(t));
			_toasts = toasts.Count;
			foreach (var n in HeadlessAndroid.PostedNotifications.OrderBy(n => n.Key).Select(n => n.Value))
				s.AppendLine("notification " + Q(HeadlessAndroid.NotificationTitle(n)) + " " + Q(HeadlessAndroid.NotificationText(n)));
			return s.ToString();
		});

		void Describe(View v, StringBuilder s, string indent)
		{
			if (v.Visibility != ViewStates.Visible)
				return;
			if (Line(v) is string line)
				s.Append(indent).AppendLine(line);
			if (HeadlessAndroid.MapIn(v) is GoogleMap map)
				DescribeMap(map, s, indent + "  ");
			if (v is ListView list)
			{
				for (int i = 0; i < list.ChildCount; i++)
				{
					var row = new List<View>();
					Visible(list.GetChildAt(i), row);
					s.Append(indent).Append("  row ").Append(i).Append(": ").AppendLine(string.Join(" | ", row.Select(Line).Where(l => l != null)));
				}
			}
			else if (v is ViewGroup g && v is not AdapterView)
				for (int i = 0; i < g.ChildCount; i++)
					Describe(g.GetChildAt(i), s, indent);
		}

		/// <summary>The map's zoom and its markers, numbered for "tap marker n": each with its title, else the text on its icon (a cluster's count), and its open info window.</summary>
		void DescribeMap(GoogleMap map, StringBuilder s, string indent)
		{
			var markers = HeadlessAndroid.Markers(map);
			s.Append(indent).AppendLine(FormattableString.Invariant($"map, zoom {map.CameraPosition.Zoom:0.#}, {markers.Count} markers"));
			for (int i = 0; i < markers.Count; i++)
			{
				var m = markers[i];
				s.Append(indent).AppendLine(FormattableString.Invariant($"  marker {i + 1} {Q(m.Title ?? HeadlessAndroid.MarkerText(m))} at {m.Position.Latitude:0.#####} {m.Position.Longitude:0.#####}"));
				if (m.IsInfoWindowShown)
				{
					s.Append(indent).AppendLine("    popup");
					if (HeadlessAndroid.InfoWindow(m) is View window)
						Describe(window, s, indent + "      ");
				}
			}
		}

		string Line(View v)
		{
			var name = NameOf(v);
			var label = name != null ? "[" + name + "] " : v.Id != View.NoId ? "[#" + v.Id.ToString("x") + "] " : "";
			var state = v.Enabled ? "" : " (disabled)";
			switch (v)
			{
				case CompoundButton c:
					return label + "check [" + (c.Checked ? "x" : " ") + "] " + Q(c.Text) + state;
				case Button b:
					return label + "button " + Q(b.Text) + state;
				case EditText e:
					var text = (e.InputType & InputTypes.TextVariationPassword) != 0 ? new string('*', e.Text.Length) : e.Text;
					return label + "field " + Q(text) + (string.IsNullOrEmpty(e.Hint) ? "" : " hint " + Q(e.Hint)) + (e.HasFocus ? " (focused)" : "") + state;
				case TextView t:
					return name != null || !string.IsNullOrEmpty(t.Text) ? label + "label " + Q(t.Text) : null;
				case Spinner p:
					return label + "picker " + Q(Items(p).ElementAtOrDefault(p.SelectedItemPosition)) + state;
				case ListView l:
					return label + "list, " + l.ChildCount + " rows";
				case ImageView:
					return name != null ? label + "image" : null;
				case DatePicker d:
					return label + "date " + Q($"{d.Year:0000}-{d.Month + 1:00}-{d.DayOfMonth:00}") + state;
				case TimePicker t:
					return label + "time " + Q($"{t.Hour:00}:{t.Minute:00}") + state;
				case Android.Webkit.WebView w:
					return label + "web page " + Q(w.Url);
				default:
					return null;
			}
		}

		static List<string> Items(Spinner p)
		{
			var items = new List<string>();
			if (p.Adapter is BaseAdapter a)
				for (int i = 0; i < a.Count; i++)
					items.Add(FirstText(a.GetView(i, null, p)));
			return items;
		}

		static string FirstText(View v)
		{
			if (v is TextView t)
				return t.Text;
			if (v is ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++)
					if (FirstText(g.GetChildAt(i)) is string s)
						return s;
			return null;
		}

		static void Visible(View v, List<View> all)
		{
			if (v == null || v.Visibility != ViewStates.Visible)
				return;
			all.Add(v);
			if (v is ViewGroup g && v is not Spinner)
				for (int i = 0; i < g.ChildCount; i++)
					Visible(g.GetChildAt(i), all);
		}

		#endregion

		#region Input

		/// <summary>What a touch can reach: the top dialog while one is open, else the top activity.</summary>
		static View Root()
		{
			if (HeadlessAndroid.InBackground)
				return null;
			var d = HeadlessAndroid.Dialogs.LastOrDefault();
			return d != null ? HeadlessAndroid.DialogView(d) : HeadlessAndroid.CurrentActivity?.Window.DecorView;
		}

		/// <summary>The first visible view of the kind with that name, text, hint or (loosely) text; "what#n" is the n-th with that name, text or hint.</summary>
		View Find(string what, Func<View, bool> kind, bool loose) => HeadlessAndroid.Run(() =>
		{
			var all = new List<View>();
			Visible(Root(), all);
			var views = all.Where(kind).ToList();
			string Text(View v) => v is TextView t ? t.Text : v is Spinner p ? Items(p).ElementAtOrDefault(p.SelectedItemPosition) : null;
			bool Named(View v, string s) => Same(NameOf(v), s) || Same(Text(v), s) || v is TextView t && Same(t.Hint, s);
			if (Regex.Match(what, @"^(.+)#(\d+)$") is { Success: true } nth
				&& !views.Any(v => Named(v, what) || loose && Text(v)?.Contains(what.Trim(), StringComparison.OrdinalIgnoreCase) == true))
			{
				what = nth.Groups[1].Value;
				views = views.Where(v => Named(v, what)).Skip(int.Parse(nth.Groups[2].Value) - 1).Take(1).ToList();
			}
			return views.FirstOrDefault(v => Same(NameOf(v), what)) ?? views.FirstOrDefault(v => Same(Text(v), what))
				?? views.FirstOrDefault(v => v is TextView t && Same(t.Hint, what))
				?? (loose ? views.FirstOrDefault(v => Text(v)?.Contains(what.Trim(), StringComparison.OrdinalIgnoreCase) == true) : null);
		});

		/// <summary>A finger lifts and comes down again in no less than this; the app drops a second tap within half a second.</summary>
		const int TapGapMs = 600;

		string Tap(string what)
		{
			var gap = _lastTap.AddMilliseconds(TapGapMs) - DateTime.UtcNow;
			if (gap > TimeSpan.Zero)
				Thread.Sleep(gap);
			_lastTap = DateTime.UtcNow;
			if (what.StartsWith("notification ") && HeadlessAndroid.PostedNotifications.Values.FirstOrDefault(n => Same(HeadlessAndroid.NotificationTitle(n), what.Substring(13))) is Notification posted)
				return Do(() => HeadlessAndroid.TapNotification(posted));
			var d = HeadlessAndroid.Dialogs.LastOrDefault();
			if (d != null)
				foreach (var b in HeadlessAndroid.DialogButtons(d))
					if (Same(b.Value, what))
						return Do(() => HeadlessAndroid.PressButton(d, b.Key));
			if (d == null && TapMap(what) is string onMap)
				return onMap.Length == 0 ? null : onMap;
			var view = Find(what, v => true, true);
			if (view == null)
				return "nothing on screen is " + Q(what);
			HeadlessAndroid.Run(() => Press(view));
			return null;
		}

		/// <summary>The map on screen, or null.</summary>
		static GoogleMap ScreenMap() => HeadlessAndroid.Run(() =>
		{
			var all = new List<View>();
			Visible(Root(), all);
			return all.Select(HeadlessAndroid.MapIn).FirstOrDefault(m => m != null);
		});

		/// <summary>"marker n" taps the n-th marker, "popup" the open info window, "map lat lon" the map at that point; null when it is none of these, "" when done.</summary>
		static string TapMap(string what)
		{
			if (Regex.Match(what, @"^(marker (?<n>\d+)|popup|map (?<at>.+))$") is not { Success: true } m)
				return null;
			var map = ScreenMap();
			if (map == null)
				return null;
			if (m.Groups["at"].Success)
				return Hold(m.Groups["at"].Value, false) ?? "";
			var markers = HeadlessAndroid.Markers(map);
			if (m.Groups["n"].Success)
				return int.Parse(m.Groups["n"].Value) is int n && n >= 1 && n <= markers.Count ? Do(() => HeadlessAndroid.TapMarker(markers[n - 1])) ?? "" : "no marker " + m.Groups["n"].Value;
			var open = markers.FirstOrDefault(x => x.IsInfoWindowShown);
			return open == null ? "no popup is open" : Do(() => HeadlessAndroid.TapInfoWindow(open)) ?? "";
		}

		/// <summary>"map lat lon": a long press on the map at that point (or a tap).</summary>
		static string Hold(string rest, bool longPress = true)
		{
			var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 3 && parts[0] == "map")
				parts = parts[1..];
			if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
				|| !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
				return "hold map <latitude> <longitude>";
			if (ScreenMap() == null)
				return "no map on screen";
			return Do(() => HeadlessAndroid.TapMap(lat, lon, longPress));
		}

		/// <summary>The fingers zoom the map on screen to the level, around its centre or a point.</summary>
		static string Zoom(string rest)
		{
			var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? x : double.NaN).ToArray();
			if (parts.Length is not (1 or 3) || parts.Any(double.IsNaN))
				return "zoom <level> [<latitude> <longitude>]";
			var map = ScreenMap();
			if (map == null)
				return "no map on screen";
			return Do(() => HeadlessAndroid.Run(() => map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(parts.Length == 3 ? new LatLng(parts[1], parts[2]) : map.CameraPosition.Target, (float)parts[0]))));
		}

		/// <summary>A touch goes to the view, and on to its parents while none takes it, as on Android: a field takes focus, a list row is the list's item click, a spinner opens its choices.</summary>
		void Press(View v)
		{
			if (v is ViewGroup frame && frame.ChildCount == 1 && frame.GetChildAt(0) is Spinner filling)
				v = filling;
			for (; v != null; v = v.Parent as View)
			{
				if (!v.Enabled)
					return;
				if (v is EditText)
				{
					v.RequestFocus();
					return;
				}
				int dialogs = HeadlessAndroid.Dialogs.Count;
				if (v.PerformClick())
					return;
				if (v is Spinner p)
				{
					if (HeadlessAndroid.Dialogs.Count == dialogs)
						_picker = p;
					return;
				}
				if (v.Parent is AdapterView list && list.PerformItemClick(IndexOf(list, v)))
					return;
			}
		}

		static int IndexOf(ViewGroup g, View child)
		{
			for (int i = 0; i < g.ChildCount; i++)
				if (g.GetChildAt(i) == child)
					return i;
			return -1;
		}

		/// <summary>The longest leading words that name a field (by name or hint, quotes allowed) pick it; the rest is typed, each key once the app has taken the one before.</summary>
		string TypeInto(string rest)
		{
			var words = rest.Split(' ');
			for (int k = words.Length; k >= 1; k--)
				switch (Find(string.Join(" ", words.Take(k)).Trim('"'), v => v is EditText or DatePicker or TimePicker, false))
				{
					case EditText field:
						return Do(() => HeadlessAndroid.Type(field, string.Join(" ", words.Skip(k)), () => HeadlessAndroid.WaitForIdle(TimeoutMs, 0, AppIdle)));
					case DatePicker date:
						return DateTime.TryParse(words[k..].FirstOrDefault(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
							? Do(() => HeadlessAndroid.Run(() => date.UpdateDate(day.Year, day.Month - 1, day.Day))) : "a date picker takes yyyy-mm-dd";
					case TimePicker time:
						return TimeSpan.TryParse(words[k..].FirstOrDefault(), CultureInfo.InvariantCulture, out var at)
							? Do(() => HeadlessAndroid.Run(() => { time.Hour = at.Hours; time.Minute = at.Minutes; })) : "a time picker takes hh:mm";
				}
			return "no field " + Q(rest);
		}

		/// <summary>A finger draws a zigzag across the middle of the view with that name, as on a signature pad or sketch.</summary>
		string Draw(string what)
		{
			if (Find(what, v => true, false) is not View view)
				return "nothing on screen is " + Q(what);
			float w = view.Width, h = view.Height;
			HeadlessAndroid.Touch(view, MotionEventActions.Down, w / 4, h / 2);
			for (int i = 1; i <= 8; i++)
				HeadlessAndroid.Touch(view, MotionEventActions.Move, w / 4 + i * w / 16, h / 2 + (i % 2 == 0 ? -h : h) / 8);
			HeadlessAndroid.Touch(view, MotionEventActions.Up, w * 3 / 4, h / 2);
			return null;
		}

		/// <summary>A quick swipe across the middle of the screen: "left" moves the finger right to left, "right" the other way.</summary>
		static string Swipe(string direction)
		{
			if (direction != "left" && direction != "right")
				return "swipe left|right";
			if (HeadlessAndroid.Dialogs.Count > 0)
				return "a dialog is open";
			float w = HeadlessAndroid.DisplayWidth, y = HeadlessAndroid.DisplayHeight / 2f, from = direction == "left" ? w * 0.8f : w * 0.2f;
			HeadlessAndroid.Touch(MotionEventActions.Down, from, y);
			HeadlessAndroid.Touch(MotionEventActions.Up, w - from, y);
			return null;
		}

		string Pick(string item, Spinner picker)
		{
			var d = HeadlessAndroid.Dialogs.LastOrDefault();
			if (d != null)
			{
				if (d is DatePickerDialog && DateTime.TryParse(item, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
					return Do(() => HeadlessAndroid.SetDate(d, date));
				if (d is TimePickerDialog && TimeSpan.TryParse(item, CultureInfo.InvariantCulture, out var time))
					return Do(() => HeadlessAndroid.SetTime(d, time.Hours, time.Minutes));
				var items = HeadlessAndroid.DialogItems(d).ToList();
				var i = items.FindIndex(x => Same(x, item));
				if (i >= 0)
					return Do(() => HeadlessAndroid.PickItem(d, i));
				for (var r = Find(item, v => v is TextView, false); r?.Parent is View p; r = p)
					if (p is ListView l)
						return Do(() => HeadlessAndroid.TapRow(l, IndexOf(l, r)));
			}
			else if (picker != null && HeadlessAndroid.Run(() => Items(picker)).FindIndex(x => Same(x, item)) is int position && position >= 0)
				return Do(() => HeadlessAndroid.Select(picker, position));
			return d == null && picker == null ? "no dialog or picker is open" : "no item " + Q(item);
		}

		#endregion

		#region The outside world

		/// <summary>
		/// The other app the request went to answers with the file: a camera writes it to the output the app gave,
		/// a picker returns it as the result's data. With no request, the photo is what the app's own camera takes next.
		/// </summary>
		static string Answer(string file, params string[] actions)
		{
			var path = Path.GetFullPath(file);
			if (!File.Exists(path))
				return "no file " + path;
			var request = HeadlessAndroid.ExternalRequests.LastOrDefault(r => actions.Contains(r.Intent.Action));
			if (request == null && actions[0] == MediaStore.ActionImageCapture)
				return Do(() => HeadlessAndroid.CameraPicture = File.ReadAllBytes(path));
			if (request == null)
				return "no app is waiting for that";
			Intent data = null;
			if (request.Intent.Extras?.Get(MediaStore.ExtraOutput) is Android.Net.Uri output)
			{
				using var input = File.OpenRead(path);
				using var stream = Application.Context.ContentResolver.OpenOutputStream(output);
				input.CopyTo(stream);
			}
			else
				data = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path)));
			request.Complete(Result.Ok, data);
			return null;
		}

		/// <summary>The camera sees a QR code of the text: grey frames (NV21) at the preview size the app set.</summary>
		static string Scan(string text) => Do(() => HeadlessAndroid.RaiseCameraFrame((w, h) =>
		{
			var side = Math.Min(w, h) * 3 / 4;
			var code = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, side, side);
			var frame = new byte[w * h * 3 / 2];
			Array.Fill(frame, (byte)255, 0, w * h);
			Array.Fill(frame, (byte)128, w * h, w * h / 2);
			int left = (w - code.Width) / 2, top = (h - code.Height) / 2;
			for (int y = 0; y < code.Height; y++)
				for (int x = 0; x < code.Width; x++)
					if (code[x, y])
						frame[(top + y) * w + left + x] = 0;
			return frame;
		}));

		static string Gps(string rest)
		{
			var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
				|| !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
				return "gps <latitude> <longitude>";
			return Do(() => HeadlessAndroid.RaiseLocation(lat, lon));
		}

		/// <summary>A tag holding the text (a URI record when it is one) comes near the phone.</summary>
		static string Nfc(string text)
		{
			var record = text.Contains("://") ? Android.Nfc.NdefRecord.CreateUri(text) : Android.Nfc.NdefRecord.CreateTextRecord("en", text);
			return Do(() => HeadlessAndroid.RaiseNfcTag(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(text))[..7], record));
		}

		/// <summary>A link opened outside the app (a browser returning to it, a link tapped elsewhere): the system starts the activity its manifest names for edata: links with the VIEW intent.</summary>
		string Link(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out _))
				return "link <url>";
			return Do(() => HeadlessAndroid.StartActivity(_app.GetType("Synotec.Droid.Activities.AppLinksActivity"), new Intent(Intent.ActionView, Android.Net.Uri.Parse(url))));
		}

		/// <summary>A push message as the server sends it: one data value holding the JSON of the app's PushMessageDto; a last word with "://" is its URL.</summary>
		static string Push(string rest)
		{
			var (title, body) = Split(rest);
			var url = body.Split(' ').Last() is string last && last.Contains("://") ? last : null;
			if (url != null)
				body = body.Substring(0, body.Length - url.Length).TrimEnd();
			var json = System.Text.Json.JsonSerializer.Serialize(new { Title = title, Body = body, Url = url });
			return Do(() => HeadlessAndroid.RaisePushMessage(new Dictionary<string, string> { ["message"] = json }));
		}

		/// <summary>"lat lon address line": the geocoding service knows a place there. The line's first part is the house number and street, the next the town, the rest the region.</summary>
		static string Place(string rest)
		{
			var parts = rest.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 3 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
				|| !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
				return "place <latitude> <longitude> <address line>";
			var line = parts[2].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			var street = Regex.Match(line[0], @"^(\d\S*)\s+(.+)$");
			var place = new Android.Locations.Address
			{
				FeatureName = parts[2], SubThoroughfare = street.Success ? street.Groups[1].Value : null, Thoroughfare = street.Success ? street.Groups[2].Value : line[0],
				Locality = line.ElementAtOrDefault(1), AdminArea = line.Length > 2 ? string.Join(", ", line[2..]) : null, Latitude = lat, Longitude = lon,
			};
			lock (HeadlessAndroid.Places)
				HeadlessAndroid.Places.Add(place);
			return null;
		}

		#endregion
	}
}
