/*
 * Integer question on top of the string editor: the hint falls back to a stock integer hint, and
 * the typed text becomes an IntegerData answer.
 */
using System;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using Synotec.Common;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public class IntegerWidgetVM : StringWidgetVM
    {
        public IntegerWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
        {
        }

        public override string Answer_Hint
        {
            get
            {
                // Read-only prompts show no hint; a form placeholder wins over the stock hint.
                if (Model.IsReadOnly)
                {
                    return string.Empty;
                }

                return !string.IsNullOrEmpty(Model.PlaceholderText) ? Model.PlaceholderText : AppStrings.Current.IntegerHint;
            }
        }

        public override IAnswerData GetAnswer()
        {
            if (!string.IsNullOrEmpty(Answer_Text))
            {
                try
                {
                    double parsed;
                    // Parsing as double accepts decimals and the cast truncates toward zero:
                    // "12.9" saves 12 and "-3.7" saves -3; unparsable or empty text saves no
                    // answer.
                    if (double.TryParse(Answer_Text, out parsed))
                    {
                        return new IntegerData((long)parsed);
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    AppConfig.Logger.Error(this, ex);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
