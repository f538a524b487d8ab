using System;
using Synotec.Common;
using NRosa.Core.Model.Data;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public partial class TimeWidgetPR
    {
        /// <summary>
        /// Assumes a TimeData answer; a minute off the interval throws, as for date and time.
        /// </summary>
        protected override void OnSetAnswer()
        {
            var answer = (DateTime)(Model.AnswerValue as TimeData).Value;
            VView.Time.Selected = ToAcceptableDateTime(answer, false);
        }

        /// <summary>
        /// Clearing shows the current time, rounded up to the interval, because the picker cannot
        /// be empty.
        /// </summary>
        public override void ClearAnswer()
        {
            VView.Time.Selected = ToAcceptableDateTime(CoreTime.Now, true);
            HandleAnswerChanged();
        }
    }
}
