/*
 * Builds the sketch field: one red button with white text, then an info label and an image, on top
 * of the binary-field base. CreateLayout puts the button either in the header's action row after
 * the clear button or at the top of the body. The label and the image go into the body either way,
 * and all three controls are found by name.
 */
using Synotec.Service.Dto;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class SketchVWidget : BinaryVWidget
    {
        public VButton CaptureBtn => Find<VButton>(nameof(CaptureBtn));
        public VImage Image => Find<VImage>(nameof(Image));
        public VLabel InfoText => Find<VLabel>(nameof(InfoText));

        /// <summary>
        /// Call once per widget, because another call would add a second button, label and image
        /// with the same names.
        /// </summary>
        public void CreateLayout(bool isHorizontal)
        {
            if (isHorizontal)
            {
                // Horizontal form: the button follows the clear button in the action row and uses
                // the short caption.
                ActionLayout.Add(new VButton
                {
                    Name = nameof(CaptureBtn),
                    Text = VirtualUI.T.New,
                    Flex =
                    {
                        Margin = FlexExtensions.AllButRight(5)
                    },
                    FontColor = "#FFFFFF",
                    BgColor = VirtualUI.S.Color_RedBtnBg
                });
            }
            else
            {
                Add(new VButton
                {
                    Name = nameof(CaptureBtn),
                    Text = VirtualUI.T.CaptureNew,
                    Flex =
                    {
                        Margin = FlexExtensions.All(5)
                    },
                    FontColor = "#FFFFFF",
                    BgColor = VirtualUI.S.Color_RedBtnBg
                });
            }

            // These are added after the button in both branches. The info label is small and
            // italic and is spaced with padding rather than margin. The image is centred, fits to
            // the screen, overrides its tap throttle with 1000, and has Width 0 with MaxHeight 800
            // and MaxWidth .8.
            Add(new VLabel
            {
                Name = nameof(InfoText),
                Flex =
                {
                    Padding = FlexExtensions.All(5)
                },
                FontSize = VirtualUI.S.FontSize_S,
                FontStyle = FontStyle.Italic,
                FontColor = VirtualUI.S.Color_TextMediumDark,
                TextAlign = Align.Middle
            }, new VImage
            {
                Name = nameof(Image),
                TappedThrottleTimeoutMsOverride = 1000,
                AutoFitToScreen = true,
                Flex =
                {
                    Width = 0,
                    Margin = FlexExtensions.All(5),
                    MaxHeight = 800,
                    MaxWidth = .8f,
                    AlignSelf = FlexAlign.Center,
                }
            });
        }
    }
}
