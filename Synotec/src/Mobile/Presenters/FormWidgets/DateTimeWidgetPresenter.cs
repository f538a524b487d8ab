/*
 * Shared base for the date, time and date-time question presenters. The constructor reads the
 * minuteInterval attribute once. SetAnswer sends a missing answer to ClearAnswer and any other
 * answer to the subclass's OnSetAnswer. ToAcceptableDateTime enforces the interval, and
 * RefreshWidget reloads the answer on New_QUESTION unless IgnoreDataChange is set.
 */
using Synotec.Common;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Extensions;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using NRosa.Form.Api;
using NRosa.Xpath;
using System;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public abstract class DateTimeWidgetPresenter<V> : FormWidgetPresenter<V> where V : FormVWidget, new()
    {
        protected DateTimeWidgetPresenter(FormEntryPrompt model, FormPR parent) : base(model, parent)
        {
            // Defaults to 1 when the attribute is absent, and with that interval every minute is
            // accepted.
            MinuteInterval = Model.FormElement.GetAttributeValueInt("minuteInterval", 1);
        }

        public int MinuteInterval { get; set; }

        public virtual DateTime MinimumDate
        {
            get { return CoreTime.Now.AddYears(-100); }
        }

        protected void SetAnswer()
        {
            if (Model.AnswerValue == null)
            {
                ClearAnswer();
                return;
            }
            OnSetAnswer();
        }
        protected abstract void OnSetAnswer();

        protected DateTime ToAcceptableDateTime(DateTime value, bool handleInvalidMinutes = false)
        {
            if (value.Minute % MinuteInterval == 0)
                return value;

            // Stored answers are never rounded: an off-interval value throws, naming the time, the
            // interval and the field.
            if (handleInvalidMinutes == false)
                throw new XPathException(string.Format(VirtualUI.T.InvalidTimeForInterval,
                    value.ToString("HH:mm"), MinuteInterval.ToString(), Model.DataName));

            // Steps one minute at a time to the next multiple. With interval 15, 10:07 becomes
            // 10:15, and 10:52 becomes 11:00, carrying into the hour and possibly the date.
            while (value.Minute % MinuteInterval > 0)
            {
                value = value.AddMinutes(1);
            }
            return value;
        }

        public override void RefreshWidget(NRosa.Core.Model.FormElementStateChange changeFlag)
        {
            if (changeFlag == NRosa.Core.Model.FormElementStateChange.New_QUESTION)
            {
                // Skipped while the widget's own save is in progress, so the picker is not reset
                // to the value it just wrote.
                if (IgnoreDataChange) return;
                SetAnswer();
                return;
            }
            base.RefreshWidget(changeFlag);
        }
    }
}
