using System;
using Android.App;
using Android.Content;

namespace Synotec.Droid.Widgets
{
    /// <summary>
    /// Date dialog; month is 1-based as in DateTime (the dialog's own is 0-based).
    /// </summary>
    public class DatePickerDialogSpinner : DatePickerDialog
    {
        public DatePickerDialogSpinner(Context context, EventHandler<DateSetEventArgs> callBack, int year, int month, int day)
            : base(context, callBack, year, month - 1, day)
        {
        }
    }
}
