/*
 * Builds a column, centred both ways, holding a 64-size icon with a bottom margin above a centred
 * label in a medium-dark colour. Grow 1 lets the column fill the space left in its parent.
 */
using System.Collections.Generic;

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Placeholder a list page shows while its list is empty: an icon above a centred message.
    /// </summary>
    public class VListViewEmptyIndicator : VLayout
    {
        public VListViewEmptyIndicator()
        {
            Flex = new FlexSettings
            {
                Direction = FlexDirection.Column,
                AlignItems = FlexAlign.Center,
                Justify = FlexAlign.Center,
                Grow = 1,
                Padding = 20.All(),
            };
            AddRange(new List<VVisualElement>
            {
                new VImage { Name = nameof(Icon), Size = 64, Flex = { Margin = FlexExtensions.Bottom(10) } },
                new VLabel
                {
                    Name = nameof(Title),
                    TextAlign = Align.Middle,
                    FontColor = VirtualUI.S.Color_TextMediumDark,
                },
            });
        }

        /// <summary>
        /// Both accessors look up the child by the name given in the constructor, so the names must
        /// stay in step.
        /// </summary>
        public VImage Icon => Find<VImage>(nameof(Icon));
        public VLabel Title => Find<VLabel>(nameof(Title));
    }
}
