/*
 * Lists the stored history entries and opens one when it is tapped. A Clear All title button, with
 * Index 1, asks for confirmation before deleting every entry. Initialise must run before Items is
 * used, because it builds the collection.
 */
using System;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.ViewModels
{
	public class HistoryVM : ViewModelBase<EnhancedObservableCollection<IDisplayable>>
	{
		public HistoryVM()
		{
			Items_Command = new DelegateCommand(Items_Execute);

			Title = AppStrings.Current.History;
		}

		public override void Initialise(object[] parameters)
		{
			Model = new EnhancedObservableCollection<IDisplayable>();
			var entries = HistoryEntry.GetEntries();
			// If GetEntries returns null, the list is left empty.
			if (entries != null)
			{
				foreach (var he in entries)
				{
					Model.Add(he);
				}
			}
		}

		protected override void SetTitleUI()
		{
			base.SetTitleUI();

			TitleRightBtn0 = new UIElementConfig { Label_Text = AppStrings.Current.ClearAll, Label_Style = AppConfig.Provider.Config.NavStyle, Index = 1 };
		}
		public override void TitleBtn_Execute(int btnIndex)
		{
			if (btnIndex == 1)
			{
				ShowClearHistoryDialog();
			}
		}

		#region UI Functions

		public EnhancedObservableCollection<IDisplayable> Items { get { return Model; } }
		public DelegateCommand Items_Command { get; private set; }
		public void Items_Execute(object parameter)
		{
			// The parameter is a row index. Indexes past the end, and rows that are not
			// HistoryEntry, are ignored.
			var idx = (int)parameter;
			if (Model == null || Model.Count <= idx) return;
			var he = Model[idx] as HistoryEntry;
			if (he == null) return;
			var nextScreen = AppConfig.Navigation.OpenEntry(he.Id);
			// A non-null result from OpenEntry is shown as an alert message.
			if (nextScreen != null) SetAlert(nextScreen, true);
		}

		public void ShowClearHistoryDialog()
		{
			Dialog_Title = AppStrings.Current.ClearHistory;
			Dialog_Message = null;
			Dialog_Option1 = AppStrings.Current.ClearAll;
			Dialog_Option2 = AppStrings.Current.Cancel;
			Dialog_Option3 = null;
			// Option 0 is the Clear All choice. Cancel does nothing. After deleting, the screen
			// exits.
			Dialog_OnExecute = (option, txt) =>
			{
				if (option == 0)
				{
					HistoryEntry.DeleteAll();
					SetExit();
				}
			};
			ShowDialog();
		}

		#endregion
	}
}
