/*
 * Shows a free-text question in an answer box. The box's line count, input format and
 * predictive-spelling setting come from the form element's attributes and from its appearance
 * hint. GetInputFormat maps phrases in the appearance hint to an InputFormat. That format
 * configures the box and also chooses a default hint when the base class supplies none. GetAnswer
 * returns the box text as a string answer, or null when the text is blank.
 */
using System;
using NRosa.Core.Model;
using NRosa.Form.Api;
using Synotec.Common;
using NRosa.Core.Model.Data;
using Synotec.Mobile;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Common.Utils;
using System.Text.RegularExpressions;
using Synotec.Mobile.Presenters.FormWidgets;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class StringWidgetPR : TextWidgetPresenter<StringVWidget>
    {
        public StringWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
        {
        }
        protected override void InitialiseView()
        {
            base.InitialiseView();
            VView.HeaderLayout.Flex.MinHeightFn = () =>
            {
                // This checks VView for null because the height function can be called after the
                // view is gone.
                if (VView != null && (SharedUtils.HasValue(VView.TitleText.Text) || SharedUtils.HasValue(VView.HelpText.Text)))
                    return 44;
                else
                    return 0;
            };
            var answerBox = VView.Answer;
            answerBox.MinLines = GetLines();
            // A one-line box is capped at one line, and any taller box gets MaxLines 0.
            answerBox.MaxLines = GetLines() == 1? 1: 0;
            answerBox.InputFormat = GetInputFormat(Model.AppearanceHint);
            // When Model is null, the null-conditional chain falls back to false.
            answerBox.DisablePredictiveSpelling = Model?.FormElement.GetAttributeValueBool("disablePredictiveSpelling") ?? false;
        }
        protected override string GetAnswerHint()
        {
            var hint = base.GetAnswerHint();
            // A hint from the base class takes priority, and the format-specific hints only fill
            // in when it is empty.
            if (SharedUtils.HasValue(hint))
                return hint;

            var inputFormat = GetInputFormat(Model.AppearanceHint);
            if (inputFormat == InputFormat.EmailAddress)
                return VirtualUI.T.EmailHint;
            else if (inputFormat == InputFormat.LocalPhone)
                return VirtualUI.T.LocalPhoneHint;
            else if (inputFormat == InputFormat.InternationalPhone)
                return VirtualUI.T.IntlPhoneHint;
            else if (inputFormat == InputFormat.WebAddress)
                return VirtualUI.T.WebAddressHint;
            else
                return VirtualUI.T.TextHint;
        }
        protected InputFormat AnswerFormat
        {
            get
            {
                return GetInputFormat(Model.AppearanceHint);
            }
        }

        /// <summary>
        /// The phrases are case-sensitive substring matches checked in a fixed order, so the first
        /// match wins: a hint containing both "email address" and "web address" gives EmailAddress.
        /// A null or empty hint gives None.
        /// </summary>
        public static InputFormat GetInputFormat(string appearanceHint)
        {
            if (!SharedUtils.HasValue(appearanceHint))
                return InputFormat.None;
            else if (appearanceHint.Contains("email address"))
                return InputFormat.EmailAddress;
            else if (appearanceHint.Contains("local phone"))
                return InputFormat.LocalPhone;
            else if (appearanceHint.Contains("international phone"))
                return InputFormat.InternationalPhone;
            else if (appearanceHint.Contains("web address"))
                return InputFormat.WebAddress;
            else if (appearanceHint.Contains("custom format"))
                return InputFormat.Custom;
            else
                return InputFormat.None;
        }

        protected int GetLines()
        {
            // -1 stands for a missing attribute, which lets existing answer content decide the
            // height.
            int lines = Model.FormElement.GetAttributeValueInt("numlines", -1);
            // Content only counts when numlines is missing or at most 1. The count is of line
            // breaks plus one, capped at 10: "a\nb\nc" gives 3, so the box grows to 3 lines.
            if (lines <= 1 && SharedUtils.HasValue(Model.AnswerText))
            {
                var contentLines = Regex.Matches(Model.AnswerText, "(\r\n)|(\r)|(\n)");
                lines = Math.Max(lines, Math.Min(10, contentLines.Count + 1));
            }

            // With no numlines and no answer text, lines is still -1 here, so the box falls back
            // to one line.
            if (lines <= 0) return 1;
            return lines;
        }


        public override IAnswerData GetAnswer()
        {
            // Text made only of whitespace counts as no answer and yields null.
            if (!String.IsNullOrWhiteSpace(VView.Answer.Text))
                return new StringData(VView.Answer.Text);

            return null;
        }
    }
}
