/*
 * Builds the sketching screen as a white column. It holds a title label, a drawing canvas, a
 * scrollable strip for annotation images and a row of four tool buttons spread across the width.
 * No button gets text, an icon or a handler here, so callers set them through the public
 * properties. Each property looks its control up by the Name given in the tree.
 */
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Pages
{
    public class SketchVPage : VPage
    {
		public SketchVPage()
		{
            Add(NewRoot);
		}

        VLayout NewRoot => new VLayout
        {
            Flex = { Direction = FlexDirection.Column, AlignItems = FlexAlign.Center, Padding = 10.All(), Grow = 1f, Justify = FlexAlign.Center, PreemptLayout = FlexPreempt.ChildrenRecurse }, BgColor = "#FFFFFF", Children = {
                new VLayout
                {
                    // Info
                    Flex = { Justify = FlexAlign.SpaceBetween }, Children = {
                        new VLabel
                        {
                            Name = nameof(SketchTitle),
                        }
                    }
                },
                new VDrawCanvas
                {
                    Name = nameof(DrawArea),
                    Flex = { Grow = 1f },
                },
                new VScrollLayout
                {
                    Flex = { Margin = 10.Bottom() }, Children = {
                        new VLayout
                        {
                            // Left empty here and exposed through AnnoImages so children can be
                            // added later; the scroll parent lets a row wider than the screen be
                            // scrolled.
                            Name = nameof(AnnoImages),
                        }
                    }
                },
                new VLayout
                {
                    // Tools
                    Flex = { Justify = FlexAlign.SpaceBetween }, Children = {
                        new VButton
                        {
                            // The four tool buttons are created bare, so whoever uses the page
                            // must give them their content and tap handlers before they do
                            // anything.
                            Name = nameof(ColorBtn),
                        },
                        new VButton
                        {
                            Name = nameof(AnnoBtn),
                        },
                        new VButton
                        {
                            Name = nameof(ScaleModeBtn),
                        },
                        new VButton
                        {
                            Name = nameof(ClearBtn),
                        }
                    }
                }
            }
        };

        public VLabel SketchTitle => this.Find<VLabel>(nameof(SketchTitle));
        public VDrawCanvas DrawArea => this.Find<VDrawCanvas>(nameof(DrawArea));
        public VButton ClearBtn => this.Find<VButton>(nameof(ClearBtn));
        public VButton ColorBtn => this.Find<VButton>(nameof(ColorBtn));
        public VButton AnnoBtn => this.Find<VButton>(nameof(AnnoBtn));
        public VButton ScaleModeBtn => this.Find<VButton>(nameof(ScaleModeBtn));
        public VLayout AnnoImages => this.Find<VLayout>(nameof(AnnoImages));
    }
}
