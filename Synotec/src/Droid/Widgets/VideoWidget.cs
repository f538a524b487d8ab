/*
 * Builds the video question widget from four buttons, each registered with the BindingHelper as
 * "Capture", "Choose", "Play" or "Clear". Capture and clear use the red style, choose the default
 * gradient style and play the green style. Capture, choose and play take their size from
 * DisplaySmall, while the clear button's size comes from Clear_IsSmall. After the buttons are in
 * the layout, raising every bind property fills them from the view model.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Droid.Views;
using Synotec.Mobile;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Mobile.Utils;
using AView = Android.Views.View;

namespace Synotec.Droid.Widgets
{
    public class VideoWidget : QuestionWidget<VideoWidgetVM>
    {
        private Button _CaptureButton;
        private Button _PlayButton;
        private Button _ChooseButton;
		private Button _ClearBtn;

		public VideoWidget(Activity context, VideoWidgetVM viewmodel)
            : base(context, viewmodel)
        {
            bool small = ViewModel.DisplaySmall;
            _CaptureButton = LayoutUtils.GetGradientButton(context, DroidUtils.ToColor(AppConfig.Styles.Color_RedBtnBg), small);
            BindingHelper.RegisterView("Capture", _CaptureButton);

            _ChooseButton = LayoutUtils.GetGradientButton(context, small);
            BindingHelper.RegisterView("Choose", _ChooseButton);

            _PlayButton = LayoutUtils.GetGradientButton(context, DroidUtils.ToColor(AppConfig.Styles.Color_GreenBtnBg), small);
            BindingHelper.RegisterView("Play", _PlayButton);

			//register clear button
			_ClearBtn = LayoutUtils.GetGradientButton(this.Context, DroidUtils.ToColor(AppConfig.Styles.Color_RedBtnBg), ViewModel.Clear_IsSmall); ;
			BindingHelper.RegisterView("Clear", _ClearBtn);

			//determine layout
			if (ViewModel.DisplayHorizontal)
			{
				// Horizontal display places all four buttons in one row; otherwise capture, choose
				// and play are stacked, with clear alone in a horizontal row beneath them.
				this.AddViewsToHorizontalLayout(new System.Collections.Generic.List<View>() { _CaptureButton, _ChooseButton, _PlayButton, _ClearBtn });
			}
			else
			{
				this.AddView(_CaptureButton);
				this.AddView(_ChooseButton);
				this.AddView(_PlayButton);
				this.AddViewsToHorizontalLayout(new System.Collections.Generic.List<View>() { _ClearBtn });
			}

			//inital set
			ViewModel.RaiseAllBindPropertiesChanged();
        }

        /// <summary>
        /// The listener is forwarded to the capture, choose and play buttons; base is not called,
        /// and the clear button is not given it.
        /// </summary>
        public override void SetOnLongClickListener(AView.IOnLongClickListener l)
        {
            if (_CaptureButton != null)
            {
                _CaptureButton.SetOnLongClickListener(l);
            }
            if (_ChooseButton != null)
            {
                _ChooseButton.SetOnLongClickListener(l);
            }
            if (_PlayButton != null)
            {
                _PlayButton.SetOnLongClickListener(l);
            }
        }

        public override void CancelLongPress()
        {
            base.CancelLongPress();

            if (_CaptureButton != null)
            {
                _CaptureButton.CancelLongPress();
            }
            if (_ChooseButton != null)
            {
                _ChooseButton.CancelLongPress();
            }
            if (_PlayButton != null)
            {
                _PlayButton.CancelLongPress();
            }
        }

        /// <summary>
        /// After base disposal, each button goes through DisposeIfNotNull and its field is set to
        /// null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _CaptureButton.DisposeIfNotNull();
            _CaptureButton = null;

            _PlayButton.DisposeIfNotNull();
            _PlayButton = null;

            _ChooseButton.DisposeIfNotNull();
            _ChooseButton = null;

			_ClearBtn.DisposeIfNotNull();
			_ClearBtn = null;
		}
    }
}
