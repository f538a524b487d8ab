using Android.App;
using Android.Text;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Droid.Widgets
{
    /// <summary>
    /// Text widget for numbers: numeric keyboard (either decimal separator accepted) and input
    /// limited to a valid number with at most DecimalPlaces decimals.
    /// </summary>
    public abstract class NumericWidget<T> : StringWidget<T> where T : StringWidgetVM
    {
        protected NumericWidget(Activity context, T viewmodel) : base(context, viewmodel)
        {
        }

        protected abstract NumericInputFilterType FilterType { get; }

        /// <summary>
        /// -1 for no limit.
        /// </summary>
        protected virtual int DecimalPlaces => FilterType == NumericInputFilterType.Integer ? 0 : -1;

        protected override void ApplyAnswerFormat()
        {
            _answer.SetSingleLine(true);
            _answer.Hint = ViewModel.Answer_Hint;
            var isDecimal = FilterType == NumericInputFilterType.Decimal;
            _answer.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned | (isDecimal ? InputTypes.NumberFlagDecimal : 0);
            _answer.KeyListener = new GlobalisedDecimalKeyListener(true, isDecimal);
            IInputFilter numeric = new InputFilterNumeric(DecimalPlaces);
            _answer.SetFilters(ViewModel.MaxLength > 0
                ? new[] { numeric, new InputFilterLengthFilter(ViewModel.MaxLength) }
                : new[] { numeric });
        }
    }
}
