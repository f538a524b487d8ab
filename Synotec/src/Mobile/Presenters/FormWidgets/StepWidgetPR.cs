/*
 * Shows a step question as up to three option buttons, and shows them only while the
 * STEP-ISCURRENT formula says this step is current. The constructor restores the selection in one
 * of two ways. If the step is not current, it uses the saved answer text. If it is current, it
 * uses the parent's StepResult, but only when that result names this step. Tapping a button
 * records the choice as the parent's StepResult, saves the answer with IgnoreDataChange set, and
 * recolours the buttons. GetAnswer returns the chosen text, or null when none is chosen.
 */
using System;
using NRosa.Core.Model.Data;
using NRosa.Core.Model;
using NRosa.Form.Api;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using ServiceStack;
using Synotec.Mobile.Presenters.FormWidgets;

namespace Synotec.Mobile.Presenters.FormWidgets
{
	public class StepWidgetPR : FormWidgetPresenter<StepVWidget>
	{
		/// <summary>
		/// Holds the formula result once it has been read, so the formula is evaluated at most once
		/// for each presenter.
		/// </summary>
		private bool? _isCurrentStep;

		public StepWidgetPR(FormEntryPrompt model, FormPR parent):base(model, parent)
		{
            bool isCurrent = IsCurrentStep;
            if (!isCurrent) {
                SelectedBtnText = Model.AnswerText;
            } else {
				// -1 means no button is highlighted. It stays -1 when the stored result matches
				// none of the three button texts, even though SelectedBtnText still holds that
				// result.
				SelectedIndex = -1;
				if (Parent.StepResult != null && Parent.StepResult.StepName == Model.DataName)
				{
					SelectedBtnText = Parent.StepResult.Result;
					for (int i = 0; i < 3; i++)
					{
						if (Model.GetBtnText(i) == Parent.StepResult.Result)
						{
							SelectedIndex = i;
							break;
						}
					}
				}
            }
		}
		protected override void InitialiseView()
		{
			base.InitialiseView();
			// The header keeps 44 units of height only while the title or help text has a value,
			// and collapses to 0 otherwise.
			VView.HeaderLayout.Flex.MinHeightFn = () =>
			{
				if (SharedUtils.HasValue(VView.TitleText.Text) || SharedUtils.HasValue(VView.HelpText.Text))
					return 44;
				else
					return 0;
			};

            var optionBtnsLayout = new VLayout<VButton>("OptionBtns")
            {
                Flex =
                {
                    Margin = FlexExtensions.TopBottom(4),
                },
            };

			var fontSize = VirtualUI.S.FontSize_L;
			var maxLines = 2;
			// On small displays the button text uses the small font and is limited to one line.
			if (DisplaySmall)
			{
				fontSize = VirtualUI.S.FontSize_S;
				maxLines = 1;
			}

			optionBtnsLayout.Flex.Justify = FlexAlign.SpaceAround;
			VView.Add(optionBtnsLayout);

			for (var i = 0; i < 3; i++)
			{
				// This copies the loop counter so that each Tapped lambda captures its own index
				// instead of the shared loop variable.
				var idx = i;
                var btn = new VButton
                {
                    Flex =
                    {
                        Margin = FlexExtensions.LeftRight(4),
                        MinWidth = ButtonSize == Size.Small? 38 : 48
                    },
                    Text = Model.GetBtnText(idx),
                    Size = ButtonSize,
                    Index = idx,
					Visible = OptionVisible(idx),
					Tapped=()=> {
						BtnTapped(idx);
					},
                };

                ScreenDesignUtils.ApplyDesignStyle(btn, Model.BtnStyles[i], fontSize, maxLines);

				VView.OptionBtns.Add(btn);


			}
			SetOptionBgColors();

        }


		void SetOptionBgColors()
		{
			for (var i = 0; i < 3; i++)
			{
                // Only the selected button gets its configured colour, so with SelectedIndex at -1
                // every button shows the unselected background. This reads three buttons from
                // OptionBtns, so InitialiseView must have run first.
                VView.OptionBtns[i].BgColor = SelectedIndex == i ? Model.BtnColors[i] : VirtualUI.S.Color_UnSelectedBg;
            }
		}
		bool OptionVisible(int i)
		{
			return !String.IsNullOrEmpty(Model.GetBtnText(i));
		}

		protected override bool IsVisible(VVisualElement v)
		{
			if (Model == null) return false;
			// A step whose three button texts are all empty is hidden whether or not it is
			// current.
			if (!OptionVisible(0) && !OptionVisible(1) && !OptionVisible(2))
				return false;
			return IsCurrentStep && base.IsVisible(v);
		}
		public bool IsCurrentStep
		{
			get
			{
				if (_isCurrentStep == null)
					_isCurrentStep = Model.EvalFormulaBool($"STEP-ISCURRENT('{Model.DataName}')");

				return _isCurrentStep.Value;
			}
		}
		public string SelectedBtnText { get; private set; }
		public int SelectedIndex { get; private set; }
		#region Participant View

		public virtual void BtnTapped(int idx)
		{
			if (idx < 0) return;
            SelectedIndex = idx;
            SelectedBtnText = Model.GetBtnText(idx);
			// StepResult is set before SaveAnswer, so a current step rebuilt later finds this
			// choice.
			Parent.StepResult = new FormStepResult()
			{
				Result = SelectedBtnText,
				StepName = Model.DataName,
			};
			IgnoreDataChange = true;
			Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, forceTrigger: false);
			IgnoreDataChange = false;
			SetOptionBgColors();
		}

		public override void ClearAnswer()
		{
			//No implementation - Survey should never clear the answer
		}

		public override IAnswerData GetAnswer()
		{
			if (!String.IsNullOrEmpty(SelectedBtnText))
				return new StringData(SelectedBtnText);
			else
				return null;
		}

		#endregion
		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			// Only an Enabled change updates the buttons here; every flag still goes on to the
			// base afterwards.
			if (changeFlag == FormElementStateChange.Enabled)
			{
				foreach (var btn in VView.OptionBtns)
				{
					btn.Enabled = IsEnabled();
				}
			}
			base.RefreshWidget(changeFlag);
		}
    }
}
