/*
 * Lists saved form entries, either for one screen key or for all screens, and refreshes the list
 * on resume and after a delete. Tapping an entry stores it and shows an open-or-delete dialog.
 * Open navigates to the form with the entry id and its screen; Delete asks for confirmation, then
 * deletes the entry and reloads the list.
 */
using Synotec.Common;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using ServiceStack.Text;
using System;

namespace Synotec.Mobile.ViewModels
{
    public class SavedFormsVM : ViewModelBase<EnhancedObservableCollection<FormEntry>>
    {
        private Guid _screenKey;
        private FormEntry _selectedEntry;

        public SavedFormsVM()
        {
            Entries_Command = new DelegateCommand(Entries_Execute);
            Title = AppStrings.Current.SavedForms;
        }

        public override void Initialise(object[] parameters)
        {
            // With no parameters the key stays Guid.Empty, which RefreshModel treats as a request
            // for all entries.
            if (parameters.Length != 0) _screenKey = (Guid)parameters[0];

            Model = new EnhancedObservableCollection<FormEntry>();
            RefreshModel();
        }
          
        private void RefreshModel()
        {
            if (_screenKey != Guid.Empty)
            {
                // Model is refilled in place rather than reassigned, so Entries keeps returning
                // the same collection.
                Model.Replace(FormEntry.GetEntriesObservable(_screenKey, false));
            }
            else
            {
                Model.Replace(FormEntry.GetEntriesObservable(false));
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            RefreshModel();
        }

        #region Properties

        public string EmptyList_Text
        {
            get { return AppStrings.Current.NoFormsSaved; }
        }

        public EnhancedObservableCollection<FormEntry> Entries
        {
            get { return Model; }
        }

        #endregion

        #region Commands

        public DelegateCommand Entries_Command { get; private set; }

        public void Entries_Execute(object parameter)
        {
            int index = (int)parameter;
            // The dialog callbacks read this field later, so it must hold the tapped entry until
            // the user makes a choice.
            _selectedEntry = Entries[index];
            ShowFormDecisionDialog();
        }

        public void ShowFormDecisionDialog()
        {
            Dialog_Title = AppStrings.Current.OpenOrDelete;
            Dialog_Message = null;
            Dialog_Option1 = AppStrings.Current.Open;
            Dialog_Option2 = AppStrings.Current.Delete;
            Dialog_Option3 = AppStrings.Current.Cancel;
            // Options are zero-based: 0 opens the form, 1 asks to confirm the delete, and 2
            // (Cancel) does nothing.
            Dialog_OnExecute = (option, txt) =>
            {
                switch (option)
                {
                    case 0:
                        FormScreen screen = Screen.Get<FormScreen>(_selectedEntry.FormId);
                        AppConfig.Navigation.Navigate(AppView.Form, new object[] { _selectedEntry.Id, screen }, null);
                        break;
                    case 1:
                        ShowConfirmDeleteDialog();
                        break;
                }
            };
            ShowDialog();
        }

        public void ShowConfirmDeleteDialog()
        {
            Dialog_Title = AppStrings.Current.ConfirmDelete;
            Dialog_Message = AppStrings.Current.ConfirmDeleteMessage;
            Dialog_Option1 = AppStrings.Current.YesDeleteIt;
            Dialog_Option2 = AppStrings.Current.Cancel;
            Dialog_Option3 = null;
            Dialog_OnExecute = (option, txt) =>
            {
                if (option == 0)
                {
                    // After the delete the field is cleared, the list is reloaded, and
                    // EmptyList_Text is raised again so the view can show the empty message.
                    _selectedEntry.Delete(true);
                    _selectedEntry = null;

                    RefreshModel();
                    RaisePropertyChanged("EmptyList_Text");
                }
            };
            ShowDialog();
        }

        #endregion
    }
}
