/*
 * Shows a choice question as a MultiSelectSpinner that gets its options on demand from GetOptions,
 * a copy of FilteredChoices. When that collection changes, the spinner's adapter is reset on the
 * UI thread. A selection from the spinner sends its first index to ChoiceSelected_Execute when it
 * differs from the view model's SelectedIndex. A "SelectedChoice_Text" notification pushes
 * SelectedIndex back into the spinner. In horizontal mode the spinner sits in the header next to
 * the question text, which is narrowed to 40% of the screen width.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Mobile.Views.FormWidgets.Events;

namespace Synotec.Droid.Widgets
{
    /// <summary>
    /// Front-end android view for the choice question view, displays options in a simple spinner
    /// </summary>
    public class SpinnerWidget : QuestionWidget<ChoicesSuperWidgetVM>
    {
        private MultiSelectSpinner _spinnerView;
        public SpinnerWidget(Activity context, ChoicesSuperWidgetVM viewmodel) : base(context, viewmodel)
        {
	        //the main spinner
	        _spinnerView = new MultiSelectSpinner(Context, GetOptions, false, ViewModel.DisplayHorizontal);
			_spinnerView.SelectionChanged = HandleSelectionChanged;
			using (var spinnerLp = LayoutUtils.LayoutFillWidthWrapHeight())
			{
				_spinnerView.LayoutParameters = spinnerLp;
			}

			if (ViewModel.DisplayHorizontal)
	        {
				//for horizontal item, the spinner should be the only view, so we can vertically center everything
				_spinnerView.SetPadding(0, _QuestionText.PaddingTop,0, _QuestionText.PaddingBottom); 
				using (var questionLp = new LinearLayout.LayoutParams((int)(AppConfig.DeviceInfo.ScreenWidth * .4), ViewGroup.LayoutParams.WrapContent))
				{
					_QuestionText.LayoutParameters = questionLp;
				}
		        _HeaderLayout.AddView(_spinnerView);
	        }
	        else
	        {
		        _spinnerView.SetPadding(0, DroidUtils.Dps(10),0, DroidUtils.Dps(10));
				AddView(_spinnerView);
			}

			ViewModel.FilteredChoices.CollectionChanged += HandleCollectionChanged;

	        ViewModel.RaiseAllBindPropertiesChanged();
        }

        private void HandleSelectionChanged(List<int> selectedIndexes)
        {
	        // FirstOrDefault returns 0 for an empty list, so an empty selection is treated as
	        // index 0.
	        var index = selectedIndexes.FirstOrDefault();
	        // Skips the view model when the spinner reports the index it already holds, so the
	        // current choice is not run again.
	        if (ViewModel != null
	            && index != ViewModel.SelectedIndex)
	        {
		        ViewModel.ChoiceSelected_Execute(index);
	        }
        }

		private List<UIElementConfig> GetOptions()
        {
	        // Returns a new list on each call, so the spinner never holds the live collection.
	        return ViewModel.FilteredChoices.ToList();
        }

        private void HandleCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
	        // After Dispose nulls the spinner, collection changes are ignored.
	        if (_spinnerView == null)
		        return;
	        (Context as Activity).RunOnUiThread(_spinnerView.ResetAdapter);
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			base.OnViewModelPropertyChanged(sender, e);
	        if (e.PropertyName == "SelectedChoice_Text")
	        {
		        // Only the view model's single SelectedIndex is pushed, as a one-item selection
		        // list.
		        _spinnerView.SetSelected(new List<int>{ViewModel.SelectedIndex});
	        }
        }

        public override void SetOnLongClickListener(IOnLongClickListener l)
        {
        }

		protected override void Dispose(bool disposing)
        {
	        base.Dispose(disposing);
	        if (_spinnerView != null)
	        {
		        _spinnerView.Dispose();
		        _spinnerView = null;
	        }
        }

	}
}
