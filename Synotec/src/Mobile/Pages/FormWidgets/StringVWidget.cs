/*
 * Holds the plain text box for a string question. GetAnswerBox returns the child named Answer, or
 * a new text box that is not added to the widget when none is found.
 */
using Synotec.Common.Utils;
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using Synotec.Mobile.Pages.Forms;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class StringVWidget : FormVWidget, ITextVWidget
    {
        public VTextBox Answer => Find<VTextBox>("Answer");
        public VTextBox GetAnswerBox() => Answer ?? new VTextBox(nameof(Answer));

        public StringVWidget() : base()
        {
        }
    }
}
