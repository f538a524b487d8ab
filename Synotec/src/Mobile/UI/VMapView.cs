/*
 * A map element that drives a native map layout and turns its gestures back into selection state
 * and callbacks. ToNative creates the layout and Attach subscribes to its long-press, marker,
 * popup, interaction and GeoJSON-error events; OnDetachNative removes the same handlers. Changed
 * properties reach the layout through SetNativeProperty, and ShowRoute is queued and later run
 * through InvokeNative. Most settings pair a stored value with an optional function, and a set
 * function takes over the getter. Selected and SelectedIndex are shared state, written both by
 * native events and by the On* methods.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Synotec.Common;
using AlertDialog = Android.App.AlertDialog;
using Synotec.Common.Utils;
using Synotec.Droid;
using Synotec.Mobile;
using Newtonsoft.Json;
namespace Synotec.Mobile.UI {
    public class VMapView: VVisualElement {

        /// <summary>
        /// Stores a deep clone, so the caller's GeoPoint and Selected never share one object.
        /// </summary>
        void HandleLongPress(object? sender, GeoPoint point)
        {
            Selected = SharedUtils.DeepClone(point);
            OnLongPressed(Selected);
        }

        /// <summary>
        /// A null point means the selection was cleared, so Selected becomes null and SelectedIndex
        /// -1; otherwise a new GeoPoint is built from the point's latitude and longitude together
        /// with the marker index.
        /// </summary>
        void HandleMarkerSelected(object? sender, GeoPoint? point, int index)
        {
            Selected = null;
            SelectedIndex = -1;
            if (point != null) {
                Selected = new(point.Latitude, point.Longitude);
                SelectedIndex = index;
            }

            OnSelectionChanged(new MapSelectionChangedArgs {
                GeoPoint = Selected,
                Index = SelectedIndex
            });
        }

        void HandlePopupTapped(object? sender, GeoPoint? point)
        {
            OnPopupTapped();
        }

        /// <summary>
        /// Creates the native layout and wires it through Attach, the same path used when an
        /// existing view is reused.
        /// </summary>
        public override View ToNative()
        {
            var view = new MapLayout(GetContext());
            Attach(view);
            return view;
        }

        /// <summary>
        /// Returns after the base attach if the element is not a MapLayout, so no map setup or
        /// handlers are applied to other views.
        /// </summary>
        public override void Attach(View? element, bool isReuse = false)
        {
            base.Attach(element, isReuse);
            if (element is not MapLayout view) return;

            // Current values are pushed before the map fragment is initialised and before any
            // handler is subscribed.
            UpdateUI(false);
            view.InitMapFragment();

            // Each handler added here is removed in OnDetachNative; without that, a detached
            // layout would keep calling into this element.
            view.LongPressed += HandleLongPress;
            view.PopupTapped += HandlePopupTapped;
            view.MarkerSelected += HandleMarkerSelected;
            view.UserInteracted += HandleUserInteracted;
            view.OnGeoJsonError += HandleGeoJsonError;

            // The button element is bound to the layout's own navigate button only when the layout
            // has one.
            if (view.NavigateBtn != null)
                NavigateBtn?.Attach(view.NavigateBtn, false);
        }

        

        public override void OnDetachNative()
        {
            if(NativeView is MapLayout view) {
                view.MarkerSelected -= HandleMarkerSelected;
                view.PopupTapped -= HandlePopupTapped;
                view.LongPressed -= HandleLongPress;
                view.UserInteracted -= HandleUserInteracted;
                view.OnGeoJsonError -= HandleGeoJsonError;
            }
            NavigateBtn?.Detach();
            base.OnDetachNative();
        }

        /// <summary>
        /// Returns true when the property was handled, either by the base class or by one of the
        /// cases below. Returns false for unknown names or when no MapLayout is attached.
        /// </summary>
        public override bool SetNativeProperty([CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName)) return true;

            if (NativeView is not MapLayout view ) return false;

            switch (propertyName) {
                case nameof(MapType):
                    view.MapType = MapType;
                    return true;
                case nameof(MapTileSourceUrl):
                    view.SetCustomTilesUrl(MapTileSourceUrl);
                    return true;
                // A null centre leaves the camera where it is, but the property still counts as
                // handled.
                case nameof(MapCenter):
                    if(MapCenter != null)
                        view.SetCameraPosition(MapCenter);
                    return true;
                // Turning the location off clears the user location on the native view.
                case nameof(ShowUserLocation):
                    view.UserLocation = ShowUserLocation ? UserLocation : null;
                    return true;
                case nameof(ClusterColor):
                    // Assigned only when different, so an unchanged color is not written to the
                    // native view again.
                    if (view.ClusterColor != ClusterColor)
                        view.ClusterColor = ClusterColor;
                    return true;
                // Once the user has moved the map, later Region changes no longer move the camera.
                // Nothing in this class resets UserHasInteracted.
                case nameof(Region):
                    if (Region != null && !UserHasInteracted)
                        view.MoveCameraForRegion(Region);
                    return true;
                case nameof(Annotations):
                    view.UpdateAnnotations(Annotations);
                    return true;
                case nameof(OverlayGeo):
                    view.UpdateGeoJson(OverlayGeo);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// ShowRoute expects the waypoint list at index 0 and the distance as an int at index 1.
        /// </summary>
        public override bool InvokeNative(object[] parameters, string methodName)
        {
            if (base.InvokeNative(parameters, methodName)) return true;
            if (NativeView is not MapLayout view) return false;
            if(methodName == nameof(ShowRoute)) {
                view.ShowRoute(parameters[0] as List<GeoPoint>, (int)parameters[1]);
                return true;
            }
            return false;
        }

        public VButton? NavigateBtn { set; get; }

        Synotec.Common.GeoMapType _MapType;
        /// <summary>
        /// Each getter below that has a matching function returns the function's result and ignores
        /// the stored field until the function is cleared.
        /// </summary>
        public Synotec.Common.GeoMapType  MapType { 
            get => MapTypeFn == null ? _MapType : MapTypeFn(this);
            set => AssignAndSet(ref _MapType, value);
        }
        public Func<VMapView, Synotec.Common.GeoMapType>? MapTypeFn { set; get; }
        string? _mapTileSourceUrl;
        public string? MapTileSourceUrl { 
            get => MapTileSrourceUrlFn == null ? _mapTileSourceUrl : MapTileSrourceUrlFn(this);
            set => AssignAndSet(ref _mapTileSourceUrl, value);
        }
        public Func<VMapView, string?>? MapTileSrourceUrlFn { set; get; }
        bool _ShowUserLocation;
        public bool ShowUserLocation{ 
            get => ShowUserLocationFn == null ? _ShowUserLocation : ShowUserLocationFn(this);
            set => AssignAndSet(ref _ShowUserLocation, value);
        }
        public Func<VMapView, bool>? ShowUserLocationFn { set; get; }
        public VMapAnnotation? UserLocation { set; get; }
        string? _ClusterColor;
        public string? ClusterColor { 
            get => ClusterColorFn == null ? _ClusterColor : ClusterColorFn(this);
            set => AssignAndSet(ref _ClusterColor, value);
        }
        public Func<VMapView, string?>? ClusterColorFn { set; get; }
        public string? Attribution { get; set; }
        string? _OverlayGeo;
        /// <summary>
        /// OverlayGeo has no function override; the setter stores the GeoJSON text, and
        /// SetNativeProperty sends it to UpdateGeoJson.
        /// </summary>
        public string? OverlayGeo {
            get => _OverlayGeo;
            set => AssignAndSet(ref _OverlayGeo, value);
        }

        public GeoPoint? Selected { get; set; }
        /// <summary>
        /// Holds -1 after a cleared marker selection; a long press changes Selected but leaves this
        /// index as it was.
        /// </summary>
        public int SelectedIndex { get; set; }
        VLayout<VMapAnnotation>? _Annotations;
        public VLayout<VMapAnnotation>? Annotations {
            get => AnnotationsFn == null ? _Annotations : AnnotationsFn(this);
            set => AssignAndSet(ref _Annotations, value);
        }
        public Func<VMapView, VLayout<VMapAnnotation>?>? AnnotationsFn { set; get; }

        MapRegion? _Region;
        public MapRegion? Region {
            get => RegionFn == null ? _Region : RegionFn(this);
            set => AssignAndSet(ref _Region, value);
        }
        public Func<VMapView, MapRegion?>? RegionFn { set; get; }

        GeoPoint? _MapCenter;
        public GeoPoint? MapCenter {
            get => MapCenterFn == null ? _MapCenter : MapCenterFn(this);
            set => AssignAndSet(ref _MapCenter, value);
        }
        public Func<VMapView, GeoPoint?>? MapCenterFn { set; get; }

        public Action<VMapView>? SelectionChanged { set; get; }
        /// <summary>
        /// Set by HandleUserInteracted; it stops Region updates from moving the camera.
        /// </summary>
        public bool UserHasInteracted { get; set; }

        #region Event Handlers

        /// <summary>
        /// Records the event, copies the point and index from args into the selection state, then
        /// calls SelectionChanged.
        /// </summary>
        public virtual void OnSelectionChanged(MapSelectionChangedArgs args)
        {
            this.RecordUIEvent(args);
            Selected = args.GeoPoint;
            SelectedIndex = args.Index;
            SelectionChanged?.Invoke(this);
        }

        public Action<VMapView>? LongPressed { set; get; }

        public virtual void OnLongPressed(GeoPoint selected)
        {
            this.RecordUIEvent(selected);
            Selected = selected;
            LongPressed?.Invoke(this);
        }

        public Action<VMapView>? UserInteracted { set; get; }

        /// <summary>
        /// Sets the interaction flag before the callback, so the callback already sees
        /// UserHasInteracted as true.
        /// </summary>
        public virtual void HandleUserInteracted()
        {
            UserHasInteracted = true;
            UserInteracted?.Invoke(this);
        }

        public Action<VMapView>? PopupTapped { set; get; }

        public virtual void OnPopupTapped()
        {
            this.RecordUIEvent(NO_PARAM);
            PopupTapped?.Invoke(this);
        }

        public Action<Exception>? GeoJsonError { set; get; }

        /// <summary>
        /// Passes the exception on to GeoJsonError; without a callback it is ignored here.
        /// </summary>
        public virtual void HandleGeoJsonError(Exception e)
        {
            GeoJsonError?.Invoke(e);
        }

        #endregion

        /// <summary>
        /// Every map starts with a user-location annotation that has a blue background and the
        /// localized "your location" title. ShowUserLocation decides whether it is sent to the
        /// native view.
        /// </summary>
        public VMapView()
        {
            UserLocation = new() {
                BgColor = "#0000FF"
            };
            UserLocation.Title.Text= VirtualUI.T.YourLocation;
        }

        /// <summary>
        /// Queues the waypoints, distance and title as a native call. InvokeNative reads only the
        /// first two values.
        /// </summary>
        public void ShowRoute(List<GeoPoint> wayPoints, int distance, string title)
        {
            QueueNativeCall([wayPoints, distance, title]);
        }

        /// <summary>
        /// A null argument keeps the current value, so Set cannot clear anything. For example,
        /// Set(showUserLocation: false) sets false, while Set() leaves every value unchanged.
        /// </summary>
        public VMapView Set(VLayout<VMapAnnotation>? annotations = null,
            Func<VMapView, VLayout<VMapAnnotation>?>? annotationsFn = null,
            string? clusterColor = null,
            GeoMapType? mapType = null,
            string? mapTileSourceUrl = null,
            bool? showUserLocation = null,
            string? attribution = null,
            Action<VMapView>? selectionChanged = null,
            Action<VMapView>? longPressed = null,
            Action<VMapView>? userInteracted = null,
            Action<VMapView>? popupTapped = null,
            Action<Exception>? geojsonerror = null
            ){
            this.Annotations = annotations ?? this.Annotations;
            this.AnnotationsFn = annotationsFn ?? this.AnnotationsFn;
            this.ClusterColor = clusterColor ?? this.ClusterColor;
            this.MapType = mapType ?? this.MapType;
            this.MapTileSourceUrl = mapTileSourceUrl ?? this.MapTileSourceUrl;
            this.ShowUserLocation = showUserLocation ?? this.ShowUserLocation;
            this.Attribution = attribution ?? this.Attribution;
            this.SelectionChanged = selectionChanged ?? this.SelectionChanged;
            this.UserInteracted = userInteracted ?? this.UserInteracted;
            this.LongPressed = longPressed ?? this.LongPressed;
            this.PopupTapped = popupTapped ?? this.PopupTapped;
            this.GeoJsonError = geojsonerror ?? this.GeoJsonError;
            return this;
        }
    }
}
