/*
 * Builds a page whose only content is a barcode scanner filling a centered root layout, created
 * once in the constructor.
 */
using Synotec.Mobile.UI;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile;
using Synotec.Mobile.Binders;
using Synotec.Mobile.Web;
using ServiceStack;

namespace Synotec.Mobile.Pages
{
	public class BarcodeCaptureVPage : VPage
	{
		public BarcodeCaptureVPage()
		{
			this.Add(NewRoot);
		}

		VLayout NewRoot => new VLayout
		{
			Flex =
			{
				Width = 1, Height = 1,
				Justify = FlexAlign.Center,
				AlignItems = FlexAlign.Center,
			},
			Children = {
				new VBarcodeScanner
				{
					Name = nameof(Scanner),
					Flex = { Width = 1, Height = 1 },
				},
           }
		};

		#region Generated code

		/// <summary>
		/// Passes Find the same nameof string that the tree set as the scanner's Name, so the two
		/// must stay equal.
		/// </summary>
		public VBarcodeScanner Scanner => Find<VBarcodeScanner>(nameof(Scanner));

		#endregion
	}
}
