/*
 * Builds the opening screen of a form as a white, rounded scroll view. From top to bottom it shows
 * the logo or the app name, the form name and version, and a HistoryBox of caption and value label
 * pairs. The pairs cover who completed the form, when it was started and when it was completed. An
 * image with a caption text sits at the foot. The form name, the version and the three history
 * values are left empty here and are set through the accessors, and HistoryBox is also exposed as
 * a whole.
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
    public class FormStartVView : VScrollLayout
    {
		public FormStartVView()
		{
		    Flex = new FlexSettings { Direction = FlexDirection.Column, Grow = 1, Margin = 10.Bottom() };
		    BgColor = "#FFFFFF";
		    CornerRadius = VirtualUI.S.CornersAll;
		    Add(NewRoot);
		}
		private VLayout NewRoot => new VLayout
		{
			Flex = new FlexSettings { Direction = FlexDirection.Column, Margin = 30.Top() },
			Children = 
			{
				new VImage
				{
					// The image and the label below get opposite Visible values from HasLogo, so
					// the app name shows as text only when there is no logo.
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
					Flex = { Margin = 8.Top() },
				},
				new VLabel("FormName")
				{
				    FontStyle = FontStyle.Bold,
                    FontSize = VirtualUI.S.FontSize_L,
                    TextAlign = Align.Middle,
                    Flex = { Margin = 30.Top() },
                },
                new VLabel("FormVersion")
                {
                    FontSize = VirtualUI.S.FontSize_S,
                    TextAlign = Align.Middle,
                    Flex = { Margin = new FlexSpacing(0, 8, 0, 30) },
				},
				new VLayout("HistoryBox")
				{
					Flex = { Wrap = FlexWrap.Wrap, Width = 1f },
					Children =
					{
						new VLabel
						{
							// Each caption label has no name and a fixed text, while the value
							// label after it is named. With Wrap on and both labels at width 0.5,
							// each caption sits beside its value and the three pairs stack as
							// rows.
							Text = VirtualUI.T.CompletedBy,
							FontStyle = FontStyle.Bold,
							FontSize = VirtualUI.S.FontSize_S,
							Flex = { Width = 0.5f, Margin = new FlexSpacing(15,5) },
						},
						new VLabel("CompletedBy")
						{
							FontSize = VirtualUI.S.FontSize_S,
							Flex = { Width = 0.5f, Margin = new FlexSpacing(15,5) },
						},
						new VLabel
						{
							Text = VirtualUI.T.StartedAt,
							FontStyle = FontStyle.Bold,
							FontSize = VirtualUI.S.FontSize_S,
							Flex = { Width = 0.5f, Margin = new FlexSpacing(15,5) },
						},
						new VLabel("StartedAt")
						{
							FontSize = VirtualUI.S.FontSize_S,
							Flex = { Width = 0.5f, Margin = new FlexSpacing(15,5) },
						},
						new VLabel
						{
							Text = VirtualUI.T.CompletedAt,
							FontStyle = FontStyle.Bold,
							FontSize = VirtualUI.S.FontSize_S,
							Flex = { Width = 0.5f, Margin = new FlexSpacing(15,5) },
						},
						new VLabel("CompletedAt")
						{
							FontSize = VirtualUI.S.FontSize_S,
							Flex = { Width = 0.5f, Margin = new FlexSpacing(15,5) },
						},
					},
				},
				new VImage
				{
				    Path = "Assets/LeftRight.png",
                    Flex = { Width = 0.8f, MinHeight = 100, Margin = FlexExtensions.Top(100), AlignSelf = FlexAlign.Center },
                },
				new VLabel
				{
					Text = VirtualUI.T.LeftRight,
					TextAlign = Align.Middle,
					FontStyle = FontStyle.Italic,
					FontSize = VirtualUI.S.FontSize_S,
					Flex = { Margin = 8.Top() },
				},
			},
		};
		/// <summary>
		/// The value labels and HistoryBox are found by the names given to their constructors. Each
		/// lookup runs on every read and returns null if nothing matches.
		/// </summary>
		public VLabel FormName                  => Find(nameof(FormName))               as VLabel;
		public VLabel FormVersion               => Find(nameof(FormVersion))            as VLabel;
		public VLayout HistoryBox               => Find(nameof(HistoryBox))             as VLayout;
		public VLabel CompletedByLabel          => Find(nameof(CompletedByLabel))       as VLabel;
		public VLabel CompletedBy               => Find(nameof(CompletedBy))            as VLabel;
		public VLabel StartedAtLabel            => Find(nameof(StartedAtLabel))         as VLabel;
		public VLabel StartedAt                 => Find(nameof(StartedAt))              as VLabel;
		public VLabel CompletedAtLabel          => Find(nameof(CompletedAtLabel))       as VLabel;
		public VLabel CompletedAt               => Find(nameof(CompletedAt))            as VLabel;
    }
}
