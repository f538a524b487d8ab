/*
 * Captures a signature on a DrawView shown in a white, grey-bordered frame, with a Clear button
 * row above it. Strokes and clears on the canvas raise DrawUpdate. On the UI thread,
 * HandleDrawUpdate either clears the stored data or writes the canvas bitmap as a PNG to
 * SignatureFilePath and passes that path to the view model. Changes to the view model come back
 * through OnViewModelPropertyChanged. Image path changes reload the canvas, but only when the path
 * differs from _lastImgPath. Read-only flags and the clear button's visibility are also updated
 * there. While a finger is down on the canvas, the form activity is told to ignore touches.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Droid.Views;
using Synotec.Droid.UI;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Mobile.Workers;
using Activity = Android.App.Activity;

namespace Synotec.Droid.Widgets
{

    public class SignatureWidget : QuestionWidget<SignatureWidgetVM>
    {
        private Button _ClearBtn;

        DrawView _DrawView;
        //tracks the last binary path, so we know when to update the view
        string _lastImgPath;

		//used to cancel the draw update each rerender
	    bool _handlingUpdate;

        public SignatureWidget(Activity context, SignatureWidgetVM viewmodel) : base(context, viewmodel)
        {
            _ClearBtn = LayoutUtils.GetGradientButton(Context, AppConfig.Styles.Color_RedBtnBg.ToColor(), ViewModel.DisplaySmall);
            BindingHelper.RegisterView("Clear", _ClearBtn);
			
			var _bottomLayout = new System.Collections.Generic.List<View>() { _ClearBtn };
            AddViewsToHorizontalLayout(_bottomLayout);

			// Called once here and again on every Clear_Visible change.
			if (!ViewModel.HasHeaderText)
			{
				//if there is no header, then we want the clear button to show in its place
				_HeaderLayout.Visibility = _ClearBtn.Visibility;
			}

            using (var signatureLayout = new LinearLayout(context))
            {
	            signatureLayout.SetPadding(DroidUtils.Dps(2), DroidUtils.Dps(2), DroidUtils.Dps(2), DroidUtils.Dps(2));
				using (var signatureView_lp = LayoutUtils.LayoutWrapWidthWrapHeight())
                {
                    signatureView_lp.Gravity = GravityFlags.CenterHorizontal;
                    signatureView_lp.BottomMargin = signatureView_lp.TopMargin = DroidUtils.Dps(10);

                    signatureLayout.LayoutParameters = signatureView_lp;
                }

	            using (var bg = LayoutUtils.GetCustomBackground(Android.Graphics.Color.White.ToArgb(), Mobile.UI.CornerRadius.None, DroidUtils.ToColor("#dddddd"), DroidUtils.Dps(2)))
	            {
		            signatureLayout.Background = bg;
	            }

                // The DrawView starts from the current BinaryPath and uses the view model's
                // signature colour.
                _DrawView = new DrawView(Context, ViewModel.BinaryPath, null, ViewModel.SignatureColor);

                using (var drawView_lp = LayoutUtils.LayoutWrapWidthWrapHeight())
                {
                    // The canvas width is the screen width minus a fraction: 0.2 on tablets, 0.3
                    // in landscape and 0.11 otherwise. The height is width / 2.3. For example, a
                    // 1080-wide portrait phone gives (int)(1080 × 0.89) = 961 wide and (int)(961 /
                    // 2.3) = 417 high.
                    double multi = AppConfig.DeviceInfo.IsTablet ? .2 : (AppConfig.DeviceInfo.IsLandscape ? .3 : .11);
                    var newWidth = (int)(AppConfig.DeviceInfo.ScreenWidth * (1 - multi));
                    var newHeight = (int)(newWidth / 2.3);
	                drawView_lp.Height = newHeight;
	                drawView_lp.Width = newWidth;

                    _DrawView.LayoutParameters = drawView_lp;
                }

                _DrawView.DrawUpdate += HandleDrawUpdate;
	            _DrawView.TouchAction = this.HandleTouch;
				signatureLayout.AddView(_DrawView);

                AddView(signatureLayout);
            }
            
            ViewModel.RaiseAllBindPropertiesChanged();
        }

	    /// <summary>
	    /// Down sets IgnoreTouches and Up or Cancel clears it. Other actions such as Move leave it
	    /// unchanged, and without a FormEntryActivity nothing happens.
	    /// </summary>
	    void HandleTouch(MotionEventActions action)
	    {
		    if (FormEntryActivity == null) return;
		    if (action == MotionEventActions.Down)
		    {
			    FormEntryActivity.IgnoreTouches = true;
		    }
		    else if (action == MotionEventActions.Up || action == MotionEventActions.Cancel)
		    {
			    FormEntryActivity.IgnoreTouches = false;

		    }
		}


		protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);

            if (e.PropertyName == "SignatureImage_Visible")
            {
                if (!ViewModel.SignatureImage_Visible && _DrawView != null)
                    _DrawView.ClearCanvas(true);
            }
            else if (e.PropertyName == "IsReadOnly")
            {
	            // The canvas is read-only if either the whole widget or the signature image is
	            // read-only. The same rule is used for SignatureImage_ReadOnly below.
	            if (_DrawView != null) _DrawView.IsReadOnly = ViewModel.IsReadOnly || ViewModel.SignatureImage_ReadOnly;
            }
            else if (e.PropertyName == "Clear_Visible" && _ClearBtn != null)
            {
	            _ClearBtn.Visibility = ViewModel.Clear_Visible ? ViewStates.Visible : ViewStates.Gone;
				//if there is no header, then we want the clear button to show in its place
				if (!ViewModel.HasHeaderText)
					_HeaderLayout.Visibility = _ClearBtn.Visibility;
            }
	        else if (e.PropertyName == "SignatureImage_ReadOnly" && _DrawView != null)
	        {
		        _DrawView.IsReadOnly = ViewModel.IsReadOnly || ViewModel.SignatureImage_ReadOnly;
	        }
			else if (e.PropertyName == "BinaryPath" 
				|| e.PropertyName == "ShowIcon")
			{
				// When a signature icon is set, its custom icon path replaces BinaryPath. The
				// result is compared with _lastImgPath so the same image is not loaded twice, and
				// a path equal to the last one, including null after null, is skipped.
				var path = ViewModel.SignatureIcon.HasValue ? FileLoader.GetCustomIconPathIfExists(ViewModel.SignatureIcon.ToString()) : ViewModel.BinaryPath; 
				if (_lastImgPath == path || _DrawView == null)
					return;
				_lastImgPath = path;
				_DrawView.UpdateImage(_lastImgPath);
			}
		}

        private void HandleDrawUpdate(object sender, EventArgs e)
        {
	        // The canvas is read and the view model updated on the UI thread.
	        Activity?.RunOnUiThread(() =>
	        {
				//for now, do this to prevent some kind of weird megaloop issue
				if (ViewModel == null && _DrawView != null)
					_DrawView.DrawUpdate -= HandleDrawUpdate;

		        // _handlingUpdate makes a DrawUpdate raised while a save is still running get
		        // dropped instead of saving again.
		        if (ViewModel?.Model == null || _DrawView == null || _handlingUpdate)
			        return;
		        // Only a stroke or a clear needs saving.
		        if (_DrawView.DrawOccurred == false && _DrawView.ClearOccurred == false)
			        return;
		        _handlingUpdate = true;
		        try
		        {
			        // A clear wins when both flags are set, and the stored binary data is reset to
			        // null.
			        if (_DrawView.ClearOccurred)
			        {
				        ViewModel.SetBinaryData(null);
				        
			        }
			        else
			        {
				        // The canvas bitmap is written as a PNG to the view model's signature
				        // file, and that path is then handed to HandleDrawing.
				        using (var filePath = Mobile.AppConfig.FileSystem.FileOpen(ViewModel.SignatureFilePath, FileMode.OpenOrCreate))
				        {
					        _DrawView.CaptureBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, filePath);
					        filePath.Close();
				        }
				        ViewModel.HandleDrawing(ViewModel.SignatureFilePath);
			        }
		        }
		        finally
		        {
			        // Resetting in finally means a failed write does not block every later save.
			        _handlingUpdate = false;
		        }
			});
        }



        /// <summary>
        /// Only the Clear button passes long clicks on; the drawing canvas keeps its own touch
        /// handling.
        /// </summary>
        public override void SetOnLongClickListener(View.IOnLongClickListener l)
        {
            if (_ClearBtn != null)
                _ClearBtn.SetOnLongClickListener(l);
        }


        public override void CancelLongPress()
        {
			base.CancelLongPress();
			if (_ClearBtn != null)
	        {
		        _ClearBtn.CancelLongPress();
	        }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // DrawUpdate is unhooked before the canvas is disposed, so the canvas no longer calls
            // into this widget.
            if (_DrawView != null) _DrawView.DrawUpdate -= this.HandleDrawUpdate;
            _DrawView.DisposeIfNotNull();
            _DrawView = null;

            _ClearBtn.DisposeIfNotNull();
            _ClearBtn = null;
        }
    }
}
