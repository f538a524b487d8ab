/*
 * Turns a decimal form field's typed text into answer data. InitialiseView limits the input box to
 * 15 characters and, when the field has a numeric "precision" attribute, to that many decimal
 * digits. GetAnswer parses the text in a culture-aware way.
 */
using System;
using NRosa.Core.Model.Data;
using Synotec.Mobile.Pages.FormWidgets;
using NRosa.Form.Api;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class DecimalWidgetPR : TextWidgetPresenter<DecimalVWidget>
    {
        public DecimalWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
        {
            
        }

        protected override void InitialiseView()
        {
            base.InitialiseView();
            // -1 is the value passed when no digit count applies, for example when precision is
            // "Any" or absent.
            var fragSize = -1;
            var hasMaxFragSize = false;
            if (Model.FormElement.Attributes.ContainsKey("precision"))
            {
                var precision= Model.FormElement.Attributes["precision"];
                // The flag is needed because TryParse sets fragSize to 0 on failure: "abc" would
                // otherwise allow 0 decimals, while "2" gives 2.
                hasMaxFragSize = precision != "Any" && int.TryParse(precision, out fragSize);
            }
            VView.Answer.MaxLength = 15;
            VView.Answer.MaxDecimalFragments = hasMaxFragSize ? fragSize : -1;
        }

        protected override string GetAnswerHint()
        {
            var hint = base.GetAnswerHint();
            // A hint from the base class takes priority, and the generic decimal hint is used only
            // when there is none.
            if (hint.HasValue()) return hint;
            return VirtualUI.T.DecimalHint;
        }

        public override IAnswerData GetAnswer()
        {
            if (!VView.Answer.Text.HasValue())
            {
                return null;
            }
            // Text that cannot be parsed is logged and treated as no answer instead of throwing to
            // the form.
            try
            {
                return DecimalData.ParseCultureSpecificText(VView.Answer.Text);
            }
            catch (Exception e)
            {
                AppConfig.Logger.Error(e, null, false, "GetAnswer");
                return null;
            }
        }
    }
}
