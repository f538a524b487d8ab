/*
 * Gives typed access, by name, to the controls of a choice question, from drop-down and checkbox
 * list to search and barcode input. Nothing here creates them, so each property resolves only once
 * children with the matching name have been added.
 */
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using Synotec.Mobile.Pages.Forms;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class ChoiceVWidget : FormVWidget
    {
        public VPicker DropDown => Find<VPicker>("DropDown");
        public VLayout<VCheckBoxListItem> ChoiceList => Find<VLayout<VCheckBoxListItem>>("ChoiceList");
        public VLabel MoreInfo => Find<VLabel>("MoreInfo");
        public VLayout<VButton> OptionBtns => Find<VLayout<VButton>>("OptionBtns");
        public VTextBox SearchBox => Find<VTextBox>("SearchBox");
        public VButton BarcodeBtn => Find<VButton>("BarcodeBtn");

        public ChoiceVWidget() : base()
        {
        }
    }
}
