/*
 * Lets the user place points on a map for a list of geo-point widgets, one widget at a time.
 * Initialise receives the widgets, the starting index and an optional map type, and the arrow
 * title buttons move CurrentVMIndex backwards and forwards. SetAnswerOnCurrentVM stores a tapped
 * position on the current widget, saves the parent form's answers and moves to the next widget.
 * Each index change raises CurrentVMIndex for the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Models;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.ServiceModel;
using Location = global::Android.Locations.Location;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using NRosa.Core.Model.Utils;
using ServiceStack.Text;

namespace Synotec.Mobile.ViewModels
{
    public class MapCaptureVM : ViewModelBase<Object>
    {
        public List<GeoPointWidgetVM> GeoVMs { get; set; }
        public int CurrentVMIndex { get; set; }
        public bool FindCurrentLocation { get; set; }
        public GeoMapType MapType { get; set; }
        public GeoPointWidgetVM CurrentGeoVM
        {
            // Throws if CurrentVMIndex lies outside GeoVMs; after Initialise, every change made in
            // this class keeps it between 0 and Count - 1.
            get { return GeoVMs[CurrentVMIndex]; }
        }

        public MapCaptureVM()
        {
            Title = AppStrings.Current.MapLocation;
        }

        public override void Initialise(object[] parameters)
        {
            GeoVMs = parameters[0] as List<GeoPointWidgetVM>;
            CurrentVMIndex = (int)parameters[1];
            MapType = GeoMapType.Standard;
            if (parameters.Length > 2) MapType = (GeoMapType)parameters[2];
            Title = GeoVMs.Count > 1 ? AppStrings.Current.MapLocations : AppStrings.Current.MapLocation;
        }

        protected override void SetTitleUI()
        {
            base.SetTitleUI();

            // With fewer than two points no arrows are shown. The left arrow (index 1) appears
            // except on the first point, and the right arrow (index 2) except on the last.
            if (GeoVMs.Count < 2) return;

            if (CurrentVMIndex > 0)
                TitleRightBtn0 = new UIElementConfig { Thumb_Icon = SystemIcon.ArrowLeft.ToString(), Index = 1 };
            if (CurrentVMIndex < GeoVMs.Count - 1)
                TitleRightBtn1 = new UIElementConfig { Thumb_Icon = SystemIcon.ArrowRight.ToString(), Index = 2 };
        }

        public override void TitleBtn_Execute(int btnIndex)
        {
            if (btnIndex == 1 && CurrentVMIndex > 0)
            {
                CurrentVMIndex--;
                RaisePropertyChanged("CurrentVMIndex");
            }
            else if (btnIndex == 2 && CurrentVMIndex < GeoVMs.Count - 1)
            {
                CurrentVMIndex++;
                RaisePropertyChanged("CurrentVMIndex");
            }
        }

        public void SetAnswerOnCurrentVM(double lat, double lon)
        {
            // A point placed by hand is stored with a fixed Accuracy of 5.
            var geoPosition = new GeoPosition
            {
                Latitude = lat,
                Longitude = lon,
                Accuracy = 5
            };

            CurrentGeoVM.SetBinaryData(geoPosition.ToDataString());
            CurrentGeoVM.ParentVM.SaveAnswersForCurrentScreen(false);

            // Moves ahead automatically except on the last point, so further taps there overwrite
            // it.
            if (CurrentVMIndex < GeoVMs.Count - 1)
            {
                CurrentVMIndex++;
                RaisePropertyChanged("CurrentVMIndex");
            }
        }

        public override void Dispose()
        {
            GeoVMs.Clear();
            GeoVMs = null;
            base.Dispose();
        }
    }
}
