/*
 * Builds the Android view for an OCR question: Capture, Choose and Clear buttons plus an EditText
 * for the recognised text, each registered with BindingHelper under a name so view model
 * properties can drive them. With DisplayHorizontal the three buttons share one row. Otherwise
 * Capture and Choose stack and Clear sits in its own row. The answer field is added last, below
 * the buttons. Read-only state and long presses are routed to the answer field, and Dispose
 * releases the child views after the base class.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;
using Object = Java.Lang.Object;
using Synotec.Droid.Widgets;
using Android.Graphics;
using System.Collections.Generic;

namespace Synotec.Droid
{
	public class OCRWidget : Synotec.Droid.Widgets.QuestionWidget<OCRWidgetVM>
	{
		Android.Widget.Button _captureButton;
		Android.Widget.Button _chooseButton;
		Android.Widget.Button _clearBtn;

		EditText _answer;

		public OCRWidget(Android.App.Activity context, OCRWidgetVM viewModel)
			: base(context, viewModel)
		{
			this.Orientation = Orientation.Vertical;

			_captureButton = this.Context.GetGradientButton(DroidUtils.ToColor(AppConfig.Styles.Color_RedBtnBg), ViewModel.DisplaySmall);
			BindingHelper.RegisterView("Capture", _captureButton);

			_chooseButton = this.Context.GetGradientButton(ViewModel.DisplaySmall);
			BindingHelper.RegisterView("Choose", _chooseButton);

			_clearBtn = this.Context.GetGradientButton(Synotec.Droid.Utils.DroidUtils.ToColor(AppConfig.Styles.Color_RedBtnBg), ViewModel.Clear_IsSmall);
			BindingHelper.RegisterView("Clear", _clearBtn);

			if (this.ViewModel.DisplayHorizontal)
			{
				var views = new List<View>(new View[]{ _captureButton, _chooseButton, _clearBtn});
				this.AddViewsToHorizontalLayout(views);
			}
			else
			{
				this.AddView(_captureButton);
				this.AddView(_chooseButton);

				var views = new List<View>(new View[]{ _clearBtn});
				this.AddViewsToHorizontalLayout(views);
			}

			// Created after the buttons so it is added beneath them.
			_answer = new EditText(context);

			_answer.SetTextSize (Android.Util.ComplexUnitType.Dip, _AnswerFontSize);
			using (var p = this.GetAnswerLayout())
				_answer.LayoutParameters = p;

			_answer.Gravity = GravityFlags.Top;
			_answer.SetHorizontallyScrolling(false);
			_answer.SetBackgroundColor(Color.Transparent);
			_answer.SetPadding(10.Dps(), _answer.PaddingTop, 10.Dps(), _answer.PaddingBottom);
			var sensitivity = new AdjustResizeTouchListener(context);
			_answer.SetOnTouchListener(sensitivity);
			
			BindingHelper.RegisterView("Answer", _answer);
			this.AddView(_answer);

			// Runs after every RegisterView call, so each named view is already registered when
			// the view model raises its bind properties.
			this.ViewModel.RaiseAllBindPropertiesChanged();
		}

		protected override void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnViewModelPropertyChanged(sender, e);
			// Only IsReadOnly is handled here; the answer field is disabled while the question is
			// read-only.
			if (e.PropertyName == nameof(ViewModel.IsReadOnly))
			{
				if (this._answer != null)
					this._answer.Enabled = !this.ViewModel.IsReadOnly;
			}
		}
			
		/// <summary>
		/// Does not call the base method: the listener is attached to the answer field only.
		/// </summary>
		public override void SetOnLongClickListener(View.IOnLongClickListener l)
		{
			if (this._answer != null)
				this._answer.SetOnLongClickListener(l);
		}

		public override void CancelLongPress()
		{
			base.CancelLongPress();
			if (this._answer != null)
				this._answer.CancelLongPress();
		}

		/// <summary>
		/// Base disposal runs first, then each child view is disposed and its field cleared.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			this._captureButton.DisposeIfNotNull();
			this._captureButton = null;

			this._chooseButton.DisposeIfNotNull();
			this._chooseButton = null;

			this._clearBtn.DisposeIfNotNull();
			this._clearBtn = null;

			this._answer.DisposeIfNotNull();
			this._answer = null;
		}
	}
}
