/*
 * Builds a mapping page with a search row on top and a growing map view below that fills the rest.
 * The search row holds a text box spanning the row and a filter button showing the system filter
 * icon. Callers reach the text box, the button and the map through accessors that look them up by
 * name on each read.
 */
using ServiceStack;
using ServiceStack.Text;
using ServiceStack.Common;
using ServiceStack.Web;
using SkiaSharp;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Mobile.Pages
{
	public class MappingVPage : VPage
	{
		public VTextBox SearchBox => Find(nameof(SearchBox)) as VTextBox;
		public VButton FilterBtn => Find(nameof(FilterBtn)) as VButton;
		public VMapView Map => Find(nameof(Map)) as VMapView;
		public MappingVPage()
		{
			Add(NewRoot);
		}
		VLayout NewRoot => new VLayout
		{
			Flex = { Grow = 1, Direction = FlexDirection.Column, PreemptLayout = FlexPreempt.ChildrenRecurse },
			Children = 
			{
				new VLayout
				{
					Children =
					{
						new VTextBox{ Name=nameof(SearchBox), Flex = { Width = 1 } },
						new VButton{ Name = nameof(FilterBtn), Icon = SystemIcon.Filter.ToString(), Flex = { Margin = new FlexSpacing(-36, 6, 0, 0) } },
					}
				},
				new VMapView{ Name=nameof(Map), BgColor="#FFFFFF", Flex = { Grow = 1 } },
			},
		};
	}
}
