/*
 * Builds a page filled by a single growing map view named Map inside a white column. Unlike the
 * capture page, the map here sets no background colour of its own.
 */
using ServiceStack;
using ServiceStack.Text;
using ServiceStack.Common;
using ServiceStack.Web;
using SkiaSharp;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Common.ServiceModel;

namespace Synotec.Mobile.Pages.LocationTap
{
    public class MapDisplayVPage : VPage
    {
		public VMapView Map => Find(nameof(Map)) as VMapView;
		public MapDisplayVPage()
		{
			Add(NewRoot);
		}
		VLayout NewRoot => new VLayout
		{
			Flex = { Grow = 1, Direction = FlexDirection.Column,  },
			BgColor = "#FFFFFF",
			Children = 
			{
				new VMapView{ Name=nameof(Map), Flex = { Grow = 1 } },
			},
		};
	}
}
