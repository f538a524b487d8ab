using System;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Presenters;
using Synotec.Droid.Utils;
using Types = Synotec.Common.Types;

namespace Synotec.Droid.Activities
{
	/// <summary>
	/// Hosts the view of a page presenter and resizes the page to the visible display frame
	/// </summary>
	public abstract class ShelledActivityBase<T> : ShelledActivityBase where T : class
	{
		public T Presenter => IPresenter as T;
		public T ViewModel => IViewModel as T;

		// GetChildAt() is problematic as the root may not be same as ParentView
		public override FrameLayout RootView => WindowRoot.FindViewWithTag<FrameLayout>("ROOT");

		/// <summary>
		/// The page is tagged "ROOT" so RootView can find it. A focusable dummy view takes the
		/// initial focus, so no input field grabs it.
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var viewNative = IPresenter.VPage.ToNative();
			viewNative.Tag = "ROOT"; // important to use ParentView.FindViewWithTag<FrameLayout>() instead of GetChildAt(0) 
			// AdjustResize shrinks the window for the keyboard, and the global layout handler then
			// resizes the page.
			Window.SetSoftInputMode(SoftInput.AdjustResize);
			FocusableDummyView = new LinearLayout(this);
			FocusableDummyView.Focusable = true;
			FocusableDummyView.FocusableInTouchMode = true;
			if (CurrentFocus == null)
				FocusableDummyView.RequestFocus();
			WindowRoot.AddView(FocusableDummyView);
			WindowRoot.AddView(viewNative);
			WindowRoot.ViewTreeObserver.GlobalLayout += CheckIfVisibleScreenSizeChanged;
		}

		public override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			((Abstraction.Device) AppConfig.DeviceInfo).SetDisplayInfo(this);
			IPresenter?.SetPageDimensions();
		}

		/// <summary>
		/// Resizes the page to the visible frame in dps. Changes under 5 dp are ignored to avoid
		/// layout loops.
		/// </summary>
		public void CheckIfVisibleScreenSizeChanged(object sender, EventArgs e)
		{
			try
			{
				var rect = new Android.Graphics.Rect();
				WindowRoot.GetWindowVisibleDisplayFrame(rect);
				var height = DroidUtils.ToDps(rect.Height());
				if (Math.Abs(IPresenter.VPage.Flex.Height - height) < 5f)
					return;
				IPresenter.VPage.Flex.SetBounds(DroidUtils.ToDps(WindowRoot.Width), height, null);
			}
			catch
			{
				// ignore. not the end of the world
			}
		}

		protected override void OnResumeInternal()
		{
			if (!_ignoreResume)
				IPresenter.VPage.AssignHost(this);
			base.OnResumeInternal();
		}

		protected override void OnDestroy()
		{
			// Unsubscribes here because the handler was added in OnCreate.
			WindowRoot.ViewTreeObserver.GlobalLayout -= CheckIfVisibleScreenSizeChanged;
			base.OnDestroy();
		}
	}
}
