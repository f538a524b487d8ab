/*
 * Lays out a column inside the shared screen margin, holding a growing list of entries with an
 * empty-list indicator below it. Both controls are found again by name through EntryList and
 * EmptyList, for callers to populate and drive.
 */
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Pages
{
    public class SavedEntriesVPage : VPage
    {
        public SavedEntriesVPage()
        {
            Add(NewRoot);
        }

        VLayout NewRoot => new VLayout
        {
            Flex = { Direction = FlexDirection.Column, AlignItems = FlexAlign.Center, Margin = VirtualUI.S.ScreenMargin, Grow = 1f }, Children = {
                new VListView
                {
                    Name = nameof(EntryList),
                    BgColor = "#FFFFFF",
                    Flex = {
                        Grow = 1f
                    }
                },
                new VListViewEmptyIndicator
                {
                    Name = nameof(EmptyList),
                    BgColor = "#FFFFFF"
                }
            }
        };

        public VListView EntryList => this.Find<VListView>(nameof(EntryList));
        public VListViewEmptyIndicator EmptyList => this.Find<VListViewEmptyIndicator>(nameof(EmptyList));
    }
}
