/*
 * Shows a single image centred on a white page that fills its parent. The image is sized to 95% of
 * the width with its height capped at 95%, and callers reach it through the Image property, which
 * finds it by name.
 */
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Pages
{
    public class ImageDisplayVPage : VPage
    {
		public ImageDisplayVPage()
		{
            Add(NewRoot);
		}

        VLayout NewRoot => new VLayout
        {
            BgColor = "#FFFFFF",
            Flex = {
                Width = 1f,
                Height = 1f,
                Justify = FlexAlign.Center,
                AlignItems = FlexAlign.Center
            }, Children =
            {
                new VImage
                {
                    Name = nameof(Image),
                    Flex = {
                        MaxHeight = 0.95f,    // 95% of screen
                        Width = 0.95f,    // 95% of screen
                        Margin = 5.All()
                    }
                }
            }
        };

        public VImage Image => this.Find<VImage>(nameof(Image));
    }
}
