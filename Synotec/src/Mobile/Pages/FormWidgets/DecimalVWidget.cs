/*
 * Holds the numeric text box for a decimal question. GetAnswerBox returns the child named Answer,
 * or a new numeric box that is not added to the widget when no such child is found.
 */
using Synotec.Common.Utils;
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using Synotec.Mobile.Pages.Forms;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class DecimalVWidget : FormVWidget, ITextVWidget
    {
        public VNumericTextBox Answer => Find<VNumericTextBox>("Answer");
        public VTextBox GetAnswerBox() => Answer ?? new VNumericTextBox(nameof(Answer));

        public DecimalVWidget() : base()
        {
        }
    }
}
