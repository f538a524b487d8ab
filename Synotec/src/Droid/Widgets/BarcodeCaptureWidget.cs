/*
 * Shows a scan button and a red clear button side by side, with the scanned answer centred below
 * them, each linked to the model by name. Long-press handling is sent to the scan button and the
 * answer text.
 */
using System.Collections.Generic;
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
    /// Scan button (opening the scanner screen), clear button and the scanned text.
    /// </summary>
    public class BarcodeCaptureWidget : QuestionWidget<BarcodeCaptureWidgetVM>
    {
        protected Button _scanBtn;
        protected Button _clearBtn;
        protected TextView _answerDisplay;

        public BarcodeCaptureWidget(Activity context, BarcodeCaptureWidgetVM viewmodel) : base(context, viewmodel)
        {
            _scanBtn = LayoutUtils.GetGradientButton(Context, ViewModel.DisplaySmall);
            BindingHelper.RegisterView("GetBarcode", _scanBtn);
            // Unlike the scan button, this one gets an explicit red background colour, and the
            // model decides its size.
            _clearBtn = LayoutUtils.GetGradientButton(Context, AppConfig.Styles.Color_RedBtnBg.ToColor(), ViewModel.Clear_IsSmall);
            BindingHelper.RegisterView("Clear", _clearBtn);
            AddViewsToHorizontalLayout(new List<View> { _scanBtn, _clearBtn });

            _answerDisplay = new TextView(Context);
            _answerDisplay.SetTextSize(Android.Util.ComplexUnitType.Dip, _AnswerFontSize);
            _answerDisplay.Gravity = GravityFlags.Center;
            _answerDisplay.SetPadding(0, 10.Dps(), 0, 10.Dps());
            BindingHelper.RegisterView("Answer", _answerDisplay);
            AddView(_answerDisplay);

            ViewModel.RaiseAllBindPropertiesChanged();
        }

        /// <summary>
        /// Does not call base, so the listener is attached only to these two children and not to
        /// the widget itself.
        /// </summary>
        public override void SetOnLongClickListener(IOnLongClickListener l)
        {
            _scanBtn?.SetOnLongClickListener(l);
            _answerDisplay?.SetOnLongClickListener(l);
        }

        /// <summary>
        /// Forwards the cancel to the children that received the long-click listener.
        /// </summary>
        public override void CancelLongPress()
        {
            base.CancelLongPress();
            _scanBtn?.CancelLongPress();
            _answerDisplay?.CancelLongPress();
        }

        protected override void Dispose(bool disposing)
        {
            // The base is disposed first. Then each child view is released and nulled.
            // DisposeIfNotNull lets this run even if a field is already null.
            base.Dispose(disposing);
            _scanBtn.DisposeIfNotNull();
            _scanBtn = null;
            _clearBtn.DisposeIfNotNull();
            _clearBtn = null;
            _answerDisplay.DisposeIfNotNull();
            _answerDisplay = null;
        }
    }
}
