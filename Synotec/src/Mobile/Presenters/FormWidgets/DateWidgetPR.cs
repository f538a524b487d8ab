/*
 * Presents a date-only form question with one date picker, whose change goes through
 * HandleAnswerChanged. The earliest selectable date comes from the minDate attribute when present
 * and is otherwise a hundred years back. A missing answer resets the picker to today, and
 * GetAnswer wraps the picker's current date.
 */
using System;
using Synotec.Common;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Utils;
using NRosa.Form.Api;
using NRosa.Xpath;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class DateWidgetPR : DateTimeWidgetPresenter<DateVWidget>
    {
        public DateWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
        { }

        protected override void InitialiseView()
        {
            base.InitialiseView();
            VView.CreateLayout(DisplayHorizontal);
            VView.Date.Set(
                fontSize: _AnswerFontSize,
                dateChanged: v => { HandleAnswerChanged(); },
                enabledFn: v => !Model.IsReadOnly);
            // The default floor is the same hundred years before now as the base MinimumDate, but
            // it is computed here instead of read from it.
            DateTime minDate = CoreTime.Now.AddYears(-100);
            if (Model.FormElement.Attributes.ContainsKey("minDate"))
            {
                var parsedDate = DateHelper.ParseDate(Model.FormElement.Attributes["minDate"], null);
                minDate = (DateTime)parsedDate;
            }
            VView.Date.Minimum = minDate;
            SetAnswer();
        }
        
        protected override void OnSetAnswer()
        {
            DateTime answer = (DateTime)(Model.AnswerValue as DateData).Value;
            VView.Date.Selected = answer;
        }

        public override IAnswerData GetAnswer()
        {
            return new DateData(VView.Date.Selected);
        }

        public override void ClearAnswer()
        {
            // Selects today and then reports the change, so GetAnswer afterwards yields today's
            // date rather than nothing.
            VView.Date.Selected = CoreTime.Now;
            HandleAnswerChanged();
        }
    }
}
