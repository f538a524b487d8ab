/*
 * Supplies location services on Android: forward and reverse geocoding, GPS data read from image
 * EXIF, and live position and compass heading. Geocoding runs on a new background thread, and a
 * callback field makes sure only the latest request gets its result. StartListening checks for
 * Google Play Services and location permission. StartListeningInternal then connects a
 * fused-location client and, unless FastAcquisition is set, registers an accelerometer and
 * magnetometer listener. The listeners push fixes to AppConfig.Geo.OnLocationChanged and headings
 * to OnHeadingChanged. Any connection loss or failure calls RaiseLocationCapturedAndStop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Droid.Utils;
using Android.App;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Hardware;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Exception = System.Exception;
using Math = System.Math;
using Thread = System.Threading.Thread;
using ThreadStart = System.Threading.ThreadStart;

namespace Synotec.Droid.Abstraction
{
	/// <summary>
	/// GEO includes GPS and compass
	/// </summary>
	public class Geo : GeoBase
	{
		/// <summary>
		/// Callback of the newest geocode request. Worker threads compare against it by reference
		/// to learn whether their request is still current.
		/// </summary>
		Action<List<GeoPosition>> _geocodeCallback;
		Action<GeoAddress> _reverseGeocodeCallback;
		GooglePlayServicesLocationListener _gplayLocationListener;
		SensorEventListener _sensorListener;

		public static readonly List<string> LocationPerms = new List<string> { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" };

		public override bool HasMaps => true;

		public override bool HasGPS
		{
			get
			{
				// Returns true when the lookup throws, for example when the current view is not an
				// Activity.
				try
				{
					var lm = (LocationManager)((Activity)AppConfig.Navigation.CurrentView).GetSystemService(Android.Content.Context.LocationService);
					return lm.GetProvider(LocationManager.GpsProvider) != null && lm.IsProviderEnabled(LocationManager.GpsProvider);
				}
				catch
				{
					return true;
				}
			}
		}

		public override void Geocode(IContext context, string addressText, Action<List<GeoPosition>> callback)
		{
			// A new request replaces a pending one. The earlier caller gets null at once, and its
			// thread later sees the mismatch and calls nothing.
			if (_geocodeCallback != null) _geocodeCallback(null);
			_geocodeCallback = callback;
			// The callback runs on this background thread, not the UI thread.
			new Thread(() =>
			{
				try
				{
					var coder = new Geocoder(context.Context as Android.Content.Context);
					// Asks for up to 10 matches.
					var addresses = coder.GetFromLocationName(addressText, 10);
					if (addresses == null || addresses.Count == 0)
					{
						if (_geocodeCallback == callback) callback(null);
						return;
					}
					var list = new List<GeoPosition>();
					foreach (var address in addresses)
					{
						list.Add(new GeoPosition
						{
							Latitude = address.Latitude,
							Longitude = address.Longitude,
							Title = address.FeatureName
						});
					}
					if (_geocodeCallback == callback) callback(list);
				}
				catch (Exception ex)
				{
					AppConfig.Logger.Error("Geocode", ex);
					if (_geocodeCallback == callback && callback != null) callback(null);
				}
				finally
				{
					// This clears the shared field unless a newer request has replaced its
					// callback.
					if (_geocodeCallback == callback) _geocodeCallback = null;
				}
			}).Start();
		}

		public override void ReverseGeocode(IContext context, GeoPosition pos, Action<GeoAddress> callback)
		{
			// Uses the same rule as Geocode: a pending caller gets null, and only the latest
			// callback receives the result.
			if (_reverseGeocodeCallback != null) _reverseGeocodeCallback(null);
			_reverseGeocodeCallback = callback;
			new Thread(() =>
			{
				try
				{
					var coder = new Geocoder(context.Context as Android.Content.Context);
					// Requests one match, and only that first address is mapped.
					var addresses = coder.GetFromLocation(pos.Latitude, pos.Longitude, 1);
					if (addresses == null || addresses.Count == 0)
					{
						if (_reverseGeocodeCallback == callback) callback(null);
						return;
					}
					var a = new GeoAddress
					{
						SubThoroughFare = addresses[0].SubThoroughfare,
						ThoroughFare = addresses[0].Thoroughfare,
						Locality = addresses[0].Locality,
						SubAdminArea = addresses[0].SubAdminArea,
						AdminArea = addresses[0].AdminArea,
						PostalCode = addresses[0].PostalCode,
						CountryISO = addresses[0].CountryCode
					};
					if (_reverseGeocodeCallback == callback) callback(a);
				}
				catch (Exception ex)
				{
					AppConfig.Logger.Error("ReverseGeocode", ex);
					if (_reverseGeocodeCallback == callback && callback != null) callback(null);
				}
				finally
				{
					if (_reverseGeocodeCallback == callback) _reverseGeocodeCallback = null;
				}
			}).Start();
		}

		public override GeoPosition GetGpsDataFromImage(string filePath)
		{
			var exif = new Android.Media.ExifInterface(filePath);
			if (exif == null) return null;
			var pinf = new GeoPosition();
			if (exif.GetAttribute("GPSAltitude") != null)
				pinf.Altitude = exif.GetAttributeDouble("GPSAltitude", 0d);

			if (exif.GetAttribute("GPSImgDirection") != null)
				pinf.Heading = exif.GetAttributeDouble("GPSImgDirection", 0d);
			else if (exif.GetAttribute("Model") != null)
			{
				var model = exif.GetAttribute("Model");
				pinf.Heading = model.ParseDoubleSafe();
			}

			if (exif.GetAttribute("GPSLatitude") != null)
			{
				var lat = exif.GetAttribute("GPSLatitude");
				pinf.Latitude = GeoUtils.ToGeoDegrees(lat);
				// EXIF stores the magnitude and hemisphere separately, so a "S" reference makes
				// the latitude negative.
				if (exif.GetAttribute("GPSLatitudeRef") == "S")
					pinf.Latitude *= -1;
			}

			if (exif.GetAttribute("GPSLongitude") != null)
			{
				var lon = exif.GetAttribute("GPSLongitude");
				pinf.Longitude = GeoUtils.ToGeoDegrees(lon);
				if (exif.GetAttribute("GPSLongitudeRef") == "W")
					pinf.Longitude *= -1;
			}

			if (exif.GetAttribute("GPSSpeed") != null)
			{
				if (AppConfig.Provider.MeasurementType == MeasurementType.Imperial)
					pinf.Speed = exif.GetAttributeDouble("GPSSpeed", 0d) / 2.23694;
				else
					pinf.Speed = exif.GetAttributeDouble("GPSSpeed", 0d) / 3.6;
			}

			pinf.Accuracy = 0;
			if (exif.GetAttribute("UserComment") != null)
			{
				var s = exif.GetAttribute("UserComment");
				// Accuracy is read from UserComment text with the "accuracy=" prefix removed, so
				// "accuracy=12.5" gives 12.5. Missing or unparsable text leaves it at 0 or
				// whatever ParseDoubleSafe returns.
				if (s != null) pinf.Accuracy = s.Replace("accuracy=", string.Empty).ParseDoubleSafe();
			}

			return pinf;
		}

		protected override void StartListening()
		{
			var activity = AppConfig.Navigation.CurrentView as Activity;
			// Without Play Services, capture ends at once instead of waiting for fixes.
			if (!DroidUtils.IsGooglePlayServicesInstalled(activity))
			{
				RaiseLocationCapturedAndStop();
				return;
			}
			// Listening continues in StartListeningInternal once the permission result arrives.
			DroidUtils.EnsurePermissionsAsync(activity, LocationPerms,
				StartListeningInternal);
		}

		private void StartListeningInternal(bool permitted)
		{
			if (!permitted)
			{
				RaiseLocationCapturedAndStop();
				return;
			}
			var activity = AppConfig.Navigation.CurrentView as Activity;
			// The client is built once and reused. On later calls, the old updates are removed and
			// the client is disconnected before connecting again.
			if (_gplayLocationListener == null)
			{
				_gplayLocationListener = new GooglePlayServicesLocationListener();
				var lc = new GoogleApiClient.Builder(activity)
					.AddApi(LocationServices.API)
					.AddConnectionCallbacks(_gplayLocationListener)
					.AddOnConnectionFailedListener(_gplayLocationListener)
					.Build();
				_gplayLocationListener.LocationClient = lc;
			}
			else
			{
				_gplayLocationListener.StopListening();
			}
			// Connecting leads to OnConnected, which requests the location updates.
			if (!_gplayLocationListener.LocationClient.IsConnected)
				_gplayLocationListener.LocationClient.Connect();

			// The compass sensors are used only when FastAcquisition is off. Any earlier sensor
			// listener is unregistered before being replaced.
			if (!FastAcquisition)
			{
				try
				{
					if (_sensorListener != null)
						_sensorListener.StopListening();
					var sm = (SensorManager)activity.GetSystemService(Android.Content.Context.SensorService);
					var accelerometer = sm.GetDefaultSensor(SensorType.Accelerometer);
					var magneticField = sm.GetDefaultSensor(SensorType.MagneticField);
					_sensorListener = new SensorEventListener
					{
						SensorManager = sm,
						StartTime = CoreTime.Now,
						DesiredAccuracy = DesiredAccuracy,
					};
					// Both sensors feed the same listener at UI rate, so OnSensorChanged sees
					// events from each of them.
					sm.RegisterListener(_sensorListener, accelerometer, SensorDelay.Ui);
					sm.RegisterListener(_sensorListener, magneticField, SensorDelay.Ui);
				}
				catch (Exception ex)
				{
					AppConfig.Logger.Error("CaptureLocation", ex);
				}
			}
		}

		public override void StopListening()
		{
			base.StopListening();
			if (_gplayLocationListener != null)
				_gplayLocationListener.StopListening();
			if (_sensorListener != null)
				_sensorListener.StopListening();
		}
	}

	/// <summary>
	/// Bridges Google Play Services location events to AppConfig.Geo. A disconnect, failure or
	/// suspension ends the capture.
	/// </summary>
	public class GooglePlayServicesLocationListener : Java.Lang.Object, GoogleApiClient.IOnConnectionFailedListener, ILocationListener, GoogleApiClient.IConnectionCallbacks
	{
		public GoogleApiClient LocationClient { get; set; }

		public void StopListening()
		{
			// Updates are removed only while connected, because both calls need a live client.
			if (LocationClient != null && LocationClient.IsConnected)
			{
				LocationServices.FusedLocationApi.RemoveLocationUpdates(LocationClient, this);
				LocationClient.Disconnect();
			}
		}

		public void OnLocationChanged(Android.Locations.Location p0)
		{
			// Only position, accuracy and altitude are forwarded. Speed and bearing from the fix
			// are dropped.
			AppConfig.Geo.OnLocationChanged(new GeoPosition
			{
				Latitude = p0.Latitude,
				Longitude = p0.Longitude,
				Accuracy = p0.Accuracy,
				Altitude = p0.Altitude,
			});
		}

		public void OnConnected(Bundle p0)
		{
			// Asks for high accuracy every 1000 ms, accepting updates as often as every 500 ms.
			var lr = LocationRequest.Create();
			lr.SetPriority(LocationRequest.PriorityHighAccuracy);
			lr.SetFastestInterval(500);
			lr.SetInterval(1000);
			LocationServices.FusedLocationApi.RequestLocationUpdates(LocationClient, lr, this);
		}

		public void OnDisconnected()
		{
			AppConfig.Geo.RaiseLocationCapturedAndStop();
		}

		public void OnConnectionFailed(Android.Gms.Common.ConnectionResult p0)
		{
			AppConfig.Geo.RaiseLocationCapturedAndStop();
		}

		public void OnConnectionSuspended(int cause)
		{
			AppConfig.Geo.RaiseLocationCapturedAndStop();
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopListening();
				LocationClient = null;
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// http://www.geekinterview.com/question_details/77746
	/// Accelerometer is used to measure the rotation (roll and pitch angles)
	/// The compass is used measure the bearing
	/// 
	/// Pitch angles: rotation about the front-to-back axis (ignored)
	/// Roll angles:  rotation about the side-to-side axis (ignored in this implementation too)
	/// </summary>
	public class SensorEventListener : Java.Lang.Object, ISensorEventListener
	{
		/// <summary>
		/// Unix epoch, used by CurrentTimeMillis to build the time that GeomagneticField expects.
		/// </summary>
		readonly static DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public const int WARMUPSECS = 5;
		// Most recent accelerometer and magnetometer data
		SensorStatus _lastAccuracy = SensorStatus.AccuracyLow;
		/// <summary>
		/// Time the calibration message was last shown. It limits the message to at most once per
		/// second.
		/// </summary>
		DateTime _accuracyLowSince = DateTime.MinValue;
		float[] _accVals;
		float[] _magVals;
		/// <summary>
		/// Each new reading moves the smoothed value 15% toward the raw one. For example, a stored
		/// 0 and an input of 10 give 1.5.
		/// </summary>
		const float LOW_PASS_ALPHA = 0.15f;

		public int DesiredAccuracy { get; set; }

		public int TimeoutSecs { get; set; }

		public DateTime StartTime { get; set; }

		public SensorManager SensorManager { get; set; }

		public void StopListening()
		{
			if (SensorManager != null)
				SensorManager.UnregisterListener(this);
			SensorManager = null;
		}

		public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
		{
			_lastAccuracy = accuracy;
			// The calibration hint shows only while a busy message is up and accuracy is below
			// High.
			if (AppConfig.Geo.UpdateBusyWithProgress && _lastAccuracy != SensorStatus.AccuracyHigh)
			{
				if (_accuracyLowSince < CoreTime.Now.AddSeconds(-1))
				{
					_accuracyLowSince = CoreTime.Now;
					AppConfig.DeviceInfo.TryUpdateBusyMessage("\n\n" + AppStrings.Current.CalibrationNeeded);
				}
			}
		}

		public void OnSensorChanged(SensorEvent e)
		{
			switch (e.Sensor.Type)
			{
				case SensorType.Accelerometer:
					// The values are copied to an array. The first reading seeds the filter, and
					// later readings are blended into the stored array in place.
					_accVals = LowPassFilter(e.Values.ToArray(), _accVals);
					break;
				case SensorType.MagneticField:
					_magVals = LowPassFilter(e.Values.ToArray(), _magVals);
					break;
			}
			// No heading is computed until both sensors have reported at least once.
			if (_accVals == null || _magVals == null) return;
			var rotationMatrix = new float[9];
			// This function will go to great lengths to try and guarantee a result from the sensor data
			var success = SensorManager.GetRotationMatrix(rotationMatrix, null, _accVals, _magVals);
			if (!success) return;

			// There is now a rotation matrix that should project a vector from the phone's coordinate system into the real world coordinate system
			var adjustmentMatrix = new float[9];
			// Now remap the phone coordinate system to that of the real world along the axis of the compass, so it doesn't change when you turn
			SensorManager.RemapCoordinateSystem(rotationMatrix, Axis.X, Axis.Z, adjustmentMatrix);

			// Retrieve the orientation of the phone
			var values = new float[3];
			SensorManager.GetOrientation(adjustmentMatrix, values);

			// Result is returned in radians
			var azimuth = values[0];

			// convert heading to degrees
			var heading = 180 * azimuth / Math.PI;
			// Skips the update when the sensor values produce a NaN heading.
			if (Double.IsNaN(heading)) return;

			var pos = AppConfig.Geo.LastPosition;
			// A heading is published only with a known position, which the declination needs, and
			// with High accuracy reported.
			if (pos == null || _lastAccuracy != SensorStatus.AccuracyHigh) return;
			var gmf = new GeomagneticField((float)pos.Latitude, (float)pos.Longitude, (float)pos.Altitude, CurrentTimeMillis());
			// Adding the declination turns the magnetic heading into a true heading. A negative
			// result is wrapped, so -10 becomes 350.
			var headingCorrected = heading + gmf.Declination;
			if (headingCorrected < 0)
				headingCorrected += 360;
			AppConfig.Geo.OnHeadingChanged(headingCorrected);
		}

		/// <summary>
		/// http://en.wikipedia.org/wiki/Low-pass_filter
		/// </summary>
		/// <param name="input"></param>
		/// <param name="output"></param>
		/// <returns></returns>
		static float[] LowPassFilter(float[] input, float[] output)
		{
			// With no previous state, the raw input array itself becomes the filter state.
			if (output == null) return input;

			for (var i = 0; i < input.Length; i++)
			{
				output[i] = output[i] + LOW_PASS_ALPHA * (input[i] - output[i]);
			}
			return output;
		}

		public static long CurrentTimeMillis()
		{
			// Milliseconds since the Unix epoch in UTC.
			return (long) (CoreTime.UtcNow - Jan1st1970).TotalMilliseconds;
		}

		protected override void Dispose(bool disposing)
		{
			// Disposing unregisters from the SensorManager so it no longer calls into a disposed
			// listener.
			if (disposing)
			{
				StopListening();
			}
			base.Dispose(disposing);
		}
	}
}
