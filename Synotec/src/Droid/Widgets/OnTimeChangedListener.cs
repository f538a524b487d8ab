/*
 * Keeps a time picker's hour fixed while only the minute is changed, by remembering the last hour
 * and minute it saw.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Java.Lang;
using System;

namespace Synotec.Droid.Widgets
{
    internal class OnTimeChangedListener : Java.Lang.Object, TimePicker.IOnTimeChangedListener
    {
        int _prevHourOfDay;
        int _prevMinute;

        public OnTimeChangedListener(int prevHourOfDay, int prevMinute)
        {
            _prevHourOfDay = prevHourOfDay;
            _prevMinute = prevMinute;
        }

        public void OnTimeChanged(TimePicker view, int hourOfDay, int minute)
        {
            // For example, if the previous time was 10:59 and the picker reports 11:00, the minute
            // differs, so the hour is reset to 10 and 10:00 is stored. A change to the hour alone,
            // with the same minute, is kept.
            if (_prevMinute != minute)
            {
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    view.Hour = _prevHourOfDay;
                }
                else
                {
                    view.CurrentHour = new Integer(_prevHourOfDay);
                }
            }
            // The stored values are read back from the view after any reset, so they match what
            // the picker now shows.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                _prevHourOfDay = view.Hour;
                _prevMinute = view.Minute;
            }
            else
            {
                _prevHourOfDay = ((Number)view.CurrentHour).IntValue();
                _prevMinute = ((Number)view.CurrentMinute).IntValue();
            }
        }
    }
}
