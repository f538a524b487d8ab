/*
 * Drives screen navigation for the mobile app: it keeps a stack of navigation actions, each
 * holding a presenter, and turns a requested AppView into either a native page change or an
 * external hand-off. Navigate runs PrepareNavigate, which resolves and initialises the presenter
 * and pushes it, then calls the platform-specific NavInternal or NavExternal; GoBackInternal pops
 * that stack in reverse. Higher-level entry points (Start, OpenStartScreen, OpenScreen, OpenEntry,
 * launch links and screen-design interactions) reduce to Navigate calls or dialogs on the current
 * page. Session expiry, logout and background transfer starts are also handled here, through the
 * shared AppConfig state.
 */
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;
using System;
using System.Collections.Generic;
using Synotec.Mobile.Workers;
using Synotec.Mobile.Models;
using Synotec.Mobile.Presenters;
using System.Linq;
using Synotec.Mobile.Utils;
using NRosa.Core.Model.Condition;
using System.IO;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels;

namespace Synotec.Mobile.Abstraction
{
    /// <summary>
    /// Platform subclasses supply the native page switching and the OS launchers; everything else
    /// in navigation is shared.
    /// </summary>
    public abstract class NavigationBase
    {
        /// <summary>
        /// One entry per AppView that can be shown inside the app; the constructor fills in
        /// presenter types and RegisterView adds the platform view type later.
        /// </summary>
        public List<ViewMapping> ViewMap { get; private set; }
        /// <summary>
        /// Set by the platform layer; Reload compares its runtime type name against a mapping's
        /// view type.
        /// </summary>
        public virtual object CurrentView { get; set; }

        /// <summary>
        /// The presenter of the top NavigationAction, or null when the stack is empty, so it
        /// becomes null right after ClearStack.
        /// </summary>
        public IPagePresenter CurrentPresenter
        {
            get
            {
                NavigationAction na = ScreenStack.Count > 0 ? ScreenStack.Peek() : null;
                return na == null ? null : na.Presenter;
            }
        }

        public VPage CurrentVView
        {
            get { return CurrentPresenter?.VPage; }
        }

        /// <summary>
        /// Cleared by PrepareNavigate on every navigation.
        /// </summary>
        public bool IsWaitingOnExternalResult { get; set; }

        /// <summary>
        /// Reset to 0 by PrepareNavigate, so each newly pushed screen starts unscrolled.
        /// </summary>
        public int LastScrollY { get; set; }
            
        /// <summary>
        /// Optional veto: when it returns true for the requested view, Navigate returns without
        /// pushing anything or invoking the result callback.
        /// </summary>
        public Func<AppView, bool> BlockNavigation;

        /// <summary>
        /// Invoked just before NavInternal and before a back navigation pops the stack; it is not
        /// invoked for external navigations.
        /// </summary>
        public Action BeforeNavigation;

        /// <summary>
        /// A one-shot pending redirect, stored by SetRedirectOnPop and consumed by RedirectOnPop.
        /// </summary>
        private AppView? _redirectOnPopAppView;
        private object[] _redirectOnPopParameters;

        /// <summary>
        /// Returns true and logs the user out when the time since the last recorded interaction
        /// reaches the provider's expiry; otherwise refreshes that timestamp and returns false. No
        /// provider expiry means sessions never expire.
        /// </summary>
        public bool CheckSessionExpired()
        {
            if (AppConfig.Provider?.AppSessionExpiryTicks == null)
                return false;

            // A missing timestamp (first check, or after LogOut cleared it) is treated as "just
            // interacted", so the first check after login never expires.
            if (AppConfig.Settings.LastInteractedTime == null)
            {
                AppConfig.Settings.LastInteractedTime = CoreTime.UtcNow;
                AppConfig.Settings.Save();
            }

            long? timeSinceLastInteractionTicks = (CoreTime.UtcNow - AppConfig.Settings.LastInteractedTime)?.Ticks;
            if (timeSinceLastInteractionTicks < AppConfig.Provider.AppSessionExpiryTicks)
            {
                // The timestamp is only re-saved when more than 15 seconds have passed, so
                // frequent navigations do not write settings each time.
                if (timeSinceLastInteractionTicks > TimeSpan.FromSeconds(15).Ticks)
                {
                    AppConfig.Settings.LastInteractedTime = CoreTime.UtcNow;
                    AppConfig.Settings.Save();
                }
                return false;
            }

            string messsage = AppStrings.Current.ExpiredSessionMinutes;
            // The message starts in minutes and is replaced by days or hours for longer expiries;
            // the division is integer, e.g. 90 minutes of ticks gives 1 in the hours message.
            messsage = string.Format(messsage, AppConfig.Provider.AppSessionExpiryTicks / TimeSpan.TicksPerMinute);
            if (AppConfig.Provider.AppSessionExpiryTicks >= TimeSpan.TicksPerDay)
            {
                messsage = AppStrings.Current.ExpiredSessionDays;
                messsage = string.Format(messsage, AppConfig.Provider.AppSessionExpiryTicks / TimeSpan.TicksPerDay);
            }
            else if (AppConfig.Provider.AppSessionExpiryTicks >= TimeSpan.TicksPerHour)
            {
                messsage = AppStrings.Current.ExpiredSessionHours;
                messsage = string.Format(messsage, AppConfig.Provider.AppSessionExpiryTicks / TimeSpan.TicksPerHour);
            }

            // Answers on an open form are saved before logout, because LogOut clears the stack and
            // drops the presenter.
            if (this.CurrentPresenter is FormPR fpr)
                fpr.SaveAnswersForCurrentScreen(false);
            AppConfig.Navigation.LogOut(messsage, true);
            return true;
        }

        /// <summary>
        /// Attaches the platform view class to the existing mapping for this AppView; mappings
        /// themselves are only created in the constructor.
        /// </summary>
        public void RegisterView(AppView view, Type viewType)
        {
            ViewMapping vm = ViewMap.FirstOrDefault(v => v.AppView == view);
            vm.ViewType = viewType;
        }


