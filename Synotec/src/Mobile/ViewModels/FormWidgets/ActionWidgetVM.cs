/*
 * Backs a form question that is answered by pressing one of several action buttons. Each button is
 * tied to the screen interaction at the same index in Model.Interactions. Pressing a button passes
 * that interaction to the parent form view model, and its callback supplies the answer text.
 * SetActionResult stores that text and saves it through the parent, with IgnoreDataChange raised
 * around the save. The answer is kept in Answer_Text as a plain string, and GetAnswer returns it
 * as StringData, or null when it is empty.
 */
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
	public class ActionWidgetVM : BinaryWidgetVM
	{
		#region Binding properties
		public string ResultValue
		{
			get
			{
				// Falls back to an empty string when the form element has no "result" attribute,
				// so Action_Execute can test it with IsNullOrEmpty.
				if (Model.FormElement.Attributes.ContainsKey("result"))
				{
					return Model.FormElement.Attributes["result"];
				}
				else
					return string.Empty;
			}
		}

		public bool ShowResultValue => Model.FormElement.GetAttributeValueBool("showResult");
		public bool FlexColumns => Model.FormElement.GetAttributeValueBool("flexCols");
		public bool AlwaysTrigger => Model.FormElement.GetAttributeValueBool("alwaysTrigger");
		public override bool DisplaySmall => DisplayHorizontal || !AppConfig.DeviceInfo.IsTablet;

		public string Answer_Text
		{
			get => _AnswerText;
			set
			{
				if (_AnswerText != value)
				{
					_AnswerText = value;
					RaisePropertyChanged("Answer_Text");
					// Answer_Visible is computed from Answer_Text, so its binding is notified as
					// well.
					RaisePropertyChanged("Answer_Visible");
				}
			}
		}

		private string _AnswerText;
		public bool Answer_Visible => Model != null && ShowResultValue && !string.IsNullOrEmpty(Answer_Text);
		public bool ButtonsEnabled => !Model.IsReadOnlyIgnoreForce;
		#endregion

		public ActionWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
		{
			IsWaitingForData = false;
			Answer_Text = Model.AnswerText;
			IsReadOnly = Model.IsReadOnlyIgnoreForce;
		}

		#region Action handlers

		public string ButtonText(int position) => Model.GetBtnText(position);

		public bool ButtonVisible(int position)
		{
			// In history view, only JumpPage interactions stay visible, and not one whose target
			// screen is ":repnew:"; in any other case a button shows whenever it has text.
			if (ParentVM.IsHistoryViewMode)
			{
				ScreenDesignInteraction interaction = Model.Interactions[position];
				if (interaction.InteractionType != InteractionType.JumpPage)
				{
					return false;
				}
				if (interaction.InteractScreen == ":repnew:")
				{
					return false;
				}
			}
			return !string.IsNullOrEmpty(ButtonText(position));
		}

		public void Action_Execute(int btnIndex)
		{
			// Answer precedence: a non-empty result from the interaction wins, then the element's
			// "result" attribute, then the pressed button's text. For example, a button "Done" on
			// an element with result "OK" and an empty callback result saves "OK".
			ParentVM.HandleInteraction(Model.Interactions[btnIndex], Model.FormIndex, result =>
				{
					if (string.IsNullOrEmpty(result) == false)
					{
						SetActionResult(result);
						return;
					}

					result = ButtonText(btnIndex);

					if (string.IsNullOrEmpty(ResultValue) == false)
					{
						result = ResultValue;
					}

					SetActionResult(result);
				});
		}

		// Set answer directly only when mobile does not need to do any decisions
		private void SetActionResult(string result)
		{
			Answer_Text = result;
			// IgnoreDataChange is raised only for the duration of SaveAnswer and reset right
			// after; AlwaysTrigger is passed through to the parent's save.
			IgnoreDataChange = true;
			ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, AlwaysTrigger, true);
			IgnoreDataChange = false;
		}

		public override void ClearAnswer()
		{
			Answer_Text = null;
			base.ClearAnswer();
		}

		public override IAnswerData GetAnswer()
		{
			// An empty or null answer is reported as no answer at all.
			return string.IsNullOrEmpty(Answer_Text) == false ? new StringData(Answer_Text) : null;
		}
		#endregion
	}
}
