/*
 * Lays out an image question on top of BinaryVWidget: capture and choose buttons, an info label,
 * the image itself and a label named GeoText. CreateLayout places the buttons either in the
 * inherited ActionLayout or below the header. It then always appends the info label, the image and
 * the GeoText label, in that order.
 */
using Synotec.Common;
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using System;
using System.Linq;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class ImageVWidget : BinaryVWidget
    {
        public VButton CaptureBtn => Find<VButton>("CaptureBtn");
        public VButton ChooseBtn => Find<VButton>("ChooseBtn");
        public VImage Image => Find<VImage>("Image");
        public VLabel InfoText => Find<VLabel>("InfoText");
        public VLabel GeoText => Find<VLabel>("GeoText");

        public void CreateLayout(bool isHorizontal)
        {
            if (isHorizontal)
            {
                // Horizontal mode wraps the two buttons in their own layout inside ActionLayout
                // and uses short labels. In both modes the capture button gets the red background.
                this.ActionLayout.Add(
                    new VLayout
                    {
                        Children =
                        {
                            new VButton
                            {
                                Name = nameof(CaptureBtn),
                                Text = VirtualUI.T.Capture,
                                BgColor = VirtualUI.S.Color_RedBtnBg,
                                Flex = { Margin = FlexExtensions.AllButRight(5) }
                            },
                            new VButton
                            {
                                Name = nameof(ChooseBtn),
                                Text = VirtualUI.T.Choose,
                                BgColor = VirtualUI.S.Color_DefaultBtnBg,
                                Flex = { Margin = FlexExtensions.AllButRight(5) }
                            }
                        }
                    });
            }
            else
            {
                // Vertical mode adds the buttons straight to the widget, with longer labels and
                // margins on every side.
                this.Add(
                    new VButton
                    {
                        Name = nameof(CaptureBtn),
                        Text = VirtualUI.T.CaptureImage,
                        BgColor = VirtualUI.S.Color_RedBtnBg,
                        Flex = { Margin = FlexExtensions.All(5) }
                    },
                    new VButton
                    {
                        Name = nameof(ChooseBtn),
                        Text = VirtualUI.T.ChooseImage,
                        BgColor = VirtualUI.S.Color_DefaultBtnBg,
                        Flex = { Margin = FlexExtensions.All(5) }
                    });
            }
            // The image is given a width of 800, capped at a maximum height of 800 and MaxWidth
            // 0.8, and is centred. Its height is recomputed on each layout: on Windows or in
            // portrait it is NaN, and on other systems in landscape it is 60% of the screen height
            // cast to int. For example, a screen height of 1080 gives 648.
            this.Add(
                new VLabel
                {
                    Name = nameof(InfoText),
                    TextAlign = Align.Middle,
                    Flex = { Margin = FlexExtensions.All(5) }
                },
                new VImage
                {
                    Name = nameof(Image),
                    Flex =
                    {
                        Margin = FlexExtensions.All(5),
                        MaxHeight = 800,
                        MaxWidth = 0.8f,
                        AlignSelf = FlexAlign.Center,
                        Width = 800,
                        HeightFn = () => AppConfig.DeviceInfo.OS == DeviceOS.Windows || !AppConfig.DeviceInfo.IsLandscape ? Single.NaN : (int)(AppConfig.DeviceInfo.ScreenHeight * 0.6)
                    }
                },
                new VLabel
                {
                    Name = nameof(GeoText),
                    TextAlign = Align.Middle,
                    Flex = { Margin = FlexExtensions.All(5) }
                });
        }

        public ImageVWidget() : base()
        {
        }
    }
}
