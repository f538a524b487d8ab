using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Widget;
using Synotec.Droid.Utils;

namespace Synotec.Droid.Widgets
{
    /// <summary>
    /// Time dialog whose minute field counts in steps of minuteInterval; minuteSlot and the
    /// reported minute are step indexes.
    /// </summary>
    public class TimePickerDialogSpinner : TimePickerDialog
    {
        readonly int _minuteInterval;

        public TimePickerDialogSpinner(Context context, EventHandler<TimeSetEventArgs> callBack, int hour, int minuteSlot, bool is24Hour, int minuteInterval)
            : base(context, callBack, hour, minuteSlot, is24Hour)
        {
            _minuteInterval = minuteInterval;
        }

        public override void Show()
        {
            base.Show();
            var picker = FindViewById<TimePicker>(Resources.System.GetIdentifier("timePicker", "id", "android"));
            picker?.SetMinuteIntervals(_minuteInterval);
        }
    }
}
