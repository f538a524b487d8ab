// Stand-in for Google Play services: the Android.Gms.Maps.Model surface the app calls, running headless.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps.Model
{
	public sealed class BitmapDescriptor : Java.Lang.Object
	{
	}

	public sealed class BitmapDescriptorFactory : Java.Lang.Object
	{
		public static BitmapDescriptor FromBitmap(Bitmap image) { throw new NotImplementedException (); }
	}

	public sealed class CameraPosition : Java.Lang.Object
	{
		internal CameraPosition () { }
		public CameraPosition(LatLng target, float zoom, float tilt, float bearing) { throw new NotImplementedException (); }
		public float Bearing { get; set; }
		public float Tilt { get; set; }
		public float Zoom { get; set; }
	}

	public sealed class LatLng : Java.Lang.Object
	{
		internal LatLng () { }
		public LatLng(double latitude, double longitude) { throw new NotImplementedException (); }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public sealed class LatLngBounds : Java.Lang.Object
	{
		public sealed class Builder : Java.Lang.Object
		{
			public Builder() { }
			public LatLngBounds Build() { throw new NotImplementedException (); }
			public Builder Include(LatLng point) { throw new NotImplementedException (); }
		}
	}

	public sealed class Marker : Java.Lang.Object
	{
		public LatLng Position { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public string Snippet { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public Java.Lang.Object Tag { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public string Title { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public void HideInfoWindow() { }
		public void ShowInfoWindow() { }
	}

	public sealed class MarkerOptions : Java.Lang.Object
	{
		public MarkerOptions SetIcon(BitmapDescriptor icon) { throw new NotImplementedException (); }
	}

	public sealed class Polyline : Java.Lang.Object
	{
		public void Remove() { }
	}

	public sealed class PolylineOptions : Java.Lang.Object
	{
		public PolylineOptions() { }
		public PolylineOptions Add(LatLng point) { throw new NotImplementedException (); }
		public PolylineOptions InvokeColor(int color) { throw new NotImplementedException (); }
		public PolylineOptions InvokeWidth(float width) { throw new NotImplementedException (); }
	}

	public sealed class TileOverlayOptions : Java.Lang.Object
	{
		public TileOverlayOptions() { }
		public TileOverlayOptions InvokeTileProvider(ITileProvider tileProvider) { throw new NotImplementedException (); }
		public TileOverlayOptions Visible(bool visible) { throw new NotImplementedException (); }
	}

	public class UrlTileProvider : Java.Lang.Object, Android.Gms.Maps.Model.ITileProvider
	{
		internal UrlTileProvider () { }
		public UrlTileProvider(int width, int height) { throw new NotImplementedException (); }
		public virtual Java.Net.URL GetTileUrl(int x, int y, int zoom) { throw new NotImplementedException (); }
	}

	public sealed class VisibleRegion : Java.Lang.Object
	{
		public LatLng FarLeft { get; set; }
		public LatLng FarRight { get; set; }
	}

	public interface ITileProvider : Android.Runtime.IJavaObject
	{
	}

	public sealed class TileOverlay : Java.Lang.Object
	{
	}
}
