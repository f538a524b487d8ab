/*
 * Lays out read and write tag buttons and a result label for a form widget. CreateLayout either
 * places the buttons as a horizontal row inside ActionLayout or stacks them directly in the
 * widget, depending on its flag. The three properties fetch those elements back by the same Name
 * strings that CreateLayout assigns, so a renamed element must keep its nameof match.
 */
using Synotec.Mobile.UI;
using W = Synotec.Mobile.Pages.FormWidgets;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class NFCVWidget : Synotec.Mobile.Pages.FormWidgets.BinaryVWidget
    {
		public VButton ReadTagBtn => Find<VButton>(nameof(ReadTagBtn));
		public VButton WriteTagBtn => Find<VButton>(nameof(WriteTagBtn));
		public VLabel Result => Find<VLabel>(nameof(Result));
        
        public void CreateLayout(bool isHorizontal)
        {
			if (isHorizontal)
			{
				ActionLayout.Add(new VButton{ Name = nameof(ReadTagBtn),
							                  Text = T.Read,
                                              Flex = {Margin = FlexExtensions.AllButRight(5)},
                                              BgColor = S.Color_DefaultBtnBg },
				                 new VButton{ Name = nameof(WriteTagBtn),
							                  Text = T.Write,
                                              Flex = {Margin = FlexExtensions.AllButRight(5)},
                                              BgColor = S.Color_DefaultBtnBg }
				);
			}
			else
			{
				Add(new VButton{ Name = nameof(ReadTagBtn),
						         Text = T.ReadTag,
                                 Flex = {Margin = FlexExtensions.All(5)},
                                 BgColor = S.Color_DefaultBtnBg },
						 
					new VButton{ Name = nameof(WriteTagBtn),
						         Text = T.WriteTag,
                                 Flex = {Margin = FlexExtensions.All(5)},
                                 BgColor = S.Color_DefaultBtnBg }
				);
			}


			// The result label is added in both layouts, after the buttons.
			Add(new VLabel{
				Name = nameof(Result),
			    TextAlign = Align.Middle
			});
		}
    }
}
