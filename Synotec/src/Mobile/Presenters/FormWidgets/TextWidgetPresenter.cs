/*
 * Base presenter for text-entry questions. It places one answer box, either right-aligned in the
 * header or full width below it, and saves on every text change. An edit flag is set when editing
 * starts and cleared when editing ends or the answer is cleared. While the flag is set, inline
 * constraint checks can run, if enabled, and RefreshWidget drops Valid and Invalid updates.
 * IgnoreDataChange brackets each save so the resulting refresh does not overwrite the box.
 */
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using NRosa.Form.Api;
using System;
using static Synotec.Mobile.UI.VirtualUI;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public abstract class TextWidgetPresenter<V> : FormWidgetPresenter<V> where V : FormVWidget, ITextVWidget, new()
    {
        private bool _editInProgress;
        public TextWidgetPresenter(FormEntryPrompt model, FormPR parent) : base(model, parent)
        {
            // Set before the box is first filled from Model.AnswerText, so that text is produced
            // under the user's UI culture.
            Model.DisplayCulture = System.Globalization.CultureInfo.CurrentUICulture;
        }

        protected override void InitialiseView()
        {
            base.InitialiseView();
            var answerBox = VView.GetAnswerBox();
            // The placeholder, visibility and enabled state are callbacks on the model, so they
            // follow later read-only changes. The box hides when the appearance hint contains
            // "islabel".
            answerBox.Set(text: Model.AnswerText,
                   placeholderFn: v => (Model != null && Model.IsReadOnly == false) ? GetAnswerHint() : null,
                   fontSize: _AnswerFontSize,
                   textChanged: _ => { SetAnswer(); },
                   editStarted: OnEditStarted,
                   editEnded: OnEditEnded,
                   maxLength: Model.FormElement.GetAttributeValueInt("maxlength", -1),
                   disablePredictiveSpelling: Model?.FormElement.GetAttributeValueBool("disablePredictiveSpelling") ?? false,
                   visibleFn: v => Model?.AppearanceHint == null || !Model.AppearanceHint.Contains("islabel"),
                   enabledFn: v => Model?.IsReadOnly == false);
            // In horizontal mode the box goes into the header at AnswerWidth, right-aligned.
            // Otherwise it is wrapped in a full-width layout appended below the header.
            if (DisplayHorizontal)
            {
                answerBox.Flex.Width = AnswerWidth;
                answerBox.Flex.Margin = 4.All();
                answerBox.TextAlign = Align.Right;
                VView.HeaderLayout.Add(answerBox);
            }
            else
            {
                answerBox.Flex.Width = 1f;
                answerBox.Flex.Padding = 10.All();
                VView.Add(new VLayout { Flex = { Width = 1f }, Children = { answerBox } });
            }
        }

        protected virtual string GetAnswerHint()
        {
            // Read-only questions get an empty hint, and the placeholder callback gives them null;
            // subclasses can override this for other hints.
            if (Model.IsReadOnly)
                return string.Empty;
            if (Model.PlaceholderText.HasValue())
                return Model.PlaceholderText;
            return null;
        }

        public override void ClearAnswer()
        {
            VView.GetAnswerBox().Text = null;
            // Reset before HandleAnswerChanged so the clear is not treated as typing by SetAnswer
            // or RefreshWidget.
            _editInProgress = false;
            HandleAnswerChanged();
        }
        
        protected void SetAnswer()
        {
            if (Model == null) return;
            IgnoreDataChange = true;
            // Inline constraint checks run only while the edit flag is set, so a save made outside
            // an edit skips them.
            Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline && _editInProgress);
            IgnoreDataChange = false;
        }

        public void OnEditStarted()
        {
            // Left alignment while editing applies only to an enabled box in the header;
            // OnEditEnded restores the right alignment.
            _editInProgress = true;
            var answerBox = VView.GetAnswerBox();
            if (DisplayHorizontal && answerBox.Enabled)
                answerBox.TextAlign = Align.Left;
        }

        public void OnEditEnded()
        {
            _editInProgress = false;
            var answerBox = VView.GetAnswerBox();
            if (DisplayHorizontal && answerBox.Enabled)
                answerBox.TextAlign = Align.Right;
            // Validates only after the flag is cleared, so the Valid or Invalid refresh this
            // causes is not dropped by RefreshWidget.
            Validate();
        }

        public override void RefreshWidget(NRosa.Core.Model.FormElementStateChange changeFlag)
        {
            // Mid-edit validity updates are ignored so typing is not interrupted; New_QUESTION and
            // other flags still pass through.
            if (_editInProgress && changeFlag.In(
                NRosa.Core.Model.FormElementStateChange.Valid,
                NRosa.Core.Model.FormElementStateChange.Invalid))
                return;
            if (changeFlag == NRosa.Core.Model.FormElementStateChange.New_QUESTION)
            {
                if (IgnoreDataChange) return;
                // Copies the model's text into the box when the change came from elsewhere; the
                // widget's own saves are skipped through IgnoreDataChange.
                VView.GetAnswerBox().Text = Model.AnswerText;
                return;
            }
            base.RefreshWidget(changeFlag);
        }
    }
}
