/*
 * Wraps a native ImageCaptureView as a camera element that shows a preview, captures an image and
 * reports the saved file path. ToNative builds the view, and Attach subscribes to the
 * ImageCaptured event of its CapturePreview. OnImageCaptured stores the path in FilePath and
 * schedules the ImageCaptured callback with it. StartCamera, StopCamera and CaptureImage queue
 * named calls that InvokeNative maps onto the preview, and an OverlayFilePath change loads a
 * bitmap into the view's overlay image. OnDetachNative removes the subscription and disposes the
 * native view on the UI thread.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Synotec.Droid.Utils;
using Android.Widget;
using Synotec.Droid.UI;
using Synotec.Common.Utils;

namespace Synotec.Mobile.UI
{
    public class VImageCapture : VVisualElement
    {
        public VImageCapture() { }

        public string FilePath { get; set; }
        public string OverlayFilePath { get; set; }

        /// <summary>
        /// Any argument left null keeps the current value, so only the settings passed are changed.
        /// </summary>
        public VImageCapture Set(
            bool? visible = null,
            Func<VVisualElement, bool> visibleFn = null,
            bool? excluded = null,
            Action<string> imageCaptured = null,
            string overlayFilePath = null)
        {
            this.Visibility = visible.HasValue ? VUtils.ToVisibility(visible.Value) : _Visibility;
            VisibleFn = visibleFn ?? VisibleFn;
            Excluded = excluded ?? Excluded;
            OverlayFilePath = overlayFilePath ?? OverlayFilePath;
            ImageCaptured = imageCaptured ?? ImageCaptured;
            return this;
        }

        public override Android.Views.View ToNative()
        {
            var cameraView = new ImageCaptureView(GetContext());
            Attach(cameraView);
            return cameraView;
        }

        public override void Attach(Android.Views.View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            UpdateUI();

            var cameraView = NativeView as ImageCaptureView;
            if (cameraView == null)
                return;

            // OnImageCaptured is subscribed, so it always invokes the current ImageCaptured delegate
            // and OnDetachNative removes it.
            cameraView.CapturePreview.ImageCaptured += OnImageCaptured;
        }

        public Action<string> ImageCaptured { get; set; }
        public virtual void OnImageCaptured(string result)
        {
            // The path is recorded and stored before the callback is scheduled, so FilePath
            // already holds it when ImageCaptured runs.
            RecordUIEvent(result);
            FilePath = result;
            if (ImageCaptured != null)
                ScheduleInput(() => ImageCaptured?.Invoke(FilePath));
        }

        public virtual void StartCamera()
        {
            QueueNativeCall("StartCamera");
        }

        public virtual void StopCamera()
        {
            QueueNativeCall("StopCamera");
        }

        public virtual void RemoveImageFromCache(string path)
        {
            QueueNativeCall("RemoveImageFromCache");
        }

        public virtual void CaptureImage()
        {
            QueueNativeCall("CaptureImage");
        }

        /// <summary>
        /// Captures directly on the native preview without queueing. Does nothing while no
        /// ImageCaptureView is attached.
        /// </summary>
        public void HandleCapture()
        {
            var androidControl = NativeView as ImageCaptureView;
            if (androidControl == null)
                return;

            androidControl.CapturePreview.CaptureImage();
        }

        public override bool SetNativeProperty([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
                return true;

            var androidControl = NativeView as ImageCaptureView;
            if (androidControl == null)
                return false;

            if (propertyName == "OverlayFilePath")
            {
                // Returns false when the native view has no overlay image, and the path is left
                // unapplied.
                if (androidControl.OverlayImage == null)
                    return false;

                // The bitmap is sized against the device screen height, scaled to its container
                // and not rotated in portrait.
                var imageBmp = DroidUtils.LoadAndResizeBitmap(OverlayFilePath, AppConfig.DeviceInfo.ScreenHeight, scaleToContainer: true, rotateIfPortrait: false);
                androidControl.OverlayImage.SetImageBitmap(imageBmp);
                return true;
            }

            return false;
        }

        public override bool InvokeNative(object[] parameters, string methodName)
        {
            if (base.InvokeNative(parameters, methodName))
                return true;

            var androidControl = NativeView as ImageCaptureView;
            if (androidControl == null)
                return false;

            switch (methodName)
            {
                case "CaptureImage":
                    androidControl.CapturePreview.CaptureImage();
                    return true;
                case "StartCamera":
                    // StartCamera and StopCamera map onto the preview's StartPreview and
                    // StopPreview.
                    androidControl.CapturePreview.StartPreview();
                    return true;
                case "StopCamera":
                    androidControl.CapturePreview.StopPreview();
                    return true;
                default:
                    return false;
            }
        }

        public override void OnDetachNative()
        {
            var icv = NativeView as ImageCaptureView;
            if (icv != null)
            {
                icv.CapturePreview.ImageCaptured -= OnImageCaptured;

                // Disposal is queued on the UI thread. When there is no root layout or context,
                // the view is not disposed here.
                RootLayout?.Context?.QueueOnUiThread(() =>
                {
                    icv.Dispose();
                    icv = null;
                });
            }

            base.OnDetachNative();
        }
    }
}
