/*
 * Runs the settings page. It copies the signed-in user's profile into a separate AppUser that
 * backs the password fields and binds the page controls to that copy and to AppConfig. Each toggle
 * is saved straight to AppConfig.User through Upsert. The VisibleFn lambdas read flags that
 * InitialiseModel sets, and InitialiseModel also builds the first upload status text. Both sync
 * actions call TransferWorker.CheckForUpdates and then refresh the nav bar message, the upload
 * status and the page in its callback. A password change goes to the server asynchronously, and
 * the stored user changes only on success.
 */
using System.Collections.Generic;
using Synotec.Common;
using Synotec.Common.Extensions;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;
using static Synotec.Mobile.UI.VirtualUI;
using Synotec.Mobile.Workers;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Screens;
using ServiceStack.ServiceClient.Web;
using ServiceStack.Text;

namespace Synotec.Mobile.Presenters
{
	public class SettingsPR : PagePresenterBase<object, SettingsVPage>
	{
		public SettingsPR() : base()
		{
			Title = T.Settings;
		}

        /// <summary>
        /// Both start true until InitialiseModel computes them; the visibility lambdas below read
        /// them.
        /// </summary>
        private bool _canChangePassword = true;
        private bool _canRememberAnswers = true;

		protected override void InitialiseModel(params object[] parameters)
		{
			// A new object rather than AppConfig.User, so typed Password and ConfirmPassword land
			// on this copy and reach the stored user only after the server accepts the change.
			User = new AppUser
			{
				Id = AppConfig.User.Id,
				FirstName = AppConfig.User.FirstName,
				LastName = AppConfig.User.LastName,
				EmailAddress = AppConfig.User.EmailAddress,
				LoginId = AppConfig.User.LoginId
			};

            // Demo users and a config switch both hide every password control.
            _canChangePassword = !AppConfig.User.IsDemoUser && !VirtualUI.P.Config.DisablePassChange;
            _canRememberAnswers = !VirtualUI.P.Config.DisableRememberAnswers;
            // When remembering is disabled, the stored flag is forced off in memory; this method
            // does not Upsert it.
            if (!_canRememberAnswers)
            {
                AppConfig.User.RememberAnswers = false;
            }
            
			SetUploadStatus();
		}

		protected override void InitialisePage()
		{
			base.InitialisePage();

			var p = Page;

			p.FirstName.TextFn = v => User.FirstName;
			p.LastName.TextFn = v => User.LastName;
			// Falls back to the email address when LoginId is null.
			p.LoginId.TextFn = v => User.LoginId ?? User.EmailAddress;
			p.NewPasswordLabel.VisibleFn = v => _canChangePassword;
			p.NewPassword.Set(textChanged: text => User.Password = text, visibleFn: v => _canChangePassword);
			p.ConfirmPasswordLabel.VisibleFn = v => _canChangePassword;
			p.ConfirmPassword.Set(textChanged: text => User.ConfirmPassword = text, visibleFn: v => _canChangePassword);
			p.ChangePasswordBtn.Set(visibleFn: v => _canChangePassword, tapped: ChangePasswordTapped);

			// The scrollbar option appears only on Windows devices without touch.
			p.ShowScrollbarsLayout.Visible = VirtualUI.D.OS == DeviceOS.Windows && !VirtualUI.D.IsTouchEnabled;
			p.ShowScrollbars.Set(isChecked: AppConfig.ShouldShowScrollBars(), change: ShowScrollbarsChecked);

			// The basic camera option appears only on Android.
			p.BasicCameraLayout.Visible = VirtualUI.D.OS == DeviceOS.Android;
            p.BasicCamera.Set(isChecked: AppConfig.User.BasicCamera, change: isChecked =>
            {
                // Turning the option on asks for confirmation first, while turning it off saves at
                // once without a prompt.
                if (isChecked)
                {
                    p.Dialog.Title = VirtualUI.T.BasicCamera;
                    p.Dialog.Message = VirtualUI.T.BasicCameraHint;
                    p.Dialog.Option1 = VirtualUI.T.Yes;
                    p.Dialog.Option2 = VirtualUI.T.Cancel;
                    p.Dialog.Option3 = null;
                    p.Dialog.OptionSelected = option =>
                    {
                        // Option 0 is Yes, which saves the choice; any other option unticks the
                        // box and leaves the stored value unchanged.
                        if (option == 0)
                        {
                            AppConfig.User.BasicCamera = isChecked;
                            AppConfig.User.Upsert();
                        }
                        else
                        {
                            p.BasicCamera.IsChecked = false;
                        }
                    };
                    Page.Dialog.Show();
                }
                else
                {
                    AppConfig.User.BasicCamera = isChecked;
                    AppConfig.User.Upsert();
                }
            });
			p.RememberAnswersLayout.VisibleFn = v => _canRememberAnswers;
			p.RememberAnswers.Set(isChecked: AppConfig.User.RememberAnswers, change: RememberAnswerChecked);

			// The picker appears only when more than one translation exists.
			p.LanguagePickerLayout.VisibleFn = v => VirtualUI.T.GetTranslationNames().Count > 1;
			p.LanguagePicker.Set(
				selectedIndex: VirtualUI.T.GetTranslationNames().IndexOf(AppConfig.Settings.CurrentTranslation),
				itemsFn: v => {
					var items = new List<VPickerItem>();
					var idx = 0;
					foreach (var n in VirtualUI.T.GetTranslationNames())
					{
						items.Add(new VPickerItem { Selected = n == AppConfig.Settings.CurrentTranslation, Index = idx++, Text = n });
					}
					return items;
				},
				selectionChanged: (idx, sel) => {
					// Ignores "no selection" (-1) and a reselect of the active language. For
					// example, with [English, French] and English active, picking 1 switches and
					// redraws the texts.
					if (sel > -1 && sel != VirtualUI.T.GetLanguageIndex())
                    {
						VirtualUI.T.SetTranslation(sel);
						Page.UpdateUI(false);
					}
				}
			);

			p.UploadStatus.TextFn = v => UploadStatus;
			p.ForceSyncBtn.Tapped = ForceSyncTapped;
			p.LogOutBtn.Tapped = () => {
                // Calls the recorder hook before logging out; a null recorder is skipped.
                AppConfig.Recorder?.ResumeAfterLogin(true);
                AppConfig.Navigation.LogOut(null, true);
            };

            // The VisibleFn is cleared so the fixed Visible = false is the only visibility setting
            // left on the recording controls.
            p.AppRecordingName.VisibleFn = null;
            p.AppRecordingName.Visible = false;
            p.AppRecordingBtn.VisibleFn = null;
            p.AppRecordingBtn.Visible = false;
		}

