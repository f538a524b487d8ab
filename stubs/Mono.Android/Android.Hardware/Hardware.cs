// Stand-in for Android (Mono.Android): the Android.Hardware surface the app calls: a camera whose preview frames come from the device program, no motion sensors.
using System;
using System.Collections.Generic;

namespace Android.Hardware
{
	public enum Axis
	{
		X = 1,
		Y = 2,
		Z = 3,
	}

	public class Camera : Java.Lang.Object
	{
		static readonly List<Camera> _open = new List<Camera> ();
		readonly Parameters _parameters = new Parameters ();
		IPreviewCallback _preview;
		bool _previewing;
		internal int DisplayOrientation;

		Camera () { }

		/// <summary>One back-facing camera (id 0).</summary>
		public static void GetCameraInfo (int cameraId, Android.Hardware.Camera.CameraInfo? cameraInfo)
		{
			// cameraId is not read, so any id, even one Open rejects, reports a back camera at 90
			// degrees. Android fails for an id it has no camera for.
			cameraInfo.Facing = CameraFacing.Back;
			cameraInfo.Orientation = 90;
		}

		public static Android.Hardware.Camera? Open (int cameraId)
		{
			if (cameraId != 0)
				throw new Java.Lang.Exception ("Fail to connect to camera service");
			var c = new Camera ();
			// The same camera can be opened again without releasing it, and each instance gets the
			// frames. Android throws when the camera is already in use.
			lock (_open)
				_open.Add (c);
			return c;
		}

		internal static void RaiseFrame (Func<int, int, byte[]> frame)
		{
			Camera [] open;
			lock (_open)
				open = _open.ToArray ();
			foreach (var c in open)
				if (c._previewing)
					c._preview?.OnPreviewFrame (frame (c._parameters.PreviewWidth, c._parameters.PreviewHeight), c);
		}

		/// <summary>Posts the callbacks with the picture the device program set (HeadlessAndroid.CameraPicture).</summary>
		public void TakePicture (IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
		{
			var picture = Android.Headless.HeadlessAndroid.CameraPicture ?? BlackFrame (_parameters.PreviewWidth, _parameters.PreviewHeight);
			_previewing = false;
			Android.OS.Looper.MainLooper.Post (() => {
				shutter?.OnShutter ();
				raw?.OnPictureTaken (null, this);
				jpeg?.OnPictureTaken (picture, this);
			}, 0);
		}

		static byte[] BlackFrame (int width, int height)
		{
			using (var bitmap = new SkiaSharp.SKBitmap (width, height)) {
				bitmap.Erase (SkiaSharp.SKColors.Black);
				return bitmap.Encode (SkiaSharp.SKEncodedImageFormat.Jpeg, 90).ToArray ();
			}
		}

		public interface IPictureCallback : Android.Runtime.IJavaObject
		{
			void OnPictureTaken (byte[] data, Camera camera);
		}

		public interface IShutterCallback : Android.Runtime.IJavaObject
		{
			void OnShutter ();
		}

		/// <summary>
		/// The callback always reports success, posted to the main looper.
		/// </summary>
		public void AutoFocus (Android.Hardware.Camera.IAutoFocusCallback? cb) => Android.OS.Looper.MainLooper.Post (() => cb?.OnAutoFocus (true, this), 0);
		/// <summary>
		/// This returns the camera's own Parameters object, so edits such as SetPreviewSize take
		/// effect at once and SetParameters does nothing. Android hands out a copy that applies
		/// only through SetParameters, which rejects unsupported values.
		/// </summary>
		public virtual Android.Hardware.Camera.Parameters? GetParameters () => _parameters;

		public void Release ()
		{
			_previewing = false;
			lock (_open)
				_open.Remove (this);
		}

		public void SetDisplayOrientation (int degrees) => DisplayOrientation = degrees;
		public virtual void SetParameters (Android.Hardware.Camera.Parameters? @params) { }
		public void SetPreviewCallback (Android.Hardware.Camera.IPreviewCallback? cb) => _preview = cb;
		public void SetPreviewDisplay (Android.Views.ISurfaceHolder? holder) { }
		public void StartPreview () => _previewing = true;
		public void StopPreview () => _previewing = false;

		public class CameraInfo : Java.Lang.Object
		{
			public CameraInfo () { }
			public Android.Hardware.CameraFacing Facing { get; set; }
			public int Orientation { get; set; }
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
			internal Parameters () { }
			public const string FocusModeContinuousPicture = "continuous-picture";
			internal int PreviewWidth = 640, PreviewHeight = 480;
			public virtual string? FocusMode { get; set; } = "auto";
			public virtual System.Collections.Generic.IList<string>? SupportedFocusModes { get; } = new List<string> { "auto", FocusModeContinuousPicture };
			public virtual System.Collections.Generic.IList<Android.Hardware.Camera.Size>? SupportedPreviewSizes { get; } = new List<Size> { new Size (null, 1280, 720), new Size (null, 640, 480) };

			public virtual void SetPreviewSize (int width, int height)
			{
				PreviewWidth = width;
				PreviewHeight = height;
			}
		}

		public class Size : Java.Lang.Object
		{
			public Size (Android.Hardware.Camera? __self, int w, int h)
			{
				Width = w;
				Height = h;
			}

			public int Height { get; set; }
			public int Width { get; set; }
		}
	}

	public enum CameraFacing
	{
		Back = 0,
		Front = 1,
	}

