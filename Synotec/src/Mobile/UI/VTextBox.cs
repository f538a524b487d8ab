/*
 * Wraps an Android EditText as a text box. Native text, focus, Enter-key and IME events flow into
 * OnTextChange, OnEditStarted, OnEditEnded and OnCompleted. Each records a UI event and then runs
 * the matching user callback through ScheduleInput. Attach subscribes these handlers and
 * OnDetachNative removes them, so a view is never left wired after it is detached.
 * SetNativeProperty maps the placeholder, enabled state, length limit, line counts and input
 * format onto the EditText. SelfSizeTextBox measures by text width and line count, and it runs
 * again when editing ends so a height change can call UpdateUI.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using FlexEngineExtensions;
using System.Runtime.CompilerServices;

namespace Synotec.Mobile.UI
{
    public class VTextBox : VTextControl
	{
        /// <summary>
        /// Holds the input type last applied for InputFormat, so view.InputType is reassigned only
        /// when the format maps to a different type. Null forces the next format update to apply it
        /// again.
        /// </summary>
        Android.Text.InputTypes? _inputType;

		public override View ToNative()
		{
			var view = new EditText(GetContext());

			// The keyboard's action key sends ImeAction.Next, which the EditorAction handler
			// treats as completion.
			view.ImeOptions = ImeAction.Next;
			view.Gravity = GravityFlags.Top;

			Attach(view, false);
			return view;
		}

		public override void Attach(View element, bool isReuse = false)
		{
			base.Attach(element, isReuse);

			if (element is EditText ev)
			{
                ev.TextChanged += HandleTextChanged;
				ev.FocusChange += HandleFocusChanged;
				// The Enter-key listener and the editor-action handler are added only if Completed
				// is already set when Attach runs.
				if (Completed != null)
				{
					var keyListener = new KeyListener(OnCompleted, Keycode.Enter);
					ev.SetOnKeyListener(keyListener);
					ev.EditorAction += EditorAction;
				}
			}
		}

		/// <summary>
		/// Clearing focus first raises FocusChange while the box has focus, so OnEditEnded is
		/// scheduled before OnCompleted.
		/// </summary>
		void EditorAction (object sender, TextView.EditorActionEventArgs e)
		{
			if (e.ActionId == ImeAction.Next)
			{
				var editText = sender as EditText;
				if (editText != null)
				{
					editText.ClearFocus();
					OnCompleted();
				}
			}
		}

		void HandleTextChanged(object sender, TextChangedEventArgs e)
		{
			if (sender is EditText e1)
				OnTextChange(((EditText)sender).Text);
		}

		/// <summary>
		/// Gaining focus starts an edit and losing focus ends it. A sender that is not an EditText
		/// is ignored.
		/// </summary>
		void HandleFocusChanged(object sender, View.FocusChangeEventArgs e)
		{
			var editText = sender as EditText;
			if (editText == null)
				return;

			if (editText.HasFocus)
				OnEditStarted();
			else 
				OnEditEnded();
		}

        public override bool SetNativeProperty([CallerMemberName] string propertyName = "")
        {
			// "Enabled" never reaches the base class and is always handled below. "MaxLines" and
			// "MinLines" go to the base class and then continue below, so the touch listener can
			// also be set. Every other name stops here if the base class handles it.
			if (propertyName.In("Enabled") == false && base.SetNativeProperty(propertyName) && propertyName.In("MaxLines", "MinLines") == false)
                return true;

			var view = NativeView as EditText;
            if (view is null)
                return false;

			switch (propertyName)
            {
				case "Placeholder":
					view.Hint = Placeholder;
					return true;
				case "Enabled":
					// The box can be enabled or disabled. In both cases focus is cleared, so an
					// open edit ends.
					view.FocusableInTouchMode = Enabled;
					view.Focusable = Enabled;
					view.LongClickable = Enabled;
					view.ClearFocus();
					return true;
				case "MaxLength":
                    // A filter of 5000 counts as matching a MaxLength of 0 or less. In that case,
                    // and whenever the current filter already equals MaxLength, nothing is
                    // changed.
                    var oldFilter = view.GetFilters()?.FirstOrDefault(f => f is Android.Text.InputFilterLengthFilter) as Android.Text.InputFilterLengthFilter;
                    if (oldFilter?.Max == MaxLength || (oldFilter?.Max == 5000 && MaxLength <= 0))
                        return true;

                    // A MaxLength of 0 or less removes the length filter. A positive value, such
                    // as 200, adds a filter of 200 or replaces the existing one.
                    if (MaxLength <= 0)
                    {
                        VUtils.FiltersRemove(view, typeof(InputFilterLengthFilter));
						return true;
                    }
                    else
                    {
						VUtils.FiltersAddOrUpdate(view, new Android.Text.InputFilterLengthFilter(MaxLength));
						return true;
					}
				case "MaxLines":
				case "MinLines":

					// A box that may show more than one line gets ScrollTouchListener. The break
					// then falls through to the final return false.
					if (this.MaxLines != 1 || this.MinLines > 1)
						view.SetOnTouchListener(new ScrollTouchListener());

					break;
				case "DisablePredictiveSpelling":
                case "InputFormat":
					// The TextChanged handler is detached while the input type and key listener
					// change, so any text event raised during the change does not reach
					// OnTextChange. It is attached again before returning.
					view.TextChanged -= HandleTextChanged;
					
					if (_inputType != VUtils.ToInputType(this.InputFormat))
                    {
						_inputType = VUtils.ToInputType(this.InputFormat);
						view.InputType = _inputType.Value;
						VUtils.SetKeyListenerForInputFormat(view, this.InputFormat);
                    }
					
					// Disabling prediction replaces the text variation with the email variation; the
					// cached type is cleared so the format's own type is applied again next time.
					if (DisablePredictiveSpelling && (view.InputType & global::Android.Text.InputTypes.MaskClass) == global::Android.Text.InputTypes.ClassText)
					{
						view.InputType = (view.InputType & ~global::Android.Text.InputTypes.MaskVariation) | global::Android.Text.InputTypes.TextVariationEmailAddress;
						_inputType = null;
					}

                    view.TextChanged += HandleTextChanged;
					return true;
				default:
					return false;
			}

			return false;
        }

        /// <summary>
        /// "Focus" puts the cursor after the last character, or at 0 when there is no text, and
        /// then requests focus.
        /// </summary>
        public override bool InvokeNative(object[] parameters, string methodName)
        {
			if (base.InvokeNative(parameters, methodName))
				return true;

			var view = NativeView as EditText;
			if (view is null)
				return false;

			if (methodName == "Focus")
			{
				view.SetSelection(view.Text?.Length ?? 0);
				view.RequestFocus();
				return true;
			}

            return false;
        }
        
		/// <summary>
		/// Removes every handler and listener that Attach or SetNativeProperty installed. Clearing
		/// _inputType makes the next attached view receive its input type again.
		/// </summary>
		public override void OnDetachNative()
		{
			_inputType = null;
			var view = NativeView as EditText;
			if (view != null)
			{
				view.FocusChange -= HandleFocusChanged;
				view.TextChanged -= HandleTextChanged;
				view.EditorAction -= EditorAction;
				view.SetOnKeyListener(null);
				view.SetOnTouchListener(null);
			}

			base.OnDetachNative();
		}

		/// <summary>
		/// _maxLines = 1 makes the box single-line by default. InputFormat is set through the
		/// property, not the field, so it goes through AssignAndSet.
		/// </summary>
		public VTextBox() 
		{ 
			this._FontSize = AppConfig.Styles.FontSize_M;
			this._FontColor = AppConfig.Styles.Color_TextDark;
			this._BgColor = "#FFFFFF";
            this._maxLines = 1;
            this._CornerRadius = VirtualUI.S.CornersAll;
			this.InputFormat = InputFormat.None;
			SelfSize = new FlexEngine.SelfSizeDelegate(SelfSizeTextBox);
		}
        
		public VTextBox(string name) : this()
		{
			Name = name;
		}

        protected override FlexSettings FlexInit(FlexSettings flex)
        {
			return base.FlexInit(flex);
        }

        public Action<string> TextChanged { get; set; }

        /// <summary>
        /// An empty padding is replaced with FlexSpacing(5, 10) the first time the box is sized,
        /// and that change stays in Flex. A nonzero MaxLines at or above MinLines overrides the
        /// MinLines height. With a line height of 20, MinLines 2 and MaxLines 4 give 80. MinLines 3
        /// and MaxLines 1 give 60. Vertical padding is then added.
        /// </summary>
        protected void SelfSizeTextBox(ref float w, ref float h)
        {
            if (Flex.Padding.Empty == true)
            {
                Flex.Padding = new FlexSpacing(5, 10);
            }

            if (FlexEngine.IsSet(Flex.Width) == false && FlexEngine.IsSet(w) == false)
            {
                w = GetTextWidth() + Flex.Padding.Horizontal();
            }

            if (FlexEngine.IsSet(Flex.Height) == true)
                return;

            float lineHeight = this.GetTextHeight();

            if (this.MinLines > 0)
                h = this.MinLines * lineHeight;
            if (this.MaxLines > 0 && this.MaxLines >= this.MinLines)
                h = this.MaxLines * lineHeight;

            h += Flex.Padding.Vertical();
        }

        /// <summary>
        /// native->core value change event
        /// </summary>
        /// <param name="newValue"></param>
        public void OnTextChange(string newValue)
        {
            // The event is recorded even when the text has not changed. The user callback receives
            // the captured newValue. Its null check is repeated inside the lambda because
            // TextChanged may be cleared before the scheduled work runs.
            RecordUIEvent(newValue);

            if (this._Text == newValue)
                return;

			//allow edit chains w/o triggering getter/setter events
			this._Text = newValue;
            
            if (TextChanged != null)
            {
                ScheduleInput(() =>
                {
                    TextChanged?.Invoke(newValue);
                });
            }
        }

        public Action EditStarted { get; set; }
        public void OnEditStarted()
        {
            RecordUIEvent(NO_PARAM);

            if (EditStarted != null)
            {
                ScheduleInput(() =>
                {
                    EditStarted?.Invoke();
                });
            }
        }

        public Action EditEnded { get; set; }
        public void OnEditEnded()
        {
            RecordUIEvent(NO_PARAM);

            // This work is scheduled even when EditEnded is null, because it also measures the box
            // again. h starts as NaN and gets a number only from the line-count branches. A NaN
            // result also compares unequal to the frame height, so UpdateUI runs.
            ScheduleInput(() =>
            {
                EditEnded?.Invoke();
                float w = this.Flex.Frame[UIRect.Width] - this.Flex.Padding.Horizontal();
                float h = float.NaN;
                SelfSizeTextBox(ref w, ref h);
                if (h != this.Flex.Frame[UIRect.Height])
                    UpdateUI();
            });

        }


        public Action Completed { get; set; }		
		/// <summary>
		/// Runs from either the Enter-key listener or the IME action. Nothing is scheduled when
		/// Completed is null.
		/// </summary>
		public void OnCompleted()
		{
			if (Completed != null)
			{
                ScheduleInput(() =>
                {
                    Completed?.Invoke();
                });
			}
		}

        public string Placeholder
        {
            get
            {
                if (PlaceholderFn != null)
                    return PlaceholderFn(this);
                return this._Placeholder;
            }
            set { this.AssignAndSet(ref this._Placeholder, value); }
        }
        public Func<VTextBox, string> PlaceholderFn { get; set; }

        string _Placeholder;

        public InputFormat InputFormat
        {
            get
            {
                if (InputFormatFn != null)
                    return InputFormatFn(this);
                return this._InputFormat;
            }
            set { this.AssignAndSet(ref this._InputFormat, value); }
        }
        public Func<VTextBox, InputFormat> InputFormatFn { get; set; }

        InputFormat _InputFormat;

        /// <summary>
        /// Unlike the other properties, MaxLength has no Fn override. A value of 0 or less means no
        /// length filter.
        /// </summary>
        public int MaxLength
        {
            get { return this._MaxLength; }
            set { this.AssignAndSet(ref this._MaxLength, value); }
        }
        int _MaxLength;

        public bool DisablePredictiveSpelling
        {
            get { return this._DisablePredictiveSpelling; }
            set { this.AssignAndSet(ref this._DisablePredictiveSpelling, value); }
        }
        bool _DisablePredictiveSpelling;

        /// <summary>
        /// A null argument keeps the current value. Placeholder and Text fall back to their backing
        /// fields, so a delegate's result is not copied into them.
        /// </summary>
        public void Set(  string text = null, string placeholder = null,
	        Func<VTextBox,string> placeholderFn = null,
	        int? fontSize = null,
	        Action<string> textChanged = null, Action completed = null, 
	        Action editStarted = null, Action editEnded = null,
	        bool? visible = null, Func<VVisualElement, bool> visibleFn = null,
	        Func<VControl, bool> enabledFn = null,
	        int? maxLength = null,
	        bool? disablePredictiveSpelling = null
        )
        {
            this.Text = text ?? this._Text;
            this.Placeholder = placeholder ?? this._Placeholder;
	        this.PlaceholderFn = placeholderFn ?? this.PlaceholderFn;
            this.FontSize = fontSize ?? this._FontSize;
            this.TextChanged = textChanged ?? this.TextChanged;
            this.EditStarted = editStarted ?? this.EditStarted;
            this.EditEnded = editEnded ?? this.EditEnded;
            this.Visible = visible ?? this.Visible;
            this.VisibleFn = visibleFn ?? this.VisibleFn;
			this.EnabledFn = enabledFn ?? this.EnabledFn;
			this.Completed = completed ?? this.Completed;
			this.MaxLength = maxLength ?? this.MaxLength;
			this.DisablePredictiveSpelling = disablePredictiveSpelling ?? this.DisablePredictiveSpelling;
        }

		/// <summary>
		/// Lets a multi-line box scroll its own text inside a scrolling parent. On Down, the parent
		/// is told not to intercept touches. On the first Move, interception is handed back if the
		/// box cannot scroll further in the drag direction. For example, a box already at its top
		/// (CanScrollVertically(-1) is false) with a finger moving down lets the parent scroll.
		/// initalY is cleared after that first Move, so later moves are not checked. OnTouch always
		/// returns false, so the EditText still handles every touch itself.
		/// </summary>
		public class ScrollTouchListener : Java.Lang.Object, View.IOnTouchListener
		{
			private float? initalY;

			public bool OnTouch(View v, MotionEvent e)
			{
				var action = e.Action;
				switch (action)
				{
					case MotionEventActions.Down:
						v.Parent.RequestDisallowInterceptTouchEvent(true);
						initalY = e.RawY;
						break;
					case MotionEventActions.Up:
						v.Parent.RequestDisallowInterceptTouchEvent(false);
						v.PerformClick();
						break;
					case MotionEventActions.Move:
						if (initalY == null)
							return false;

						if ((!v.CanScrollVertically(-1) && initalY < e.RawY)
								|| (!v.CanScrollVertically(1) && initalY > e.RawY))
							v.Parent.RequestDisallowInterceptTouchEvent(false);

						initalY = null;
						break;
				}

				return false;
			}
		}

	}
}
