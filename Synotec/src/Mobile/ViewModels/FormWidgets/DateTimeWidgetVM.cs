/*
 * Form widgets for date/time questions keep the chosen date and the chosen time in two separate
 * fields and merge them into one answer value for the form. The date and time setters write the
 * merged answer back through ParentVM.SaveAnswer. A flag turns that write-back off while the
 * widget is loading an answer from the model, so a load never saves back. DateWidgetVM and
 * TimeWidgetVM reuse the same state but report only the date or only the time as their answer.
 */
using System;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;
using Synotec.Mobile.Abstraction;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Utils;
using NRosa.Form.Api;
using NRosa.Xpath;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
	public class DateTimeWidgetVM : QuestionWidgetVM
	{
		protected DateTime _DateSelect;
		protected DateTime _TimeSelect;
		/// <summary>
		/// When false, the two setters still update the field and raise change events but skip
		/// SaveAnswer; set false only around loads from the model.
		/// </summary>
		private bool _updateModelOnTimeAndDatePropertySetters = true;

		public DateTimeWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
		{
			// Loading the existing answer here must not write it straight back to the model.
			_updateModelOnTimeAndDatePropertySetters = false;
			SetAnswer();
			_updateModelOnTimeAndDatePropertySetters = true;
		}

		public virtual DateTime MinimumDate { get { return DateTime.Now.AddYears(-100); } }

		public int MinuteInterval { get { return Model.FormElement.GetAttributeValueInt("minuteInterval", 1); } }

		public DateTime DateSelect_Date
		{
			get { return _DateSelect; }
			set
			{
				if (_DateSelect != value)
				{
					_DateSelect = value;
					RaisePropertyChanged("DateSelect_Date");
					RaisePropertyChanged("Display_Text");
					if (_updateModelOnTimeAndDatePropertySetters == false)
						return;
					// IgnoreDataChange stays set during the save so that a DataChange refresh
					// raised by it returns early in RefreshWidget and does not reload what was
					// just written.
					IgnoreDataChange = true;
					ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true);
					IgnoreDataChange = false;
				}
			}
		}

		public DateTime SelectedTime
		{
			get { return _TimeSelect; }
			set
			{
				if (_TimeSelect != value)
				{
					_TimeSelect = value;
					RaisePropertyChanged("SelectedTime");
					RaisePropertyChanged("Display_Text");
					if (_updateModelOnTimeAndDatePropertySetters == false)
						return;
					IgnoreDataChange = true;
					ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true);
					IgnoreDataChange = false;
				}
			}
		}

		public bool DateSelect_Enabled { get { return Model.IsReadOnly == false; } }

		public bool TimeSelect_Enabled { get { return Model.IsReadOnly == false; } }

		public bool Is24HourFormat { get { return Model.FormElement.GetAttributeValue("displayKind") == "24"; } }

		public string Choose_Text { get { return AppStrings.Current.Choose; } }

		public string Display_Text { get { return GetAnswer().GetDisplayText(); } }

		/// <summary>
		/// Steps forward one minute at a time until the minute is a multiple of MinuteInterval,
		/// e.g. 10:07 with interval 15 gives 10:15, and 10:53 gives 11:00, possibly on the next
		/// day; seconds are kept.
		/// </summary>
		protected DateTime GetNextAcceptableDateTime(DateTime value)
		{
			while (value.Minute % MinuteInterval > 0)
				value = value.AddMinutes(1);
			return value;
		}

		protected void SetSelectedDateTime(DateTime value, bool handleInvalidMinutes = false)
		{
			if (value.Minute % MinuteInterval > 0)
			{
				if (handleInvalidMinutes == false)
					throw new XPathException(string.Format(AppStrings.Current.InvalidTimeForInterval, value.ToString("HH:mm"), MinuteInterval.ToString(), Model.DataName));
				value = GetNextAcceptableDateTime(value);
			}
			// The date setter runs before the time setter, so with write-back on the answer is
			// saved twice, first with the new date and the old time.
			SelectedTime = DateSelect_Date = value;
		}

		protected virtual void SetAnswer()
		{
			if (Model.AnswerValue != null && Model.AnswerValue.Value != null)
			{
				try
				{
					// The stored value is converted to local time before use; a minute not on the
					// interval makes the next call throw XPathException, and any other failure,
					// such as an answer that is not DateTimeData, is rethrown as an XPathException
					// naming the question.
					var val = (DateTime)(Model.AnswerValue as DateTimeData).Value;
					SetSelectedDateTime(val.ToLocalTime());
				}
				catch (XPathException) { throw; }
				catch { throw new XPathException("Could not calculate Date/Time for '" + Model.DataName + "'"); ; }
			}
			else
				ClearAnswer();
		}

		public override void ClearAnswer()
		{
			// With no answer, the current time is shown, rounded up to the next allowed minute
			// instead of throwing.
			SetSelectedDateTime(DateTime.Now, true);
			base.ClearAnswer();
		}

		/// <summary>
		/// Date parts come from _DateSelect and clock parts from _TimeSelect, with milliseconds
		/// dropped, e.g. 2020-03-04 09:00 with 17:45:30 gives 2020-03-04 17:45:30 local.
		/// </summary>
		public DateTime Selected { get { return new DateTime(_DateSelect.Year, _DateSelect.Month, _DateSelect.Day, _TimeSelect.Hour, _TimeSelect.Minute, _TimeSelect.Second, DateTimeKind.Local); } }

		public override IAnswerData GetAnswer() { return new DateTimeData(Selected); }

		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			if (changeFlag == FormElementStateChange.DataChange)
			{
				if (IgnoreDataChange)
					return;
				// The finally block restores write-back even when SetAnswer throws; the raises
				// after it cover values the setters did not see as changed.
				_updateModelOnTimeAndDatePropertySetters = false;
				try
				{
					SetAnswer();
				}
				finally
				{
					_updateModelOnTimeAndDatePropertySetters = true;
				}
				RaisePropertyChanged("DateSelect_Date");
				RaisePropertyChanged("SelectedTime");
			}
			else
				base.RefreshWidget(changeFlag);
		}
	}
    public class DateWidgetVM : DateTimeWidgetVM
    {
		public DateWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent) { }

		public override DateTime MinimumDate
        {
            get 
            {
                var value = DateTime.Now.AddYears(-100);
                if (Model.FormElement.Attributes.ContainsKey("minDate"))
                    value = DateHelper.ParseDate(Model.FormElement.Attributes["minDate"], null).Value;
                return value;
            }
        }

        /// <summary>
        /// Only the date is loaded, with no local-time conversion, and the time field keeps its old
        /// value.
        /// </summary>
        protected override void SetAnswer()
        {
            if (Model.AnswerValue != null)
            {
                var val = (DateTime)(Model.AnswerValue as DateData).Value;
                DateSelect_Date = val;
            }
            else
                ClearAnswer();
        }

        public override IAnswerData GetAnswer() { return new DateData(_DateSelect); }
    }

	public class TimeWidgetVM : DateTimeWidgetVM
	{
		public TimeWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent) { }

		protected void SetSelectedTime(DateTime value, bool handleInvalidMinutes = false)
		{
			if (value.Minute % MinuteInterval > 0)
			{
				if (handleInvalidMinutes == false)
					throw new XPathException(string.Format(AppStrings.Current.InvalidTimeForInterval, value.ToString("HH:mm"), MinuteInterval.ToString(), Model.DataName));
				value = GetNextAcceptableDateTime(value);
			}
			SelectedTime = value;
		}

		public override IAnswerData GetAnswer() { return new TimeData(_TimeSelect); }
	}
}
