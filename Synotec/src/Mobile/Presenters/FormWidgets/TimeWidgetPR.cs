/*
 * Presents a time-only form question with a single time picker that uses the base class's minute
 * interval. The picker shows a 24-hour clock when displayKind is "24". Changes go through
 * HandleAnswerChanged, SetAnswer loads the initial value, and GetAnswer wraps the picker's current
 * time.
 */
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public partial class TimeWidgetPR : DateTimeWidgetPresenter<TimeVWidget>
    {
        public TimeWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
        { }

        protected override void InitialiseView()
        {
            base.InitialiseView();
            VView.CreateLayout(DisplayHorizontal);
            VView.Time.Set(
                fontSize: _AnswerFontSize,
                display24Hour: (Model.FormElement.GetAttributeValue("displayKind") == "24"),
                minuteInterval: MinuteInterval,
                timeChanged: v => { HandleAnswerChanged(); },
                enabledFn: v => !Model.IsReadOnly);
            SetAnswer();
        }

        public override IAnswerData GetAnswer()
        {
            return new TimeData(VView.Time.Selected);
        }
    }
}
