/*
 * Shows the camera preview, decodes barcodes from its live frames with ZXing and raises
 * ScanOccurred on the UI thread. StartScanning asks for camera permission. Once it is granted, it
 * either restarts a preview that is already set up or flags the view as ready, so StartCamera runs
 * now or when the surface appears. The surface callbacks open, size and release the camera over
 * the surface's lifetime, and every preview frame goes through OnPreviewFrame to the decoder. A
 * failure while starting or decoding is logged, the camera is released through ShutdownCamera and
 * ErrorOccurred is raised on the UI thread.
 */
using System;
using Android.App;
using Android.Hardware;
using Android.Util;
using Android.Views;
using System.Collections.Generic;
using Android.Graphics;
using ZXing;
using ZXing.Common;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Result = ZXing.Result;

namespace Synotec.Droid
{
    public class BarcodeScanner : SurfaceView, ISurfaceHolderCallback, Camera.IPreviewCallback, Camera.IAutoFocusCallback
    {
        /// <summary>
        /// Checked on every frame: when it returns false the frame is skipped, and when it is null
        /// decoding goes ahead, because a null result does not equal false.
        /// </summary>
        public Func<bool> ScannerInScrollView;
        public event EventHandler<Result> ScanOccurred;
        public event EventHandler<Exception> ErrorOccurred;

        Activity _activity;

        ISurfaceHolder _surface_holder;
        Camera _camera;
        string _cameraBestFocusMode;
        Camera.Size _previewSize;

        /// <summary>
        /// Set once permission is granted and no set-up camera exists yet; it tells the surface
        /// callbacks to start the camera rather than only probe it.
        /// </summary>
        bool _previewOnReady;
        bool _canStartPreview;
        /// <summary>
        /// Set before the permission request completes, so it also blocks repeated StartScanning
        /// calls while the request is pending.
        /// </summary>
        bool _isPreviewing;
        bool _supportsMacro;
        /// <summary>
        /// True from the moment a result is found until the UI-thread handler has run, so frames in
        /// between are not decoded.
        /// </summary>
        bool _isHandlingResult;

        MultiFormatReader _reader;
        IList<Camera.Size> _supportedPreviewSizes;
        bool _permissionAllowed;
        bool _surfaceCreated;

        public BarcodeScanner(Activity activity, List<BarcodeFormat> supportedFormats, int[] allowedLengths) : base(activity)
        {
            _activity = activity;
            // Hints limit the reader to the requested formats; allowed lengths are added only when
            // the array is not empty.
            var decodeOptions = new Dictionary<DecodeHintType, object>
            {
                { DecodeHintType.POSSIBLE_FORMATS, supportedFormats },
            };
            if (allowedLengths?.Length != 0)
                decodeOptions.Add(DecodeHintType.ALLOWED_LENGTHS, allowedLengths);
            _reader = new MultiFormatReader()
            {
                Hints = decodeOptions,
            };
            _surface_holder = this.Holder;
            // The view registers for its own surface callbacks, which drive opening and releasing
            // the camera.
            _surface_holder.AddCallback(this);
            _surface_holder.SetType(SurfaceType.PushBuffers);
        }

        public BarcodeScanner(IntPtr ptr, Android.Runtime.JniHandleOwnership owner) : base(ptr, owner) { }

        #region ISurfaceHolderCallback Events
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // Opens the camera once, only to read its supported preview sizes so SurfaceChanged
            // can pick one; if scanning has not been granted and requested yet, the camera is
            // released again at once.
            if (_permissionAllowed && _supportedPreviewSizes == null)
            {
                _camera = Camera.Open(0);
                _supportedPreviewSizes = _camera.GetParameters().SupportedPreviewSizes;

                if (!_previewOnReady)
                    ShutdownCamera();
            }
            _surfaceCreated = true;
        }

        public void SurfaceChanged(ISurfaceHolder holder, global::Android.Graphics.Format format, int w, int h)
        {
            // Recomputed each time the surface size changes; with no sizes known this is null, and
            // StartCamera then works one out from the view's own size.
            _previewSize = GetOptimalPreviewSize(_supportedPreviewSizes, w, h);

            if (_previewOnReady)
                StartCamera();
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            _surfaceCreated = false;
            // The camera cannot keep drawing to a destroyed surface, so it is fully released; a
            // later SurfaceChanged restarts it if _previewOnReady is still set.
            ShutdownCamera();
        }


        #endregion

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Each touch-down switches between macro focus and the mode StartCamera chose, and
            // only on cameras that support macro.
            if (_camera != null && _supportsMacro
                    && e.Action == MotionEventActions.Down)
            {
                var p = _camera.GetParameters();
                if (p.FocusMode == "macro")
                    p.FocusMode = _cameraBestFocusMode;
                else
                    p.FocusMode = "macro";
                _camera.SetParameters(p);
            }

