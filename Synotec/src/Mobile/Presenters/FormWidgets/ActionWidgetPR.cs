/*
 * Shows a form question as five button slots, each tied by index to a model interaction, colour
 * and style. A tap passes that slot's interaction to the parent form. The answer is the callback's
 * result if it has one, else the result attribute if set, else the button's label. The answer
 * lives in _answerText: the constructor seeds it from the model, SetActionResult saves it and
 * ClearAnswer nulls it. Size, margin, text and visibility are given as delegates, so they follow
 * the model's current state.
 */
using System.Linq;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;

using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api.Interface.Elements;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    //--------------------------------------------------------------------------------
    // Action widget (buttons)
    //--------------------------------------------------------------------------------
    public class ActionWidgetPR : FormWidgetPresenter<ActionVWidget>, IGetsExternalData
    {
        /// <summary>
        /// Number of button slots built by InitialiseView. Each slot index also reads
        /// Model.BtnColors and Model.BtnStyles, so those need at least this many entries.
        /// </summary>
        const int MAXBTNS = 5;
        /// <summary>
        /// Current answer. Null or empty means unanswered, and GetAnswer then returns null.
        /// </summary>
        string _answerText;

        //--------------------------------------------------------------------------------
        public ActionWidgetPR(NRosa.Form.Api.FormEntryPrompt model, FormPR parent)
            : base(model, parent)
        {
            IsWaitingForData = false;
            _isModelEnabled = !Model.IsReadOnlyIgnoreForce;
            _answerText = Model.AnswerText;
        }

        //--------------------------------------------------------------------------------
        protected override void InitialiseView()
        {
            base.InitialiseView();

            var flexColumns = Model.FormElement.GetAttributeValueBool("flexCols");
            VView.CreateLayout(DisplayHorizontal, flexColumns);
            // The header keeps a 44-unit minimum height only while a title or help text is shown;
            // otherwise it returns NaN.
            VView.HeaderLayout.Flex.MinHeightFn =(() => (VView?.TitleText?.Text.HasValue()==true || VView?.HelpText?.Text.HasValue()==true) ? 44 : float.NaN);
            var minWidth = ButtonSize == Size.Small ? 38 : 48;

            for (var i = 0; i < MAXBTNS; i++)
            {
                // Copy of the loop counter, so each Tapped lambda captures its own slot index
                // rather than the shared loop variable.
                int idx = i;
                // In a vertical list with exactly one visible button, that button is 500 wide.
                // With flexCols set it also gets 10-unit side margins instead of 4. Every other
                // case leaves the width NaN.
                var vbtn = new VButton
                {
                    Flex = { MinWidth = minWidth, WidthFn =(() => DisplayHorizontal || VView.Buttons.Children.Count(b => b.Visible)!=1 ? float.NaN : 500), MarginFn =(() => (!DisplayHorizontal && flexColumns && VView.Buttons.Children.Count(b => b.Visible)==1) ? FlexExtensions.LeftRight(10) : FlexExtensions.LeftRight(4)) },
                    TextFn =(v) => Model.GetBtnText(v.Index),
                    BgColor = Model.BtnColors[i], VisibleFn = ButtonVisible,
                    EnabledFn =(v) => !Model.IsReadOnlyIgnoreForce,
                    Size = ButtonSize, Index = idx,
                    Tapped = () => ButtonTapped(idx),
                };
                vbtn.ApplyDesignStyle(Model.BtnStyles[i]);

                // In a plain vertical layout, hidden slots are cloaked rather than removed and
                // take zero minimum width. When the display is not wide, hidden slots grow with
                // factor 1 at width 1.1 and visible ones do not grow. On wide displays growth is
                // off and width is 0.2.
                if (!DisplayHorizontal && !flexColumns)
                {
                    vbtn.Flex.GrowFn =(() => VirtualUI.D.IsWide ? 0 : ButtonVisible(vbtn) ? 0 : 1);
                    vbtn.Flex.WidthFn =(() => VirtualUI.D.IsWide ? 0.2f : ButtonVisible(vbtn) ? float.NaN : 1.1f);
                    vbtn.VisibilityFn =(v) => ButtonVisible(v) ? Visibility.Visible : Visibility.Cloaked;
                    vbtn.Flex.MinWidthFn =(() => ButtonVisible(vbtn) ? minWidth : 0);
                }

                VView.Buttons.Add(vbtn);
            }

            // The result label shows _answerText, but only when showResult is set and there is an
            // answer.
            VView.Result.Set(visibleFn:ResultVisible, textFn:(_)=>_answerText);
        }

        //--------------------------------------------------------------------------------
        public bool IsWaitingForData { get; set; }
        /// <summary>
        /// Fixed answer from the result attribute; it is empty when the attribute is absent.
        /// </summary>
        public string ResultValue { get { return Model.FormElement.Attributes.ContainsKey("result") ? Model.FormElement.Attributes["result"] : string.Empty; } }
        /// <summary>
        /// Passed by SetActionResult to the parent's SaveAnswer.
        /// </summary>
        public bool AlwaysTrigger { get { return Model.FormElement.GetAttributeValueBool("alwaysTrigger"); } }

        //--------------------------------------------------------------------------------
        protected bool ResultVisible(VVisualElement v)
        {
            return Model != null && Model.FormElement.GetAttributeValueBool("showResult") && !string.IsNullOrEmpty(_answerText);
        }

        //--------------------------------------------------------------------------------
        public string ButtonText(int position)
        {
            return Model?.GetBtnText(position);
        }

        //--------------------------------------------------------------------------------
        public bool ButtonVisible(VVisualElement v)
        {
            // The cast assumes v is a VButton; its Index picks both the interaction and the label.
            var idx = (v as VButton).Index;
            // In history view only page-jump buttons can show, and not those whose target screen
            // is ":repnew:".
            if (Parent?.IsHistoryViewMode == true)
            {
                var intrx = Model.Interactions[idx];
                if (intrx.InteractionType != InteractionType.JumpPage)
                    return false;

                if (intrx.InteractScreen == ":repnew:")
                    return false;
            }

            // Otherwise a slot is visible only when the model gives it non-empty text, which keeps
            // unused slots hidden.
            return ButtonText(idx).HasValue();
        }

        //--------------------------------------------------------------------------------
        public void ButtonTapped(int idx)
        {
            // The callback result wins if non-empty. For example, a result "X" is stored as "X".
            // With an empty result, a set result attribute is stored, else the button's label.
            Parent.HandleInteraction(Model.Interactions[idx], Model.FormIndex, (result) =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    SetActionResult(result);
                    return;
                }
                var ret = ButtonText(idx);
                if (ResultValue.HasValue())
                {
                    ret = ResultValue;
                }
                SetActionResult(ret);
            });
        }

        //--------------------------------------------------------------------------------
        void SetActionResult(string result)
        {
            _answerText = result;
            // IgnoreDataChange is true only while the parent saves. The result label is refreshed
            // after the flag is reset.
            IgnoreDataChange = true;
            Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, AlwaysTrigger);
            IgnoreDataChange = false;
            VView.Result.UpdateUI();
        }

        //--------------------------------------------------------------------------------
        public override void ClearAnswer()
        {
            // Nulling the answer makes GetAnswer return null and hides the result label.
            _answerText = null;
            HandleAnswerChanged();
        }

        //--------------------------------------------------------------------------------
        public override IAnswerData GetAnswer()
        {
            if (!string.IsNullOrEmpty(_answerText))
                return new StringData(_answerText);

            return null;
        }

        //--------------------------------------------------------------------------------
        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            base.RefreshWidget(changeFlag);

            // Buttons are redrawn only for data or button-text changes, since their text and
            // visibility come from the model.
            if (changeFlag.In(FormElementStateChange.Data, FormElementStateChange.ButtonText))
            {
                VView.Buttons.UpdateUI();
            }
        }
    }
}
