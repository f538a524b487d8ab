/*
 * Numeric text-entry widget that reads an optional precision limit from the question's attributes
 * and turns the typed text into a culture-aware decimal answer. When a model data change arrives,
 * it copies the model's answer text straight back into the entry field instead of reparsing it.
 */
using System;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using Synotec.Common;
using Synotec.Mobile.Platform;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public class DecimalWidgetVM : StringWidgetVM
    {
		public int MaxDecimalFractions
		{
			get;
			private set;
		}

        public DecimalWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
        {
			int maxDecimalFractions = -1;
			bool hasPrecision = false;
			if (model.FormElement.Attributes.ContainsKey("precision"))
			{
				var precisionStr = model.FormElement.Attributes["precision"];
				// "Any", a missing attribute or text that does not parse all leave
				// MaxDecimalFractions at -1, meaning no limit.
				hasPrecision = precisionStr != "Any" && int.TryParse(precisionStr, out maxDecimalFractions);
			}
			MaxDecimalFractions = hasPrecision ? maxDecimalFractions : -1;
		}

		public override string Answer_Hint { get { return Model.IsReadOnly ? string.Empty : (string.IsNullOrEmpty(Model.PlaceholderText) == false ? Model.PlaceholderText : AppStrings.Current.DecimalHint); } }

		public override IAnswerData GetAnswer()
        {
			IAnswerData value;
			if (string.IsNullOrEmpty(_AnswerText) == false)
			{
				try
				{
					// Text that cannot be parsed is logged and gives a null answer, the same as
					// empty text.
					value = DecimalData.ParseCultureSpecificText(_AnswerText);
				}
				catch (Exception ex)
				{
					AppConfig.Logger.Error(this, ex);
					value = null;
				}
			}
			else
				return null;
            return value;
        }

		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			if (changeFlag == FormElementStateChange.DataChange)
			{
				if (IgnoreDataChange)
					return;
				_AnswerText = Model.AnswerText;
				RaisePropertyChanged("Answer_Text");
			}
			else
				base.RefreshWidget(changeFlag);
        }
    }
}
