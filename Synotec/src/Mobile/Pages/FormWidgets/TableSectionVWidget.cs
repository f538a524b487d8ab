/*
 * Builds a table section as a column. First comes a horizontally scrollable block holding the
 * header row, a search box and the data rows. Below it sit an add-row button and paging controls,
 * which stay outside the scroller. Headers is a layout of label cells and Rows is a layout of such
 * label layouts, one per row. Every part is reached through a name lookup that matches the name
 * passed at creation.
 */
using System.Collections.Generic;
using ServiceStack.Text;
using Synotec.Service.Dto;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class TableSectionVWidget : FormVWidget
    {
        public VLayout<VLabel> Headers => Find<VLayout<VLabel>>(nameof(Headers));
        public VScrollLayout TableScroller => Find<VScrollLayout>(nameof(TableScroller));
        public VTextBox SearchBox => Find<VTextBox>(nameof(SearchBox));
        public VLayout<VLayout<VLabel>> Rows => Find<VLayout<VLayout<VLabel>>>(nameof(Rows));
        public VButton RowAddBtn => Find<VButton>(nameof(RowAddBtn));
        public VPagingControls PagingControls => Find<VPagingControls>(nameof(PagingControls));
        public TableSectionVWidget()
        {
            // This assigns a fresh settings object rather than editing the existing one, so any
            // flex values set on this widget earlier are replaced and only the column direction
            // remains.
            Flex = new FlexSettings
            {
                Direction = FlexDirection.Column
            };
            // The add-row button and the paging controls are siblings of the scroller, not
            // children of it, so they do not move when the table is scrolled sideways.
            AddRange(new List<VVisualElement>
            {
                //Horizontal scroller start
                new VScrollLayout
                {
                    Name = nameof(TableScroller),
                    Children =
                    {
                        new VLayout
                        {
                            // Shrink 0 stops this inner column from being squeezed to the
                            // scroller's width, so wide headers and rows extend past it and can be
                            // scrolled into view.
                            Flex =
                            {
                                Direction = FlexDirection.Column,
                                Shrink = 0,
                                MinWidth = 1
                            },
                            Children =
                            {
                                new VLayout<VLabel>(nameof(Headers))
                                {
                                    // Headers and Rows align to the start instead of stretching
                                    // across the column. The search box between them gets margins
                                    // on its left and right only.
                                    Flex =
                                    {
                                        AlignSelf = FlexAlign.Start
                                    }
                                },
                                new VTextBox(nameof(SearchBox))
                                {
                                    Flex =
                                    {
                                        Margin = FlexExtensions.LeftRight(5)
                                    }
                                },
                                new VLayout<VLayout<VLabel>>(nameof(Rows))
                                {
                                    Flex =
                                    {
                                        Direction = FlexDirection.Column,
                                        AlignSelf = FlexAlign.Start
                                    }
                                }
                            }
                        }
                    }
                },
                //Horizontal scroller end
                new VButton(nameof(RowAddBtn))
                {
                    Flex =
                    {
                        Margin = FlexExtensions.TopBottom(10),
                        AlignSelf = FlexAlign.Center
                    },
                    Text = VirtualUI.T.AddNewRow,
                    BgColor = VirtualUI.S.Color_DefaultBtnBg,
                    IconSize = 32
                },
                new VPagingControls(nameof(PagingControls))
            });
        }
    }
}
