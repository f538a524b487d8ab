/*
 * Lists saved form entries, optionally limited to one screen whose Guid is passed as the first
 * Initialise parameter, and lets the user open or delete an entry. The list is reloaded on every
 * OnResume. A tap stores the chosen entry in _selectedEntry, which the open/delete dialog and the
 * delete confirmation then act on, and a confirmed delete calls OnResume again to refresh the
 * list.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Presenters;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synotec.Mobile.Presenters
{
    public class SavedEntriesPR : PagePresenterBase<List<FormEntry>, SavedEntriesVPage>
    {
        /// <summary>
        /// Guid.Empty, the default when no parameter is given, means entries from all screens are
        /// listed.
        /// </summary>
        private Guid _screenKey;
        private FormEntry _selectedEntry;

        public SavedEntriesPR() : base()
        {
            Title = T.SavedForms;
        }

        protected override void InitialiseModel(object[] parameters)
        {
            if (parameters.Length > 0)
            {
                _screenKey = (Guid) parameters[0];
            }
            
            // Starts as an empty list so the page's visibility lambdas can read Model.Count before
            // OnResume loads the entries.
            Model = new List<FormEntry>();
        }

        protected override void InitialisePage()
        {
            base.InitialisePage();

            var page = Page;
            page.EntryList.Set(GetListItem, ItemTapped, v => Model.Count > 0);
            page.EmptyList.Set("#FFFFFF", visibleFn:(v => Model.Count == 0));
            page.EmptyList.Title.Text = T.NoFormsSaved;
            page.EmptyList.Icon.Icon = SystemIcon.List.ToString();
        }

        protected override bool CanShowForceSync => false;
        
        /// <summary>
        /// Out-of-range positions yield a blank item. The entry's text is split on newlines: the
        /// first line becomes the bold title and the second the subtitle.
        /// </summary>
        private VListItem GetListItem(int position)
        {
            if (position < 0 || position >= Model.Count)
            {
                return new VListItem();
            }
            var model = Model[position];

            var lines = model.ToString().Split('\n');
            var item = new VListItem();
            item.TitleLeft.Set(lines[0], S.Color_TextDark, fontStyle:FontStyle.Bold);
            item.SubLeft.Set(lines[1], S.Color_TextLight);
            item.Thumb.Set(model.Icon, S.ThumbSmall);
            item.ResolveExcludeds();
            return item;
        }

        public override void OnResume()
        {
            // IsReady is false while the list reloads and is set true after the page is updated,
            // which lets the recorder log a Ready event.
            IsReady = false;

            if (_screenKey != Guid.Empty)
            {
                Model = FormEntry.GetEntries(_screenKey, false);
            }
            else
            {
                Model = FormEntry.GetEntries(false);
            }
            Page.EntryList.ReloadData(Model);
            base.OnResume();
            Page.UpdateUI();

            IsReady = true;
        }


        public void ItemTapped(VListView v, int position)
        {
            if (Model == null || position < 0 || position >= Model.Count)
            {
                return;
            }

            _selectedEntry = Model[position];
            ShowFormDecisionDialog();
        }

        /// <summary>
        /// Options are indexed from 0. Option 0 opens the entry in the Form view with its id and
        /// screen, 1 asks for confirmation, and 2 (Cancel) matches no case and does nothing.
        /// </summary>
        public void ShowFormDecisionDialog()
        {
            Page.Dialog.Title = T.OpenOrDelete;
            Page.Dialog.Message = null;
            Page.Dialog.Option1 = T.Open;
            Page.Dialog.Option2 = T.Delete;
            Page.Dialog.Option3 = T.Cancel;
            Page.Dialog.OptionSelected = option =>
            {
                switch(option)
                {
                    case 0: //edit
                        var screenModel = Screen.Get<FormScreen>(_selectedEntry.FormId);
                        AppConfig.Navigation.Navigate(AppView.Form, new object[] { _selectedEntry.Id, screenModel });
                        break;
                    case 1: //delete
                        ShowConfirmDeleteDialog();
                        break;

                }
            };
            
            Page.Dialog.Show();
        }

        public void ShowConfirmDeleteDialog()
        {
            Page.Dialog.Title = T.ConfirmDelete;
            Page.Dialog.Message = T.ConfirmDeleteMessage;
            Page.Dialog.Option1 = T.YesDeleteIt;
            Page.Dialog.Option2 = T.Cancel;
            // Option3 is cleared because the same dialog still holds Cancel from the decision
            // dialog. Only option 0 deletes.
            Page.Dialog.Option3 = null;
            Page.Dialog.OptionSelected = option =>
            {
                switch (option)
                {
                    case 0: //yes
                        // After deletion the selection is cleared, and OnResume reloads both the
                        // list and the page.
                        _selectedEntry.Delete();
                        _selectedEntry = null;
                        OnResume();
                        break;
                }
            };

            Page.Dialog.Show();
        }
    }
}
