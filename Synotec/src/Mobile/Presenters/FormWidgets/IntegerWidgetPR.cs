/*
 * Turns an integer form field's typed text into answer data. The input is limited to 15 characters
 * with no decimal digits, and GetAnswer parses the text as a double and truncates it to a whole
 * number.
 */
using System;
using NRosa.Core.Model.Data;
using Synotec.Mobile.Pages.FormWidgets;
using NRosa.Form.Api;
using Synotec.Mobile.UI;
using Synotec.Common.Utils;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class IntegerWidgetPR : TextWidgetPresenter<IntegerVWidget>
    {
        public IntegerWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
        {
            
        }

        protected override void InitialiseView()
        {
            base.InitialiseView();
            VView.Answer.MaxLength = 15;
            // Zero decimal digits are allowed, unlike the decimal widget's precision-driven limit.
            VView.Answer.MaxDecimalFragments = 0;
        }

        protected override string GetAnswerHint()
        {
            var hint = base.GetAnswerHint();
            if (hint.HasValue()) return hint;
            return VirtualUI.T.IntegerHint;
        }

        public override IAnswerData GetAnswer()
        {
            if (!VView.Answer.Text.HasValue())
            {
                return null;
            }
            try
            {
                // Parsing as a double accepts decimal text, and the cast truncates toward zero:
                // "12.7" gives 12 and "-3.9" gives -3. Text that cannot be parsed gives null.
                if (double.TryParse(VView.Answer.Text,out var retVal))
                {
                    return new IntegerData((long)retVal);
                }
                return null;
            }
            catch (Exception e)
            {
                AppConfig.Logger.Error(e, null, false, "GetAnswer");
                return null;
            }
        }

    }
}
