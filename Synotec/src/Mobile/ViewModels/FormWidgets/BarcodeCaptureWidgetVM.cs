/*
 * Adds a button that opens a full-screen camera scan for a barcode question. GetBarcode_Execute
 * marks the widget as waiting and navigates to the capture view, passing HandleBarCodeResult as
 * the callback along with this widget's BarcodeConfig. The button label switches between scan and
 * replace depending on whether an answer exists. The button is hidden for read-only questions and
 * external scanners.
 */
using System;

using NRosa.Form.Api;
using NRosa.Core.Services;
using NRosa.Core.Model.Data;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
	using Abstraction;

	public class BarcodeCaptureWidgetVM : BarcodeBaseWidgetVM
	{
		#region Constructor

		public BarcodeCaptureWidgetVM(FormEntryPrompt model, FormVM parent)
			: base(model, parent)
		{
			GetBarcode_Command = new UI.DelegateCommand(GetBarcode_Execute);
		}

		#endregion

		#region Properties

		public string GetBarcode_Text
		{
			// Shows the replace label once any text has been captured.
			get { return string.IsNullOrEmpty(Answer_Text) ? AppStrings.Current.ScanBarcode : AppStrings.Current.ReplaceBarcode; }
		}

		public bool GetBarcode_Enabled
		{
			get { return !Model.IsReadOnly; }
		}

		public bool GetBarcode_Visible
		{
			get { return !Model.IsReadOnly && ScannerType != ScannerType.ExternalScanner; }
		}

		public UI.DelegateCommand GetBarcode_Command { get; set; }

		#endregion

		#region Commands

		public void GetBarcode_Execute(object parameter)
		{
			IsWaitingForData = true;

		    // The capture view receives the result callback and the config in that order. A failed
		    // navigation shows an alert and clears the waiting flag; otherwise the flag stays set
		    // until a result arrives.
		    AppConfig.Navigation.Navigate(AppView.BarcodeCapture, new object[] { new Action<string>(HandleBarCodeResult), this.BarcodeConfig }, success =>
			{
				if (!success)
				{
					SetAlert(AppStrings.Current.BarcodeScannerError, true);
					IsWaitingForData = false;
				}
			});
		}
		#endregion

		#region Overridden Methods

		public override void RefreshWidget(NRosa.Core.Model.FormElementStateChange changeFlag)
		{
			base.RefreshWidget(changeFlag);
		}

		#endregion

		#region Change Events

		/// <summary>
		/// The label depends on Answer_Text, so it is refreshed with the other text-derived
		/// properties.
		/// </summary>
		protected override void TextChanged()
		{
			base.TextChanged();
			RaisePropertyChanged("GetBarcode_Text");
		}

		/// <summary>
		/// Button visibility depends on read-only state, so it is re-raised whenever the buttons
		/// change.
		/// </summary>
		protected override void ButtonsChanged()
		{
			base.ButtonsChanged();
			RaisePropertyChanged("GetBarcode_Visible");
		}

		#endregion
	}
}
