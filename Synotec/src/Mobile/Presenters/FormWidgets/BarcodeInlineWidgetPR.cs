/*
 * Barcode widget that scans in place with an embedded scanner view instead of navigating away. It
 * feeds decoded text into the base result handler and reports scanner errors as alerts.
 */
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Pages.FormWidgets;
using NRosa.Form.Api;

namespace Synotec.Mobile.Presenters.FormWidgets
{
	public class BarcodeInlineWidgetPR : BarcodeWidgetBasePR<BarcodeInlineVWidget>
	{

		public BarcodeInlineWidgetPR(FormEntryPrompt model, FormPR parent)
			: base(model, parent)
		{
		}

		protected override void InitialiseView()
		{
			base.InitialiseView();
			// The embedded scanner shows only while the question is editable, unanswered and not
			// set to an external scanner, so it disappears once a code is captured.
			this.VView.Scanner.Set(visibleFn: v => (this.Model.IsReadOnly == false
													&& !this._answerText.HasValue()
													&& !(this.ScannerType == ScannerType.ExternalScanner)),
				scanOccurred: v => this.HandleBarCodeResult(v.ScanResult),
				errorOccurred: v => this.HandleBarcodeError());
			// _barcodeConfig is built in the base InitialiseView, so the base call above must run
			// before these assignments.
			this.VView.Scanner.SupportedFormats = this._barcodeConfig.SupportedFormats;
			this.VView.Scanner.AllowedLengths = this._barcodeConfig.AllowedLengths;
		}

		private void HandleBarcodeError()
		{
			this.Parent.ShowAlert(Synotec.Mobile.UI.VirtualUI.T.BarcodeScannerError);
		}

		public override void Dispose()
		{
			// Scanning is stopped before base disposal; the null-conditionals cover a view or
			// scanner that was never created.
			VView?.Scanner?.StopScanning();
			base.Dispose();
		}
	}
}
