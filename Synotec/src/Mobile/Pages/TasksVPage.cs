/*
 * Builds a task list screen: a row with a search box and a claimed-status picker, then a growing
 * white task list and an empty-list indicator. The constructor adds this tree to the base page
 * once, and the accessors find each element by the nameof key set as its Name.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.DataItems;
using Synotec.Mobile.UI;
namespace Synotec.Mobile.Pages
{
    public class TasksVPage : VPage
    {
        public TasksVPage()
        {
            Add(NewRoot);
        }
        /// <summary>
        /// Only the constructor reads this property, and each read builds a new tree.
        /// </summary>
        VLayout NewRoot => new VLayout {
            Flex = {
                Direction = FlexDirection.Column,
                AlignItems = FlexAlign.Center,
                Margin = VirtualUI.S.ScreenMargin,
                Grow = 1,
                PreemptLayout = FlexPreempt.ChildrenRecurse,
            },
            Children = {
                new VLayout {
                    // The search box and picker each take Width 0.4f, and SpaceBetween pushes them
                    // to opposite ends of the row.
                    Flex = {
                        Direction = FlexDirection.Row,
                        AlignItems = FlexAlign.Center,
                        Justify = FlexAlign.SpaceBetween,
                        Margin = FlexExtensions.Bottom(5),
                    },
                    Children = {
                        new VTextBox {
                            // Placeholder is assigned AppStrings.Current.Search as a plain value
                            // while the tree is built, not through a Fn, so it keeps whatever
                            // string was current at construction.
                            Name = nameof(Search),
                            Placeholder = AppStrings.Current.Search,
                            BgColor = "#FFFFFF",
                            Flex = {
                                Width = 0.4f,
                            },
                        },
                        new VPicker {
                            Name = nameof(ClaimedStatusSelector),
                            Placeholder = AppStrings.Current.SelectStatus,
                            Flex = {
                                Width = 0.4f,
                            },
                        }
                    }
                },
                new VListView {
                    Name = nameof(TaskList),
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
        public VTextBox Search => Find<VTextBox>(nameof(Search));
        public VPicker ClaimedStatusSelector => Find<VPicker>(nameof(ClaimedStatusSelector));
        public VListView TaskList => Find<VListView>(nameof(TaskList));
        public VListViewEmptyIndicator EmptyList => Find<VListViewEmptyIndicator>(nameof(EmptyList));
    }
}
