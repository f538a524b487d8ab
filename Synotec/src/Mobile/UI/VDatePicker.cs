/*
 * Two date controls that share one flow: a value chosen natively is reported through OnDateChange,
 * and a Selected value set in code is pushed to the native view through SetNativeProperty.
 * VDatePicker shows plain text and opens a dialog on tap. VDateInlinePicker embeds the picker and
 * uses a flag so its own updates are not reported back. Event handlers are added in Attach and
 * removed in OnDetachNative.
 */
using System;
using Android.App;
using Synotec.Common;
using Android.Views;
using Android.Widget;

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Date shown as text; a tap opens a date dialog.
    /// </summary>
    public class VDatePicker : VDatePickerBase
    {
        public override View ToNative()
        {
            // The native view is a plain TextView, so the date text comes from the base's property
            // handling and the tap opens the dialog.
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
            // An unset date (default) opens the dialog on the current time instead of year 1.
            // Android numbers months from zero, so 1 is subtracted.
            var date = Selected == default ? CoreTime.Now : Selected;
            new DatePickerDialog(GetContext(), (s, a) => OnDateChange(a.Date), date.Year, date.Month - 1, date.Day).Show();
        }

        public override void OnDetachNative()
        {
            if (NativeView != null)
                NativeView.Click -= HandleClick;
            base.OnDetachNative();
        }
    }

    /// <summary>
    /// Date picker embedded in the page.
    /// </summary>
    public class VDateInlinePicker : VDatePickerBase
    {
        bool _settingDate;

        public override View ToNative()
        {
            var view = new DatePicker(GetContext());
            Attach(view, false);
            return view;
        }

        public override void Attach(View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);
            // The handler is added only when the view really is a DatePicker, and OnDetachNative
            // removes it under the same check.
            if (element is DatePicker picker)
                picker.DateChanged += HandleDateChanged;
        }

        void HandleDateChanged(object sender, DatePicker.DateChangedEventArgs e)
        {
            // Android's month is zero-based, so 1 is added back. Changes raised while
            // SetNativeProperty writes the date are skipped.
            if (!_settingDate)
                OnDateChange(new DateTime(e.Year, e.MonthOfYear + 1, e.DayOfMonth));
        }

        public override bool SetNativeProperty(string propertyName = "")
        {
            // The base handles its own properties first. Only Selected is handled here; any other
            // property returns false.
            if (base.SetNativeProperty(propertyName))
                return true;
            if (propertyName != nameof(Selected) || NativeView is not DatePicker picker)
                return false;
            var date = Selected == default ? CoreTime.Now : Selected;
            // The flag is raised around UpdateDate so the DateChanged event this may fire is not
            // reported as a user choice.
            _settingDate = true;
            picker.UpdateDate(date.Year, date.Month - 1, date.Day);
            _settingDate = false;
            return true;
        }

        public override void OnDetachNative()
        {
            if (NativeView is DatePicker picker)
                picker.DateChanged -= HandleDateChanged;
            base.OnDetachNative();
        }
    }
}
