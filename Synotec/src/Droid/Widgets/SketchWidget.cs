/*
 * Builds the Android view for a sketch question from four children: a capture button, a clear
 * button, an italic info line and an image view. Each child is registered with the BindingHelper
 * under "Capture", "Clear", "Info" or "ImageDisplay" so that view-model changes reach it. The
 * constructor adds every view first and only then raises all bind properties, which pushes the
 * current view-model state into the registered views. On each property change the base handler and
 * binding run first; this class then applies the read-only state and, when the view model supplies
 * an icon, replaces the image with that icon.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Models.FormWidgetModels;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZXing.Mobile;
using GC = System.GCCollectionMode;
using Model = Synotec.Mobile.Models.FormWidgetModels;

namespace Synotec.Droid.Widgets
{
    public class SketchWidget : QuestionWidget<SketchWidgetVM>
    {
        #region FIELDS

        private Button _CaptureButton;
        private Button _ClearBtn;
        private ImageView _ImageView;
		private TextView _InfoTextView;
        #endregion
        /// <summary>
        /// The capture button's size follows DisplaySmall while the clear button's size follows
        /// Clear_IsSmall, so the two buttons can end up with different sizes.
        /// </summary>
        public SketchWidget(Activity context, SketchWidgetVM viewmodel)
            : base(context, viewmodel)
        {
            //register capture button
            _CaptureButton = LayoutUtils.GetGradientButton(this.Context, DroidUtils.ToColor(AppConfig.Styles.Color_RedBtnBg), ViewModel.DisplaySmall); ;
            BindingHelper.RegisterView("Capture", _CaptureButton);
           
			//register clear button
			_ClearBtn = LayoutUtils.GetGradientButton(this.Context, DroidUtils.ToColor(AppConfig.Styles.Color_RedBtnBg), ViewModel.Clear_IsSmall); ;
			BindingHelper.RegisterView("Clear", _ClearBtn);

			//determine button layout
			if (ViewModel.DisplayHorizontal)
            {
                // Horizontal display puts both buttons side by side in one row; otherwise the
                // capture button takes its own row and the clear button sits alone in a horizontal
                // row beneath it.
                this.AddViewsToHorizontalLayout(new List<View>() { _CaptureButton, _ClearBtn });
            }
            else
            {
                this.AddView(_CaptureButton);
                this.AddViewsToHorizontalLayout(new List<View>() { _ClearBtn });
            }

			_InfoTextView = new TextView(context);
			_InfoTextView.TextSize = AppConfig.Styles.FontSize_S;
			_InfoTextView.SetPadding(DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10), 0);
			_InfoTextView.SetHorizontallyScrolling(false);
			_InfoTextView.SetTypeface(null, TypefaceStyle.Italic);
			_InfoTextView.SetTextColor(DroidUtils.ToColor(AppConfig.Styles.Color_TextMediumDark));
			_InfoTextView.Gravity = GravityFlags.CenterHorizontal;

			BindingHelper.RegisterView("Info", _InfoTextView);
			this.AddView(_InfoTextView);

			_ImageView = new ImageView(this.Context);
			// The image view's tag refers back to this widget until Dispose sets it to null.
			_ImageView.Tag = this;
			_ImageView.SetImageBitmap(null);
			_ImageView.SetPadding(DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10));
			_ImageView.SetAdjustViewBounds(true);
			BindingHelper.RegisterView("ImageDisplay", _ImageView);
			this.AddView(_ImageView);

			//inital set
			ViewModel.RaiseAllBindPropertiesChanged();
        }
      
        /// <summary>
        /// Only the capture button and the image view receive the listener; base is not called, so
        /// the layout itself, the clear button and the info text get none.
        /// </summary>
        public override void SetOnLongClickListener(View.IOnLongClickListener l)
        {
            if (_CaptureButton != null)
            {
                _CaptureButton.SetOnLongClickListener(l);
            }
            if (_ImageView != null)
            {
                _ImageView.SetOnLongClickListener(l);
            }
        }

        public override void CancelLongPress()
        {
            base.CancelLongPress();

            if (_CaptureButton != null)
            {
                _CaptureButton.CancelLongPress();
            }
            if (_ImageView != null)
            {
                _ImageView.CancelLongPress();
            }
        }

        /// <summary>
        /// Hands the image view to DroidUtils.RecycleBitmap; once Dispose has set the field to null
        /// this does nothing.
        /// </summary>
        public void ClearImage()
        {
            if (_ImageView != null)
            {
                DroidUtils.RecycleBitmap(_ImageView);
            }
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);

            // On an IsReadOnly change the image view's enabled state depends only on whether an
            // icon is set: enabled without one, disabled with one.
            if (e.PropertyName == "IsReadOnly")
            {
                if (_ImageView != null)
                    _ImageView.Enabled = ViewModel.ImageDisplay_Icon.HasValue == false;
            }
            

            // This runs after the base handler, so for ImageDisplay_ImagePath and ShowIcon changes
            // the icon drawable is the last image set whenever ImageDisplay_Icon has a value, and
            // the view is forced visible.
            if (ViewModel.ImageDisplay_Icon.HasValue)
            {
                if (e.PropertyName == "ImageDisplay_ImagePath" || e.PropertyName == "ShowIcon")
                {
                     var drawable = DroidImageLoader.GetIconImage(ViewModel.ImageDisplay_Icon.Value, true, null);
                    _ImageView.SetImageDrawable(drawable);
                    _ImageView.Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// The bitmap is released and the tag cleared before the child views are disposed; each
        /// field is then set to null so later calls such as ClearImage see no view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            ClearImage();
            if (_ImageView != null)
            {
                _ImageView.Tag = null;
            }
            _ImageView.DisposeIfNotNull();
            _ImageView = null;
            _CaptureButton.DisposeIfNotNull();
            _CaptureButton = null;
            _InfoTextView.DisposeIfNotNull();
            _InfoTextView = null;

            _ClearBtn.DisposeIfNotNull();
            _ClearBtn = null;
        }
    }
}
