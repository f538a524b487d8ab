/*
 * Gives each binary-data field an action row in the form header, reached by name through
 * ActionLayout, that starts out holding only a red clear button. Subclasses append their own
 * buttons either to this row or to the body.
 */
using ServiceStack;
using ServiceStack.Text;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class BinaryVWidget : FormVWidget
    {
        public VLayout ActionLayout => Find<VLayout>(nameof(ActionLayout));
        public VLayout ControlLayout => Find<VLayout>(nameof(ControlLayout));
        public VButton ClearBtn => Find<VButton>(nameof(ClearBtn));
        public BinaryVWidget()
        {
            // Shrink 0 keeps the row from being squeezed, and Justify End pushes its buttons to
            // the end. The clear button is added here first, so any buttons a subclass adds later
            // follow it.
            HeaderLayout.Add(new VLayout
            {
                Name = nameof(ActionLayout),
                Flex =
                {
                    Height = 1,
                    Margin = FlexExtensions.Right(5),
                    Shrink = 0,
                    Justify = FlexAlign.End,
                    AlignItems = FlexAlign.Center
                },
                Children =
                {
                    new VButton
                    {
                        Name = nameof(ClearBtn),
                        BgColor = VirtualUI.S.Color_RedBtnBg,
                        Text = VirtualUI.T.Clear,
                        Flex =
                        {
                            Margin = FlexExtensions.AllButRight(5)
                        }
                    }
                }
            });
        }
    }
}
