/*
 * Wraps a native BarcodeScanner view as a layout element that scans barcodes, reports the decoded
 * text or the error through callbacks, and pauses the camera while it is scrolled out of sight.
 * ToNative builds the native view from SupportedFormats and AllowedLengths, and then attaches it.
 * Attach wires the native scan and error events and starts scanning. When the element sits inside
 * a VScrollLayout, Attach also watches scroll changes, and CheckAndHandleScannerInScrollView flips
 * _scannerInView so that start and stop reach the native view only when visibility actually
 * changes. OnDetachNative undoes the subscriptions made in Attach and shuts the camera down on the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;

using Android.Hardware;
using Synotec.Common.Utils;
using Java.Util;
using ZXing;
using ZXing.Common.Detector;
using ZXing.Mobile;
using Synotec.Droid;

namespace Synotec.Mobile.UI
{
    public class VBarcodeScanner : VVisualElement
    {
        public VBarcodeScanner() { SelfSize = SelfSizeBarcodeScanner; }

        /// <summary>
        /// Fallback size for any axis the flex style leaves unset: a 320x240 preview plus padding.
        /// For example, left and right padding of 8 each gives w = 336. An axis with an explicit
        /// width or height keeps the value passed in.
        /// </summary>
        protected void SelfSizeBarcodeScanner(ref float w, ref float h)
        {
            if (!FlexEngine.IsSet(Flex.Width))
            {
                w = 320 + Flex.Padding.Horizontal();
            }
            if (!FlexEngine.IsSet(Flex.Height))
            {
                h = 240 + Flex.Padding.Vertical();
            }
        }

        public string ScanResult { get; set; }
        public Exception ScanError { get; set; }
        public List<BarcodeFormat> SupportedFormats { get; set; }
        public int[] AllowedLengths { get; set; }
        public Func<VDrawCanvas, bool> EnabledFn { get; set; }

        private Android.Widget.ScrollView _scrollView;

        /// <summary>
        /// Fluent configuration: any argument left null keeps the current value, so Set can be
        /// called repeatedly to change only some settings. SupportedFormats and AllowedLengths are
        /// only read here by ToNative, when the native view is built.
        /// </summary>
        public VBarcodeScanner Set(
            string bgColor = null,
            Func<VControl, bool> enabledFn = null,
            bool? visible = null,
            Func<VVisualElement, bool> visibleFn = null,
            bool? excluded = null,
            Action<VBarcodeScanner> scanOccurred = null,
            Action<VBarcodeScanner> errorOccurred = null,
            List<BarcodeFormat> supportedFormats = null,
            int[] allowedLengths = null)
        {
            BgColor = bgColor ?? _BgColor;
            EnabledFn = enabledFn ?? EnabledFn;
            this.Visibility = visible.HasValue ? VUtils.ToVisibility(visible.Value) : _Visibility;
            VisibleFn = visibleFn ?? VisibleFn;
            Excluded = excluded ?? Excluded;
            ScanOccurred = scanOccurred ?? ScanOccurred;
            ErrorOccurred = errorOccurred ?? ErrorOccurred;
            SupportedFormats = supportedFormats ?? SupportedFormats;
            AllowedLengths = allowedLengths ?? AllowedLengths;
            return this;
        }

        public override Android.Views.View ToNative()
        {
            var reader = new BarcodeScanner(GetContext(), SupportedFormats, AllowedLengths);
            Attach(reader);
            return reader;
        }

        

        /// <summary>
        /// Ignored while the element is hidden. Otherwise the call is queued and later dispatched
        /// by name through InvokeNative.
        /// </summary>
        public void StartScanning()
        {
            if (Visible)
                QueueNativeCall("StartScanning");
        }

        /// <summary>
        /// Queued whether or not the element is visible. InvokeNative carries it out by shutting
        /// the native camera down.
        /// </summary>
        public void StopScanning()
        {
            QueueNativeCall("StopScanning");
        }

        /// <summary>
        /// Last visibility state seen by CheckAndHandleScannerInScrollView. It starts true because
        /// Attach begins scanning immediately.
        /// </summary>
        bool _scannerInView = true;

        public override void Attach(Android.Views.View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            UpdateUI();

            var reader = NativeView as BarcodeScanner;
            if (reader == null)
                return;

            reader.ErrorOccurred += HandleError;
            // HandleScan is subscribed only when a ScanOccurred callback is already set at attach
            // time. A callback assigned later through Set is not wired to the native event until
            // the view is attached again.
            if (ScanOccurred != null)
                reader.ScanOccurred += HandleScan;

            // Scanning starts as soon as the view is attached, without checking Visible.
            reader.StartScanning();

            // Only a native ScrollView that belongs to the nearest VScrollLayout ancestor enables
            // the off-screen pause. Without one, the method stops here and scrolling never stops
            // the scanner.
            var scrollView = ParentOfType<VScrollLayout>()?.NativeView as ScrollView;
            if (scrollView == null)
                return;

            _scrollView = scrollView;
            _scrollView.ScrollChange += HandleScrollChange;
            // The native view can also request the visibility check itself and receives the
            // boolean result.
            reader.ScannerInScrollView += CheckAndHandleScannerInScrollView;
        }

        private void HandleScan(object sender, ZXing.Result e)
        {
            var reader = NativeView as BarcodeScanner;
            if (reader == null)
                return;

            // The camera is shut down before the result is published, so scanning does not go on
            // after a hit unless StartScanning runs again.
            reader.ShutdownCamera();

            // A null result leaves ScanResult null.
            ScanResult = e?.Text;

            // Invoked directly on the thread that raised the native event, unlike OnScanOccurred,
            // which schedules its callback.
            ScanOccurred?.Invoke(this);
        }

        private void HandleError(object sender, Exception e)
        {
            ScanError = e;
            ErrorOccurred?.Invoke(this);
        }

        private void HandleScrollChange(object sender, View.ScrollChangeEventArgs e = null)
        {
            CheckAndHandleScannerInScrollView();
        }

        private bool CheckAndHandleScannerInScrollView()
        {
            if (_scrollView == null)
                return false;

            var nativeControl = NativeView as BarcodeScanner;
            if (nativeControl == null)
                return false;

            // GetLocalVisibleRect overwrites the rectangle that GetHitRect filled. Only its
            // boolean result, whether any part of the scanner is visible, is used.
            Rect scrollBounds = new Rect();
            _scrollView.GetHitRect(scrollBounds);
            var pointsVisible = nativeControl.GetLocalVisibleRect(scrollBounds);
            // No change since the last check, so nothing is started or stopped. Repeated scroll
            // events within the same state do no camera work.
            if (pointsVisible == _scannerInView)
                return pointsVisible;

            // Example: scrolling the scanner off-screen gives pointsVisible false while
            // _scannerInView is true, so StopScanning runs and the flag becomes false. Scrolling
            // it back into view restarts scanning and sets the flag to true.
            if (pointsVisible)
            {
                nativeControl.StartScanning();
                return _scannerInView = true;
            }
            else
            {
                nativeControl.StopScanning();
                return _scannerInView = false;
            }
        }

        /// <summary>
        /// Dispatches queued native calls by name after the base class declines them. Returns false
        /// while no BarcodeScanner is attached, or for an unknown name.
        /// </summary>
        public override bool InvokeNative(object[] parameters, string methodName)
        {
            if (base.InvokeNative(parameters, methodName))
                return true;

            var androidControl = NativeView as BarcodeScanner;
            if (androidControl == null)
                return false;

            switch (methodName)
            {
                case "StartScanning":
                    androidControl.StartScanning();
                    return true;
                case "StopScanning":
                    androidControl.ShutdownCamera();
                    return true;
                default:
                    return false;
            }
        }

        public Action<VBarcodeScanner> ScanOccurred { get; set; }
        /// <summary>
        /// Records the result with RecordUIEvent and stores it. The callback is scheduled as input
        /// rather than invoked immediately.
        /// </summary>
        public virtual void OnScanOccurred(string result)
        {
            RecordUIEvent(result);
            ScanResult = result;
            if (ScanOccurred != null)
                ScheduleInput(() => ScanOccurred?.Invoke(this));
        }

        public Action<VBarcodeScanner> ErrorOccurred { get; set; }
        public virtual void OnErrorOccurred(Exception error)
        {
            RecordUIEvent(NO_PARAM);
            ScanError = error;
            if (ErrorOccurred != null)
                ScheduleInput(() => ErrorOccurred?.Invoke(this));
        }

        /// <summary>
        /// Reverses Attach. The camera shutdown is queued on the UI thread, and it is skipped when
        /// there is no root layout or context.
        /// </summary>
        public override void OnDetachNative()
        {
            var reader = NativeView as BarcodeScanner;
            if (reader != null)
            {
                reader.ScanOccurred -= HandleScan;
                reader.ErrorOccurred -= HandleError;
                reader.ScannerInScrollView -= CheckAndHandleScannerInScrollView;

                RootLayout?.Context?.QueueOnUiThread(() => reader.ShutdownCamera());
            }

            if (_scrollView != null)
            {
                _scrollView.ScrollChange -= HandleScrollChange;
            }
            // Cleared so that later visibility checks return false until Attach finds a scroll
            // view again.
            _scrollView = null;
            base.OnDetachNative();
        }
    }
}
