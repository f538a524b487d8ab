/*
 * Holds the labels of a dialog with up to three options and routes the chosen option index to the
 * OptionSelected callback.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Synotec.Common.Utils;
using Synotec.Droid.Activities;
using Synotec.Droid.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Synotec.Mobile.UI
{
    public partial class VDialogBox : VDialog
    {
        public string Title { get; set; }
        public string Option1 { get; set; }
        public string Option2 { get; set; }
        public string Option3 { get; set; }
        public Action<int> OptionSelected { get; set; }
        private EventThrottler OptionSelectedEventThrottler;

        public void OnOptionSelected(int option)
        {
            if (OptionSelectedEventThrottler == null)
            {
                OptionSelectedEventThrottler = new EventThrottler();
            }

            // A selection that comes within the throttle window of the previous one is not acted
            // on. The box is shown again instead, because the Android click handler has already
            // unhooked its list.
            if (!OptionSelectedEventThrottler.TryEnter(500))
            {
                this.Show();
                return;
            }

            this.RecordUIEvent(option);

            Dismiss();
            if (OptionSelected != null)
            {
                // The callback is scheduled, not called inline, and it reads OptionSelected again
                // when it runs, so a callback cleared in between is not invoked.
                this.ScheduleInput(() => OptionSelected?.Invoke(option));
            }
        }
    }
}
