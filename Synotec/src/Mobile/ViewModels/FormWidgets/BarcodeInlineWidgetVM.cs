/*
 * Variant that scans through an inline camera preview rather than a separate view. The preview is
 * shown only while the widget is visible, editable and has no answer. Each override re-raises
 * PreviewDisplay_Visible after any change that could alter those inputs. On Dispose, a
 * "KillNativeScanner" notification is raised for the view.
 */
using NRosa.Form.Api;
using NRosa.Core.Model;
using NRosa.Core.Services;
using NRosa.Core.Model.Data;
using Synotec.Common.ServiceModel.Screens;

using ZXing;
using ZXing.Mobile;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
	using Abstraction;

	public class BarcodeInlineWidgetVM : BarcodeBaseWidgetVM
	{
		public BarcodeInlineWidgetVM(FormEntryPrompt model, FormVM parent)
			: base(model, parent)
		{
		}

		#region Properties

		public bool PreviewDisplay_Visible => IsVisible && !IsReadOnly && !Answer_Visible;

		#endregion

		#region Overridden Methods

		public override void HandleBarCodeResult(string scannedCode)
		{
			base.HandleBarCodeResult(scannedCode);
			RaisePropertyChanged("PreviewDisplay_Visible");
		}

		public override void ClearAnswer()
		{
			base.ClearAnswer();
			RaisePropertyChanged("PreviewDisplay_Visible");
		}

		public override void RefreshWidget(NRosa.Core.Model.FormElementStateChange changeFlag)
		{
			base.RefreshWidget(changeFlag);
			// Enabled, Relevant and Datatype changes can each alter visibility, read-only state or
			// the answer.
			if (changeFlag == FormElementStateChange.Enabled || changeFlag == FormElementStateChange.Relevant || changeFlag == FormElementStateChange.Datatype)
			{
				RaisePropertyChanged("PreviewDisplay_Visible");
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			// Raised after base disposal, for the view to stop the native scanner.
			RaisePropertyChanged("KillNativeScanner");
		}

		#endregion
	}
}
