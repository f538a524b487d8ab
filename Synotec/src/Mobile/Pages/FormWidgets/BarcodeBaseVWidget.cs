/*
 * Adds a centred result label and a text box for an external scanner to the body of each barcode
 * widget deriving from this class, below the header that the binary-field base sets up.
 */
using System.Collections.Generic;
using Synotec.Service.Dto;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class BarcodeBaseVWidget : BinaryVWidget
    {
        public VLabel Result => Find<VLabel>(nameof(Result));
        public VTextBox ExternalScannerTextBox => Find<VTextBox>(nameof(ExternalScannerTextBox));

        /// <summary>
        /// This runs before any derived constructor, so these two controls sit above anything a
        /// subclass adds to the body, such as the inline scanner or a vertically placed scan
        /// button.
        /// </summary>
        public BarcodeBaseVWidget()
        {
            AddRange(new List<VVisualElement>
            {
                new VLabel
                {
                    Name = nameof(Result),
                    Flex =
                    {
                        Margin = FlexExtensions.All(5)
                    },
                    TextAlign = Align.Middle
                },
                new VTextBox
                {
                    Name = nameof(ExternalScannerTextBox),
                    Flex =
                    {
                        Margin = FlexExtensions.All(5)
                    },
                    TextAlign = Align.Middle
                }
            });
        }
    }
}
