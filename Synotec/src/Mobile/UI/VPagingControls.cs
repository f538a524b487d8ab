/*
 * Builds a centred row of paging controls. A label sits between two icon buttons on each side, and
 * each button's icon is taken from a SystemIcon member. The accessors find each child again by its
 * name.
 */
using System.Collections.Generic;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Row of first / previous buttons, a page label and next / last buttons.
    /// </summary>
    public class VPagingControls : VLayout
    {
        public VPagingControls(string name) : base(name)
        {
            Flex = new FlexSettings
            {
                Direction = FlexDirection.Row,
                Justify = FlexAlign.Center,
                AlignItems = FlexAlign.Center,
                Margin = FlexExtensions.TopBottom(5),
            };
            // Children are added in display order: first, previous, the label with a side margin,
            // then next and last.
            AddRange(new List<VVisualElement>
            {
                PagingButton(nameof(PageFirst), SystemIcon.PageFirst),
                PagingButton(nameof(PagePrevious), SystemIcon.PagePrevious),
                new VLabel
                {
                    Name = nameof(PageLabel),
                    TextAlign = Align.Middle,
                    Flex = { Margin = FlexExtensions.LeftRight(10) },
                },
                PagingButton(nameof(PageNext), SystemIcon.PageNext),
                PagingButton(nameof(PageLast), SystemIcon.PageLast),
            });
        }

        /// <summary>
        /// Shared factory so the four buttons get the same tint, background string and side margin.
        /// The icon name is the enum member's text, e.g. SystemIcon.PageNext gives "PageNext".
        /// </summary>
        static VButton PagingButton(string name, SystemIcon icon) => new VButton(name)
        {
            Icon = icon.ToString(),
            IconTint = VirtualUI.S.Color_TextDark,
            BgColor = "#00FFFFFF",
            Flex = { Margin = FlexExtensions.LeftRight(2) },
        };

        /// <summary>
        /// Each accessor searches by the name passed to PagingButton or set on the label, so
        /// renaming a child breaks its lookup.
        /// </summary>
        public VButton PageFirst => Find<VButton>(nameof(PageFirst));
        public VButton PagePrevious => Find<VButton>(nameof(PagePrevious));
        public VLabel PageLabel => Find<VLabel>(nameof(PageLabel));
        public VButton PageNext => Find<VButton>(nameof(PageNext));
        public VButton PageLast => Find<VButton>(nameof(PageLast));
    }
}