            return base.OnTouchEvent(e);
        }

        #region ICameraPreviewCallback and ICameraAutoFocusCallback Events
        public void OnAutoFocus(bool success, Camera camera)
        {
        }

        public void OnPreviewFrame(byte[] bytes, Camera camera)
        {
            try
            {
                if (ScannerInScrollView?.Invoke() == false)
                    return;

                if (!_isHandlingResult)
                {
                    // The frame is read as 8-bit grayscale at the preview size, so its first
                    // Width×Height bytes are taken as luminance; this size must match the one set
                    // on the camera.
                    var binarizer = new HybridBinarizer(new RGBLuminanceSource(bytes, _previewSize.Width, _previewSize.Height,
                        RGBLuminanceSource.BitmapFormat.Gray8));
                    var binaryMap = new BinaryBitmap(binarizer);
                    Result result = null;
                    try
                    {
                        // decodeWithState keeps using the hints set in the constructor.
                        result = _reader.decodeWithState(binaryMap);
                    }
                    catch (ReaderException)
                    {
                        // No results in image, move along
                        result = null;
                    }
                    if (result == null || String.IsNullOrEmpty(result.Text))
                    {
                        // Try rotating it to find a result
                        try
                        {
                            // A second try on the image turned 90 degrees lets codes that lie
                            // across the frame be read, such as a one-dimensional code running
                            // from top to bottom.
                            binaryMap = binaryMap.rotateCounterClockwise();
                            result = _reader.decodeWithState(binaryMap);
                        }
                        catch (ReaderException)
                        {
                            // No results in image, move along
                            result = null;
                        }
                    }
                    if (result == null || String.IsNullOrEmpty(result.Text))
                        return;

                    // Set before posting, so frames that arrive while the UI thread handles this
                    // result are skipped and each result gives one ScanOccurred; it is cleared
                    // only after the handlers return.
                    _isHandlingResult = true;
                    _activity.RunOnUiThread(() =>
                    {
                        ScanOccurred?.Invoke(this, result);
                        _isHandlingResult = false;
                    });
                }
            }
            catch (Exception ex)
            {
                Mobile.AppConfig.Logger.Error("BarcodeScanner.OnPreviewFrame", ex);
                // Any other failure ends scanning: the camera is released and the error is
                // reported on the UI thread.
                ShutdownCamera();
                _activity.RunOnUiThread(() => ErrorOccurred?.Invoke(this, ex));
            }
        }
        #endregion

        protected void StartCamera()
        {
            try
            {
                // Opens the camera when it is not open yet and permission has been granted.
                if (_camera == null && _permissionAllowed)
                    _camera = Camera.Open(0);

                var parameters = _camera.GetParameters();
                _supportedPreviewSizes = parameters.SupportedPreviewSizes;
                _supportsMacro = parameters.SupportedFocusModes.Contains("macro");

                // Continuous picture focus is preferred, then macro; if neither is supported the
                // camera's current mode is kept, and the resulting mode is remembered for the
                // touch toggle.
                if (parameters.SupportedFocusModes.Contains(Camera.Parameters.FocusModeContinuousPicture))
                {
                    parameters.FocusMode = Camera.Parameters.FocusModeContinuousPicture;
                }
                else if (_supportsMacro)
                {
                    parameters.FocusMode = "macro";
                }
                _cameraBestFocusMode = parameters.FocusMode;

                _camera.SetPreviewDisplay(_surface_holder);
                // The preview callback is registered here, so frames reach OnPreviewFrame only
                // after the camera has been started.
                _camera.SetPreviewCallback(this);
                // Falls back to the view's own size when SurfaceChanged has not supplied a preview
                // size yet.
                if (_previewSize == null)
                    _previewSize = GetOptimalPreviewSize(_supportedPreviewSizes, Width, Height);
                parameters.SetPreviewSize(_previewSize.Width, _previewSize.Height);
                _camera.SetParameters(parameters);

                var display_orientation = _activity.WindowManager.DefaultDisplay.Rotation;
                var camera_rotation = 0;
                switch (display_orientation)
                {
                    case SurfaceOrientation.Rotation0:
                        camera_rotation = 0;
                        break;
                    case SurfaceOrientation.Rotation90:
                        camera_rotation = 90;
                        break;
                    case SurfaceOrientation.Rotation180:
                        camera_rotation = 180;
                        break;
                    case SurfaceOrientation.Rotation270:
                        camera_rotation = 270;
                        break;
                }

                var cameraInfo = new Camera.CameraInfo();
                Camera.GetCameraInfo(0, cameraInfo);
                int result;
                if (cameraInfo.Facing == global::Android.Hardware.CameraFacing.Front)
                {
                    // For a front camera the sum is mirrored; for example, sensor orientation 270
                    // with display rotation 90 gives (270+90)%360 = 0, then (360-0)%360 = 0.
                    result = (cameraInfo.Orientation + camera_rotation) % 360;
                    result = (360 - result) % 360;  // compensate the mirror
                }
                else
                { // back-facing
                    // For a back camera, sensor orientation 90 with display rotation 0 gives
                    // (90-0+360)%360 = 90; the added 360 keeps the result non-negative when the
                    // rotation is larger than the sensor orientation.
                    result = (cameraInfo.Orientation - camera_rotation + 360) % 360;
                }
                _camera.SetDisplayOrientation(result);

                // Marks the camera as set up, so StartScanning can later call StartPreview
                // directly instead of setting it up again.
                _canStartPreview = true;
                // The preview starts only if scanning was requested; otherwise the camera stays
                // set up but idle.
                if (_previewOnReady || _isPreviewing)
                {
                    _isPreviewing = true;
                    _camera.StartPreview();
                }
                // Modes other than continuous picture need an explicit autofocus request; the
                // callback ignores the result.
                if (parameters.FocusMode != Camera.Parameters.FocusModeContinuousPicture)
                    _camera.AutoFocus(this);
            }
            catch (Exception ex)
            {
                Mobile.AppConfig.Logger.Error("BarcodeScanner.StartCamera", ex);
                ShutdownCamera();
                _activity.RunOnUiThread(() => ErrorOccurred?.Invoke(this, ex));
            }
        }

