/*
 * Backs the settings screen. It exposes localized labels, the signed-in user's details, a
 * remember-answers option, a sync status summary, password change, update check, log out and
 * language choice as bindable properties and commands. Initialise builds a local AppUser, which
 * the password fields then edit, and calls SetStatusText. UploadStatus_Text changes only when
 * SetStatusText runs, so it must be called again after each sync. Most other properties read
 * AppConfig or AppStrings on every get, so they follow global state rather than values held here.
 */
using System;
using System.Collections.Generic;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Mobile.Workers;
using Synotec.Common;
using IdentityModel.OidcClient;
using ServiceStack.ServiceClient.Web;
using ServiceStack;
using ServiceStack.Text;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Mobile.UI.Animations;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Mobile.ViewModels
{
public class SettingsVM : ViewModelBase<object>
{
    public SettingsVM()
    {

        ChangePassword_Command = new DelegateCommand(ChangePassword_Execute);
        CheckUpdates_Command = new DelegateCommand(CheckUpdates_Execute);
        LogOut_Command = new DelegateCommand(LogOut_Execute);

        Title = AppStrings.Current.Settings;
    }


    public override void Initialise(object[] parameters)
    {
        // A separate AppUser holds the typed passwords, so AppConfig.User is not changed until the
        // server accepts the new password.
        User = new AppUser {
            FirstName = AppConfig.User.FirstName,
            LastName = AppConfig.User.LastName,
            EmailAddress = AppConfig.User.EmailAddress,
            Id = AppConfig.User.Id
        };

        SetStatusText();
    }


    // bindings:

    public string Company_Text { get => AppConfig.Provider.Name; }
    public string CompanyLabel_Text { get => AppStrings.Current.Company; }

    public AppUser User { get; private set; }

    public string OptionsHeader_Text { get => AppStrings.Current.Options; }

    public string RememberAnswerLabel_Text { get => AppStrings.Current.RememberAnswers; }
    /// <summary>
    /// The setter stores nothing here. It hands the value to RememberAnswer_Execute, which persists
    /// it on AppConfig.User, and the getter reads it back from there.
    /// </summary>
    public bool RememberAnswer_Bool
    {
        get => AppConfig.User.RememberAnswers;
        set
        {
            RememberAnswer_Execute(value);
        }
    }
    public bool RememberAnswer_Visible 
    { 
        get => !AppConfig.Provider.Config.DisableRememberAnswers;
    }

    public void RememberAnswer_Execute(bool isChecked)
    {
        AppConfig.User.RememberAnswers = isChecked;
        AppConfig.User.Save();

        // Turning the option off deletes, for every form screen, the remembered instance XML (only
        // if it exists) and the remembered files directory (with no existence check).
        if (!AppConfig.User.RememberAnswers)
        {
            var screens = Screen.GetAll<FormScreen>(ScreenType.Form, false);
            if (screens != null)
                foreach (var screen in screens)
                {
                    if (AppConfig.FileSystem.FileExists(screen.RememberedInstanceXmlPath))
                        AppConfig.FileSystem.FileDelete(screen.RememberedInstanceXmlPath);
                    AppConfig.FileSystem.DirectoryDelete(screen.RememberedFilesDirectoryPath);
                }
        }
    }

    public string UploadStatusLabel_Text { get => AppStrings.Current.SyncStatus; }
    public string UploadStatus_Text { get; private set; }

    public void SetStatusText()
    {
        UploadStatus_Text = String.Empty;

        // The last-synced text is added only when LastContentCheck passes HasHappened(0).
        // Otherwise the first line stays empty.
        if (AppConfig.User?.LastContentCheck.HasHappened(0) == true)
        {
            // This default format applies unless the provider config sets a DateFormat.
            var format = "dd-MMM-yyyy HH:mm";
            if (!String.IsNullOrEmpty(AppConfig.Provider.Config.DateFormat))
                format = AppConfig.Provider.Config.GetDateTimeFormat();

            var lastTime = AppConfig.User?.LastContentCheck ?? DateTime.UtcNow;
            UploadStatus_Text = AppStrings.Current.LastSyncedAt.FormatWith(lastTime.ToLocalTime().ToString(format));
        }

        // The newline is always appended, so the pending-transfer text always sits on the second
        // line.
        UploadStatus_Text += "\n";

        // Files waiting to upload are pending upload files plus FormEntryFileUp transfers. Filled
        // forms are FormEntry plus TaskUpdate transfers. A null list counts as 0.
        var filesUpTransfers = FileUploader.GetPendingUploadFiles()?.Count ?? 0;
        filesUpTransfers += Transfer.Get(TransferType.FormEntryFileUp)?.Count ?? 0;
        var filledFormTransfers = Transfer.Get(TransferType.FormEntry)?.Count ?? 0;
        filledFormTransfers += Transfer.Get(TransferType.TaskUpdate)?.Count ?? 0;
        
        if (filesUpTransfers > 0 || filledFormTransfers > 0)
        {
            // SyncPending has "[singular|plural]" groups. The first group is chosen by the form
            // count and the second by the file count. For example, "{0} [form|forms], {1}
            // [file|files]" with 1 form and 3 files becomes "{0} form, {1} files", then FormatWith
            // gives "1 form, 3 files".
            var optionsRegex = new System.Text.RegularExpressions.Regex("\\[(.+?\\|.+?)\\]");
            var m = optionsRegex.Match(AppStrings.Current.SyncPending);
            var opts = m?.Groups[1]?.Value?.Split("|", StringSplitOptions.None);
            var str = AppStrings.Current.SyncPending.Replace(m?.Value, filledFormTransfers == 1 ? opts[0] : opts[1]);
            m = optionsRegex.Match(str);
            opts = m?.Groups[1]?.Value?.Split("|", StringSplitOptions.None);
            str = str.Replace(m?.Value, filesUpTransfers == 1 ? opts[0] : opts[1]);
            UploadStatus_Text += str.FormatWith(filledFormTransfers, filesUpTransfers);
        }
        else
        {
            UploadStatus_Text += AppStrings.Current.SyncNoPending;
        }

        // The private auto-property setter raises no notification, so the binding is refreshed
        // explicitly once the text is built.
        RaisePropertyChanged(nameof(UploadStatus_Text));
    }

    public string YourDetailsHeader_Text { get => AppStrings.Current.YourDetails; }

    public string FirstNameLabel_Text { get => AppStrings.Current.FirstName; }
    public string FirstName_Text { get => User.FirstName; }

    public string LastNameLabel_Text { get => AppStrings.Current.LastName; }
    public string LastName_Text { get => User.LastName; }

    public string EmailAddressLabel_Text { get => AppStrings.Current.EmailAddress; }
    public string EmailAddress_Text { get => User.EmailAddress; }

    public string NewPasswordLabel_Text { get => AppStrings.Current.Password; }
    /// <summary>
    /// All password fields and the change button are hidden for demo users or when the provider
    /// disables password change.
    /// </summary>
    public bool NewPasswordLabel_Visible { get => !AppConfig.User.IsDemoUser && !AppConfig.Provider.Config.DisablePassChange; }
    public string NewPassword_Text { get => User.Password; set { User.Password = value; } }
    public string NewPassword_Hint { get => AppStrings.Current.Password; }
    public bool NewPassword_Visible { get => !AppConfig.User.IsDemoUser && !AppConfig.Provider.Config.DisablePassChange; }

    public string ConfirmPasswordLabel_Text { get => String.Empty; }
    public string ConfirmPassword_Text { get => User.ConfirmPassword; set { User.ConfirmPassword = value; } }
    public string ConfirmPassword_Hint { get => AppStrings.Current.ConfirmPassword; }
    public bool ConfirmPassword_Visible { get => !AppConfig.User.IsDemoUser && !AppConfig.Provider.Config.DisablePassChange; }

    public string ChangePassword_Text { get => AppStrings.Current.ChangePassword; }
    public bool ChangePassword_Visible { get => !AppConfig.User.IsDemoUser && !AppConfig.Provider.Config.DisablePassChange;  }
    public DelegateCommand ChangePassword_Command { get; private set; }
    public void ChangePassword_Execute(object parameter)
    {
        // On validation failure, every error is shown in one alert and no server call is made.
        if (!User.Validate(true))
        {
            SetAlert(User.GetAllErrors(), true);
            return;
        }

        SetBusy(true, AppStrings.Current.UpdatingPasswordOnServer, false, false);

        // Only the new password is sent, along with the provider id. Both callbacks clear the busy
        // state first.
        WebServiceCaller.UpdateUserAsync(
            null,
            User.Password,
            (LoginTxResponse r) =>
            {
                SetBusy(false, null, false, false);
                // The local user gets the new password and is saved only after the server confirms
                // the change.
                AppConfig.User.ApplyNewPassword(User.Password);
                AppConfig.User.Save();
                SetInfoMessage(AppStrings.Current.SavedChangePassword, true);
            },
            (LoginTxResponse r, Exception e) =>
            {
                SetBusy(false, null, false, false);
                // A PasswordPolicyException error code shows the server's own message. Any other
                // failure shows the generic text.
                if (e is WebServiceException wse && wse.ErrorCode == "PasswordPolicyException")
                    SetAlert(wse.ErrorMessage, true);
                else
                    SetAlert(AppStrings.Current.CouldNotChangePassword, true);
            },
            null,
            AppConfig.Provider.Id,
            false,
            null,
            null,
            null
        );
    }

    public string CheckUpdates_Text { get => AppStrings.Current.CheckForUpdates; }
    public DelegateCommand CheckUpdates_Command { get; private set; }
    public void CheckUpdates_Execute(object parameter)
    {
        SetBusy(true, AppStrings.Current.CheckingForUpdates, false, false);

        // The callback clears the busy state and rebuilds the status text, so the last-sync time
        // and pending counts update.
        TransferWorker.CheckForUpdates(() => 
        {
            SetBusy(false, null, false, false);
            SetStatusText(); 
        }, true, false);
        // The cache is cleared right after the check is started, not in its completion callback.
        FileLoader.ClearCache();
    }

    public string LogOut_Text { get => AppStrings.Current.LogOut; }
    public DelegateCommand LogOut_Command { get; private set; }
    public void LogOut_Execute(object parameter)
    {
        AppConfig.Navigation.LogOut(null);
    }


    public string AppVersion_Text { get => "v" + AppConfig.FullAppVersion; }


    public string Translations_SelectedText { get => AppConfig.Settings.CurrentTranslation; }
    public string TranslationsLabel_Text { get => AppStrings.Current.Language; }
    /// <summary>
    /// This is -1 when the current translation is not in the list of names.
    /// </summary>
    public int Translations_SelectedIndex { get => AppStrings.Current.GetTranslationNames().IndexOf(Translations_SelectedText); }
    public bool Translations_Visible { get => AppStrings.Current.GetTranslationNames().Count > 1; }
    public List<UIElementConfig> GetTranslationNames()
    {
        var names = new List<UIElementConfig>();
        int i = 0;
        foreach (var tName in AppStrings.Current.GetTranslationNames())
        {
            // Index is the position in GetTranslationNames, which is the same order SetTranslation
            // takes. IsSelected marks the current translation.
            names.Add(new UIElementConfig() { IsSelected = tName == AppConfig.Settings.CurrentTranslation, Index = i++, Label_Text = tName });
        }
        return names;
    }
    public void Translations_Change(int selectedIndex)
    {
        // -1 means no selection and leaves the language unchanged. All bindings are still raised
        // so every label is read again, in the new language when it changed.
        if (selectedIndex > -1)
            AppStrings.Current.SetTranslation(selectedIndex);

        RaiseAllBindPropertiesChanged();
    }
}
}
