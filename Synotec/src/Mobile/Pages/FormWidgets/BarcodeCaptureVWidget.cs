/*
 * Adds a single red scan button to a barcode field. CreateLayout places it either in the header's
 * action row after the clear button, or in the body after the result label and the scanner text
 * box.
 */
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class BarcodeCaptureVWidget : BarcodeBaseVWidget
    {
        public VButton ScanBtn => Find<VButton>(nameof(ScanBtn));

        /// <summary>
        /// Call once, because ScanBtn has no button to find before this runs and a second call adds
        /// another button with the same name.
        /// </summary>
        public void CreateLayout(bool isHorizontal)
        {
            if (isHorizontal)
            {
                ActionLayout.Add(new VButton
                {
                    Name = nameof(ScanBtn),
                    BgColor = VirtualUI.S.Color_RedBtnBg,
                    Flex =
                    {
                        Margin = FlexExtensions.AllButRight(5)
                    }
                });
            }
            else
            {
                Add(new VButton
                {
                    Name = nameof(ScanBtn),
                    BgColor = VirtualUI.S.Color_RedBtnBg,
                    Flex =
                    {
                        Margin = FlexExtensions.All(5)
                    }
                });
            }
        }
    }
}