        /// <summary>
        /// Builds the fixed AppView to presenter table. AppView.ExtFileView has no entry, so
        /// PrepareNavigate returns null for it and Navigate sends it to NavExternal.
        /// </summary>
        protected NavigationBase()
        {
            ScreenStack = new Stack<NavigationAction>();
            ViewMap = new List<ViewMapping>()
            {
                new ViewMapping() { AppView = AppView.IconBoard, PresenterType = typeof(IconBoardPR) },
                new ViewMapping() { AppView = AppView.Form, PresenterType = typeof(FormPR) },
                new ViewMapping() { AppView = AppView.Listing, PresenterType = typeof(ListingPR) },
                new ViewMapping() { AppView = AppView.Detail, PresenterType = typeof(DetailPR) },
                new ViewMapping() { AppView = AppView.Mapping, PresenterType = typeof(MappingPR) },
                new ViewMapping() { AppView = AppView.Login, PresenterType = typeof(LoginPR) },
                new ViewMapping() { AppView = AppView.Settings, PresenterType = typeof(SettingsPR) },
                new ViewMapping() { AppView = AppView.Tasks, PresenterType = typeof(TasksPR) },
                new ViewMapping() { AppView = AppView.TaskDetail, PresenterType = typeof(TaskDetailsPR) },
                new ViewMapping() { AppView = AppView.SavedEntries, PresenterType = typeof(SavedEntriesPR) },
                new ViewMapping() { AppView = AppView.History, PresenterType = typeof(HistoryPR) },
                new ViewMapping() { AppView = AppView.MapCapture, PresenterType = typeof(MapCapturePR) },
                new ViewMapping() { AppView = AppView.MapDisplay, PresenterType = typeof(MapDisplayPR) },
                new ViewMapping() { AppView = AppView.SketchCapture, PresenterType = typeof(SketchPR) },
                new ViewMapping() { AppView = AppView.BarcodeCapture, PresenterType = typeof(BarcodeCapturePR) },
                new ViewMapping() { AppView = AppView.Filter, PresenterType = typeof(FilterPR) },
                new ViewMapping() { AppView = AppView.TaskFiles, PresenterType = typeof(TaskFilesPR) },
                new ViewMapping() { AppView = AppView.ImageDisplay, PresenterType = typeof(ImageDisplayPR) },
                new ViewMapping() { AppView = AppView.FormEntryPrint, PresenterType = typeof(FormEntryPrintPR) },
                new ViewMapping() { AppView = AppView.WebDisplay, PresenterType = typeof(WebDisplayPR) },
                new ViewMapping() { AppView = AppView.ImageCropDisplay, PresenterType = typeof(ImageCropPR) },
                new ViewMapping() { AppView = AppView.ImageCapture, PresenterType = typeof(ImageCapturePR) },
            };
        }

        #region Screen Logic

        /// <summary>
        /// Top of the stack is the current screen; each NavigationAction carries its presenter,
        /// parameters, view and result callback.
        /// </summary>
        protected Stack<NavigationAction> ScreenStack { get; set; }

        /// <summary>
        /// Startup routing: with a saved password it signs in the most recently synced non-support
        /// user and opens the start screen, otherwise it falls through to the login view with the
        /// launch parameters.
        /// </summary>
        public void Start(object[] parameters)
        {
            bool loggedIn = false;
            try
            {
                // Location capture is requested before any sign-in work.
                AppConfig.Geo.CaptureLocation(null);

                string savedPassword = AppConfig.DeviceInfo.SavedPassword;
                if (savedPassword.HasValue())
                {
                    DbHelper.ResetConnections();
                    var users = AppUser.GetUsersInOrderOfLastSync(null, savedPassword);
                    users = users?.Where(u => !u.IsSupportLogin).ToList();
                    // No matching user raises KeyNotFoundException, which the empty catch below
                    // turns into the login fallback, as it does for any other failure here.
                    if (users.HasValues() == false)
                        throw new KeyNotFoundException();

                    AppConfig.SetUser(users.First());
                    if (AppConfig.Provider?.Config.SaveUser == true)
                    {
                        // When two-factor verification is required on each login, the stored
                        // credentials are passed to the login screen instead of opening the start
                        // screen.
                        if (AppConfig.Provider.TwoFAVerifyOnEachLogin)
                        {
                            Navigate(AppView.Login, new object[] { new TwoFactorUser
                            {
                                Email = AppConfig.User.LoginId,
                                Password = AppConfig.DeviceInfo.SavedPassword
                            } });
                            return;
                        }

                        // If the session has expired, CheckSessionExpired has already logged out
                        // and navigated to login, so nothing more is done here.
                        if (AppConfig.Navigation.CheckSessionExpired() == false)
                        {
                            OpenStartScreen(false, true, null, parameters);
                        }
                        return;
                    }
                    else
                    {
                        // When the provider does not allow saving the user, the stored password is
                        // wiped and execution continues to the login navigation below.
                        AppConfig.DeviceInfo.SavedPassword = String.Empty;
                    }
                }
            }
            catch { }

            // Reached on every path that did not return above: no saved password, SaveUser off, or
            // an exception.
            AppConfig.SetUser(null);
            this.Navigate(AppView.Login, parameters);
        }

        public void Navigate(AppView toView, params object[] parameters) => Navigate(toView, parameters, null);

        /// <summary>
        /// Returns nothing; success or failure reaches the caller only through result, and only if
        /// the platform code or the catch below invokes it.
        /// </summary>
        public void Navigate(AppView toView, object[] parameters, Action<bool> result = null)
        {
            try
            {
                if (this.BlockNavigation?.Invoke(toView) == true)
                    return;

                // PrepareNavigate has already pushed the new NavigationAction when it returns a
                // mapping, so CurrentPresenter is the new screen while NavInternal runs.
                var mapping = this.PrepareNavigate(toView, parameters, result);
                if (mapping != null)
                {
                    BeforeNavigation?.Invoke();
                    NavInternal(mapping, parameters, result);
                }
                else
                    NavExternal(toView, parameters, result);
            }
            catch (Exception ex)
            {
                // Any exception, including from presenter resolution or initialisation, is logged
                // and reported as result(false) rather than thrown to the caller.
                AppConfig.Logger.Error("Navigation.Navigate: Failed on " + toView.ToString(), ex);
                result?.Invoke(false);
            }
        }

