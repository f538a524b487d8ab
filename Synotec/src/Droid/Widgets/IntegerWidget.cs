/*
 * A numeric widget in integer mode, so the base limits input to zero decimal places and shows no
 * decimal key.
 */
using Android.App;
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Droid.Widgets
{
    public class IntegerWidget : NumericWidget<IntegerWidgetVM>
    {
        public IntegerWidget(Activity context, IntegerWidgetVM viewmodel) : base(context, viewmodel)
        {
        }

        protected override NumericInputFilterType FilterType => NumericInputFilterType.Integer;
    }
}
