// Stand-in for Android (Mono.Android): the Android.Views surface the app calls, running headless.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Headless;
using Android.OS;

namespace Android.Views
{
	public class ContextThemeWrapper : Android.Content.ContextWrapper
	{
		internal ContextThemeWrapper () { }
		protected ContextThemeWrapper (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		internal Android.Content.Res.Configuration OverrideConfiguration;
		public virtual void ApplyOverrideConfiguration (Android.Content.Res.Configuration? overrideConfiguration) => OverrideConfiguration = overrideConfiguration;
	}

	public enum DescendantFocusability
	{
		BlockDescendants = 393216,
	}

	public class Display : Java.Lang.Object
	{
		internal Display () { }
		/// <summary>
		/// Fixed at Rotation0; Android reports the display's current rotation.
		/// </summary>
		public virtual Android.Views.SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;

		public virtual void GetRealMetrics (Android.Util.DisplayMetrics? outMetrics)
		{
			var m = Application.Context.Resources.DisplayMetrics;
			outMetrics.Density = m.Density;
			outMetrics.WidthPixels = m.WidthPixels;
			outMetrics.HeightPixels = m.HeightPixels;
			outMetrics.Xdpi = m.Xdpi;
			outMetrics.Ydpi = m.Ydpi;
		}
	}

	/// <summary>A down and an up touch make a fling, at the speed between them; taps and other gestures are not synthesised.</summary>
	public class GestureDetector : Java.Lang.Object
	{
		readonly IOnGestureListener _listener;
		MotionEvent? _down;
		long _downAt;

		public GestureDetector (Android.Content.Context? context, Android.Views.GestureDetector.IOnGestureListener listener)
		{
			_listener = listener;
		}

		public virtual bool OnTouchEvent (Android.Views.MotionEvent ev)
		{
			if (ev.Action == MotionEventActions.Down) {
				(_down, _downAt) = (ev, System.Diagnostics.Stopwatch.GetTimestamp ());
				return _listener.OnDown (ev);
			}
			if (ev.Action != MotionEventActions.Up || _down is not MotionEvent down)
				return false;
			_down = null;
			var s = Math.Max (System.Diagnostics.Stopwatch.GetElapsedTime (_downAt).TotalSeconds, 0.001);
			// Android calls OnFling only when the lifted finger moves faster than its minimum
			// fling velocity. Here every up after a down does, even a still tap, with the speed
			// taken as displacement over the time between the two calls.
			return _listener.OnFling (down, ev, (float) ((ev.GetX () - down.GetX ()) / s), (float) ((ev.GetY () - down.GetY ()) / s));
		}

		public interface IOnGestureListener : Android.Runtime.IJavaObject
		{
			bool OnDown (Android.Views.MotionEvent e);
			bool OnFling (Android.Views.MotionEvent? e1, Android.Views.MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress (Android.Views.MotionEvent e);
			bool OnScroll (Android.Views.MotionEvent? e1, Android.Views.MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress (Android.Views.MotionEvent e);
			bool OnSingleTapUp (Android.Views.MotionEvent e);
		}
	}

	[Flags]
	public enum GravityFlags
	{
		Center = 17,
		CenterHorizontal = 1,
		CenterVertical = 16,
		Left = 3,
		Right = 5,
		Top = 48,
	}

	public interface ISurfaceHolder : Android.Runtime.IJavaObject
	{
		void AddCallback (Android.Views.ISurfaceHolderCallback? callback);
		void SetType (Android.Views.SurfaceType type);
	}

	public interface ISurfaceHolderCallback : Android.Runtime.IJavaObject
	{
		void SurfaceChanged (Android.Views.ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);
		void SurfaceCreated (Android.Views.ISurfaceHolder holder);
		void SurfaceDestroyed (Android.Views.ISurfaceHolder holder);
	}

	public interface IViewParent : Android.Runtime.IJavaObject
	{
		void RequestDisallowInterceptTouchEvent (bool disallowIntercept);
	}

