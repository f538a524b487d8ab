/*
 * Shows a choice question as a row of coloured buttons, one per entry in the view model's
 * FilteredChoices, placed in the header by the base class's horizontal layout. The widget listens
 * to that collection and rebuilds the whole row whenever it changes, so _buttons follows
 * FilteredChoices order. A click becomes an index into that list and is handed to
 * ChoiceSelected_Execute. Selection and read-only changes restyle or re-enable the existing
 * buttons, and Dispose detaches the handlers before releasing the buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Utils;

namespace Synotec.Droid.Widgets
{
    public class ListWidget : QuestionWidget<ChoicesSuperWidgetVM>
    {
        /// <summary>
        /// Holds the buttons in the same order as FilteredChoices at the last rebuild. The click
        /// and restyle code relies on position i matching choice i.
        /// </summary>
        private List<Android.Views.View> _buttons;
        public ListWidget(Activity context, ChoicesSuperWidgetVM viewmodel)
            : base(context, viewmodel)
        {
            _buttons = new List<Android.Views.View>();
            ViewModel.FilteredChoices.CollectionChanged += HandleCollectionChanged;
            LoadHorizontal();
            ViewModel.RaiseAllBindPropertiesChanged();
        }

        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (FormEntryActivity != null)
            {
                // The rebuild goes through RunOnUiThread so views are only touched on the UI
                // thread. Without a form activity no rebuild is possible, so the handler
                // unsubscribes itself instead.
                FormEntryActivity.RunOnUiThread(() => LoadHorizontal());
            }
            else
            {

                if(ViewModel != null)
                {
                    ViewModel.FilteredChoices.CollectionChanged -= HandleCollectionChanged;
                }
            }
        }

        private void LoadHorizontal()
        {
            if(ViewModel.FilteredChoices == null)
            {
                return;
            }

            // Tears down the previous row: the container of the first button is removed from the
            // header, each button is detached from its parent, and the list is emptied before new
            // buttons are made.
            if (_buttons.Count > 0)
            {
                _HeaderLayout.RemoveView(_buttons.First().Parent as Android.Views.View);

                foreach (var btn in _buttons)
                {
                    (btn.Parent as ViewGroup).RemoveView(btn);
                }

                _buttons.Clear();
            }

            var labels = new List<string>();

            for (int i = 0; i < ViewModel.FilteredChoices.Count; i++)
            {
                var button = ViewModel.FilteredChoices[i];
				// Labels are collected only when they are displayed, so the list gets one entry
				// per button and lines up with _buttons by index.
				if (this.ViewModel.DisplayLabels)
				{
					labels.Add(button.Label_Text);
				}
				// Small buttons are given a height of 5dp; otherwise -1 is passed through to the
				// helper.
				var h = ViewModel.DisplaySmall ? 5.Dps() : -1;
				var btn = LayoutUtils.GetGradientButton(Context, button.Color.ToColor(), ViewModel.DisplaySmall, h);

                btn.Text = button.Label_Text;
                btn.Enabled = ViewModel.Choices_Enabled;
                btn.Click += HandleClick;
                _buttons.Add(btn);
            }

            this.AddViewsToHorizontalLayout(
                _buttons,
                this.ViewModel.DisplayLabels ? labels : null
                );
        }

        void HandleClick(object sender, EventArgs e)
        {
            // IndexOf yields the choice index because the buttons were created in FilteredChoices
            // order. Tapping the third button executes choice 2, and a sender not in the list
            // gives -1.
            var idx = _buttons.IndexOf(sender as Button);

            ViewModel.ChoiceSelected_Execute(idx);
            
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);

            // This also stops the handler from working on buttons after Dispose has nulled
            // _buttons.
            if (this.ViewModel == null || this._HeaderLayout == null || _buttons == null)
            {
                return;
            }

            // A selection change redraws every button's gradient from its choice colour. This
            // assumes _buttons still mirrors FilteredChoices; if the list changed before the
            // rebuild ran, the redraw is skipped and the pending rebuild creates fresh buttons.
            if (e.PropertyName == "SelectedChoice_Text" && _buttons.Count == ViewModel.FilteredChoices.Count)
            {
                foreach (var btn in ViewModel.FilteredChoices)
                {
                    var index = ViewModel.FilteredChoices.IndexOf(btn);

                    var buttonView = _buttons[index] as Button;

                    // A button whose text no longer matches its choice label keeps its current
                    // background.
                    if (buttonView == null || buttonView.Text != btn.Label_Text)
                    {
                        continue;
                    }

                    using (var d = LayoutUtils.GetGradientBtnBackground(btn.Color.ToColor(), AppConfig.Styles.CornersAll))
                    {
                        buttonView.Background = d;
                    }
                }
            }

            // Enabling follows Choices_Enabled, the same value applied when the buttons are built.
            if (e.PropertyName == "IsReadOnly")
            {
                foreach (var item in _buttons)
                {
                    item.Enabled = ViewModel.Choices_Enabled;
                }
            }
        }

        public override void SetOnLongClickListener(IOnLongClickListener l)
        {
            if (_buttons == null)
                return;
            foreach (var button in _buttons)
            {
                button.SetOnLongClickListener(l);
            }
        }

        public override void CancelLongPress()
        {
            base.CancelLongPress();
            if (_buttons == null)
                return;
            foreach (var button in _buttons)
            {
                button.CancelLongPress();
            }
        }


        protected override void Dispose(bool disposing)
        {
            // Unsubscribing from FilteredChoices stops later collection changes from rebuilding a
            // disposed widget. Each click handler is removed before its button is disposed.
            base.Dispose(disposing);
            if(ViewModel != null)
            {
                ViewModel.FilteredChoices.CollectionChanged -= HandleCollectionChanged;
            }

            if(_buttons != null)
            {
                foreach (var item in _buttons)
                {
                    item.Click -= HandleClick;
                    item.DisposeIfNotNull();
                }
                _buttons.Clear();
                _buttons = null;
            }
        }
    }
}
