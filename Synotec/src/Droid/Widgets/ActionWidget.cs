/*
 * Builds a question made of up to five action buttons, with a centred answer text line under them.
 * Each of the five slots is checked for visibility. A visible slot gets a styled button whose Tag
 * holds its slot number, and HandleClick reads that number back to tell the view model which
 * action to run. A hidden slot gets either a weighted blank spacer or nothing. The views are then
 * placed on one row: the base horizontal helper places them when DisplayHorizontal is set, and
 * otherwise they go into an equal-weight row. Later button text changes arrive as
 * "ButtonText_Text" notifications and are written into the buttons by slot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.FormDefinitions;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Mobile.Utils;

namespace Synotec.Droid.Widgets
{
    public class ActionWidget : QuestionWidget<ActionWidgetVM>
    {
        /// <summary>
        /// Views in display order, both buttons and spacers. Layout uses this list, and Dispose
        /// uses it to find buttons to unhook.
        /// </summary>
        private List<View> _views;
        private TextView _stringAnswer;
        /// <summary>
        /// Indexed by slot 0 to 4, with null for hidden slots, so ButtonText(i) can be matched to
        /// the right button.
        /// </summary>
        private Button[] _btns = new Button[5];

        public ActionWidget(Activity context, ActionWidgetVM viewmodel) : base(context, viewmodel)
        {
	        this.Orientation = Orientation.Vertical;

	        // Font-size based padding and a 2 or 1 secondary padding, both chosen by DisplaySmall
	        // and handed to ApplyStyling.
	        var padding = AppConfig.Styles.FontSize_L;
	        var padding2 = 2;
	        if (ViewModel.DisplaySmall)
	        {
		        padding = AppConfig.Styles.FontSize_S;
		        padding2 = 1;
	        }

			_views = new List<View>();
	        for (int i = 0; i < 5; i++)
	        {
				if (!ViewModel.ButtonVisible(i))
		        {
					//if flexing columns, we dont want any spacers that have weights
					if (ViewModel.DisplayHorizontal==false && ViewModel.FlexColumns == false)
					{
						// A zero-width, weight-1 spacer takes one equal share of the row, so the
						// remaining buttons keep their column positions. For example, with slots 1
						// and 3 hidden the row still has five equal cells, and cells two and four
						// are blank.
						var v = new View(Context);
						using (var v_Lp = new LinearLayout.LayoutParams(0, 1)
						{
							Weight = 1
						})
						{
							v.LayoutParameters = v_Lp;
							_views.Add(v);
						}
					}
					_btns[i] = null;
				}
				else
				{
					//first create all the button views.
					var iButton = LayoutUtils.GetGradientButton(Context, ViewModel.Model.BtnColors[i].ToColor(), ViewModel.DisplaySmall);
					iButton.Text = ViewModel.Model.GetBtnText(i);
					// The slot number, not the position in _views, so clicks map to the right
					// action even when earlier slots are hidden.
					iButton.Tag = i;
					LayoutUtils.ApplyStyling(iButton, ViewModel.Model.BtnStyles[i], padding, padding2);

					iButton.Click += HandleClick;

					// Slots 0 and 4 drop their outer margin so a full row lines up with the
					// widget's edges.
					if (i == 0)
						(iButton.LayoutParameters as LinearLayout.LayoutParams).LeftMargin = 0;
					else if (i == 4)
						(iButton.LayoutParameters as LinearLayout.LayoutParams).RightMargin = 0;

					_btns[i] = iButton;
					_views.Add(iButton);
				}//end if visible
	        }
	        //now, adjust layouts to fit the numbers of views current visible
	        if (ViewModel.DisplayHorizontal)
	        {
		        AddViewsToHorizontalLayout(_views);
	        }
	        else
	        {
				// Every view gets weight 1 inside a single horizontal row, so the width is split
				// evenly among buttons and spacers.
				using (var _bottomButtonsLayout = new LinearLayout(Context))
				{
					using (var bottomLp = LayoutUtils.LayoutFillWidthWrapHeight())
					{
						_bottomButtonsLayout.LayoutParameters = bottomLp;
					}
					_bottomButtonsLayout.Orientation = Orientation.Horizontal;
					foreach (var v in _views)
					{
						(v.LayoutParameters as LinearLayout.LayoutParams).Weight = 1;
				        _bottomButtonsLayout.AddView(v);
					}

					AddView(_bottomButtonsLayout);
				}
	        }

	        //create answer string display
	        _stringAnswer = new TextView(Context);
			_stringAnswer.SetTextSize(Android.Util.ComplexUnitType.Dip, _AnswerFontSize);
			_stringAnswer.Gravity = GravityFlags.Center;
			// Top padding is added only in horizontal mode; bottom padding is always 10dp.
			_stringAnswer.SetPadding(0, ViewModel.DisplayHorizontal? DroidUtils.Dps(10) : 0, 0, DroidUtils.Dps(10));
			BindingHelper.RegisterView("Answer", _stringAnswer);
			AddView(_stringAnswer);

            // Pushes every bound property once so the answer text and the button texts get their
            // starting values.
            ViewModel.RaiseAllBindPropertiesChanged();
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
	        base.OnViewModelPropertyChanged(sender, e);
	        // _views is null until the constructor has built the buttons, so notifications that
	        // arrive earlier are ignored.
	        if (e.PropertyName == "ButtonText_Text" && _views != null)
	        {
		        for (int i = 0; i < _btns.Length; i++)
		        {
			        var iBtn = _btns[i];
			        if (iBtn != null)
			        {
				        var iText = ViewModel.ButtonText(i);
				        // An empty text leaves the button's current label alone; otherwise the
				        // text gets one space added on each side.
				        if (!string.IsNullOrEmpty(iText))
				            iBtn.Text = " " + iText + " ";
			        }
		        }
	        }
        }

        void HandleClick(object sender, EventArgs e)
        {
			if (sender is Button)
	        {
		        // Tag comes back as a Java object, so it is turned into a string and parsed. A
		        // missing or non-numeric tag does nothing.
		        if (int.TryParse((sender as Button)?.Tag?.ToString(), out int index))
		        {
			        ViewModel?.Action_Execute(index);
		        }
	        }
        }

        /// <summary>
        /// Empty on purpose here: long clicks are not forwarded to the buttons or the answer text.
        /// </summary>
        public override void SetOnLongClickListener(View.IOnLongClickListener l)
        {
        }

        public override void CancelLongPress()
        {
			base.CancelLongPress();
	        if (_stringAnswer != null)
	        {
				_stringAnswer.CancelLongPress();
	        }
        }

        /// <summary>
        /// Unhooks Click from each button in _views so they stop calling into this widget, then
        /// empties the list and releases the answer view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
	        base.Dispose(disposing);
	        if (_views != null)
	        {
		        foreach (var view in _views)
		        {
			        var iBtn = view as Button;
			        if (iBtn != null)
			        {
				        iBtn.Click -= HandleClick;
			        }
		        }

		        _views.Clear();
	        }
	        _btns = null;
			_stringAnswer?.DisposeIfNotNull();
			_stringAnswer = null;
        }
    }
}
