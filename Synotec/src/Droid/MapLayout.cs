/*
 * Hosts a Google Maps fragment inside a frame layout and drives it from shared-layer data:
 * annotations become clustered markers, a GeoJSON string becomes a styled overlay layer, and a
 * route is drawn as a polyline with a distance panel and a navigate button. InitMapFragment starts
 * the asynchronous map load, and OnMapReady (after an optional location-permission check) calls
 * MapReady, which configures the map and cluster manager and then replays any camera target
 * requested before the map existed. Camera, click and info-window callbacks from the map and
 * cluster manager come back into this class. They share the last selected cluster item and the
 * last camera position, and report to callers through the public events and actions.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Droid.UI;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Android.App;
using Android.Gms.Maps.Utils.Clustering;
using Android.Gms.Maps.Utils.Clustering.Algorithm;
using Android.Gms.Maps.Utils.Clustering.View;
using Android.Gms.Maps.Utils.Data;
using Android.Gms.Maps.Utils.Data.GeoJson;
using Org.Json;
using ServiceStack.Common;
using ServiceStack.Text;
using Color = Android.Graphics.Color;

namespace Synotec.Droid
{
    [global::Android.Runtime.Register("Synotec.Droid.UI.MapLayout")]
    public class MapLayout : FrameLayout, IOnMapReadyCallback, GoogleMap.IInfoWindowAdapter, ClusterManager.IOnClusterItemClickListener, ClusterManager.IOnClusterItemInfoWindowClickListener, GoogleMap.IOnCameraMoveListener, GoogleMap.IOnMapClickListener, GoogleMap.IOnMapLongClickListener
    {
        public event EventHandler<GeoPoint> PopupTapped;
        public event EventHandler<GeoPoint> LongPressed;
        public Action<object, GeoPoint, int> MarkerSelected;
        public Action UserInteracted;
        public Action<Exception> OnGeoJsonError;

        /// <summary>
        /// Stays null until MapReady runs; most methods return early or defer their work while it
        /// is null.
        /// </summary>
        private GoogleMap _map;
        private MapFragment _mapFragment;
        private ClusterManager _clusterManager;
        /// <summary>
        /// Holds the items most recently passed to the cluster manager, so DisposeClusterItems can
        /// dispose them before the next rebuild.
        /// </summary>
        private List<ClusterItem> _clusters;
        /// <summary>
        /// Updated on every camera move; it is reapplied when the map becomes ready and after
        /// annotations are rebuilt, so the view keeps its place across refreshes.
        /// </summary>
        private CameraPosition _lastCameraPosition;
        private GeoPoint _lastCoordSelected;
        private ClusterItem _lastClusterItem;
        private VMapAnnotation _lastAnnotation;

        private LinearLayout _routingInfo;
        private List<GeoPoint> _locations;
        /// <summary>
        /// Points whose camera fit was asked for before the map existed; MapReady replays them and
        /// MoveCameraForPoints clears the field afterwards.
        /// </summary>
        private List<ClusterItem> _initialRegion;
        /// <summary>
        /// Center requested before the map existed, applied once by MapReady through
        /// SetCameraPosition.
        /// </summary>
        private GeoPoint _initialMapCenter;
        private Polyline _routeLine;
        private GeoJsonLayer _geoJsonLayer;
        string _destinationUri;
        private List<int> _toIterate = new List<int>();
        private List<int> _iterated = new List<int>();

        public PressedAlphaButton NavigateBtn { get; set; }
        public string ClusterColor { get; set; }
        public string OverlayGeo { get; set; }
        public GeoMapType MapType { get; set; }
        public VMapAnnotation UserLocation { get; set; }
        protected List<VMapAnnotation> Annotations { get; set; }

        private PressedAlphaButton _navButton;

        public MapLayout(Context context) : base(context)
        {
        }

        public MapLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MapLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public MapLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected MapLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }


        /// <summary>
        /// Reuses a fragment already registered under the "map" tag, so a repeated call does not
        /// add a second map. Otherwise it adds a new one into the container whose id is this
        /// layout's Id. Either way, GetMapAsync later calls OnMapReady on this instance. It does
        /// nothing when there is no current activity.
        /// </summary>
        public void InitMapFragment()
        {
            var activity = DroidUtils.CurrentActivity;

            if (activity == null)
                return;

            _mapFragment = activity.FragmentManager.FindFragmentByTag("map") as MapFragment;

            if (_mapFragment == null)
            {
                var options = new GoogleMapOptions().InvokeMapType(1).InvokeZoomControlsEnabled(true).InvokeCompassEnabled(true);
                var fragTx = activity.FragmentManager.BeginTransaction();
                _mapFragment = MapFragment.NewInstance(options);
                fragTx.Add(Id, _mapFragment, "map");
                fragTx.Commit();
            }
            _mapFragment.GetMapAsync(this);
        }

        /// <summary>
        /// Rebuilds every marker from Annotations. With an empty list it still calls Cluster so the
        /// old markers vanish from the map. Annotations that are null, or whose latitude or
        /// longitude is exactly 0, are skipped. If none are left, the camera is not moved.
        /// </summary>
        private void PlaceAnnotations()
        {
            if (_map == null)
                return;
            try
            {
                DisposeClusterItems();
                if (Annotations.IsNullOrEmpty())
                {
                    _clusterManager?.Cluster();
                    return;
                }

                _clusters = new List<ClusterItem>();
                foreach (var ann in Annotations)
                {
                    if(ann == null || ann.Latitude == 0 || ann.Longitude == 0)
                        continue;

                    ClusterItem item = new ClusterItem(ann.Latitude, ann.Longitude)
                    {
                        IconColor = ann.BgColor,
                        DataIndex = ann.Index,
                        Snippet = ann.Subtitle.Text,
                        Title = ann.Title.Text
                    };
                    _clusters.Add(item);
                }

                if (_clusters.Count == 0)
                    return;

                // The items are handed to the cluster manager only after the whole list is built,
                // so it renders them in one pass.
                _clusterManager.AddItems(_clusters);

                // A known camera position takes priority over fitting the points, so a user who
                // has panned keeps their view when annotations refresh.
                if(_lastCameraPosition != null)
                {
                    // The tiny bearing and zoom nudge makes the target differ from the current
                    // camera, so MoveCamera is a real camera change; the camera idle listener set
                    // in MapReady is the cluster manager. This changes the stored position object
                    // itself.
                    _lastCameraPosition.Bearing += 0.01f;
                    _lastCameraPosition.Zoom += 0.001f;
                    _map.MoveCamera(CameraUpdateFactory.NewCameraPosition(_lastCameraPosition));
                }
                else
                {
                    // Several points are fitted with bounds. A single point is centered at the
                    // current zoom, because bounds around one point carry no useful extent.
                    if (_clusters.Count > 1)
                    {
                        MoveCameraForPoints(_clusters);
                    }
                    else
                    {
                        var cameraUpade = CameraUpdateFactory.NewLatLngZoom(new LatLng(_clusters[0].Point.Latitude, _clusters[0].Point.Longitude), _map.CameraPosition.Zoom);
                        _map.MoveCamera(cameraUpade);
                    }

                }
            }
            catch(Exception e)
            {
                // Failures are only logged, so a bad annotation cannot crash the layout; the map
                // may then be left partly populated.
                AppConfig.Logger.Debug("PlaceAnnotations", e.ToLogString());
            }
        }

        /// <summary>
        /// Always removes the previous layer first, so an empty OverlayGeo clears the overlay.
        /// Parse or styling errors go to OnGeoJsonError rather than being thrown, and _geoJsonLayer
        /// stays null in that case.
        /// </summary>
        private void PlaceGeoOverlay()
        {
            try
            {
                _geoJsonLayer?.RemoveLayerFromMap();
                _geoJsonLayer = null;

                if (OverlayGeo.IsNullOrEmpty())
                    return;

                var l = new GeoJsonLayer(_map, new JSONObject(OverlayGeo));
                AddFeaturesToMap(l);
                l.AddLayerToMap();
                _geoJsonLayer = l;
            }
            catch (Exception e)
            {
                OnGeoJsonError?.Invoke(e);
            }
        }
        
        /// <summary>
        /// Combines a hex color with an opacity from 0 to 1, parsed with the invariant culture.
        /// Example: "#FF0000" with "0.5" gives alpha (int)127.5 = 127. An opacity that does not
        /// parse counts as 1, giving alpha 255.
        /// </summary>
        private Color GetColor(string hex, string opacityString = "1")
        {
            var opacity = double.TryParse(opacityString, NumberStyles.Float, CultureInfo.InvariantCulture, out var val) ? val : 1;
            var color = Color.ParseColor(hex);
            return Color.Argb((int)(opacity * 255), color.R, color.G, color.B);
        }

        /// <summary>
        /// Reads simplestyle-like properties from each feature: stroke, stroke-width and
        /// stroke-opacity for lines and polygons, plus fill and fill-opacity for polygons. Points
        /// only use marker-color. Any property that is missing keeps the library default, and
        /// geometry types other than these three are left unstyled.
        /// </summary>
        private void AddFeaturesToMap(GeoJsonLayer layer)
        {
            foreach (var feature in layer.Features.ToEnumerable())
            {
                if (feature.Geometry is GeoJsonPolygon)
                {
                    var style = new GeoJsonPolygonStyle();
                    if (feature.HasProperty("stroke-width"))
                        style.SetPolygonStrokeWidth(Convert.ToInt32(feature.GetProperty("stroke-width")));
                    if (feature.HasProperty("stroke"))
                        style.StrokeColor = GetColor(feature.GetProperty("stroke"), feature.HasProperty("stroke-opacity") ? feature.GetProperty("stroke-opacity") : "1");
                    if (feature.HasProperty("fill"))
                        style.FillColor = GetColor(feature.GetProperty("fill"), feature.HasProperty("fill-opacity") ? feature.GetProperty("fill-opacity") : "1");
                    feature.PolygonStyle = style;
                }
                else if (feature.Geometry is GeoJsonLineString)
                {
                    var style = new GeoJsonLineStringStyle();
                    if (feature.HasProperty("stroke-width"))
                        style.SetPolygonStrokeWidth(Convert.ToInt32(feature.GetProperty("stroke-width")));
                    if (feature.HasProperty("stroke"))
                        style.Color = GetColor(feature.GetProperty("stroke"), feature.HasProperty("stroke-opacity") ? feature.GetProperty("stroke-opacity") : "1");
                    feature.LineStringStyle = style;
                }
                else if (feature.Geometry is GeoJsonPoint)
                {
                    var style = new GeoJsonPointStyle();
                    if (feature.HasProperty("marker-color"))
                        style.SetPolygonFillColor(Color.ParseColor(feature.GetProperty("marker-color")));
                    feature.PointStyle = style;
                }
            }
        }

        /// <summary>
        /// Clears the manager's items before disposing the Java-backed objects, and drops the
        /// selection, because the old item it points to has now been disposed.
        /// </summary>
        private void DisposeClusterItems()
        {
            if (_clusterManager == null)
                return;
            _clusterManager.ClearItems();

            if (_clusters != null)
            {
                foreach (var item in _clusters)
                    item.Dispose();
                _clusters.Clear();
            }

            _lastClusterItem = null;
        }

        /// <summary>
        /// Fits the camera to all the given points. With no map yet, it only stores them for
        /// MapReady to replay.
        /// </summary>
        private void MoveCameraForPoints(List<ClusterItem> latLngPoints)
        {
            if (_map == null)
            {
                _initialRegion = latLngPoints;
                return;
            }

            var canUsePadding = true;
            // When there is no projection, or the visible region's far-left and far-right corners
            // share the same latitude, the plain padded bounds overload is not used.
            if(_map.Projection == null || _map.Projection.VisibleRegion.FarLeft.Latitude == _map.Projection.VisibleRegion.FarRight.Latitude)
            {
                canUsePadding = false;
            }
            var builder = new LatLngBounds.Builder();
            foreach (var item in latLngPoints)
            {
                builder.Include(item.Position);
            }

            var bounds = builder.Build();
            // This default uses the map view's own size with 20dp of padding.
            var cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bounds, DroidUtils.Dps(20));

            if (!canUsePadding)
            {
                // The fallback gives explicit width and height derived from the device screen size
                // (height less 40dp), with 30dp padding, so the bounds can be applied without
                // relying on the view's measured size.
                cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bounds, DroidUtils.Dps(AppConfig.DeviceInfo.ScreenWidth), DroidUtils.Dps(AppConfig.DeviceInfo.ScreenHeight) - DroidUtils.Dps(40), DroidUtils.Dps(30));
            }
            builder.Dispose();

            _map.MoveCamera(cameraUpdate);
            _initialRegion = null;

        }

        /// <summary>
        /// Runs once the map object exists. It first sets the overlay, map type, cluster manager
        /// and listeners. Then it replays any deferred region, center or last camera position in
        /// that order, so a later step overrides an earlier one. Annotations are placed last, after
        /// the cluster manager exists.
        /// </summary>
        private void MapReady(bool showUserLocation, GoogleMap googleMap)
        {
            _map = googleMap;

            if (_map == null)
                return;

            PlaceGeoOverlay();
            _map.MyLocationEnabled = showUserLocation;
            if (MapType == GeoMapType.Hybrid)
            {
                _map.MapType = GoogleMap.MapTypeHybrid;
            }
            else if (MapType == GeoMapType.Satellite)
            {
                _map.MapType = GoogleMap.MapTypeSatellite;
            }
            else
            {
                _map.MapType = GoogleMap.MapTypeNormal;
            }
            // PlaceAnnotations depends on this manager, so annotations are only placed once it has
            // been created.
            _clusterManager = new ClusterManager(Context, _map);
            var renderer = new CustomClusterRenderer(Context, _map, _clusterManager)
            {
                ClusterBackground = DroidUtils.ToColor(ClusterColor ?? "#FF0000")
            };
            _clusterManager.Renderer = renderer;
            renderer.SetAnimation(false);
            var dm = Resources.DisplayMetrics;
            // The clustering algorithm is given the screen size in pixels from the display
            // metrics.
            _clusterManager.SetAlgorithm(new NonHierarchicalViewBasedAlgorithm(dm.HeightPixels, dm.WidthPixels));
            _clusterManager.SetOnClusterItemClickListener(this);
            _clusterManager.SetOnClusterItemInfoWindowClickListener(this);
            _map.SetOnCameraMoveListener(this);
            // Camera idle events go straight to the cluster manager, which re-clusters after each
            // camera change.
            _map.SetOnCameraIdleListener(_clusterManager);
            _map.SetOnMapClickListener(this);
            _map.SetOnMapLongClickListener(this);
            _map.SetInfoWindowAdapter(this);
            // The compass shown through the fragment options is turned off again here.
            _map.UiSettings.CompassEnabled = false;

            if(_initialRegion != null)
            {
                MoveCameraForPoints(_initialRegion);
            }

            if (_initialMapCenter != null)
            {
                SetCameraPosition(_initialMapCenter);
            }

            if(_lastCameraPosition != null)
            {
                _map.MoveCamera(CameraUpdateFactory.NewCameraPosition(_lastCameraPosition));
            }

            PlaceAnnotations();


            // Builds the route panel hidden. ShowRoute fills in the distance and button and makes
            // it visible.
            _routingInfo = LayoutInflater.From(Context).Inflate(Resource.Layout.map_routeinfo, null) as LinearLayout;
            using (var rlp = LayoutUtils.LayoutWrapWidthWrapHeight())
                _routingInfo.LayoutParameters = rlp;
            _routingInfo.Visibility = ViewStates.Gone;
            using (var t = _routingInfo.FindViewById<TextView>(Resource.Id.routeDistTitle))
            {
                t.Text = AppStrings.Current.Distance;
            }

            var radius = new CornerRadius(0, 0, AppConfig.Styles.UI_Layout_Corners, 0);
            using (var g = LayoutUtils.GetCustomBackground(DroidUtils.ToColor("#eeeeee"), radius, DroidUtils.ToColor("#cccccc"), DroidUtils.Dps(1)))
                _routingInfo.Background = g;

            using (var attribution = _routingInfo.FindViewById<ImageView>(Resource.Id.routeInfoDialog))
            {
                using (var attImage = DroidImageLoader.GetIconImage(SystemIcon.Info))
                    attribution.SetImageDrawable(attImage);
            }

            using (var attribution = new TextView(Context))
            {
                attribution.Text = MappingUtils.OSMDirectionsAttribution;
                attribution.SetBackgroundColor(Color.Transparent);
                attribution.TextSize = (float)AppConfig.Styles.FontSize_S - 2;
                attribution.SetTextColor(Color.Gray);
                attribution.SetTypeface(null, TypefaceStyle.Italic);
                _routingInfo.AddView(attribution);
            }

            // Custom tiles replace the base map, so RenderCustomTiles sets the map type to none
            // after the type chosen above.
            if (CustomTileProvider.MapTileUrl.HasValue())
            {
                RenderCustomTiles();
            }

            
            AddView(_routingInfo);
        }

        /// <summary>
        /// Adds a visible tile overlay served by CustomTileProvider over an empty base map.
        /// </summary>
        void RenderCustomTiles()
        {
            _map.MapType = GoogleMap.MapTypeNone;
            var customMapTileProvider = new CustomTileProvider();
            var opts = new TileOverlayOptions().InvokeTileProvider(customMapTileProvider);
            opts.Visible(true);

            _map.AddTileOverlay(opts);
        }

        /// <summary>
        /// Location display is only turned on when UserLocation is set and the permission request
        /// succeeds. A denied request still finishes setup, just without the location layer.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {

            bool showUserLocation = UserLocation != null;

            if(showUserLocation == false)
            {
                MapReady(false, googleMap);
                return;
            }

            //Check for permissions
            DroidUtils.EnsurePermissionsAsync(Context as Activity, Abstraction.Geo.LocationPerms, (success) =>
            {
                if (success)
                {
                    MapReady(showUserLocation, googleMap);
                }
                else
                {
                    MapReady(false, googleMap);
                }
            });
        }

        /// <summary>
        /// Returning null here leaves the content choice to GetInfoWindow, which supplies the whole
        /// window.
        /// </summary>
        public global::Android.Views.View GetInfoContents(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Builds a rounded white popup. The marker tag is cast to int and matched against
        /// annotation indices. When nothing matches, or the annotation has no popup, an empty
        /// padded frame is returned. Otherwise the title and subtitle are laid out vertically, with
        /// the icon after them if there is one.
        /// </summary>
        public global::Android.Views.View GetInfoWindow(Marker marker)
        {
            
            if (marker.Snippet == null && marker.Title == null)
                return null;

            var rl = new LinearLayout(Context);
            rl.SetPadding(DroidUtils.Dps(10), DroidUtils.Dps(6), DroidUtils.Dps(6), DroidUtils.Dps(6));
            using (var gd = LayoutUtils.GetCustomBackground(Color.White, CornerRadius.All(10), Color.DarkGray, 1))
            using (var sld = new StateListDrawable())
            {
                sld.AddState(new int[0], gd);
                rl.Background = sld;
            }
            // The cast assumes every marker with a title or snippet carries an int tag.
            var ann = Annotations.FirstOrDefault(a => a.Index == (int)marker.Tag);
            if (ann == null || !ann.HasPopup())
                return rl;

            using (var tv = new LinearLayout(Context))
            {
                tv.Orientation = Orientation.Vertical;

                using (var name = new TextView(Context))
                {
                    name.Text = ann.Title.Text;
                    name.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)ann.Title.FontSize);
                    name.SetTextColor(DroidUtils.ToColor(ann.Title.FontColor));
                    name.ApplyFontStyle(ann.Title.FontStyle);
                    tv.AddView(name);
                }

                using (var snippet = new TextView(Context))
                {
                    snippet.Text = ann.Subtitle.Text;
                    snippet.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)ann.Subtitle.FontSize);
                    snippet.SetTextColor(DroidUtils.ToColor(ann.Subtitle.FontColor));
                    snippet.ApplyFontStyle(ann.Subtitle.FontStyle);
                    tv.AddView(snippet);
                }
            
                rl.AddView(tv);
            }

            if (ann.Icon == null)
                return rl;
            
            using (var img = ann.Icon.ToNative())
                rl.AddView(img);

            return rl;
        }

        /// <summary>
        /// Tapping the map closes the info window of the last selected item and clears the
        /// selection. With no selection, nothing happens.
        /// </summary>
        public void OnMapClick(LatLng point)
        {
            if (_lastClusterItem == null)
                return;
            var marker = (_clusterManager.Renderer as CustomClusterRenderer).GetMarker(_lastClusterItem);
            marker?.HideInfoWindow();

            _lastClusterItem = null;
            _lastAnnotation = null;
        }

        public void OnMapLongClick(LatLng point)
        {
            LongPressed?.Invoke(this, new GeoPoint(point.Latitude, point.Longitude));
        }

        /// <summary>
        /// Records the tapped item and its matching annotation, then reports the marker position
        /// and data index through MarkerSelected. It centers the camera on the marker while keeping
        /// zoom, tilt and bearing, and opens its info window. Returning true marks the click as
        /// handled, so the library does not run its default marker handling as well.
        /// </summary>
        public bool OnClusterItemClick(Java.Lang.Object mk)
        {
            var clusterItem = mk as ClusterItem;
            var m = (_clusterManager.Renderer as CustomClusterRenderer).GetMarker(mk);
            var dataIndex = clusterItem.DataIndex;
            _lastAnnotation = Annotations.FirstOrDefault(a => a.Index.Equals(clusterItem.DataIndex));
            _lastClusterItem = clusterItem;

            var point = new GeoPoint(m.Position.Latitude, m.Position.Longitude);
            MarkerSelected?.Invoke(this, point, dataIndex);
            var cameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new LatLng(point.Latitude, point.Longitude), _map.CameraPosition.Zoom, _map.CameraPosition.Tilt, _map.CameraPosition.Bearing));
            _map.MoveCamera(cameraUpdate);

            m.ShowInfoWindow();
            return true;
            
        }

        /// <summary>
        /// A null point or a missing map stores the value as the pending center, so a null point
        /// also cancels a pending center. Otherwise it recenters while keeping zoom, tilt and
        /// bearing, and clears the pending center.
        /// </summary>
        public void SetCameraPosition(GeoPoint point)
        {
            if(_map == null || point == null)
            {
                _initialMapCenter = point;
                return;
            }
           
            var cameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new LatLng(point.Latitude, point.Longitude), _map.CameraPosition.Zoom, _map.CameraPosition.Tilt, _map.CameraPosition.Bearing));
            _map.MoveCamera(cameraUpdate);
            _initialMapCenter = null;
        }

        /// <summary>
        /// Null or empty input is turned into an empty URL for the shared tile provider. The
        /// setting takes effect when RenderCustomTiles is reached during MapReady.
        /// </summary>
        public void SetCustomTilesUrl(string url)
        {
            if (url.IsNullOrEmpty())
                CustomTileProvider.SetCustomTilesUrl(string.Empty);
            else
                CustomTileProvider.SetCustomTilesUrl(url);
        }

        /// <summary>
        /// Copies the collection, so later changes to the caller's layout do not affect the
        /// markers, then rebuilds all markers.
        /// </summary>
        public void UpdateAnnotations(VLayout<VMapAnnotation> annotations)
        {
            Annotations = new List<VMapAnnotation>(annotations);
            PlaceAnnotations();
        }

        public void UpdateGeoJson(string geoJson)
        {
            OverlayGeo = geoJson;
            PlaceGeoOverlay();
        }

        /// <summary>
        /// Removes any earlier route line first, then draws the waypoints as a 5dp blue polyline
        /// and fits the camera to them. It also fills in the panel's distance and builds the
        /// navigation target from the last waypoint. Nothing is drawn before the map and fragment
        /// exist.
        /// </summary>
        public void ShowRoute(List<GeoPoint> routeWayPoints, int distance)
        {
            if(_routeLine != null)
            {
                _routeLine.Remove();
            }

            if (_mapFragment == null || _map == null || routeWayPoints?.Count == 0)
                return;

            var lineOptions = new PolylineOptions();
            lineOptions.InvokeColor((int)Color.Blue);
            lineOptions.InvokeWidth(DroidUtils.Dps(5));

            foreach (var point in routeWayPoints)
            {
                lineOptions.Add(new LatLng(point.Latitude, point.Longitude));
            }

            _routeLine = _map.AddPolyline(lineOptions);

            var allPoints = new List<ClusterItem>();
            // The waypoints are wrapped as cluster items only to reuse the bounds fitting in
            // MoveCameraForPoints; they are never added to the cluster manager.
            for(var i = 0; i < routeWayPoints.Count;i++)
            {
                allPoints.Add(new ClusterItem(routeWayPoints[i].Latitude, routeWayPoints[i].Longitude));
            }
            MoveCameraForPoints(allPoints);

            using (var distView = _routingInfo.FindViewById<TextView>(Resource.Id.routeDistance))
            {
                distView.Text = MappingUtils.DistanceForDisplay(distance, AppConfig.Provider.MeasurementType);
            }

            // The coordinates are formatted with SharedUtils.FormatCulture, so the decimal
            // separator does not depend on the device locale.
            _destinationUri = string.Format("http://maps.google.com/maps?daddr={0},{1}", routeWayPoints.Last().Latitude.ToString(SharedUtils.FormatCulture),
                routeWayPoints.Last().Longitude.ToString(SharedUtils.FormatCulture));
            // The using block disposes the managed wrapper at its end; _navButton keeps the
            // reference so Dispose can unsubscribe the handler.
            using (_navButton = _routingInfo.FindViewById<PressedAlphaButton>(Resource.Id.navButton))
            {
                _navButton.Text = AppStrings.Current.Navigate;
                _navButton.SetTextColor(Color.White);
                using (var sld = LayoutUtils.GetGradientBtnBackground(AppConfig.Styles.Color_DefaultBtnBg.ToColor(), CornerRadius.All(AppConfig.Styles.UI_Layout_Corners)))
                    _navButton.Background = sld;
                _navButton.Visibility = ViewStates.Visible;
                // Each call adds another subscription to the same button.
                _navButton.Click += NavigateClicked;

            }
            _routingInfo.Visibility = ViewStates.Visible;
            _routingInfo.BringToFront();
        }

        private void NavigateClicked(object sender, EventArgs e)
        {
            Navigate();
        }

        /// <summary>
        /// The intent names the Maps app's activity directly, so the directions link opens there
        /// instead of offering a chooser.
        /// </summary>
        void Navigate()
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(_destinationUri));
            intent.SetClassName("com.google.android.apps.maps", "com.google.android.maps.MapsActivity");
            Context.StartActivity(intent);
        }

        /// <summary>
        /// Fits the camera to the region's top-left, center and bottom-right points. It does
        /// nothing if the region or any of those three points is null.
        /// </summary>
        public void MoveCameraForRegion(MapRegion region)
        {
            if (region == null || region.TopLeft == null || region.Center == null || region.BottomRight == null)
                return;

            var locs = new List<ClusterItem>
            {
                new ClusterItem(region.TopLeft.Latitude, region.TopLeft.Longitude),
                new ClusterItem(region.Center.Latitude, region.Center.Longitude),
                new ClusterItem(region.BottomRight.Latitude, region.BottomRight.Longitude)
            };
            MoveCameraForPoints(locs);
        }


        /// <summary>
        /// Unsubscribes the navigate handler before releasing references, so the button no longer
        /// calls back into this layout.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Annotations?.Clear();
                if (_navButton != null)
                {
                    _navButton.Click -= NavigateClicked;
                    _navButton = null;
                }

                Annotations = null;
                _map = null;
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reports the interaction, remembers the position for later refreshes, and passes the
        /// current zoom to the renderer. It runs on every camera move, not just when movement ends.
        /// </summary>
        public void OnCameraMove()
        {
            UserInteracted();
            _lastCameraPosition = _map.CameraPosition;
            (_clusterManager.Renderer as CustomClusterRenderer).SetZoom(_map.CameraPosition.Zoom);
        }

        /// <summary>
        /// Marks the item as selected and raises PopupTapped with the item's point rather than the
        /// marker's position.
        /// </summary>
        public void OnClusterItemInfoWindowClick(Java.Lang.Object item)
        {
            var c = item as ClusterItem;
            _lastClusterItem = c;
            PopupTapped?.Invoke(this, c.Point);
            
        }
    }




}
