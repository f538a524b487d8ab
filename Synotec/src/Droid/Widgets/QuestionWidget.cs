/*
 * Supplies the shared frame of the form question widgets: a header row holding the question text,
 * with a help line beneath it, both registered with BindingHelper as "QuestionText" and
 * "HelpText". Subclasses create their answer views after the base constructor has run. They either
 * add those views to the widget or pass them to AddViewsToHorizontalLayout, which appends them to
 * the header row beside the question. View-model notifications drive the background colour on
 * validity changes, recursive enabling on read-only changes, and scrolling on focus requests. The
 * text views and header are built by virtual methods, so overrides must still set the fields that
 * later code uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Droid.Activities;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Utils;

namespace Synotec.Droid.Widgets
{
	/// <summary>
	/// Exposes a question's view model as the non-generic QuestionWidgetVM.
	/// </summary>
	public interface IQuestionWidgetVMAccess
	{
		QuestionWidgetVM GetVM();
	}
	public abstract class QuestionWidget<T> : WidgetBase<T> , IQuestionWidget
	    where T : QuestionWidgetVM
	{
	    protected int _QuestionFontSize_M;
        protected int _HelpFontSize_M;
        protected int _AnswerFontSize;

        protected TextView _QuestionText;
        protected TextView _HelpText;

	    protected LinearLayout _HeaderLayout;

        protected QuestionWidget(Activity context, T viewModel)
			: base(context, viewModel)
		{
		    // Base font sizes come from the app styles; the help text is one unit below the small
		    // size.
		    _QuestionFontSize_M = AppConfig.Styles.FontSize_M;
            _HelpFontSize_M = AppConfig.Styles.FontSize_S - 1;
            _AnswerFontSize = AppConfig.Styles.FontSize_M;

			// Order matters here. The question text must exist before AddQuestionLayout places it
			// in the header, and the header is inserted before the help text is appended. This
			// puts the question above the help text, and both above any answer views that
			// subclasses add later.
			InitQuestionText();
			AddQuestionLayout(false);
			BindingHelper.RegisterView("QuestionText", _QuestionText);
			
			InitHelpText();
			AddHintLayout();

		    BindingHelper.RegisterView("HelpText", _HelpText);			
		}

		/// <summary>
		/// This is null when the hosting activity is not a FormActivity, and callers check for that
		/// before scrolling or rebuilding.
		/// </summary>
		protected FormActivity FormEntryActivity 
        {
		    get { return Activity as FormActivity; }
		}

		public QuestionWidgetVM GetVM()
		{
			return ViewModel;
		}

		protected virtual void InitQuestionText()
		{
			_QuestionText = new TextView(Context);
			_QuestionText.ApplyStyling(ViewModel.Model.LabelStyle, _QuestionFontSize_M, 2);
			_QuestionText.Id = 38475483;
			_QuestionText.SetHorizontallyScrolling(false);

			var bottomPadding = ViewModel.HelpText_Visible ? 2.Dps() : 5.Dps();
			_QuestionText.SetPadding(10.Dps(), 5.Dps(), 10.Dps(),
				bottomPadding);
		}

		protected virtual void AddQuestionLayout(bool hasLabels)
		{
			_HeaderLayout = new LinearLayout(Context);
		    if (ViewModel.QuestionText_Visible)
		    {
                _HeaderLayout.SetPadding(0, 5.Dps(), 0, 5.Dps());
		    }

			_HeaderLayout.Orientation = Orientation.Horizontal;
			// The header is inserted at index 0 so that it is the widget's first child.
			AddView(_HeaderLayout, 0);

			// The constructor passes false, which gives a 2dp top padding; 20dp leaves room for
			// answer labels above the row.
			int topPadding = hasLabels ? 20.Dps() : 2.Dps();

			_QuestionText.SetPadding(10.Dps(), topPadding, 5.Dps(), 5.Dps());
			_QuestionText.SetMinimumWidth(100.Dps());
			using (var layoutParams = LayoutUtils.LayoutFillWidthWrapHeight())
			{
			    // Weight 1 lets the question text take the width left over by the answer views
			    // placed in the same row.
			    layoutParams.Weight = 1;
                layoutParams.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                _HeaderLayout.AddView(_QuestionText, layoutParams);
			}			

			using (var layoutParams = LayoutUtils.LayoutFillWidthWrapHeight())
			{
			    _HeaderLayout.LayoutParameters = layoutParams;
			}

		}

		protected virtual void InitHelpText()
		{
			_HelpText = new TextView(Context);
			_HelpText.ApplyStyling(ViewModel.Model.HintStyle, _HelpFontSize_M, 1);
			_HelpText.SetPadding(10.Dps(), 0, 10.Dps(),5.Dps());
			_HelpText.SetHorizontallyScrolling(false);

			
		}

		protected virtual void AddHintLayout()
		{
			var topPadding = 0;
			if (ViewModel.DisplayHorizontal)
			{
				// In horizontal mode, a negative top margin of 2dp pulls the help text up against
				// the header row.
				topPadding = -(2.Dps());
			}
            using (var layoutParams = LayoutUtils.LayoutFillWidthWrapHeight())
			{
				layoutParams.SetMargins(0, topPadding, 0, 0);
				AddView(_HelpText, layoutParams);
			}
		}

		protected virtual LinearLayout.LayoutParams GetAnswerLayout()
		{
			// Returns fresh layout params for the caller. Vertical questions get a 5dp bottom
			// margin and horizontal ones none.
			var topPadding = ViewModel.DisplayHorizontal ? 0 : 5.Dps();
			var lp = LayoutUtils.LayoutFillWidthWrapHeight();
			lp.SetMargins(0, 0, 0, topPadding);
			return lp;
		}

		protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);

            // Only one branch runs per notification, chosen by the property name.
            if (e.PropertyName == "IsValid" && _QuestionText != null)
			{
				 RefreshBackgroundColor();
			} 
            else if (e.PropertyName == "IsReadOnly" && _QuestionText != null)
		    {
                // Enabled being equal to IsReadOnly means the current state is the opposite of
                // what it should be, for example Enabled is true while IsReadOnly becomes true.
                // Only then is the whole subtree switched, so no walk happens when nothing needs
                // to change.
                if (this.Enabled == ViewModel.IsReadOnly)
                {
                    LayoutUtils.SetEnabledRecurse(this, !ViewModel.IsReadOnly);
                }
		    }
            else if(e.PropertyName == "Focus")
            {
                var a = FormEntryActivity;
                if (a != null)
                {
                    // A focus request hides the keyboard and scrolls the form to this question.
                    SetFocus(a, false);
                }
            }
		}
		
        protected virtual Color RefreshBackgroundColor()
        {
            Color bgColor = ViewModel.Model.BgColor.ToColor();

            if (!ViewModel.IsValid)
            {
                bgColor = AppConfig.Styles.Color_ValidationBg.ToColor();
            }

            // The special shape applies only with theme 0, to the first widget on the page, when
            // no group breadcrumb is shown. Both gradient colours are the same, so the result is a
            // flat colour with the shape values passed to GetCustomBackground.
            if (AppConfig.Styles.UI_Theme == 0 &&  
                ViewModel.ParentVM.CurrentWidgets.IndexOf(ViewModel) == 0 &&
                !ViewModel.ParentVM.GroupBreadCrumb_Visible)
            {
                var backColor = LayoutUtils.GetCustomBackground(GradientDrawable.Orientation.TopBottom, new[] { bgColor.ToArgb(), bgColor.ToArgb() },
                    10.Dps(),
                    10.Dps(),
                    0,
                    0,
                    bgColor,
                    1.Dps()
                    );

                // The base AddQuestionLayout sets _HeaderLayout, so the later branches matter only
                // when an override leaves it null.
                if (_HeaderLayout != null)
                {
                    _HeaderLayout.Background = backColor;
                    _HelpText.SetBackgroundColor(bgColor);
                }
                else if (ViewModel.QuestionText_Visible)
                {
                    _QuestionText.Background = backColor;
                    _HelpText.SetBackgroundColor(bgColor);
                }
                else if (ViewModel.HelpText_Visible)
                {
                    _HelpText.Background = backColor;
                }
            }
            else
            {
                if (_HeaderLayout != null)
                {
                    _HeaderLayout.SetBackgroundColor(bgColor);
                }
                else
                {
                    _QuestionText.SetBackgroundColor(bgColor);
                }

                _HelpText.SetBackgroundColor(bgColor);
            }
            

            // Returns the colour that was applied, either the model's own colour or the validation
            // colour when invalid, so overrides can reuse it for their own views.
            return bgColor;

        }

		protected void AddViewsToHorizontalLayout(
            List<View> answerViews,
            List<string> labels = null)
		{
			// Labels are read with the same index as answerViews, so a non-null labels list needs
			// at least one entry per view.
			if (answerViews == null)
				return;
			
			// Subclasses call this after the constructor, so the header already holds the question
			// text, and the new row is appended after it, aligned right.
			_HeaderLayout.SetPadding(
                0, 5.Dps(), 
                0, 5.Dps());

            _HeaderLayout.SetGravity(
                GravityFlags.Right);

			using (var viewsLayout = new LinearLayout(Context))
			{			    
                using (var layoutParams = LayoutUtils.LayoutWrapWidthWrapHeight())
                {
                    layoutParams.RightMargin = 10.Dps();
                    layoutParams.Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
                    viewsLayout.LayoutParameters = layoutParams;
                }        
                        			                
                for (int i = 0; i < answerViews.Count; i++)
                {
                    var answerView = answerViews[i];

                    // With three views labelled "A", "" and "C", views 0 and 2 each get a vertical
                    // wrapper with a bold label on top, while view 1 is added directly. Every
                    // entry gets weight 1, so they share the width evenly. A null view without a
                    // label is skipped, but with a label it still yields a label-only wrapper.
                    if (labels == null || String.IsNullOrEmpty(labels[i]))
                    {
                        if (answerView != null)
                        {
                            using (var layoutParams = LayoutUtils.LayoutFillWidthWrapHeight())
                            {
                                layoutParams.Weight = 1;
                                layoutParams.LeftMargin = 4.Dps();
                                answerView.LayoutParameters = layoutParams;
                                viewsLayout.AddView(answerView);
                            }
                        }
                    } 
                    else
                    {
                        using (var wrapper = new LinearLayout(Context))
                        {
                            wrapper.Orientation = Orientation.Vertical;

                            using (var lp = LayoutUtils.LayoutWrapWidthWrapHeight())
                            {
                                lp.Gravity = GravityFlags.Top;
                                wrapper.LayoutParameters = lp;
                            }
                            
                            using (var label = new TextView(Context))
                            {
                                label.Text = labels[i];
                                label.SetTypeface(null, TypefaceStyle.Bold);
                                label.SetTextColor(AppConfig.Styles.Color_TextDark.ToColor());
                                label.SetTextSize(ComplexUnitType.Dip, AppConfig.Styles.FontSize_S);
                                label.Gravity = GravityFlags.CenterHorizontal;
                                label.SetHeight(20.Dps() + 5.Dps());

                                wrapper.AddView(label);
                            }

                            if (answerView != null)
                            {
                                using (var layoutParams = LayoutUtils.LayoutWrapWidthWrapHeight())
                                {
                                    layoutParams.Gravity = GravityFlags.Top | GravityFlags.Right;
                                    wrapper.AddView(answerView, layoutParams);
                                }
                                wrapper.SetPadding(4.Dps(), 0, 0, 0);
                            }

                            using (var wrapperLayoutParams = LayoutUtils.LayoutFillWidthWrapHeight())
                            {
                                wrapperLayoutParams.Weight = 1;
                                viewsLayout.AddView(wrapper, wrapperLayoutParams);
                            }
                        }
                    }

                }                

				_HeaderLayout.AddView(viewsLayout);
			}
		}

        public override void SetFocus(Context context, bool showKeyboard = true)
		{
            // The keyboard is hidden using this widget's window token before the form scrolls it
            // into view.
            using (var keyboard = (InputMethodManager)context.GetSystemService(Context.InputMethodService))
            {
                keyboard.HideSoftInputFromWindow(WindowToken, HideSoftInputFlags.None); //hide keyboard			
            }
			if (FormEntryActivity != null)
				FormEntryActivity.ScrollTo(this);
		}

		protected override void Dispose(bool disposing)
		{
			// After the base class disposes, the question text, help text and header are released
			// and nulled.
			base.Dispose(disposing);
			
		    _QuestionText.DisposeIfNotNull();
            _QuestionText = null;

		    _HelpText.DisposeIfNotNull();
            _HelpText = null;

		    _HeaderLayout.DisposeIfNotNull();
            _HeaderLayout = null;
		}

	}

	
}
