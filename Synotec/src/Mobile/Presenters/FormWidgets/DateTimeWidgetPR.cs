/*
 * Presents a form question whose answer is a combined date and time, using separate date and time
 * pickers in one widget. A change in either picker goes through HandleAnswerChanged, and GetAnswer
 * rebuilds one local DateTime from the two. Loading a stored answer converts it to local time and
 * rejects minutes off the configured interval. Clearing instead rounds the current time up to the
 * next allowed minute.
 */
using Synotec.Common;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using System;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using NRosa.Xpath;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class DateTimeWidgetPR : DateTimeWidgetPresenter<DateTimeVWidget>
    {
        public DateTimeWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
        { }

        protected override void InitialiseView()
        {
            base.InitialiseView();
            VView.CreateLayout(DisplayHorizontal);
            VView.Date.Set(
                fontSize: _AnswerFontSize,
                dateChanged: v => { HandleAnswerChanged(); },
                enabledFn: v => !Model.IsReadOnly);
            VView.Time.Set(
                fontSize: _AnswerFontSize,
                display24Hour: (Model.FormElement.GetAttributeValue("displayKind") == "24"),
                minuteInterval: MinuteInterval,
                timeChanged: v => { HandleAnswerChanged(); },
                enabledFn: v => !Model.IsReadOnly);

            SetAnswer();
        }

        private DateTime GetSelected()
        {
            var date = VView.Date.Selected;
            var time = VView.Time.Selected;
            // Date parts come from the date picker and the clock parts from the time picker, so a
            // date picker on the 5th and a time picker at 14:30:00 give the 5th at 14:30:00 local;
            // milliseconds are dropped.
            return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, DateTimeKind.Local);
        }

        public override IAnswerData GetAnswer()
        {
            return new DateTimeData(GetSelected());
        }
        
        private void SetSelectedDateTime(DateTime value, bool handleInvalidMinutes = false)
        {
            value = ToAcceptableDateTime(value, handleInvalidMinutes);
            VView.Time.Selected = value;
            VView.Date.Selected = value;
        }

        protected override void OnSetAnswer()
        {
            try
            {
                // A stored value that is not DateTimeData makes the as-cast null, so reading Value
                // throws. That failure, like any other non-XPath one, is rewrapped below with the
                // field name. XPath errors, such as the interval check, pass through unchanged.
                var answer = (DateTime)(Model.AnswerValue as DateTimeData).Value;
                SetSelectedDateTime(answer.ToLocalTime(), false);
            }
            catch (XPathException)
            {
                throw;
            }
            catch
            {
                throw new XPathException("Could not calculate Date/Time for '" + Model.DataName + "'");
            }
        }

        public override void ClearAnswer()
        {
            // Passing true rounds an off-interval current time up instead of throwing.
            SetSelectedDateTime(CoreTime.Now, true);
            HandleAnswerChanged();
        }
    }
}
