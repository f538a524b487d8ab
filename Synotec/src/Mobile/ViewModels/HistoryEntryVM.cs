/*
 * Shows the details of one completed form entry: provider branding, form name and version, start
 * and completion times, and the current user as completer. When the entry allows it, a Print title
 * button with Index 1 sends TitleBtn_Execute to print the entry. Play_Command opens a video answer
 * once its file is found, and warns the user otherwise.
 */
using System;
using Synotec.Common;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.ViewModels
{
	public class HistoryEntryVM : ViewModelBase<HistoryEntry>
	{
		public HistoryEntryVM()
		{
			Play_Command = new DelegateCommand(Play_Execute);
		}

		public override void Initialise(object[] parameters)
		{
			// parameters[0] must be a HistoryEntry. Any other value leaves Model null, and the
			// Title line then throws.
			Model = parameters[0] as HistoryEntry;
			Title = Model.FormName;
		}

		protected override void SetTitleUI()
		{
			base.SetTitleUI();

			if (Model.CanPrint)
			{
				TitleRightBtn0 = new UIElementConfig { Label_Text = AppStrings.Current.Print, Label_Style = AppConfig.Provider.Config.NavStyle, Index = 1 };
			}
		}
		public override void TitleBtn_Execute(int btnIndex)
		{
			if (btnIndex == 1)
			{
				AppConfig.Navigation.PrintFormEntry(Model.Id);
			}
		}

		#region UI Functions

		public string ProviderLogo_ImagePath { get { return AppConfig.Provider.LogoPath; } }
		public bool ProviderLogo_Visible { get { return AppConfig.Provider.HasLogo; } }

		public string ProviderName_Text { get { return AppConfig.Provider.Name; } }
		/// <summary>
		/// The provider name is shown only when no logo is available.
		/// </summary>
		public bool ProviderName_Visible { get { return !ProviderLogo_Visible; } }

		public string FormName_Text { get { return Model.FormName; } }

		public string FormVersion_Text { get { return AppStrings.Current.Version + " " + Model.FormVersion.ToString(); } }

		public string StartedAtLabel_Text { get { return AppStrings.Current.StartedAt; } }
		public string StartedAt_Text { get { return Model.StartTimeDisplay(); } }

		public string CompletedAtLabel_Text { get { return AppStrings.Current.CompletedAt; } }
		public string CompletedAt_Text { get { return Model.CompleteTimeDisplay(); } }

		public string CompletedByLabel_Text { get { return AppStrings.Current.CompletedBy; } }
		/// <summary>
		/// Shows the signed-in user, not a value stored on the entry.
		/// </summary>
		public string CompletedBy_Text { get { return AppConfig.User.FirstName + " " + AppConfig.User.LastName; } }

		public DelegateCommand Play_Command { get; set; }
		/// <summary>
		/// The parameter must be a FormAnswer whose Value resolves to a file path for this entry.
		/// An existing file that is not a video does nothing. A missing file gives an alert. Any
		/// exception, including a null answer, is logged and shown as a play failure.
		/// </summary>
		public void Play_Execute(object parameter)
		{
			var data = parameter as FormAnswer;
			try
			{
				var fpath = Model.GetFilePath(data.Value);
				if (AppConfig.FileSystem.FileExists(fpath))
				{
					if (data.Type == FormElementType.Video)
					{
						AppConfig.Navigation.Navigate(Abstraction.AppView.ExtVideoPlay, new object[] { fpath }, null);
					}
				}
				else
				{
					SetAlert(AppStrings.Current.FileCouldNotBeRetrieved, true);
				}
			}
			catch (Exception ex)
			{
				AppConfig.Logger.Error(this, ex, null, false);
				SetAlert(AppStrings.Current.CouldNotPlayVideo, true);
			}
		}

		#endregion
	}
}