        protected override bool CanShowForceSync => false;

        public override void OnResume()
		{
            // IsReady stays false for the whole of base.OnResume and the UI refresh, and becomes
            // true only after both finish.
            IsReady = false;
            base.OnResume();
            Page.UpdateUI(false);
            IsReady = true;
		}

		protected override void SetSyncStatusBanner()
		{
            // Keeps the sync banner shown on this page and gives it the current status message.
            VPage.NavBar.SyncStatusBanner.Excluded = false;
            VPage.NavBar.SyncMessage.Text = GetSyncStatusMessage();
		}

        private string _appRecordingName = string.Empty;

		public AppUser User { get; private set; }
		public string UploadStatus { get; private set; }
		public string LastContentCheck { get; private set; }

		/// <summary>
		/// Saves the choice, then toggles every VScrollLayout found anywhere under the page.
		/// </summary>
		protected void ShowScrollbarsChecked(bool isChecked)
		{
			AppConfig.User.ShowScrollbars = isChecked;
			AppConfig.User.Upsert();
            foreach (var sl in Page.ChildrenOfTypeRecurse<VScrollLayout>())
            {
                sl.ToggleVerticalScrollbar();
            }
		}

		public void RememberAnswerChecked(bool isChecked)
		{
			AppConfig.User.RememberAnswers = isChecked;
			AppConfig.User.Upsert();
            // Turning remembering off deletes each form screen's saved instance XML, if it exists,
            // and its remembered-files directory.
            if (!AppConfig.User.RememberAnswers)
            {
                var screens = Screen.GetAll<FormScreen>(ScreenType.Form, false);
                if (screens != null)
                {
                    foreach (var screenDef in screens)
                    {
                        if (AppConfig.FileSystem.FileExists(screenDef.RememberedInstanceXmlPath))
                        {
                            AppConfig.FileSystem.FileDelete(screenDef.RememberedInstanceXmlPath);
                        }
                        AppConfig.FileSystem.DirectoryDelete(screenDef.RememberedFilesDirectoryPath);
                    }
                }
            }
		}

