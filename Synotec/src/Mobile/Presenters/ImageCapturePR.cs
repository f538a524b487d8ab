/*
 * Runs a camera page that captures one photo and lets the user retake it. On confirmation it
 * resizes the file, optionally watermarks it and hands the path to a caller-supplied callback
 * before exiting. InitialiseModel must run before InitialisePage so the overlay path is ready when
 * the capture control is configured. The capture control reports back through HandleResult, which
 * stores the path and swaps the capture overlay for the display overlay. Retake reverses that swap
 * and deletes the file.
 */
using System;
using Synotec.Mobile.Pages;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;
using IO = System.IO;
using Synotec.Mobile.Services;
using Synotec.Common;
using Synotec.Mobile.Abstraction;

namespace Synotec.Mobile.Presenters
{
    public class ImageCapturePR : PagePresenterBase<object, ImageCaptureVPage>
    {
        private ImageWatermarker watermarker;
        private Action<string> _resultHandler;
        private string _imagePath;
        private string _overlayImagePath;
        private int _resizeTo = 800;

		public ImageCapturePR()
        {

		}

        protected override void InitialiseModel(object[] parameters)
        {
            _resultHandler = parameters[0] as Action<string>;
            _overlayImagePath = parameters[1] as string;
			// parameters[2] must be a boxed int, or this cast throws. Every model initialisation
			// that succeeds replaces the field's 800 default.
			_resizeTo = (int)parameters[2];
            if(parameters.Length > 3)
            {
                watermarker = parameters[3] as ImageWatermarker;
            }
        }

        protected override void InitialisePage()
        {
            base.InitialisePage();

            Page.NavBar.Excluded = true;

            Page.ImageCapture.Set(imageCaptured : HandleResult,
                                  overlayFilePath: _overlayImagePath
			);

            Page.ImageOverlayDisplayContainer.Visible = false;

            Page.CaptureBtn.Tapped = Capture;
            Page.CancelBtn.Tapped = Cancel;
            Page.DoneBtn.Tapped = Done;
            Page.RetakeBtn.Tapped = Retake;
        }

		public override void OnResume()
		{
			base.OnResume();

			Page.UpdateUI(false);
		}

        protected override bool CanShowForceSync
        {
            get
            {
                return false;
            }
        }

        protected void Cancel()
        {
            NavBackBtnTapped();
        }

        protected void Capture()
        {
            if (Page.ImageCapture == null)
                return;

            Page.ImageCapture.CaptureImage();
        }

		protected void Done()
		{
            // Resize runs before the watermark, so the mark is applied to the image at its final
            // size, and both finish before the callback receives the path.
            Synotec.Mobile.UI.VirtualUI.D.ResizeImageFile(_imagePath, _resizeTo);

            if (watermarker != null)
            {
                watermarker.ApplyToFile(_imagePath);
            }

            _resultHandler?.Invoke(_imagePath);

            SetExit();
		}

        protected void Retake()
        {
			IO.File.Delete(_imagePath);
			Page.ImageCapture.RemoveImageFromCache(_imagePath);
			Page.ImageDisplay.Path = _imagePath = null;
			Page.ImageCapture.StartCamera();
			Page.ImageOverlayDisplayContainer.Visible = false;
			Page.ImageOverlayCaptureContainer.Visible = true;
        }

        public void HandleResult(string path)
        {
            // A null path is passed on to the caller as null and leaves the page as it is; an
            // empty string matches neither branch and is ignored.
            if (path == null)
            {
                _resultHandler?.Invoke(null);
                return;
            }

            if (path.HasValue())
            {
				Page.ImageCapture.StopCamera();

				_imagePath = path;
				Page.ImageDisplay.Path = _imagePath;
				Page.ImageOverlayDisplayContainer.Visible = true;
                Page.ImageOverlayCaptureContainer.Visible = false;
            }
		}

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
