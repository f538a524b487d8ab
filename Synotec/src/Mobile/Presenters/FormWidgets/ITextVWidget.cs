/*
 * A single accessor returning the answer VTextBox of a view widget.
 */
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public interface ITextVWidget
    {
        VTextBox GetAnswerBox();
    }
}
