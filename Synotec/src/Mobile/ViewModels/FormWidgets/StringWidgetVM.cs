/*
 * A view model for a free-text question. Answer_Text holds the text and saves every change to the
 * parent form at once, while appearance hints choose the format, the placeholder hint and the line
 * count. The view calls OnEditStarted and OnEditEnded around typing. While editing, IsValid
 * notifications are held back and inline constraint validation is requested. On edit end, a
 * held-back IsValid change is released, and an invalid answer is checked by the parent, which
 * shows its constraint message. IgnoreDataChange keeps the Changed refresh caused by a save from
 * reloading the text.
 */
using System;
using System.Text.RegularExpressions;
using Synotec.Common;
using Synotec.Mobile.UI;
using ServiceStack.Text;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using NRosa.Form.Api.Constants;
using Synotec.Mobile.i18n;
using NRosa.Mobile.App;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public class StringWidgetVM : QuestionWidgetVM {
        private bool _editInProgress = false;
        private bool _isValidChangedWhileEditing = false;
        protected string _AnswerText;
        public StringWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent) {
            this.Model.DisplayCulture = System.Globalization.CultureInfo.CurrentUICulture;
            this._AnswerText = this.Model.AnswerText;
        }
        
        public bool Answer_Enabled { 
            get {
                // A null model gives false here, because null == false is false.
                return this.Model?.IsReadOnly == false;
            }
        }

        public bool Answer_Visible {
            get {
                return this.Model.AppearanceHint == null 
                        || !this.Model.AppearanceHint.Contains("islabel");
            }
        }

		public string Answer_Text { 
		    get { 
		        return this._AnswerText; 
		    } 
		    set {
		        if (this.Model == null) {
		            return;
		        }
                // Unchanged text saves nothing. During SaveAnswer, IgnoreDataChange makes the
                // resulting Changed refresh return early instead of overwriting _AnswerText from
                // the model. Inline constraint validation is requested only while an edit is in
                // progress.
                if (this._AnswerText != value) {
                    this._AnswerText = value;
                    RaisePropertyChanged("Answer_Text");       
                    this.IgnoreDataChange = true;
		            this.ParentVM.SaveAnswer(this.GetAnswer(), 
		                this.Model.FormIndex, 
		                this.ValidateConstraintsInline && _editInProgress, false, false, false);
                    this.IgnoreDataChange = false;
                }
			} 
		}

        public virtual string Answer_Hint {
            get {
                // Read-only fields show no hint. An explicit placeholder comes before any
                // format-specific hint.
                if (this.Model.IsReadOnly) {
                    return string.Empty;
                } else if (!string.IsNullOrEmpty(this.Model.PlaceholderText)) {
                    return this.Model.PlaceholderText;
                } else if (this.AnswerFormat == StringFormat.EmailAddress) {
                    return AppStrings.Current.EmailHint;
                } else if (this.AnswerFormat == StringFormat.LocalPhone) {
                    return AppStrings.Current.LocalPhoneHint;
                } else if (this.AnswerFormat == StringFormat.InternationalPhone) {
                    return AppStrings.Current.IntlPhoneHint;
                } else if (this.AnswerFormat == StringFormat.WebAddress) {
                    return AppStrings.Current.WebAddressHint;
                } else {
                    return AppStrings.Current.TextHint;
                }
            }
        }

        /// <summary>
        /// Matching is by substring, and the first match in this order wins; for example, "email
        /// address web address" gives EmailAddress.
        /// </summary>
        public static StringFormat GetStringFormat(string appear) {
            if (string.IsNullOrEmpty(appear)) {
                return StringFormat.None;
            } else if (appear.Contains("email address")) {
                return StringFormat.EmailAddress;
            } else if (appear.Contains("local phone")) {
                return StringFormat.LocalPhone;
            } else if (appear.Contains("international phone")) {
                return StringFormat.InternationalPhone;
            } else if (appear.Contains("web address")) {
                return StringFormat.WebAddress;
            } else if (appear.Contains("custom format")) {
                return StringFormat.Custom;
            } else {
                return StringFormat.None;
            }
        }

        public StringFormat AnswerFormat {
            get {
                return StringWidgetVM.GetStringFormat(this.Model.AppearanceHint);
            }
        }

        /// <summary>
        /// A "numlines" above 1 is used as set. Otherwise the count of lines in the text, at
        /// most 10, is used, and at least 1: "a\nb" gives 2 lines, unset and empty gives 1.
        /// </summary>
        public int NumLines {
            get {
                int lines = this.Model.FormElement.GetAttributeValueInt("numlines", -1);
                if (lines <= 1) {
                    int newLinesCount = Regex.Matches(this.Answer_Text ?? string.Empty, "(\r\n)|(\r)|(\n)").Count;
                    newLinesCount = Math.Min(10, newLinesCount + 1);
                    lines = Math.Max(lines, newLinesCount);
                }
                return (lines <= 0) ? 1 : lines;
            }
        }

        public int MaxLength {
            get {
                // Gives -1 when the attribute is absent.
                return this.Model.FormElement.GetAttributeValueInt("maxlength", -1);
            }
        }

        public bool DisablePredictiveSpelling {
            get {
                return this.Model?.FormElement.GetAttributeValueBool("disablePredictiveSpelling") == true;
            }
        }

        public override void ClearAnswer() {
			// Going through the setter saves the cleared value when it differed, before the edit
			// flags are reset.
			this.Answer_Text = null;
			_editInProgress = _isValidChangedWhileEditing = false;
			base.ClearAnswer();
			
	    }
        public override IAnswerData GetAnswer() {
	        // Whitespace-only text counts as no answer, though Answer_Text keeps it.
	        if (!string.IsNullOrWhiteSpace(this.Answer_Text)) {
	            return new StringData(this.Answer_Text);
	        }
	        return null;
		} 
		
		public void OnEditStarted() {
		    _editInProgress = true;
		}
		
		public void OnEditEnded() {
		    _editInProgress = false;
		    // A held-back IsValid change is released only once editing has ended, so the view's
		    // validity state does not flicker while the user types.
		    if (_isValidChangedWhileEditing && this.Model != null) {
		        RaisePropertyChanged("IsValid");    
		    }
		    _isValidChangedWhileEditing = false;
		    if (!this.IsValid && this.ParentVM != null) {
	        	var result = this.ParentVM.ValidateAnswer(this.Model.FormIndex, this.GetAnswer());
		        if (result != AnswerValidationResult.NoError){
		            this.ParentVM.ShowConstraintMessage(this.Model, result);    
		        }
		    }
		}

        public override void RaisePropertyChanged(string propertyName) {
            // During an edit, IsValid is recorded instead of raised; OnEditEnded raises it later.
            // All other properties pass straight through.
            if (propertyName == "IsValid" && _editInProgress) {
                _isValidChangedWhileEditing = true;
                return;
            }
            base.RaisePropertyChanged(propertyName);
        }

        public override void FocusWidget() {
            // Both flags are cleared first so this IsValid notification is raised at once. Editing
            // is then marked as started, so later IsValid changes are held until OnEditEnded.
            _isValidChangedWhileEditing = _editInProgress = false;
            this.RaisePropertyChanged("IsValid");
            _editInProgress = true;
            base.FocusWidget();
        }

        public override void RefreshWidget(FormElementStateChange changeFlag) {
            switch (changeFlag) {
                // Changed reloads the text from the model unless it comes from this widget's own
                // save, and it does not reach the base; every other change is passed to the base.
                case FormElementStateChange.Changed:
                    if (this.IgnoreDataChange) {
                        return;
                    }
                    this._AnswerText = this.Model.AnswerText;
                    RaisePropertyChanged("Answer_Text");
                    break;
                default:
                    base.RefreshWidget(changeFlag);
                    break;
            }
        }
    }
}
