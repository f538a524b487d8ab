using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Synotec.Common;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Presenters;
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Droid;
using Synotec.Droid.Utils;
using Synotec.Droid.Abstraction;
using Synotec.Droid.UI;
using Android.Graphics;
using System;
using Android.Util;

namespace Synotec.Droid.Activities
{
	/// <summary>
	/// Form screen. Horizontal swipes move between pages, and results from external capture
	/// activities are passed back to the waiting widget.
	/// </summary>
	[Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class FormActivity : ShelledActivityBase<FormPR>, GestureDetector.IOnGestureListener
	{
		#region Constants and Fields

		public bool IgnoreTouches { get; set; }
		/// <summary>The page view that holds the questions.</summary>
		public View CurrentView => RootView;

		/// <summary>Scrolls the nearest scroll view around the widget so the widget is at its top.</summary>
		public void ScrollTo(View view)
		{
			for (var p = view.Parent as View; p != null; p = p.Parent as View)
				if (p is ScrollView sv) { sv.ScrollTo(0, view.Top); return; }
		}

		/// <summary>
		/// Minimum horizontal fling speed in pixels per second; slower flings are ignored.
		/// </summary>
		private const int SWIPE_THRESHOLD_VELOCITY = 200;
		/// <summary>
		/// Horizontal pixels per inch from the real display metrics. One inch of horizontal travel
		/// turns the page; with Xdpi 420 that is 420 px, and vertical drift may reach 210 px.
		/// </summary>
		int _pixelsPerInch;
		GestureDetector _gestureDetector;
		#endregion //Constants and Fields

		#region Initialization

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.NoCardBackground = true;

			//If you want page navigation that takes labels and instructions into account for swiping, use DensityDpi...
			//... whereas if you want swipe navigation regardless of labels--which we do for now--instead use the follwing
			using (var metrics = new DisplayMetrics())
			{
				this.WindowManager.DefaultDisplay.GetRealMetrics(metrics);
				this._pixelsPerInch = (int)metrics.Xdpi;
			}
			this._gestureDetector = new GestureDetector(this, this);
		}

		/// <summary>
		/// Tag and barcode intents go to NFCManager only while a widget waits for a result.
		/// Otherwise they are dropped.
		/// </summary>
		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);

			//This is in a base method but is only required for forms to assist with 1dBarcode and NFC reading
			if (Presenter.FindWaitingWidget() == null)
				return;