		public void ChangePasswordTapped()
		{
			// Validation runs on the local copy; on failure all errors are shown and no server
			// call is made.
			if (!User.Validate(true))
			{
				ShowAlert(User.GetAllErrors());
				return;
			}

			SetBusy(true, T.UpdatingPasswordOnServer);

			// Sends the stored user together with the new password taken from the copy, scoped to
			// the current provider id.
			WebServiceCaller.UpdateUserAsync(AppConfig.User, null, User.Password, 
                (r, s) => {
					SetBusy(false);
					// On success, the login response is applied and the new password is stored
					// locally before the single Upsert; provider data is refreshed only if the
					// response carries it.
					AppConfig.User.FromLoginTx(r);
					AppConfig.User.ApplyNewPassword(User.Password);
					AppConfig.User.Upsert();
					if (r.Provider != null)
                    {
						Provider.FromDownload(r.Provider);
					}
					ShowInfoMessage(T.SavedChangePassword, 3000);
				}, 
                (r, ex) => {
					SetBusy(false);
					var wex = ex as WebServiceException;
					// Only the server's PasswordPolicyException error shows the server's own
					// message; any other failure shows a generic alert.
					if (wex != null && wex.ErrorCode == "PasswordPolicyException")
                    {
						ShowAlert(wex.ErrorMessage);
					}
                    else
                    {
						ShowAlert(T.CouldNotChangePassword);
					}
				},
                null, AppConfig.Provider.Id);
		}

		protected override void SyncStatusBarTapped()
		{
			SetBusy(true, T.CheckingForUpdates);
			TransferWorker.CheckForUpdates(() => {
                // If the page is gone by the time the check finishes, the callback does nothing,
                // including clearing busy.
                if (Page == null) return;
				SetBusy(false);
				AppConfig.Recorder?.RecordAppState(true);
                VPage.NavBar.SyncMessage.Text = GetSyncStatusMessage();
				SetUploadStatus();
				Page.UpdateUI();
			});
		}

		public void ForceSyncTapped()
		{
			SetBusy(true, T.CheckingForUpdates);
			TransferWorker.CheckForUpdates(() => {
                if (Page == null) return;
				SetBusy(false);
				AppConfig.Recorder?.RecordAppState(true);
                VPage.NavBar.SyncMessage.Text = GetSyncStatusMessage();
				SetUploadStatus();
				Page.UpdateUI();
            }, 
            false,
            false);
			// These steps follow the CheckForUpdates call itself, not its callback.
			FileLoader.ClearCache();
            VirtualUI.D.RestartNotificationPolling();
		}

		private void SetUploadStatus()
		{
			UploadStatus = string.Empty;
			// The "last synced" line appears only once a content check has happened and uses the
			// configured date format if one is set.
			if (AppConfig.User?.LastContentCheck.HasHappened() == true)
            {
				var format = P.Config.DateFormat.HasValue() ? P.Config.GetDateTimeFormat() : "dd-MMM-yyyy HH:mm";
				var lastDownloaded = AppConfig.User?.LastContentCheck ?? CoreTime.UtcNow;
				UploadStatus = T.LastSyncedAt.FormatWith(lastDownloaded.ToLocalTime().ToString(format)) + "\n";
			}
			// Pending files are file uploads plus FormEntryFileUp transfers, and pending forms are
			// FormEntry plus TaskUpdate transfers; a null list counts as 0.
			var pendingUploadCount = FileUploader.GetPendingUploadFiles()?.Count ?? 0;
            pendingUploadCount += Transfer.Get(TransferType.FormEntryFileUp)?.Count ?? 0;
			var pendingFormCount = Transfer.Get(TransferType.FormEntry)?.Count ?? 0;
            pendingFormCount += Transfer.Get(TransferType.TaskUpdate)?.Count ?? 0;
			if (pendingUploadCount > 0 || pendingFormCount > 0)
            {
                // parse message to display the correct plural
                var pendingPattern = "\\[(.+?\\|.+?)\\]";
                // The first [a|b] group picks the form wording and the second picks the file
                // wording. E.g. "{0} [form|forms], {1} [file|files]" with 1 form and 3 files gives
                // "{0} form, {1} files", and FormatWith then gives "1 form, 3 files".
                var pendingformMatch = System.Text.RegularExpressions.Regex.Match(T.SyncPending, pendingPattern);
                var pendingFormOptions = pendingformMatch?.Groups[1]?.Value?.Split('|');
                var pendingMessage = T.SyncPending.Replace(pendingformMatch?.Value, pendingFormCount == 1 ? pendingFormOptions[0] : pendingFormOptions[1]); 
                var pendingFilesMatch = System.Text.RegularExpressions.Regex.Match(pendingMessage, pendingPattern);
                var pendingFilesOptions = pendingFilesMatch?.Groups[1]?.Value?.Split('|');
                pendingMessage = pendingMessage.Replace(pendingFilesMatch?.Value, pendingUploadCount == 1 ? pendingFilesOptions[0] : pendingFilesOptions[1]);

                UploadStatus += pendingMessage.FormatWith(pendingFormCount, pendingUploadCount);
			}
            else
            {
				// Appended after any "last synced" line.
				UploadStatus += T.SyncNoPending;
			}
		}
	}
}
