/*
 * Builds a black screen for cropping an image. A draw view grows to fill the space above a row of
 * Cancel, Reset and Confirm buttons. The constructor adds the tree once. The public properties
 * find each control again by the Name it was given, so callers attach behaviour through those
 * properties rather than by holding references.
 */
using Synotec.Mobile.UI;
using static Synotec.Mobile.UI.VirtualUI;

namespace Synotec.Mobile.Pages
{
    public class ImageCropVPage : VPage
    {
		public ImageCropVPage()
		{
            Add(NewRoot);
		}

        /// <summary>
        /// Expression-bodied, so every read builds a new tree; only the constructor reads it, and a
        /// second read would add a duplicate set of controls.
        /// </summary>
        VLayout NewRoot => new VLayout
        {
            Flex = { Direction = FlexDirection.Column, AlignItems = FlexAlign.Center, Padding = 10.All(), Grow = 1f, Justify = FlexAlign.Center, PreemptLayout = FlexPreempt.ChildrenRecurse }, BgColor = "#000000", Children = {
                new VDrawView
                {
                    // The Name comes from nameof of the matching property below, so the Find
                    // lookup and this tree stay matched if the property is renamed.
                    Name = nameof(DrawView),
                    Flex = { Grow = 1f },
                    BgColor = "#000000"
                },
                new VLayout
                {
                    // Tools
                    Flex = { Justify = FlexAlign.SpaceBetween }, Children = {
                        new VButton {
                            Name = nameof(CancelBtn),
                            Text = T.Cancel,
                            BgColor = "#000000",
                        },
                        new VButton
                        {
                            Name = nameof(ResetBtn),
                            Text = T.Reset,
                            BgColor = "#000000",
                        },
                        new VButton
                        {
                            Name = nameof(ConfirmBtn),
                            Text = T.Confirm,
                            BgColor = "#000000",
                        }
                    }
                }
            }
        };

        public VDrawView DrawView => this.Find<VDrawView>(nameof(DrawView));
        public VButton CancelBtn => this.Find<VButton>(nameof(CancelBtn));
        public VButton ResetBtn => this.Find<VButton>(nameof(ResetBtn));
        public VButton ConfirmBtn => this.Find<VButton>(nameof(ConfirmBtn));
    }
}
