/*
 * Two time controls that share one flow: a chosen time is reported through OnTimeChange, and
 * Selected is pushed back through SetNativeProperty. VTimePicker shows text and opens a dialog on
 * tap. VTimeInlinePicker embeds the picker, and its minute field can count MinuteInterval steps
 * instead of minutes. A flag stops its own writes from being reported back.
 */
using System;
using Synotec.Common;
using Android.App;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Time shown as text; a tap opens a time dialog.
    /// </summary>
    public class VTimePicker : VTimePickerBase
    {
        public override View ToNative()
        {
            var view = new TextView(GetContext());
            Attach(view, false);
            return view;
        }

        public override void Attach(View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);
            element.Click += HandleClick;
        }

        void HandleClick(object sender, EventArgs e)
        {
            if (!Enabled)
                return;
            // Only hour and minute carry meaning, so they are placed on a fixed date.
            // Display24Hour picks the dialog's clock format.
            new TimePickerDialog(GetContext(), (s, a) => OnTimeChange(new DateTime(1980, 1, 1, a.HourOfDay, a.Minute, 0)),
                Selected.Hour, Selected.Minute, Display24Hour).Show();
        }

        public override void OnDetachNative()
        {
            if (NativeView != null)
                NativeView.Click -= HandleClick;
            base.OnDetachNative();
        }
    }

    /// <summary>
    /// Time picker embedded in the page; with a MinuteInterval its minute field counts steps.
    /// </summary>
    public class VTimeInlinePicker : VTimePickerBase
    {
        bool _settingTime;

        /// <summary>
        /// At least 1, so an interval of 0 or 1 means plain minutes.
        /// </summary>
        int Step => MinuteInterval > 1 ? MinuteInterval : 1;

        public override View ToNative()
        {
            var view = new TimePicker(GetContext());
            Attach(view, false);
            return view;
        }

        public override void Attach(View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);
            if (element is TimePicker picker)
                picker.TimeChanged += HandleTimeChanged;
        }

        void HandleTimeChanged(object sender, TimePicker.TimeChangedEventArgs e)
        {
            // The minute field holds a step index, so it is multiplied back and capped at 59. For
            // example, interval 15 and index 3 give 45; interval 7 and index 9 give 63, capped to
            // 59.
            if (!_settingTime)
                OnTimeChange(new DateTime(1980, 1, 1, e.HourOfDay, Math.Min(59, e.Minute * Step), 0));
        }

        public override bool SetNativeProperty(string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
                return true;
            if (NativeView is not TimePicker picker)
                return false;
            switch (propertyName)
            {
                // A new interval changes what the minute field means, so the current time is
                // written again in the new steps.
                case nameof(MinuteInterval):
                    picker.SetMinuteIntervals(Step);
                    SetTime(picker);
                    return true;
                case nameof(Selected):
                    // The 12 or 24-hour mode is refreshed only when Selected is set.
                    picker.SetIs24HourView(Display24Hour ? Java.Lang.Boolean.True : Java.Lang.Boolean.False);
                    SetTime(picker);
                    return true;
            }
            return false;
        }

        void SetTime(TimePicker picker)
        {
            _settingTime = true;
            picker.Hour = Selected.Hour;
            // Minutes become a step index, rounded down. For example, 40 with step 15 gives 2,
            // which reads back as 30.
            picker.Minute = Selected.Minute / Step;
            _settingTime = false;
        }

        public override void OnDetachNative()
        {
            // Only a TimePicker had the handler added in Attach, so only one is unhooked.
            if (NativeView is TimePicker picker)
                picker.TimeChanged -= HandleTimeChanged;
            base.OnDetachNative();
        }
    }
}
