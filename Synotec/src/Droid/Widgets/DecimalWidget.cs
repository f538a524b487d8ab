/*
 * A numeric widget in decimal mode, whose decimal-place limit comes from the model's
 * MaxDecimalFractions instead of the base's unlimited default.
 */
using Android.App;
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Droid.Widgets
{
    public class DecimalWidget : NumericWidget<DecimalWidgetVM>
    {
        public DecimalWidget(Activity context, DecimalWidgetVM viewmodel) : base(context, viewmodel)
        {
        }

        protected override NumericInputFilterType FilterType => NumericInputFilterType.Decimal;

        protected override int DecimalPlaces => ViewModel.MaxDecimalFractions;
    }
}