        /// <summary>
        /// Runs background upkeep, resets per-screen state, then resolves the presenter for toView
        /// and pushes it. Returns null without pushing for views that have no mapping.
        /// </summary>
        public ViewMapping PrepareNavigate(AppView toView, object[] parameters, Action<bool> result)
        {   
            try
            {
                //run this to ensure that offline screens have at least attempted an update
                AppConfig.UploadService?.Run();
                AppConfig.DownloadService?.Run();
                // The transfer worker is started only when a provider is configured, it is not
                // already running and no recorder is attached.
                if ((AppConfig.Provider != null) &&
                    (!TransferWorker.IsRunning) &&
                    AppConfig.Recorder == null) // don't start it if recorder is offline
                {
                    TransferWorker.StartSilent();
                }

                // Push registration is only ensured once some screen is already showing, i.e. not
                // for the very first navigation.
                if (CurrentPresenter != null)
                    AppConfig.DeviceInfo.EnsurePns();

                // incase device changes timezone, reload
                TimeZoneInfo.ClearCachedData();
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Debug(ex.Message, "PrepareNavigate");
            }

            this.IsWaitingOnExternalResult = false;
            this.LastScrollY = 0;
            var mapping = this.ViewMap.FirstOrDefault(v => v.AppView == toView);
            if (mapping == null)
                return null;

            IPagePresenter presenter = null;
            if (mapping.PresenterType != null)
            {
                // Presenters come from the IoC container and are initialised with the same
                // parameters that are stored on the stack entry.
                presenter = AppConfig.IoC.Resolve(mapping.PresenterType) as IPagePresenter;
                presenter.Initialise(parameters, false);
            }

            // The recorder is told which presenter type to wait for before the stack entry is
            // pushed.
            AppConfig.Recorder?.RecordWaitForPresenterEvent(new WaitForPREventInfo(WaitForPREventInfo.WaitType.Next, presenter.GetType()));
            ScreenStack.Push(new NavigationAction { Presenter = presenter, Parameters = parameters, AppView = toView, Result = result });
            return mapping;
        }

        public bool IsRedirectingOnPop => _redirectOnPopAppView != null;

        /// <summary>
        /// Only one redirect can be pending; a second call overwrites the first.
        /// </summary>
        public void SetRedirectOnPop(AppView toView, object[] parameters)
        {
            _redirectOnPopAppView = toView;
            _redirectOnPopParameters = parameters;
        }

        public void RedirectOnPop()
        {
            if (_redirectOnPopAppView != null)
            {
                var appView = _redirectOnPopAppView.Value;
                var parameters = _redirectOnPopParameters;
                // Fields are cleared before navigating, so the redirect fires once and a redirect
                // set during that navigation is kept for the next pop.
                _redirectOnPopAppView = null;
                _redirectOnPopParameters = null;
                Navigate(appView, parameters);
            }
        }

        /// <summary>
        /// Calls Exit on every stacked action from top to bottom, then empties the stack.
        /// </summary>
        public void ClearStack()
        {
            foreach (NavigationAction na in this.ScreenStack)
            {
                na.Exit();
            }
            this.ScreenStack.Clear();

            if (CurrentPresenter?.Context != null)
                CurrentPresenter.Context.QueueOnUiThread(ClearStackNative);
        }

        public void QueueGoBack()
        {
            // Queue this on the UI thread because is a few spots where Exit() is called
            // directly we want this all to happen as expected
            if (CurrentPresenter.Context != null)
                CurrentPresenter.Context.QueueOnUiThread(GoBackInternal);
        }

        /// <summary>
        /// Pops the current screen and reveals the previous one. When the popped screen was the
        /// only one, it is exited and nothing else is shown.
        /// </summary>
        protected virtual void GoBackInternal()
        {
            if (ScreenStack.Count == 0)
                return;

            BeforeNavigation?.Invoke();
            NavigationAction current = ScreenStack.Pop();
            if (ScreenStack.Count == 0)
            {
                current.Exit();
                return;
            }

            var previous = ScreenStack.Peek();
            // The recorder is told to expect the previous presenter before the current one is
            // exited.
            AppConfig.Recorder?.RecordWaitForPresenterEvent(new WaitForPREventInfo(WaitForPREventInfo.WaitType.Next, previous.Presenter.GetType()));

            current.Exit();

            // Form presenters flagged ReloadOnReturn are reloaded so they reflect changes made on
            // the screen that was just closed.
            if (previous.Presenter is FormPR fpr && fpr.ReloadOnReturn)
                ((FormPR)previous.Presenter).Reload(false, true, true);
        }

        /// <summary>
        /// Returns true only when the current native view's type name matches the mapping's view
        /// type and a screen is stacked; subclasses build on this check.
        /// </summary>
        public virtual bool Reload(ViewMapping mapping, bool viewOnly = false, bool fromStack = false)
        {
            var current = this.CurrentView;
            if (current?.GetType()?.Name != mapping.ViewType.Name)
                return false;

            if (ScreenStack.Count == 0)
                return false; // should not happen

            System.Console.WriteLine("Reloaded Page: " + mapping.ViewType.Name);
            return true;
        }

