/*
 * Provides the free-text question widget: a single EditText bound to the view model as "Answer",
 * whose input type, length limit and line count come from the view model's format settings. Focus
 * changes report the start and end of editing to the view model. Enter and Back presses go through
 * HandleKeyPress, which keeps one flag between presses to choose between moving to the next
 * widget, leaving the keyboard to close, or leaving the screen. Subclasses can change the input
 * setup by overriding ApplyAnswerFormat. AdjustResizeTouchListener switches the window's soft
 * input mode to resize whenever the field is touched.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Droid.Views;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;
using System;
using System.ComponentModel;
using AView = Android.Views.View;

namespace Synotec.Droid.Widgets
{
    public class StringWidget<T> : QuestionWidget<T> where T : StringWidgetVM
    {
        protected EditText _answer;
        /// <summary>
        /// True after a single-line Enter or any Back press, and false after any other key-down or
        /// after SetFocus; HandleKeyPress reads it to decide whether Back should leave the screen.
        /// </summary>
        bool _keyboardWasHidden = false;

        public StringWidget(Android.App.Activity context, T viewmodel)
            : base(context, viewmodel)
        {
            _answer = new EditText(context);
            _answer.SetTextSize(Android.Util.ComplexUnitType.Dip, _AnswerFontSize);
            // The using block releases the managed wrapper of the layout parameters once the
            // EditText holds them.
            using (var layout = GetAnswerLayout())
            {
                _answer.LayoutParameters = layout;
            }
            _answer.Gravity = GravityFlags.Top;
            _answer.SetHorizontallyScrolling(false);
            _answer.SetBackgroundColor(Color.Transparent);
            _answer.FocusChange += AnswerFocusChanged;
            _answer.SetOnTouchListener(new AdjustResizeTouchListener(context));

            _answer.KeyPress += HandleKeyPress;

            // ApplyAnswerFormat runs before the binding registration and the enabled check, so an
            // override sees the view model while the field is not yet in the layout.
            ApplyAnswerFormat();

            BindingHelper.RegisterView("Answer", _answer);
            // A disabled answer loses its background and stops taking input; this is decided once
            // here, and later read-only changes are handled in OnViewModelPropertyChanged.
            if (!ViewModel.Answer_Enabled)
            {
                _answer.Background = null;
                _answer.Enabled = false;
            }

            if (ViewModel.DisplayHorizontal)
            {
                // In horizontal mode the field is at least 160dp wide and at most the screen width
                // less 150dp, with the text right-aligned and no right padding.
                _answer.SetMinimumWidth(DroidUtils.Dps(160));
                _answer.SetPadding(_answer.PaddingLeft, _answer.PaddingTop, 0, _answer.PaddingBottom);
                _answer.SetMaxWidth(AppConfig.DeviceInfo.ScreenWidth - DroidUtils.Dps(150));
                _answer.Gravity = GravityFlags.Right;
                this.AddViewsToHorizontalLayout(new System.Collections.Generic.List<View>() { _answer });
            }
            else
            {
                _answer.SetPadding(DroidUtils.Dps(10), _answer.PaddingTop, DroidUtils.Dps(10), _answer.PaddingBottom);
                this.AddView(_answer);
            }

            //inital set
            ViewModel.RaiseAllBindPropertiesChanged();
        }

        private void AnswerFocusChanged(object sender, View.FocusChangeEventArgs e)
        {
            // Focus changes are ignored after disposal or on a disabled answer, so no edit start
            // or end is reported in those cases.
            if (_answer == null || ViewModel == null || ViewModel.Model == null || !ViewModel.Answer_Enabled) return;

            // In horizontal mode the text is left-aligned while editing; on losing focus it
            // returns to right alignment and scrolls back to the origin so the start of the text
            // shows again.
            if (_answer.HasFocus)
            {
                ViewModel.OnEditStarted();
                if (ViewModel.DisplayHorizontal)
                {
                    _answer.Gravity = GravityFlags.Left;
                }
            }
            else
            {
                ViewModel.OnEditEnded();
                if (ViewModel.DisplayHorizontal)
                {
                    _answer.Gravity = GravityFlags.Right;
                    _answer.ScrollTo(0,0);
                }
            }
        }

        private void HandleKeyPress(object sender, View.KeyEventArgs e)
        {
            // Handled starts false so keys reach the EditText unless a branch claims them; only
            // key-down events are examined, so key-up events always pass through.
            e.Handled = false;
            if (e.Event.Action != KeyEventActions.Down) return;

            // The first Enter in a single-line field (NumLines 0 or 1) scrolls the form down by
            // this widget's height plus 10dp and tries to move to the next widget; a multi-line
            // field, or an Enter right after another, falls to the last branch and only clears the
            // flag.
            if (e.KeyCode == Keycode.Enter && !_keyboardWasHidden && ViewModel.NumLines <= 1)
            {
                _keyboardWasHidden = true;
                //form entry
                var formEntry = FormEntryActivity.CurrentView as FormEntryView;
                // If the current view is not a FormEntryView the flag stays set and the key passes
                // on unhandled.
                if (formEntry == null) return;
                //scroll to the current widget, plus the focus change
                var currWidgetY = Height + DroidUtils.Dps(10);
                formEntry.ScrollBy(0, currWidgetY);

                var index = formEntry.Widgets.IndexOf(this);
                // This only runs when a next widget exists; for example, with 5 widgets and this
                // one at index 4, 5 − 1 > 4 is false and the Enter is left unhandled.
                if (formEntry.Widgets.Count - 1 > index)
                {
                    var nextWidget = formEntry.Widgets[index + 1];
                    // For a next text field, or a choices widget showing its search box, the
                    // method returns with Handled still false, so focus is not moved here.
                    if (nextWidget.GetVM() is StringWidgetVM || (nextWidget.GetVM() is ChoicesSuperWidgetVM && (nextWidget.GetVM() as ChoicesSuperWidgetVM).Search_Visible))
                    {
                        //hide keyboard only
                        return;
                    }
                    // Any other next widget receives focus directly and the Enter is consumed.
                    nextWidget.SetFocus(this.FormEntryActivity);
                    e.Handled = true;
                }
            }
            else if (e.KeyCode == Keycode.Back)
            {
                // With two Back presses in a row, the first is left unhandled and sets the flag,
                // and the second finds it set, calls the activity's OnBackPressed and consumes the
                // key; a Back right after a single-line Enter also counts as the second press.
                if (_keyboardWasHidden)
                {
                    ((Activity)FormEntryActivity).OnBackPressed();
                    e.Handled = true;
                }
                _keyboardWasHidden = true;
            }
            else
            {
                // Any other key-down clears the flag, so the next Back counts as a first press
                // again.
                _keyboardWasHidden = false;
            }
        }

        protected virtual void ApplyAnswerFormat()
        {
            // The field is single-line by default; only the default text format can switch it to
            // multiple lines further down.
            _answer.SetSingleLine(true);
            _answer.Hint = ViewModel.Answer_Hint;

            // A MaxLength of zero or less applies no length filter; SetFilters replaces any
            // filters already on the field.
            if (ViewModel.MaxLength > 0)
            {
                _answer.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(ViewModel.MaxLength) });
            }

            if (ViewModel.AnswerFormat == StringFormat.EmailAddress)
            {
                _answer.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
            }
            else if (ViewModel.AnswerFormat == StringFormat.LocalPhone)
            {
                // Local and international phone formats get the same setup: a phone keypad and a
                // DigitsKeyListener that allows a sign but no decimal point.
                _answer.InputType = InputTypes.ClassPhone;
                using (var key = new DigitsKeyListener(true, false))
                {
                    _answer.KeyListener = key;
                }
            }
            else if (ViewModel.AnswerFormat == StringFormat.InternationalPhone)
            {
                _answer.InputType = InputTypes.ClassPhone;
                using (var key = new DigitsKeyListener(true, false))
                {
                    _answer.KeyListener = key;
                }
            }
            else if (ViewModel.AnswerFormat == StringFormat.WebAddress)
            {
                _answer.InputType = InputTypes.ClassText | InputTypes.TextVariationUri;
            }
            else
            {
                // The default format uses a key listener that capitalises sentences and has
                // auto-text turned off.
                using (var key = new TextKeyListener(TextKeyListener.Capitalize.Sentences, false))
                {
                    _answer.KeyListener = key;
                }
                if (ViewModel.DisablePredictiveSpelling)
                {
                    // This line is reached only with DisablePredictiveSpelling set, so the ternary
                    // yields text with the email-address variation.
                    _answer.InputType = ViewModel.DisablePredictiveSpelling ? InputTypes.ClassText | InputTypes.TextVariationEmailAddress : InputTypes.ClassText | InputTypes.TextFlagCapSentences;
                }
                // NumLines above 1 turns the field into a multi-line box at least that many lines
                // tall.
                if (ViewModel.NumLines > 1)
                {
                    _answer.SetSingleLine(false);
                    _answer.SetMinLines(ViewModel.NumLines);
                }
            }
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);
            // Read-only hides the hint by setting an empty string and disables the field, while
            // leaving read-only restores Answer_Hint; a PlaceholderText_Text change runs the same
            // logic, so a new hint stays hidden on a read-only field.
            if (e.PropertyName == "IsReadOnly" || e.PropertyName == "PlaceholderText_Text")
            {
                if (_answer != null)
                {
                    _answer.Hint = ViewModel.IsReadOnly ? string.Empty : ViewModel.Answer_Hint;
                    _answer.Enabled = !ViewModel.IsReadOnly;
                }
            }
        }

        public override void SetFocus(Context context, bool showKeyboard = true)
        {
            base.SetFocus(context, showKeyboard);

            // The base focus handling always runs, but the field takes focus only when the
            // keyboard is requested and the answer is enabled; the caret goes to the start and the
            // flag is cleared so the next Enter can advance again.
            if (!showKeyboard || !ViewModel.Answer_Enabled) return;

            _answer.RequestFocus();
            _answer.SetSelection(0);
            _keyboardWasHidden = false;
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent keyEvent)
        {
            // With Alt held, the key is reported as unhandled and the base handler is skipped.
            if (keyEvent.IsAltPressed)
            {
                return false;
            }
            return base.OnKeyDown(keyCode, keyEvent);
        }

        public override void SetOnLongClickListener(AView.IOnLongClickListener l)
        {
            if (_answer != null)
            {
                _answer.SetOnLongClickListener(l);
            }
        }

        public override void CancelLongPress()
        {
            base.CancelLongPress();
           
            if (_answer != null)
            {
                _answer.CancelLongPress();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The event handlers are removed before the EditText is disposed, so no focus or key
            // event reaches this widget afterwards.
            if (_answer != null)
            {
                _answer.FocusChange -= AnswerFocusChanged;
                _answer.KeyPress -= HandleKeyPress;
                _answer.Dispose();
            }
            _answer = null;
        }
    }

    /// <summary>
    /// Touch listener that holds an activity reference and sets the window's soft input mode
    /// whenever the field is touched.
    /// </summary>
    public class AdjustResizeTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        private Activity activity;


        public AdjustResizeTouchListener(Activity context)
        {
            activity = context;
        }

        /// <summary>
        /// The Xamarin runtime uses this constructor when it wraps an existing Java object; no
        /// activity is stored in that case, so OnTouch changes nothing.
        /// </summary>
        public AdjustResizeTouchListener(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {

        }

        /// <summary>
        /// Sets the window to AdjustResize on each touch and returns false, leaving the touch
        /// unconsumed so the EditText still handles it normally.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (activity != null)
                activity.Window.SetSoftInputMode(SoftInput.AdjustResize);

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Drops the activity reference so the listener no longer holds the activity.
            activity = null;
        }
    }

}
