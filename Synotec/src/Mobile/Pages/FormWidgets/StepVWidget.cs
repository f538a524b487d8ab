/*
 * Exposes a step field's option buttons as a typed layout of buttons, looked up by name.
 */
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class StepVWidget : FormVWidget
    {
        public VLayout<VButton> OptionBtns => Find<VLayout<VButton>>(nameof(OptionBtns));
    }
}
