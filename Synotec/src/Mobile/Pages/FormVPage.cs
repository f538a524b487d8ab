/*
 * Builds a form screen as one rounded column: a fixed-height horizontal scroller holding a tab
 * strip, above a growing root layout that hosts the content. The constructor builds this tree once
 * and hands it to the base VPage. The public properties then look its parts up by name, so each
 * element's Name must equal the nameof of its accessor.
 */
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.UI;
namespace Synotec.Mobile.Pages
{
    public class FormVPage : VPage
    {
        public FormVPage()
        {
            Add(NewRoot);
        }
        /// <summary>
        /// This is expression-bodied, so every read builds a fresh tree, and only the constructor
        /// reads it.
        /// </summary>
        VLayout NewRoot => new VLayout {
            CornerRadius = VirtualUI.S.CornersAll,
            Flex = {
                Direction = FlexDirection.Column,
                Grow = 1,
                Margin = FlexExtensions.AllButBottom(10, 0),
            },
            Children = {
                new VScrollLayout {
                    Name = nameof(TabScroller),
                    Flex = {
                        Height = 43,
                        AlignItems = FlexAlign.End,
                    },
                    Children = {
                        new VTabLayout {
                            Name = nameof(PagesTab),
                            Flex = {
                                MinWidth = 1,
                                PreemptLayout = FlexPreempt.Self,
                            },
                        },
                    }
                },
                new VRootLayout {
                    Name = nameof(ContentHost),
                    Flex = {
                        Direction = FlexDirection.Column,
                        Grow = 1,
                    },
                },
            }
        };
        public VTabLayout PagesTab => Find<VTabLayout>(nameof(PagesTab));
        public VScrollLayout TabScroller => Find<VScrollLayout>(nameof(TabScroller));
        /// <summary>
        /// Overrides the base ContentHost, so code working through VPage reaches this growing root
        /// layout.
        /// </summary>
        public override VRootLayout ContentHost => Find<VRootLayout>(nameof(ContentHost));
    }
}
