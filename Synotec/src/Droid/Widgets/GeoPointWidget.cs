/*
 * Builds a location question from three buttons: GPS capture, map pick, and a red clear button,
 * with a text line below them that shows the location. An optional address-lookup button appears
 * when the model enables it. Each view is registered with BindingHelper under a name, and the
 * model's bind properties are raised once the layout is complete.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Synotec.Mobile.Controls;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Android.Util;

namespace Synotec.Droid.Widgets
{
    public class GeoPointWidget : QuestionWidget<GeoPointWidgetVM>
    {
        Button _gpsBtn;
        Button _mapBtn;
        Button _clearBtn;
        Button _addyBtn;
        TextView _locationDisplay;

        public GeoPointWidget(Activity context, GeoPointWidgetVM viewmodel)
            : base(context, viewmodel)
        {
            _gpsBtn = LayoutUtils.GetGradientButton(Context, ViewModel.DisplaySmall);
            BindingHelper.RegisterView("GetGPSLocation", _gpsBtn);

            _mapBtn = LayoutUtils.GetGradientButton(Context, ViewModel.DisplaySmall);
            BindingHelper.RegisterView("GetMapLocation", _mapBtn);

            _clearBtn = LayoutUtils.GetGradientButton(Context,
                AppConfig.Styles.Color_RedBtnBg.ToColor(), ViewModel.Clear_IsSmall);
            BindingHelper.RegisterView("Clear", _clearBtn);

            // In horizontal mode all three buttons share one row. Otherwise GPS and map are
            // stacked and the clear button sits in its own row.
            if (ViewModel.DisplayHorizontal)
            {
                var lst = new System.Collections.Generic.List<View> { _gpsBtn, _mapBtn, _clearBtn };
                AddViewsToHorizontalLayout(lst);
            }
            else
            {
                
                AddView(_gpsBtn);
                AddView(_mapBtn);
                var lst2 = new System.Collections.Generic.List<View> { _clearBtn };
                AddViewsToHorizontalLayout(lst2);
            }

            _locationDisplay = new TextView(Context);
            // The location text is drawn one dip smaller than the answer font, centred, with ten
            // dips of padding above and below.
            _locationDisplay.SetTextSize(ComplexUnitType.Dip, _AnswerFontSize - 1);
            _locationDisplay.Gravity = GravityFlags.Center;
            _locationDisplay.SetPadding(0, (10).Dps(), 0, (10).Dps());
            _locationDisplay.SetTextColor(AppConfig.Styles.Color_Hyperlink.ToColor());
            BindingHelper.RegisterView("LocationDisplay", _locationDisplay); 
            this.AddView(_locationDisplay);

            if (ViewModel.AddressEnabled)
            {
                // The address button uses a gradient button with the small flag set to false, not
                // the model's DisplaySmall.
                _addyBtn = LayoutUtils.GetGradientButton(Context, false);
                BindingHelper.RegisterView("FindAddress", _addyBtn);
                this.AddView(_addyBtn);
            }

            ViewModel.RaiseAllBindPropertiesChanged();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _gpsBtn.DisposeIfNotNull(); _gpsBtn = null;
            _mapBtn.DisposeIfNotNull(); _mapBtn = null;
            _locationDisplay.DisposeIfNotNull(); _locationDisplay = null;
            _clearBtn.DisposeIfNotNull(); _clearBtn = null;
            // _addyBtn is null here when AddressEnabled was false at construction.
            _addyBtn.DisposeIfNotNull(); _addyBtn = null;
        }
    }
}
