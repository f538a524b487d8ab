/*
 * Builds a vertical Android form widget for a media question: capture, choose and clear buttons,
 * an info line, an image preview and, when the view model has geo data, a geo text line. Each
 * child view is registered with BindingHelper under a string key. Once all are registered, the
 * view model is asked to raise every bound property, so the views receive their initial state.
 * Long presses and the read-only state are routed to the image view, and Dispose releases every
 * child view.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Synotec.Droid.Listeners;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Models;
using Synotec.Mobile.Services;
using Synotec.Mobile.Services.Local;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels;
using Synotec.Mobile.ViewModels.FormWidgets;
using Java.IO;

namespace Synotec.Droid.Widgets
{
	public class GalleryMediaWidget : QuestionWidget<GalleryMediaWidgetVM>, IDisposable
    {
		/// <summary>
		/// Child views are created once in the constructor; _GeoTextView stays null unless
		/// HasGeoData was true at construction.
		/// </summary>
		ImageView _ImageView;
		TextView _InfoTextView;
		TextView _GeoTextView;
		Button _CaptureButton;
		Button _ChooseButton;
		Button _ClearBtn;
		
		
        
		public GalleryMediaWidget (Android.App.Activity context, GalleryMediaWidgetVM viewmodel) : base(context, viewmodel)
        {
            Orientation = Android.Widget.Orientation.Vertical;

			// Capture and Clear get the red background color, while Choose uses the button
			// overload without a color argument.
			_CaptureButton = LayoutUtils.GetGradientButton(this.Context, DroidUtils.ToColor(AppConfig.Styles.Color_RedBtnBg), ViewModel.DisplaySmall, Color.White);
			BindingHelper.RegisterView("Capture", _CaptureButton);

			_ChooseButton = LayoutUtils.GetGradientButton(this.Context, ViewModel.DisplaySmall, Color.White);
            BindingHelper.RegisterView("Choose", _ChooseButton);

            _ClearBtn = LayoutUtils.GetGradientButton(this.Context, DroidUtils.ToColor(AppConfig.Styles.Color_RedBtnBg), ViewModel.Clear_IsSmall, Color.White);
            BindingHelper.RegisterView("Clear", _ClearBtn);

            AddView(_CaptureButton);
            AddView(_ChooseButton);
            // Clear sits alone in a horizontal row built by the base class helper, placed below
            // the two stacked buttons.
            AddViewsToHorizontalLayout(new System.Collections.Generic.List<View>() { _ClearBtn }, null);

			_InfoTextView = new TextView(context);
			_InfoTextView.TextSize = AppConfig.Styles.FontSize_S;
			_InfoTextView.SetPadding(DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10), 0);
			_InfoTextView.SetHorizontallyScrolling(false);
			_InfoTextView.SetTypeface (null, TypefaceStyle.Italic);
			_InfoTextView.SetTextColor(DroidUtils.ToColor(AppConfig.Styles.Color_TextMediumDark));
			_InfoTextView.Gravity = GravityFlags.CenterHorizontal;
			BindingHelper.RegisterView ("Info", _InfoTextView);
			AddView(_InfoTextView);

			_ImageView = new ImageView (Context);
			_ImageView.SetImageBitmap(null);
			_ImageView.SetPadding(DroidUtils.Dps(5), DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10));
			// The image width is 60% of the screen width, so a 1080 px wide screen gives 648 px,
			// with height wrapping the content.
			using (var imageLayoutParams = new LinearLayout.LayoutParams((int)(AppConfig.DeviceInfo.ScreenWidth * 0.6), ViewGroup.LayoutParams.WrapContent))
			{
				imageLayoutParams.Gravity = GravityFlags.Top | GravityFlags.CenterHorizontal;
				_ImageView.LayoutParameters = imageLayoutParams;
			}

			// With a fixed width, adjusting view bounds lets the height follow the bitmap's aspect
			// ratio.
			_ImageView.SetAdjustViewBounds(true);
			BindingHelper.RegisterView ("ImageDisplay", _ImageView);
			AddView(_ImageView);
			
			if(ViewModel.HasGeoData)
			{
				// The image's bottom padding drops from 10 dp to 5 dp because the geo text follows
				// directly below it.
				_ImageView.SetPadding(DroidUtils.Dps(5), DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(5));

				_GeoTextView = new  TextView (Context) { };
				// The geo text is one sp smaller than the base class answer font size.
				_GeoTextView.SetTextSize (Android.Util.ComplexUnitType.Sp, this._AnswerFontSize - 1);
				_GeoTextView.Gravity = GravityFlags.Center;
				_GeoTextView.SetPadding(DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10));

				_GeoTextView.SetTextColor(DroidUtils.ToColor(AppConfig.Styles.Color_Hyperlink));

				BindingHelper.RegisterView ("Geo", _GeoTextView);
				AddView(_GeoTextView);
			}
			

			// This runs last so that every view registered above receives its starting value.
			ViewModel.RaiseAllBindPropertiesChanged();
        }

		/// <summary>
		/// The listener goes to the image view only, not to the widget itself; the null check
		/// covers calls after Dispose has cleared the field.
		/// </summary>
		public override void SetOnLongClickListener(View.IOnLongClickListener l)
		{
			if (_ImageView != null)
			{
				_ImageView.SetOnLongClickListener (l);
			}
		}

		/// <summary>
		/// The image view also holds the long-click listener, so its pending press is cancelled as
		/// well.
		/// </summary>
		public override void CancelLongPress()
		{
			base.CancelLongPress ();

			if (_ImageView != null) {
				_ImageView.CancelLongPress ();
			}
		}

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);
            // The base class handles the change first, and only IsReadOnly is handled here, by
            // disabling the image while it is true.
            if(e.PropertyName == "IsReadOnly" && _ImageView != null)
            {
                _ImageView.Enabled = !ViewModel.IsReadOnly;
            }
        }
        
		/// <summary>
		/// After the base disposal, each child is disposed and its field set to null, so the null
		/// guards above skip them afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			_ImageView.DisposeIfNotNull();
			_ImageView = null;
			_InfoTextView.DisposeIfNotNull();
			_InfoTextView = null;
			_GeoTextView.DisposeIfNotNull();
			_GeoTextView = null;
			_CaptureButton.DisposeIfNotNull();
			_CaptureButton = null;
			_ChooseButton.DisposeIfNotNull();
			_ChooseButton = null;
			_ClearBtn.DisposeIfNotNull();
			_ClearBtn = null;
		}
	}
}
