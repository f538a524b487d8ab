/*
 * Builds a scrollable white view for form validation results: a Header list item on top, and below
 * it an InvalidList container that holds VButtonListItem entries filled by the caller.
 */
using ServiceStack;
using ServiceStack.Text;
using ServiceStack.Common;
using ServiceStack.Web;
using SkiaSharp;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Common.ServiceModel;

namespace Synotec.Mobile.Pages
{
    public class FormValidationVView : VScrollLayout
    {
		public FormValidationVView()
		{
		    Flex.Grow = 1;
		    Add(NewRoot);
		}
		private VLayout NewRoot => new VLayout
		{
            Flex = { Direction = FlexDirection.Column, Width = 1 },
            BgColor = "#FFFFFF",
            Children =
			{
                new VListItem
                {
                    // The literal names here must match nameof(Header) and nameof(InvalidList),
                    // which the accessors use for lookup.
                    Name = "Header",
                },
                new VLayout<VButtonListItem>
                {
                    Name = "InvalidList",
                    Flex = { Direction = FlexDirection.Column, Margin = FlexExtensions.LeftRight(10) },
                }
            }
		};
		public VListItem Header                     => Find(nameof(Header))         as VListItem;
		public VLayout<VButtonListItem> InvalidList => Find(nameof(InvalidList))    as VLayout<VButtonListItem>;
    }
}
