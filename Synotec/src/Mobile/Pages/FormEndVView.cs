/*
 * Builds the closing screen of a form as a white, rounded scroll view. It shows a logo image or
 * the app name at the top, then a bold centred description, then two large buttons. The
 * description text and both button captions are not set here, so the code that shows this view
 * fills them in through the three accessors.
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
    public class FormEndVView : VScrollLayout
    {
		public FormEndVView()
		{
		    // A fresh FlexSettings replaces whatever the base constructor set for the outer view.
		    Flex = new FlexSettings { Direction = FlexDirection.Column, Grow = 1, Margin = 10.Bottom() };
		    BgColor = "#FFFFFF";
		    CornerRadius = VirtualUI.S.CornersAll;
		    Add(NewRoot);
		}
		private VLayout NewRoot => new VLayout
		{
		    BgColor = "#FFFFFF",
			Flex = new FlexSettings { Direction = FlexDirection.Column, Grow = 1, AlignItems = FlexAlign.Center, Margin = 30.Top() },
			Children = 
			{
				new VImage
				{
					// The logo image and the name label below take opposite Visible values from
					// the same HasLogo flag, so one stands in for the other.
					Path = VirtualUI.P.LogoPath,
					Visible = VirtualUI.P.HasLogo,
					Flex = new FlexSettings(height: 44),
				},
				new VLabel
				{
					Text = VirtualUI.P.Name,
					TextAlign = Align.Middle,
					Visible = !VirtualUI.P.HasLogo,
					FontStyle = FontStyle.Bold,
					FontSize = VirtualUI.S.FontSize_M,
					Flex = { Margin = 8.Top() },
				},
				new VLabel("EndDescription")
				{
				    FontStyle = FontStyle.Bold,
				    TextAlign = Align.Middle,
				    Flex = { Margin = 30.Top() },
                },
                new VButton("UploadBtn")
                {
                    Size = Size.Large,
                    BgColor = VirtualUI.S.Color_DefaultBtnBg,
                    Flex = { Margin = 30.All() },
                },
                new VButton("UploadAndPrintBtn")
                {
                    Size = Size.Large,
                    BgColor = VirtualUI.S.Color_DefaultBtnBg,
                    Flex = { Margin = 30.All() },
                },
			},
		};
		/// <summary>
		/// The strings passed to the VLabel and VButton constructors match the names these
		/// accessors pass to Find.
		/// </summary>
		public VLabel EndDescription            => Find(nameof(EndDescription))         as VLabel;
		public VButton UploadBtn                => Find(nameof(UploadBtn))              as VButton;
		public VButton UploadAndPrintBtn        => Find(nameof(UploadAndPrintBtn))      as VButton;
    }
}