	public interface IWindowManager
	{
		Android.Views.Display? DefaultDisplay { get; }
	}

	sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display ();
	}

	public abstract class InputEvent : Java.Lang.Object
	{
	}

	public class KeyEvent : Android.Views.InputEvent
	{
		public KeyEvent (KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public Android.Views.KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
		/// <summary>
		/// Always false; Android reads the Alt bits of the event's meta state.
		/// </summary>
		public bool IsAltPressed => false;
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
	}

	public enum Keycode
	{
		Back = 4,
		Enter = 66,
	}

	public sealed class MotionEvent : Android.Views.InputEvent
	{
		internal float OffsetX, OffsetY;

		MotionEvent () { }

		/// <summary>
		/// downTime, eventTime and metaState are dropped, and an event never has more than one
		/// pointer.
		/// </summary>
		public static MotionEvent Obtain (long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent { Action = action, RawX = x, RawY = y };

		public Android.Views.MotionEventActions Action { get; set; }
		public int PointerCount => 1;
		public float RawX { get; private set; }
		public float RawY { get; private set; }
		public int FindPointerIndex (int pointerId) => pointerId == 0 ? 0 : -1;
		public int GetPointerId (int pointerIndex) => 0;
		public float GetX () => RawX - OffsetX;
		public float GetX (int pointerIndex) => GetX ();
		public float GetY () => RawY - OffsetY;
		public float GetY (int pointerIndex) => GetY ();
	}

	public enum MotionEventActions
	{
		Cancel = 3,
		Down = 0,
		Move = 2,
		Up = 1,
	}

	/// <summary>Scale gestures are not synthesised: the factor stays 1.</summary>
	public class ScaleGestureDetector : Java.Lang.Object
	{
		readonly IOnScaleGestureListener _listener;

		public ScaleGestureDetector (Android.Content.Context context, Android.Views.ScaleGestureDetector.IOnScaleGestureListener listener)
		{
			_listener = listener;
		}

		public virtual float ScaleFactor => 1f;
		public virtual bool OnTouchEvent (Android.Views.MotionEvent e) => false;

		public interface IOnScaleGestureListener : Android.Runtime.IJavaObject
		{
			bool OnScale (Android.Views.ScaleGestureDetector detector);
			bool OnScaleBegin (Android.Views.ScaleGestureDetector detector);
			void OnScaleEnd (Android.Views.ScaleGestureDetector detector);
		}
	}

	public enum ScrollbarStyles
	{
		OutsideOverlay = 33554432,
	}

	[Flags]
	public enum SoftInput
	{
		AdjustResize = 16,
	}

	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation180 = 2,
		Rotation270 = 3,
		Rotation90 = 1,
	}

	public enum SurfaceType
	{
		PushBuffers = 3,
	}

	/// <summary>Its surface exists while the view is in a window: the holder's callbacks are posted on attach and detach.</summary>
	public class SurfaceView : Android.Views.View
	{
		readonly SurfaceHolder _holder;

		protected SurfaceView (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }

		public SurfaceView (Android.Content.Context? context) : base (context)
		{
			_holder = new SurfaceHolder (this);
		}

		public virtual Android.Views.ISurfaceHolder? Holder => _holder;

		internal override void OnAttach (bool attached)
		{
			_holder.Created = attached;
			foreach (var c in _holder.Callbacks.ToArray ())
				_holder.Notify (c, attached);
		}

		sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
		{
			readonly SurfaceView _view;
			internal readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback> ();
			internal bool Created;

			internal SurfaceHolder (SurfaceView view)
			{
				_view = view;
			}

			public void AddCallback (ISurfaceHolderCallback callback)
			{
				Callbacks.Add (callback);
				if (Created)
					Notify (callback, true);
			}

			internal void Notify (ISurfaceHolderCallback c, bool created)
			{
				Looper.MainLooper.Post (() => {
					if (created) {
						c.SurfaceCreated (this);
						c.SurfaceChanged (this, Android.Graphics.Format.Rgba8888, _view.Width, _view.Height);
					} else
						c.SurfaceDestroyed (this);
				}, 0);
			}

			public void SetType (SurfaceType type) { }
		}
	}

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;
		static int _nextGeneratedId = 0x1000000;
		ViewTreeObserver _observer;
		IOnKeyListener _keyListener;
		IOnTouchListener _touchListener;
		internal IOnLongClickListener LongClickListener;
		internal Android.Graphics.Color? BackgroundColor;
		internal int BackgroundResource, MinimumWidth, MinimumHeight, PaddingRight;

