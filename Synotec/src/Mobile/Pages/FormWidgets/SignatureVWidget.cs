/*
 * Builds the signature field as a grey frame in the body, sized from the current screen. Inside
 * it, a white drawing canvas fills the frame within a 2-unit padding, so the grey shows as a
 * border.
 */
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Pages.FormWidgets
{
    using System;
    using Synotec.Service.Dto;
    using Synotec.Mobile.Services;

    public class SignatureVWidget : BinaryVWidget
    {
        public VDrawCanvas SignatureCanvas => Find<VDrawCanvas>(nameof(SignatureCanvas));

        public SignatureVWidget()
        {
            Add(new VLayout
            {
                Flex =
                {
                    HeightFn = () =>
                    {
                        // The scale is 1 minus 0.2 on tablets, 0.3 on landscape phones and 0.11
                        // otherwise. The height is the truncated width divided by 2.3. For
                        // example, a 400-wide portrait phone gives a width of 356 and a height of
                        // 154.
                        var scale = 1 - (AppConfig.DeviceInfo.IsTablet ? 0.2d : AppConfig.DeviceInfo.IsLandscape ? 0.3d : 0.11d);
                        return (int)((int)(AppConfig.DeviceInfo.ScreenWidth * scale) / 2.3);
                    },
                    WidthFn = () =>
                    {
                        var scale = 1 - (AppConfig.DeviceInfo.IsTablet ? 0.2d : AppConfig.DeviceInfo.IsLandscape ? 0.3d : 0.11d);
                        return (int) (AppConfig.DeviceInfo.ScreenWidth * scale);
                    },
                    MaxWidthFn = () =>
                    {
                        // These caps are also functions, so they read device info each time they
                        // are called. In the example above, 0.9 × 400 = 360 leaves 356 alone. A
                        // 1000-wide tablet's width of 800 is held to 610, and its height of 347 to
                        // 270 if the screen is at least 270 tall.
                        return Math.Min(610f, AppConfig.DeviceInfo.ScreenWidth * 0.9f);
                    },
                    MaxHeightFn = () =>
                    {
                        return Math.Min(270f, AppConfig.DeviceInfo.ScreenHeight * 1f);
                    },
                    Margin = FlexExtensions.All(5),
                    Padding = FlexExtensions.All(2),
                    AlignSelf = FlexAlign.Center
                },
                BgColor = "#D3D3D3",
                Children =
                {
                    new VDrawCanvas
                    {
                        Name = nameof(SignatureCanvas),
                        Flex =
                        {
                            Width = 1,
                            Height = 1,
                        },
                        BgColor = "#FFFFFF"
                    }
                }
            });
        }
    }
}
