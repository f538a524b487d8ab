using Synotec.Common;
using Synotec.Mobile.Models.Configuration;
using Synotec.Mobile.Models.Data;
using Synotec.Mobile.ViewModels.Widgets;
using Synotec.Mobile.Workers;
using NRosa.Form.Api;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Formmanager.View;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    /// <summary>
    /// All questions inherit from this class. This class provides a shorthand for
    /// all the properties and calls a particular question has. You can feel free to 
    /// override any functions with your own implementations.
    /// 
    /// Question Contains:
    /// 
    /// Title: This
    /// may be the full question,  or an abbreviation created by the  
    /// form designer. 
    /// 
    /// Text: This is the full question, may be null. 
    /// 
    /// Hint: A hint about what to select, for instance, "Select all that
    /// apply."
    /// 
    /// Answer: The result of the user's interaction with the widget. 
    /// 
    /// Readonly: A boolean that represents whether the user can change the 
    /// value of the question.
    /// </summary>
    public abstract class QuestionWidgetVM : WidgetBaseVM<FormEntryPrompt, FormVM>, IQuestionWidget
    {
        /// <summary>
        /// WidgetAnswer() holds the data entered by the user. 
        /// <see cref="Formmanager.View.IQuestionWidget"/>
        /// </summary>
        public abstract IAnswerData GetAnswer();

        /// <summary>
        /// Returns the number of repetitions of the underlying question. 
        /// </summary>
        public int RepeatCount { get { return Model?.mTreeElement.Parent.GetChildrenWithName(Common.Utils.FormulaUtils.RemoveInternal(Model?.DataName)).Count ?? 0; } }

        /// <summary>
        /// Visibility and read-only state are read from the controller at construction; later
        /// changes arrive through RefreshWidget.
        /// </summary>
        protected QuestionWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
        {
            IsVisible = ParentVM.FormController.IsIndexRelevant(Model.FormIndex);
            IsReadOnly = ParentVM.FormController.IsIndexReadonly(Model.FormIndex);
            // Registers this widget with the prompt; Dispose undoes it with Unregister.
            Model.Register(this);
        }

        #region alert

        public virtual void Validate() { }

        /// <summary>
        /// Sets the user's answer to a null value.
        /// </summary>
        public virtual void ClearAnswer()
        {
            // Saves whatever GetAnswer returns after a subclass has emptied its state, so
            // overrides must clear their fields before calling this.
            IgnoreDataChange = true;
            ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
            IgnoreDataChange = false;
        }

        public virtual bool DisplayHorizontal { get { return Model != null && Model.LayoutHorizontal(AppConfig.DeviceInfo.IsTablet); } }

        public virtual bool DisplaySmall { get { return DisplayHorizontal && !AppConfig.DeviceInfo.IsTablet; } }

        protected virtual bool ValidateConstraintsInline { get { return ParentVM.FormController.CurrentPage != null && ParentVM.FormController.CurrentPage.ValidationMode == ValidationMode.Inline; } }

        #endregion

        #region Header Text

        public bool HasHeaderText { get { return QuestionText_Visible || HelpText_Visible; } }

        /// <summary>
        /// Required questions get a trailing " *", but only when text is shown, so an empty label
        /// never shows a lone asterisk.
        /// </summary>
        public string QuestionText_Text { get { return (Model.IsRequired && QuestionText_Visible) ? $"{Model.LongText} *" : Model.LongText; } }

        public virtual bool QuestionText_Visible { get { return !string.IsNullOrEmpty(Model.LongText); } }

        public string HelpText_Text { get { return Model.HelpText; } }

        public virtual bool HelpText_Visible { get { return !string.IsNullOrEmpty(Model.HelpText); } }

        #endregion

        protected bool IgnoreDataChange { get; set; }

        /// <summary>
        /// Each change flag refreshes only its matching bindings; the IsValid checks avoid raising
        /// a notification when nothing changed.
        /// </summary>
        public virtual void RefreshWidget(FormElementStateChange changeFlag)
        {
            if (changeFlag == FormElementStateChange.Relevant)
            {
                IsVisible = ParentVM.FormController.IsIndexRelevant(Model.FormIndex);
                RaisePropertyChanged("IsVisible");
            }
            else if (changeFlag == FormElementStateChange.Invalid)
            {
                if (IsValid)
                {
                    IsValid = false;
                    RaisePropertyChanged("IsValid");
                }
            }
            else if (changeFlag == FormElementStateChange.Valid)
            {
                if (!IsValid)
                {
                    IsValid = true;
                    RaisePropertyChanged("IsValid");
                }
            }
            else if (changeFlag == FormElementStateChange.Enabled)
            {
                IsReadOnly = ParentVM.FormController.IsIndexReadonly(Model.FormIndex);
                RaisePropertyChanged("IsReadOnly");
            }
            else if (changeFlag == FormElementStateChange.QuestionText)
            {
                RaisePropertyChanged("QuestionText_Text");
            }
            else if (changeFlag == FormElementStateChange.HintText)
            {
                RaisePropertyChanged("HelpText_Text");
            }
            else if (changeFlag == FormElementStateChange.ButtonText)
            {
                RaisePropertyChanged("ButtonText_Text");
            }
            else if (changeFlag == FormElementStateChange.PlaceholderText)
            {
                RaisePropertyChanged("PlaceholderText_Text");
            }
        }

        public virtual void FocusWidget() { RaisePropertyChanged("Focus"); }
        public override string ToString() { return GetType().Name + " - TextID: " + Model.TextID; }

        /// <summary>
        /// Model is checked because Dispose may run after the model was dropped.
        /// </summary>
        public override void Dispose()
        {
            if (Model != null)
                Model.Unregister();

            base.Dispose();
        }
    }
}