		protected View (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }

		public View (Android.Content.Context? context)
		{
			Context = context;
		}

		public float Alpha { get; set; } = 1f;
		public virtual Android.Graphics.Drawables.Drawable? Background { get; set; }
		public Android.Content.Context? Context { get; }
		public virtual bool Enabled { get; set; } = true;
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		/// <summary>
		/// Android's HasFocus is also true when a descendant holds focus; here it is true only for
		/// the focused view itself.
		/// </summary>
		public virtual bool HasFocus => Activity?.Focus == this;
		/// <summary>
		/// Android gives the size from the last layout pass. Here it is a positive layout-param
		/// size, else the parent's, else the display's, so MatchParent and WrapContent both
		/// inherit.
		/// </summary>
		public int Height => Size (LayoutParameters?.Height, p => p.Height, HeadlessAndroid.DisplayHeight);
		public virtual int Id { get; set; } = -1;
		public virtual bool IsLayoutRequested => false;
		public virtual Android.Views.ViewGroup.LayoutParams? LayoutParameters { get; set; }
		public virtual bool LongClickable { get; set; }
		public virtual int PaddingBottom { get; private set; }
		public virtual int PaddingLeft { get; private set; }
		public virtual int PaddingTop { get; private set; }
		public Android.Views.IViewParent? Parent { get; internal set; }
		public virtual Android.Content.Res.Resources? Resources => Context.Resources;
		public virtual Android.Views.WindowInsets? RootWindowInsets => Attached ? new WindowInsets () : null;
		public virtual bool SaveEnabled { get; set; } = true;
		public virtual Android.Views.ScrollbarStyles ScrollBarStyle { get; set; }
		public virtual Java.Lang.Object? Tag { get; set; }
		public virtual Android.Views.ViewTreeObserver? ViewTreeObserver => Root == this ? _observer ??= new ViewTreeObserver () : Root.ViewTreeObserver;
		public virtual Android.Views.ViewStates Visibility { get; set; }
		public int Width => Size (LayoutParameters?.Width, p => p.Width, HeadlessAndroid.DisplayWidth);
		public virtual Android.OS.IBinder? WindowToken => Attached ? Window.Token : null;
		public event EventHandler Click;
		public event EventHandler<Android.Views.View.FocusChangeEventArgs> FocusChange;
		public event EventHandler<Android.Views.View.KeyEventArgs> KeyPress;
		public event EventHandler<Android.Views.View.ScrollChangeEventArgs> ScrollChange;
		public event EventHandler<Android.Views.View.TouchEventArgs> Touch;

		internal View Root => Parent is View p ? p.Root : this;
		internal bool Attached => Root is Window.DecorViewImpl;
		internal Activity Activity => (Root as Window.DecorViewImpl)?.Owner ?? Context as Activity ?? (Context as ContextWrapper)?.BaseContext as Activity;

		int Size (int? own, Func<View, int> parent, int display)
		{
			if (own > 0)
				return own.Value;
			return Parent is View p ? parent (p) : display;
		}

		/// <summary>
		/// Android numbers generated ids from 1 and keeps them below 0x00FFFFFF; these start at
		/// 0x1000001.
		/// </summary>
		public static int GenerateViewId () => System.Threading.Interlocked.Increment (ref _nextGeneratedId);

		public virtual void BringToFront ()
		{
			if (Parent is ViewGroup g) {
				g.Children.Remove (this);
				g.Children.Add (this);
			}
		}

		public virtual bool CanScrollVertically (int direction) => false;
		public virtual void CancelLongPress () { }

