// Stand-in for Android (Mono.Android): the Android.Hardware surface the app calls, running headless.
using System;

namespace Android.Hardware
{
	public enum Axis
	{
		X = 1,
		Z = 3,
	}

	public class Camera : Java.Lang.Object
	{
		public static void GetCameraInfo (int cameraId, Android.Hardware.Camera.CameraInfo? cameraInfo) { }
		public static Android.Hardware.Camera? Open (int cameraId) { throw new NotImplementedException (); }
		public void AutoFocus (Android.Hardware.Camera.IAutoFocusCallback? cb) { }
		public virtual Android.Hardware.Camera.Parameters? GetParameters () { throw new NotImplementedException (); }
		public void Release () { }
		public void SetDisplayOrientation (int degrees) { }
		public virtual void SetParameters (Android.Hardware.Camera.Parameters? @params) { }
		public void SetPreviewCallback (Android.Hardware.Camera.IPreviewCallback? cb) { }
		public void SetPreviewDisplay (Android.Views.ISurfaceHolder? holder) { }
		public void StartPreview () { }
		public void StopPreview () { }
		public class CameraInfo : Java.Lang.Object
		{
			public CameraInfo () { }
			public Android.Hardware.CameraFacing Facing { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
			public int Orientation { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		}
		public interface IAutoFocusCallback : Android.Runtime.IJavaObject
		{
			void OnAutoFocus (bool success, Android.Hardware.Camera? camera);
		}
		public interface IPreviewCallback : Android.Runtime.IJavaObject
		{
			void OnPreviewFrame (byte[]? data, Android.Hardware.Camera? camera);
		}
		public class Parameters : Java.Lang.Object
		{
			public const string FocusModeContinuousPicture = "continuous-picture";
			public virtual string? FocusMode { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
			public virtual System.Collections.Generic.IList<string>? SupportedFocusModes { get => throw new NotImplementedException (); }
			public virtual System.Collections.Generic.IList<Android.Hardware.Camera.Size>? SupportedPreviewSizes { get => throw new NotImplementedException (); }
			public virtual void SetPreviewSize (int width, int height) { }
		}
		public class Size : Java.Lang.Object
		{
			internal Size () { }
			public Size (Android.Hardware.Camera? __self, int w, int h) { throw new NotImplementedException (); }
			public int Height { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
			public int Width { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		}
	}

	public enum CameraFacing
	{
		Front = 1,
	}

	public class GeomagneticField : Java.Lang.Object
	{
		internal GeomagneticField () { }
		public GeomagneticField (float gdLatitudeDeg, float gdLongitudeDeg, float altitudeMeters, long timeMillis) { throw new NotImplementedException (); }
		public virtual float Declination { get => throw new NotImplementedException (); }
	}

	public interface ISensorEventListener : Android.Runtime.IJavaObject
	{
		void OnAccuracyChanged (Android.Hardware.Sensor? sensor, Android.Hardware.SensorStatus accuracy);
		void OnSensorChanged (Android.Hardware.SensorEvent? e);
	}

	public class Sensor : Java.Lang.Object
	{
		public virtual Android.Hardware.SensorType Type { get => throw new NotImplementedException (); }
	}

	public enum SensorDelay
	{
		Ui = 2,
	}

	public class SensorEvent : Java.Lang.Object
	{
		public Android.Hardware.Sensor? Sensor { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
		public System.Collections.Generic.IList<float>? Values { get => throw new NotImplementedException (); set => throw new NotImplementedException (); }
	}

	public class SensorManager : Java.Lang.Object
	{
		public static float[]? GetOrientation (float[]? R, float[]? values) { throw new NotImplementedException (); }
		public static bool GetRotationMatrix (float[]? R, float[]? I, float[]? gravity, float[]? geomagnetic) { throw new NotImplementedException (); }
		public static bool RemapCoordinateSystem (float[]? inR, Android.Hardware.Axis X, Android.Hardware.Axis Y, float[]? outR) { throw new NotImplementedException (); }
		public virtual Android.Hardware.Sensor? GetDefaultSensor (Android.Hardware.SensorType type) { throw new NotImplementedException (); }
		public virtual bool RegisterListener (Android.Hardware.ISensorEventListener? listener, Android.Hardware.Sensor? sensor, Android.Hardware.SensorDelay samplingPeriodUs) { throw new NotImplementedException (); }
		public virtual void UnregisterListener (Android.Hardware.ISensorEventListener? listener) { }
	}

	public enum SensorStatus
	{
		AccuracyHigh = 3,
		AccuracyLow = 1,
	}

	public enum SensorType
	{
		Accelerometer = 1,
		MagneticField = 2,
	}
}
