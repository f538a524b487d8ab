// Stand-in for Android (Mono.Android): the Android.Widget surface the app calls, running headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Headless;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
	public abstract class AbsListView : Android.Widget.AdapterView<Android.Widget.IListAdapter>
	{
		protected AbsListView (Context context) : base (context) { }
		public virtual Android.Graphics.Drawables.Drawable? Selector { get; set; }
	}

	public abstract class AbsSpinner : Android.Widget.AdapterView<Android.Widget.ISpinnerAdapter>
	{
		ISpinnerAdapter _adapter;

		protected AbsSpinner (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		protected AbsSpinner (Context context) : base (context) { }

		public virtual Android.Widget.ISpinnerAdapter? Adapter {
			get => _adapter;
			set {
				Attach (value as BaseAdapter);
				_adapter = value;
				// Position 0 is selected without raising ItemSelected; on a device the first
				// selection after an adapter is set raises it on a later layout pass.
				Selected = value != null && value.Count > 0 ? 0 : -1;
			}
		}

		/// <summary>
		/// Each read builds a fresh view from the adapter, where Android returns the child already
		/// shown for the selection.
		/// </summary>
		public virtual Android.Views.View? SelectedView => Selected >= 0 && _adapter is BaseAdapter a ? a.GetView (Selected, null, this) : null;

		/// <summary>Selects the item and raises ItemSelected, as a user's choice does.</summary>
		public void SetSelection (int position, bool animate) => SetSelection (position);

		/// <summary>
		/// ItemSelected is raised at once, even when the position does not change; Android raises
		/// it after layout and only when the selection changed.
		/// </summary>
		public virtual void SetSelection (int position)
		{
			Selected = position;
			RaiseItemSelected (position);
		}
	}

	public abstract class AdapterView : Android.Views.ViewGroup
	{
		public const int ItemViewTypeIgnore = -1;
		BaseAdapter _observed;
		internal int Selected = -1;

		protected AdapterView (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		protected AdapterView (Context context) : base (context) { }
		public virtual int SelectedItemPosition => Selected;
		public event EventHandler<Android.Widget.AdapterView.ItemClickEventArgs> ItemClick;
		public event EventHandler<Android.Widget.AdapterView.ItemSelectedEventArgs> ItemSelected;

		internal void Attach (BaseAdapter adapter)
		{
			_observed?.Observers.Remove (this);
			_observed = adapter;
			adapter?.Observers.Add (this);
		}

		/// <summary>Called when the adapter's data changed.</summary>
		internal virtual void OnDataChanged () { }

		public bool PerformItemClick (int position)
		{
			if (ItemClick == null)
				return false;
			// Android's PerformItemClick takes the view and id from the caller and also plays the
			// click sound; here only the position is given, the view is the ListView child at that
			// position (null for other adapter views), and the id comes from the adapter, or is
			// the position when none is attached.
			var view = this is ListView ? GetChildAt (position) : null;
			ItemClick (this, new ItemClickEventArgs (this, view, position, _observed?.GetItemId (position) ?? position));
			return true;
		}

		internal void RaiseItemSelected (int position)
		{
			ItemSelected?.Invoke (this, new ItemSelectedEventArgs (this, null, position, _observed?.GetItemId (position) ?? position));
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs (AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs (AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public abstract class AdapterView<T> : Android.Widget.AdapterView where T : IAdapter
	{
		protected AdapterView (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		protected AdapterView (Context context) : base (context) { }
	}

	public class AbsoluteLayout : Android.Views.ViewGroup
	{
		protected AbsoluteLayout (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public AbsoluteLayout (Context context) : base (context) { }
	}

	/// <summary>A list of items; the default row is a TextView with the item's text.</summary>
	public class ArrayAdapter : Android.Widget.BaseAdapter
	{
		internal readonly List<object> Items = new List<object> ();
		internal int Resource, TextViewResourceId, DropDownResource;

		internal ArrayAdapter () { }

		internal ArrayAdapter (Context context, int resource, int textViewResourceId, IEnumerable items)
		{
			Context = context;
			Resource = resource;
			TextViewResourceId = textViewResourceId;
			if (items != null)
				Items.AddRange (items.Cast<object> ());
		}

		public virtual Android.Content.Context Context { get; private protected set; }
		public override int Count => Items.Count;
		public override long GetItemId (int position) => position;

		public virtual void AddAll (System.Collections.ICollection collection)
		{
			Items.AddRange (collection.Cast<object> ());
			NotifyDataSetChanged ();
		}

		public virtual void Clear ()
		{
			Items.Clear ();
			NotifyDataSetChanged ();
		}

		public override Android.Views.View GetView (int position, Android.Views.View? convertView, Android.Views.ViewGroup parent)
		{
			// simple_list_item_1 becomes a bare TextView with id text1 instead of being inflated,
			// so that layout's padding and text appearance are not applied.
			var view = convertView ?? (Resource == Android.Resource.Layout.SimpleListItem1 ? new TextView (Context) { Id = Android.Resource.Id.Text1 }
				: Resource != 0 ? LayoutInflater.From (Context).Inflate (Resource, parent, false) : new TextView (Context));
			var text = TextViewResourceId != 0 ? view.FindViewById<TextView> (TextViewResourceId) : view as TextView ?? view.Find (v => v is TextView) as TextView;
			text.Text = Items [position]?.ToString ();
			return view;
		}

		public virtual void SetDropDownViewResource (int resource) => DropDownResource = resource;
	}

	public class ArrayAdapter<T> : Android.Widget.ArrayAdapter
	{
		public ArrayAdapter (Android.Content.Context context, int resource, int textViewResourceId, System.Collections.Generic.IList<T> objects) : base (context, resource, textViewResourceId, objects) { }
		public ArrayAdapter (Android.Content.Context context, int resource, int textViewResourceId, T[] objects) : base (context, resource, textViewResourceId, objects) { }
		public ArrayAdapter (Android.Content.Context context, int textViewResourceId, T[] objects) : base (context, textViewResourceId, 0, objects) { }

		/// <summary>For subclasses that set their context themselves.</summary>
		protected ArrayAdapter () { }

		/// <summary>
		/// Add works even for an adapter built from an array, where Android's ArrayAdapter throws
		/// UnsupportedOperationException because it wraps the array in a fixed-size list.
		/// </summary>
		public void Add (T @object)
		{
			Items.Add (@object);
			NotifyDataSetChanged ();
		}

		public T? GetItem (int position) => (T) Items [position];
	}

	public abstract class BaseAdapter : Java.Lang.Object, Android.Widget.IListAdapter, Android.Widget.ISpinnerAdapter
	{
		internal readonly List<AdapterView> Observers = new List<AdapterView> ();

		public abstract int Count { get; }
		public virtual int ViewTypeCount => 1;
		public abstract long GetItemId (int position);
		public virtual int GetItemViewType (int position) => 0;
		public abstract Android.Views.View? GetView (int position, Android.Views.View? convertView, Android.Views.ViewGroup? parent);

		public virtual void NotifyDataSetChanged ()
		{
			foreach (var o in Observers.ToArray ())
				o.OnDataChanged ();
		}
	}

	public abstract class BaseAdapter<T> : Android.Widget.BaseAdapter
	{
		public BaseAdapter () { }
		public abstract T this[int position] { get; }
	}

	public class Button : Android.Widget.TextView
	{
		protected Button (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }

		public Button (Context context) : base (context)
		{
			Focusable = true;
		}

		public Button (Context context, Android.Util.IAttributeSet attrs) : this (context) { }
	}

	public enum ChoiceMode
	{
		Single = 1,
	}

	public abstract class CompoundButton : Android.Widget.Button
	{
		bool _checked;

		protected CompoundButton (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		protected CompoundButton (Context context) : base (context) { }

		public virtual bool Checked {
			get => _checked;
			set {
				if (_checked == value)
					return;
				_checked = value;
				CheckedChange?.Invoke (this, new CheckedChangeEventArgs (value));
			}
		}

		public event EventHandler<Android.Widget.CompoundButton.CheckedChangeEventArgs> CheckedChange;

		/// <summary>A tap toggles the check, then raises Click.</summary>
		public override bool PerformClick ()
		{
			// A disabled button does nothing and returns false, and an enabled one returns true
			// whether or not Click has handlers; Android's performClick toggles even when disabled
			// and returns true only when a click listener ran.
			if (!Enabled)
				return false;
			Checked = !Checked;
			base.PerformClick ();
			return true;
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs (bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		protected CheckBox (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public CheckBox (Context context) : base (context) { }
	}

	public class DatePicker : Android.Widget.FrameLayout
	{
		public DatePicker (Context context) : base (context)
		{
			var today = DateTime.Today;
			(Year, Month, DayOfMonth) = (today.Year, today.Month - 1, today.Day);
		}

		public int Year { get; private set; }
		/// <summary>0-based, as on Android.</summary>
		public int Month { get; private set; }
		public int DayOfMonth { get; private set; }
		public event EventHandler<DateChangedEventArgs> DateChanged;

		/// <summary>Sets the date; DateChanged is raised as when the user picks one.</summary>
		public void UpdateDate (int year, int month, int dayOfMonth)
		{
			(Year, Month, DayOfMonth) = (year, month, dayOfMonth);
			// DateChanged is raised even when the date is the same; Android's UpdateDate returns
			// without raising it when nothing changed.
			DateChanged?.Invoke (this, new DateChangedEventArgs (year, month, dayOfMonth));
		}

		public class DateChangedEventArgs : EventArgs
		{
			public DateChangedEventArgs (int year, int monthOfYear, int dayOfMonth)
			{
				Year = year;
				MonthOfYear = monthOfYear;
				DayOfMonth = dayOfMonth;
			}

			public int Year { get; }
			public int MonthOfYear { get; }
			public int DayOfMonth { get; }
		}
	}

	public class NumberPicker : Android.Widget.LinearLayout
	{
		public NumberPicker (Context context) : base (context) { }
		public int MinValue { get; set; }
		public int MaxValue { get; set; }
		/// <summary>
		/// Value is stored as given, not kept between MinValue and MaxValue as Android's
		/// NumberPicker does.
		/// </summary>
		public int Value { get; set; }
		internal string[] DisplayedValues;
		public void SetDisplayedValues (string[] displayedValues) => DisplayedValues = displayedValues;
	}

	public class EditText : Android.Widget.TextView
	{
		protected EditText (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }

		public EditText (Android.Content.Context? context) : base (context)
		{
			Focusable = true;
			FocusableInTouchMode = true;
		}

		internal int SelectionStart;
		/// <summary>
		/// Any index is stored; Android's setSelection throws IndexOutOfBoundsException for an
		/// index past the end of the text.
		/// </summary>
		public virtual void SetSelection (int index) => SelectionStart = index;
	}

	public abstract class Filter : Java.Lang.Object
	{
	}

	public class FrameLayout : Android.Views.ViewGroup
	{
		protected FrameLayout (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public FrameLayout (Android.Content.Context context) : base (context) { }
		public FrameLayout (Android.Content.Context context, Android.Util.IAttributeSet? attrs) : base (context) { }
		public FrameLayout (Android.Content.Context context, Android.Util.IAttributeSet? attrs, int defStyleAttr) : base (context) { }
		public FrameLayout (Android.Content.Context context, Android.Util.IAttributeSet? attrs, int defStyleAttr, int defStyleRes) : base (context) { }

		public new class LayoutParams : Android.Views.ViewGroup.MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }

			public LayoutParams (int width, int height, GravityFlags gravity) : base (width, height)
			{
				Gravity = gravity;
			}

			public GravityFlags Gravity { get; set; } = (GravityFlags) (-1);
		}
	}

	public class HorizontalScrollView : Android.Widget.FrameLayout
	{
		public HorizontalScrollView (Android.Content.Context? context) : base (context) { }
		public virtual bool FillViewport { get; set; }
		public void SmoothScrollTo (int x, int y) => ScrollTo (x, y);
	}

	public interface IAdapter : Android.Runtime.IJavaObject
	{
		int Count { get; }
	}

	public class ImageView : Android.Views.View
	{
		protected ImageView (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public ImageView (Android.Content.Context? context) : base (context) { }
		public Android.Graphics.Drawables.Drawable? Drawable { get; private set; }
		internal int ImageResource;
		internal bool AdjustViewBounds;
		internal ScaleType ImageScaleType;
		public virtual void SetAdjustViewBounds (bool adjustViewBounds) => AdjustViewBounds = adjustViewBounds;
		public virtual void SetImageBitmap (Android.Graphics.Bitmap? bm) => Drawable = bm == null ? null : new Android.Graphics.Drawables.BitmapDrawable (bm);
		public virtual void SetImageDrawable (Android.Graphics.Drawables.Drawable? drawable) => Drawable = drawable;

		public virtual void SetImageResource (int resId)
		{
			ImageResource = resId;
			// Drawable becomes null here, while Android loads the resource and Drawable then
			// returns it.
			Drawable = null;
		}

		public virtual void SetScaleType (Android.Widget.ImageView.ScaleType? scaleType) => ImageScaleType = scaleType;

		public sealed class ScaleType : Java.Lang.Enum
		{
			ScaleType (string name) : base (name) { }
			public static Android.Widget.ImageView.ScaleType CenterCrop { get; } = new ScaleType ("CENTER_CROP");
			public static Android.Widget.ImageView.ScaleType FitXy { get; } = new ScaleType ("FIT_XY");
		}
	}

	public class LinearLayout : Android.Views.ViewGroup
	{
		protected LinearLayout (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public LinearLayout (Android.Content.Context? context) : base (context) { }
		internal GravityFlags Gravity;
		public virtual Android.Widget.Orientation Orientation { get; set; }
		public virtual void SetGravity (Android.Views.GravityFlags gravity) => Gravity = gravity;

		public new class LayoutParams : Android.Views.ViewGroup.MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }

			public LayoutParams (int width, int height, float weight) : base (width, height)
			{
				Weight = weight;
			}

			public Android.Views.GravityFlags Gravity { get; set; } = (GravityFlags) (-1);
			public float Weight { get; set; }
		}
	}

	/// <summary>Its rows are real children: the adapter's views for every position, rebuilt when the data changes.</summary>
	public class ListView : Android.Widget.AbsListView
	{
		IListAdapter _adapter;

		public ListView (Android.Content.Context? context) : base (context) { }

		public virtual Android.Widget.IListAdapter? Adapter {
			get => _adapter;
			set {
				_adapter = value;
				Attach (value as BaseAdapter);
				OnDataChanged ();
			}
		}

		public virtual Android.Widget.ChoiceMode ChoiceMode { get; set; }
		public virtual Android.Graphics.Drawables.Drawable? Divider { get; set; }
		public virtual int DividerHeight { get; set; }

		internal override void OnDataChanged ()
		{
			var old = Children.ToArray ();
			foreach (var c in old)
				RemoveView (c);
			if (_adapter is BaseAdapter a)
				for (int i = 0; i < a.Count; i++) {
					var row = a.GetView (i, null, this);
					if (row.Parent is ViewGroup p)
						p.RemoveView (row);
					AddView (row);
				}
		}
	}

	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public class ScrollView : Android.Widget.FrameLayout
	{
		public ScrollView (Android.Content.Context? context) : base (context) { }
		public virtual bool FillViewport { get; set; }
		public void SmoothScrollTo (int x, int y) => ScrollTo (x, y);
	}

	public class Spinner : Android.Widget.AbsSpinner
	{
		protected Spinner (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public Spinner (Android.Content.Context? context) : base (context) { }
		public string? Prompt { get; set; }
	}

	public class TextView : Android.Views.View
	{
		string _text = "";
		IInputFilter[] _filters = new IInputFilter [0];
		readonly Android.Graphics.Drawables.Drawable[] _compound = new Android.Graphics.Drawables.Drawable [4];
		internal Android.Graphics.Color TextColor = Android.Graphics.Color.Black;
		internal Android.Graphics.TypefaceStyle TypefaceStyle;
		internal int MaxLines = int.MaxValue, MinLines;

		protected TextView (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public TextView (Android.Content.Context? context) : base (context) { }
		public Android.Text.Util.MatchOptions AutoLinkMask { get; set; }
		public virtual int CompoundDrawablePadding { get; set; }
		public virtual Android.Views.GravityFlags Gravity { get; set; }
		public string? Hint { get; set; }
		public virtual Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
		public virtual Android.Text.InputTypes InputType { get; set; }
		public Android.Text.Method.IKeyListener? KeyListener { get; set; }
		public bool LinksClickable { get; set; }

		/// <summary>The setter runs the input filters (as setText does) and raises TextChanged.</summary>
		public string? Text {
			get => _text;
			set => Replace (0, _text.Length, value ?? "", _filters);
		}

		public virtual float TextSize { get; set; } = 14;
		public event EventHandler<Android.Widget.TextView.EditorActionEventArgs> EditorAction;
		public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

		void Replace (int start, int end, string source, IEnumerable<IInputFilter> filters)
		{
			foreach (var f in filters) {
				var filtered = f.FilterFormatted (new Java.Lang.String (source), 0, source.Length, new SpannedString (start == 0 && end == _text.Length ? "" : _text), start, end);
				if (filtered != null)
					source = filtered.ToString ();
			}
			var before = end - start;
			_text = _text.Substring (0, start) + source + _text.Substring (end);
			TextChanged?.Invoke (this, new TextChangedEventArgs (_text, start, before, source.Length));
		}

		/// <summary>Typing: the old text is deleted, then each character goes in at the end through the filters and the key listener, as the keyboard does.</summary>
		internal void Type (string text)
		{
			Replace (0, _text.Length, "", _filters);
			foreach (var c in text)
				TypeKey (c);
		}

		internal void TypeKey (char c) => Replace (_text.Length, _text.Length, c.ToString (), KeyListener is IInputFilter k ? _filters.Append (k).ToArray () : _filters);

		internal void RaiseEditorAction (Android.Views.InputMethods.ImeAction action)
		{
			EditorAction?.Invoke (this, new EditorActionEventArgs (action, null, false));
		}

		public virtual Android.Graphics.Drawables.Drawable[] GetCompoundDrawables () => (Android.Graphics.Drawables.Drawable []) _compound.Clone ();
		public virtual Android.Text.IInputFilter[]? GetFilters () => _filters;

		public virtual void SetCompoundDrawables (Android.Graphics.Drawables.Drawable? left, Android.Graphics.Drawables.Drawable? top, Android.Graphics.Drawables.Drawable? right, Android.Graphics.Drawables.Drawable? bottom)
		{
			_compound [0] = left;
			_compound [1] = top;
			_compound [2] = right;
			_compound [3] = bottom;
		}

		public virtual void SetFilters (Android.Text.IInputFilter[]? filters) => _filters = filters ?? new IInputFilter [0];
		/// <summary>
		/// This and the other empty setters below ignore their argument; on Android they change the
		/// measured size or the scrolling.
		/// </summary>
		public virtual void SetHeight (int pixels) { }
		public virtual void SetHorizontallyScrolling (bool whether) { }
		public void SetLinkTextColor (Android.Content.Res.ColorStateList? colors) { }
		public virtual void SetMaxLines (int maxLines) => MaxLines = maxLines;
		public virtual void SetMaxWidth (int maxPixels) { }
		public virtual void SetMinLines (int minLines) => MinLines = minLines;
		public virtual void SetMinWidth (int minPixels) { }
		public virtual void SetSingleLine (bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;
		public virtual void SetTextColor (Android.Graphics.Color color) => TextColor = color;
		/// <summary>
		/// The unit is ignored and the size is always multiplied by the density, so a size given in
		/// pixels is scaled too; Android converts by the given unit.
		/// </summary>
		public virtual void SetTextSize (Android.Util.ComplexUnitType unit, float size) => TextSize = size * HeadlessAndroid.Density;
		public virtual void SetTypeface (Android.Graphics.Typeface? tf, Android.Graphics.TypefaceStyle style) => TypefaceStyle = style;

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs (Android.Views.InputMethods.ImeAction actionId, KeyEvent e, bool handled)
			{
				ActionId = actionId;
				Event = e;
				Handled = handled;
			}

			public Android.Views.InputMethods.ImeAction ActionId { get; }
			public KeyEvent Event { get; }
			public bool Handled { get; set; }
		}
	}

	public class TimePicker : Android.Widget.FrameLayout
	{
		int _hour, _minute;
		internal bool Is24Hour;

		public TimePicker (Context context) : base (context) { }
		public virtual Java.Lang.Integer CurrentHour { get => new Java.Lang.Integer (Hour); set => Hour = value.IntValue (); }
		public virtual Java.Lang.Integer CurrentMinute { get => new Java.Lang.Integer (Minute); set => Minute = value.IntValue (); }

		public virtual int Hour {
			get => _hour;
			set {
				_hour = value;
				TimeChanged?.Invoke (this, new TimeChangedEventArgs (_hour, _minute));
			}
		}

		public virtual int Minute {
			get => _minute;
			set {
				_minute = value;
				TimeChanged?.Invoke (this, new TimeChangedEventArgs (_hour, _minute));
			}
		}

		public event EventHandler<Android.Widget.TimePicker.TimeChangedEventArgs> TimeChanged;
		public virtual void SetIs24HourView (Java.Lang.Boolean is24HourView) => Is24Hour = is24HourView.Value;

		public interface IOnTimeChangedListener : Android.Runtime.IJavaObject
		{
			void OnTimeChanged (Android.Widget.TimePicker? view, int hourOfDay, int minute);
		}

		public class TimeChangedEventArgs : EventArgs
		{
			public TimeChangedEventArgs (int hourOfDay, int minute)
			{
				HourOfDay = hourOfDay;
				Minute = minute;
			}

			public int HourOfDay { get; }
			public int Minute { get; }
		}
	}

	/// <summary>Show appends the text (the first TextView of View) to the toast log the device program reads.</summary>
	public class Toast : Java.Lang.Object
	{
		public Toast (Android.Content.Context? context) { }

		public static Toast MakeText (Context context, string text, ToastLength duration)
		{
			var view = new LinearLayout (context);
			view.AddView (new TextView (context) { Text = text });
			return new Toast (context) { View = view, Duration = duration };
		}

		public virtual Android.Widget.ToastLength Duration { get; set; }
		public virtual Android.Views.View? View { get; set; }
		internal bool Cancelled;
		public virtual void Cancel () => Cancelled = true;
		public virtual void Show () => HeadlessAndroid.Record (HeadlessAndroid.ToastList, (View?.Find (v => v is TextView) as TextView)?.Text ?? "");
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public interface IListAdapter : Android.Widget.IAdapter
	{
	}

	public interface ISpinnerAdapter : Android.Widget.IAdapter
	{
	}

	sealed class SpannedString : Java.Lang.Object, ISpanned
	{
		readonly string _text;

		internal SpannedString (string text)
		{
			_text = text;
		}

		public Java.Lang.ICharSequence SubSequenceFormatted (int start, int end) => new Java.Lang.String (_text.Substring (start, end - start));
		public IEnumerator<char> GetEnumerator () => _text.GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
		public override string ToString () => _text;
	}
}
