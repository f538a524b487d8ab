/*
 * Shows a date, time, or combined date-and-time question and keeps it in step with its view model.
 * In horizontal mode a single clickable text view opens spinner dialogs: a date dialog first and,
 * unless the model is date-only, a time dialog after it. Otherwise inline pickers are inflated,
 * with the model type deciding which ones appear. The _dialog field holds at most one open dialog
 * and is cleared on dismiss or date selection so that the next one can open. SetTime copies the
 * model's time into the inline picker and runs again whenever SelectedTime changes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Synotec.Mobile.Forms.Widgets;
using Synotec.Mobile.ViewModels.FormWidgets;
using System;
using System.ComponentModel;
using Synotec.Droid.Widgets;
using Synotec.Mobile.Utils;
using Java.Lang;
using Synotec.Mobile;
using Android.Util;
using Synotec.Droid.Utils;

namespace Synotec.Droid.Widgets
{
    public partial class DateTimeWidget : QuestionWidget<DateTimeWidgetVM>
    {
        DatePicker _datePicker;
        TimePicker _timePicker;

        AlertDialog _dialog;

        LinearLayout _datePickerLayout;
        LinearLayout _timePickerLayout;
        TextView _display;
        /// <summary>
        /// Set to true only while SetTime writes the model's time into the picker.
        /// </summary>
        bool _ignoreTimeChangedEvent;

        public DateTimeWidget(Activity context, DateTimeWidgetVM viewmodel) : base(context, viewmodel)
        {
            if (ViewModel.DisplayHorizontal)
            {
                _display = new TextView(Context);
                _display.SetTextColor(AppConfig.Styles.Color_TextDark.ToColor());
                _display.SetPadding(5.Dps(), 2.Dps(), 5.Dps(), 2.Dps());
                _display.SetTextSize(ComplexUnitType.Dip, _AnswerFontSize);
                _display.Click += HandleClick;
                BindingHelper.RegisterView("Display", _display);

                var lst = new System.Collections.Generic.List<View> { _display };
                AddViewsToHorizontalLayout(lst);
            }
            else
            {
                // A TimeWidgetVM gets only the time picker and a DateWidgetVM only the date
                // picker; any other model gets both.
                if (!(ViewModel is TimeWidgetVM))
                {
                    _datePickerLayout = context.LayoutInflater.Inflate(Resource.Layout.dateOrTime, null) as LinearLayout;
                    _datePicker = _datePickerLayout.FindViewById<DatePicker>(Resource.Id.datePicker);
                    _datePicker.Enabled = viewmodel.DateSelect_Enabled;
                    // BlockDescendants stops the picker's child views from taking focus.
                    _datePicker.DescendantFocusability = DescendantFocusability.BlockDescendants;
                    BindingHelper.RegisterView("DateSelect", _datePicker);
                }
                if (!(ViewModel is DateWidgetVM))
                {
                    _timePickerLayout = context.LayoutInflater.Inflate(Resource.Layout.timeOrDate, null) as LinearLayout;
                    _timePicker = _timePickerLayout.FindViewById<TimePicker>(Resource.Id.timePicker);
                    _timePicker.Enabled = viewmodel.TimeSelect_Enabled;
                    _timePicker.SetIs24HourView(ViewModel.Is24HourFormat ? Java.Lang.Boolean.True : Java.Lang.Boolean.False);
                    _timePicker.DescendantFocusability = DescendantFocusability.BlockDescendants;
                    _timePicker.TimeChanged += OnTimeChanged;
                    BindingHelper.RegisterView("TimeSelect", _timePicker);
                    // The minute interval is set before SetTime because SetTime writes the minute
                    // as an interval step.
                    _timePicker.SetMinuteIntervals(ViewModel.MinuteInterval);
                    SetTime();
                }
                this.SetGravity(GravityFlags.CenterHorizontal);
                if (_datePickerLayout != null)
                {
                    base.AddView(_datePickerLayout);
                }
                if (_timePickerLayout != null)
                {
                    base.AddView(_timePickerLayout);
                }
            }

            // Runs last, once every view used by this layout has been registered.
            ViewModel.RaiseAllBindPropertiesChanged();
        }

        void SetTime()
        {
            // In horizontal mode, or for a date-only model, there is no inline time picker, so
            // nothing is done.
            if (_timePicker == null) return;

            _ignoreTimeChangedEvent = true;
            // Hour and Minute exist from API 23; older devices use CurrentHour and CurrentMinute,
            // which take Java Integers.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                _timePicker.Hour = ViewModel.SelectedTime.Hour;
                // The minute is written as an interval index, not a raw minute: 10:45 with a
                // 15-minute interval sets hour 10 and minute value 3.
                _timePicker.Minute = ViewModel.SelectedTime.Minute / ViewModel.MinuteInterval;
            }
            else
            {
                _timePicker.CurrentHour = new Java.Lang.Integer(ViewModel.SelectedTime.Hour);
                _timePicker.CurrentMinute = new Java.Lang.Integer(ViewModel.SelectedTime.Minute / ViewModel.MinuteInterval);
            }
            _ignoreTimeChangedEvent = false;
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);
            if (e.PropertyName == "SelectedTime")
            {
                SetTime();
            }
        }

        void HandleClick(object sender, EventArgs e)
        {
            // The check keeps a second click from opening another dialog while one is still open.
            if (_dialog != null) return;

            if (ViewModel is TimeWidgetVM)
            {
                ShowTimeDialog();
            }
            else
            {
                var selectedDate = ViewModel.DateSelect_Date;
                _dialog = new DatePickerDialogSpinner(Context, OnDateSet, selectedDate.Year, selectedDate.Month, selectedDate.Day);
                _dialog.DismissEvent += OnDismissPicker;
                _dialog.Show();
            }
        }

        void ShowTimeDialog()
        {
            if (_dialog != null) return;

            var selectedTime = ViewModel.SelectedTime;
            // As in SetTime, the minute is passed as an interval index along with the interval
            // itself.
            _dialog = new TimePickerDialogSpinner(Context, OnTimeSet, selectedTime.Hour, selectedTime.Minute / ViewModel.MinuteInterval, ViewModel.Is24HourFormat, ViewModel.MinuteInterval);
            _dialog.DismissEvent += OnDismissPicker;
            _dialog.Show();
        }

        void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // The dialog is dropped and unhooked before ShowTimeDialog runs, because
            // ShowTimeDialog returns at once while _dialog is set. Dropping it also keeps
            // OnDismissPicker from clearing the new time dialog when the date dialog closes.
            ViewModel.DateSelect_Date = e.Date;
            if (_dialog is DatePickerDialogSpinner)
            {
                _dialog.DismissEvent -= OnDismissPicker;
                _dialog = null;
            }
            // A date-only model stops here. For a combined model, the time dialog follows straight
            // after the date dialog.
            if (ViewModel is DateWidgetVM) return;
            ShowTimeDialog();
        }

        void OnDismissPicker(object sender, EventArgs e)
        {
            // The date dialog has already been unhooked in OnDateSet, so this handler only ever
            // clears a dialog that is still tracked.
            if (_dialog == null) return;
            _dialog.DismissEvent -= OnDismissPicker;
            _dialog = null;
        }

        /// <summary>
        /// The listener goes to the inline pickers, not to the base view. In horizontal mode both
        /// pickers are null and the call does nothing.
        /// </summary>
        public override void SetOnLongClickListener(IOnLongClickListener l)
        {
            if (_datePicker != null)
            {
                _datePicker.SetOnLongClickListener(l);
            }
            if (_timePicker != null)
            {
                _timePicker.SetOnLongClickListener(l);
            }
        }

        public override void CancelLongPress()
        {
            base.CancelLongPress();
            if (_datePicker != null)
            {
                _datePicker.CancelLongPress();
            }
            if (_timePicker != null)
            {
                _timePicker.CancelLongPress();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are detached before each view is disposed. Every field is set to null so it
            // cannot be used after disposal.
            base.Dispose(disposing);
            _datePicker.DisposeIfNotNull(); _datePicker = null;
            _datePickerLayout.DisposeIfNotNull(); _datePickerLayout = null;
            if (_timePicker != null)
            {
                _timePicker.TimeChanged -= OnTimeChanged;
            }
            _timePicker.DisposeIfNotNull(); _timePicker = null;
            _timePickerLayout.DisposeIfNotNull(); _timePickerLayout = null;
            if (_display != null)
            {
                _display.Click -= HandleClick;
            }
            _display.DisposeIfNotNull(); _display = null;
            if (_dialog != null)
            {
                // A dialog that is still open is dismissed before it is disposed.
                if (_dialog.IsShowing) _dialog.Dismiss();
                _dialog.CancelEvent -= OnDismissPicker;
                _dialog.DisposeIfNotNull(); _dialog = null;
            }
        }       
    }
}
