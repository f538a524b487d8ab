/*
 * Holds the settings of a text input dialog and routes each button press, together with the typed
 * text, to the OptionSelected callback.
 */
using Synotec.Droid.Activities;
using System;
using Android.App;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Common.Utils;
using Android.Views;
using Android.Content;
using Android.Text;

namespace Synotec.Mobile.UI
{
    public partial class VInputDialogBox : VDialog
    {
        public enum FieldType
        {
            String,
            Integer,
            Decimal,
        }

        public string Title { get; set; }
        public string HintText { get; set; }
        public string Option1 { get; set; }
        public string Option2 { get; set; }
        public string Option3 { get; set; }
        public string DefaultValue { get; set; }
        public FieldType fieldType { get; set; }
        public int MaxInputLength { get; set; }
        public int MaxDecimalFractions { get; set; }
        public Action<OptionSelectedResult> OptionSelected { get; set; }
        private EventThrottler OptionSelectedEventThrottler;

        public void OnOptionSelected(OptionSelectedResult result)
        {
            if (OptionSelectedEventThrottler == null)
            {
                OptionSelectedEventThrottler = new EventThrottler();
            }

            // A press within the throttle window of the previous one is dropped without dismissing
            // the dialog or calling back.
            if (!OptionSelectedEventThrottler.TryEnter(500))
            {
                return;
            }

            // Records the typed text rather than the option, and a null result records null.
            this.RecordUIEvent(result?.Input);
            Dismiss();
            if (OptionSelected != null)
            {
                // The callback is scheduled and reads OptionSelected again when it runs, so a
                // callback cleared in between is not invoked.
                this.ScheduleInput(() => OptionSelected?.Invoke(result));
            }
        }
    }
}
