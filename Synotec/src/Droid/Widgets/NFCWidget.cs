/*
 * Builds the NFC question from three buttons and a centred answer text, all tied to the view model
 * through the binding helper keys ReadTag, WriteTag, Clear and Answer. In horizontal mode the base
 * helper places all three buttons on one row. Otherwise read and write are added directly, one
 * below the other, and the clear button gets a row of its own. Long-click listeners and long-press
 * cancels go to the read button, the write button and the answer text. Dispose releases all four
 * views.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Droid.Widgets
{
	public class NFCWidget : QuestionWidget<NFCWidgetVM>
	{
		private Button _readBtn;
		private Button _writeBtn;
		private Button _clearBtn;
		private TextView _answerDisplay;
		public NFCWidget(Activity context, NFCWidgetVM viewmodel) : base(context, viewmodel)
		{
			_readBtn = LayoutUtils.GetGradientButton(Context, ViewModel.DisplaySmall);
			BindingHelper.RegisterView("ReadTag", _readBtn);
			_writeBtn = LayoutUtils.GetGradientButton(Context, ViewModel.DisplaySmall);
			BindingHelper.RegisterView("WriteTag", _writeBtn);
			// The clear button has a red background, and its size follows Clear_IsSmall rather
			// than DisplaySmall.
			_clearBtn = LayoutUtils.GetGradientButton(Context, AppConfig.Styles.Color_RedBtnBg.ToColor(), ViewModel.Clear_IsSmall);
			BindingHelper.RegisterView("Clear", _clearBtn);

			//add the horizontal reader portion to itself
			if (ViewModel.DisplayHorizontal)
			{
				var _topLayout = new System.Collections.Generic.List<View>() { _readBtn, _writeBtn, _clearBtn };
				AddViewsToHorizontalLayout(_topLayout);
			}
			else
			{
				AddView(_readBtn);
				AddView(_writeBtn);
				var _topLayout = new System.Collections.Generic.List<View>() { _clearBtn };
				AddViewsToHorizontalLayout(_topLayout);
			}

			//create answer string display
			_answerDisplay = new TextView(Context);
			_answerDisplay.SetTextSize(Android.Util.ComplexUnitType.Dip, AppConfig.Styles.FontSize_S);
			_answerDisplay.Gravity = GravityFlags.Center;
			// The answer text has 10dp padding above and below, with small font size, whatever the
			// layout mode.
			_answerDisplay.SetPadding(0, DroidUtils.Dps(10), 0, DroidUtils.Dps(10));
			BindingHelper.RegisterView("Answer", _answerDisplay);
			AddView(_answerDisplay);

			// Pushes every bound property once so the buttons and the answer text start with
			// current values.
			ViewModel.RaiseAllBindPropertiesChanged();
		}

		/// <summary>
		/// Each child is null-checked because this can be reached while the views are not set, such
		/// as after Dispose has nulled them.
		/// </summary>
		public override void SetOnLongClickListener(View.IOnLongClickListener l)
		{
			if (_writeBtn != null)
				_writeBtn.SetOnLongClickListener(l);
			if(_readBtn != null)
				_readBtn.SetOnLongClickListener(l);
			if (_answerDisplay != null)
				_answerDisplay.SetOnLongClickListener(l);
		}


		public override void CancelLongPress()
		{
			base.CancelLongPress();
			if (_writeBtn != null)
			{
				_writeBtn.CancelLongPress();
			}
			if(_readBtn != null)
				_readBtn.CancelLongPress();
			if (_answerDisplay != null)
				_answerDisplay.CancelLongPress();
		}


		/// <summary>
		/// Each field is nulled after disposal, so later long-click or cancel calls fall through
		/// their null checks.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			_readBtn.DisposeIfNotNull();
			_readBtn = null;
			_writeBtn.DisposeIfNotNull();
			_writeBtn = null;
			_answerDisplay.DisposeIfNotNull();
			_answerDisplay = null;
			_clearBtn.DisposeIfNotNull();
			_clearBtn = null;
		}

	}
}
