/*
 * Shared presenter logic for a single question widget: it builds the generic question view (title,
 * hint, header colour, horizontal sizing) and keeps cached visible, enabled and valid flags that
 * the view reads through delegates. Subclasses supply GetAnswer and ClearAnswer. Answer edits flow
 * through HandleAnswerChanged to Parent.SaveAnswer. The form pushes state changes back through
 * RefreshWidget, which updates the cached flags and redraws. InitialiseView registers the
 * presenter with its prompt and Dispose unregisters it, so the two calls pair up over the widget's
 * lifetime.
 */
using System;
using NRosa.Form.Api;
using NRosa.Core.Model;
using Synotec.Mobile.Services;
using NRosa.Core.Model.Data;
using NRosa.Formmanager.View;
using Synotec.Common;
using Synotec.Common.Screens;
using Synotec.Mobile.UI;
using Synotec.Mobile.Pages.FormWidgets;
using System.Linq;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Utils;
using Synotec.Mobile.Presenters.Widgets;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    // Base presenter for a Form widget..
    public abstract class FormWidgetPresenter<V> : WidgetPresenterBase<FormEntryPrompt, V, FormPR>, IFormWidgetPresenter, IQuestionWidget
        where V: FormVWidget, new()
    {
        /// <summary>
        /// Font sizes are captured once from the current style here and applied when InitialiseView
        /// styles the title and hint; _AnswerFontSize is not read in this class.
        /// </summary>
        protected int _QuestionFontSize_M;
        protected int _HelpFontSize_M;
        protected int _AnswerFontSize;

        // we need to store these as we need them before the UI component is actually created..
        protected bool _isModelVisible;
        protected bool _isModelEnabled;
        protected bool _isModelValid;

        /// <summary>
        /// Any valid widgets that need to process user input.
        /// </summary>
        public abstract IAnswerData GetAnswer();
        public abstract void ClearAnswer();

        /// <summary>
        /// ctor()
        /// </summary>
        protected FormWidgetPresenter(FormEntryPrompt model, FormPR parent)
            : base(model, parent)
        {
            _QuestionFontSize_M = VirtualUI.S.FontSize_M;
            _HelpFontSize_M = VirtualUI.S.FontSize_S;
            _AnswerFontSize = VirtualUI.S.FontSize_M;

            _isModelValid = true; // will be updated straight after creation which happens afterwards..
            // Enabled and visible are read from the form controller before the view exists,
            // because the view's VisibleFn is bound to IsVisible, which returns this cached value.
            _isModelEnabled = !Parent.FormController.IsIndexReadonly(Model.FormIndex);
            _isModelVisible = Parent.FormController.IsIndexRelevant(Model.FormIndex);
        }

        /// <summary>
        /// Assigns VView and binds its delegates, so other members that use VView need this to have
        /// run first; title and help text are computed on each UI update rather than stored.
        /// </summary>
        protected override void InitialiseView()
        {
            // 1. create the generic ui..
            var fwV = new V()
            {
                Name = Model.DataName
            };
            VView = fwV;
            fwV.VisibleFn = IsVisible;

            // Get options from form (which could be from the instance)..
            fwV.HeaderLayout.BgColor = Model.BgColor;

            // Add the text label..
            if (SharedUtils.HasValue(Model.LongTextRaw))
            {
                // The title is a delegate so a QuestionText refresh can re-read it; GetTitle adds
                // a trailing asterisk to required questions.
                fwV.TitleText.TextFn = delegate (VTextControl v) { return GetTitle(); };
                ScreenDesignUtils.ApplyDesignStyle(fwV.TitleText, Model.LabelStyle, _QuestionFontSize_M, 2);
            }
            else
            {
                // Excluded rather than emptied, so the label takes no space when the prompt has no
                // question text.
                fwV.TitleText.Excluded = true;
            }

            // Add the hint text (if present)..
            if (SharedUtils.HasValue(Model.HelpTextRaw))
            {
                fwV.HelpText.TextFn = delegate (VTextControl v) { return Model?.HelpText; };
                ScreenDesignUtils.ApplyDesignStyle(fwV.HelpText, Model.HintStyle, _HelpFontSize_M, 1);
            }
            else
            {
                fwV.HelpText.Excluded = true;
            }

            // if we're horizontal, ignore setting of parent FlexLayout and set our own size..
            if (DisplayHorizontal)
            {
                // The question takes 60% of the row on wide devices and 50% otherwise; AnswerWidth
                // gives the remainder to the answer controls.
                fwV.QuestionLayout.Flex.Width = VirtualUI.D.IsWide ? 0.6f : 0.5f;
            }

            // Registration lets the prompt route state changes to IQuestionWidget.RefreshWidget;
            // Dispose undoes it.
            Model.Register(this);
        }

        
        public FormVWidget GetVWidget()
        {
            return this.VView;
        }

        // builds the question for this widget into HTML..
        public String GetTitle()
        {
            if (Model != null)
            {
                return Model.IsRequired ? Model.LongText + " *" : Model.LongText;
            }
            return String.Empty;
        }

        public int RepeatCount
        {
            get
            {
                // Counts the siblings under the prompt's parent tree element that share this
                // question's data name after RemoveInternal, so three repeated instances give 3; a
                // null Model gives 0.
                return Model?.mTreeElement.Parent.GetChildrenWithName(FormulaUtils.RemoveInternal(Model?.DataName)).Count ?? 0;
            }
        }

        protected virtual bool IsVisible(VVisualElement v = null)
        {
            return _isModelVisible;
        }

        protected virtual bool IsEnabled(VVisualElement v = null)
        {
            return _isModelEnabled;
        }

        protected virtual Size ButtonSize
        {
            get
            {
                // Buttons shrink only when DisplaySmall holds, that is, a horizontal layout on a
                // non-tablet device.
                return (!this.DisplaySmall ? Size.Medium : Size.Small);
            }
        }

        protected virtual bool DisplaySmall
        {
            get
            {
                return (this.DisplayHorizontal && !VirtualUI.D.IsTablet);
            }
        }

        protected virtual bool DisplayHorizontal
        {
            get
            {
                // Comparing with true turns a null Model into false.
                return Model?.LayoutHorizontal(VirtualUI.D.IsTablet) == true;
            }
        }

        protected float AnswerWidth
        {
            get
            {
                // For example, a horizontal layout on a wide device sets Flex.Width to 0.6, which
                // leaves 0.4 for the answer.
                return 1 - VView.QuestionLayout.Flex.Width;
            }
        }

        public virtual void Validate()
        {
            if (Model == null || Parent == null)
            {
                return;
            }

            if (Parent != null)
            {
                // Asks the parent to check the current answer; any result other than OK marks the
                // widget invalid.
                AnswerValidationResult res = Parent.ValidateAnswer(Model.FormIndex, GetAnswer());
                _isModelValid = (res == AnswerValidationResult.OK);
                if (_isModelValid)
                {
                    // A valid result always resets the header colour, which clears any earlier
                    // validation highlight.
                    SetUIValidationState();
                    return;
                }
                else if (ValidateConstraintsInline)
                {
                    // In inline mode the constraint message shows at once and the header is
                    // recoloured; otherwise only _isModelValid changes and the header keeps its
                    // colour.
                    Parent.ShowConstraintMessage(Parent.FormController.GetQuestionPrompt(Model.FormIndex), res);
                    SetUIValidationState();
                }
            }
        }

        protected virtual bool ValidateConstraintsInline
        {
            get
            {
                // A null current page gives false, so inline validation applies only when a page
                // exists and its mode is Inline.
                return Parent.FormController.CurrentPage?.ValidationMode == NRosa.Core.Model.ValidationMode.Inline;
            }
        }

        // this will be called by the widget after a refresh - which could be triggered by the user so we need to let the form know about the new answer..
        public virtual void HandleAnswerChanged()
        {
            // ignore the even returned for the answer we've just modified..
            IgnoreDataChange = true;
            // Validation is requested only in inline mode; the view is redrawn after the save so
            // it reflects the new answer.
            Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
            IgnoreDataChange = false;

            VView.UpdateUI();
        }
        protected bool IgnoreDataChange { get; set; }

        // called when this widget is changed as part of a form widget refresh..
        void IQuestionWidget.RefreshWidget(FormElementStateChange changeFlag)
        {
            if (Parent == null)
            {
                return;
            }

            try
            {
                // Exceptions from subclass refresh logic are reported as a critical error instead
                // of propagating to the caller.
                RefreshWidget(changeFlag);
            }
            catch (Exception ex)
            {
                Parent?.ShowCriticalError(ex.Message, ex);
            }
        }

        public virtual void RefreshWidget(FormElementStateChange changeFlag)
        {
            if (changeFlag == FormElementStateChange.Relevant)
            {
                // Relevance and read-only state are re-read from the controller, because the
                // change flag only says which kind of state changed.
                _isModelVisible = Parent.FormController.IsIndexRelevant(Model.FormIndex);
                VView.UpdateUI();
            }

            else if (changeFlag == FormElementStateChange.Invalid)
            {
                // Invalid and Valid recolour the header only on an actual transition, so repeated
                // notifications do nothing.
                if (_isModelValid == false) return; // no state change..
                _isModelValid = false;
                SetUIValidationState();
            }
            else if (changeFlag == FormElementStateChange.Valid)
            {
                if (_isModelValid == true) return; // no state change..
                _isModelValid = true;
                SetUIValidationState();
            }
            else if (changeFlag == FormElementStateChange.Enabled)
            {
                _isModelEnabled = !Parent.FormController.IsIndexReadonly(Model.FormIndex);
                VView.UpdateUI();
            }
            else if (changeFlag == FormElementStateChange.QuestionText)
            {
                VView.TitleText.UpdateUI();
            }
            else if (changeFlag == FormElementStateChange.HintText)
            {
                VView.HelpText.UpdateUI();
            }
        }

        protected virtual void SetUIValidationState()
        {
            // Invalid widgets use the style's validation background, and valid ones restore the
            // prompt's own colour.
            VView.HeaderLayout.BgColor = _isModelValid ? Model.BgColor : VirtualUI.S.Color_ValidationBg;
        }

        public override String ToString()
        {
            return GetType().Name + " - TextID: " + Model?.TextID;
        }

        // i.e. get new answers from parent, retrieve mode, etc.
        public virtual bool IsFilteringData
        {
            get
            {
                return _isFilteringData;
            }
            protected set
            {
                // if we're going from true to false..
                if (_isFilteringData && !value)
                {
                    // A wait event is recorded only on the true to false transition, marking the
                    // end of a filter operation when a recorder is configured.
                    AppConfig.Recorder?.RecordWaitForPresenterEvent(new WaitForPREventInfo(WaitForPREventInfo.WaitType.Filter, GetType()));
                }
                _isFilteringData = value;
            }
        }
        private bool _isFilteringData;

        public override void Dispose()
        {
            Model?.Unregister();
            base.Dispose();
        }
    }
}
