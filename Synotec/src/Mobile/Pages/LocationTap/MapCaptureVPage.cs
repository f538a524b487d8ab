/*
 * Builds a page that holds only a full-size map view named Map on a white background. The map also
 * sets a white background of its own, and callers reach it through the Map accessor.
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
    public class MapCaptureVPage : VPage
    {
		public VMapView Map => Find(nameof(Map)) as VMapView;
		public MapCaptureVPage()
		{
			Add(NewRoot);
		}
		VLayout NewRoot => new VLayout
		{
			Flex = { Grow = 1, Direction = FlexDirection.Column,  },
			BgColor = "#FFFFFF",
			Children = 
			{
				new VMapView{ Name=nameof(Map), BgColor="#FFFFFF", Flex = { Grow = 1 } },
			},
		};
	}
}
