using System;
using System.ComponentModel;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Pages.LocationTap;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels;
using Synotec.Mobile.Workers;

namespace Synotec.Mobile.Presenters
{
    /// <summary>
    /// Read-only map of a list of positions. Parameters are read by MapDisplayVM, then the
    /// optional tile source URL and overlay.
    /// </summary>
    public class MapDisplayPR : PagePresenterBase<object, MapDisplayVPage>
    {
        readonly MapDisplayVM _vm = new MapDisplayVM();
        string _tileSourceUrl;
        string _overlayGeo;

        /// <summary>
        /// parameters: positions (or a search text), title, show user location, [map type,
        /// tile source URL, overlay GeoJSON].
        /// </summary>
        protected override void InitialiseModel(object[] parameters)
        {
            _vm.Initialise(parameters);
            _vm.PropertyChanged += HandleVMPropertyChanged;
            Title = _vm.Title;
            if (parameters.Length > 4)
                _tileSourceUrl = parameters[4] as string;
            if (parameters.Length > 5)
                _overlayGeo = parameters[5] as string;
        }

        protected override bool CanShowForceSync => false;

        protected override void InitialisePage()
        {
            base.InitialisePage();
            var annotations = new VLayout<VMapAnnotation>();
            foreach (var point in _vm.MapPoints)
                annotations.Add(point.ToVMapAnnotation());
            Page.Map.Set(annotations, mapType: _vm.MapType, mapTileSourceUrl: _tileSourceUrl, showUserLocation: _vm.ShowUserLocation);
            Page.Map.OverlayGeo = _overlayGeo;
            if (_vm.MapPoints.Count > 0)
                Page.Map.Region = _vm.GetRegionForMapPoints();
        }

        public override void OnResume()
        {
            base.OnResume();
            Page.UpdateUI(false);
        }

        /// <summary>
        /// Route (from the user's location to the first point) shows when there is a point to go to.
        /// </summary>
        protected override void SetNavBar()
        {
            base.SetNavBar();
            Page.NavBar.RightBtn0.Set(text: T.Route, visible: _vm.MapPoints.Count > 0);
            ScreenDesignUtils.ApplyDesignStyle(Page.NavBar.RightBtn0, VirtualUI.P.Config.NavStyle, 0);
        }

        protected override void NavBtnTapped(int btnIndex)
        {
            if (btnIndex == 2)
                _vm.TitleBtn_Execute(1);
        }

        void HandleVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "GetAndShowRoute")
                return;
            if (AppConfig.Geo.LastPosition is GeoPosition from)
            {
                BgWorker.Schedule(() => ShowRoute(from));
                return;
            }
            SetBusy(true, T.CheckingLocation);
            AppConfig.Geo.CaptureLocation(position =>
            {
                SetBusy(false);
                if (position == null)
                    ShowAlert(T.GPSError);
                else
                    BgWorker.Schedule(() => ShowRoute(position));
            }, 30, 5);
        }

        /// <summary>
        /// The server works out the route; the map draws it with its distance and offers to navigate.
        /// </summary>
        void ShowRoute(GeoPoint from)
        {
            SetBusy(true, T.Loading);
            try
            {
                var route = WebServiceCaller.GetMapRoute(from, _vm.MapPoints[0], MapRouteType.CarFastest);
                if (route.HasRoute)
                    Page.Map.ShowRoute(route.RouteWayPoints, route.Distance, Title);
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error(this, ex);
                ShowAlert(ex.Message);
            }
            finally
            {
                SetBusy(false);
            }
        }

        public override void Dispose()
        {
            _vm.PropertyChanged -= HandleVMPropertyChanged;
            _vm.Dispose();
            base.Dispose();
        }
    }
}
