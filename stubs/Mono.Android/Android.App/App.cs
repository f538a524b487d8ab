// Stand-in for Android (Mono.Android): the Android.App surface the app calls, running headless.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.Headless;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public class Activity : Android.Views.ContextThemeWrapper
	{
		Window _window;
		FragmentManager _fragments;
		internal View Focus;
		internal bool Started, Resumed, Attached, Finishing, Destroyed;
		internal Activity ResultTo;
		internal int RequestCode = -1;

		protected Activity (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public Activity () { }
		public virtual Android.Views.View? CurrentFocus => Focus;
		public virtual Android.App.FragmentManager? FragmentManager => _fragments ??= new FragmentManager (this);
		public virtual Android.Content.Intent? Intent { get; set; }
		public virtual bool IsTaskRoot => ActivityRuntime.Stack.FirstOrDefault () == this;
		public bool IsFinishing => Finishing;
		public virtual Android.Views.LayoutInflater LayoutInflater => LayoutInflater.From (this);
		public virtual Android.Views.Window? Window => _window ??= new Window (this);
		public virtual Android.Views.IWindowManager? WindowManager => (IWindowManager) Services.Get (WindowService);

		/// <summary>Delivers the touch to the deepest view under (RawX, RawY) of the content tree.</summary>
		public virtual bool DispatchTouchEvent (Android.Views.MotionEvent? ev) => Window.DecorView.DispatchTouch (ev, 0, 0);

		public T? FindViewById<T> (int id) where T : Android.Views.View => (T) FindViewById (id);
		public virtual Android.Views.View? FindViewById (int id) => Window.DecorView.FindViewById (id);
		public virtual void Finish () => ActivityRuntime.Finish (this);
		protected virtual void OnActivityResult (int requestCode, Android.App.Result resultCode, Android.Content.Intent? data) { }
		public virtual void OnAttachedToWindow () { }
		public virtual void OnBackPressed () => Finish ();
		protected virtual void OnCreate (Android.OS.Bundle? savedInstanceState) { }
		protected virtual void OnDestroy () { }
		protected virtual void OnNewIntent (Android.Content.Intent? intent) { }
		protected virtual void OnPause () { }
		public virtual void OnRequestPermissionsResult (int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
		protected virtual void OnResume () { }
		protected virtual void OnStart () { }
		protected virtual void OnStop () { }

		/// <summary>
		/// Always passes a null bundle, so no saved state is restored; Android passes the saved
		/// Bundle when it recreates an activity.
		/// </summary>
		internal void PerformCreate () => OnCreate (null);
		internal void PerformStart () => OnStart ();
		internal void PerformResume () => OnResume ();
		internal void PerformPause () => OnPause ();
		internal void PerformStop () => OnStop ();
		internal void PerformDestroy () => OnDestroy ();
		internal void PerformNewIntent (Intent intent) => OnNewIntent (intent);
		internal void PerformActivityResult (int requestCode, Result resultCode, Intent data) => OnActivityResult (requestCode, resultCode, data);

		/// <summary>
		/// Answers from one device-wide switch, the same for every permission name; Android checks
		/// whether that particular permission was granted.
		/// </summary>
		public Android.Content.PM.Permission CheckSelfPermission (string permission) => HeadlessAndroid.GrantPermissions ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

		/// <summary>As the system's permission dialog does: this activity pauses, gets the answer (every permission granted
		/// unless the device program turned that off), then resumes.</summary>
		public void RequestPermissions (string[] permissions, int requestCode)
		{
			var results = permissions.Select (CheckSelfPermission).ToArray ();
			Looper.MainLooper.Post (() => {
				bool resumed = Resumed;
				if (resumed) {
					Resumed = false;
					PerformPause ();
				}
				OnRequestPermissionsResult (requestCode, permissions, results);
				if (resumed && !Finishing) {
					Resumed = true;
					PerformResume ();
				}
			}, 0);
		}

		public void RunOnUiThread (Action action) => Looper.MainLooper.RunOrPost (action);

		public virtual void SetContentView (int layoutResID) => SetContentView (LayoutInflater.Inflate (layoutResID, null));

		public virtual void SetContentView (Android.Views.View view)
		{
			var content = Window.Content;
			content.RemoveAllViews ();
			content.AddView (view);
		}

		public virtual void StartActivityForResult (Android.Content.Intent? intent, int requestCode) => ActivityRuntime.Start (this, intent, requestCode);
	}

	/// <summary>The task's back stack and the lifecycle calls, in Android's order, all on the UI thread.</summary>
	static class ActivityRuntime
	{
		internal static readonly List<Activity> Stack = new List<Activity> ();

		internal static Activity Top => Stack.LastOrDefault (a => !a.Finishing) ?? Stack.LastOrDefault ();

		internal static void Start (Context from, Intent intent, int requestCode)
		{
			if (intent.Component != null && typeof (Activity).IsAssignableFrom (intent.Component))
				Looper.MainLooper.Post (() => Launch (intent.Component, intent, requestCode >= 0 ? from as Activity : null, requestCode), 0);
			else if (requestCode >= 0) {
				var requester = (Activity) from;
				HeadlessAndroid.Record (HeadlessAndroid.PendingRequests, new ExternalRequest (requester, intent, requestCode));
				Looper.MainLooper.Post (() => Hide (requester), 0);
			}
			else {
				HeadlessAndroid.Record (HeadlessAndroid.ExternalLaunches, intent);
				HeadlessAndroid.Record (HeadlessAndroid.AppsOnTop, intent);
				Looper.MainLooper.Post (() => { if (Top != null) Hide (Top); }, 0);
			}
		}

		internal static Activity Launch (Type type, Intent intent, Activity resultTo, int requestCode)
		{
			if (intent.Flags.HasFlag (ActivityFlags.ClearTask))
				foreach (var old in Stack.ToArray ().Reverse ())
					Destroy (old);
			lock (HeadlessAndroid.AppsOnTop)
				HeadlessAndroid.AppsOnTop.Clear ();
			HeadlessAndroid.InBackground = false;
			var prev = Top;
			if (prev != null && prev.Resumed) {
				prev.Resumed = false;
				prev.PerformPause ();
			}
			// Always makes a new instance: only ClearTask and NoHistory are read from the flags
			// here, unlike Android, where launch modes and flags such as SingleTop can reuse an
			// existing activity and deliver OnNewIntent.
			var a = (Activity) Activator.CreateInstance (type);
			a.Intent = intent;
			a.ResultTo = resultTo;
			a.RequestCode = requestCode;
			a.Attach (Application.Context);
			Stack.Add (a);
			a.PerformCreate ();
			if (!a.Finishing)
				Show (a);
			if (prev != null && !prev.Destroyed && prev != Top) {
				if (prev.Started) {
					prev.Started = false;
					prev.PerformStop ();
				}
				if (prev.GetType ().GetCustomAttribute<ActivityAttribute> ()?.NoHistory == true || prev.Intent?.Flags.HasFlag (ActivityFlags.NoHistory) == true)
					Finish (prev);
			}
			return a;
		}

		/// <summary>An intent the system sends for the user (a notification's content intent): to the app's activity it names or whose manifest
		/// filter takes it, else to another app; an intent with no action reaches nothing.</summary>
		internal static void Send (Intent intent)
		{
			if ((intent.Component ?? Android.Content.PM.PackageManager.ResolveActivity (intent)) is Type activity)
				Launch (activity, intent, null, -1);
			else if (intent.Action != null)
				Start (Application.Context, intent, -1);
		}

		/// <summary>Another app covers the activity: it pauses and stops.</summary>
		internal static void Hide (Activity a)
		{
			if (a.Resumed) {
				a.Resumed = false;
				a.PerformPause ();
			}
			if (a.Started) {
				a.Started = false;
				a.PerformStop ();
			}
		}

		internal static void Show (Activity a)
		{
			if (!a.Started) {
				a.Started = true;
				a.PerformStart ();
			}
			a.Resumed = true;
			a.PerformResume ();
			if (!a.Attached) {
				a.Attached = true;
				a.OnAttachedToWindow ();
				a.Window.DecorView.ViewTreeObserver.RaiseGlobalLayout ();
			}
		}

		internal static void Finish (Activity a)
		{
			a.Finishing = true;
			Looper.MainLooper.Post (() => {
				if (a.Destroyed)
					return;
				bool wasTop = Stack.LastOrDefault () == a;
				Destroy (a);
				if (a.ResultTo != null && !a.ResultTo.Destroyed)
					a.ResultTo.PerformActivityResult (a.RequestCode, Result.Canceled, null);
				if (wasTop && Top != null && !Top.Finishing)
					Show (Top);
			}, 0);
		}

		static void Destroy (Activity a)
		{
			a.Finishing = true;
			if (a.Resumed) {
				a.Resumed = false;
				a.PerformPause ();
			}
			if (a.Started) {
				a.Started = false;
				a.PerformStop ();
			}
			a.Destroyed = true;
			a.PerformDestroy ();
			Stack.Remove (a);
			foreach (var d in HeadlessAndroid.OpenDialogs.Where (d => d.Owner == a))
				d.Dismiss ();
		}
	}

	/// <summary>A request for another app's answer (camera, picker, settings) that the device program completes.</summary>
	public sealed class ExternalRequest
	{
		internal ExternalRequest (Activity requester, Intent intent, int requestCode)
		{
			Requester = requester;
			Intent = intent;
			RequestCode = requestCode;
		}

		public Activity Requester { get; }
		public Intent Intent { get; }
		public int RequestCode { get; }

		/// <summary>Answers the request: on the UI thread the requester gets OnActivityResult, then comes back (OnStart, OnResume) if on top.</summary>
		public void Complete (Result result, Intent data)
		{
			HeadlessAndroid.Remove (HeadlessAndroid.PendingRequests, this);
			Looper.MainLooper.Post (() => {
				if (Requester.Destroyed)
					return;
				Requester.PerformActivityResult (RequestCode, result, data);
				if (ActivityRuntime.Top == Requester && !Requester.Resumed)
					ActivityRuntime.Show (Requester);
			}, 0);
		}
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public ActivityAttribute () { }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public string? Icon { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public string? RoundIcon { get; set; }
		public string? Theme { get; set; }
	}

	public class ActivityManager : Java.Lang.Object
	{
		internal ActivityManager () { }

		/// <summary>The app is the one process, in the foreground unless the home key sent it to the background.</summary>
		public virtual System.Collections.Generic.IList<Android.App.ActivityManager.RunningAppProcessInfo>? RunningAppProcesses =>
			new List<RunningAppProcessInfo> { new RunningAppProcessInfo { ProcessName = HeadlessAndroid.PackageName, Importance = HeadlessAndroid.InBackground ? Importance.Background : Importance.Foreground } };

		public class RunningAppProcessInfo : Java.Lang.Object
		{
			public Android.App.Importance Importance { get; set; }
			public string ProcessName { get; set; }
		}
	}

	public class AlertDialog : Android.App.Dialog
	{
		internal AlertDialog (Context context) : base (context) { }

		public void SetButton (string text, EventHandler<Android.Content.DialogClickEventArgs> handler) => Buttons [(int) DialogButtonType.Positive] = (text, handler);
		public void SetMessage (string? message) => Message = message;

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog _dialog;

			public Builder (Android.Content.Context context)
			{
				_dialog = new AlertDialog (context);
			}

			/// <summary>
			/// Returns the same dialog on every call; Android's Builder makes a new AlertDialog
			/// each time Create is called.
			/// </summary>
			public virtual Android.App.AlertDialog Create () => _dialog;

			public virtual Android.App.AlertDialog.Builder SetCancelable (bool cancelable)
			{
				_dialog.Cancelable = cancelable;
				return this;
			}

			public Android.App.AlertDialog.Builder? SetMultiChoiceItems (string[] items, bool[] checkedItems, EventHandler<Android.Content.DialogMultiChoiceClickEventArgs> handler)
			{
				_dialog.Items = items;
				_dialog.CheckedItems = checkedItems;
				_dialog.MultiChoice = handler;
				return this;
			}

			public Android.App.AlertDialog.Builder? SetNegativeButton (string text, EventHandler<Android.Content.DialogClickEventArgs> handler) => SetButton (DialogButtonType.Negative, text, handler);
			public Android.App.AlertDialog.Builder? SetNeutralButton (string text, EventHandler<Android.Content.DialogClickEventArgs> handler) => SetButton (DialogButtonType.Neutral, text, handler);
			public Android.App.AlertDialog.Builder? SetPositiveButton (string text, EventHandler<Android.Content.DialogClickEventArgs> handler) => SetButton (DialogButtonType.Positive, text, handler);

			Builder SetButton (DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.Buttons [(int) which] = (text, handler);
				return this;
			}

			public Android.App.AlertDialog.Builder SetTitle (string title)
			{
				_dialog.Title = title;
				return this;
			}

			public virtual Android.App.AlertDialog.Builder SetView (Android.Views.View view)
			{
				_dialog.View = view;
				return this;
			}

			public virtual Android.App.AlertDialog Show ()
			{
				_dialog.Show ();
				return _dialog;
			}
		}
	}

	public class Application : Android.Content.ContextWrapper
	{
		static Application _context;

		Application () { }

		public static Android.Content.Context Context {
			get {
				if (_context == null)
					System.Threading.Interlocked.CompareExchange (ref _context, new Application (), null);
				return _context;
			}
		}
	}

	/// <summary>The device program sets the date with HeadlessAndroid.SetDate, then presses the positive button.</summary>
	public class DatePickerDialog : Android.App.AlertDialog
	{
		public DatePickerDialog (Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base (context)
		{
			Picker = new Android.Widget.DatePicker (context);
			Picker.UpdateDate (year, monthOfYear, dayOfMonth);
			View = Picker;
			Buttons [(int) DialogButtonType.Positive] = ("OK", (s, e) => callBack?.Invoke (this, new DateSetEventArgs (new DateTime (Picker.Year, Picker.Month + 1, Picker.DayOfMonth))));
			Buttons [(int) DialogButtonType.Negative] = ("Cancel", null);
		}

		internal Android.Widget.DatePicker Picker { get; }

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs (DateTime date)
			{
				Date = date;
			}

			public DateTime Date { get; }
		}
	}

	/// <summary>The device program sets the time with HeadlessAndroid.SetTime, then presses the positive button.</summary>
	public class TimePickerDialog : Android.App.AlertDialog
	{
		public TimePickerDialog (Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base (context)
		{
			Picker = new Android.Widget.TimePicker (context) { Hour = hourOfDay, Minute = minute };
			Picker.SetIs24HourView (is24HourView ? Java.Lang.Boolean.True : Java.Lang.Boolean.False);
			View = Picker;
			Buttons [(int) DialogButtonType.Positive] = ("OK", (s, e) => callBack?.Invoke (this, new TimeSetEventArgs (Picker.Hour, Picker.Minute)));
			Buttons [(int) DialogButtonType.Negative] = ("Cancel", null);
		}

		internal Android.Widget.TimePicker Picker { get; }

		public class TimeSetEventArgs : EventArgs
		{
			public TimeSetEventArgs (int hourOfDay, int minute)
			{
				HourOfDay = hourOfDay;
				Minute = minute;
			}

			public int HourOfDay { get; }
			public int Minute { get; }
		}
	}

	/// <summary>Keeps what a dialog shows (title, message, items, buttons, view) so the device program can read and press it.</summary>
	public class Dialog : Java.Lang.Object
	{
		internal readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> Buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)> ();
		internal string Title, Message;
		internal string[] Items;
		internal bool[] CheckedItems;
		internal EventHandler<DialogMultiChoiceClickEventArgs> MultiChoice;
		internal View View;
		internal bool Cancelable = true;
		internal EventHandler CancelHandler;

		internal Dialog (Context context)
		{
			Context = context;
			Owner = context as Activity ?? ActivityRuntime.Top;
		}

		internal Context Context { get; }
		internal Activity Owner { get; }
		public virtual bool IsShowing { get; private set; }
		public event EventHandler CancelEvent;
		public event EventHandler DismissEvent;

		public virtual void Dismiss ()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			HeadlessAndroid.Remove (HeadlessAndroid.OpenDialogs, this);
			DismissEvent?.Invoke (this, EventArgs.Empty);
		}

		public T FindViewById<T> (int id) where T : View => (T) FindViewById (id);
		public View FindViewById (int id) => View?.FindViewById (id);

		/// <summary>
		/// Nothing is drawn: showing only records the dialog in HeadlessAndroid.OpenDialogs for the
		/// device program to read and press.
		/// </summary>
		public virtual void Show ()
		{
			if (IsShowing)
				return;
			IsShowing = true;
			HeadlessAndroid.Record (HeadlessAndroid.OpenDialogs, this);
		}

		internal void Cancel ()
		{
			CancelEvent?.Invoke (this, EventArgs.Empty);
			CancelHandler?.Invoke (this, EventArgs.Empty);
			Dismiss ();
		}
	}

	public class Fragment : Java.Lang.Object
	{
		internal Activity Activity;
		internal int ContainerId;

		/// <summary>Called when a committed transaction adds the fragment to its activity.</summary>
		internal virtual void OnAttached () { }
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly Activity _activity;
		internal readonly List<(Fragment fragment, string tag)> Added = new List<(Fragment, string)> ();

		internal FragmentManager (Activity activity)
		{
			_activity = activity;
		}

		public virtual Android.App.FragmentTransaction? BeginTransaction () => new FragmentTransaction (this);
		public virtual Android.App.Fragment? FindFragmentByTag (string? tag) => Added.FirstOrDefault (f => f.tag == tag).fragment;

		internal void Attach (int containerId, Fragment fragment, string tag)
		{
			fragment.Activity = _activity;
			fragment.ContainerId = containerId;
			Added.Add ((fragment, tag));
			fragment.OnAttached ();
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager _manager;
		readonly List<(int id, Fragment fragment, string tag)> _ops = new List<(int, Fragment, string)> ();

		internal FragmentTransaction (FragmentManager manager)
		{
			_manager = manager;
		}

		public virtual Android.App.FragmentTransaction? Add (int containerViewId, Android.App.Fragment? fragment, string? tag)
		{
			_ops.Add ((containerViewId, fragment, tag));
			return this;
		}

		/// <summary>Posted, as on Android: the fragments are added on a later turn of the UI thread.</summary>
		public virtual int Commit ()
		{
			Looper.MainLooper.Post (() => {
				foreach (var op in _ops)
					_manager.Attach (op.id, op.fragment, op.tag);
			}, 0);
			// Always returns 0; Android returns the back stack entry's id, or a negative number
			// when the transaction was not added to the back stack.
			return 0;
		}
	}

	public enum Importance
	{
		Background = 400,
		Foreground = 100,
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute (string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
	}

	public abstract class IntentService : Android.App.Service
	{
		public IntentService (string? name) { }
		protected abstract void OnHandleIntent (Android.Content.Intent? intent);

		/// <summary>Handles the intent on a worker thread, then stops.</summary>
		public override StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId)
		{
			// Each start gets its own task, so intents can run at the same time and StopSelf
			// follows every one; Android's IntentService handles intents one at a time on a single
			// worker thread and stops only when none are left.
			Task.Run (() => {
				try {
					OnHandleIntent (intent);
				} finally {
					Looper.MainLooper.Post (StopSelf, 0);
				}
			});
			return StartCommandResult.NotSticky;
		}

		public override IBinder OnBind (Intent intent) => null;
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title, Text, ChannelId;
		internal PendingIntent ContentIntent;
		internal bool Ongoing;
	}

	public sealed class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel (string? id, string? name, Android.App.NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		internal string Id { get; }
		internal string Name { get; }
		public Android.App.NotificationImportance Importance { get; set; }
	}

	public enum NotificationImportance
	{
		Default = 3,
		Low = 2,
	}

	/// <summary>Keeps the posted notifications (HeadlessAndroid.Notifications) and the channels.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel> ();

		internal NotificationManager () { }
		public virtual void Cancel (int id) => HeadlessAndroid.Notifications.Remove (id, out _);
		public virtual void CreateNotificationChannel (Android.App.NotificationChannel channel) => _channels [channel.Id] = channel;
		public virtual Android.App.NotificationChannel? GetNotificationChannel (string? channelId) => _channels.TryGetValue (channelId, out var c) ? c : null;
		/// <summary>
		/// The channel is not checked; on Android 8 and later, a notification whose channel was
		/// never created is not shown.
		/// </summary>
		public virtual void Notify (int id, Android.App.Notification? notification) => HeadlessAndroid.Notifications [id] = notification;
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		PendingIntent (Intent intent)
		{
			Intent = intent;
		}

		internal Intent Intent { get; }

		/// <summary>Starts the activity, as when the system sends the pending intent.</summary>
		internal void Send () => ActivityRuntime.Send (Intent);

		/// <summary>
		/// The request code and flags are ignored, and every call makes a new PendingIntent; on
		/// Android the request code tells pending intents apart, and flags such as UpdateCurrent or
		/// Immutable change what the system keeps.
		/// </summary>
		public static Android.App.PendingIntent? GetActivity (Android.Content.Context? context, int requestCode, Android.Content.Intent? intent, Android.App.PendingIntentFlags flags) => new PendingIntent (intent);
	}

	[Flags]
	public enum PendingIntentFlags
	{
		Immutable = 67108864,
		Mutable = 33554432,
	}

	public class ProgressDialog : Android.App.AlertDialog
	{
		ProgressDialog (Context context) : base (context) { }

		public static Android.App.ProgressDialog? Show (Android.Content.Context context, string title, string message, bool indeterminate, bool cancelable, EventHandler cancelHandler)
		{
			var d = new ProgressDialog (context) { Title = title, Message = message, Cancelable = cancelable, CancelHandler = cancelHandler };
			d.Show ();
			return d;
		}

		public static Android.App.ProgressDialog? Show (Android.Content.Context? context, string? title, string? message) => Show (context, title, message, true, false, null);
	}

	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1,
	}

	public abstract class Service : Android.Content.ContextWrapper
	{
		public Service () { }
		public abstract Android.OS.IBinder? OnBind (Android.Content.Intent? intent);
		public virtual void OnDestroy () { }
		public virtual Android.App.StartCommandResult OnStartCommand (Android.Content.Intent? intent, Android.App.StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		/// <summary>
		/// Only posts the notification under the id; Android also raises the service to the
		/// foreground.
		/// </summary>
		public void StartForeground (int id, Android.App.Notification? notification) => HeadlessAndroid.Notifications [id] = notification;
		/// <summary>
		/// Does nothing, so the notification stays even when removeNotification is true; Android
		/// removes it in that case.
		/// </summary>
		public void StopForeground (bool removeNotification) { }
		public void StopSelf () => Services.Stop (this);
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public ServiceAttribute () { }
		public bool Exported { get; set; }
		public string? Permission { get; set; }
	}

	[Flags]
	public enum StartCommandFlags
	{
	}

	public enum StartCommandResult
	{
		NotSticky = 2,
		Sticky = 1,
	}

	/// <summary>The system side: managers handed out by GetSystemService, and the host of started services and scheduled jobs.</summary>
	static class Services
	{
		static readonly Dictionary<string, Java.Lang.Object> _managers = new Dictionary<string, Java.Lang.Object> ();
		static readonly Dictionary<Type, Service> _running = new Dictionary<Type, Service> ();
		static int _startId;

		internal static ContentResolver ContentResolver => (ContentResolver) Get ("content");
		internal static Android.Content.PM.PackageManager PackageManager => (Android.Content.PM.PackageManager) Get ("package");
		internal static Android.Content.Res.Resources Resources => (Android.Content.Res.Resources) Get ("resources");

		internal static Java.Lang.Object Get (string name)
		{
			lock (_managers) {
				if (!_managers.TryGetValue (name, out var m))
					_managers [name] = m = name switch {
						Context.ActivityService => new ActivityManager (),
						Context.ConnectivityService => new Android.Net.ConnectivityManager (),
						Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager (),
						Context.JobSchedulerService => new Android.App.Job.JobScheduler (),
						Context.LocationService => new Android.Locations.LocationManager (),
						Context.NotificationService => new NotificationManager (),
						Context.PrintService => new Android.Print.PrintManager (),
						Context.SensorService => new Android.Hardware.SensorManager (),
						Context.WindowService => new WindowManager (),
						"content" => new ContentResolver (),
						"package" => new Android.Content.PM.PackageManager (),
						"resources" => new Android.Content.Res.Resources (),
						_ => null,
					};
				return m;
			}
		}

		/// <summary>Posts OnStartCommand of the service the intent names, creating the service first.</summary>
		internal static ComponentName Start (Intent intent)
		{
			Looper.MainLooper.Post (() => {
				if (!_running.TryGetValue (intent.Component, out var s)) {
					s = (Service) Activator.CreateInstance (intent.Component);
					s.Attach (Application.Context);
					_running [intent.Component] = s;
				}
				s.OnStartCommand (intent, 0, ++_startId);
			}, 0);
			return new ComponentName (Application.Context, Java.Lang.Class.FromType (intent.Component));
		}

		internal static void Stop (Service s)
		{
			Looper.MainLooper.RunOrPost (() => {
				if (_running.TryGetValue (s.GetType (), out var r) && r == s) {
					_running.Remove (s.GetType ());
					s.OnDestroy ();
				}
			});
		}

		internal static void Reset ()
		{
			lock (_managers)
				_managers.Clear ();
			_running.Clear ();
		}
	}
}