        /// <summary>
        /// Ends the session: clears the interaction time, stops transfers, clears caches, then
        /// drops the user and all screens, optionally showing login and an alert.
        /// </summary>
        public void LogOut(string alertMessage = null, bool redirectToLogin = true)
        {
            // Clearing the timestamp makes the next CheckSessionExpired start a fresh session
            // window.
            AppConfig.Settings.LastInteractedTime = null;
            AppConfig.Settings.Save();

            TransferWorker.Stop();
            DataSource.ClearRowCache();
            // The saved password is wiped only when a provider is configured.
            if (AppConfig.Provider != null)
                AppConfig.DeviceInfo.SavedPassword = String.Empty;

            DbHelper.ResetConnections();
            // The logout URL is read from the user, so it must be opened before SetUser(null).
            if (AppConfig.User?.LogOutUrl.HasValue() == true)
                this.OpenWeb(AppConfig.User.LogOutUrl);

            AppConfig.SetUser(null);
            CurrentVView?.LoadingIndicator?.Dismiss();
            // The stack is cleared before redirecting, so the login screen becomes the only entry.
            this.ClearStack();
            if (redirectToLogin)
                this.Navigate(AppView.Login, new object[] { });
            // The alert is shown on the page that is current after the redirect, which is the
            // login page when redirectToLogin is true.
            if (alertMessage.HasValue())
            {
                CurrentVView.Dialog.Title = AppStrings.Current.LogOutRequired;
                CurrentVView.Dialog.Message = alertMessage;
                CurrentVView.Dialog.Option1 = AppStrings.Current.Ok;
                CurrentVView.Dialog.Show();
            }
        }

        #endregion

        /// <summary>
        /// Platform launchers return an error message for the user, or null when the launch went
        /// ahead.
        /// </summary>
        public abstract string OpenNewEmail(string toAddress);
        public abstract string OpenNewSMS(string toNumber);
        public abstract string OpenWeb(string webAddress);
        public abstract string OpenDialer(string phoneNumber);

        /// <summary>
        /// OpenDoc is handled asynchronously because the document may need downloading; every other
        /// interaction runs synchronously and its message is passed straight to result.
        /// </summary>
        public void NavigateInteractionAsync(ScreenDesignInteraction interaction, string title, Action<string> result)
        {
            if (interaction.InteractionType == InteractionType.OpenDoc)
            {
                Guid key = interaction.GetOpenKey();
                // A non-empty key from GetOpenKey is passed as text; otherwise the raw
                // InteractValue is used, which OpenDocAsync accepts as either a Guid or a name.
                OpenDocAsync(key != Guid.Empty ? key.ToString() : interaction.InteractValue, result);
            }
            else
            {
                string msg = NavigateSyncInteraction(interaction, title);
                result.Invoke(msg);
            }
        }

