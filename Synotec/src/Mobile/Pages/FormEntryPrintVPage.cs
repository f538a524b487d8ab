/*
 * Builds a page holding one HTML printer view, added directly in the constructor with a Grow of 1
 * so it takes the page's free space.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Synotec.Common;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Apex;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Binders;
using Synotec.Mobile.PlatformSpecific;
using Synotec.Mobile.UI;
using Synotec.Mobile.AppDefinition;
using Android.Locations;
using Synotec.Mobile.MapLocations;
using Synotec.Mobile.Pages;
using Synotec.Mobile.Web;
using Google.Maps;
using ServiceStack;

namespace Synotec.Mobile.Pages
{
	public class FormEntryPrintVPage : VPage
	{
		public FormEntryPrintVPage()
		{
			this.Add(new VHtmlPrinter
			{
				Name = nameof(HtmlPrinter),
				Flex = { Grow = 1 }
			});
		}

		#region Generated code

		/// <summary>
		/// Looks the printer up by the Name given in the constructor. Both sides come from nameof
		/// on this property, so renaming the property keeps them in step.
		/// </summary>
		public VHtmlPrinter HtmlPrinter => Find<VHtmlPrinter>(nameof(HtmlPrinter));

		#endregion
	}
}
