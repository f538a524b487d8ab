/*
 * Builds the Android form widget for an audio question out of four gradient buttons: capture,
 * choose, play and clear. Each button is registered with the binding helper under a name, so the
 * view model can drive it. The buttons sit in one horizontal row, or in a vertical stack with
 * Clear alone in a row below. Long-press handling reaches three of the buttons, and disposal
 * releases all four.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using System.Collections.Generic;
using Synotec.Mobile.Utils;

namespace Synotec.Droid.Widgets
{
    public class AudioWidget : QuestionWidget<AudioWidgetVM>
    {
        private Button _CaptureButton;
        private Button _PlayButton;
        private Button _ChooseButton;
        private Button _ClearBtn;

        public AudioWidget(Activity context, AudioWidgetVM viewModel) : base(context, viewModel)
        {
            // DisplaySmall sizes the capture, choose and play buttons, while Clear takes its size
            // from the separate Clear_IsSmall flag.
            var isSmall = ViewModel.DisplaySmall;

            _CaptureButton = LayoutUtils.GetGradientButton(context, AppConfig.Styles.Color_RedBtnBg.ToColor(), isSmall);
            // The registered name is the key the binding helper associates with this button.
            BindingHelper.RegisterView("Capture", _CaptureButton);

            // Choose uses the overload without an explicit colour, unlike the other three.
            _ChooseButton = LayoutUtils.GetGradientButton(context, isSmall);
            BindingHelper.RegisterView("Choose", _ChooseButton);

            _PlayButton = LayoutUtils.GetGradientButton(context, AppConfig.Styles.Color_GreenBtnBg.ToColor(), isSmall);
            BindingHelper.RegisterView("Play", _PlayButton);

            _ClearBtn = LayoutUtils.GetGradientButton(context, AppConfig.Styles.Color_RedBtnBg.ToColor(), ViewModel.Clear_IsSmall);
            BindingHelper.RegisterView("Clear", _ClearBtn);

            if (ViewModel.DisplayHorizontal)
            {
                var views = new List<Android.Views.View> { _CaptureButton, _ChooseButton, _PlayButton, _ClearBtn };
                AddViewsToHorizontalLayout(views);
            }
            else
            {
                this.AddView(_CaptureButton);
                this.AddView(_ChooseButton);
                this.AddView(_PlayButton);
                // Even in vertical mode, Clear is placed inside its own horizontal layout.
                AddViewsToHorizontalLayout(new List<Android.Views.View> { _ClearBtn });
            }

            // Called last, after all four buttons are registered and added.
            ViewModel.RaiseAllBindPropertiesChanged();
        }

        /// <summary>
        /// Clear is deliberately not given the listener; only capture, choose and play are.
        /// </summary>
        public override void SetOnLongClickListener(Android.Views.View.IOnLongClickListener l)
        {
            if (_CaptureButton != null) _CaptureButton.SetOnLongClickListener(l);
            if (_ChooseButton != null) _ChooseButton.SetOnLongClickListener(l);
            if (_PlayButton != null) _PlayButton.SetOnLongClickListener(l);
        }

        public override void CancelLongPress()
        {
            base.CancelLongPress();

            // The null checks matter because Dispose sets these fields to null.
            if (_CaptureButton != null) _CaptureButton.CancelLongPress();
            if (_ChooseButton != null) _ChooseButton.CancelLongPress();
            if (_PlayButton != null) _PlayButton.CancelLongPress();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Nulling each field after disposal makes the later null-checked overrides skip it.
            AppUtils.DisposeIfNotNull(_CaptureButton) ; _CaptureButton = null;
            AppUtils.DisposeIfNotNull(_PlayButton); _PlayButton = null;
            AppUtils.DisposeIfNotNull(_ChooseButton); _ChooseButton = null;
            AppUtils.DisposeIfNotNull(_ClearBtn); _ClearBtn = null;
        }
    }
}