		public virtual void ClearFocus ()
		{
			var a = Activity;
			if (a == null || a.Focus != this)
				return;
			a.Focus = null;
			FocusChange?.Invoke (this, new FocusChangeEventArgs (true, false));
		}

		public T? FindViewById<T> (int id) where T : Android.Views.View => (T) FindViewById (id);
		/// <summary>
		/// Android returns null for NoId; here NoId (-1) matches the first view whose Id was never
		/// set.
		/// </summary>
		public View FindViewById (int id) => Find (v => v.Id == id);
		public Android.Views.View? FindViewWithTag (Java.Lang.Object? tag) => Find (v => tag == null ? v.Tag == null : tag.Equals (v.Tag));
		public T FindViewWithTag<T> (Java.Lang.Object tag) where T : Android.Views.View => (T) FindViewWithTag (tag);

		/// <summary>Depth-first, this view first.</summary>
		internal virtual View Find (Func<View, bool> match) => match (this) ? this : null;

		void Fill (Android.Graphics.Rect r) => r?.Set (0, 0, Width, Height);

		public virtual void GetDrawingRect (Android.Graphics.Rect? outRect) => Fill (outRect);

		/// <summary>
		/// Always true, with the rect at the origin; Android returns false when no part of the view
		/// is visible and offsets the rect to the view's position.
		/// </summary>
		public bool GetGlobalVisibleRect (Android.Graphics.Rect? r)
		{
			Fill (r);
			return true;
		}

		public virtual void GetHitRect (Android.Graphics.Rect? outRect) => Fill (outRect);

		public bool GetLocalVisibleRect (Android.Graphics.Rect? r)
		{
			Fill (r);
			return true;
		}

		public virtual void GetWindowVisibleDisplayFrame (Android.Graphics.Rect? outRect) => outRect.Set (0, 0, HeadlessAndroid.DisplayWidth, HeadlessAndroid.DisplayHeight);
		/// <summary>Asks for a draw pass, which runs soon after on the UI thread as on Android.</summary>
		public virtual void Invalidate ()
		{
			if (_drawPosted)
				return;
			_drawPosted = true;
			Post (Draw);
		}

		int _drawnWidth, _drawnHeight;
		bool _drawPosted;
		static Android.Graphics.Canvas _screen;

		/// <summary>The draw pass of an attached view: a size new since the last pass first (OnSizeChanged), then OnDraw onto a canvas nobody looks at.</summary>
		internal void Draw ()
		{
			_drawPosted = false;
			if (!Attached)
				return;
			int w = Width, h = Height, oldw = _drawnWidth, oldh = _drawnHeight;
			if (w != oldw || h != oldh) {
				(_drawnWidth, _drawnHeight) = (w, h);
				OnSizeChanged (w, h, oldw, oldh);
			}
			OnDraw (_screen ??= new Android.Graphics.Canvas (Android.Graphics.Bitmap.CreateBitmap (1, 1, Android.Graphics.Bitmap.Config.Argb8888)));
		}

		protected virtual void OnDraw (Android.Graphics.Canvas canvas) { }
		public virtual bool OnKeyDown (Android.Views.Keycode keyCode, Android.Views.KeyEvent? e) => false;
		protected virtual void OnSizeChanged (int w, int h, int oldw, int oldh) { }
		/// <summary>A clickable view takes the whole gesture and is clicked when the finger lifts.</summary>
		public virtual bool OnTouchEvent (Android.Views.MotionEvent? e)
		{
			if (Click == null && !LongClickable)
				return false;
			if (Enabled && e.Action == MotionEventActions.Up)
				PerformClick ();
			return true;
		}

		/// <summary>A tap: raises Click when the view is enabled.</summary>
		public virtual bool PerformClick ()
		{
			// Android's PerformClick does not look at Enabled; it runs the click listener whenever
			// one is set.
			if (!Enabled || Click == null)
				return false;
			Click (this, EventArgs.Empty);
			return true;
		}

