/*
 * Layers a camera preview surface under an image view, with the preview owning a single camera
 * instance. StartPreview or CaptureImage opens the camera when needed, and StopPreview releases
 * it; disposing the container also releases it. Each captured picture is written to a uniquely
 * named file under the temporary folder, and its path is raised through ImageCaptured.
 */
using System;
using System.IO;
using Android.Content;
using Android.Hardware;
using Android.Views;
using Android.Widget;
using Synotec.Mobile;

namespace Synotec.Droid.UI
{
    /// <summary>
    /// Camera preview with an overlay image on top (e.g. a framing guide).
    /// </summary>
    public class ImageCaptureView : FrameLayout
    {
        public ImageCaptureView(Context context) : base(context)
        {
            CapturePreview = new CameraPreview(context);
            OverlayImage = new ImageView(context);
            AddView(CapturePreview);
            AddView(OverlayImage);
        }

        public CameraPreview CapturePreview { get; }

        public ImageView OverlayImage { get; }

        protected override void Dispose(bool disposing)
        {
            // Disposing stops and releases the camera through StopPreview.
            if (disposing)
                CapturePreview.StopPreview();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Back camera shown on a surface; CaptureImage saves a JPEG to the temporary files and
    /// reports its path through ImageCaptured.
    /// </summary>
#pragma warning disable CS0618
    public class CameraPreview : SurfaceView, Camera.IPictureCallback
    {
        Camera _camera;

        public CameraPreview(Context context) : base(context)
        {
        }

        public event Action<string> ImageCaptured;

        public void StartPreview()
        {
            // Camera 0 is opened and bound to the surface only when none is held, so repeated
            // calls just restart the preview.
            if (_camera == null)
            {
                _camera = Camera.Open(0);
                _camera?.SetPreviewDisplay(Holder);
            }
            _camera?.StartPreview();
        }

        public void StopPreview()
        {
            _camera?.StopPreview();
            _camera?.Release();
            // Cleared so that the next StartPreview opens the camera again.
            _camera = null;
        }

        public void CaptureImage()
        {
            if (_camera == null)
                StartPreview();
            // This instance is passed as the JPEG callback, so OnPictureTaken receives the encoded
            // bytes.
            _camera?.TakePicture(null, null, this);
        }

        public void OnPictureTaken(byte[] data, Camera camera)
        {
            var dir = AppConfig.FileSystem.TempFilesRoot;
            AppConfig.FileSystem.DirectoryCreate(dir);
            // A GUID in N format gives 32 hex digits with no hyphens, so each capture gets a fresh
            // file name.
            var path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(path, data);
            camera?.StartPreview();
            ImageCaptured?.Invoke(path);
        }
    }
#pragma warning restore CS0618
}
