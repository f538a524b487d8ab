/*
 * Builds a search row (search box and barcode button), a selected-choice label, a vertical list of
 * choice rows and a more-matches label, linking each named view to the model through
 * BindingHelper. Typed text goes to the model's Search_Text. The model then changes
 * FilteredChoices, and that change rebuilds every row on the UI thread. A change of
 * SelectedChoice_Text also rebuilds the rows, so the ticks follow the selection. Dispose detaches
 * both handlers before it releases the views.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Android.App;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Droid.Widgets
{
    /// <summary>
    /// Choice question with a search box (and barcode search) over a list of the matching
    /// choices; a tap on a row toggles that choice, the chosen ones are ticked.
    /// </summary>
    public class AutoCompleteWidget : QuestionWidget<ChoicesSuperWidgetVM>
    {
        EditText _search;
        Button _barcodeBtn;
        TextView _selected;
        LinearLayout _choices;
        TextView _moreMatches;

        public AutoCompleteWidget(Activity context, ChoicesSuperWidgetVM viewmodel) : base(context, viewmodel)
        {
            _search = new EditText(Context);
            _search.SetSingleLine(true);
            _search.SetTextSize(Android.Util.ComplexUnitType.Dip, _AnswerFontSize);
            _search.TextChanged += HandleSearchChanged;
            BindingHelper.RegisterView("Search", _search);
            _barcodeBtn = LayoutUtils.GetGradientButton(Context, ViewModel.DisplaySmall);
            BindingHelper.RegisterView("GetBarcode", _barcodeBtn);
            AddViewsToHorizontalLayout(new List<View> { _search, _barcodeBtn });

            _selected = new TextView(Context);
            _selected.SetPadding(10.Dps(), 5.Dps(), 10.Dps(), 5.Dps());
            BindingHelper.RegisterView("SelectedChoice", _selected);
            AddView(_selected);

            _choices = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            AddView(_choices);

            _moreMatches = new TextView(Context);
            _moreMatches.SetPadding(10.Dps(), 5.Dps(), 10.Dps(), 5.Dps());
            BindingHelper.RegisterView("MoreMatches", _moreMatches);
            AddView(_moreMatches);

            // Subscribed before the first LoadChoices so no change after this point is missed;
            // Dispose unsubscribes it.
            ViewModel.FilteredChoices.CollectionChanged += HandleCollectionChanged;
            LoadChoices();
            ViewModel.RaiseAllBindPropertiesChanged();
        }

        void HandleSearchChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Writes only when the texts differ, so text the model already holds is not set on it
            // again.
            if (ViewModel != null && ViewModel.Search_Text != _search.Text)
                ViewModel.Search_Text = _search.Text;
        }

        void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The collection can change off the UI thread, so the rebuild is posted to it; with no
            // Activity nothing is rebuilt.
            Activity?.RunOnUiThread(LoadChoices);
        }

        void LoadChoices()
        {
            // Also guards calls that arrive after Dispose has nulled _choices.
            if (_choices == null || ViewModel?.FilteredChoices == null)
                return;
            // Rows are rebuilt from scratch each time, so each row's position always matches its
            // index in FilteredChoices.
            _choices.RemoveAllViews();
            for (int i = 0; i < ViewModel.FilteredChoices.Count; i++)
            {
                // A per-iteration copy: the lambda below would otherwise capture the shared loop
                // variable and see its final value, the list count.
                var index = i;
                var choice = ViewModel.FilteredChoices[i];
                var row = new TextView(Context)
                {
                    Text = (choice.IsSelected ? "\u2713 " : string.Empty) + choice.Label_Text,
                    Enabled = ViewModel.Choices_Enabled,
                };
                row.SetTextSize(Android.Util.ComplexUnitType.Dip, _AnswerFontSize);
                row.SetPadding(10.Dps(), 8.Dps(), 10.Dps(), 8.Dps());
                // The index refers to FilteredChoices as it was when the rows were built, which
                // stays true because any change to that collection triggers a rebuild.
                row.Click += (s, e) => ViewModel?.ChoiceSelected_Execute(index);
                _choices.AddView(row);
            }
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);
            // The selection is shown only as a tick prefix on the row text, so the rows must be
            // rebuilt when it changes.
            if (e.PropertyName == nameof(ChoicesSuperWidgetVM.SelectedChoice_Text))
                LoadChoices();
        }

        public override void CancelLongPress()
        {
            base.CancelLongPress();
            _search?.CancelLongPress();
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are detached first, so a late collection or text event does not reach views
            // that are being disposed.
            if (ViewModel?.FilteredChoices != null)
                ViewModel.FilteredChoices.CollectionChanged -= HandleCollectionChanged;
            if (_search != null)
                _search.TextChanged -= HandleSearchChanged;
            base.Dispose(disposing);
            _search.DisposeIfNotNull();
            _search = null;
            _barcodeBtn.DisposeIfNotNull();
            _barcodeBtn = null;
            _selected.DisposeIfNotNull();
            _selected = null;
            _choices.DisposeIfNotNull();
            _choices = null;
            _moreMatches.DisposeIfNotNull();
            _moreMatches = null;
        }
    }
}
