/*
 * A FrameLayout hosts one MultiSelectSpinner that fills it, set up by Init from constructor flags
 * or the MultiSelectSpinner XML attribute, and passes Enabled and Prompt through to it. The
 * spinner shows VPickerItem texts. In single-select mode it acts as a plain Spinner with one row
 * per item. In multi-select mode a tap opens a checkbox dialog that toggles each item's Selected
 * flag and reports the selected indices through ItemsSelected, while the spinner's only row shows
 * the selected texts joined by commas.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Graphics;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using Java.Lang;
using System.Collections.Generic;
using Synotec.Common.Utils;
using Synotec.Mobile;
using Exception = System.Exception;

namespace Synotec.Droid.UI
{
    [Register("synotec.droid.ui.SpinnerView")]
    public class SpinnerView : FrameLayout
    {
        /// <summary>
        /// Created once in Init; all public members reach the spinner through this field.
        /// </summary>
        MultiSelectSpinner _spinner;
        public Action<List<int>> ItemsSelected { get; set; }

        public SpinnerView(IntPtr ptr, Android.Runtime.JniHandleOwnership owner) : base(ptr, owner)
        {
            Init(Context);
        }

        public SpinnerView(Context context) : base(context)
        {
            Init(context); ;
        }

        public SpinnerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context, attrs);
        }
        
        public SpinnerView(Context context, bool isMultiSelect = false, bool displayHorizontal = false) : base(context)
        {
            Init(context, isMultiSelect: isMultiSelect, displayHorizontal: displayHorizontal);
        }

        void Init(Context context, IAttributeSet attributeSet = null, bool isMultiSelect = false, bool displayHorizontal = false)
        {
            // if we didn't specify the the multi select was true via
            // the constructor but it was specified in the attribute set
            // then use it.
            if (attributeSet != null)
            {
                var styles = context.ObtainStyledAttributes(attributeSet, Resource.Styleable.MultiSelectSpinner);
                try
                {
                    // Index 0 of the styleable array is read, and the constructor value is the
                    // default when the attribute is absent. Recycle runs in finally so the
                    // TypedArray is released even if reading throws.
                    isMultiSelect = styles.GetBoolean(0, isMultiSelect);
                }
                finally
                {
                    styles.Recycle();
                }
            }

            _spinner = new MultiSelectSpinner(context, isMultiSelect);
            _spinner.SetBackgroundColor(Color.Transparent);
            // DisplayRight must be set before ResetAdapter, because the item layout is chosen only
            // when the adapter is first created.
            _spinner.DisplayRight = displayHorizontal;
            _spinner.SetMinimumHeight(AppConfig.DeviceInfo.IsTablet ? 50.Dps() : 40.Dps());
            // Installs an adapter before any items are set.
            _spinner.ResetAdapter();
            _spinner.SetPadding(0, 0, 0, 0);
            AddView(_spinner, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
        }

        public MultiSelectSpinner Spinner
        {
            get { return _spinner; }
        }

        public string Prompt
        {
            get { return _spinner?.Prompt; }
            set
            {
                // Writes through only on change; with no spinner, the getter returns null.
                if (_spinner != null && _spinner.Prompt != value)
                {
                    _spinner.Prompt = value;
                }
            }
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Pushes the state to the inner spinner only when it changes.
                if (base.Enabled != value)
                {
                    base.Enabled = value;
                    if (_spinner != null)
                    {
                        _spinner.Enabled = value;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // important as the event HERE is BOUND to our MultiSelectSpinner basically preventing it from disposing since
                // it has a reference to this event handler (target). Do this if you find yourself unable to dispose a custom control.
                if (_spinner != null)
                {
                    _spinner.ItemsSelected = null;
                    _spinner.Dispose();
                    _spinner = null;
                }
            }
            base.Dispose(disposing);
        }

    }

    public class MultiSelectSpinner : Spinner
    {
        /// <summary>
        /// Order sets the dialog positions, and each item's Index is expected to match its position
        /// because OnMultiChoiceSelection looks items up by Index.
        /// </summary>
        List<VPickerItem> _items;
        public bool IsMultiSelect { get; private set; }

        public bool DisplayRight { get; set; }
        public Action<IEnumerable<int>> ItemsSelected { get; set; }

        public MultiSelectSpinner(Context context, bool isMultiSelect) : base(context) 
        {
            IsMultiSelect = isMultiSelect;
        }

        //needed for reflection
        public MultiSelectSpinner(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Sets what items we want in the spinner
        /// </summary>
        public void SetItems(List<VPickerItem> items)
        {
            // Only a different list instance rebuilds the adapter; edits to the same list need a
            // ResetAdapter call.
            if (_items != items)
            {
                _items = items;
                ResetAdapter();
            }
        }

        public override bool PerformClick()
        {
            // A disabled spinner consumes the click without opening anything.
            if (!Enabled)
            {
                return true;
            }

            try
            {
                SelectedView?.RequestFocusFromTouch();
            }
            catch (Exception)
            {
                //Looks like if this control is within a dialog, we get a system exception for when calling requestFocusFromTouch.
                //so we need a try catch
            }

            if (!IsMultiSelect)
            {
                return base.PerformClick();
            }

            // Multi-select shows no dialog until SetItems has been called.
            if (_items == null)
            {
                return true;
            }
            // Texts and checked states are taken in list order, so dialog position n is _items[n].
            var template = _items.Select(i => i.Text).ToArray();
            var bools = _items.Select(i => i.Selected).ToArray();
            AlertDialog.Builder builder = new AlertDialog.Builder(Context);
            builder.SetMultiChoiceItems(template, bools, OnMultiChoiceSelection);

            AlertDialog alertDialog = builder.Create();
            // Item flags change on each toggle; the OK handler only refreshes the summary row.
            alertDialog.SetButton(Common.AppStrings.Current.Ok, (_, __) =>
            {
                //reset adapter with user selections
                ResetAdapter(); 
            });
            alertDialog.Show();
            return true;
        }

        void OnMultiChoiceSelection(object sender, DialogMultiChoiceClickEventArgs e)
        {
            // Single throws unless exactly one item has Index equal to the tapped position. The
            // selected-index sequence is lazy and is evaluated when the callback enumerates it.
            var item = _items.Single(i => i.Index == e.Which);
            item.Selected = !item.Selected;
            var selectedItems = _items.Where(i => i.Selected).Select(i => i.Index);
            if(ItemsSelected != null)
            {
                ItemsSelected(selectedItems);
            }
        }

        /// <summary>
        /// Multi-select shows one row with the selected texts joined by a comma and space, so with
        /// A and C selected out of A, B, C the row reads "A, C". Single-select shows one row per
        /// item, and no items gives an empty list. An existing ArrayAdapter is refilled in place,
        /// so the layout chosen at first creation stays.
        /// </summary>
        public void ResetAdapter()
        {
            List<string> display = null;
            if (IsMultiSelect)
            {
                if (_items.HasValues())
                {
                    display = new List<string>();
                    display.Add(string.Join(", ", _items.Where(i => i.Selected).Select(i => i.Text)));
                }
            }
            else
            {
                if (_items != null)
                {
                    display = _items.Select(i => i.Text).ToList();
                }
            }

            display = display ?? new List<string>();

            ArrayAdapter arrayAdapter = this.Adapter as ArrayAdapter;
            if (arrayAdapter != null)
            {
                arrayAdapter.Clear();
                arrayAdapter.AddAll(display);
            }
            else
            {
                arrayAdapter = new ArrayAdapter<string>(Context, 
                    DisplayRight ? Resource.Layout.DrawerSpinnerCustomItemRight : Resource.Layout.DrawerSpinnerCustomItem,
                    Resource.Id.spinner_item, display);
                arrayAdapter.SetDropDownViewResource(Resource.Layout.DrawerSpinnerCustomDropDownItem);
                Adapter = arrayAdapter;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Drops the selection callback so the spinner holds no reference to its target
                // after disposal.
                ItemsSelected = null;
            }
            base.Dispose(disposing);
        }
    }
}
