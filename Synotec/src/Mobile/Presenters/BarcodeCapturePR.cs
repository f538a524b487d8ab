/*
 * Presents a barcode scanning page and hands the scanned text back to a callback supplied by the
 * caller. The callback and a BarcodeConfig arrive as the first two parameters. InitialisePage
 * configures the page's scanner with the config's formats and lengths, and OnResume starts
 * scanning. Both a scan and a back tap go through HandleResult, which passes the outcome to the
 * callback. Dispose clears the callback and stops the scanner.
 */
using System;
using Synotec.Common;
using Synotec.Common.Entities.ME;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Environment;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters
{
    public class BarcodeCapturePR : PagePresenterBase<object, BarcodeCaptureVPage>
    {
        #region Model

        Action<string> _resultHandler;
        BarcodeConfig _config;

        #endregion Model

        #region Init

        public BarcodeCapturePR()
        {
            Title = VirtualUI.T.ScanBarcode;
        }

        protected override void InitialiseModel(params object[] parameters)
        {
            // An "as" cast yields null for a non-matching argument; HandleResult's
            // null-conditional invoke then calls nothing.
            _resultHandler = parameters[0] as Action<string>;
            // _config is dereferenced in InitialisePage, so the second parameter must be a
            // BarcodeConfig.
            _config = parameters[1] as BarcodeConfig;
        }

        protected override void InitialisePage()
        {
            base.InitialisePage();
            Page.Scanner.Set(scanOccurred: HandleResult, supportedFormats: _config.SupportedFormats, allowedLengths: _config.AllowedLengths);
        }

        #endregion Init

        #region Events

        public override void OnResume()
        {
            base.OnResume();
            Page.UpdateUI();
            Page.Scanner.StartScanning();
        }

        public void HandleResult(VBarcodeScanner scanner)
        {
            // A null scanner is the back-button path from NavBackBtnTapped: the callback gets
            // null, and SetExit is skipped because the base back handler does the navigation.
            if (scanner == null) 
            {
                _resultHandler?.Invoke(null);
                return;
            }

            // The beep plays only for a non-empty result, but the callback is still invoked with
            // whatever the scanner returned.
            if (scanner.ScanResult.HasValue())
            {
                VirtualUI.D.PlaySound(DeviceSound.ScannerBeep);
            }

            _resultHandler?.Invoke(scanner.ScanResult);

            SetExit();
        }

        #endregion Events

        #region ParentOverrides

        protected override bool CanShowForceSync => false;

        protected override void NavBackBtnTapped()
        {
            HandleResult(null);
            base.NavBackBtnTapped();
        }

        public override void Dispose()
        {
            // Clearing the callback first means a scan that still reaches HandleResult during
            // teardown invokes nothing.
            _resultHandler = null;
            Page?.Scanner?.StopScanning();
            base.Dispose();
        }

        #endregion ParentOverrides
    }
}
