/*
 * Builds the header bar that sits above a form's widgets. Three growing columns hold an empty
 * spacer, a centred title, and a right-aligned group with a language picker and a small bold X
 * button. The title text, the picker items and the button behaviour are all supplied by the caller
 * through the accessors.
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
    public class FormWidgetHostHeaderVView : VLayout
    {
		public FormWidgetHostHeaderVView()
		{
		    Add(NewRoot);
		}
		private VLayout NewRoot => new VLayout
		{
		    Flex = { Grow = 1, AlignItems = FlexAlign.Center },
		    Children = 
			{
				new VLayout
				{
				    // This empty layout has the same Grow as the right-hand group, so the space it
				    // takes balances that group and keeps the title column in the middle.
				    Flex = { Grow = 1 },
				},
			    new VLayout
			    {
			        Flex = { Grow = 1, AlignItems = FlexAlign.Center },
                    Children =
                    {
                        new VLabel("Title")
                        {
                            TextAlign = Align.Middle,
                            Flex = { Grow = 1, Margin = new FlexSpacing(10,5), },
                        },
                    },
			    },
                new VLayout
                {
                    Flex = { Grow = 1, AlignItems = FlexAlign.Center, Justify = FlexAlign.End },
                    Children =
                    {
                        new VPicker("LanguagePicker")
                        {
                            // The picker gets a fixed width of 120 and a height of 25 instead of
                            // growing with the right-hand column.
                            Flex = { Width = 120, Height = 25, Margin = 10.LeftRight() }
                        },
                        new VButton
                        {
                            Name = "DeleteRepeatBtn",
                            Text = "X",
                            FontSize = VirtualUI.S.FontSize_S,
                            FontStyle = FontStyle.Bold,
                            CornerRadius = VirtualUI.S.CornersAll,
                            Size = Size.Small,
                            Flex = { Margin = new FlexSpacing(10,5), Padding = 4.All(), MinWidth = VirtualUI.S.IconSmall, Height = VirtualUI.S.IconSmall },
                        },
                    }
                },
			},
		};
		public VLabel Title                     => Find(nameof(Title))          as VLabel;
		public VButton DeleteRepeatBtn          => Find(nameof(DeleteRepeatBtn))as VButton;
        public VPicker LanguagePicker           => Find(nameof(LanguagePicker)) as VPicker;
    }
}
