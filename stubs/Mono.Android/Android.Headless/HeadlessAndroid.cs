// Stand-in for the phone itself: the settings and hooks through which a device program (or a test) runs the app headless.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Headless
{
	public static class HeadlessAndroid
	{
		/// <summary>The app data folder: FilesDir, shared preferences and external storage live under it.</summary>
		public static string DataFolder { get; set; } = Path.Combine (Path.GetTempPath (), "synotec-device");
		public static string PackageName { get; set; } = "com.synotec.edata";
		public static string VersionName { get; set; } = "1.0";
		public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
		public static string Manufacturer { get; set; } = "Headless";
		public static string Model { get; set; } = "Stand-in";
		/// <summary>Settings.Secure.AndroidId: made on the phone's first start (Launch) and kept in its data folder.</summary>
		public static string DeviceId { get; set; } = "0123456789abcdef";
		public static int DisplayWidth { get; set; } = 1080;
		public static int DisplayHeight { get; set; } = 1920;
		public static float Density { get; set; } = 2f;
		public static bool GrantPermissions { get; set; } = true;
		public static bool Online { get; set; } = true;
		public static bool GpsEnabled { get; set; } = true;
		public static bool NfcAvailable { get; set; } = true;
		/// <summary>FirebaseInstanceId.Instance.Token: issued on the phone's first start (Launch) and kept in its data folder.</summary>
		public static string FirebaseToken { get; set; }
		/// <summary>After the home key, until an activity of the app starts again.</summary>
		public static bool InBackground { get; internal set; }
		/// <summary>The places the geocoding service knows (lock it to change it).</summary>
		public static readonly List<Android.Locations.Address> Places = new List<Android.Locations.Address> ();

		internal static readonly List<Dialog> OpenDialogs = new List<Dialog> ();
		internal static readonly List<ExternalRequest> PendingRequests = new List<ExternalRequest> ();
		internal static readonly List<Intent> ExternalLaunchList = new List<Intent> ();
		/// <summary>Other apps started without a result (a viewer, the browser), on top of the app until the back key closes them.</summary>
		internal static readonly List<Intent> AppsOnTop = new List<Intent> ();
		internal static readonly List<Intent> Broadcasts = new List<Intent> ();
		internal static readonly List<string> ToastList = new List<string> ();
		internal static readonly List<string> PrintJobs = new List<string> ();
		internal static readonly List<string> LogLines = new List<string> ();
		internal static readonly ConcurrentDictionary<int, Notification> Notifications = new ConcurrentDictionary<int, Notification> ();
		internal static List<Intent> ExternalLaunches => ExternalLaunchList;

		internal static void Record<T> (List<T> list, T item)
		{
			lock (list)
				list.Add (item);
		}

		internal static void Remove<T> (List<T> list, T item)
		{
			lock (list)
				list.Remove (item);
		}

		static T [] Snapshot<T> (List<T> list)
		{
			lock (list)
				return list.ToArray ();
		}

		/// <summary>Starts the activity marked MainLauncher in the assembly with MAIN/LAUNCHER, on the live task if there is one, as the launcher icon does.
		/// The phone's first start (a new data folder) makes its Android id and Firebase token, kept there; the app's OnTokenRefresh then runs once.</summary>
		public static void Launch (Assembly app, IDictionary<string, string> extras = null)
		{
			DeviceId = Kept ("android_id", 8, out _);
			FirebaseToken = Kept ("firebase_token", 32, out var issued);
			var type = app.GetTypes ().First (t => t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true);
			var intent = new Intent (Intent.ActionMain).AddCategory (Intent.CategoryLauncher);
			foreach (var kv in extras ?? new Dictionary<string, string> ())
				intent.PutExtra (kv.Key, kv.Value);
			StartActivity (type, intent);
			if (issued)
				Looper.MainLooper.Post (() => Firebase.Iid.FirebaseInstanceIdService.Refresh (app), 0);
		}

		/// <summary>The value kept in the data folder's file: random bytes in hex, made when the file is not there yet.</summary>
		static string Kept (string file, int bytes, out bool made)
		{
			var path = Path.Combine (DataFolder, file);
			made = !File.Exists (path);
			if (made) {
				Directory.CreateDirectory (DataFolder);
				File.WriteAllText (path, Convert.ToHexString (RandomNumberGenerator.GetBytes (bytes)).ToLowerInvariant ());
			}
			return File.ReadAllText (path);
		}

		/// <summary>The home key: the top activity pauses and stops; the app stays in the background until one of its activities starts (the launcher icon, a link, a tag, a notification).</summary>
		public static void Home () => Run (() => {
			InBackground = true;
			if (ActivityRuntime.Top is Activity a)
				ActivityRuntime.Hide (a);
		});

		/// <summary>Starts an activity by type, as another app's intent would.</summary>
		public static void StartActivity (Type activity, Intent intent = null)
		{
			intent ??= new Intent ();
			Looper.MainLooper.Post (() => ActivityRuntime.Launch (activity, intent, null, -1), 0);
		}

		/// <summary>Waits until the UI thread has nothing to run now or within horizonMs (and until alsoIdle, e.g. the app's workers, says so).</summary>
		public static void WaitForIdle (int timeoutMs = 30000, int horizonMs = 500, Func<bool> alsoIdle = null)
		{
			var end = DateTime.UtcNow.AddMilliseconds (timeoutMs);
			do {
				var left = end - DateTime.UtcNow;
				if (left <= TimeSpan.Zero || !Looper.MainLooper.WaitForIdle (left, TimeSpan.FromMilliseconds (horizonMs)))
					throw new TimeoutException ("The UI thread did not become idle");
				if (alsoIdle == null || alsoIdle ())
					return;
				System.Threading.Thread.Sleep (20);
			} while (true);
		}

		/// <summary>Runs the function on the UI thread and returns its result.</summary>
		public static T Run<T> (Func<T> func)
		{
			if (Looper.MainLooper.IsCurrentThread)
				return func ();
			var done = new System.Threading.Tasks.TaskCompletionSource<T> ();
			Looper.MainLooper.Post (() => {
				try {
					done.SetResult (func ());
				} catch (Exception e) {
					done.SetException (e);
				}
			}, 0);
			return done.Task.GetAwaiter ().GetResult ();
		}

		public static void Run (Action action) => Run (() => { action (); return true; });

		/// <summary>The activity on top of the back stack.</summary>
		public static Activity CurrentActivity => Run (() => ActivityRuntime.Top);
		public static IReadOnlyList<Activity> Activities => Run (() => ActivityRuntime.Stack.ToArray ());
		public static IReadOnlyList<Dialog> Dialogs => Snapshot (OpenDialogs);
		public static IReadOnlyList<string> Toasts => Snapshot (ToastList);
		public static IReadOnlyList<Intent> ExternalApps => Snapshot (ExternalLaunchList);
		public static IReadOnlyList<ExternalRequest> ExternalRequests => Snapshot (PendingRequests);
		public static IReadOnlyList<Intent> OtherAppsOnTop => Snapshot (AppsOnTop);
		public static IReadOnlyList<Intent> SentBroadcasts => Snapshot (Broadcasts);
		public static IReadOnlyList<string> Printed => Snapshot (PrintJobs);
		public static IReadOnlyList<string> Logcat => Snapshot (LogLines);
		public static IReadOnlyDictionary<int, Notification> PostedNotifications => new Dictionary<int, Notification> (Notifications);

		/// <summary>The hardware back key: a pending external request is cancelled (as backing out of the other app), else
		/// another app on top closes (the app comes back once none is left), else
		/// the open dialog is cancelled if it may be, else the top activity's OnBackPressed runs.</summary>
		public static void Back ()
		{
			if (InBackground)
				return;
			var request = ExternalRequests.LastOrDefault ();
			if (request != null) {
				request.Complete (Result.Canceled, null);
				return;
			}
			var app = Snapshot (AppsOnTop).LastOrDefault ();
			if (app != null) {
				Remove (AppsOnTop, app);
				Run (() => {
					if (AppsOnTop.Count == 0 && ActivityRuntime.Top is Activity a && !a.Resumed && !a.Finishing)
						ActivityRuntime.Show (a);
				});
				return;
			}
			Run (() => {
				var d = Dialogs.LastOrDefault ();
				if (d != null) {
					if (d.Cancelable)
						d.Cancel ();
				} else
					ActivityRuntime.Top?.OnBackPressed ();
			});
		}

		/// <summary>Delivers an intent (an app link, an NFC tag discovered) to the top activity's OnNewIntent.</summary>
		public static void DeliverIntent (Intent intent) => Run (() => ActivityRuntime.Top?.PerformNewIntent (intent));

		public static string NotificationTitle (Notification n) => n.Title;
		public static string NotificationText (Notification n) => n.Text;

		/// <summary>A tap on a posted notification: the system sends its content intent.</summary>
		public static void TapNotification (Notification n) => Run (() => n.ContentIntent?.Send ());
		public static string DialogTitle (Dialog d) => d.Title;
		public static string DialogMessage (Dialog d) => d.Message;
		public static View DialogView (Dialog d) => d.View;
		public static IReadOnlyList<string> DialogItems (Dialog d) => d.Items ?? new string [0];
		public static IReadOnlyDictionary<DialogButtonType, string> DialogButtons (Dialog d) => d.Buttons.ToDictionary (b => (DialogButtonType) b.Key, b => b.Value.text);

		/// <summary>Presses a dialog button: its handler runs, then the dialog closes.</summary>
		public static void PressButton (Dialog d, DialogButtonType which)
		{
			Run (() => {
				var b = d.Buttons [(int) which];
				b.handler?.Invoke (d, new DialogClickEventArgs ((int) which));
				d.Dismiss ();
			});
		}

		/// <summary>Sets the date shown by a date picker dialog (then press its positive button).</summary>
		public static void SetDate (Dialog d, DateTime date) => Run (() => ((DatePickerDialog) d).Picker.UpdateDate (date.Year, date.Month - 1, date.Day));

		/// <summary>Sets the time shown by a time picker dialog (then press its positive button).</summary>
		public static void SetTime (Dialog d, int hour, int minute) => Run (() => {
			var picker = ((TimePickerDialog) d).Picker;
			picker.Hour = hour;
			picker.Minute = minute;
		});

		/// <summary>Toggles an item of a multi-choice dialog.</summary>
		public static void PickItem (Dialog d, int index)
		{
			Run (() => {
				d.CheckedItems [index] = !d.CheckedItems [index];
				d.MultiChoice?.Invoke (d, new DialogMultiChoiceClickEventArgs (index, d.CheckedItems [index]));
			});
		}

		/// <summary>Taps a view: PerformClick on the UI thread.</summary>
		public static void Tap (View view) => Run (() => view.PerformClick ());

		/// <summary>Taps a row of a list or spinner.</summary>
		public static void TapRow (AdapterView list, int position) => Run (() => list.PerformItemClick (position));

		/// <summary>Types into a text field as a user does: focus, delete the old text, then each character through the input filters, one key press at a time (beforeKey paces them).</summary>
		public static void Type (TextView view, string text, Action beforeKey = null)
		{
			Run (() => {
				view.RequestFocus ();
				view.Type ("");
			});
			foreach (var c in text) {
				beforeKey?.Invoke ();
				Run (() => view.TypeKey (c));
			}
		}

		/// <summary>Presses a hardware key (Enter, Back) on a view: its key listener, KeyPress, then OnKeyDown.</summary>
		public static bool PressKey (View view, Keycode key) => Run (() => view.DispatchKey (new KeyEvent (KeyEventActions.Down, key)));

		/// <summary>A touch at screen coordinates, delivered through the top activity's DispatchTouchEvent.</summary>
		public static bool Touch (MotionEventActions action, float x, float y) => Run (() => ActivityRuntime.Top.DispatchTouchEvent (MotionEvent.Obtain (0, 0, action, x, y, 0)));

		/// <summary>A touch on the view at its own coordinates; a finger coming down finds it laid out and drawn.</summary>
		public static bool Touch (View view, MotionEventActions action, float x, float y) => Run (() => {
			if (action == MotionEventActions.Down)
				view.Draw ();
			return view.DispatchTouch (MotionEvent.Obtain (0, 0, action, x, y, 0), 0, 0);
		});

		/// <summary>Presses the IME action key (Next, Done) of a text field.</summary>
		public static void EditorAction (TextView view, Android.Views.InputMethods.ImeAction action) => Run (() => view.RaiseEditorAction (action));

		/// <summary>A GPS fix for every location listener the app registered.</summary>
		public static void RaiseLocation (double latitude, double longitude, float accuracy = 5, double altitude = 0)
		{
			var location = new Android.Locations.Location ("fused") { Latitude = latitude, Longitude = longitude, Accuracy = accuracy, Altitude = altitude };
			Run (() => Android.Gms.Location.LocationServices.RaiseLocation (location));
		}

		internal static Android.Gms.Maps.GoogleMap LastMap;
		internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<View, Android.Gms.Maps.GoogleMap> MapViews = new System.Runtime.CompilerServices.ConditionalWeakTable<View, Android.Gms.Maps.GoogleMap> ();

		/// <summary>The map shown in the view (the one its map fragment was added to), or null.</summary>
		public static Android.Gms.Maps.GoogleMap MapIn (View view) => MapViews.TryGetValue (view, out var map) ? map : null;

		/// <summary>The markers on the map, in the order they were added.</summary>
		public static IReadOnlyList<Android.Gms.Maps.Model.Marker> Markers (Android.Gms.Maps.GoogleMap map) => Run (() => map.Markers.ToArray ());

		/// <summary>The text on a marker's icon (a cluster's count), or null.</summary>
		public static string MarkerText (Android.Gms.Maps.Model.Marker marker) => marker.Icon?.Bitmap?.Text;

		/// <summary>The view of a marker's open info window, or null.</summary>
		public static View InfoWindow (Android.Gms.Maps.Model.Marker marker) => marker.InfoWindow;

		/// <summary>A tap (or long press) on the last map shown, at a point.</summary>
		public static void TapMap (double latitude, double longitude, bool longPress = false) => Run (() => LastMap.Tap (new Android.Gms.Maps.Model.LatLng (latitude, longitude), longPress));

		/// <summary>The markers on the last map shown.</summary>
		public static IReadOnlyList<Android.Gms.Maps.Model.Marker> MapMarkers => Run (() => LastMap?.Markers.ToArray () ?? new Android.Gms.Maps.Model.Marker [0]);

		/// <summary>A tap on a marker of the last map shown.</summary>
		public static void TapMarker (Android.Gms.Maps.Model.Marker marker) => Run (() => (marker.Map ?? LastMap).TapMarker (marker));

		/// <summary>A tap on the open info window of a marker of the last map shown.</summary>
		public static void TapInfoWindow (Android.Gms.Maps.Model.Marker marker) => Run (() => (marker.Map ?? LastMap).TapInfoWindow (marker));

		/// <summary>A preview frame for every previewing camera: frame(width, height) gives the NV21 bytes (the luminance plane first) at the camera's preview size.</summary>
		public static void RaiseCameraFrame (Func<int, int, byte[]> frame) => Run (() => Android.Hardware.Camera.RaiseFrame (frame));

		/// <summary>Raises GlobalLayout on the top activity's window, as a layout pass does.</summary>
		public static void Layout () => Run (() => ActivityRuntime.Top?.Window.DecorView.ViewTreeObserver.RaiseGlobalLayout ());

		/// <summary>Picks an item of a spinner, as the user does in its drop-down.</summary>
		public static void Select (AbsSpinner spinner, int position) => Run (() => spinner.SetSelection (position));

		/// <summary>An NFC tag in the field: the tag intent goes to the activity that asked for NFC foreground dispatch. With none, as Android's
		/// tag dispatch, an NDEF_DISCOVERED intent with the first record's URI starts the app's activity whose manifest filter takes it (else nothing
		/// happens). Returns the tag to read what the app wrote.</summary>
		public static Android.Nfc.Tag RaiseNfcTag (byte[] id, params Android.Nfc.NdefRecord[] records)
		{
			var tag = new Android.Nfc.Tag (id, records.Length == 0 ? null : new Android.Nfc.NdefMessage (records));
			Run (() => {
				if (Android.Nfc.NfcAdapter.Dispatching is Activity a)
					a.PerformNewIntent (new Intent (Android.Nfc.NfcAdapter.ActionTagDiscovered).PutExtra (Android.Nfc.NfcAdapter.ExtraTag, tag));
				else if (records.FirstOrDefault ()?.ToUri () is Android.Net.Uri uri) {
					var intent = new Intent (Android.Nfc.NfcAdapter.ActionNdefDiscovered, uri).PutExtra (Android.Nfc.NfcAdapter.ExtraTag, tag);
					if (Android.Content.PM.PackageManager.ResolveActivity (intent) is Type activity)
						ActivityRuntime.Launch (activity, intent, null, -1);
				}
			});
			return tag;
		}

		/// <summary>The records an NFC tag holds now.</summary>
		public static IReadOnlyList<Android.Nfc.NdefRecord> NfcRecords (Android.Nfc.Tag tag) => tag.Message?.GetRecords () ?? new Android.Nfc.NdefRecord [0];

		/// <summary>The JPEG the camera delivers when the app takes a picture (a black frame when unset).</summary>
		public static byte[] CameraPicture { get; set; }

		/// <summary>A push message for the app's FirebaseMessagingService.</summary>
		public static void RaisePushMessage (IDictionary<string, string> data) => Run (() => Firebase.Messaging.FirebaseMessagingService.Deliver (new Firebase.Messaging.RemoteMessage (data)));

		/// <summary>Forgets the activities, dialogs and logs of a previous run.</summary>
		public static void Reset ()
		{
			Run (() => {
				ActivityRuntime.Stack.Clear ();
				Services.Reset ();
			});
			lock (OpenDialogs) OpenDialogs.Clear ();
			lock (PendingRequests) PendingRequests.Clear ();
			lock (ExternalLaunchList) ExternalLaunchList.Clear ();
			lock (AppsOnTop) AppsOnTop.Clear ();
			lock (Broadcasts) Broadcasts.Clear ();
			lock (ToastList) ToastList.Clear ();
			lock (PrintJobs) PrintJobs.Clear ();
			lock (LogLines) LogLines.Clear ();
			lock (Places) Places.Clear ();
			Notifications.Clear ();
			InBackground = false;
			LastMap = null;
			Android.Nfc.NfcAdapter.Dispatching = null;
			Android.Gms.Location.LocationServices.Reset ();
		}
	}
}
