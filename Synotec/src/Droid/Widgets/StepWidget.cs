/*
 * Builds exactly three gradient buttons in one row. Each button takes its text and visibility from
 * the model by index, and a click calls Button_Execute with that index. The background is green
 * for the button at the model's SelectedIndex and the default colour for the others. Only
 * backgrounds are refreshed when SelectedIndex changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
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
    /// <summary>
    /// Up to three step buttons; the chosen one is shown in the green style, the others in the
    /// default one.
    /// </summary>
    public class StepWidget : QuestionWidget<StepWidgetVM>
    {
        readonly List<Button> _buttons = new List<Button>();

        public StepWidget(Activity context, StepWidgetVM viewmodel) : base(context, viewmodel)
        {
            // All three buttons are always created; hidden ones are set to Gone, so they take no
            // space in the row.
            for (int i = 0; i < 3; i++)
            {
                // A copy per iteration, so each click handler keeps its own index.
                var index = i;
                var button = LayoutUtils.GetGradientButton(Context, ColorFor(i), ViewModel.DisplaySmall);
                button.Text = ViewModel.ButtonText(i);
                button.Visibility = ViewModel.ButtonVisible(i) ? ViewStates.Visible : ViewStates.Gone;
                // The read-only state is read once, at build time.
                button.Enabled = !ViewModel.IsReadOnly;
                button.Click += (s, e) => ViewModel.Button_Execute(index);
                _buttons.Add(button);
            }
            AddViewsToHorizontalLayout(new List<View>(_buttons));
            ViewModel.RaiseAllBindPropertiesChanged();
        }

        /// <summary>
        /// For example, with SelectedIndex 1, button 1 is green and buttons 0 and 2 use the default
        /// colour; an index outside 0 to 2 leaves all three default.
        /// </summary>
        Android.Graphics.Color ColorFor(int index) =>
            (index == ViewModel.SelectedIndex ? AppConfig.Styles.Color_GreenBtnBg : AppConfig.Styles.Color_DefaultBtnBg).ToColor();

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);
            // Text, visibility and enabled state are not refreshed here, only each button's
            // background.
            if (e.PropertyName == nameof(StepWidgetVM.SelectedIndex))
                for (int i = 0; i < _buttons.Count; i++)
                    _buttons[i].Background = LayoutUtils.GetGradientBtnBackground(ColorFor(i), AppConfig.Styles.CornersAll);
        }

        /// <summary>
        /// Does not call base; each step button gets the listener instead.
        /// </summary>
        public override void SetOnLongClickListener(IOnLongClickListener l)
        {
            foreach (var button in _buttons)
                button.SetOnLongClickListener(l);
        }

        public override void CancelLongPress()
        {
            base.CancelLongPress();
            foreach (var button in _buttons)
                button.CancelLongPress();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            foreach (var button in _buttons)
                button.DisposeIfNotNull();
            // The list is cleared after its buttons are released, so nothing refers to disposed
            // views.
            _buttons.Clear();
        }
    }
}
