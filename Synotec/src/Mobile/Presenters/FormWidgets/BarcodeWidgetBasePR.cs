/*
 * Shared base for barcode widgets. It keeps the scanned text in _answerText, builds a
 * BarcodeConfig from the question's attributes, and wires a text box for external scanners. Every
 * scan path ends in HandleBarCodeResult, which beeps, stores the code through SetBinaryData, saves
 * the screen and may fire the first interaction. RefreshWidget reloads _answerText from the model
 * on data changes, except while IgnoreDataChange marks a save the widget itself started.
 */
using System;
using System.Collections.Generic;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using ZXing;

namespace Synotec.Mobile.Presenters.FormWidgets
{
	public class BarcodeWidgetBasePR<V> : BinaryWidgetPR<V>
		where V : BarcodeBaseVWidget, new()
	{
		protected string _answerText;
		protected BarcodeConfig _barcodeConfig;

		private const string SupportedFormatsAttribute = "barcodeFormats";
		private const string MinBarcodeLengthAttribute = "barcodeMinimumLength";
		private const int ON_SCAN_INTERACTION_DELAY_MS = 1250;

		public ScannerType ScannerType => this.Model?.FormElement?.GetAttributeValueEnum<ScannerType>("scannerType", ScannerType.DeviceCamera) ?? ScannerType.DeviceCamera;

		public BarcodeWidgetBasePR(FormEntryPrompt model, FormPR parent)
			: base(model, parent)
		{
			this.IsWaitingForData = false;
			this._answerText = this.Model.AnswerText;
		}

		protected override void InitialiseView()
		{
			base.InitialiseView();

			this.VView.Result.Set(textFn: v => this._answerText,
				visibleFn: v => this.Model != null && !string.IsNullOrEmpty(this._answerText));

			var supportedFormats = new List<BarcodeFormat>();
			int? minLength = null;

			// Example: "qr_code,EAN_13" parses case-insensitively into two formats, and
			// unrecognised entries are skipped. If nothing parses, the list stays empty and
			// BarcodeConfig uses its defaults. The minimum-length attribute is read only inside
			// this branch, so without a formats attribute minLength stays null.
			if (this.Model.Question.Attributes.ContainsKey(BarcodeWidgetBasePR<V>.SupportedFormatsAttribute))
			{
				foreach (var value in this.Model.Question.Attributes[BarcodeWidgetBasePR<V>.SupportedFormatsAttribute].Split(','))
				{
					if (Enum.TryParse<BarcodeFormat>(value, true, out var format))
					{
						supportedFormats.Add(format);
					}
				}

				if (this.Model.Question.Attributes.ContainsKey(BarcodeWidgetBasePR<V>.MinBarcodeLengthAttribute))
				{
					if (int.TryParse(this.Model.Question.Attributes[BarcodeWidgetBasePR<V>.MinBarcodeLengthAttribute], out int value))
					{
						minLength = value;
					}
				}
			}

			this._barcodeConfig = new BarcodeConfig(supportedFormats, minLength);

			//Scanning wedge
			this.VView.ExternalScannerTextBox.Set(
				visibleFn: v =>
					this.Model != null &&
					this.ScannerType == ScannerType.ExternalScanner &&
					!this._answerText.HasValue(),
				completed: () =>
					this.HandleBarCodeResult(this.VView.ExternalScannerTextBox.Text));
			// Focusing the wedge box makes input from an external scanner land there without a
			// tap.
			if (this.ScannerType == ScannerType.ExternalScanner)
			{
				this.VView.ExternalScannerTextBox.Focus(true);
			}
		}

		protected override bool CanClear => this.Model != null && this.Model.IsReadOnly == false && !string.IsNullOrEmpty(this._answerText);

		protected virtual void HandleBarCodeResult(string scannedCode)
		{
			// An empty scan only clears the waiting flag and leaves the stored answer untouched.
			if (!scannedCode.HasValue())
			{
				this.IsWaitingForData = false;
				return;
			}

			VirtualUI.D.PlaySound(DeviceSound.ScannerBeep);
			this.SetBinaryData(scannedCode);
			this.Parent.SaveAnswersForCurrentScreen(false);
			// The interaction delay is -1 for an external scanner and ON_SCAN_INTERACTION_DELAY_MS
			// (1250) otherwise.
			if (this.Model.Interactions != null && this.Model.Interactions[0] != null)
				this.Parent.HandleInteraction(this.Model.Interactions[0], this.Model.FormIndex, null, this.ScannerType == ScannerType.ExternalScanner? -1 : BarcodeWidgetBasePR<V>.ON_SCAN_INTERACTION_DELAY_MS);
		}

		public override void ClearAnswer()
		{
			_answerText = null;
			base.ClearAnswer();
		}

		public override IAnswerData GetAnswer()
		{
			// Empty text is reported as a null answer, not an empty StringData.
			if (!string.IsNullOrEmpty(_answerText))
				return new StringData(_answerText);
			return null;
		}

		public override void SetBinaryData(string result)
		{
			this._answerText = result;
			this.IsWaitingForData = false;
			// IgnoreDataChange is held around SaveAnswer so that a DataChanged refresh raised
			// during the save returns early in RefreshWidget instead of reloading _answerText.
			this.IgnoreDataChange = true;
			this.Parent.SaveAnswer(this.GetAnswer(), this.Model.FormIndex, evaluateConstraints: this.ValidateConstraintsInline, forceTrigger: false, showConstraintMessage: true, ignoreValidationTrigger: false);
			this.IgnoreDataChange = false;
			this.VView.UpdateUI(false);
		}

		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			// Only data changes are handled here; every other change flag goes to the base
			// implementation.
			if (changeFlag == FormElementStateChange.DataChanged)
			{
				if (this.IgnoreDataChange) return;
				this._answerText = this.Model.AnswerText;
				this.VView.UpdateUI(false);
			}
			else
			{
				base.RefreshWidget(changeFlag);
			}
		}
	}
}