#pragma warning disable CS0618 // Type or member is obsolete
        public void StartScanning()
        {
            // Avoid unneccessary permissions check
            if (_isPreviewing)
                return;

            // Set before the asynchronous request so overlapping calls return early; it is reset
            // if permission is refused.
            _isPreviewing = true;

            var permRequests = new List<string> { global::Android.Manifest.Permission.Camera };
            DroidUtils.EnsurePermissionsAsync(_activity, permRequests, (result) =>
            {
                try
                {
                    if (!result)
                    {
                        _isPreviewing = false;
                        return;
                    }
                    _permissionAllowed = result;

                    // With a camera already set up only the preview needs restarting; otherwise
                    // StartCamera runs now if the surface exists, or later from SurfaceChanged
                    // through _previewOnReady.
                    if (_camera != null && _canStartPreview)
                        _camera.StartPreview();
                    else
                    {
                        _previewOnReady = true;
                        if (_surfaceCreated)
                            StartCamera();
                    }
                }
                catch (Exception ex)
                {
                    Mobile.AppConfig.Logger.Error($"BarcodeScanner.StartScanning: Failed", ex);
                }
            });
        }

        public void StopScanning()
        {
            // StopPreview is called only when a preview was started; the flag is cleared in every
            // case.
            if (_isPreviewing)
                _camera?.StopPreview();

            _isPreviewing = false;
        }

        public void ShutdownCamera()
        {
            // The preview is stopped and the callback detached before Release, so no frame arrives
            // for a released camera; _previewOnReady is left as it is, so a recreated surface
            // restarts the camera.
            StopScanning();
            _canStartPreview = false;
            _camera?.SetPreviewCallback(null);
            _camera?.SetPreviewDisplay(null);
            _camera?.Release();
            _camera = null;
        }

        protected override void Dispose(bool disposing)
        {
            // The camera is released only on explicit disposal; the references are dropped in both
            // cases.
            if (disposing)
                ShutdownCamera();

            _activity = null;
            _surface_holder = null;
            _reader = null;
            _supportedPreviewSizes = null;

            base.Dispose(disposing);
        }

        Camera.Size GetOptimalPreviewSize(IList<Camera.Size> sizes, int w, int h)
        {
            // One device model gets a fixed 1440×1080 preview size, whatever the list holds.
            if (Android.OS.Build.Model?.ToUpper() == "SM-T577U")
                return new Camera.Size(_camera, 1440, 1080);
            // Takes the size whose aspect ratio is within 0.1 of the target and whose height is
            // closest; for a 1280×720 target, 1280×720 (ratio 1.78) wins and 640×480 (ratio 1.33)
            // is skipped.
            var aspectRatio = (double)w / h;
            if (sizes == null)
                return null;

            Camera.Size optimalSize = null;
            var minDiff = double.MaxValue;
            var targetHeight = h;
            foreach (var size in sizes)
            {
                if (Math.Abs((((double)size.Width) / size.Height) - aspectRatio) > 0.1)
                    continue;

                if (Math.Abs(size.Height - targetHeight) < minDiff)
                {
                    optimalSize = size;
                    minDiff = Math.Abs(size.Height - targetHeight);
                }
            }

            // If no size matches the aspect ratio, the one with the closest height is taken
            // whatever its shape; an empty list gives null.
            if (optimalSize == null)
            {
                minDiff = double.MaxValue;
                foreach (Camera.Size size in sizes)
                {
                    if (Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = Math.Abs(size.Height - targetHeight);
                    }
                }
            }
            return optimalSize;
        }
#pragma warning restore CS0618 // Type or member is obsolete
    }
}
