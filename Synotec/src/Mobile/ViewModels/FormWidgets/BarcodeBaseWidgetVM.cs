/*
 * Builds barcode-scanning settings from a question's attributes and keeps the scanned text as that
 * question's answer. BarcodeConfig turns a format list and an optional minimum length into the
 * formats a scanner may accept and, for ITF only, the allowed code lengths. BarcodeBaseWidgetVM
 * reads the format and minimum-length attributes once, in its constructor. Scan results arrive
 * through HandleBarCodeResult, which stores the text through SetBinaryData, saves the screen and
 * may run the question's first interaction. View notifications go through TextChanged and
 * ButtonsChanged, which subclasses extend.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using NRosa.Form.Api;
using NRosa.Core.Model;
using NRosa.Core.Services;
using NRosa.Core.Model.Data;
using Synotec.Common.Data.Forms;
using Synotec.Common.ServiceModel.Screens;

using ZXing;
using Synotec.Common.Utils;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
	public class BarcodeConfig
	{
		public List<BarcodeFormat> SupportedFormats { get; set; }
		public int[] AllowedLengths { get; set; }

		/// <summary>
		/// A null or empty format list falls back to the default formats, and minLength is then
		/// ignored. AllowedLengths stays null unless ITF is listed and a minimum length is given.
		/// </summary>
		public BarcodeConfig(List<BarcodeFormat> supportedFormats, int? minLength)
		{
			AllowedLengths = null;

			if (supportedFormats != null && supportedFormats.Count > 0)
			{
				SupportedFormats = supportedFormats;

				// Only the even lengths from 4 to 14 that are at least the minimum are kept. For
				// example, a minimum of 7 gives {8, 10, 12, 14}. A minimum of 15 leaves none, so
				// AllowedLengths stays null.
				if (minLength.HasValue && supportedFormats.Contains(BarcodeFormat.ITF))
				{
					var allowedLengths = new int[] { 4, 6, 8, 10, 12, 14 }.Where(x => x >= minLength.Value);
					if (allowedLengths.Any())
						AllowedLengths = allowedLengths.ToArray();
				}
			}
			else
			{
				SupportedFormats = DefaultSupportedFormats;
			}
		}

		/// <summary>
		/// Each read builds a new config with the default formats and no length limit.
		/// </summary>
		public static BarcodeConfig Default { get { return new BarcodeConfig(DefaultSupportedFormats, null); } }

		/// <summary>
		/// Returns a new list on every read, so changing one config's formats never affects
		/// another's.
		/// </summary>
		private static List<BarcodeFormat> DefaultSupportedFormats
		{
			get 
			{	return new List<BarcodeFormat>() {
					BarcodeFormat.QR_CODE, 
					BarcodeFormat.EAN_13, 
					BarcodeFormat.EAN_8, 
					BarcodeFormat.ITF, 
					BarcodeFormat.UPC_A, 
					BarcodeFormat.UPC_E, 
					BarcodeFormat.CODE_128, 
					BarcodeFormat.CODE_39, 
					BarcodeFormat.PDF_417};
			}
		}
	}

	public class BarcodeBaseWidgetVM : BinaryWidgetVM
	{
		private const string SupportedFormatsAttribute = "barcodeFormats";
		private const string MinBarcodeLengthAttribute = "barcodeMinimumLength";

		/// <summary>
		/// Delay passed to HandleInteraction after a camera scan; external-scanner results pass -1
		/// instead.
		/// </summary>
		private const int ON_SCAN_INTERACTION_DELAY_MS = 1250;

		public BarcodeBaseWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
		{
			IsWaitingForData = false;
			// Goes through the setter, so TextChanged runs and notifications are raised for the
			// initial answer.
			Answer_Text = Model.AnswerText;

			var supportedFormats = new List<BarcodeFormat>();
			int? minBarcodeLength = null;

			// The minimum length is only read when the formats attribute exists. Format names are
			// split on commas and matched case-insensitively, and names that don't parse are
			// skipped. For example, "qr_code,EAN_13,foo" yields QR_CODE and EAN_13. If none parse,
			// the empty list makes BarcodeConfig use the defaults.
			if (model.Question.Attributes.ContainsKey(SupportedFormatsAttribute))
			{
				BarcodeFormat ft;
				var formatsString = model.Question.Attributes[SupportedFormatsAttribute].Split(new char[] { ',' });
				foreach (var x in formatsString)
				{
					if (Enum.TryParse(x, true, out ft))
						supportedFormats.Add(ft);
				}

				int minBarcodeLengthVal;
				if (model.Question.Attributes.ContainsKey(MinBarcodeLengthAttribute) && int.TryParse(model.Question.Attributes[MinBarcodeLengthAttribute], out minBarcodeLengthVal))
					minBarcodeLength = minBarcodeLengthVal;
			}

			BarcodeConfig = new BarcodeConfig(supportedFormats, minBarcodeLength);
		}

		#region Properties

		public BarcodeConfig BarcodeConfig { get; set; }

		/// <summary>
		/// Falls back to DeviceCamera when the Model, its FormElement or the "scannerType"
		/// attribute is missing.
		/// </summary>
		public ScannerType ScannerType => Model?.FormElement?.GetAttributeValueEnum("scannerType", ScannerType.DeviceCamera) ?? ScannerType.DeviceCamera;

		//Clear button
		public override bool Clear_Visible { get { return (Model == null || !Model.IsReadOnly) && !string.IsNullOrEmpty(_AnswerText); } }

		/// <summary>
		/// Text that the user scans.
		/// </summary>
		public string Answer_Text
		{
			get { return _AnswerText; }
			set
			{
				// Notifications are raised only when the text actually changes.
				if (_AnswerText != value)
				{
					_AnswerText = value;
					TextChanged();
				}
			}
		}

		private string _AnswerText;

		public bool Answer_Visible
		{
			get { return this.Model != null && !string.IsNullOrEmpty(Answer_Text); }
		}

		public bool ExternalScanText_Visible
		{
			get { return Model != null && !Answer_Visible && ScannerType == ScannerType.ExternalScanner; }
		}

		public bool ExternalScanText_Enabled
		{
			get { return Model?.IsReadOnly == false; }
		}

		#endregion

		#region Commands

		/// <summary>
		/// A null or empty result only clears the waiting flag; nothing is saved and no interaction
		/// runs.
		/// </summary>
		public virtual void HandleBarCodeResult(string scannedCode)
		{
			if (string.IsNullOrEmpty(scannedCode))
			{
				IsWaitingForData = false;
				return;
			}
			SetBinaryData(scannedCode);

			// The screen's answers are saved before the interaction is started.
			ParentVM?.SaveAnswersForCurrentScreen(false);

			// Only the first interaction is run. An external scanner passes -1 so it acts at once,
			// while a camera scan waits ON_SCAN_INTERACTION_DELAY_MS.
			if (Model?.Interactions != null && Model?.Interactions[0] != null)
			{
				//When external scanning take action quickly
				ParentVM.HandleInteraction(Model.Interactions[0], Model.FormIndex, null, ScannerType == ScannerType.ExternalScanner ? -1 : ON_SCAN_INTERACTION_DELAY_MS);
			}
		}

		#endregion

		#region Overridden Methods

		/// <summary>
		/// The text is cleared before base.ClearAnswer runs. For external scanners, two
		/// notification names with no matching property declared here are raised for the view to
		/// act on.
		/// </summary>
		public override void ClearAnswer()
		{
			Answer_Text = null;

			base.ClearAnswer();
			ButtonsChanged();

			if (ScannerType == ScannerType.ExternalScanner)
			{
				RaisePropertyChanged("ClearExternalScanInput");
				RaisePropertyChanged("FocusExternalScanInput");
			}
		}

		/// <summary>
		/// A Datatype change reloads the text from the model and returns without calling the base
		/// refresh. The backing field is written directly, so TextChanged fires even when the text
		/// is unchanged.
		/// </summary>
		public override void RefreshWidget(NRosa.Core.Model.FormElementStateChange changeFlag)
		{
			//Update the data on a data change
			if (changeFlag == FormElementStateChange.Datatype)
			{
				//Do not reload if it was an internal change
				if (IgnoreDataChange) return;

				_AnswerText = Model.AnswerText;
				TextChanged();
				ButtonsChanged();
				return;
			}

			base.RefreshWidget(changeFlag);
			//Handle relevant or enabled property changes
			if (changeFlag == FormElementStateChange.Enabled)
			{
				ButtonsChanged();
				RaisePropertyChanged("ExternalScanText_Enabled");
			}
		}

		/// <summary>
		/// Empty text counts as no answer and gives null.
		/// </summary>
		public override IAnswerData GetAnswer()
		{
			return !string.IsNullOrEmpty(Answer_Text) ? new StringData(Answer_Text) : null;
		}

		/// <summary>
		/// IgnoreDataChange is set only around SaveAnswer. A Datatype refresh raised by that save
		/// then returns early in RefreshWidget instead of reloading the text it just wrote.
		/// </summary>
		public override void SetBinaryData(string result)
		{
			Answer_Text = result;
			IsWaitingForData = false;
			IgnoreDataChange = true;

			ParentVM?.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true, false);

			IgnoreDataChange = false;
			ButtonsChanged();
		}

		#endregion

		#region Change Events

		/// <summary>
		/// Raises every view property derived from Answer_Text; overrides must call the base.
		/// </summary>
		protected virtual void TextChanged()
		{
			RaisePropertyChanged("Answer_Text");
			RaisePropertyChanged("Answer_Visible");
			RaisePropertyChanged("ExternalScanText_Visible");
		}

		protected virtual void ButtonsChanged()
		{
			RaisePropertyChanged("Clear_Visible");
		}

		#endregion
	}
}
