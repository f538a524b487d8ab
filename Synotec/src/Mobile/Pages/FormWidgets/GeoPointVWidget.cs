/*
 * Lays out a location question on top of BinaryVWidget, whose ActionLayout receives the buttons in
 * horizontal mode. CreateLayout places the GPS and map buttons in one of two positions, then
 * always appends a location label and a find-address button. The buttons carry the same names in
 * both modes, so the properties find them whichever placement was used.
 */
using Synotec.Common.Utils;
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using System.Linq;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class GeoPointVWidget : BinaryVWidget
    {
        public VButton GPSBtn => Find<VButton>("GPSBtn");
        public VButton MapBtn => Find<VButton>("MapBtn");
        public VLabel LocationDisplay => Find<VLabel>("LocationDisplay");
        public VButton AddressBtn => Find<VButton>("AddressBtn");

        public void CreateLayout(bool isHorizontal)
        {
            if (isHorizontal)
            {
                // Horizontal mode puts short-labelled buttons into the inherited ActionLayout,
                // each with no right margin.
                this.ActionLayout.Add(
                    new VButton
                    {
                        Name = nameof(GPSBtn),
                        Text = VirtualUI.T.GPS,
                        Flex = { Margin = FlexExtensions.AllButRight(5) },
                        BgColor = VirtualUI.S.Color_DefaultBtnBg
                    },
                    new VButton
                    {
                        Name = nameof(MapBtn),
                        Text = VirtualUI.T.Map,
                        Flex = { Margin = FlexExtensions.AllButRight(5) },
                        BgColor = VirtualUI.S.Color_DefaultBtnBg
                    });
            }
            else
            {
                // Vertical mode adds the buttons directly to the widget, with longer labels and
                // margins on every side.
                this.Add(
                    new VButton
                    {
                        Name = nameof(GPSBtn),
                        Text = VirtualUI.T.GetGPSLocation,
                        Flex = { Margin = FlexExtensions.All(5) },
                        BgColor = VirtualUI.S.Color_DefaultBtnBg
                    },
                    new VButton
                    {
                        Name = nameof(MapBtn),
                        Text = VirtualUI.T.GetMapLocation,
                        Flex = { Margin = FlexExtensions.All(5) },
                        BgColor = VirtualUI.S.Color_DefaultBtnBg
                    });
            }
            // These are added after the buttons in both modes, so in vertical mode the label and
            // the address button follow the GPS and map buttons. The label uses the hyperlink
            // colour.
            this.Add(
                new VLabel
                {
                    Name = nameof(LocationDisplay),
                    FontColor = VirtualUI.S.Color_Hyperlink,
                    TextAlign = Align.Middle,
                    Flex = { Margin = FlexExtensions.All(5) }
                },
                new VButton
                {
                    Name = nameof(AddressBtn),
                    Text = VirtualUI.T.FindAddress,
                    BgColor = VirtualUI.S.Color_DefaultBtnBg,
                    Flex = { Margin = FlexExtensions.All(5) }
                });
        }

        public GeoPointVWidget() : base()
        {
        }
    }
}
