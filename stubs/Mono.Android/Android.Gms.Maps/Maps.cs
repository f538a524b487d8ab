// Stand-in for Google Play services: the Android.Gms.Maps surface the app calls, running headless.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
	public sealed class CameraUpdate : Java.Lang.Object
	{
	}

	public sealed class CameraUpdateFactory : Java.Lang.Object
	{
		public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) { throw new NotImplementedException (); }
		public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) { throw new NotImplementedException (); }
		public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int width, int height, int padding) { throw new NotImplementedException (); }
		public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) { throw new NotImplementedException (); }
	}

	public sealed class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeHybrid = 4;
		public const int MapTypeNone = 0;
		public const int MapTypeNormal = 1;
		public const int MapTypeSatellite = 2;
		public CameraPosition CameraPosition { get => throw new NotImplementedException (); }
		public int MapType { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public bool MyLocationEnabled { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public Projection Projection { get => throw new NotImplementedException (); }
		public UiSettings UiSettings { get => throw new NotImplementedException (); }
		public Polyline AddPolyline(PolylineOptions options) { throw new NotImplementedException (); }
		public TileOverlay AddTileOverlay(TileOverlayOptions options) { throw new NotImplementedException (); }
		public void MoveCamera(CameraUpdate update) { }
		public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) { }
		public void SetOnCameraIdleListener(IOnCameraIdleListener listener) { }
		public void SetOnCameraMoveListener(IOnCameraMoveListener listener) { }
		public void SetOnMapClickListener(IOnMapClickListener listener) { }
		public void SetOnMapLongClickListener(IOnMapLongClickListener listener) { }
		public interface IInfoWindowAdapter
		{
			View GetInfoContents(Marker marker);
			View GetInfoWindow(Marker marker);
		}
		public interface IOnCameraChangeListener
		{
			void OnCameraChange(CameraPosition position);
		}
		public interface IOnCameraMoveListener
		{
			void OnCameraMove();
		}
		public interface IOnInfoWindowClickListener
		{
			void OnInfoWindowClick(Marker marker);
		}
		public interface IOnMapClickListener
		{
			void OnMapClick(LatLng point);
		}
		public interface IOnMapLongClickListener
		{
			void OnMapLongClick(LatLng point);
		}
		public interface IOnMarkerClickListener
		{
			bool OnMarkerClick(Marker marker);
		}
		public interface IOnCameraIdleListener : Android.Runtime.IJavaObject
		{
			void OnCameraIdle ();
		}
	}

	public sealed class GoogleMapOptions : Java.Lang.Object
	{
		public GoogleMapOptions() { }
		public GoogleMapOptions InvokeCompassEnabled(bool enabled) { throw new NotImplementedException (); }
		public GoogleMapOptions InvokeMapType(int mapType) { throw new NotImplementedException (); }
		public GoogleMapOptions InvokeZoomControlsEnabled(bool enabled) { throw new NotImplementedException (); }
	}

	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap googleMap);
	}

	public class MapFragment : Android.App.Fragment
	{
		public static MapFragment NewInstance(GoogleMapOptions options) { throw new NotImplementedException (); }
		public virtual void GetMapAsync(IOnMapReadyCallback callback) { }
	}

	public sealed class Projection : Java.Lang.Object
	{
		public VisibleRegion VisibleRegion { get => throw new NotImplementedException (); }
	}

	public sealed class UiSettings : Java.Lang.Object
	{
		public bool CompassEnabled { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
	}
}
