/*
 * Places a barcode scanner view in the field's body with a 5-unit margin. The base constructor
 * runs first, so the scanner appears below the result label and the external-scanner text box.
 */
using Synotec.Service.Dto;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class BarcodeInlineVWidget : BarcodeBaseVWidget
    {
        public VBarcodeScanner Scanner => Find<VBarcodeScanner>(nameof(Scanner));

        public BarcodeInlineVWidget()
        {
            Add(new VBarcodeScanner
            {
                Name = nameof(Scanner),
                Flex =
                {
                    Margin = FlexExtensions.All(5)
                }
            });
        }
    }
}