	/// <summary>No magnetic model here: the declination is taken as zero (magnetic north = true north).</summary>
	public class GeomagneticField : Java.Lang.Object
	{
		public GeomagneticField (float gdLatitudeDeg, float gdLongitudeDeg, float altitudeMeters, long timeMillis) { }
		public virtual float Declination => 0f;
	}

	public interface ISensorEventListener : Android.Runtime.IJavaObject
	{
		void OnAccuracyChanged (Android.Hardware.Sensor? sensor, Android.Hardware.SensorStatus accuracy);
		void OnSensorChanged (Android.Hardware.SensorEvent? e);
	}

	public class Sensor : Java.Lang.Object
	{
		internal Sensor () { }
		public virtual Android.Hardware.SensorType Type { get; internal set; }
	}

	public enum SensorDelay
	{
		Ui = 2,
	}

	public class SensorEvent : Java.Lang.Object
	{
		internal SensorEvent () { }
		public Android.Hardware.Sensor? Sensor { get; set; }
		public System.Collections.Generic.IList<float>? Values { get; set; }
	}

	/// <summary>The device has no motion sensors; the matrix helpers compute as Android's do.</summary>
	public class SensorManager : Java.Lang.Object
	{
		internal SensorManager () { }

		public static float[]? GetOrientation (float[]? R, float[]? values)
		{
			if (R.Length == 9) {
				values [0] = MathF.Atan2 (R [1], R [4]);
				values [1] = MathF.Asin (-R [7]);
				values [2] = MathF.Atan2 (-R [6], R [8]);
			} else {
				values [0] = MathF.Atan2 (R [1], R [5]);
				values [1] = MathF.Asin (-R [9]);
				values [2] = MathF.Atan2 (-R [8], R [10]);
			}
			return values;
		}

		public static bool GetRotationMatrix (float[]? R, float[]? I, float[]? gravity, float[]? geomagnetic)
		{
			float ax = gravity [0], ay = gravity [1], az = gravity [2];
			float ex = geomagnetic [0], ey = geomagnetic [1], ez = geomagnetic [2];
			float hx = ey * az - ez * ay, hy = ez * ax - ex * az, hz = ex * ay - ey * ax;
			float normH = MathF.Sqrt (hx * hx + hy * hy + hz * hz);
			float g = ax * ax + ay * ay + az * az;
			if (normH < 0.1f || g < 9.81f * 9.81f * 0.01f)
				return false;
			hx /= normH; hy /= normH; hz /= normH;
			float invA = 1f / MathF.Sqrt (g);
			ax *= invA; ay *= invA; az *= invA;
			float mx = ay * hz - az * hy, my = az * hx - ax * hz, mz = ax * hy - ay * hx;
			if (R != null && R.Length == 9) {
				R [0] = hx; R [1] = hy; R [2] = hz;
				R [3] = mx; R [4] = my; R [5] = mz;
				R [6] = ax; R [7] = ay; R [8] = az;
			} else if (R != null) {
				R [0] = hx; R [1] = hy; R [2] = hz; R [3] = 0;
				R [4] = mx; R [5] = my; R [6] = mz; R [7] = 0;
				R [8] = ax; R [9] = ay; R [10] = az; R [11] = 0;
				R [12] = R [13] = R [14] = 0; R [15] = 1;
			}
			if (I != null) {
				float invE = 1f / MathF.Sqrt (ex * ex + ey * ey + ez * ez);
				float c = (ex * mx + ey * my + ez * mz) * invE, s = (ex * ax + ey * ay + ez * az) * invE;
				var m = new [] { 1f, 0, 0, 0, c, s, 0, -s, c };
				for (int i = 0; i < 9 && i < I.Length; i++)
					I [i] = m [i];
			}
			return true;
		}

		/// <summary>Android's remapping: the new X and Y axes given as device axes.</summary>
		public static bool RemapCoordinateSystem (float[]? inR, Android.Hardware.Axis X, Android.Hardware.Axis Y, float[]? outR)
		{
			int x = (int) X, y = (int) Y;
			if ((x & 0x7C) != 0 || (y & 0x7C) != 0 || (x & 3) == 0 || (y & 3) == 0 || (x & 3) == (y & 3))
				return false;
			int z = x ^ y;
			int xi = (x & 3) - 1, yi = (y & 3) - 1, zi = (z & 3) - 1;
			int axis_y = (zi + 1) % 3, axis_z = (zi + 2) % 3;
			if (((xi ^ axis_y) | (yi ^ axis_z)) != 0)
				z ^= 0x80;
			bool sx = x >= 0x80, sy = y >= 0x80, sz = z >= 0x80;
			int rowLength = outR.Length == 16 ? 4 : 3;
			for (int j = 0; j < 3; j++) {
				int offset = j * rowLength;
				for (int i = 0; i < 3; i++) {
					if (xi == i) outR [offset + i] = sx ? -inR [offset + 0] : inR [offset + 0];
					if (yi == i) outR [offset + i] = sy ? -inR [offset + 1] : inR [offset + 1];
					if (zi == i) outR [offset + i] = sz ? -inR [offset + 2] : inR [offset + 2];
				}
			}
			if (outR.Length == 16) {
				outR [3] = outR [7] = outR [11] = outR [12] = outR [13] = outR [14] = 0;
				outR [15] = 1;
			}
			return true;
		}

		public virtual Android.Hardware.Sensor? GetDefaultSensor (Android.Hardware.SensorType type) => null;
		public virtual bool RegisterListener (Android.Hardware.ISensorEventListener? listener, Android.Hardware.Sensor? sensor, Android.Hardware.SensorDelay samplingPeriodUs) => sensor != null;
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