			var deviceManager = (AppConfig.DeviceInfo as Device)?.NFCManager;
			deviceManager?.HandleIntent(intent);
		}

		#endregion //Initialization

		#region GestureDetector

		/// <summary>
		/// All touches are consumed until the presenter has a model. After that, the gesture
		/// detector sees every event first, and a handled fling is not passed on to the views.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent mv)
		{
			if (this.Presenter?.Model == null)
				return true;

			var x = this._gestureDetector.OnTouchEvent(mv);
			return x ? x : base.DispatchTouchEvent(mv);
		}

		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			if (this.IgnoreTouches)
				return false;

			try
			{
				// bottom tab height
				var pxHeight = DroidUtils.Dps(40); // 30dps element + 5dps top and bottom
				if (this.Presenter.Page.PagesTab.Visible)
					pxHeight += DroidUtils.Dps(80); // 70dps element + 5dps top and bottom

				if (e1.GetY() < pxHeight)
					return false; // Touch started in tab bar area.

				if (Math.Abs(e1.GetY() - e2.GetY()) > _pixelsPerInch / 2) // Ensures vertical displacement is not too much and allows swipe to be slightly vertical.
					return false;

				if (Math.Abs(velocityX) < SWIPE_THRESHOLD_VELOCITY) // Takes care of slow swipes like column button swipes.
					return false;

				// Right-to-left travel of more than an inch moves forward, and left-to-right moves
				// back. The fling is consumed even when there is no next or previous page.
				if (e1.GetX() - e2.GetX() > _pixelsPerInch)
				{
					if (this.Presenter.ShowNext)
						this.Presenter.MoveNext();
					return true;
				}
				else if (e2.GetX() - e1.GetX() > _pixelsPerInch)
				{
					if (this.Presenter.ShowPrevious)
						this.Presenter.MovePrevious();
					return true;
				}
			}
			catch { }
			// Errors and short or slow flings return false, so the touch still reaches the views.
			return false;
		}

		public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			return false;
		}
		#endregion //GestureDetector

		//This is in a base method but is only required for forms to assist with 1dBarcode and NFC reading
		protected override void OnPause()
		{
			// NFCManager's adapter dispatch is turned off before base.OnPause, which turns off the
			// activity's own adapter.
			var deviceManager = (AppConfig.DeviceInfo as Device)?.NFCManager;
			if (deviceManager?.NfcAdapter != null)
				deviceManager.NfcAdapter.DisableForegroundDispatch(this);

			base.OnPause();
		}

		#region GestureDetector

		public bool OnDown(MotionEvent e) { return false; }

		public bool OnSingleTapUp(MotionEvent e)
		{
			return false;
		}
		public void OnLongPress(MotionEvent e) { }
		public void OnShowPress(MotionEvent e) { }


		#endregion //GestureDetector

		#region ExternalResult Handling

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			//Called when a wrapped intent returns. It handles the result of various 
			//activities that this app has launched outside of its scope: example--capturing an image with the camera app.
			//We basically treat this as an intercepter and pass checked back to the widget objects so they behave the same
			//as if they had captured their external results internally

			var fromView = (AppView)requestCode;

			if (resultCode == Result.Canceled)
			{
				//if the client cancelled out of the camera...
				//...then need to nullify whatever external result the target form element might've been expecting
				this.Presenter.HandleExternalResult(fromView, null);
				return;
			}

			var loadingText = AppStrings.Current.Loading;

			var captureGeo = false;
			// Only image, gallery and gallery-media widgets can request geo. If no position is
			// known yet, the busy text says GPS is being captured.
			var geoWidget = this.Presenter.FindWaitingWidget();
			if (geoWidget is ImageWidgetPR imgw)  //if ImageElement, NidFCaptureActivity, or FileCaptureActivity
				captureGeo = imgw.IncludeGeo;
			if (geoWidget is GalleryWidgetPR galw)
				captureGeo = galw.IncludeGeo;
			if (geoWidget is GalleryMediaWidgetPR galMediaw)
				captureGeo = galMediaw.IncludeGeo;

			if (captureGeo && AppConfig.Geo.LastPosition == null)
				loadingText = AppStrings.Current.CapturingGPS;

			var imgResizeTo = this.Presenter.ImgResizeTo;

			this.Presenter.SetBusy(true, loadingText);

			//Needs to be in a background thread. Found that when user has slow network connection
			//after the photo has been taken, the app would get backgrounded and remain in that transition
			//state losing its UI reference when the photos were being resized here. Putting this into a background
			//thread solves thid issue because the BgWorker will stay alive. 
			//Update: This could be having memory overload due to backgrounding the app while photos are being processed
			this.Presenter.BgWorker?.Schedule(() =>
			{
				// Results and errors go through the handlers below. They fall back to navigation's
				// current FormPR when Presenter is null.
				DroidUtils.ProcessActivityResult(fromView, data, this, this.HandleExternalResultInPR, this.HandleExternalResultError, imgResizeTo, captureGeo);
			}, false);
		}

		/// <summary>
		/// A failure while applying a capture ends the form with a critical error. It does nothing
		/// when there is no presenter.
		/// </summary>
		protected void HandleExternalResultError(string errorMessage)
		{
			var curPresenter = Presenter ?? AppConfig.Navigation.CurrentPresenter as FormPR;
			if (curPresenter == null)
				return;
			//this should be a critical error to close out this form due to possible corruption because if loading failed that could leave form in a bad state
			curPresenter.ShowCriticalError(errorMessage, null);
		}

		/// <summary>
		/// Passes the result to this form's presenter, or else to the current FormPR. The result is
		/// dropped when neither exists.
		/// </summary>
		protected void HandleExternalResultInPR(AppView fromView, object result)
		{
			var curPresenter = Presenter ?? AppConfig.Navigation.CurrentPresenter as FormPR;
			if (curPresenter == null)
				return;
			curPresenter.HandleExternalResult(fromView, result);
		}

		#endregion //ExternalResult Handling
	}
}