		public bool Post (Action action)
		{
			Looper.MainLooper.Post (action, 0);
			return true;
		}

		public bool PostDelayed (Action action, long delayMillis)
		{
			Looper.MainLooper.Post (action, delayMillis);
			return true;
		}

		public bool RequestFocus ()
		{
			var a = Activity;
			if (a == null || !(Focusable || FocusableInTouchMode) || !Enabled || Visibility != ViewStates.Visible)
				return false;
			if (a.Focus == this)
				return true;
			a.Focus?.ClearFocus ();
			a.Focus = this;
			FocusChange?.Invoke (this, new FocusChangeEventArgs (true, true));
			return true;
		}

		public bool RequestFocusFromTouch () => RequestFocus ();
		/// <summary>
		/// RequestLayout, ScrollTo and ScrollBy do nothing; on Android they schedule a layout pass
		/// or move the content and report the scroll.
		/// </summary>
		public virtual void RequestLayout () { }
		public virtual void ScrollTo (int x, int y) { }
		public virtual void ScrollBy (int x, int y) { }
		public int Top => 0; // headless views have no on-screen position

		public virtual void SetBackgroundColor (Android.Graphics.Color color)
		{
			BackgroundColor = color;
			Background = new Android.Graphics.Drawables.ColorDrawable (color);
		}

		public virtual void SetBackgroundDrawable (Android.Graphics.Drawables.Drawable? background) => Background = background;
		/// <summary>
		/// Only the id is kept; Android loads the resource into Background.
		/// </summary>
		public virtual void SetBackgroundResource (int resid) => BackgroundResource = resid;
		public virtual void SetMinimumHeight (int minHeight) => MinimumHeight = minHeight;
		public virtual void SetMinimumWidth (int minWidth) => MinimumWidth = minWidth;
		public virtual void SetOnKeyListener (Android.Views.View.IOnKeyListener? l) => _keyListener = l;
		public virtual void SetOnLongClickListener (Android.Views.View.IOnLongClickListener? l) => LongClickListener = l;
		public virtual void SetOnTouchListener (Android.Views.View.IOnTouchListener? l) => _touchListener = l;

		public virtual void SetPadding (int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		/// <summary>A key press: the key listener first, then KeyPress, then OnKeyDown.</summary>
		internal bool DispatchKey (KeyEvent e)
		{
			// In Mono.Android, KeyPress and SetOnKeyListener share Android's single key-listener
			// slot, so the last one set replaces the other; here both are kept and run in turn.
			if (_keyListener != null && _keyListener.OnKey (this, e.KeyCode, e))
				return true;
			if (KeyPress != null) {
				var args = new KeyEventArgs (true, e.KeyCode, e);
				KeyPress (this, args);
				if (args.Handled)
					return true;
			}
			return e.Action == KeyEventActions.Down && OnKeyDown (e.KeyCode, e);
		}

		/// <summary>Frames come from the margins the app's layout engine writes into the layout params.</summary>
		internal (int x, int y) Origin => LayoutParameters is ViewGroup.MarginLayoutParams m ? (m.LeftMargin, m.TopMargin) : (0, 0);

		/// <summary>The view sees the event in its own coordinates, and the caller gets it back in its own, as Android's ViewGroup offsets and restores it.</summary>
		internal virtual bool DispatchTouch (MotionEvent e, float left, float top)
		{
			var (x, y) = (e.OffsetX, e.OffsetY);
			e.OffsetX = left;
			e.OffsetY = top;
			try {
				if (_touchListener != null && Enabled && _touchListener.OnTouch (this, e))
					return true;
				if (Touch != null) {
					var args = new TouchEventArgs (true, e);
					Touch (this, args);
					if (args.Handled)
						return true;
				}
				return OnTouchEvent (e);
			} finally {
				(e.OffsetX, e.OffsetY) = (x, y);
			}
		}

		/// <summary>Called when the view joins (true) or leaves (false) a window.</summary>
		internal virtual void OnAttach (bool attached) { }

		internal void DispatchAttach (bool attached)
		{
			OnAttach (attached);
			if (attached)
				Invalidate ();
			if (this is ViewGroup g)
				foreach (var c in g.Children.ToArray ())
					c.DispatchAttach (attached);
		}

		internal void RaiseScrollChange () => ScrollChange?.Invoke (this, new ScrollChangeEventArgs ());

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs (bool handled, bool hasFocus)
			{
				Handled = handled;
				HasFocus = hasFocus;
			}

			public bool Handled { get; set; }
			public bool HasFocus { get; }
		}

