/*
 * Builds a filter editor page and the line type it lists. FilterVPage stacks three parts: a row
 * with add and apply buttons, a rounded FilterLines container that holds VFilterLine rows, and a
 * clear button at the bottom right. Each VFilterLine holds a header picker, a type picker, a
 * multi-value picker, a text box and a remove button, all tagged with the line's index. Callers
 * add lines to FilterLines and use the accessors to wire up adding, applying, clearing and
 * removing.
 */
using System;
using ServiceStack;
using ServiceStack.Text;
using ServiceStack.Common;
using ServiceStack.Web;
using System.Linq;
using SkiaSharp;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Common.ServiceModel;

namespace Synotec.Mobile.Pages
{
    public class FilterVPage : VPage
    {
		public FilterVPage()
		{
			// Unlike the sibling pages, NewRoot here is a method. It is called once, and each call
			// would build a separate tree.
			Add(NewRoot());
		}
		
		VLayout NewRoot()
        {
            // The corner radius of FilterLines depends on the theme: it is 0 on every corner with
            // AppTheme.Flat and 15 with any other theme.
            return new VLayout {
                Flex = { Direction = FlexDirection.Column },
			    Children = 
			    {
			        new VLayout {
                        Flex = { Margin = 10.All() },
			            Children = {
			                new VLayout {
			                    Flex = { Width = 0.5f },
			                    Children = { new VButton { Name = nameof(AddBtn), Text = VirtualUI.T.FilterAdd, Size = Size.Small , BgColor = VirtualUI.S.Color_DefaultBtnBg } },
			                },
			                new VLayout {
			                    Flex = { Width = 0.5f, Justify = FlexAlign.End },
			                    Children = { new VButton { Name = nameof(ApplyBtn), Text = VirtualUI.T.FilterApply, Size = Size.Small , BgColor = VirtualUI.S.Color_GreenBtnBg } },
			                }
			            },
			        },
				    new VLayout<VFilterLine>
				    {
				        Name = nameof(FilterLines),
					    BgColor = "#FFFFFF",
					    CornerRadius = VirtualUI.S.UI_Theme == AppTheme.Flat ? CornerRadius.All(0) : CornerRadius.All(15),
					    Flex = { Direction = FlexDirection.Column, Margin = 10.LeftRight() },
				    },
				    new VButton { Name= nameof(ClearBtn), Text = VirtualUI.T.FilterClear, Size = Size.Small, BgColor = VirtualUI.S.Color_RedBtnBg, Flex = { Margin = FlexExtensions.All(10), AlignSelf = FlexAlign.End } },
                },
                };
        }
		public VButton AddBtn                   => Find(nameof(AddBtn))         as VButton;
		public VButton ApplyBtn                 => Find(nameof(ApplyBtn))       as VButton;
		public VButton ClearBtn                 => Find(nameof(ClearBtn))       as VButton;
        public VLayout<VFilterLine> FilterLines => Find(nameof(FilterLines))    as VLayout<VFilterLine>;
    }

    public class VFilterLine : VLayout
    {
        /// <summary>
        /// The index is stored on the line and copied onto every picker, the text box and the
        /// remove button. A handler that receives only one of those controls can therefore read
        /// which line it belongs to.
        /// </summary>
        public VFilterLine(int index)
        {
            Index = index;
            Flex.AlignItems = FlexAlign.Center;
            Add(new VVisualElement[] {
                    new VLayout
                    {
                        // The inner layout wraps, and each control has a minimum width of 150.
                        // When the line is too narrow to fit all four inputs side by side, they
                        // flow onto several rows.
                        Flex = { Wrap = FlexWrap.Wrap, Grow = 1, AlignItems = FlexAlign.Center, },
                        Children =
                        {
                            new VPicker { Name = nameof(HeaderPckr), Index = index, Placeholder = VirtualUI.T.ChooseHint, Flex = { Grow = 1, MinWidth = 150,  } },
                            new VPicker { Name = nameof(TypePckr), Index = index, Placeholder = VirtualUI.T.ChooseHint, Flex = { Grow = 1, MinWidth = 150, } },
                            new VMultiPicker { Name = nameof(ValuePckr), Index = index, Placeholder = VirtualUI.T.ChooseHint, Flex = { Grow = 1, MinWidth = 150,  } },
                            new VTextBox { Name=nameof(ValueBox), Index=index, Flex = { Grow = 1, MinWidth = 150, } },
                        }
                    },
                    new VButton { Name=nameof(RemoveBtn), Index=index, Size = Size.Small, Text = new string('✕', 1), FontColor=VirtualUI.S.Color_TextMediumDark },
            });
        }
        public int Index { get; set; }
        public VPicker HeaderPckr               => Find(nameof(HeaderPckr)) as VPicker;
        public VPicker TypePckr                 => Find(nameof(TypePckr))   as VPicker;
        public VMultiPicker ValuePckr           => Find(nameof(ValuePckr))  as VMultiPicker;
        public VTextBox ValueBox                => Find(nameof(ValueBox))   as VTextBox;
        public VButton RemoveBtn                => Find(nameof(RemoveBtn))  as VButton;
    }
}
