/*
 * Wraps a single-select native spinner as a virtual picker. Attach fills the spinner with Items
 * and the current SelectedIndex before subscribing to ItemSelected, whose events pass the
 * spinner's selected position into OnSelectionChange. That method ignores repeats, stores the
 * index and schedules SelectionChanged with the control's Index and the new index. UpdateUI queues
 * an Items push, and SetNativeProperty applies Items or SelectedIndex to the spinner, raising
 * _ignoreChange only while Items alone is pushed.
 */
using Android.Widget;

namespace Synotec.Mobile.UI
{
	public class VPicker : VPickerBase
	{
        public override Android.Views.View ToNative()
        {
            var nativeView = new Synotec.Droid.UI.SpinnerView(GetContext());
            Attach(nativeView, false);
            return nativeView;
        }

        public override void Attach(Android.Views.View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            var pickerNative = (NativeView as Synotec.Droid.UI.SpinnerView)?.Spinner;
            if(pickerNative != null)
            {
                // Items and selection are applied before the handler is added, so these calls
                // cannot reach OnSelectionChange through it.
                pickerNative.SetItems(Items);
                pickerNative.SetSelection(SelectedIndex, false);
                pickerNative.ItemSelected += HandleSelectionChanged;
            }
        }

        private bool _ignoreChange;

        private void HandleSelectionChanged(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Events from anything other than a Spinner, and those raised while _ignoreChange is
            // set, are dropped.
            if (sender is Spinner && !_ignoreChange)
            {
                var spinner = sender as Spinner;
                OnSelectionChange(spinner.SelectedItemPosition);
            }
        }

        public override bool UpdateUI(bool updateAllProps = false)
        {
            if (!base.UpdateUI(updateAllProps)) return false;

            //Update if we just got Native View (and initially skipped)
            if ((NativeView as Synotec.Droid.UI.SpinnerView)?.Spinner == null) return false; //Return false to remove from list of editedvisuals

            // Every successful update pushes the items again.
            QueueNativeSet(nameof(Items));
            return true;
        }

        public override bool SetNativeProperty([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName)) { return true; }

            //do not set properties if we do not have a control yet
            var pickerNative = (NativeView as Synotec.Droid.UI.SpinnerView)?.Spinner;
            if (pickerNative == null) return false;

            switch (propertyName)
            {
                case nameof(SelectedIndex):
                    //Items is reset so that viewgroup is changed
                    pickerNative.SetItems(Items);
                    // Selection is applied after the reset, so it indexes into the new item list.
                    pickerNative.SetSelection(SelectedIndex);
                    return true;
                case nameof(Items):
                    // Only this Items-only push is guarded. The SelectedIndex case above leaves
                    // _ignoreChange clear, so any ItemSelected event it causes reaches
                    // OnSelectionChange, where the repeat check drops an unchanged index.
                    _ignoreChange = true;
                    pickerNative.SetItems(Items);
                    _ignoreChange = false;
                    return true;
                default: return false;
            }
        }

        public override void OnDetachNative()
        {
            var pickerNative = (NativeView as Synotec.Droid.UI.SpinnerView)?.Spinner;
            if (pickerNative != null)
            {
                // Pairs with the += in Attach, so a detached spinner no longer drives this
                // control.
                pickerNative.ItemSelected -= HandleSelectionChanged;
            }
            base.OnDetachNative();
        }

        public VPicker()
        {
        }

        public VPicker(string name) : this()
        {
            // Chains to the default constructor and only adds the name.
            Name = name;
        }

        /// <summary>
        /// Reads SelectedIndex, so SelectedIndexFn is honoured, and throws when Items is non-null
        /// and the index is out of range, for example 0 on an empty list.
        /// </summary>
        public string SelectedText => Items?[SelectedIndex].Text ?? string.Empty;

        public int SelectedIndex
        {
            // SelectedIndexFn overrides the stored index for reads, while writes go to the stored
            // field.
            get => SelectedIndexFn != null ? SelectedIndexFn(this) : _SelectedIndex;
            set => this.AssignAndSet(ref _SelectedIndex, value);
        }

        public System.Func<VPickerBase, int> SelectedIndexFn { get; set; }

        public System.Action<int, int> SelectionChanged { get; set; }

        private int _SelectedIndex;

        public void OnSelectionChange(int newValue)
        {
            // Recorded before the repeat check, so unchanged selections are recorded too.
            this.RecordUIEvent(newValue);

            //Prevent Item Changes if setting UIx
            if (_SelectedIndex == newValue) return;

            // The repeat check compares against the stored field, not SelectedIndexFn: with 2
            // stored and the spinner reporting 2, nothing fires even if SelectedIndexFn returns 5.
            _SelectedIndex = newValue;
            if (SelectionChanged != null)
            {
                // Index is passed as the first argument and newValue as the second, and
                // SelectionChanged is read when the scheduled action runs.
                ScheduleInput(() => SelectionChanged?.Invoke(Index, newValue));
            }
        }

        public VPicker Set
        (
            string fontColor = null,
            FontStyle? fontStyle = null,
            int? fontSize = null,
            string bgColor = null,
            System.Func<VControl, bool> enabledFn = null,
            System.Func<VTextControl, string> textFn = null,
            bool? visible = null,
            System.Func<VVisualElement, bool> visibleFn = null,
            bool? excluded = null,
            int? selectedIndex = null,
            System.Func<VPickerBase, int> selectedIndexFn = null,
            System.Func<VPickerBase, System.Collections.Generic.List<VPickerItem>> itemsFn = null,
            System.Action<int, int> selectionChanged = null,
            string placeholder = null,
            System.Func<VPickerBase, string> placeholderFn = null
        )
        {
            // Null arguments keep the current values, so Set cannot clear a setting.
            BgColor = bgColor ?? _BgColor;
            FontColor = fontColor ?? _FontColor;
            FontStyle = fontStyle ?? _FontStyle;
            FontSize = fontSize ?? _FontSize;
            EnabledFn = enabledFn ?? EnabledFn;
            TextFn = textFn ?? TextFn;
            Visibility = visible != null ? VUtils.ToVisibility(visible.Value) : _Visibility;
            VisibleFn = visibleFn ?? VisibleFn;
            Excluded = excluded ?? Excluded;
            //SelectedIndex and SelectedIndexFn is mutually exclusive
            SelectedIndex = selectedIndex ?? SelectedIndex;
            // With no selectedIndex argument, the current read value, possibly from the old
            // SelectedIndexFn, is written back before the new function is set.
            SelectedIndexFn = selectedIndexFn ?? SelectedIndexFn;
            ItemsFn = itemsFn ?? ItemsFn;
            SelectionChanged = selectionChanged ?? SelectionChanged;
            Placeholder = placeholder ?? Placeholder;
            PlaceholderFn = placeholderFn ?? PlaceholderFn;
            return this;
        }
    }
}
