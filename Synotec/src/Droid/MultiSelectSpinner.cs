/*
 * Wraps an Android Spinner so it can act either as a normal single-choice dropdown or as a
 * multi-choice picker. Options come from OptionsFn each time ResetAdapter runs. In single mode the
 * adapter lists every label; in multi mode it holds one summary label, and a tap opens a checkbox
 * dialog instead. Selection is tracked through the options' IsSelected flags, from which
 * SelectedIndexes is recomputed, and changes are reported through SelectionChanged. The
 * _raiseSelectionChange flag lets code move the selection without HandleItemSelected reporting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Java.Lang;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile;
using Synotec.Mobile.UI;
using Synotec.Droid.Utils;

namespace Synotec.Droid
{
    public class MultiSelectSpinner : Android.Widget.Spinner
    {
        /// <summary>
        /// Receives the selected positions: SelectedIndexes in multi mode, otherwise a one-element
        /// list holding the picked position.
        /// </summary>
        public Action<List<int>> SelectionChanged { get; set; }

        public bool IsMultiSelect { get; set; }
        public List<int> SelectedIndexes { get; private set; }
        public Func<List<UIElementConfig>> OptionsFn { get; set; }

        private bool _displayRight;
        /// <summary>
        /// Options snapshot taken by the last ResetAdapter; PerformClick and HandleMultiChoiceClick
        /// index into it by dialog position.
        /// </summary>
        private List<UIElementConfig> _options;
        
        /// <summary>
        /// While false, HandleItemSelected does not call SelectionChanged.
        /// </summary>
        private bool _raiseSelectionChange = true;

        public MultiSelectSpinner(Context context, Func<List<UIElementConfig>> optionsFn, bool isMultiSelect = false, bool displayRight = false)
            : base(context)
        {
            _displayRight = displayRight;
            // Right padding is set to the left padding value, so the text inset is the same on
            // both sides.
            this.SetPadding(this.PaddingLeft, this.PaddingTop, this.PaddingLeft, this.PaddingBottom);
            this.SetBackgroundColor(Android.Graphics.Color.Transparent);

            this.LayoutParameters = LayoutUtils.LayoutWrapWidthWrapHeight();

            this.OptionsFn = optionsFn;
            this.IsMultiSelect = isMultiSelect;

            this.ItemSelected += this.HandleItemSelected;

            // The handler is attached before the adapter is built; ResetAdapter clears
            // _raiseSelectionChange around its single-mode SetSelection.
            this.ResetAdapter();
        }

        /// <summary>
        /// Constructor for an existing Java peer: it subscribes no handler and builds no adapter.
        /// </summary>
        public MultiSelectSpinner(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public void SetSelected(List<int> selectedIndexes)
        {
            // In multi mode ResetAdapter replaces the list stored here with one rebuilt from the
            // options' IsSelected flags, so the passed indexes take effect only through those
            // flags.
            this.SelectedIndexes = selectedIndexes;
            if (this.IsMultiSelect)
            {
                ResetAdapter();
            }
            else
            {
                // An empty list yields 0, so the first item is chosen; a position at or past the
                // adapter count is ignored.
                var pos = selectedIndexes.FirstOrDefault();
                if (this.SelectedItemPosition != pos && pos < this.Adapter.Count)
                {
                    _raiseSelectionChange = false;
                    this.SetSelection(pos);
                    _raiseSelectionChange = true;
                }
            }
        }

        private void HandleItemSelected(object sender, ItemSelectedEventArgs e)
        {
            if (_raiseSelectionChange && this.SelectionChanged != null)
            {
                // In multi mode the adapter has a single summary row, so the position carries
                // nothing and SelectedIndexes is reported instead.
                var selected = this.IsMultiSelect ? this.SelectedIndexes : new List<int> { e.Position };
                this.SelectionChanged(selected);
            }
        }

		public override bool PerformClick()
        {
            // A disabled spinner consumes the click without opening anything.
            if (!this.Enabled)
            {
                return true;
            }
            try
            {
                this.RequestFocusFromTouch();
            }
            catch (System.Exception)
            {
            }

            if (!this.IsMultiSelect)
            {
                return base.PerformClick();
            }

            //array of options
            var options = this._options.Select(o => o.Label_Text).ToArray();
            //array indicating selected/not
            var selected = this._options.Select(o => o.IsSelected) .ToArray();

            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this.Context);
            // The dialog's initial checks come from each option's IsSelected, in the same order as
            // _options.
            builder.SetMultiChoiceItems(options, selected, this.HandleMultiChoiceClick);

            Android.App.AlertDialog dialog = builder.Create();
            // OK re-reads OptionsFn and rebuilds the summary label; toggles show there only if
            // OptionsFn returns the same UIElementConfig instances that were toggled.
            dialog.SetButton(AppStrings.Current.Ok, (a, b) =>
                            {
                                this.ResetAdapter();
                            });
            dialog.Show();
            return true;
        }

        public void HandleMultiChoiceClick(object sender, DialogMultiChoiceClickEventArgs e)
        {
            // Each toggle flips the flag and reports the new selection at once, before OK is
            // pressed.
            _options[e.Which].IsSelected = !_options[e.Which].IsSelected;
            SelectedIndexes = _options.Where(d => d.IsSelected).Select(d => _options.IndexOf(d)).ToList();
            SelectionChanged?.Invoke(SelectedIndexes);
        }

        public void ResetAdapter()
        {
            List<string> labels = null;
            
            this._options = this.OptionsFn();

            if (IsMultiSelect)
            {
                labels = new List<string>();
                // Multi mode shows one row joining the selected labels, e.g. "A, C"; with nothing
                // selected the row is an empty string.
                labels.Add(string.Join(", ",
                   ( from d in _options 
                    where d.IsSelected
                    select d.Label_Text)));
            }
            else
            {
                labels = _options.Select (d => d.Label_Text).ToList();
            }

            // _displayRight picks the right-aligned white item layout over the left-aligned one.
            var view = _displayRight ? Resource.Layout.simple_spinner_item_right_white : Resource.Layout.simple_spinner_item_left;
            var adpt = new ArrayAdapter<string> (base.Context, view, Resource.Id.Text, labels.ToArray ());
            adpt.SetDropDownViewResource(Resource.Layout.simple_spinner_dropdown_item);          
            this.Adapter = adpt;

            // Indexes come from the IsSelected flags via IndexOf; for example, flags false, true,
            // true give [1, 2].
            SelectedIndexes = _options.Where(d => d.IsSelected).Select(d => _options.IndexOf(d)).ToList();
            if (IsMultiSelect) 
            {
                // Multi mode always shows its single summary row at position 0.
                this.SetSelection(0);
            }
            else 
            {
                _raiseSelectionChange = false;
                this.SetSelection (this.IsMultiSelect ? 0 : SelectedIndexes.FirstOrDefault());
                _raiseSelectionChange = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
                base.Dispose(disposing);
            
            // Detaches the item handler and drops the caller-supplied delegates before base
            // disposal.
            this.ItemSelected -= HandleItemSelected;
            
            SelectionChanged = null;
            this.OptionsFn = null;
            base.Dispose(disposing);
        }
    }
}
