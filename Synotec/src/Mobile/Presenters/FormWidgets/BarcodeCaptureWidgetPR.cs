/*
 * Barcode widget that scans by navigating to a separate capture view, passing HandleBarCodeResult
 * as the result callback along with the shared BarcodeConfig. The Scan button is hidden when the
 * question uses an external scanner, and its label switches to Replace once an answer is held.
 */
using System;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.Presenters.AppBases;
using Synotec.Mobile.UI;
using static Synotec.Mobile.UI.VirtualUI;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Core.Services;
using NRosa.Form.Api;
using ZXing;

namespace Synotec.Mobile.Presenters.FormWidgets
{
	public class BarcodeCaptureWidgetPR : BarcodeWidgetBasePR<BarcodeCaptureVWidget>
	{
		public BarcodeCaptureWidgetPR(FormEntryPrompt model, FormPR parent)
            : base(model, parent) { }

		protected override void InitialiseView()
		{
			base.InitialiseView();

			this.VView.CreateLayout(this.DisplayHorizontal);
			// Label example: with an answer in a horizontal layout the text is T.Replace; without
			// an answer in a vertical layout it is T.ScanBarcode.
			this.VView.ScanBtn.Set(visibleFn: v => this.Model.IsReadOnly == false && !(this.ScannerType == ScannerType.ExternalScanner),
				enabledFn: v => this.Model.IsReadOnly == false,
				textFn: v => this._answerText.HasValue() ? (this.DisplayHorizontal ? T.Replace : T.ReplaceBarcode) : (this.DisplayHorizontal ? T.Scan : T.ScanBarcode),
				tapped: this.ScanTapped,
				size: ButtonSize);
		}

		public void ScanTapped()
		{
			this.IsWaitingForData = true;
			// The completion lambda handles only a failed navigation, undoing the waiting flag set
			// just above; scanned codes arrive later through the passed Action.
			AppConfig.Navigation.Navigate(AppView.BarcodeCapture, new object[] { new Action<string>(this.HandleBarCodeResult), this._barcodeConfig }, success =>
			{
				if (!success)
				{
					this.Parent.ShowAlert(T.BarcodeScannerError);
					this.IsWaitingForData = false;
				}
			});
		}

		public override void ClearAnswer()
		{
			// With an external scanner, the wedge text box is emptied and refocused before the
			// base clear, so the next scan is typed into an empty field.
			if (ScannerType == ScannerType.ExternalScanner)
			{
				this.VView.ExternalScannerTextBox.Text = string.Empty;
				this.VView.ExternalScannerTextBox.Focus(true);
			}
			base.ClearAnswer();
		}
	}
}
