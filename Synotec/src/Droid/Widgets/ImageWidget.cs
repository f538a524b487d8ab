/*
 * Builds the form question that takes a picture: capture, choose and clear buttons, an italic info
 * line, an image view and, when the view model sets IncludeGeo, a hyperlink-coloured geo line.
 * Each control is registered with BindingHelper under a name that matches a view-model property
 * prefix, such as "ImageDisplay" for ImageDisplay_Icon. The constructor ends by asking the view
 * model to raise its bound properties once every view exists. After that, property changes swap
 * the image for an icon or change its enabled state, long presses are routed to the image, and
 * Dispose releases the bitmap before the views.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using Synotec.Mobile.Interfaces;

using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Droid.Activities;
using Synotec.Droid.Utils;
using Java.IO;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;

namespace Synotec.Droid.Widgets
{
    public class ImageWidget : QuestionWidget<ImageWidgetVM>
	{
		#region UI

		Button _CaptureButton;
		Button _ChooseButton;
	    Button _ClearBtn;

		ImageView _ImageView;
	    TextView _InfoTextView;
		TextView _GeoTextView;

		#endregion

		public ImageWidget(Activity context, ImageWidgetVM viewmodel)
			: base(context, viewmodel)
		{
			Orientation = Orientation.Vertical;

		    // Capture and Clear get the red button background, while Choose is built without a
		    // colour argument.
		    _CaptureButton = LayoutUtils.GetGradientButton(
                Context,
                AppConfig.Styles.Color_RedBtnBg.ToColor(),
                ViewModel.DisplaySmall
                );

		    BindingHelper.RegisterView("Capture", _CaptureButton);		    

			_ChooseButton = LayoutUtils.GetGradientButton(
                Context,
                ViewModel.DisplaySmall
                );

		    BindingHelper.RegisterView("Choose", _ChooseButton);            

		    _ClearBtn = LayoutUtils.GetGradientButton(
                Context,
                AppConfig.Styles.Color_RedBtnBg.ToColor(),
                ViewModel.Clear_IsSmall
                );

		    BindingHelper.RegisterView("Clear", _ClearBtn);

			// In horizontal mode all three buttons share one row in the header. Otherwise Capture
			// and Choose stack down the widget and only Clear goes into the header row.
			if (ViewModel.DisplayHorizontal)
			{
                var views = new List<View> { _CaptureButton, _ChooseButton, _ClearBtn };

			    this.AddViewsToHorizontalLayout(views);
			}
			else
			{
			    this.AddView(_CaptureButton);
				this.AddView(_ChooseButton);
				
			    this.AddViewsToHorizontalLayout(new List<View>{_ClearBtn});
			}			


		    _InfoTextView = new TextView(context);
            _InfoTextView.TextSize = AppConfig.Styles.FontSize_S;
            _InfoTextView.SetPadding(10.Dps(), 10.Dps(), 10.Dps(), 0);
            _InfoTextView.SetHorizontallyScrolling(false);
            _InfoTextView.SetTypeface(null, TypefaceStyle.Italic);
            _InfoTextView.SetTextColor(AppConfig.Styles.Color_TextMediumDark.ToColor());
		    _InfoTextView.Gravity = GravityFlags.CenterHorizontal;
		    BindingHelper.RegisterView("Info", _InfoTextView);
            this.AddView(_InfoTextView);

		    _ImageView = new ImageView(Context);
            _ImageView.SetImageBitmap(null);
            _ImageView.SetPadding(5.Dps(), 10.Dps(), 10.Dps(), 10.Dps());
            // The image width is 60% of the screen width, so a width of 1080 gives 648, and the
            // height wraps the content.
            using (var lp = new LinearLayout.LayoutParams((int)(AppConfig.DeviceInfo.ScreenWidth * .6), LinearLayout.LayoutParams.WrapContent))
            {
                lp.Gravity = GravityFlags.Top | GravityFlags.CenterHorizontal;
                _ImageView.LayoutParameters = lp;
            }
            _ImageView.SetAdjustViewBounds(true);
            BindingHelper.RegisterView("ImageDisplay", _ImageView);
            this.AddView(_ImageView);

		    if (ViewModel.IncludeGeo)
            {
                // When the geo line follows, the image's bottom padding shrinks from 10dp to 5dp
                // so the line sits closer to the picture.
                _ImageView.SetPadding(5.Dps(), 10.Dps(), 10.Dps(), 5.Dps());
                _GeoTextView = new TextView(Context);                
                // The geo text is one unit smaller than _AnswerFontSize, which the base class sets
                // to the medium font size.
                _GeoTextView.SetTextSize(ComplexUnitType.Dip, _AnswerFontSize - 1);
                _GeoTextView.Gravity = GravityFlags.Center;
                _GeoTextView.SetPadding(10.Dps(), 10.Dps(), 10.Dps(), 10.Dps());
                _GeoTextView.SetTextColor(AppConfig.Styles.Color_Hyperlink.ToColor());
                BindingHelper.RegisterView("Geo", _GeoTextView);
                this.AddView(_GeoTextView);
            }			
            
			// This runs last so that every named view is already registered when the initial
			// values arrive.
			ViewModel.RaiseAllBindPropertiesChanged();
		}

        /// <summary>
        /// The base is not called, so long presses are taken only by the image view and not by the
        /// buttons.
        /// </summary>
        public override void SetOnLongClickListener(IOnLongClickListener l)
        {
            if (_ImageView != null)
            {
                _ImageView.SetOnLongClickListener(l);
            }
        }

        public override void CancelLongPress()
        {
            base.CancelLongPress();
            if (_ImageView != null)
            {
                _ImageView.CancelLongPress();
            }
        }

        public void ClearImage()
        {
            if (_ImageView != null)
                _ImageView.RecycleBitmap();
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);

            // On a read-only change, the image is enabled exactly when no icon is set.
            if (e.PropertyName == "IsReadOnly" && _ImageView != null)
                _ImageView.Enabled = !ViewModel.ImageDisplay_Icon.HasValue;

            // When the answer text changes and the image is not captured from a URL, the image
            // view is enabled again.
            if (e.PropertyName == "Answer_Text" && !ViewModel.CaptureFromUrl)
                _ImageView.Enabled = true;

            // While an icon is set, a change to the image path or to ShowIcon replaces whatever
            // picture is shown with that icon and makes the view visible.
            if (ViewModel.ImageDisplay_Icon.HasValue)
		    {
                if(e.PropertyName == "ImageDisplay_ImagePath" ||
                      e.PropertyName == "ShowIcon")
		        {
                    var drawable = DroidImageLoader.GetIconImage(ViewModel.ImageDisplay_Icon.Value);
                    _ImageView.SetImageDrawable(drawable);
                    _ImageView.Visibility = ViewStates.Visible;
		        }
		    }
		    
		}

		protected override void Dispose(bool disposing)
		{
            
		    base.Dispose(disposing);
		    
            // The bitmap is released while _ImageView still refers to the view. Each field is then
            // disposed and nulled, including _GeoTextView, which is only created when geo is
            // included.
            ClearImage();

		    _ImageView.DisposeIfNotNull();
		    _ImageView = null;
            
		    _CaptureButton.DisposeIfNotNull();
		    _CaptureButton = null;           

            _ChooseButton.DisposeIfNotNull();
		    _ChooseButton = null;

		    _ClearBtn.DisposeIfNotNull();
		    _ClearBtn = null;

		    _InfoTextView.DisposeIfNotNull();
		    _InfoTextView = null;

		    _GeoTextView.DisposeIfNotNull();
		    _GeoTextView = null;
		}

        
    }
}
