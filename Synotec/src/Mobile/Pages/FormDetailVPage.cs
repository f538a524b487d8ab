/*
 * Defines a detail page and the row type it lists. DetailVPage builds a white, rounded card that
 * holds a scrollable column, and the innermost container of that column, Lines, collects
 * VDetailLine rows. Each VDetailLine has a header row with a thumbnail, a left title, a right
 * title and a button, then a large image and a thin grey divider. Callers fill the page by adding
 * rows to Lines, then un-excluding and filling the parts of each row they need.
 */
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
    public class DetailVPage : VPage
    {
		public DetailVPage()
		{
		    // NewRoot is an expression-bodied property, so every read builds a new tree. It is
		    // read once here, and the result becomes the page content.
		    Add(NewRoot);
		}
		private VLayout NewRoot => new VLayout
		{
		    Flex = { Grow = 1, Direction = FlexDirection.Column, Margin = 10.All() },
		    BgColor = "#FFFFFF",
            CornerRadius = VirtualUI.S.CornersAll,
		    Children = 
			{
				new VScrollLayout
				{
					Flex = { Grow = 1, Direction = FlexDirection.Column },
					Children =
					{
						new VLayout
						{
							Flex = { Direction = FlexDirection.Column, },
							Children =
							{
								new VLayout<VDetailLine>
								{
									// The literal "Lines" must stay equal to nameof(Lines) below,
									// or the Lines accessor finds nothing and returns null.
									Name = "Lines",
									BgColor = "#FFFFFF",
									Flex = { Margin = 10.All(), Direction = FlexDirection.Column, },
								},
							},
						},
					},
				},
			},
		};
		public VLayout<VDetailLine> Lines           => Find(nameof(Lines))          as VLayout<VDetailLine>;
    }

    public class VDetailLine : VLayout
    {
        public VDetailLine()
        {
            Add(new VLayout {
                Flex = { Direction = FlexDirection.Column, Width = 1},
                Children = {
                    new VLayout {
                        // Only TitleLeft starts with Excluded false. The thumbnail, the right
                        // title, the button and the image all start excluded and appear only once
                        // a caller clears Excluded on them.
                        Flex = { Padding = 10.LeftRight(), AlignItems = FlexAlign.Start, Direction = FlexDirection.Row },
                        Children = {
                            new VImage { Name = nameof(ThumbLeft),  Excluded = true,    Flex = { MinWidth = 32, MinHeight = 32, Margin = 5.TopBottom() }  },
                            new VLabel { Name = nameof(TitleLeft),  Excluded = false,   Flex = { Width = 0.5f, Grow = 1, Margin = 10.TopBottom() }, TextAlign = Align.Left, },
                            new VLabel { Name = nameof(TitleRight), Excluded = true,    Flex = { Width = 0.4f, Margin = 10.TopBottom() }, TextAlign = Align.Right, },
                            new VButton { Name = nameof(RightBtn),  TextAlign = Align.Right,      Excluded = true,    Flex = { MinWidth = 0.1f, MaxWidth = 0.4f, MinHeight = 40, Margin = 5.TopBottom() } },
                        }
                    },
                    new VImage { Name = nameof(Image),    Excluded = true,      Flex = { MinWidth = 0.5f, MaxHeight = VirtualUI.D.ScreenHeight, Margin = 5.All(), Justify = FlexAlign.Center } },
                    new VLayout { BgColor = "#e0e0e0",      Flex = { Height = 1.01f, Direction = FlexDirection.Row}},
                },
            });
        }
        /// <summary>
        /// Each accessor searches by name on every read and casts with as, so it returns null if
        /// the named child is missing or is of another type.
        /// </summary>
        public VImage ThumbLeft                 => Find(nameof(ThumbLeft))        as VImage;
        public VLabel TitleLeft                 => Find(nameof(TitleLeft))        as VLabel;
        public VLabel TitleRight                => Find(nameof(TitleRight))       as VLabel;
        public VButton RightBtn                 => Find(nameof(RightBtn))         as VButton;
        public VImage Image                     => Find(nameof(Image))           as VImage;
    }
}
