/*
 * A view model for a workflow step question that offers up to three buttons and is shown only when
 * the form reports it as the current step. IsCurrentStep evaluates a STEP-ISCURRENT formula once
 * and caches the result. Pressing a button records the choice in the parent's StepResult and saves
 * it, and a widget rebuilt for the current step restores its selection from that StepResult.
 */
using Synotec.Common;
using Synotec.Common.Logging;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.FormHelpers;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using NRosa.Form.Api.Constants;
using ServiceStack.Text;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public class StepWidgetVM : QuestionWidgetVM {
        private bool? _isCurrentStep;

        public StepWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent) {
            // A non-current step shows its stored answer. The current step starts with no
            // selection and restores from StepResult only when the result belongs to this step's
            // DataName; if no button text matches, Answer_Text is set but SelectedIndex stays -1.
            if (!this.IsCurrentStep) {
		        this.Answer_Text = this.Model.AnswerText;
	        } else {
		        this.SelectedIndex = -1;
	        	if (this.ParentVM.StepResult != null 
	                && this.ParentVM.StepResult.StepName == this.Model.DataName) {
		            this.Answer_Text = this.ParentVM.StepResult.Result;
		            for (int i = 0; i < 3; i++) {
		                if (this.Model.GetBtnText(i) == this.ParentVM.StepResult.Result) {
		                    this.SelectedIndex = i;
		                    break;
		                }
		            }
		        }    	
	        }
        }

        public override bool IsVisible {
            get {
                if (this.Model == null) {
                    return false;
                }
                // If all three button texts are empty, the step is hidden.
                if (!(this.ButtonVisible(0) || this.ButtonVisible(1) || this.ButtonVisible(2))) {
                    return false;
                }
                return this.IsCurrentStep && base.IsVisible;
            }
            set {
                base.IsVisible = value;
            }
        }

        public bool IsCurrentStep {
            get {
                if (!_isCurrentStep.HasValue) {
                    // The result is cached for the widget's lifetime, so a change of the current
                    // step is seen only by a new widget instance.
                    _isCurrentStep = this.Model.EvalFormulaBool(string.Format("STEP-ISCURRENT('{0}')", this.Model.DataName));
                }
                return _isCurrentStep.Value;
            }
        }

        public string ButtonText(int position) {
            return this.Model.GetBtnText(position);
        }

        public bool ButtonVisible(int position) {
            return !string.IsNullOrEmpty(this.ButtonText(position));
        }

        public string Answer_Text { get; private set; }
        public int SelectedIndex { get; private set; }
        /// <summary>
        /// Negative indices are ignored. IgnoreDataChange is held true only for the duration of
        /// SaveAnswer, so change notifications caused by this save can be told apart from outside
        /// changes.
        /// </summary>
        public virtual void Button_Execute(object parameter) {
            var index = (int)parameter;
            if (index < 0) {
                return;
            }
            this.SelectedIndex = index;
            this.Answer_Text = this.Model.GetBtnText(index);
            this.ParentVM.StepResult = new FormStepResult {
                Result = this.Answer_Text,
                StepName = this.Model.DataName
            };
            this.IgnoreDataChange = true;
            this.ParentVM.SaveAnswer(this.GetAnswer(), this.Model.FormIndex, 
                this.ValidateConstraintsInline, false, true, false);
            this.IgnoreDataChange = false;
            RaisePropertyChanged("SelectedIndex");
        }

        /// <summary>
        /// Does nothing, so a clear request leaves the chosen button and Answer_Text in place.
        /// </summary>
        public override void ClearAnswer() {
        }

        public override IAnswerData GetAnswer() {
            if (!string.IsNullOrEmpty(this.Answer_Text)) {
                return new StringData(this.Answer_Text);
            } else {
                return null;
            }
        }

        public override void RefreshWidget(FormElementStateChange changeFlag) {
	        if (changeFlag == FormElementStateChange.Enabled) {
	            RaisePropertyChanged("IsUnlocked");
	            RaisePropertyChanged("IsVisible");
	        }
	        base.RefreshWidget(changeFlag);
        }
    }
}
