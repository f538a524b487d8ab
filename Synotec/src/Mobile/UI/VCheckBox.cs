/*
 * A check box control that links a FendavexCheckBox to IsChecked in both directions. A user tap
 * raises the native CheckedChange event, which goes through HandleCheckChange to OnCheckedChange.
 * That method throttles taps, records them, stores the value and schedules the callback. A change
 * from the model goes through SetNativeProperty, which raises _changingChecked so the native event
 * this causes isn't treated as a tap. The handler is added in Attach and removed in
 * OnDetachNative.
 */
using System;
using Android.OS;
using Synotec.Droid.UI;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;

namespace Synotec.Mobile.UI
{
    public class VCheckBox : VControl
    {
        public override Android.Views.View ToNative()
        {
            var chk = new FendavexCheckBox(GetContext());

            Attach(chk);
 
            return chk;
        }

        public override void Attach(View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            var checkbox = element as FendavexCheckBox;

            // Assumes the native view is a FendavexCheckBox; any other type throws here.
            checkbox.CheckedChange += HandleCheckChange;
        }

        bool _changingChecked;

        void HandleCheckChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Ignores the event that the IsChecked setter below raises, so a change from the model
            // doesn't come back as user input.
            if (_changingChecked)
                return;

            var checkbox = sender as FendavexCheckBox;

            if (checkbox != null)
                OnCheckedChange(checkbox.Checked);
        }

        public override void OnDetachNative()
        {
            var checkbox = NativeView as FendavexCheckBox;

            if (checkbox != null)
                checkbox.CheckedChange -= HandleCheckChange;

            base.OnDetachNative();
        }

        public override bool SetNativeProperty(string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName == nameof(BgColor) ? string.Empty : propertyName))
                return true;

            var checkbox = NativeView as FendavexCheckBox;

            if (checkbox == null)
                return false;

            switch (propertyName)
            {   
                case nameof(IsChecked):
                    // CompoundButton raises its change event as soon as Checked is set, so the
                    // flag must be raised before the assignment and cleared after it.
                    _changingChecked = true;
                    checkbox.Checked = IsChecked;
                    _changingChecked = false;
                break;
                default:
                return false;
            }

            return true;
        }

        public VCheckBox()
        {
            // The box defaults to a fixed 32 by 32 flex size.
            Flex.Height = 32;
            Flex.Width = 32;
        }

        public bool IsChecked
        {
            get { return _IsChecked; }
            set { AssignAndSet(ref _IsChecked, value); }
        }

        bool _IsChecked;

        public VCheckBox(string name)
            : this()
        {
            Name = name;
        }

        public Action<bool> CheckedChange { get; set; }

        EventThrottler CheckedChangedEventThrottler;

        public void OnCheckedChange(bool newValue)
        {
            // The throttler is created on the first change and reused after that.
            if (CheckedChangedEventThrottler == null)
                CheckedChangedEventThrottler = new EventThrottler();

            // When the throttler refuses, the model value is pushed back to the native box, which
            // undoes the tap.
            if (!CheckedChangedEventThrottler.TryEnter(500))
            {
                SetNativeProperty(nameof(IsChecked));
                return;
            }

            RecordUIEvent(newValue);

            // A repeated value causes no store and no callback.
            if (IsChecked == newValue)
                return;

            // Writes the field directly, because the native box already shows this value.
            _IsChecked = newValue;

            if (CheckedChange != null)
                ScheduleInput(() => CheckedChange?.Invoke(IsChecked));
        }

        public void Set(bool? isChecked = null,
            int? index = null,
            Action<bool> change = null,
            Func<VControl, bool> enabledFn = null,
            Func<VVisualElement, bool> visibleFn = null)
        {
            // Each null argument keeps the current value.
            IsChecked = isChecked ?? _IsChecked;
            VisibleFn = visibleFn ?? VisibleFn;
            Index = index ?? Index;
            CheckedChange = change ?? CheckedChange;
            EnabledFn = enabledFn ?? EnabledFn;
        }
    }
}
