/*
 * Android input filter that checks each proposed edit to a numeric field through
 * NumericValidationHelper, choosing integer or decimal rules from DecimalPlaces.
 */
using Android.Text;
using Android.Widget;

namespace Synotec.Mobile.UI
{
    public class InputFilterNumeric : Java.Lang.Object, IInputFilter
    {
        /// <summary>
        /// Any value other than 0, including the default -1, selects the decimal validation path.
        /// </summary>
        public InputFilterNumeric(int decimalPlaces = -1)
        {
            DecimalPlaces = decimalPlaces;
        }

        public int DecimalPlaces { get; private set; }
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            string str = source.SubSequenceFormatted(start, end).ToString();
            // Returning null tells Android to accept the proposed text unchanged.
            if (DecimalPlaces == 0 && Synotec.Common.Utils.NumericValidationHelper.AllowPartialIntegerUpdate(dest.ToString(), dstart, dend, str)) return null;
            if (DecimalPlaces != 0 && Synotec.Common.Utils.NumericValidationHelper.AllowPartialDecimalUpdate(dest.ToString(), dstart, dend, str, DecimalPlaces)) return null;
            // An empty replacement inserts nothing, so the edit is rejected.
            return new Java.Lang.String(string.Empty);
        }
    }
}
