/*
 * Keeps a list of geo point widgets and an index of the current one. The map draws a marker for
 * each answered widget. Tapping a marker moves the index to it, and a long press answers the
 * current widget and moves to the next. The nav bar arrows also step the index. Every change ends
 * in Refresh, which rebuilds the title and arrows and redraws the map from the same list.
 */
using System.Collections.Generic;
using System.Linq;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Pages.LocationTap;
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters
{
    /// <summary>
    /// Lets the user step through the neighbouring geo point questions of a form page and set
    /// each one by long-pressing the map; each answer is saved at once and the next point follows.
    /// </summary>
    public class MapCapturePR : PagePresenterBase<object, MapCaptureVPage>
    {
        /// <summary>
        /// After initialisation, each step that changes _current keeps it between 0 and Count - 1.
        /// </summary>
        List<GeoPointWidgetPR> _geoWidgets;
        int _current;
        GeoMapType _mapType = GeoMapType.Standard;
        string _tileSourceUrl;
        string _overlayGeo;

        GeoPointWidgetPR Current => _geoWidgets[_current];

        /// <summary>
        /// parameters: geo point widgets, index of the one to start with, [map type, tile source
        /// URL, overlay GeoJSON].
        /// </summary>
        protected override void InitialiseModel(object[] parameters)
        {
            _geoWidgets = parameters[0] as List<GeoPointWidgetPR>;
            // An unboxing cast, so parameters[1] must be a boxed int or the cast throws
            // InvalidCastException.
            _current = (int)parameters[1];
            // Optional values are read by length: with four parameters the map type and tile URL
            // are set, and the overlay stays null.
            if (parameters.Length > 2)
                _mapType = (GeoMapType)parameters[2];
            if (parameters.Length > 3)
                _tileSourceUrl = parameters[3] as string;
            if (parameters.Length > 4)
                _overlayGeo = parameters[4] as string;
            Title = _geoWidgets.Count > 1 ? T.MapLocations : T.MapLocation;
        }

        protected override bool CanShowForceSync => false;

        protected override void InitialisePage()
        {
            base.InitialisePage();
            // Annotations are passed as a function, so each call rebuilds them from the current
            // answers and index.
            Page.Map.Set(annotationsFn: v => GetAnnotations(), mapType: _mapType, mapTileSourceUrl: _tileSourceUrl,
                showUserLocation: true, selectionChanged: MapSelectionChanged, longPressed: MapLongPressed);
            Page.Map.OverlayGeo = _overlayGeo;
            // The region fits only answered points; with none answered the map keeps its own
            // region.
            var positions = _geoWidgets.Where(w => w.Position != null).Select(w => w.Position).ToList();
            if (positions.Count > 0)
                Page.Map.Region = MappingUtils.CalculateRegion(positions);
        }

        VLayout<VMapAnnotation> GetAnnotations()
        {
            var annotations = new VLayout<VMapAnnotation>();
            for (int i = 0; i < _geoWidgets.Count; i++)
            {
                var position = _geoWidgets[i].Position;
                if (position == null)
                    continue;
                // The title is written onto the widget's own position object before it is
                // converted.
                position.Title = _geoWidgets[i].GetTitle();
                var annotation = position.ToVMapAnnotation();
                // The marker index is the widget's list position even when earlier widgets are
                // skipped: with widgets 0 and 2 answered, the markers carry 0 and 2, so
                // SelectedIndex maps straight back to the list.
                annotation.Index = i;
                annotation.Selected = i == _current;
                annotations.Add(annotation);
            }
            return annotations;
        }

        /// <summary>
        /// Tapping a point's marker makes that point the current one.
        /// </summary>
        void MapSelectionChanged(VMapView map)
        {
            if (map.SelectedIndex < 0 || map.SelectedIndex >= _geoWidgets.Count)
                return;
            _current = map.SelectedIndex;
            Refresh();
        }

        void MapLongPressed(VMapView map)
        {
            // With no selected location, the long press does nothing.
            if (map.Selected == null)
                return;
            SetAnswerOnCurrent(map.Selected.Latitude, map.Selected.Longitude);
        }

        void SetAnswerOnCurrent(double lat, double lon)
        {
            var geoPosition = new GeoPosition
            {
                Latitude = lat,
                Longitude = lon,
                Accuracy = 5
            };
            Current.SetBinaryData(geoPosition.ToDataString());
            // The index advances after an answer but stays on the last point: with three widgets,
            // answering index 2 keeps it at 2.
            if (_current < _geoWidgets.Count - 1)
                _current++;
            Refresh();
        }

        void Refresh()
        {
            SetNavBar();
            Page.UpdateUI();
        }

        /// <summary>
        /// With several points, arrows on the right step to the previous and next point.
        /// </summary>
        protected override void SetNavBar()
        {
            base.SetNavBar();
            VPage.NavBar.Title.Text = Current.GetTitle();
            // A single point gets its title but no arrows.
            if (_geoWidgets.Count < 2)
                return;
            VPage.NavBar.RightBtn0.Set(icon: SystemIcon.ArrowLeft.ToString(), visible: _current > 0);
            VPage.NavBar.RightBtn1.Set(icon: SystemIcon.ArrowRight.ToString(), visible: _current < _geoWidgets.Count - 1);
        }

        protected override void NavBtnTapped(int btnIndex)
        {
            // Indexes 2 and 3 are the right-hand arrows set in SetNavBar. Any other index, or an
            // arrow pressed at the end of the list, returns without a refresh.
            if (btnIndex == 2 && _current > 0)
                _current--;
            else if (btnIndex == 3 && _current < _geoWidgets.Count - 1)
                _current++;
            else
                return;
            Refresh();
        }
    }
}
