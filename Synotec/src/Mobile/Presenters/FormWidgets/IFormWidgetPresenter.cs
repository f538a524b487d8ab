/*
 * Joins IQuestionWidget and IWidgetPresenter, so implementers are disposable and initialisable. It
 * adds the view widget, the FormEntryPrompt model, the current answer and a repeat count.
 */
using NRosa.Core.Model.Data;
using NRosa.Core.Util.Externalizable;
using NRosa.Formmanager.View;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.Presenters.Widgets;
using NRosa.Form.Api;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public interface IFormWidgetPresenter : IQuestionWidget, IWidgetPresenter
    {
        FormVWidget GetVWidget();
        FormEntryPrompt Model { get; }
        IAnswerData GetAnswer();
        int RepeatCount { get; }
    }
}