        /// <summary>
        /// Dispatches one interaction by type and returns a user-facing error message, or null when
        /// it succeeded or when the type needs no message.
        /// </summary>
        private string NavigateSyncInteraction(ScreenDesignInteraction interaction, string title)
        {
            try
            {
                if (interaction == null || interaction.InteractionType == InteractionType.None)
                    return null;

                if (interaction.InteractionType == InteractionType.OpenScreen)
                    return OpenScreen(interaction.GetOpenKey(), interaction.InteractValue);

                // InteractValue must be a Guid here; a malformed value throws and ends in the
                // catch, which returns null.
                if (interaction.InteractionType == InteractionType.OpenEntry)
                    return OpenEntry(Guid.Parse(interaction.InteractValue));

                if (interaction.InteractionType == InteractionType.PrintFormEntry)
                    return PrintFormEntry(Guid.Parse(interaction.InteractValue));

                if (interaction.InteractionType == InteractionType.OpenTask)
                    return OpenTask(Guid.Parse(interaction.InteractValue));

                if (interaction.InteractionType == InteractionType.CreateEmail)
                    return OpenNewEmail(interaction.InteractValue);

                if (interaction.InteractionType == InteractionType.CreateSMS)
                    return OpenNewSMS(interaction.InteractValue);

                if (interaction.InteractionType == InteractionType.Dialer)
                {
                    string phone = interaction.InteractValue.ExtractPhone();
                    // An extracted number of "0" is treated as missing or invalid.
                    if (phone == "0")
                        return AppStrings.Current.MissingOrInvalidPhoneNumber;

                    return OpenDialer(phone);
                }

                if (interaction.InteractionType == InteractionType.OpenWeb)
                {
                    string webAddress = interaction.InteractValue;
                    // Web addresses may contain formulas, which are evaluated against an empty
                    // EvaluationContext before opening.
                    if (webAddress.HasValue())
                        webAddress = FormulaUtils.EvalText(new EvaluationContext(), webAddress, null);
                    return OpenWeb(webAddress);
                }

                if (interaction.InteractionType == InteractionType.OpenURLInApp)
                {
                    string webAddress = interaction.InteractValue;
                    if (webAddress.HasValue())
                        webAddress = FormulaUtils.EvalText(new EvaluationContext(), webAddress, null);
                    Navigate(AppView.WebDisplay, new object[] { webAddress });
                    return null;
                }

                if (interaction.InteractionType == InteractionType.ShowMapAddress)
                {
                    GeoMapType type = GeoMapType.Standard;
                    // Format is "address|type"; the optional part after '|' must be a GeoMapType
                    // member name, otherwise Standard is used.
                    var bits = interaction.InteractValue.Split('|');
                    if (bits.Length > 1)
                        type = (GeoMapType)Enum.Parse(typeof(GeoMapType), bits[1]);

                    Navigate(AppView.MapDisplay, new object[] { bits[0], title, false, type });
                    return null;
                }

                if (interaction.InteractionType == InteractionType.ShowMapCoords)
                {
                    GeoMapType type = GeoMapType.Standard;
                    var bits = interaction.InteractValue.Split('|');
                    if (bits.Length > 1)
                        type = (GeoMapType)Enum.Parse(typeof(GeoMapType), bits[1]);

                    // Coordinates are "latitude longitude" separated by a space, parsed with
                    // SharedUtils.FormatCulture, e.g. "-33.86 151.21" gives latitude -33.86 and
                    // longitude 151.21.
                    string[] coords = bits[0].Split(' ');

                    Navigate(AppView.MapDisplay, new object[] { new List<GeoPosition>
                    {
                        new GeoPosition
                        {
                            Latitude = double.Parse(coords[0], SharedUtils.FormatCulture),
                            Longitude = double.Parse(coords[1], SharedUtils.FormatCulture),
                            Title = title
                        }
                    }, title, false, type });
                    return null;
                }

                if (interaction.InteractionType == InteractionType.RefreshScreen)
                {
                    // Only screen presenters can refresh; this branch returns no message and falls
                    // through to the final return null.
                    if (this.CurrentPresenter is IScreenPresenter sp)
                        sp.Reload(callerIsBackground: false, force: false);
                }

                if (interaction.InteractionType == InteractionType.ForceSync)
                {
                    CurrentPresenter?.SetBusy(true, AppStrings.Current.CheckingForUpdates);
                    // The busy indicator stays on until the update check finishes; the callback
                    // then reports a failed connection and refreshes or resumes the current
                    // screen.
                    TransferWorker.CheckForUpdates(() =>
                    {
                        if (!AppConfig.DeviceInfo.LastConnectionOk)
                            CurrentPresenter.ShowInfoMessage(AppStrings.Current.SyncFailed, 3000);

                        if (this.CurrentPresenter is IScreenPresenter spsync)
                            spsync.Reload(callerIsBackground: false, force: false);
                        else
                            CurrentPresenter.OnResume();

                        CurrentPresenter?.SetBusy(false);
                    });
                }

                if (interaction.InteractionType == InteractionType.ExitAllScreens)
                {          
                    // Starts the exit-all sequence by setting IsExiting and queueing a back
                    // navigation.
                    SetExit();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so a failing interaction returns null and shows no
                // message.
                AppConfig.Logger.Debug(ex.Message, "NavigateSyncInteraction");
            }
            return null;
        }

        /// <summary>
        /// The current presenter gets first refusal on the decoded link; only if it declines, and a
        /// provider is configured, are the launch rules tried.
        /// </summary>
        public void HandleIncomingAppLink(string url)
        {
            if (url.HasValue())
                url = url.DecodeUrlString();

            if (AppConfig.Navigation.CurrentPresenter?.OnIncomingAppLink(url) == true)
                return;

            if (AppConfig.Provider != null)
                OpenLaunchScreen(url);
        }

        /// <summary>
        /// Matches an EDATA link against the provider's launch rules and opens the target screen of
        /// the first rule whose formula passes. Returns true only if that screen opened without an
        /// error message.
        /// </summary>
        public bool OpenLaunchScreen(string url)
        {
            if (!url.HasValue() || AppConfig.Provider?.Config?.LaunchData?.LaunchRules == null)
                return false;

            if (!url.StartsWith("EDATA", StringComparison.OrdinalIgnoreCase))
                return false;
            if (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);

            string[] urlBits = url.SubstringSafe(url.IndexOf("://", StringComparison.OrdinalIgnoreCase) + 3)?.Split('?');
            if (urlBits.IsNullOrEmpty() || !urlBits[0].HasValue())
                return false;

            urlBits[0] = urlBits[0].TrimEnd('/');
            // A rule matches when its IncomingValue, ignoring any query part, equals the link path
            // case-insensitively, and it has a target.
            var rules = AppConfig.Provider.Config.LaunchData.LaunchRules.Where(r =>
                !string.IsNullOrEmpty(r.IncomingValue) 
            && !string.IsNullOrEmpty(r.InteractTarget) 
            && r.IncomingValue.Split('?')[0].FastEqualsIgnoreCase(urlBits[0], false));
            if (rules.Count() == 0)
                return false;

            // if there is a match, then check its validity per the formula
            // if all good, do the relevant forms action
            List<KeyValue> urlParams = null;
            EvaluationContext ev = new EvaluationContext();
            if (urlBits.Length > 1)
                urlParams = url.GetUrlQueryParams();

            foreach(var rule in rules)
            {
                // Each rule is cloned before substitution, so the configured rule is left
                // unchanged for later links.
                LaunchRuleData r = rule.DeepClone();

                // First replace the formula urlparams.
                if (urlParams != null)
                {
                    foreach (KeyValue urlParam in urlParams)
                    {
                        // Placeholders are written as {{name}}; with the query id=5, "{{id}}"
                        // becomes '5' in formulas.
                        string findPattern = "{{" + urlParam.Key + "}}";
                        if (rule.Formula.HasValue())
                            r.Formula = r.Formula.Replace(findPattern, $"'{urlParam.Val}'");

                        // then the final target
                        if (rule.InteractValue.HasValue())
                        {
                            // In the interact value the substituted value is quoted only when the
                            // value matches RegexTarget; otherwise it is inserted bare.
                            if (FormulaUtils.RegexTarget.IsMatch(rule.InteractValue))
                                r.InteractValue = r.InteractValue.Replace(findPattern, $"'{urlParam.Val}'");
                            else
                                r.InteractValue = r.InteractValue.Replace(findPattern, $"{urlParam.Val}");
                        }
                    }
                }

                // ensure that if this is a screen navigate the key exists:
                string keyValue = r.InteractValue;
                if (r.InteractValue.HasValue())
                {
                    // Data-name matches are kept only where they also match RegexTarget; all
                    // others are removed from the key value passed to OpenScreen.
                    keyValue = FormulaUtils.DataNameRegex.Replace(r.InteractValue, m => 
                    {
                    return FormulaUtils.RegexTarget.IsMatch(m.Value) ? m.Value : string.Empty;
                    });
                }

                // now evaluate this specific URL for this rule
                if (!r.Formula.HasValue() || FormulaUtils.EvalExpressionBool(ev, r.Formula))
                {
                    // Rules are tried in configuration order; the first rule with no formula or a
                    // true formula decides the result and later rules are not tried.
                    return OpenScreen(Guid.Parse(r.InteractTarget), keyValue) == null;
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the signed-in user's start screen, falling back to the icon board, kicks off
        /// syncs, and then acts on an app link in parameters[0]. The order matters: the base screen
        /// is shown before any link screen is pushed on top of it.
        /// </summary>
        public void OpenStartScreen(bool isNewUser, bool runLoginBits, IContext context, object[] parameters)
        {
            AppConfig.DeviceInfo.PurgeIconCache();

            // Device events older than 40 days are deleted on every start-screen open.
            DeviceEvent.DeleteOlderThanDays(40);

            // A migration sync clears the busy indicator when it finishes.
            if (AppConfig.User.RequiresMigrationSync)
            {
                TransferWorker.CheckForUpdates(() =>
                {
                    this.CurrentPresenter?.SetBusy(false);
                });
            }

            if (runLoginBits)
            {
                // When the provider requires waiting for sync, the check clears the busy indicator
                // on completion; otherwise it runs without a callback.
                if (AppConfig.Provider.Config.WaitForAppSync && !AppConfig.User.RequiresMigrationSync)
                {
                    TransferWorker.CheckForUpdates(() =>
                    {
                        this.CurrentPresenter?.SetBusy(false);
                    });
                }
                else
                {
                    TransferWorker.CheckForUpdates();
                }
                HistoryEntry.DeleteExpired();
                AppConfig.DeviceInfo.RestartNotificationPolling();
            }

            // A support login's non-empty start screen overrides the user's own start screen.
            AppConfig.User.StartScreenKey = (AppConfig.SupportLogin?.StartScreen ?? Guid.Empty) != Guid.Empty
                ? AppConfig.SupportLogin.StartScreen
                : AppConfig.User.StartScreenKey;

            bool screenOpened = false;
            if (AppConfig.User.StartScreenKey != Guid.Empty)
            {
                string error = this.OpenScreen(AppConfig.User.StartScreenKey, null);
                screenOpened = error == null;
            }

            // Falls back to the icon board when there is no start screen or it could not be
            // opened.
            if (!screenOpened)
                this.Navigate(AppView.IconBoard, new object[] { Guid.Empty });

            if (parameters.HasValues() && (parameters[0] as string).HasValue())
            {
                // With SyncOnAppLink, the link is only opened after the update check completes,
                // and the method returns without running the code below.
                if (AppConfig.Provider?.Config?.SyncOnAppLink == true)
                {
                    CurrentPresenter?.SetBusy(true, AppStrings.Current.CheckingForUpdates);
                    TransferWorker.CheckForUpdates(() =>
                    {
                        CurrentPresenter?.SetBusy(false);
                        if (parameters != null && parameters.Length > 0)
                            screenOpened = OpenLaunchScreen(parameters[0].ToString());

                        // if we need to wait for sync we then wait again
                        if (AppConfig.User.RequiresMigrationSync || (runLoginBits && AppConfig.Provider.Config.WaitForAppSync))
                        {
                            AppConfig.User.RequiresMigrationSync = false;
                            if (TransferWorker.IsRunning)
                            {
                                CurrentPresenter?.SetBusy(true, AppStrings.Current.CheckingForUpdates);
                            }
                            else
                            {
                                CurrentPresenter?.SetBusy(false);
                            }
                        }
                    }, true);
                    return;
                }
            }

            // Without a sync first, the link is opened immediately on top of the start screen.
            if (parameters != null && parameters.Length > 0)
                screenOpened = OpenLaunchScreen(parameters[0].ToString());

            // if we need to wait for sync we then wait again
            if (AppConfig.User.RequiresMigrationSync || (runLoginBits && AppConfig.Provider.Config.WaitForAppSync))
            {
                AppConfig.User.RequiresMigrationSync = false;
                if (TransferWorker.IsRunning)
                {
                    CurrentPresenter?.SetBusy(true, AppStrings.Current.CheckingForUpdates);
                }
                else
                {
                    CurrentPresenter?.SetBusy(false);
                }
            }
        }

        /// <summary>
        /// Incomplete entries get the open-or-delete dialog; complete entries with an instance file
        /// get view, edit or print options; anything else returns the not-available message.
        /// </summary>
        public string OpenEntry(Guid entryId)
        {
            var formEntry = FormEntry.Get(entryId);
            if (formEntry != null && !formEntry.IsComplete)
            {
                ShowOpenFormEntryDialog(formEntry);
                return null;
            }
            else if (formEntry != null && AppConfig.FileSystem.FileExists(formEntry.InstanceXmlPath) && formEntry.IsComplete)
            {
                FormScreen screen = Screen.Get<FormScreen>(formEntry.FormId);
                bool hasPrint = screen.HasPrintingTemplate;
                bool canEdit = screen.Config.CanEditEntries;

                // With neither editing nor printing allowed, the entry is opened read-only
                // straight away, with no dialog.
                if (!canEdit && !hasPrint)
                {
                    AppConfig.Navigation.Navigate(AppView.Form, new object[] { formEntry.Id, screen, null, true });
                    return null;
                }

                // Dialog options are indexed by their position in this list, e.g. with no edit but
                // a print template the list is View and Print, so option 1 prints.
                List<KeyValuePair<string, Action>> options = new List<KeyValuePair<string, Action>>();
                options.Add(new KeyValuePair<string, Action>(AppStrings.Current.View, () =>
                {
                    OpenMode(true);
                }));

                if (canEdit)
                {
                    options.Add(new KeyValuePair<string, Action>(AppStrings.Current.Edit, () =>
                    {
                        OpenMode(false);
                    }));
                }

                if (hasPrint)
                {
                    options.Add(new KeyValuePair<string, Action>(AppStrings.Current.Print, () =>
                    {
                        AppConfig.Navigation.PrintFormEntry(formEntry.Id);
                    }));
                }

                CurrentVView.Dialog.Title = AppStrings.Current.HistoryEntry;
                CurrentVView.Dialog.Message = string.Empty;
                if (options.Count > 0)
                    CurrentVView.Dialog.Option1 = options[0].Key;
                if (options.Count > 1)
                    CurrentVView.Dialog.Option2 = options[1].Key;
                if (options.Count > 2)
                    CurrentVView.Dialog.Option3 = options[2].Key;
                CurrentVView.Dialog.OptionSelected = (option) => 
                {
                    options[option].Value();
                };
                CurrentVView.Dialog.Show();

                // The fourth Form parameter is the read-only flag.
                void OpenMode(bool isReadonly)
                {
                    AppConfig.Navigation.Navigate(AppView.Form, new object[] { formEntry.Id, screen, null, isReadonly });
                }

                return null;
            }
            return AppStrings.Current.FormEntryNoLongerAvailable;
        }

        /// <summary>
        /// Returns a message when the entry is missing or incomplete; otherwise navigates to the
        /// print view and returns null.
        /// </summary>
        public string PrintFormEntry(Guid entryId)
        {
            var formEntry = FormEntry.Get(entryId);
            if (formEntry == null)
                return AppStrings.Current.FormEntryNoLongerAvailable;

            if (!formEntry.IsComplete)
            {
                return AppStrings.Current.FormEntryNotComplete;
            }

            AppConfig.Navigation.Navigate(AppView.FormEntryPrint, new object[] { entryId });
            return null;
        }

        /// <summary>
        /// Option 0 opens the entry for editing, option 1 asks for delete confirmation, and Cancel
        /// does nothing.
        /// </summary>
        private void ShowOpenFormEntryDialog(FormEntry entry)
        {
            CurrentVView.Dialog.Title = AppStrings.Current.OpenOrDelete;
            CurrentVView.Dialog.Message = null;
            CurrentVView.Dialog.Option1 = AppStrings.Current.Open;
            CurrentVView.Dialog.Option2 = AppStrings.Current.Delete;
            CurrentVView.Dialog.Option3 = AppStrings.Current.Cancel;
            CurrentVView.Dialog.OptionSelected = (option) => 
            {
                if (option == 0)
                {
                    FormScreen screen = Screen.Get<FormScreen>(entry.FormId);
                    AppConfig.Navigation.Navigate(AppView.Form, new object[] { entry.Id, screen });
                }
                else if (option == 1)
                {
                    ShowFormEntryConfirmDeleteDialog(entry);
                }
            };
            CurrentVView.Dialog.Show();
        }

        public void ShowFormEntryConfirmDeleteDialog(FormEntry entry)
        {
            CurrentVView.Dialog.Title = AppStrings.Current.ConfirmDelete;
            CurrentVView.Dialog.Message = AppStrings.Current.ConfirmDeleteMessage;
            CurrentVView.Dialog.Option1 = AppStrings.Current.YesDeleteIt;
            CurrentVView.Dialog.Option2 = AppStrings.Current.Cancel;
            // Option3 is cleared explicitly because the shared dialog may still carry a third
            // option from a previous dialog.
            CurrentVView.Dialog.Option3 = null;
            CurrentVView.Dialog.OptionSelected = (option) =>
            {
                if (option == 0)
                {
                    // After deleting, the current screen presenter is reloaded so the entry
                    // disappears from its list.
                    entry.Delete();
                    ((IScreenPresenter)CurrentPresenter).Reload(callerIsBackground: false, force: false);
                }
            };
            CurrentVView.Dialog.Show();
        }

        public string OpenTask(Guid taskId)
        {
            var task = Synotec.Mobile.Models.Task.Get(taskId);
            if (task == null)
                return AppStrings.Current.TaskNoLongerAvailable;

            AppConfig.Navigation.Navigate(AppView.TaskDetail, new object[] { task.Id });
            return null;
        }

        /// <summary>
        /// Built-in keys are routed separately; other keys resolve the latest screen version and
        /// navigate by screen type. Returns an error message, or null once navigation or a dialog
        /// has started.
        /// </summary>
        public string OpenScreen(Guid screenKey, string keyValue)
        {
            if (CommonConstants.IsBuiltinAppScreen(screenKey))
                return OpenBuiltinScreen(screenKey, keyValue);

            var screen = Screen.GetLatest<Screen>(screenKey);
            if (screen == null)
                return AppStrings.Current.ScreenNotAvailable;

            if (screen.ScreenType == ScreenType.Form)
            {
                // A key value is parsed into field parameters and the form always opens as a new
                // entry with them.
                if (keyValue.HasValue())
                {
                    var keyValuesList = SharedUtils.ParseKeyValuesForScreenParams(keyValue);
                    return OpenForm(screenKey, keyValuesList);
                }

                // When saved entries exist for the form, the user chooses between them and a new
                // copy; this path returns null either way.
                var entries = FormEntry.GetEntries(screenKey, false);
                if (entries != null && entries.Count > 0)
                    ShowOpenFormDialog(screenKey);
                else
                    OpenForm(screenKey, null);
            }
            else if (screen.ScreenType == ScreenType.Detail)
            {
                Navigate(AppView.Detail, new object[] { screen.Id, keyValue });
            }
            else if (screen.ScreenType == ScreenType.Listing)
            {
                Navigate(AppView.Listing, new object[] { screen.Id, keyValue });
            }
            else if (screen.ScreenType == ScreenType.IconBoard)
            {
                Navigate(AppView.IconBoard, new object[] { screen.Id });
            }
            else if (screen.ScreenType == ScreenType.Mapping)
            {
                Navigate(AppView.Mapping, new object[] { screen.Id, keyValue });
            }
            else
                throw new System.Exception("Unimplemented screen type: " + screen.ScreenType.ToString());

            return null;
        }

        /// <summary>
        /// Only the task-details screen can fail: keyValue must parse as a Guid and the task must
        /// exist and be neither rejected nor completed.
        /// </summary>
        private string OpenBuiltinScreen(Guid screenKey, string keyValue)
        {
            if (screenKey == CommonConstants.SCREEN_SETTINGS)
            {
                Navigate(AppView.Settings, new object[] { });
            }
            else if (screenKey == CommonConstants.SCREEN_ENTRY_DRAFTS)
            {
                Navigate(AppView.SavedEntries, new object[] { });
            }
            else if (screenKey == CommonConstants.SCREEN_ENTRY_HISTORY)
            {
                Navigate(AppView.History, new object[] { });
            }
            else if (screenKey == CommonConstants.SCREEN_TASKS)
            {
                Navigate(AppView.Tasks, new object[] { });
            }
            else if (screenKey == CommonConstants.SCREEN_TASK_DETAILS)
            {
                if (!Guid.TryParse(keyValue, out Guid taskId))
                    return AppStrings.Current.TaskNoLongerAvailable;

                Synotec.Mobile.Models.Task task = Synotec.Mobile.Models.Task.Get(taskId);
                if (task == null || task.Status.In(TaskStatus.Rejected, TaskStatus.Completed))
                    return AppStrings.Current.TaskNoLongerAvailable;

                Navigate(AppView.TaskDetail, new object[] { taskId }, null);
            }

            return null;
        }

        /// <summary>
        /// Option 0 lists saved entries filtered by this form key, option 1 starts a new entry, and
        /// Cancel does nothing.
        /// </summary>
        private void ShowOpenFormDialog(Guid formKey)
        {
            CurrentVView.Dialog.Title = AppStrings.Current.SavedCopiesAvail;
            CurrentVView.Dialog.Message = AppStrings.Current.SavedCopiedMsg;
            CurrentVView.Dialog.Option1 = AppStrings.Current.ViewSaved;
            CurrentVView.Dialog.Option2 = AppStrings.Current.CreateNew;
            CurrentVView.Dialog.Option3 = AppStrings.Current.Cancel;
            CurrentVView.Dialog.OptionSelected = (option) =>
            {
                if (option == 0)
                {
                    Navigate(AppView.SavedEntries, new object[] { formKey });
                }
                if (option == 1)
                {
                    OpenForm(formKey, null);
                }
            };
            CurrentVView.Dialog.Show();
        }

        public string OpenForm(Guid screenKey, List<KeyValue> fieldParams)
        {
            FormScreen screen = Screen.GetLatest<FormScreen>(screenKey);
            if (screen == null)
                return AppStrings.Current.ScreenNotAvailable;

            // The first Form parameter is the entry id used elsewhere; null here means a new
            // entry, prefilled from fieldParams when present.
            Navigate(AppView.Form, new object[] { null, screen, fieldParams });
            return null;
        }

        #region File & URL handling

        public bool IsExiting { get; set; }

        /// <summary>
        /// Sets condition to exit all screens
        /// </summary>
        protected void SetExit()
        {
            // IsExiting is set before the back navigation is queued, so it is already true when
            // GoBackInternal runs on the UI thread.
            IsExiting = true;
            AppConfig.Navigation.QueueGoBack();
        }

        /// <summary>
        /// Opens a standalone file with no related record, so a missing file is reported as
        /// unopenable rather than downloaded.
        /// </summary>
        public void OpenFileAsync(string filePath, Action<string> result)
        {
            OpenFileAsync(filePath, Guid.Empty, TransferType.PublicFile, result);
        }

        /// <summary>
        /// Opens a local file through the external viewer, or schedules its download when a related
        /// id is supplied. result receives null on success or a user-facing message.
        /// </summary>
        public void OpenFileAsync(string filePath, Guid relatedId, TransferType type, Action<string> result, string friendlyFileName = null)
        {
            if (!AppConfig.FileSystem.FileExists(filePath))
            {
                if (relatedId.HasValue())
                {
                    // The download is scheduled and the worker started if idle, but the user is
                    // told the file is not downloaded yet instead of waiting.
                    TransferScheduler.FileDownload(filePath, relatedId, type, 3);
                    if (TransferWorker.IsRunning == false)
                        TransferWorker.Start(null, 3);

                    result.Invoke(AppStrings.Current.FileNotDownloaded);
                    return;
                }
                result.Invoke(AppStrings.Current.CannotOpenFile);
                return;
            }

            if (friendlyFileName.HasValue())
                friendlyFileName = friendlyFileName.ToValidFileName();

            // ExtFileView has no mapping, so Navigate hands this to NavExternal, whose success
            // flag drives the message below.
            Navigate(AppView.ExtFileView, new object[] { filePath, friendlyFileName }, success =>
            {
                if (success)
                    result.Invoke(null);
                else
                {
                    var msg = AppStrings.Current.CannotOpenFile;
                    try
                    {
                        // The message is formatted with the upper-cased extension without its dot,
                        // e.g. "report.pdf" gives "PDF"; the finally block still delivers the
                        // unformatted message if formatting throws, such as for a path with no
                        // extension.
                        msg = string.Format(msg, Path.GetExtension(filePath).Substring(1).ToUpperSafe());
                    }
                    finally
                    {
                        result.Invoke(msg);
                    }
                }
            });
        }

        /// <summary>
        /// Standard users cannot open documents. Otherwise the document is looked up by Guid or by
        /// name and opened once its file is downloaded.
        /// </summary>
        public void OpenDocAsync(string docId, Action<string> result)
        {
            if (AppConfig.User?.Config?.UserType == UserType.Standard)
            {
                result.Invoke(AppStrings.Current.UpgradeUserType);
                return;
            }

            var doc = Guid.TryParse(docId, out Guid docGuid) 
                ? DocDefinition.GetLatest(docGuid) 
                : DocDefinition.GetLatest(docId);

            if (doc == null)
            {
                result.Invoke(AppStrings.Current.DocNoLongerAvailable);
                return;
            }

            // An undownloaded document reports that to the user first, then schedules the download
            // and starts the worker if idle.
            if (!doc.IsFileDownloaded)
            {
                result.Invoke(AppStrings.Current.FileNotDownloaded);
                doc.ScheduleFileDownload(3);
                if (!TransferWorker.IsRunning)
                    TransferWorker.Start(null, 3);
                return;
            }

            // The friendly name adds the first five id characters to the document name, e.g.
            // "Manual" with id 3f2a9c1e-... and a .pdf file gives "Manual_3f2a9.pdf".
            OpenFileAsync(doc.DocFilePath, doc.Id, TransferType.DocFile, result, doc.Name + "_" + doc.Id.ToString().Substring(0, 5) + Path.GetExtension(doc.DocFilePath));
        }

        public abstract void LaunchAppForReturn(string url);
        /// <summary>
        /// Performs the native page change for a mapped view after the presenter has been pushed.
        /// </summary>
        protected abstract void NavInternal(ViewMapping mapping, object[] parameters, Action<bool> result);
        /// <summary>
        /// Handles views without a mapping, such as ExtFileView; nothing is pushed on the screen
        /// stack for them.
        /// </summary>
        protected abstract void NavExternal(AppView toView, object[] parameters, Action<bool> result);
        protected abstract void ClearStackNative();
        #endregion
    }
}
