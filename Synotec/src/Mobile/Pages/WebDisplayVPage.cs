/*
 * Builds a page whose single content is a web view that grows to fill it and is found again by its
 * Name.
 */
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Pages
{
	public class WebDisplayVPage : VPage
	{
		public WebDisplayVPage()
		{
			this.Add(NewRoot);
		}

		#region Generated code

		private VWebView NewRoot => new() { Name = nameof(WebView), Flex = { Grow = 1, } };

		public VWebView WebView => Find<VWebView>(nameof(WebView));

		#endregion
	}
}
