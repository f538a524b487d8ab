/*
 * Builds the Android view for a file question from Choose, View and Clear buttons, each registered
 * with BindingHelper by name so view model properties can drive them. DisplayHorizontal puts all
 * three in one row in the order Choose, Clear, View. Otherwise Choose and View stack and Clear
 * gets its own row. Long-press handling is passed to Choose and View only, and Dispose releases
 * the buttons after the base class.
 */
using System.Collections.Generic;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using NRosa.Core.Model.Condition;
using ServiceStack.Text;
using NRosa.Core.Model;
using NRosa.Xpath;
using Synotec.Common;
using Synotec.Droid.Utils;
using Synotec.Common.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Mobile.Abstraction;

namespace Synotec.Droid.Widgets
{
	public class FileWidget : QuestionWidget<FileWidgetVM>
	{
		Button _ChooseButton;
        Button _ClearBtn;
        Button _ViewButton;

		public FileWidget(Activity context, FileWidgetVM viewModel)
			: base(context, viewModel)
		{
			var displaySmall = ViewModel.DisplaySmall;

            _ChooseButton = context.GetGradientButton(displaySmall);
            BindingHelper.RegisterView("Choose", _ChooseButton);

            // View uses the green button colour and Clear the red one; Clear sizing follows
            // Clear_IsSmall rather than DisplaySmall.
            _ViewButton = context.GetGradientButton(DroidUtils.ToColor(AppConfig.Styles.Color_GreenBtnBg), displaySmall);
            BindingHelper.RegisterView("View", _ViewButton);

            _ClearBtn = context.GetGradientButton(Synotec.Droid.Utils.DroidUtils.ToColor(AppConfig.Styles.Color_RedBtnBg), this.ViewModel.Clear_IsSmall);
            BindingHelper.RegisterView("Clear", _ClearBtn);

            if (this.ViewModel.DisplayHorizontal)
            {
				var views = new List<View>(new View[]{ _ChooseButton, _ClearBtn, _ViewButton});
				this.AddViewsToHorizontalLayout(views);
            }
            else
            {
                this.AddView(_ChooseButton);
                this.AddView(_ViewButton);

				var b = new List<View>(new View[]{ _ClearBtn});
				this.AddViewsToHorizontalLayout(b);
            }

			// Called once every button is registered, so each named view is in place before the
			// view model raises its bind properties.
			this.ViewModel.RaiseAllBindPropertiesChanged();
		}

		/// <summary>
		/// No base call: the widget itself gets no listener, and Clear is left without one.
		/// </summary>
		public override void SetOnLongClickListener(Android.Views.View.IOnLongClickListener l)
		{
			if (this._ChooseButton != null)
				this._ChooseButton.SetOnLongClickListener(l);

			if (this._ViewButton != null)
				this._ViewButton.SetOnLongClickListener(l);
		}

		public override void CancelLongPress()
		{
			base.CancelLongPress();
			if (this._ChooseButton != null)
				this._ChooseButton.CancelLongPress();
			if (this._ViewButton != null)
				this._ViewButton.CancelLongPress();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			this._ViewButton.DisposeIfNotNull();
			this._ViewButton = null;

			this._ChooseButton.DisposeIfNotNull();
			this._ChooseButton = null;

			this._ClearBtn.DisposeIfNotNull();
			this._ClearBtn = null;
		}
	}
}
