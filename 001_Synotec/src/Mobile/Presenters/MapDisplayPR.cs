using Synotec.Mobile.Pages.LocationTap;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels;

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

        public override void Dispose()
        {
            _vm.Dispose();
            base.Dispose();
        }
    }
}
