/*
 * Runs a multi-step sign-in screen on an AppUser model. Step 1 takes an email address. It either
 * finds matching direct-login users stored on the device or asks the server which login method
 * applies, and that method is either a password (step 2) or an OpenID Connect browser round trip.
 * Step 2 picks a matching stored user or builds a new one, then either opens the app straight away
 * or verifies with the server. The server's reply can ask for a context choice, a verification
 * code (the 2FA step) or authenticator enrolment. Private flags track the current step, and the
 * bound properties derive their visibility and text from them; callbacks from the web service and
 * the OIDC client feed results back into the same step methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using IdentityModel.OidcClient;
using ServiceStack.ServiceClient.Web;
using ServiceStack.Text;
using Synotec.Mobile.Workers;
using Synotec.Mobile.Abstraction;

namespace Synotec.Mobile.ViewModels
{
    public class LoginVM : ViewModelBase<AppUser>
    {
        #region Fields

        /// <summary>
        /// Session value from the login-method response. While it is set, the password box is
        /// hidden and LoginStep2 always verifies with the server, sending this value along.
        /// ShowLoginStep1 clears it.
        /// </summary>
        private string _oidcSession;

        /// <summary>
        /// Created in LoginMethodSuccess and reused in HandleOidcResultAsync, so the incoming
        /// redirect must be handled by the same view model that prepared the login.
        /// </summary>
        private OidcClient _oidcClient;
        /// <summary>
        /// Authorize state from PrepareLoginAsync; ProcessResponseAsync needs this exact object to
        /// check the redirect that comes back.
        /// </summary>
        private AuthorizeState _oidcState;

        /// <summary>
        /// Step flags: both false means step 1. ShowLoginStep2 and ShowLoginStep2FA each set one
        /// flag and clear the other, so they are never true together.
        /// </summary>
        private bool _isLoginStep2;
        private bool _isLoginStep2FA;
        /// <summary>
        /// Set by LoginStep2 when it builds a fresh user record. VerifyFail deletes that record,
        /// and CompleteLogin tells the start screen about it.
        /// </summary>
        private bool _isNewUser;
        /// <summary>
        /// True when exactly one stored user matches the email, password and context. It lets an
        /// OIDC user fall back to offline sign-in when the server cannot be reached.
        /// </summary>
        private bool _hasOfflineLogin;

        /// <summary>
        /// Contexts offered in step 2. Built from stored users (with a trailing Id -1 entry) or
        /// replaced wholesale by the server's provider list.
        /// </summary>
        private List<ProviderData> _responseProviders = new List<ProviderData>();
        /// <summary>
        /// Position in _responseProviders, not a provider Id; Context_Change sets it and step 1
        /// resets it to 0.
        /// </summary>
        private int _lastContextSelected;
        private AuthType _oidcAuthType;
        /// <summary>
        /// Any non-TwoFactorUser start parameter, kept as text and passed on to the start screen
        /// once login completes.
        /// </summary>
        protected string IncomingUrl { get; set; }

        #endregion

        #region Init

        /// <summary>
        /// The first parameter, if it is a TwoFactorUser, opens the 2FA step with its credentials
        /// queued for PrePopulate. Any other first parameter becomes IncomingUrl. Without one, the
        /// screen starts at step 1.
        /// </summary>
        public override void Initialise(params object[] parameters)
        {
            Model = new AppUser();
            // No stored users means first launch; this gates the demo button and the busy text
            // used in LoginStep2.
            IsFirstLaunch = AppUser.UserCount() == 0;

            Login_Command = new DelegateCommand(Login_Execute);
            User_Command = new DelegateCommand(User_Execute);
            Demo_Command = new DelegateCommand(Demo_Execute);

            ForgotPassword_Command = new DelegateCommand(ForgotPassword_Execute);
            TOTPURL_Command = new DelegateCommand(TOTPURL_Execute);

            if (parameters != null && parameters.Length > 0)
            {
                var twoFactorUser = parameters[0] as TwoFactorUser;
                if (twoFactorUser != null)
                {
                    _emailAddressPrePop = twoFactorUser.Email;
                    _passwordPrePop = twoFactorUser.Password;
                    ShowLoginStep2FA();
                    // Returning here skips the step 1 reset, which would otherwise blank the email
                    // and password, and also skips the background log and settings refresh below.
                    return;
                }
                IncomingUrl = parameters[0].ToString();
            }

            ShowLoginStep1();

            // Both calls are asynchronous, so this catch only sees errors raised while starting
            // them. Results arrive later in VerifyAppSettingsSuccess or VerifyAppSettingsFail.
            try
            {
                //get any events that may have backlogged
                WebServiceCaller.SendEventLogsAsync();

                //get any updated app settings or strings
                WebServiceCaller.UpdateAppSettingsAsync(VerifyAppSettingsSuccess, (r,e) => VerifyAppSettingsFail(e));
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("LoginVM.Initialise", ex);
            }
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        #endregion

        #region Email

        public bool IsFirstLaunch { get; set; }

        public bool IsNewUser { get; private set; }

        public string Email_Text
        {
            get { return Model.EmailAddress; }
            set { Model.EmailAddress = value; }
        }

        public bool Email_Visible
        {
            // The editable box and the read-only label swap places: the label shows in step 2 and
            // in the 2FA step.
            get { return !EmailLabel_Visible; }
        }

        public bool Email_Enabled { get; set; }

        public string Email_Hint
        {
            get { return AppStrings.Current.EmailAddress; }
        }

        public string EmailLabel_Text
        {
            get { return Model.EmailAddress; }
        }

        public bool EmailLabel_Visible
        {
            get { return _isLoginStep2 || _isLoginStep2FA; }
        }
        #endregion

        #region Password

        public string Password_Text
        {
            get { return Model.Password; }
            set { Model.Password = value; }
        }

        public bool Password_Visible
        {
            // An OIDC login supplies its own secret from the token, so the password box shows only
            // in step 2 and only when no session is present.
            get { return _isLoginStep2 && !SharedUtils.HasValue(_oidcSession); }
        }

        public string Password_Hint
        {
            get { return AppStrings.Current.Password; }
        }

        #endregion

        #region Login

        public string Login_Text
        {
            // Reads "Next" on step 1 and on the 2FA step, because only _isLoginStep2 switches it
            // to the sign-in text.
            get { return !_isLoginStep2 ? AppStrings.Current.Next : AppStrings.Current.SignIn; }
        }

        public string Demo_Text
        {
            get { return AppStrings.Current.SeeDemo; }
        }

        public bool Demo_Visible
        {
            get
            {
                // The demo needs the style and the setting to allow it, a device with no stored
                // users, and a screen not yet in step 2.
                return AppConfig.Styles.DemoAllowed && AppConfig.Settings.DemoEnabled && IsFirstLaunch && !_isLoginStep2;
            }
        }

        public DelegateCommand Login_Command { get; set; }

        public DelegateCommand Demo_Command { get; set; }

        #endregion

        #region User - Return to email screen

        public string User_Text
        {
            get { return AppStrings.Current.ChangeUser; }
        }

        public bool User_Visible
        {
            get { return _isLoginStep2 || _isLoginStep2FA; }
        }

        public DelegateCommand User_Command { get; set; }
        #endregion

        #region Forgot Password

        public string ForgotPassword_Text
        {
            get
            {
                return AppStrings.Current.ForgotPassword;
            }
        }

        public string ForgotPassword_Caption
        {
            get
            {
                return ForgotPassword_Text;
            }
        }

        public bool ForgotPassword_Visible
        {
            // Hidden whenever the password box is hidden, so SSO users never see it.
            get { return AppConfig.Settings.ForgotPasswordEnabled && Password_Visible; }
        }

        public string TextColor
        {
            get
            {
                // An explicit link colour wins; otherwise a text colour is derived from the
                // default background.
                return AppConfig.Styles.Color_ForgotLink ??
                       AppUtils.TextColorForBackground(AppConfig.Styles.Color_DefaultBg1);
            }
        }

        public DelegateCommand ForgotPassword_Command { get; set; }
        #endregion

        #region Translations

        public string Translations_Text
        {
            get { return AppConfig.Settings.CurrentTranslation; }
        }

        public int Translations_Selected
        {
            // Gives -1 if the current translation is not among the names.
            get { return AppStrings.Current.GetTranslationNames().IndexOf(Translations_Text); }
        }

        public bool Translations_Visible
        {
            // Shown only when there is more than one language to choose and the screen is not in
            // the 2FA step.
            get { return !_isLoginStep2FA && AppStrings.Current.GetTranslationNames().Count > 1; }
        }

        #endregion

        #region Contexts

        public string Context_Text
        {
            // The Visible guard keeps an empty list from being indexed; outside step 2 these
            // report an empty name, Id 0 and index 0.
            get { return Context_Visible ? _responseProviders.ToArray()[_lastContextSelected].Name : ""; }
        }
        public int Context_Id
        {
            get { return Context_Visible ? _responseProviders.ToArray()[_lastContextSelected].Id : 0; }
        }
        public int Context_Selected
        {
            get { return Context_Visible ? _lastContextSelected : 0; }
        }

        public bool Context_Visible
        {
            get {
                // The null-conditional compare is false for a null list, so a null from the server
                // hides the picker.
                return _isLoginStep2 && _responseProviders?.Count > 0;
            }
        }

        public bool ContextSpacer_Visible
        {
            get
            {
                return Context_Visible;
            }
        }

        #endregion

        #region TOTP
        public string TOTP_Text {
            get;
            set;
        }

        public string TOTP_Hint
        {
            get { return AppStrings.Current.EnterVerificationCode; }
        }

        public bool TOTP_Visible
        {
            get { return _isLoginStep2FA; }
        }
        #endregion

        #region TOTPURL

        public string AuthAppURL { get; set; }
        public bool TOTPURL_Visible
        {
            get
            {
                // The download link appears only after a TOTPRequiredException has supplied
                // AuthAppURL.
                return _isLoginStep2FA && SharedUtils.HasValue(AuthAppURL);
            }
        }
        public string TOTPURL_Text
        {
            get { return AppStrings.Current.DownloadAuthApp; }
        }
        public DelegateCommand TOTPURL_Command { get; set; }


        #endregion

        #region Actions

        /// <summary>
        /// Index is the position in AppStrings' name list, which is the same number
        /// Translations_Change later passes to SetTranslation.
        /// </summary>
        public List<UIElementConfig> GetTranslationNames()
        {
            var names = new List<UIElementConfig>();
            int ix = 0;
            foreach (var translationName in AppStrings.Current.GetTranslationNames())
            {
                names.Add(new UIElementConfig()
                {
                    IsSelected = translationName == AppConfig.Settings.CurrentTranslation,
                    Index = ix++,
                    Label_Text = translationName
                });
            }

            return names;
        }
        /// <summary>
        /// Index is the position in _responseProviders, which Context_Change stores as
        /// _lastContextSelected. Every entry starts unselected.
        /// </summary>
        public List<UIElementConfig> GetContexts()
        {
            var names = new List<UIElementConfig>();
            int ix = 0;

            if (_responseProviders?.Count > 0)
            {
                foreach (var providerData in _responseProviders)
                {
                    names.Add(new UIElementConfig()
                    {
                        IsSelected = false,
                        Index = ix++,
                        Label_Text = providerData.Name
                    });
                }
            }

            return names;
        }
        /// <summary>
        /// Credentials carried in by a TwoFactorUser start parameter; they wait here until
        /// PrePopulate copies them into the model.
        /// </summary>
        string _emailAddressPrePop;
        string _passwordPrePop;
        /// <summary>
        /// Needs both values present. They are copied once and then cleared, so later calls do
        /// nothing.
        /// </summary>
        public void PrePopulate()
        {
            if (Model == null
                || !SharedUtils.HasValue(_emailAddressPrePop)
                || !SharedUtils.HasValue(_passwordPrePop)
            )
                return;

            Model.EmailAddress = _emailAddressPrePop;
            Model.Password = _passwordPrePop;
            _emailAddressPrePop = null;
            _passwordPrePop = null;

            RaiseAllBindPropertiesChanged();
        }

        public void Translations_Change(int selectedIndex)
        {
            // Reselecting the active language or passing -1 changes nothing; a real change
            // refreshes every bound string.
            if (selectedIndex > -1 && selectedIndex != AppStrings.Current.GetLanguageIndex())
            {
                AppStrings.Current.SetTranslation(selectedIndex);
                RaiseAllBindPropertiesChanged();
            }
        }

        /// <summary>
        /// Negative indexes are ignored. No bindings are raised, because Context_Text and friends
        /// are read on the next step-2 sign-in.
        /// </summary>
        public void Context_Change(int selectedIndex)
        {
            if (selectedIndex > -1)
            {
                _lastContextSelected = selectedIndex;
            }
        }

        public void User_Execute(object parameter)
        {
            ShowLoginStep1();
        }

        public void TOTPURL_Execute(object parameter)
        {
            if(SharedUtils.HasValue(AuthAppURL))
            {
                AppConfig.Navigation.OpenWeb(AuthAppURL);
            }
        }

        /// <summary>
        /// Opens a text-input dialog seeded with the current email; option 0 (Send) starts a reset
        /// with whatever text the user left in the box.
        /// </summary>
        public void ForgotPassword_Execute(object parameter)
        {
            Dialog_Title = AppStrings.Current.ForgotPassword;
            Dialog_Message = AppStrings.Current.RecoveryMessage;
            Dialog_Option1 = AppStrings.Current.Send;
            Dialog_Option2 = AppStrings.Current.Cancel;
            Dialog_IsInput = true;
            Dialog_TextInit = Model.EmailAddress;
            Dialog_TextHint = AppStrings.Current.EmailHint;
            Dialog_OnExecute = (option, txt) =>
            {
                if (option == 0)
                {
                    RequestPasswordReset(txt);
                }
            };
            ShowDialog();
        }

        /// <summary>
        /// The email format is checked locally first. The request is a PUT to "loginreset" with a
        /// fresh access key and a 10-second timeout. A reply without Success shows the server's
        /// message, or the generic failure text if it has none.
        /// </summary>
        void RequestPasswordReset(string email)
        {
            if (!SharedUtils.IsValidEmail(email))
            {
                SetAlert(AppStrings.Current.EmailInvalid, true);
                return;
            }
            try
            {
                var request = new LoginResetTx()
                {
                    AccessKey = ServiceAccess.MakeAccessKey(),
                    Email = email
                };

                var client = new JsonServiceClient();
                client.BaseUri = AppConfig.Settings.ApiServiceUrl;
                client.Timeout = new TimeSpan(0, 0, 10);

                client.PutAsync("loginreset", request,
                    (LoginResetTxResponse r) =>
                    {
                        if (r?.Success == true)
                        {
                            SetInfoMessage(AppStrings.Current.RecoverySuccess, true);

                        }
                        else
                        {
                            SetAlert(r?.Message ?? AppStrings.Current.RecoveryFail, true);
                        }
                    },
                    (r, e) => RecoveryFail(e));

            }
            catch (Exception ex)
            {
                RecoveryFail(ex);
            }
        }

        /// <summary>
        /// Always alerts the user; logs only when an exception came with the failure.
        /// </summary>
        void RecoveryFail(Exception e)
        {
            SetAlert(AppStrings.Current.RecoveryFail, true);
            if (e != null)
            {
                AppConfig.Logger.Error("LoginVM.RecoveryFail", e);
            }
        }

        /// <summary>
        /// Marks the model as a demo user with a fixed password and looks up stored users by that
        /// password alone (null email). It reuses the most recently synced match or inserts a clone
        /// of the model, then asks the server to verify with empty credentials, context 0 and the
        /// final true flag.
        /// </summary>
        public void Demo_Execute(object parameter)
        {
            DbHelper.ResetConnections();
            SetBusy(true, AppStrings.Current.SigningIn);

            try
            {
                Model.IsDemoUser = true;
                Model.Password = "demo";

                var users = AppUser.GetUsersInOrderOfLastSync(null, Model.Password);
                var u = users?.FirstOrDefault();
                if (u == null)
                {
                    u = Model.DeepClone();
                    u.PrepareForInsert(Model.Password);

                }
                AppConfig.SetUser(u);

                WebServiceCaller.UpdateUserAsync("", "",
                    VerifySuccess,
                    VerifyFail,
                    MultiContextCallback,
                    0,
                    true);
            }
            catch (Exception e)
            {
                VerifyFail(null, e);
            }
        }


        /// <summary>
        /// Dispatches by step: the support-login shortcut first, then step 1 when neither flag is
        /// set. Step 2 and the 2FA step both end in LoginStep2, which reads TOTP_Text only in the
        /// 2FA step.
        /// </summary>
        public void Login_Execute(object parameter)
        {

            if (HandleSupportLogin()) return;

            if (!_isLoginStep2 && !_isLoginStep2FA)
            {
                // Connections are reset only when a fresh attempt starts from step 1.
                DbHelper.ResetConnections();
            }
            if (_isLoginStep2FA)
            {
                LoginStep2();
            }
            else if (!_isLoginStep2)
            {
                LoginStep1();
            }
            else
            {
                LoginStep2();
            }
        }

        /// <summary>
        /// Clears any earlier support login on every press. Returns true when the email text was a
        /// support-login string, whether or not it parsed, so Login_Execute stops.
        /// </summary>
        bool HandleSupportLogin()
        {
            AppConfig.SupportLogin = null;
            if (!SupportLogin.IsSupportLoginString(Model.EmailAddress))
            {
                return false;
            }
            string cleanPass;
            var sl = SupportLogin.FromSupportLoginString(Model.EmailAddress, out cleanPass);
            if (sl == null)
            {
                SetAlert(AppStrings.Current.EmailInvalid, true);
                return true;
            }
            DbHelper.ResetConnections();
            // A fixed email replaces the support string, and the password parsed out of it becomes
            // the password, before going straight to step 2 with the parsed support login.
            Model.EmailAddress = "q@q.com";
            Model.Password = cleanPass;
            LoginStep2(false, supportLogin: sl);
            return true;
        }

        /// <summary>
        /// Clears the context list, validates the email, and picks the test or production API from
        /// its prefix. It then either shows step 2 from stored data or asks the server for the
        /// login method.
        /// </summary>
        void LoginStep1()
        {
            _responseProviders.Clear();
            _lastContextSelected = 0;

            if (!Model.ValidateEmail())
            {
                SetAlert(Model.GetAllErrors(), true);
                return;
            }

            // An entry beginning "test+" loses those five characters before anything else sees it,
            // and the test API URL is saved.
            if (Model.EmailAddress.StartsWithIgnoreCase("test+"))
            {
                //the test api service needs to know to strip exclude the test+stuff
                Model.EmailAddress = Model.EmailAddress.Substring(5);

                AppConfig.Settings.ApiServiceUrl = AppConfig.GetTestAPIUrl();
                AppConfig.Settings.Save();
            }
            else
            {
                AppConfig.Settings.ApiServiceUrl = AppConfig.GetProdAPIUrl();
                AppConfig.Settings.Save();
            }

            var existingUsers = AppUser.GetUsersInOrderOfLastSync(Model.EmailAddress);
            if (existingUsers?.Count > 0)
            {
                // Only when every stored user for this email logs in directly is the server lookup
                // skipped; one stored OIDC user forces the round trip.
                if (existingUsers.All(u => u.AuthMethod == LoginAuthMethod.Direct))
                {
                    // Builds one entry per distinct ProviderId above 0, ordered by provider name.
                    // The extra Id -1 entry is added only when at least one real provider was
                    // found.
                    foreach (var existing in existingUsers.Where(u => u.ProviderId > 0).OrderBy(p => p.ProviderName))
                    {
                        if (!_responseProviders.Any(r => r.Id == existing.ProviderId))
                        {
                            _responseProviders.Add(new ProviderData() { Id = existing.ProviderId, Name = existing.ProviderName });
                        }
                    }
                    if (_responseProviders.Count > 0)
                    {
                        _responseProviders.Add(new ProviderData() { Id = -1, Name = AppStrings.Current.Other });
                    }

                    ShowLoginStep2();
                    return;
                }
            }

            try
            {
                SetBusy(true, AppStrings.Current.PleaseWait);
                // Results come back through LoginMethodSuccess or LoginMethodFail; the busy
                // indicator stays up until one of them clears it.
                WebServiceCaller.GetLoginMethodAsync(Model.EmailAddress, LoginMethodSuccess, LoginMethodFail);
            }
            catch (Exception ex)
            {
                LoginMethodFail(null, ex);
            }
        }

        /// <summary>
        /// Finds or creates the user, makes it current, then either verifies with the server or
        /// completes login at once. offlineOnly comes from VerifyFail's connection-failure
        /// fallback; supportLogin comes from HandleSupportLogin.
        /// </summary>
        void LoginStep2(bool offlineOnly = false, SupportLogin supportLogin = null)
        {
            // Copying Password into ConfirmPassword means Validate(true) sees the two as equal.
            Model.ConfirmPassword = Model.Password;

            if (!Model.Validate(true))
            {
                SetAlert(Model.GetAllErrors(), true);
                return;
            }
            if(_isLoginStep2FA && !SharedUtils.HasValue(TOTP_Text)) {
                SetAlert(AppStrings.Current.InvalidVerificationCode, true);
                return;
            }

            if (IsFirstLaunch)
            {
                SetBusy(true, AppStrings.Current.FirstTimeSetup);
            }
            else
            {
                SetBusy(true, AppStrings.Current.SigningIn);
            }

            AppUser user = null;
            // Passes the selected Context_Id; outside step 2 this is 0.
            var existingUsers = AppUser.GetUsersInOrderOfLastSync(Model.EmailAddress, Model.Password, Context_Id);
            _hasOfflineLogin = existingUsers?.Count == 1;

            if (_hasOfflineLogin)
            {
                // An OIDC user is taken from storage only when offlineOnly is set; otherwise a
                // single stored match is reused directly.
                if (offlineOnly || !SharedUtils.In(Model.AuthMethod, LoginAuthMethod.Oidc))
                {
                    //the only un-synched user, or offlineOnly
                    _isNewUser = false;
                    user = existingUsers.First();
                }
            }

            // No usable match (none, several, or an OIDC user online) builds a new record from the
            // model, so a failed verify can delete it again.
            if (user == null)
            {
                _isNewUser = true;
                user = Model.DeepClone();
                user.PrepareForInsert(Model.Password, supportLogin);

            }

            try
            {
                AppConfig.SetUser(user);

                // Any of these forces a server check: an OIDC session, no current provider, a user
                // with no secure id, a user flagged for web login, or a provider demanding 2FA
                // every time. Offline-only mode overrides them all, and a support login always
                // verifies.
                bool runVerify = SharedUtils.HasValue(_oidcSession)
                                 || AppConfig.Provider == null
                                 || AppConfig.User.UserIdSecure == null
                                 || AppConfig.User.RequiresWebLogin
                                 || AppConfig.Provider.TwoFAVerifyOnEachLogin;
                if (offlineOnly)
                    runVerify = false;
                if (runVerify || supportLogin != null)
                {
                    try
                    {
                        SetBusy(true, AppStrings.Current.SigningIn);
                        //we try and verify this user
                        string pw = AppConfig.User.UserIdSecure == null ? Model.Password : null;
                        WebServiceCaller.UpdateUserAsync(
                            Model.Password,
                            pw,
                            VerifySuccess, VerifyFail, MultiContextCallback,
                            Context_Id > 0 ? Context_Id : 0, oidcSession: _oidcSession, totp: TOTP_Text,
                            supportLogin: supportLogin
                        );
                    }
                    catch (Exception ex)
                    {
                        VerifyFail(null, ex);
                    }
                }
                else
                {
                    // Skipping verification still runs the start-screen login work, unlike the
                    // server path, which completes with false.
                    CompleteLogin(true);
                }
            }
            catch (Exception ex)
            {
                SetBusy(false, string.Empty);
                ex.Data["Email"] = Model == null ? "-" : Model.EmailAddress;
                AppConfig.Logger.Error(this, ex);
                SetAlert(AppStrings.Current.CouldNotLogin, true);
            }
        }

        /// <summary>
        /// Clears the flags, the credentials and the OIDC session, re-enables the email box and
        /// moves focus to it.
        /// </summary>
        void ShowLoginStep1()
        {
            _isLoginStep2 = false;
            _isLoginStep2FA = false;
            SetBusy(false);
            Model.EmailAddress = string.Empty;
            Model.Password = string.Empty;
            Email_Enabled = true;
            _oidcSession = null;
            RaiseAllBindPropertiesChanged();
            RaisePropertyChanged("Email_Focus");
        }

        /// <summary>
        /// Locks the email box and moves focus to the password; whether the password shows depends
        /// on _oidcSession.
        /// </summary>
        void ShowLoginStep2()
        {
            _isLoginStep2 = true;
            _isLoginStep2FA = false;
            SetBusy(false);
            Email_Enabled = false;
            RaiseAllBindPropertiesChanged();
            RaisePropertyChanged("Password_Focus");
        }
        /// <summary>
        /// Clears any earlier code so a new one must be entered; email and password stay in the
        /// model for the next LoginStep2.
        /// </summary>
        void ShowLoginStep2FA()
        {
            _isLoginStep2FA = true;
            _isLoginStep2 = false;
            TOTP_Text = "";
            SetBusy(false);
            RaiseAllBindPropertiesChanged();
            RaisePropertyChanged("TOTP_Focus");
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// The session is taken before the null check, so a null response also clears it. A direct
        /// method goes to step 2; anything else builds an OIDC client for the configured auth type
        /// and hands the start URL to the platform.
        /// </summary>
        async void LoginMethodSuccess(LoginMethodTxResponse response)
        {
            _oidcSession = response?.OidcConfig?.Session;
            if (response == null)
            {
                LoginMethodFail(response, null);
                return;
            }
            Model.AuthMethod = response.Method;
            if (response.Method == LoginAuthMethod.Direct)
            {
                ShowLoginStep2();
            }
            else
            {
                try
                {
                    _oidcAuthType = response.OidcConfig.AuthType;
                    var options = new OidcClientOptions();
                    var parameters = new Dictionary<string, string>();
                    options.Authority = response.OidcConfig.Authority;
                    options.ClientId = response.OidcConfig.ClientId;
                    // All three branches use the authorization-code flow with a redirect. The two
                    // custom-scheme redirects end in "://oidc", which is what OnIncomingAppLink
                    // matches.
                    options.ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect;
                    options.Flow = OidcClientOptions.AuthenticationFlow.AuthorizationCode;
                    if (response.OidcConfig.AuthType == AuthType.Okta)
                    {
                        options.Scope = "openid profile email offline_access";
                        options.RedirectUri = $"{"FORMS2MOBILE".ToLowerInvariant()}://oidc";
                    }
                    else if (response.OidcConfig.AuthType == AuthType.Azure)
                    {
                        options.Scope = "openid profile email offline_access";
                        options.RedirectUri = $"{"FORMS2MOBILE".ToLowerInvariant()}://oidc";
                        // This type turns off issuer-name and endpoint discovery checks and
                        // access-token-hash checking, and adds an explicit code response_type.
                        options.Policy = new IdentityModel.OidcClient.Policy()
                        {
                            Discovery = new IdentityModel.Client.DiscoveryPolicy()
                            {
                                ValidateIssuerName = false,
                                ValidateEndpoints = false
                            },
                            RequireAccessTokenHash = false
                        };
                        parameters.Add("response_type", "code");
                    }
                    else if (response.OidcConfig.AuthType == AuthType.Ping)
                    {
                        // Keeps the production API URL up to the "/api" segment, drops a trailing
                        // slash and adds the app-redirect path; the whole redirect is lowercased.
                        var appredirect = AppConfig.GetProdAPIUrl().SubstringSafe(0,AppConfig.GetProdAPIUrl().IndexOf("/api")).TrimEnd('/');
                        options.RedirectUri = $"{appredirect}/appredirect?link=FORMS2MOBILE://oidc".ToLowerInvariant();
                        options.Scope = "openid";
                        options.ClientSecret = response.OidcConfig.ClientSecret;
                        options.Policy = new IdentityModel.OidcClient.Policy()
                        {
                            Discovery = new IdentityModel.Client.DiscoveryPolicy()
                            {
                                ValidateEndpoints = false
                            },
                            RequireAccessTokenHash = false
                        };
                        // These extra authorize parameters and the client secret come straight
                        // from the server's OIDC config.
                        parameters.Add("idpid", response.OidcConfig.IdpId);
                        parameters.Add("saasid", response.OidcConfig.SaasId);
                        parameters.Add("connectionid", response.OidcConfig.ConnectionId);
                    }
                    _oidcClient = new OidcClient(options);
                    // The state holds the start URL plus the values needed to check the reply; it
                    // is kept in _oidcState for HandleOidcResultAsync.
                    var state = await _oidcClient.PrepareLoginAsync(parameters);
                    _oidcState = state;
                    // Launching the external flow is marshalled to the UI thread because this runs
                    // after an await.
                    Context.InvokeOnUiThread(() =>
                    {
                        AppConfig.Navigation.LaunchAppForReturn(_oidcState.StartUrl);
                    });
                }
                catch (Exception ex)
                {
                    AppConfig.Logger.Error("LoginMethodSuccess->OidcLogin", ex);
                    SetBusy(false);
                    SetAlert(AppStrings.Current.SSOLoginFailed, true);
                }
            }
        }

        /// <summary>
        /// Claims any link containing "://oidc", in any case, and returns true so nothing else
        /// handles it. Other links return false.
        /// </summary>
        public override bool OnIncomingAppLink(string url)
        {
            if (url != null  && url.ContainsIgnoreCase("://oidc"))
            {
                HandleOidcResultAsync(url);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Validates the redirect through the stored client and state. It checks the identity
        /// claims against the entered email, and on success re-enters LoginStep2 on the UI thread.
        /// Every failure becomes one logged SSO error alert.
        /// </summary>
        async void HandleOidcResultAsync(string url)
        {
            LoginResult result = null;
            try
            {
                result = await _oidcClient.ProcessResponseAsync(url, _oidcState);
                // A null result counts as an error too, so the claims below always come from a
                // successful response.
                if (result?.IsError ?? true)
                {
                    throw new Exception($"SSO Failed - Error: {result?.Error ?? string.Empty}");
                }
                var claims = result?.User?.Claims;
                // Every type needs a "sub" claim because its value becomes the password below.
                if (claims == null || !claims.Any() || !claims.Any(c => c.Type.FastEqualsIgnoreCase("sub")))
                {
                    throw new Exception("SSO Failed - Invalid OidcResult");
                }

                // One type needs an email claim exactly equal to the entered address. Another
                // accepts email, upn or unique_name claims that contain the address. The third
                // needs sub itself to equal the address.
                if (_oidcAuthType == AuthType.Okta
                    &&
                    !claims.Any(c => c.Type.FastEqualsIgnoreCase("email")
                                      && c.Value.FastEqualsIgnoreCase(Model.EmailAddress)
                               )
                )
                {
                    throw new Exception("SSO Failed - Invalid OidcResult");
                }

                if (_oidcAuthType == AuthType.Azure
                    && !claims.Any(c => c.Type.InIgnoreCase("email", "upn", "unique_name") 
                                         && c.Value.ContainsIgnoreCase(Model.EmailAddress)
                    )
                )
                {
                    throw new Exception("SSO Failed - Invalid OidcResult");

                }

                if (_oidcAuthType == AuthType.Ping
                    && !claims.Any(c => c.Type.FastEqualsIgnoreCase("sub")
                                         && c.Value.FastEqualsIgnoreCase(Model.EmailAddress)
                    )
                )
                {
                    throw new Exception("SSO Failed - Invalid OidcResult");
                }

                // The subject id is used as the password. Since _oidcSession is set, LoginStep2
                // will verify with the server and send the session.
                Model.Password = claims.First(c => c.Type.FastEqualsIgnoreCase("sub")).Value;
                Context.InvokeOnUiThread(() =>
                {
                    LoginStep2();
                });
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("LoginVM->HandleIncomingAppLink", ex);
                Context.InvokeOnUiThread(() =>
                {
                    SetBusy(false);
                    SetAlert(AppStrings.Current.SSOLoginFailed, true);
                });
            }
        }

        /// <summary>
        /// Drops any current user and alerts. Only failures with an exception are logged, with the
        /// email and device id, and the log backlog sent.
        /// </summary>
        void LoginMethodFail(LoginMethodTxResponse response, Exception e)
        {
            SetBusy(false, string.Empty);
            SetAlert(AppStrings.Current.LoginFailed, true);
            AppConfig.SetUser(null);

            if (e == null)
                return;

            var u = new AppUser()
            {
                EmailAddress = Model.EmailAddress,
                DeviceIdPlain = AppConfig.DeviceInfo.GetDeviceId()
            };
            AppConfig.Logger.Error(this, e, u);
            WebServiceCaller.SendEventLogsAsync();
        }

        /// <summary>
        /// New settings or strings may change any bound text or visibility, so everything is
        /// re-raised.
        /// </summary>
        void VerifyAppSettingsSuccess(AppSettingsTxResponse response)
        {
            RaiseAllBindPropertiesChanged();
        }

        void VerifyAppSettingsFail(Exception ex)
        {

        }

        /// <summary>
        /// Starts background searches for dirty content and tasks, then runs the transfer worker
        /// and completes login when it finishes.
        /// </summary>
        void VerifySuccess(LoginTxResponse response)
        {
            SetBusy(true, AppStrings.Current.CheckingForUpdates);

            //let's start transferring any dirty content we have in the background
            TransferScheduler.UserContentSearch(10);

            //let's also check for any tasks we may need
            TransferScheduler.UserTaskSearch(10);

            TransferWorker.Start(() => CompleteLogin(false), 2);
        }

        /// <summary>
        /// The server wants a context choice. Its provider list replaces the local one (no "Other"
        /// entry is added), and step 2 is shown again so the next sign-in sends the chosen
        /// Context_Id.
        /// </summary>
        void MultiContextCallback(LoginTxResponse response)
        {
            _responseProviders = response.Providers;
            _lastContextSelected = 0;
            ShowLoginStep2();
        }

        /// <summary>
        /// Undoes the attempt: a record created for this attempt is deleted and the current user
        /// cleared. The error is then routed to offline fallback, 2FA handling or an alert.
        /// </summary>
        void VerifyFail(LoginTxResponse response, Exception e)
        {
            if (_isNewUser)
            {
                AppConfig.User.Delete();
            }
            AppConfig.SetUser(null);
            if (e != null)
            {
                var u = new AppUser()
                {
                    EmailAddress = Model.EmailAddress,
                    DeviceIdPlain = AppConfig.DeviceInfo.GetDeviceId()
                };
                AppConfig.Logger.Error(this, e, u);
            }
            SetBusy(false, string.Empty);
            // An OIDC user with exactly one stored match who hit a connection failure is retried
            // offline; LoginStep2(true) then uses the stored user without verifying.
            if (SharedUtils.In(Model.AuthMethod, LoginAuthMethod.Oidc)
                && _hasOfflineLogin
                && e.IsConnectionFailure())
            {
                LoginStep2(true);
                return;
            }
            if (e is WebServiceException wse)
            {
                // Enrolment: ErrorMessage carries a session key. After the dialog's OK, the
                // enrolment page opens in a web view and the screen moves to the 2FA step for the
                // first code.
                if (wse.ErrorCode == "TOTPEnrollmentException")
                {
                    Context.InvokeOnUiThread(() =>
                    {
                        Dialog_Title = AppStrings.Current.TwoFactorAuthentication;
                        Dialog_Message = AppStrings.Current.RegisterFor2FA;
                        Dialog_Option1 = AppStrings.Current.Ok;
                        Dialog_OnExecute = (option, txt) =>
                        {
                            var sessionKey = wse.ErrorMessage;

                            AppConfig.Navigation.Navigate(AppView.WebDisplay
                                    , new WebDisplayParams
                                    {
                                        WebAddress = $"{AppConfig.StripAPIFromUrl(AppConfig.GetProdAPIUrl())}/AppRedirect/EnrollApp2Fa?sessionKey={sessionKey}",
                                        ExitOnBack = true,
                                        ShowLoadingIndicator = true
                                    }
                                );

                            ShowLoginStep2FA();
                        };
                    
                        ShowDialog();
                    });

                    return;
                }
                if (wse.ErrorCode == "TOTPRequiredException")
                {
                    // ErrorMessage here carries the authenticator download link shown by the
                    // TOTPURL button.
                    AuthAppURL = wse.ErrorMessage;
                    ShowLoginStep2FA();
                    return;
                }
                if (wse.ErrorCode == "TOTPInvalidException")
                {
                    ShowLoginStep2FA();
                    SetAlert(AppStrings.Current.InvalidVerificationCode, true);
                    return;
                }
            }
            // The remaining errors are told apart by exception message text, with a generic
            // verification failure as the last case.
            if (Model.IsDemoUser)
            {
                SetAlert(AppStrings.Current.DemoNotAvailable, true);
            }
            else if (e.Message == "DeviceLimitException")
            {
                SetAlert(AppStrings.Current.DeviceLimitsMessage, true);
            }
            else if (e.Message == "UserLimitException")
            {
                SetAlert(AppStrings.Current.UserLimitsMessage, true);
            }
            else if (e.Message == "AccountSuspendedException")
            {
                SetAlert(AppStrings.Current.AccountSuspendedMessage, true);
            }
            else
            {
                SetAlert(AppStrings.Current.VerificationFailed, true);
            }
            WebServiceCaller.SendEventLogsAsync();
        }

        /// <summary>
        /// Optionally stores the password on the device, then opens the start screen. runLoginBits
        /// is true only on the unverified path, and any incoming link is forwarded.
        /// </summary>
        void CompleteLogin(bool runLoginBits)
        {
            if (AppConfig.Provider.Config.SaveUser)
            {
                AppConfig.DeviceInfo.SavedPassword = Model.Password;
            }

            SetBusy(false, string.Empty);
            object[] parameters = null;
            if (SharedUtils.HasValue(IncomingUrl))
            {
                parameters = new object[] { IncomingUrl };

            }
            AppConfig.Navigation.OpenStartScreen(_isNewUser, runLoginBits,Context,parameters);
        }
        #endregion
    }
}
