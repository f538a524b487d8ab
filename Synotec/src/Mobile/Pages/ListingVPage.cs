/*
 * Builds a listing screen: a search row with a text box and an overlapping filter button, a
 * growing list, a hidden bold label below it and an empty-list indicator. The constructor adds the
 * tree to the base page once, and each accessor finds its element again by the nameof key given as
 * its Name.
 */
using Synotec.Common.ServiceModel;
using Screens = Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.UI;
namespace Synotec.Mobile.Pages
{
    public class ListingVPage : VPage
    {
        public ListingVPage()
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
                Grow = 1,
                PreemptLayout = FlexPreempt.ChildrenRecurse,
            },
            Children =
            {
                new VLayout {
                    Flex = {
                        AlignItems = FlexAlign.Center,
                        Justify = FlexAlign.Center,
                    },
                    Children = {
                        new VTextBox {
                            Name = nameof(SearchBox),
                            BgColor = "#FFFFFF",
                            Flex = {
                                Width = VUtils.Fx(250),
                                Margin = FlexExtensions.Bottom(4),
                            }
                        },
                        new VButton {
                            Name = nameof(FilterBtn),
                            Icon = Screens.SystemIcon.Filter.ToString(),
                            Flex = {
                                Margin = FlexExtensions.Left(-36),
                            }
                        }
                    } 
                },
                new VListView {
                    Name = nameof(ItemsList),
                    Flex = {
                        Grow = 1,
                    },
                },
                new VLabel {
                    Name = nameof(MoreInfo),
                    Visible = false,
                    FontStyle = FontStyle.Bold,
                    TextAlign = Align.Middle,
                    Flex = {
                        Height = 40,
                    },
                },
                new VListViewEmptyIndicator {
                    Name = nameof(EmptyList)
                }
            }

        };
        public VTextBox SearchBox => Find<VTextBox>(nameof(SearchBox));
        /// <summary>
        /// The button's left margin of -36 pulls it back over the right end of the search box, so
        /// the filter icon sits within the box's area rather than beside it.
        /// </summary>
        public VButton FilterBtn => Find<VButton>(nameof(FilterBtn));
        public VListView ItemsList => Find<VListView>(nameof(ItemsList));
        /// <summary>
        /// Starts with Visible = false and a fixed height of 40, and nothing in this class makes it
        /// visible.
        /// </summary>
        public VLabel MoreInfo => Find<VLabel>(nameof(MoreInfo));
        public VListViewEmptyIndicator EmptyList => Find<VListViewEmptyIndicator>(nameof(EmptyList));
    }
}
