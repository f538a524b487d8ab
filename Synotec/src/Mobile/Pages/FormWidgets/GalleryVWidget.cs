/*
 * Builds the fixed layout of a gallery question in its constructor: capture and choose buttons in
 * the header, then a search box, a column of rows and paging controls below. It has no
 * CreateLayout step, so all its named parts exist as soon as it is constructed.
 */
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using Synotec.Mobile.Pages.Forms;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class GalleryVWidget : FormVWidget
    {
        public VTextBox SearchBox => Find<VTextBox>("SearchBox");
        public VButton CaptureBtn => Find<VButton>("CaptureBtn");
        public VButton ChooseBtn => Find<VButton>("ChooseBtn");
        public VLayout Rows => Find<VLayout>("Rows");
        public VPagingControls PagingControls => Find<VPagingControls>("PagingControls");

        public GalleryVWidget() : base()
        {
            // Narrows the question block to 60% of the header so the button group fits beside it.
            // This relies on the base constructor having already created QuestionLayout.
            this.QuestionLayout.Flex.Width = 0.6f;
            // The button group does not shrink (Shrink 0) and takes the header's full height. It
            // right-justifies and centres its buttons.
            this.HeaderLayout.Add(
                new VLayout()
                {
                    Flex =
                    {
                        Height = 1f,
                        Margin = FlexExtensions.Right(5),
                        Shrink = 0f,
                        Justify = FlexAlign.End,
                        AlignItems = FlexAlign.Center
                    },
                    Children =
                    {
                        new VButton("CaptureBtn")
                        {
                            Text = VirtualUI.T.Capture,
                            BgColor = VirtualUI.S.Color_RedBtnBg,
                            Flex = { Margin = FlexExtensions.AllButRight(5) }
                        },
                        new VButton("ChooseBtn")
                        {
                            Text = VirtualUI.T.Choose,
                            BgColor = VirtualUI.S.Color_DefaultBtnBg,
                            Flex = { Margin = FlexExtensions.AllButRight(5) }
                        }
                    }
                });
            // These are added after the header, in this order: the search box with side margins,
            // the row column, and the paging controls at the bottom.
            this.Add(
                new VTextBox("SearchBox")
                {
                    Flex = { Margin = FlexExtensions.LeftRight(10) }
                },
                new VLayout("Rows")
                {
                    Flex = { Direction = FlexDirection.Column }
                },
                new VPagingControls("PagingControls"));
        }
    }
}
