using System;
using Android.App;
using Android.Widget;

namespace Synotec.Droid.Widgets
{
    public partial class DateTimeWidget
    {
        /// <summary>
        /// The inline picker's minute is a step index, so it is multiplied by the interval.
        /// Changes made by SetTime itself are ignored.
        /// </summary>
        void OnTimeChanged(object sender, TimePicker.TimeChangedEventArgs e)
        {
            if (_ignoreTimeChangedEvent)
                return;
            SetSelectedTime(e.HourOfDay, e.Minute);
        }

        /// <summary>
        /// The time dialog closed with a time; the dialog is released so the next tap opens a new one.
        /// </summary>
        void OnTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            if (_dialog != null)
            {
                _dialog.DismissEvent -= OnDismissPicker;
                _dialog = null;
            }
            SetSelectedTime(e.HourOfDay, e.Minute);
        }

        void SetSelectedTime(int hour, int minuteStep)
        {
            var time = ViewModel.SelectedTime;
            ViewModel.SelectedTime = new DateTime(time.Year, time.Month, time.Day, hour, Math.Min(59, minuteStep * ViewModel.MinuteInterval), 0, time.Kind);
        }
    }
}
