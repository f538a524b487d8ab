/*
 * Gives typed access to a section's image and divider. Nothing here adds them, so both resolve
 * only once children with those names exist.
 */
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using Synotec.Mobile.Pages.Forms;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class SectionVWidget : FormVWidget
    {
        public VImage Image => Find<VImage>("Image");
        public VDivider Divider => Find<VDivider>("Divider");

        public SectionVWidget() : base()
        {
        }
    }
}
