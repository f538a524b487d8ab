/*
 * Lays out a question that offers a set of action buttons and a result label. Buttons and Result
 * have nothing to find until CreateLayout adds children with those names. In horizontal mode the
 * button row sits in the header beside the question text; otherwise it goes below the header.
 */
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using Synotec.Mobile.Pages.Forms;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class ActionVWidget : FormVWidget
    {
        public VLayout Buttons => Find<VLayout>("Buttons");
        public VLabel Result => Find<VLabel>("Result");

        public void CreateLayout(bool isHorizontal, bool flexColumns)
        {
            if (isHorizontal)
            {
                this.HeaderLayout.Add( // create action buttons layout and place them next to question label
                    new VLayout
                    {
                        Name = nameof(Buttons),
                        Flex = { Margin = FlexExtensions.TopBottom(4), Justify = FlexAlign.End }
                    });
            }
            else
            {
                this.Add(
                    new VLayout
                    {
                        Name = nameof(Buttons),
                        Flex = { Margin = FlexExtensions.TopBottom(4), Width = 1f, Justify = FlexAlign.SpaceAround }
                    });
            }
            // The result label is added in both modes, so it always comes after the header and
            // after any vertical button row.
            this.Add(new VLabel
            {
                Name = nameof(Result),
                FontSize = VirtualUI.S.FontSize_S,
                TextAlign = Align.Middle,
                Flex = { MinHeight = ThemeSetting.TextBoxHeight }
            });
        }

        public ActionVWidget() : base()
        {
        }
    }
}
