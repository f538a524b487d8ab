/*
 * Lays out a gallery media field in its constructor rather than in a CreateLayout method, so the
 * controls always go in the body whatever the orientation. In order they are the capture and
 * choose buttons, a small italic info label, the image and a hyperlink-coloured geo label. The
 * clear button and the action row come from the base.
 */
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class GalleryMediaVWidget : BinaryVWidget
    {
        /// <summary>
        /// All five accessors resolve as soon as the constructor has finished, because every
        /// control they look up is created there.
        /// </summary>
        public VButton CaptureBtn => Find<VButton>(nameof(CaptureBtn));
        public VButton ChooseBtn => Find<VButton>(nameof(ChooseBtn));
        public VImage Image => Find<VImage>(nameof(Image));
        public VLabel InfoText => Find<VLabel>(nameof(InfoText));
        public VLabel GeoText => Find<VLabel>(nameof(GeoText));
        public GalleryMediaVWidget()
        {
            // The two buttons get no caption here, only a name and a colour. The image is centred,
            // bounded by MaxHeight 800 and MaxWidth 0.8 with Width 800, fits itself to the screen,
            // and overrides its tap throttle timeout with 1000.
            Add(new VButton
            {
                Name = nameof(CaptureBtn),
                Flex =
                {
                    Margin = FlexExtensions.All(5)
                },
                BgColor = VirtualUI.S.Color_RedBtnBg
            }, new VButton
            {
                Name = nameof(ChooseBtn),
                Flex =
                {
                    Margin = FlexExtensions.All(5)
                },
                BgColor = VirtualUI.S.Color_DefaultBtnBg
            }, new VLabel
            {
                Name = nameof(InfoText),
                Flex =
                {
                    Margin = FlexExtensions.All(5)
                },
                FontSize = VirtualUI.S.FontSize_S,
                FontStyle = FontStyle.Italic,
                FontColor = VirtualUI.S.Color_TextMediumDark,
                TextAlign = Align.Middle
            }, new VImage
            {
                Name = nameof(Image),
                Flex =
                {
                    Margin = FlexExtensions.All(5),
                    MaxHeight = 800,
                    MaxWidth = 0.8f,
                    Width = 800,
                    AlignSelf = FlexAlign.Center,
                },
                TappedThrottleTimeoutMsOverride = 1000,
                AutoFitToScreen = true
            }, new VLabel
            {
                Name = nameof(GeoText),
                Flex =
                {
                    Margin = FlexExtensions.All(5)
                },
                FontColor = VirtualUI.S.Color_Hyperlink,
                TextAlign = Align.Middle
            });
        }
    }
}
