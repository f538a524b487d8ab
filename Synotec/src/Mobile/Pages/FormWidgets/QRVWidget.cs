/*
 * Shows a QR code image within a question. QRImage has nothing to find until CreateLayout adds the
 * visible image, which is centred with a width of 300, capped at 300 high and MaxWidth 0.8.
 */
using Synotec.Common.CodeSigning;
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;
using System.Linq;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class QRVWidget : BinaryVWidget
    {
        public VImage QRImage => Find<VImage>("QRImage");

        public void CreateLayout()
        {
            this.Add(new VImage
            {
                Name = nameof(QRImage),
                Visible = true,
                Size = 96,
                Flex = { Margin = FlexExtensions.All(5), MaxHeight = 300, MaxWidth = 0.8f, Width = 300, AlignSelf = FlexAlign.Center }
            });
        }

        public QRVWidget() : base()
        {
        }
    }
}
