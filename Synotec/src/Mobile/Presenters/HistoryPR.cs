/*
 * Shows the saved history entries as a list and lets the user open one or clear them all. Entries
 * are loaded from HistoryEntry.GetEntries when the model is set up and loaded again on every
 * resume. The list and the empty-state placeholder switch visibility on the entry count. A nav-bar
 * button opens a confirmation dialog that deletes all entries and exits the page.
 */
using System.Collections.Generic;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.UI;
using static Synotec.Mobile.UI.VirtualUI;

namespace Synotec.Mobile.Presenters
{
	public class HistoryPR : PagePresenterBase<List<Models.HistoryEntry>, Pages.HistoryVPage>
	{
		public HistoryPR()
		{
			this.Title = T.History;
		}

		protected override void InitialiseModel(params object[] parameters)
		{
			Model = Models.HistoryEntry.GetEntries();
		}

		protected override void InitialisePage()
		{
			base.InitialisePage();
			var p = Page;
			// The third argument shows the list only while entries exist; the empty-state view
			// below uses the opposite test, so only one of the two is visible at a time.
			p.EntryList.Set(
				GetListItem,
				ItemTapped,
				(v) => Model.Count > 0);

			p.EmptyList.Set(
				visibleFn: (v) => Model.Count == 0);
			p.EmptyList.Title.Set(
				T.NoFormsSaved,
				S.Color_TextMediumDark,
				fontSize: S.FontSize_L);
			p.EmptyList.Icon.Set(
				SystemIcon.Form.ToString(),
				null,
				S.Color_TextMediumDark);
		}

		protected override bool CanShowForceSync => false;

		protected override void SetNavBar()
		{
			base.SetNavBar();

			Page.NavBar.RightBtn1.Visible = true;
			Page.NavBar.RightBtn1.Text = T.ClearAll;
			ScreenDesignUtils.ApplyDesignStyle(Page.NavBar.RightBtn1, VirtualUI.P.Config.NavStyle, 0, 0);
			VPage.NavBar.RightBtn1.Tapped = ShowClearHistoryDialog;
		}

		VListItem GetListItem(int position)
		{
			// An out-of-range position yields a blank item instead of an index error.
			if (position < 0 || position >= Model.Count)
				return new VListItem();

			var m = Model[position];
			// Each entry's text must hold at least two newline-separated lines: the first becomes
			// the bold title and the second the subtitle.
			var hLines = m.ToString().Split('\n');
			var item = new VListItem();
			item.TitleLeft.Set(hLines[0], S.Color_TextDark, FontStyle.Bold);
			item.SubLeft.Set(hLines[1], S.Color_TextLight);
			item.Thumb.Set(m.Icon, S.ThumbSmall);
			item.ResolveExcludeds();
			return item;
		}

		public void ItemTapped(VListView v, int position)
		{
			if (Model == null || Model.Count <= position || position < 0) return;
			var historyEntry = Model[position];
			if (historyEntry == null) return;

			// A non-null result is treated as a message and shown to the user in an alert.
			var result = AppConfig.Navigation.OpenEntry(historyEntry.Id);

			if (result != null) ShowAlert(result);
		}

		public override void OnResume()
		{
			// Reloading here makes entries added or removed while the page was hidden show up on
			// return.
			Model = Models.HistoryEntry.GetEntries();
			Page.EntryList.ReloadData(Model);
			base.OnResume();
			Page.UpdateUI(false);
		}

		public void ShowClearHistoryDialog()
		{
			Page.Dialog.Title = T.ClearHistory;
			Page.Dialog.Message = null;
			Page.Dialog.Option1 = T.ClearAll;
			Page.Dialog.Option2 = T.Cancel;
			Page.Dialog.Option3 = null;
			Page.Dialog.OptionSelected = (option) =>
			{
				// Index 0 is Option1, "Clear All"; Cancel (index 1) leaves the history untouched.
				if (option == 0)
				{
					Models.HistoryEntry.DeleteAll();
					SetExit();
					return;
				}
			};
			Page.Dialog.Show();
		}
	}
}
