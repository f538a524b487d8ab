/*
 * A numeric text box whose keyboard and input filter follow MaxDecimalFragments, reapplied when
 * that value or a related input setting changes.
 */
using Android.Text;
using Android.Widget;

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Text box for numbers: a numeric keyboard, and input filtered to a valid (partial) number
    /// with at most MaxDecimalFragments decimals (-1 unlimited, 0 whole numbers).
    /// </summary>
    public class VNumericTextBox : VTextBox
    {
        int _MaxDecimalFragments = -1;

        public VNumericTextBox(string name) : base(name)
        {
        }

        public int MaxDecimalFragments
        {
            get => _MaxDecimalFragments;
            set => AssignAndSet(ref _MaxDecimalFragments, value);
        }

        /// <summary>
        /// The base runs first and its result is returned when native calls are ignored, the view
        /// is not an EditText, or the property is unrelated.
        /// </summary>
        public override bool SetNativeProperty(string propertyName = "")
        {
            var handled = base.SetNativeProperty(propertyName);
            if (IgnoreNativeCalls || NativeView is not EditText view ||
                !(propertyName is nameof(MaxDecimalFragments) or nameof(InputFormat) or nameof(DisablePredictiveSpelling)))
                return handled;

            // Any value other than 0 allows decimals, including -1. Example: 2 adds the decimal
            // flag and passes 2 to the filter, while 0 gives a signed whole-number keyboard.
            bool decimals = MaxDecimalFragments != 0;
            view.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned | (decimals ? InputTypes.NumberFlagDecimal : 0);
            view.KeyListener = new GlobalisedDecimalKeyListener(true, decimals);
            VUtils.FiltersAddOrUpdate(view, new InputFilterNumeric(MaxDecimalFragments));
            return true;
        }
    }
}
