/*
 * Embeds a live camera scanner in the form, with the scanned answer and a clear button below it.
 * Each scan result is passed to the model. The model's PreviewDisplay_Visible starts and stops the
 * camera, and a "KillNativeScanner" notice shuts it down. Dispose unhooks the scan event and shuts
 * the camera down before releasing the views.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Droid.Widgets
{
    /// <summary>
    /// Camera scanner inside the form (while no code is scanned), the scanned text and a clear
    /// button.
    /// </summary>
    public class BarcodeInlineWidget : QuestionWidget<BarcodeInlineWidgetVM>
    {
        BarcodeScanner _scanner;
        Button _clearBtn;
        TextView _answerDisplay;

        public BarcodeInlineWidget(Activity context, BarcodeInlineWidgetVM viewmodel) : base(context, viewmodel)
        {
            // Without a model config, the default formats and lengths apply.
            var config = ViewModel.BarcodeConfig ?? BarcodeConfig.Default;
            _scanner = new BarcodeScanner(context, config.SupportedFormats, config.AllowedLengths);
            // Full width at a fixed 240 dp height, so the preview's size does not depend on the
            // camera.
            _scanner.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 240.Dps());
            _scanner.ScanOccurred += HandleScan;
            BindingHelper.RegisterView("PreviewDisplay", _scanner);
            AddView(_scanner);

            _answerDisplay = new TextView(Context);
            _answerDisplay.SetTextSize(Android.Util.ComplexUnitType.Dip, _AnswerFontSize);
            _answerDisplay.Gravity = GravityFlags.Center;
            _answerDisplay.SetPadding(0, 10.Dps(), 0, 10.Dps());
            BindingHelper.RegisterView("Answer", _answerDisplay);
            AddView(_answerDisplay);

            _clearBtn = LayoutUtils.GetGradientButton(Context, AppConfig.Styles.Color_RedBtnBg.ToColor(), ViewModel.Clear_IsSmall);
            BindingHelper.RegisterView("Clear", _clearBtn);
            AddViewsToHorizontalLayout(new List<View> { _clearBtn });

            // Bound properties are raised before scanning starts. The camera is started here only
            // if the preview is already visible; later changes are handled in
            // OnViewModelPropertyChanged.
            ViewModel.RaiseAllBindPropertiesChanged();
            if (ViewModel.PreviewDisplay_Visible)
                _scanner.StartScanning();
        }

        void HandleScan(object sender, ZXing.Result result)
        {
            // A null result passes a null text to the model.
            ViewModel?.HandleBarCodeResult(result?.Text);
        }

        /// <summary>
        /// The camera runs only while the preview is shown, and stops for good when the model
        /// asks to kill the scanner.
        /// </summary>
        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);
            // Once Dispose has nulled the scanner, later notices are ignored.
            if (_scanner == null)
                return;
            // Matched by a string literal rather than by a model property name.
            if (e.PropertyName == "KillNativeScanner")
                _scanner.ShutdownCamera();
            else if (e.PropertyName == nameof(BarcodeInlineWidgetVM.PreviewDisplay_Visible))
            {
                if (ViewModel.PreviewDisplay_Visible)
                    _scanner.StartScanning();
                else
                    _scanner.StopScanning();
            }
        }

        public override void CancelLongPress()
        {
            base.CancelLongPress();
            _answerDisplay?.CancelLongPress();
        }

        protected override void Dispose(bool disposing)
        {
            // The camera is shut down and the handler removed before base disposal, so no scan
            // arrives during teardown.
            if (_scanner != null)
            {
                _scanner.ScanOccurred -= HandleScan;
                _scanner.ShutdownCamera();
            }
            base.Dispose(disposing);
            _scanner.DisposeIfNotNull();
            _scanner = null;
            _clearBtn.DisposeIfNotNull();
            _clearBtn = null;
            _answerDisplay.DisposeIfNotNull();
            _answerDisplay = null;
        }
    }
}
