/*
 * Holds the points, title and display options for a map screen. Its single title button is turned
 * into a route request, which the view receives as a GetAndShowRoute property-change notification.
 */
using System.Collections.Generic;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.ViewModels
{
    /// <summary>
    /// Generic map display ViewModel. It accepts a list of positions (ideally not more than a few hundred)
    /// </summary>
    public class MapDisplayVM : ViewModelBase<object>
    {
        public List<GeoPosition> MapPoints { get; set; }
        public string SearchText { get; set; }
        public bool ShowUserLocation { get; set; }
        public GeoMapType MapType { get; set; }

        public MapDisplayVM()
        {
            Title = AppStrings.Current.MapPointHint;
        }

        public override void Initialise(object[] parameters)
        {
            // parameters[0] is either a list of positions or, failing that, a search string with
            // an empty point list. parameters[1] is the title, parameters[2] the show-location
            // flag, and an optional parameters[3] the map type.
            MapPoints = parameters[0] as List<GeoPosition>;

            if (MapPoints == null)
            {
                MapPoints = new List<GeoPosition>();
                SearchText = parameters[0] as string;
            }

            Title = parameters[1] as string;
            ShowUserLocation = (bool)parameters[2];

            MapType = GeoMapType.Standard;
            if (parameters.Length > 3) MapType = (GeoMapType)parameters[3];
        }

        protected override void SetTitleUI()
        {
            base.SetTitleUI();

            TitleRightBtn0 = new UIElementConfig { Label_Text = AppStrings.Current.Route, Label_Style = AppConfig.Provider.Config.NavStyle, Index = 1 };
        }

        public override void TitleBtn_Execute(int btnIndex)
        {
            if (btnIndex != 1) return;
            // Button 1 is the Route button from SetTitleUI; pressing it is reported as a
            // GetAndShowRoute property change for the view to act on.
            RaisePropertyChanged("GetAndShowRoute");
        }

        public MapRegion GetRegionForMapPoints()
        {
            return MappingUtils.CalculateRegion(MapPoints);
        }
    }
}
