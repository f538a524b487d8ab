/*
 * Wraps a multi-select native spinner as a virtual picker control. Attach hooks the spinner's
 * ItemsSelected callback, which passes the user's picks as an index list into OnSelectionChange.
 * That method skips unchanged sets, stores the new list and schedules SelectionChanged. In the
 * other direction, UpdateUI queues an Items push, and SetNativeProperty sends Items to the spinner
 * with _ignoreChange raised, so callbacks during that push are not taken as user input.
 * SelectedIndicesFn, when set, overrides the stored selection for reads.
 */
using Android.Widget;
using System.Collections.Generic;
using System.Linq;

namespace Synotec.Mobile.UI
{
    public class VMultiPicker : VPickerBase
    {
        public override Android.Views.View ToNative()
        {
            var nativeView = new Synotec.Droid.UI.SpinnerView(GetContext(), true, false);
            Attach(nativeView, false);
            return nativeView;
        }

        public override void Attach(Android.Views.View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            var spinnerNative = (NativeView as Synotec.Droid.UI.SpinnerView)?.Spinner;
            if(spinnerNative != null)
            {
                // This is an assignment rather than +=, so the spinner holds exactly this one
                // callback, which OnDetachNative clears.
                spinnerNative.ItemsSelected = HandleSelectionChanged;
            }
        }

        /// <summary>
        /// Raised only around the Items push in SetNativeProperty.
        /// </summary>
        private bool _ignoreChange;

        private float GetHeightNative()
        {
            // Always NaN, so SelfSizeMultiPicker leaves the height it is given unchanged.
            return float.NaN;
        }

        private void HandleSelectionChanged(IEnumerable<int> selectedIndices)
        {
            // Callbacks are ignored once the native spinner is gone and while Items is being
            // pushed.
            if ((NativeView as Synotec.Droid.UI.SpinnerView)?.Spinner != null && !_ignoreChange)
            {
                OnSelectionChange(selectedIndices.ToList());
            }
        }

        public override bool UpdateUI(bool updateAllProps = false)
        {
            if (!base.UpdateUI(updateAllProps)) return false;

            //Update if we just got Native View (and initially skipped)
            if ((NativeView as Synotec.Droid.UI.SpinnerView)?.Spinner == null) return false; //Return false to remove from list of editedvisuals
            
            // Every successful update pushes the item list again, even when only other properties
            // changed.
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
                case nameof(SelectedIndices):
                    //Items is reset so that viewgroup is changed
                    pickerNative.SetItems(Items);
                    return true;
                case nameof(Items):
                    // Unlike the SelectedIndices case, this push is guarded, so a selection
                    // callback raised during SetItems is not reported as a user change.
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
                pickerNative.ItemsSelected = null;
            }
            base.OnDetachNative();
        }

        public VMultiPicker()
        {
            // Routes the layout's self-size query through SelfSizeMultiPicker.
            SelfSize = SelfSizeMultiPicker;
        }

        protected void SelfSizeMultiPicker(ref float w, ref float h)
        {
            float myHeight = GetHeightNative();
            // h changes only when the native height is a number; NaN keeps the layout's own value.
            if (!float.IsNaN(myHeight)) { h = myHeight; }
        }

        public string SelectedText
        {
            get
            {
                // Read once, so a SelectedIndicesFn is evaluated a single time for the whole join.
                var selectedIndices = SelectedIndices;
                // Items are matched by their IndexOf position, so items A, B, C with indices [0,
                // 2] give "A, C", and a null selection gives an empty string.
                return string.Join(", ", Items.Where(l => selectedIndices != null && selectedIndices.Contains(Items.IndexOf(l))).Select(l => l.Text)) ?? string.Empty;
            }
        }

        public List<int> SelectedIndices
        {
            // A SelectedIndicesFn wins over the stored list for reads, while writes always go to
            // the stored list.
            get => SelectedIndicesFn != null ? SelectedIndicesFn(this) : _selectedIndices;
            set => this.AssignAndSet(ref _selectedIndices, value);
        }

        public System.Func<VPickerBase, List<int>> SelectedIndicesFn { get; set; }

        public System.Action<VMultiPicker> SelectionChanged { get; set; }

        private List<int> _selectedIndices;

        public void OnSelectionChange(List<int> newSelecteds)
        {
            // Every callback is recorded, even one that turns out to be unchanged.
            this.RecordUIEvent(newSelecteds);
            // Order does not matter: stored [2, 0] and new [0, 2] have equal counts and nothing is
            // left after Except, so no event fires. A first selection, with nothing stored yet,
            // always goes through.
            if (_selectedIndices != null && _selectedIndices.Count == newSelecteds.Count && !_selectedIndices.Except(newSelecteds).Any()) return;

            // Writes the field directly, bypassing the SelectedIndices setter and its AssignAndSet
            // call.
            _selectedIndices = newSelecteds;
            if (SelectionChanged != null)
            {
                // SelectionChanged is read again when the scheduled action runs, so clearing it in
                // the meantime cancels the call.
                ScheduleInput(() => SelectionChanged?.Invoke(this));
            }
        }

        public VMultiPicker Set
        (
            string fontColor = null,
            FontStyle? fontStyle = null,
            int? fontSize = null,
            string bgColor = null,
            System.Func<VControl, bool> enabledFn = null,
            System.Func<VLabel, string> textFn = null,
            bool? visible = null,
            System.Func<VVisualElement, bool> visibleFn = null,
            bool? excluded = null,
            List<int> selectedIndices = null,
            System.Func<VPickerBase, List<int>> selectedIndicesFn = null,
            System.Func<VPickerBase, System.Collections.Generic.List<VPickerItem>> itemsFn = null,
            System.Action<VMultiPicker> selectionChanged = null
        )
        {
            // Null arguments keep the current values, so Set cannot clear a setting.
            BgColor = bgColor ?? _BgColor;
            FontColor = fontColor ?? _FontColor;
            FontStyle = fontStyle ?? _FontStyle;
            FontSize = fontSize ?? _FontSize;
            EnabledFn = enabledFn ?? EnabledFn;
            Visibility = visible != null ? VUtils.ToVisibility(visible.Value) : _Visibility;
            VisibleFn = visibleFn ?? VisibleFn;
            // SelectedIndices is written before SelectedIndicesFn. With no selectedIndices
            // argument, the current read value, which may come from the old SelectedIndicesFn, is
            // written back into the stored list.
            SelectedIndices = selectedIndices ?? SelectedIndices;
            SelectedIndicesFn = selectedIndicesFn ?? SelectedIndicesFn;
            Excluded = excluded ?? Excluded;
            ItemsFn = itemsFn ?? ItemsFn;
            SelectionChanged = selectionChanged ?? SelectionChanged;
            return this;
        }
    }
}
