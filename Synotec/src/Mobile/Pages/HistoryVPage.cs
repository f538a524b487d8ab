/*
 * Builds a history screen: a centered column with a growing white list and an empty-list
 * indicator. The constructor registers the tree with the base page, and the accessors later look
 * elements up by the same nameof keys.
 */
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Pages
{
    public class HistoryVPage : VPage
    {
        public HistoryVPage()
        {
            Add(NewRoot);
        }
        /// <summary>
        /// Each read builds a new tree, and the constructor is its only reader.
        /// </summary>
        VLayout NewRoot => new VLayout {
            Flex = {
                Direction = FlexDirection.Column,
                AlignItems = FlexAlign.Center,
                Margin = VirtualUI.S.ScreenMargin,
                Grow = 1,
            },
            Children = {
                new VListView {
                    Name = nameof(EntryList),
                    BgColor = "#FFFFFF",
                    Flex = {
                        Grow = 1,
                    },
                },
                new VListViewEmptyIndicator {
                    Name = nameof(EmptyList),
                    BgColor = "#FFFFFF",
                }
            },
        };
        public VButton ClearAllBtn => Find<VButton>(nameof(ClearAllBtn));
        public VListView EntryList => Find<VListView>(nameof(EntryList));
        public VListViewEmptyIndicator EmptyList => Find<VListViewEmptyIndicator>(nameof(EmptyList));
    }
}