		public interface IOnKeyListener : Android.Runtime.IJavaObject
		{
			bool OnKey (Android.Views.View? v, Android.Views.Keycode keyCode, Android.Views.KeyEvent? e);
		}

		public interface IOnLongClickListener : Android.Runtime.IJavaObject
		{
		}

		public interface IOnTouchListener : Android.Runtime.IJavaObject
		{
			bool OnTouch (Android.Views.View? v, Android.Views.MotionEvent? e);
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs (bool handled, Keycode keyCode, KeyEvent e)
			{
				Handled = handled;
				KeyCode = keyCode;
				Event = e;
			}

			public bool Handled { get; set; }
			public Android.Views.Keycode KeyCode { get; }
			public KeyEvent Event { get; }
		}

		public class ScrollChangeEventArgs : EventArgs
		{
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs (bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }
			public Android.Views.MotionEvent Event { get; }
		}
	}

	public abstract class ViewGroup : Android.Views.View, Android.Views.IViewParent
	{
		internal readonly List<View> Children = new List<View> ();

		protected ViewGroup (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		protected ViewGroup (Context context) : base (context) { }
		public virtual int ChildCount => Children.Count;
		public virtual Android.Views.DescendantFocusability DescendantFocusability { get; set; }
		public virtual void AddView (Android.Views.View? child) => AddView (child, -1, child.LayoutParameters);
		public virtual void AddView (Android.Views.View? child, Android.Views.ViewGroup.LayoutParams? @params) => AddView (child, -1, @params);
		public virtual void AddView (Android.Views.View? child, int index) => AddView (child, index, child.LayoutParameters);

		void AddView (View child, int index, LayoutParams lp)
		{
			if (child.Parent != null)
				throw new Java.Lang.IllegalStateException ("The specified child already has a parent. You must call removeView() on the child's parent first.");
			// Android asks the group for default layout params, which subclasses such as
			// LinearLayout set differently; here every group gets WrapContent both ways.
			child.LayoutParameters = lp ?? new LayoutParams (LayoutParams.WrapContent, LayoutParams.WrapContent);
			child.Parent = this;
			Children.Insert (index < 0 ? Children.Count : index, child);
			if (Attached)
				child.DispatchAttach (true);
		}

		public virtual Android.Views.View? GetChildAt (int index) => index >= 0 && index < Children.Count ? Children [index] : null;
		public virtual int IndexOfChild (Android.Views.View? child) => Children.IndexOf (child);
		/// <summary>
		/// Leaves the rect unchanged; Android shifts it by the descendant's offset within this
		/// group.
		/// </summary>
		public void OffsetDescendantRectToMyCoords (Android.Views.View? descendant, Android.Graphics.Rect? rect) { }

		public virtual void RemoveAllViews ()
		{
			foreach (var c in Children.ToArray ())
				RemoveView (c);
		}

		public virtual void RemoveView (Android.Views.View? view)
		{
			if (!Children.Remove (view))
				return;
			if (view.Activity?.Focus is View f && (f == view || f.Root == view))
				f.ClearFocus ();
			bool attached = view.Attached;
			view.Parent = null;
			if (attached)
				view.DispatchAttach (false);
		}

		public virtual void RequestDisallowInterceptTouchEvent (bool disallowIntercept) { }

		internal override View Find (Func<View, bool> match)
		{
			if (match (this))
				return this;
			foreach (var c in Children.ToArray ())
				if (c.Find (match) is View v)
					return v;
			return null;
		}

		internal override bool DispatchTouch (MotionEvent e, float left, float top)
		{
			// Every event is hit-tested anew. Android sends the rest of a gesture to the child
			// that took the down, so here a move or up outside that child goes elsewhere.
			for (int i = Children.Count - 1; i >= 0; i--) {
				var c = Children [i];
				var (x, y) = c.Origin;
				if (c.Visibility == ViewStates.Visible && e.RawX >= left + x && e.RawX < left + x + c.Width && e.RawY >= top + y && e.RawY < top + y + c.Height
					&& c.DispatchTouch (e, left + x, top + y))
					return true;
			}
			return base.DispatchTouch (e, left, top);
		}

		public class LayoutParams : Java.Lang.Object
		{
			public LayoutParams (int width, int height)
			{
				Width = width;
				Height = height;
			}

			public const int MatchParent = -1;
			public const int WrapContent = -2;
			public int Height { get; set; }
			public int Width { get; set; }
		}

		public class MarginLayoutParams : Android.Views.ViewGroup.LayoutParams
		{
			public MarginLayoutParams (int width, int height) : base (width, height) { }
			public int BottomMargin { get; set; }
			public int LeftMargin { get; set; }
			public int RightMargin { get; set; }
			public int TopMargin { get; set; }

			public virtual void SetMargins (int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}

	public enum ViewStates
	{
		Gone = 8,
		Invisible = 4,
		Visible = 0,
	}

	public sealed class ViewTreeObserver : Java.Lang.Object
	{
		readonly List<IOnScrollChangedListener> _scroll = new List<IOnScrollChangedListener> ();

		internal ViewTreeObserver () { }
		public event EventHandler GlobalLayout;
		public void AddOnScrollChangedListener (IOnScrollChangedListener listener) => _scroll.Add (listener);
		public void RemoveOnScrollChangedListener (IOnScrollChangedListener listener) => _scroll.Remove (listener);
		internal void RaiseGlobalLayout () => GlobalLayout?.Invoke (this, EventArgs.Empty);

		public interface IOnScrollChangedListener : Android.Runtime.IJavaObject
		{
			void OnScrollChanged ();
		}
	}

	/// <summary>An activity's window: a decor view holding the content frame (Android.Resource.Id.Content).</summary>
	public class Window : Java.Lang.Object
	{
		internal static readonly IBinder Token = new Binder ();
		readonly DecorViewImpl _decor;

		internal Window (Activity activity)
		{
			_decor = new DecorViewImpl (activity);
			Content = new Android.Widget.FrameLayout (activity) { Id = Android.Resource.Id.Content };
			_decor.AddView (Content, new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		internal Android.Widget.FrameLayout Content { get; }
		internal Android.Graphics.Drawables.Drawable BackgroundDrawable;
		internal int BackgroundResource;
		internal Android.Graphics.Format Format;
		internal SoftInput SoftInputMode;
		public virtual Android.Views.View DecorView => _decor;
		public virtual void SetBackgroundDrawable (Android.Graphics.Drawables.Drawable? drawable) => BackgroundDrawable = drawable;
		public virtual void SetBackgroundDrawableResource (int resId) => BackgroundResource = resId;
		public virtual void SetFormat (Android.Graphics.Format format) => Format = format;
		public virtual void SetSoftInputMode (Android.Views.SoftInput mode) => SoftInputMode = mode;

		internal sealed class DecorViewImpl : Android.Widget.FrameLayout
		{
			internal DecorViewImpl (Activity owner) : base (owner)
			{
				Owner = owner;
			}

			internal Activity Owner { get; }
		}

		sealed class Binder : Java.Lang.Object, IBinder
		{
		}
	}

	public sealed class WindowInsets : Java.Lang.Object
	{
		internal WindowInsets () { }
		/// <summary>
		/// Always false with zero insets; Android reports the window's system bar insets.
		/// </summary>
		public bool HasInsets => false;
		public int StableInsetBottom => 0;
		public int StableInsetLeft => 0;
		public int StableInsetRight => 0;
		public int StableInsetTop => 0;
	}
}
