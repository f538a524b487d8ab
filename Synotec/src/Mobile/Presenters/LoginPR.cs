/*
 * Runs the mobile sign-in screen as three states: login ID entry, password entry with an optional
 * provider picker, and two-factor code entry. Step one saves either the test or the production API
 * URL, depending on a "test+" prefix. It then builds the provider list from stored offline users,
 * or asks the server which login method applies. For OIDC methods it opens an external sign-in,
 * and the redirect returns through OnIncomingAppLink. There the subject claim becomes the password
 * and step two runs. Step two either finishes with a stored local user or calls UpdateUserAsync,
 * whose callbacks save the user, start data transfer, switch to the code step or reload provider
 * choices; all of this shares the step flags, _loginUser and the OIDC fields.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels;
using Synotec.Mobile.Workers;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using ServiceStack;
using ServiceStack.ServiceClient.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using static Synotec.Mobile.UI.VirtualUI;

namespace Synotec.Mobile.Presenters
{
	/// <summary>
	/// Presenter binding LoginVPage controls to an AppUser model; the step flags below decide which
	/// controls show, and every UI path changes them only through the ShowLoginStep methods.
	/// </summary>
	public class LoginPR : PagePresenterBase<AppUser, LoginVPage>
	{
		/// <summary>
		/// Session from the login-method response; while set it hides the password and
		/// forgot-password controls, forces online verification in LoginStep2, and is cleared by
		/// ShowLoginStep1.
		/// </summary>
		private string _oidcSession;
		private OidcClient _oidcClient;
		/// <summary>
		/// State returned by PrepareLoginAsync; ProcessResponseAsync needs this same object, so a
		/// redirect can only be handled after LoginMethodSuccess has run.
		/// </summary>
		private AuthorizeState _oidcState;
		/// <summary>
		/// At most one of the two step flags is true, because each ShowLoginStep method sets both;
		/// both false means the login ID step.
		/// </summary>
		private bool _isLoginStep2;
		private bool _isLoginStep2FA;
		private bool _isNewUser = false, _isFirstLaunch = false;
		/// <summary>
		/// Stops OnResume from resetting to step one while a redirect is processed, since that
		/// reset would clear LoginId and _oidcSession.
		/// </summary>
		private bool _isHandlingOidcResult = false;
		private int _lastContextSelected = 0;
		private List<ProviderData> _responseProviders = new List<ProviderData>();
		private AppUser _loginUser;
		private string _incomingUrl;
		private AuthType _oidcAuthType;
		/// <summary>
		/// True when exactly one stored user matched in LoginStep2; VerifyFail uses it to retry
		/// offline after a connection failure.
		/// </summary>
		private bool _hasOfflineLogin = false;
		private string AuthAppURL { get; set; }//The URL of the authenticator app
		private string Totp { get; set; } //The 2FA code from authenticator app
		/// <summary>
		/// Returns 0 while the picker is hidden. With providers A(7), B(3), Other(-1) and index 2
		/// selected, it returns -1, which LoginStep2 then sends as 0.
		/// </summary>
		private int SelectedContextId => (Page.Contexts.Visible) ? _responseProviders.ToArray()[_lastContextSelected].Id : 0;
		/// <summary>
		/// First launch means no stored users at all. A TwoFactorUser parameter carries credentials
		/// back from the web and jumps straight to the code step, skipping the settings refresh.
		/// Any other first parameter is kept as text and later handed to the start screen.
		/// </summary>
		protected override void InitialiseModel(object[] parameters)
		{
			Model = new AppUser();
			_isFirstLaunch = (AppUser.UserCount() == 0);

			if (parameters != null && parameters.Length > 0)
			{
				if (parameters[0] is TwoFactorUser tfu)//Returning from web
				{
					Model.LoginId = tfu.Email;
					Model.Password = tfu.Password;
					ShowLoginStep2FA();
					return;
				}
				_incomingUrl = parameters[0].ToString();
			}

			// Log upload and settings refresh run asynchronously; an exception thrown while
			// starting them is only logged, so the page still opens.
			try
			{
				WebServiceCaller.SendEventLogsAsync();
				WebServiceCaller.UpdateAppSettingsAsync(VerifyAppSettingsSuccess, VerifyAppSettingsFail);
			}
			catch (Exception ex)
			{
				AppConfig.Logger.Error(ex, null, false, nameof(InitialiseModel));
			}
		}
		protected override void InitialisePage()
		{
			base.InitialisePage();

			// The lambdas read the step flags and model instead of fixed values, which is why the
			// ShowLoginStep methods only change flags and then call UpdateUI.
			Page.LoginIdBox.Set(null, null, null, null, (text) => Model.LoginId = text, LoginTapped, null, null, null, (v) => !_isLoginStep2 && !_isLoginStep2FA, (v) => !_isLoginStep2, null, null);
			Page.LoginIdLabel.Set(null, null, null, null, null, null, (v) => Model.LoginId, null, (v) => _isLoginStep2 || _isLoginStep2FA, null, null, null, null, null, null, null);
			Page.PasswordBox.Set(null, null, null, null, (text) => Model.Password = text, LoginTapped, null, null, null, (v) => _isLoginStep2 && !_oidcSession.HasValue(), null, null, true);
			Page.TOTPBox.Set(null, null, null, null, (text) => { Totp = text; }, LoginTapped, null, null, null, (v) => _isLoginStep2FA, null, null, null);

			// Shows SignIn in the password step, and Next both in step one and in the code step.
			Page.LoginBtn.Set(null, null, null, null, null, null, null, null, null, null, null, LoginTapped, (v) => _isLoginStep2 ? VirtualUI.T.SignIn : VirtualUI.T.Next, null, null);
			Page.UserBtn.Set(null, null, null, null, null, null, null, (v) => _isLoginStep2 || _isLoginStep2FA, null, null, null, ShowLoginStep1, null, null, null);
			// Demo is offered only on first launch, outside the password step, and only when both
			// the UI setting and the app setting allow it.
			Page.DemoBtn.Set(null, null, null, null, null, null, null, (v) => VirtualUI.S.DemoAllowed && AppConfig.Settings.DemoEnabled && _isFirstLaunch && !_isLoginStep2, null, null, null, DemoTapped, null, null, null);
			Page.TOTPDownloadBtn.Set(null, null, null, null, null, null, null, (v) => _isLoginStep2FA && AuthAppURL.HasValue(), null, null, null, DownloadAuthenticatorTapped, null, null, null);
			Page.ForgotPasswordBtn.Set(null, null, null, null, null, null, null, (e) => AppConfig.Settings.ForgotPasswordEnabled && _isLoginStep2 && !_oidcSession.HasValue(), null, null, null, ForgotPassword, null, null, null);

			// Math.Max maps an unknown current translation (IndexOf gives -1) to the first entry.
			// The picker hides in the code step or when only one translation exists.
			Page.Translations.Set(null, null, null, null, null, null, null,
				(v) => !_isLoginStep2FA && VirtualUI.T.GetTranslationNames().Count > 1,
				null, null,
				(v) => Math.Max(0, VirtualUI.T.GetTranslationNames().IndexOf(AppConfig.Settings.CurrentTranslation)),
				(v) =>
				{
					List<VPickerItem> list = new();
					int i = 0;
					foreach (string item in VirtualUI.T.GetTranslationNames())
						list.Add(new VPickerItem { Selected = item == AppConfig.Settings.CurrentTranslation, Index = i++, Text = item });
					return list;
				},
				(idx, sel) =>
				{
					// Only a real change re-applies the translation and refreshes the whole page.
					if (sel > -1 && sel != VirtualUI.T.GetLanguageIndex())
					{
						VirtualUI.T.SetTranslation(sel);
						Page.UpdateUI(false);
					}
				},
				null, null);
			// The initial index is a value taken now, not a lambda; later resets come from
			// MultiContextCallback setting SelectedIndex directly.
			Page.Contexts.Set(null, null, null, null, null, null, null,
				(v) => _isLoginStep2 && _responseProviders.Count > 0,
				null,
				_responseProviders.Count == 0 ? 0 : _lastContextSelected,
				null,
				(v) =>
				{
					List<VPickerItem> items = new();
					int i = 0;
					foreach (var item in _responseProviders)
						items.Add(new VPickerItem { Selected = false, Index = i++, Text = item.Name });
					return items;
				},
				(idx, sel) => { if (sel > -1) { _lastContextSelected = sel; } },
				null, null);
		}
		protected override void InitialiseNavBar()
		{
			base.InitialiseNavBar();
			Page.NavBar.Visible = false;
		}
		/// <summary>
		/// IsReady is cleared while the current step is redrawn from the flags; during redirect
		/// handling no step method runs, so the entered ID survives.
		/// </summary>
		public override void OnResume()
		{
			IsReady = false;
			base.OnResume();
			if (_isLoginStep2) ShowLoginStep2();
			else if (_isLoginStep2FA) ShowLoginStep2FA();
			else if (!_isHandlingOidcResult) ShowLoginStep1();
			IsReady = true;
		}
		/// <summary>
		/// Initialises the model with the literal "demo" in the slot LoginStep2 fills with the
		/// password, and verifies online with isDemo true and provider 0.
		/// </summary>
		public void DemoTapped()
		{
			DbHelper.ResetConnections();
			SetBusy(true, VirtualUI.T.SigningIn);
			try
			{
				_loginUser = Model;
				_loginUser.Initialise("demo", null);
				_loginUser.IsDemoUser = true;
				WebServiceCaller.UpdateUserAsync(_loginUser, "", "", VerifySuccess, VerifyFail, MultiContextCallback, 0, true, null, null, null);
			}
			catch (Exception ex)
			{
				VerifyFail(null, ex);
			}
		}
		/// <summary>
		/// Shared by the enter action of all three text boxes and by the login button. Connections
		/// reset only in step one, and a support string in the ID box takes over before any step
		/// logic.
		/// </summary>
		public void LoginTapped()
		{
			if (!_isLoginStep2 && !_isLoginStep2FA)
				Synotec.Mobile.Utils.DbHelper.ResetConnections();
			Page.Toast.Dismiss();

			if (HandleSupportLogin()) return;

			if (_isLoginStep2FA)
			{
				LoginStep2();
				return;
			}
			if (!_isLoginStep2)
			{
				LoginStep1();
				return;
			}
			LoginStep2();
		}

		public void DownloadAuthenticatorTapped()
		{
			if (AuthAppURL.HasValue())
				AppConfig.Navigation.OpenWeb(AuthAppURL);
		}

		/// <summary>
		/// Clears any earlier support login on every tap. It returns true whenever the ID is a
		/// support string, even when parsing fails, so LoginTapped goes no further; on success it
		/// fills the model with a fixed address and the parsed message as password.
		/// </summary>
		private bool HandleSupportLogin()
		{
			AppConfig.SupportLogin = null;
			if (!SupportLogin.IsSupportLoginString(Model.LoginId))
				return false;

			var supportLogin = SupportLogin.FromSupportLoginString(Model.LoginId, out string message);
			if (supportLogin == null)
			{
				ShowAlert(AppStrings.Current.EmailInvalid);
				return true;
			}
			DbHelper.ResetConnections();
			Model.EmailAddress = "q@q.com";
			Model.LoginId = "q@q.com";
			Model.Password = message;
			LoginStep2(false, supportLogin);
			return true;
		}
		/// <summary>
		/// Clears old provider choices first, so the picker only shows providers found for this ID.
		/// </summary>
		public void LoginStep1()
		{
			_responseProviders.Clear();
			if (!Model.ValidateLoginId())
			{
				ShowAlert(Model.GetAllErrors());
				return;
			}
			if (Model.LoginId.StartsWithIgnoreCase("test+"))
			{ //Redirect to the test OIDC sever
				Model.LoginId = Model.LoginId[5..];

				AppConfig.Settings.ApiServiceUrl = AppConfig.GetTestAPIUrl();
				AppConfig.Settings.Save();
			}
			else
			{
				AppConfig.Settings.ApiServiceUrl = AppConfig.GetProdAPIUrl();
				AppConfig.Settings.Save();
			}


			//Attempt to see if this is an offline user and skip the provider step
			var existing = AppUser.GetUsersInOrderOfLastSync(Model.LoginId);
			// The offline path needs every stored user for the ID to use Direct. Stored providers
			// 5 "B", 5 "B", 2 "A" give A(2), B(5), then Other(-1); users with provider 0 add
			// nothing, and an empty list keeps the picker hidden.
			if (existing?.Count > 0 && existing.All(u => u.AuthMethod == LoginAuthMethod.Direct))
			{
				var providers = existing
								.Where(u => u.ProviderId > 0)
								.OrderBy(p => p.ProviderName);
				foreach (var existingUser in providers)
				{
					if (!_responseProviders.Any(r => r.Id == existingUser.ProviderId))
						_responseProviders.Add(new ProviderData
						{
							Id = existingUser.ProviderId,
							Name = existingUser.ProviderName
						});
				}
				if (_responseProviders.Count > 0)
					_responseProviders.Add(new ProviderData
					{
						Id = -1,
						Name = VirtualUI.T.Other
					});
				ShowLoginStep2();
				return;
			}
			//Online
			try
			{
				// LoginMethodSuccess or LoginMethodFail continues the flow; the busy state stays
				// until one of them clears it.
				SetBusy(true, VirtualUI.T.PleaseWait);
				WebServiceCaller.GetLoginMethodAsync(Model.LoginId, LoginMethodSuccess, LoginMethodFail);
			}
			catch (Exception EX)
			{
				LoginMethodFail(null, EX);
			}
		}
		/// <summary>
		/// Reached from taps in the password and code steps, from a support login, from an OIDC
		/// result, and from VerifyFail's offline retry. The password is copied into ConfirmPassword
		/// because this screen has no confirmation field.
		/// </summary>
		public void LoginStep2(bool forceOffline = false, SupportLogin supportLogin = null)
		{
			Model.ConfirmPassword = Model.Password;
			if (_isLoginStep2FA && !Totp.HasValue())
			{
				ShowAlert(VirtualUI.T.InvalidVerificationCode);
				return;
			}
			if (!Model.Validate(true))
			{
				ShowAlert(Model.GetAllErrors());
				return;
			}

			if (_isFirstLaunch)
				SetBusy(true, VirtualUI.T.FirstTimeSetup);
			else
				SetBusy(true, VirtualUI.T.SigningIn);

			_loginUser = null;
			//Attempt to see if this is a local user first
			var offlineLogin = AppUser.GetUsersInOrderOfLastSync(Model.LoginId, Model.Password, SelectedContextId);
			_hasOfflineLogin = offlineLogin?.Count == 1;
			if (_hasOfflineLogin)
			{
				if (forceOffline || !Model.AuthMethod.In(LoginAuthMethod.Oidc))
				{
					_loginUser = offlineLogin.First();
					_isNewUser = false;
				}
			}

			//Not an existing offline user
			if (_loginUser == null)
			{
				// A new user sets _isNewUser, which forces online verification here and the
				// welcome message in CompleteLogin.
				_isNewUser = true;
				_loginUser = Model.DeepClone();
				_loginUser.Initialise(Model.Password, supportLogin);
			}

			try
			{
				AppConfig.SetUser(_loginUser);

				// Online verification runs when offline use is not forced and there is an OIDC
				// session, a new user, a web-login requirement, no provider, or per-login 2FA. A
				// support login is outside that group, so it goes online even when forced offline;
				// everything else finishes locally.
				if (!forceOffline && (_oidcSession.HasValue() || _isNewUser || AppConfig.User.RequiresWebLogin ||
					AppConfig.Provider == null || AppConfig.Provider.TwoFAVerifyOnEachLogin) || supportLogin != null)
				{
					try
					{
						SetBusy(true, VirtualUI.T.SigningIn);
						// The prefix check repeats here because a user from the offline store may
						// still carry it; otherwise the URL chosen in step one is kept, except for
						// a support login, which skips step one.
						if (AppConfig.User.LoginId.StartsWithIgnoreCase("test+"))
						{
							AppConfig.User.LoginId = AppConfig.User.LoginId[5..];
							AppConfig.Settings.ApiServiceUrl = AppConfig.GetTestAPIUrl();
							AppConfig.Settings.Save();
						}
						else if (supportLogin != null)
						{
							AppConfig.Settings.ApiServiceUrl = AppConfig.GetProdAPIUrl();
							AppConfig.Settings.Save();
						}
						WebServiceCaller.UpdateUserAsync(
							user: AppConfig.User,
							password: Model.Password,
							newPassword: null,
							successCallback: VerifySuccess,
							failCallback: VerifyFail,
							multipleContextCallback: MultiContextCallback,
							selectedProvider: SelectedContextId > 0 ? SelectedContextId : 0,
							isDemo: false,
							oidcSession: _oidcSession,
							supportLogin: supportLogin,
							totp: Totp
							);
					}
					catch (Exception ex)
					{
						VerifyFail(null, ex);
					}
				}
				else
				{
					CompleteLogin(true);
				}
			}
			catch (Exception ex)
			{
				// Covers SetUser and synchronous failures; the login ID is attached to the logged
				// exception before the generic alert.
				SetBusy(false, string.Empty);
				ex.Data["LoginId"] = Model == null ? "-" : Model.LoginId;
				AppConfig.Logger.Error(ex, null, false, nameof(LoginStep2));
				ShowAlert(VirtualUI.T.CouldNotLogin);
			}
		}
		/// <summary>
		/// Clears both text boxes, the model credentials and the OIDC session, so a different user
		/// can start over.
		/// </summary>
		private void ShowLoginStep1()
		{
			_isLoginStep2 = false;
			_isLoginStep2FA = false;
			SetBusy(false);
			Page.LoginIdBox.Text = string.Empty;
			Page.PasswordBox.Text = string.Empty;
			Model.LoginId = string.Empty;
			Model.Password = string.Empty;
			_oidcSession = null;
			Page.UpdateUI(false);
			Page.LoginIdBox.Focus();
		}
		private void ShowLoginStep2()
		{
			_isLoginStep2 = true;
			_isLoginStep2FA = false;
			SetBusy(false);
			Page.UpdateUI(false);
			Page.PasswordBox.Focus();
		}
		/// <summary>
		/// Also called from InitialiseModel, hence the Page check; the flags are set regardless, so
		/// OnResume later draws the code step.
		/// </summary>
		private void ShowLoginStep2FA()
		{
			_isLoginStep2FA = true;
			_isLoginStep2 = false;
			Totp = string.Empty;
			if (Page != null)
			{
				Page.TOTPBox.Text = string.Empty;
				Page.UpdateUI(false);
				Page.TOTPBox.Focus();
			}
			SetBusy(false);
		}
		/// <summary>
		/// The session is stored before the null check, so a null response also clears it. Direct
		/// goes to the password step; any other method needs OidcConfig to build the client.
		/// </summary>
		private async void LoginMethodSuccess(LoginMethodTxResponse response)
		{
			_oidcSession = response?.OidcConfig?.Session;

			if (response == null)
			{
				LoginMethodFail(response, null);
				return;
			}
			Model.AuthMethod = response.Method;
			Model.LogOutUrl = response?.OidcConfig?.LogOffUrl;

			if (response.Method == LoginAuthMethod.Direct)
			{
				ShowLoginStep2();
				return;
			}
			try
			{
				_oidcAuthType = response.OidcConfig.AuthType;
				var extraParams = new Dictionary<string, string>();

				var config = new OidcClientOptions
				{
					Authority = response.OidcConfig.Authority,
					ClientId = response.OidcConfig.ClientId,
					ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect,
					Flow = OidcClientOptions.AuthenticationFlow.AuthorizationCode
				};

				// Okta and Azure redirect to a custom scheme ending in "://oidc", which
				// OnIncomingAppLink matches; Azure also relaxes discovery checks and forces
				// account selection.
				if (response.OidcConfig.AuthType == AuthType.Okta)
				{
					config.Scope = "openid profile email offline_access";
					config.RedirectUri = $"{"EDATA".ToLowerInvariant()}://oidc";
				}
				else if (response.OidcConfig.AuthType == AuthType.Azure)
				{
					config.Scope = "openid profile email offline_access";
					config.RedirectUri = $"{"EDATA".ToLowerInvariant()}://oidc";
					config.Policy = new Policy
					{
						Discovery = new DiscoveryPolicy
						{
							ValidateIssuerName = false,
							ValidateEndpoints = false
						},
						RequireAccessTokenHash = false,
						
					};
					extraParams.Add("response_type", "code");
					extraParams.Add("prompt", "select_account");
				}
				else if (response.OidcConfig.AuthType == AuthType.Ping)
				{
					// Ping redirects through the server's appredirect page, using the production
					// URL up to "/api" without a trailing slash, and the whole redirect string is
					// lowercased.
					string serverRoot = AppConfig.GetProdAPIUrl().SubstringSafe(0, AppConfig.GetProdAPIUrl().IndexOf("/api")).TrimEnd('/');
					config.RedirectUri = $"{serverRoot}/appredirect?link={"EDATA"}://oidc".ToLowerInvariant();
					config.Scope = "openid";
					config.ClientSecret = response.OidcConfig.ClientSecret;
					config.Policy = new Policy
					{
						Discovery = new DiscoveryPolicy
						{
							ValidateEndpoints = false
						},
						RequireAccessTokenHash = false,
						
					};
					// Ping's extra authorize parameters come straight from the server
					// configuration.
					extraParams.Add("idpid", response.OidcConfig.IdpId);
					extraParams.Add("saasid", response.OidcConfig.SaasId);
					extraParams.Add("connectionid", response.OidcConfig.ConnectionId);
				}

				// Client and prepared state are kept in fields, because the result returns later
				// through a separate app link.
				_oidcClient = new OidcClient(config);
				var oidcState = await _oidcClient.PrepareLoginAsync(extraParams);

				_oidcState = oidcState;
				// This runs after an await, so the browser launch is queued on the UI thread.
				Context.QueueOnUiThread(() =>
				{
					AppConfig.Navigation.LaunchAppForReturn(_oidcState.StartUrl);
				});

			}
			catch (Exception ex)
			{
				AppConfig.Logger.Error(nameof(LoginMethodSuccess) + "->OidcLogin", ex, null, true);
				SetBusy(false);
				ShowAlert(T.SSOLoginFailed);
			}
		}

		/// <summary>
		/// Claims links containing "://oidc" but not "://oidclogout", the logout redirect built
		/// below; other links return false.
		/// </summary>
		public override bool OnIncomingAppLink(string url)
		{
			if (url == null || !url.ContainsIgnoreCase("://oidc") || url.ContainsIgnoreCase("://oidclogout"))
				return false;

			HandleOidcResultAsync(url);
			return true;
		}

		/// <summary>
		/// async void, so every failure must be caught here; the flag is set first so OnResume,
		/// triggered by returning from the browser, keeps the current step.
		/// </summary>
		private async void HandleOidcResultAsync(string url)
		{
			try
			{
				_isHandlingOidcResult = true;
				var result = await _oidcClient.ProcessResponseAsync(url, _oidcState);

				if (result == null || result.IsError)
					throw new Exception("SSO Failed - Error: " + (result?.Error ?? string.Empty));

				var claims = result?.User?.Claims;
				// A sub claim is required, because its value becomes the password below.
				if (claims == null || !claims.Any() || !claims.Any(c => c.Type.FastEqualsIgnoreCase("sub")))
					throw new Exception("SSO Failed - Invalid OidcResult");

				string redirect = $"{"EDATA".ToLowerInvariant()}://oidclogout";

				if (_oidcAuthType == AuthType.Okta)
				{
					// For Okta the email claim must equal the login ID. The stored logout URL is
					// then treated as a format string, with the identity token at {0}.
					if (!claims.Any(c => c.Type.FastEqualsIgnoreCase("email") && c.Value.FastEqualsIgnoreCase(Model.LoginId)))
						throw new Exception("SSO Failed - Invalid OidcResult");

					Model.LogOutUrl = string.Format(Model.LogOutUrl, result?.IdentityToken ?? string.Empty) + "&post_logout_redirect_uri=" + redirect;
				}
				else
				{
					if (_oidcAuthType == AuthType.Azure)
					{
						// Azure accepts a match in email, upn or unique_name, including a
						// guest-prefixed value.
						if (!claims.Any(c => c.Type.InIgnoreCase("email", "upn", "unique_name") && IsAzureNameForLogin(c.Value, Model.LoginId)))
							throw new Exception("SSO Failed - Invalid OidcResult");
					}
					else if (_oidcAuthType == AuthType.Ping)
					{
						// Ping must match the login ID in sub or preferred_username.
						if (!claims.Any(c => c.Type.InIgnoreCase("sub", "preferred_username") && c.Value.FastEqualsIgnoreCase(Model.LoginId)))
							throw new Exception("SSO Failed - Invalid OidcResult");
					}
				}

				// With the subject as password and _oidcSession set, LoginStep2 always verifies
				// online and any local record is stored under it.
				Model.Password = claims.First(c => c.Type.FastEqualsIgnoreCase("sub")).Value;
				LoginStep2();
				_isHandlingOidcResult = false;
			}
			catch (Exception ex)
			{
				AppConfig.Logger.Error("LoginVM->HandleIncomingAppLink", ex);
				_isHandlingOidcResult = false;
				SetBusy(false);
				ShowAlert(T.SSOLoginFailed);
			}
		}
		private static bool IsAzureNameForLogin(string value, string loginId)
		{
			if (value == null || !loginId.HasValue())
				return false;
			//Guest accounts carry the identity provider as a prefix, e.g. "live.com#user@domain"
			return value.FastEqualsIgnoreCase(loginId) || value.EndsWith("#" + loginId, StringComparison.OrdinalIgnoreCase);
		}
		/// <summary>
		/// The alert always shows. A throwaway AppUser carrying the login ID and device ID is
		/// logged only when there is an exception, and then logs are uploaded.
		/// </summary>
		private void LoginMethodFail(LoginMethodTxResponse response, Exception e)
		{
			SetBusy(false, string.Empty);
			ShowAlert(T.LoginFailed);
			if (e == null) return;
			var hack = new AppUser { LoginId = Model.LoginId, DeviceIdPlain = VirtualUI.D.GetDeviceId() };
			AppConfig.Logger.Error(e, hack, false, nameof(LoginMethodFail));
			WebServiceCaller.SendEventLogsAsync();
		}
		/// <summary>
		/// Only controls that depend on downloaded settings are refreshed: demo, forgot password
		/// and translations.
		/// </summary>
		private void VerifyAppSettingsSuccess(AppSettingsTxResponse response)
		{
			Page?.DemoBtn?.UpdateUI(false);
			Page?.ForgotPasswordBtn?.UpdateUI(false);
			Page?.Translations?.UpdateUI(true);
		}
		private void VerifyAppSettingsFail(AppSettingsTxResponse response, Exception ex)
		{
			AppConfig.Logger.Error(nameof(VerifyAppSettingsFail), ex);
		}
		/// <summary>
		/// Stores the server's data on the login user and saves it locally before making it
		/// current. It then queues content and task searches and finishes through
		/// CompleteLogin(false) once the transfer worker calls back.
		/// </summary>
		private void VerifySuccess(LoginTxResponse r, SupportLogin supportLogin)
		{
			_loginUser.FromLoginTx(r);
			_loginUser.Upsert();
			if (supportLogin != null)
			{
				AppConfig.SupportLogin = supportLogin;
				_loginUser.IsSupportLogin = true;
			}
			AppConfig.SetUser(_loginUser);

			if (r.Provider != null)
				Provider.FromDownload(r.Provider);

			SetBusy(true, VirtualUI.T.ReceivingData);
			TransferScheduler.UserContentSearch(10);
			TransferScheduler.UserTaskSearch(10);
			TransferWorker.Start(
				callBack: () => CompleteLogin(false),
				minPriority: 2);

		}
		/// <summary>
		/// Clears the busy state before deciding the next step, since several branches show dialogs
		/// or return to input.
		/// </summary>
		private void VerifyFail(LoginTxResponse r, Exception e)
		{
			if (e != null)
			{
				var hack = new AppUser { LoginId = Model.LoginId, DeviceIdPlain = VirtualUI.D.GetDeviceId() };
				AppConfig.Logger.Error(e, hack, false, nameof(VerifyFail));
			}
			SetBusy(false, string.Empty);

			//Handle offline credentials that need revalidating
			if (Model.AuthMethod.In(LoginAuthMethod.Oidc) && _hasOfflineLogin && e.IsConnectionFailure())
			{
				LoginStep2(forceOffline: true);
				return;
			}

			if (e is WebServiceException wse)
			{
				// The error message carries a session key; choosing OK opens the server's
				// enrolment page and switches to the code step for the user's return.
				if (wse.ErrorCode == "TOTPEnrollmentException")
				{
					Page.Dialog.Title = AppStrings.Current.TwoFactorAuthentication;
					Page.Dialog.Message = AppStrings.Current.RegisterFor2FA;
					Page.Dialog.Option1 = AppStrings.Current.Ok;
					string sessionKey = wse.ErrorMessage;//Should be a session key
					Page.Dialog.OptionSelected = option =>
					{
						string url = $"{AppConfig.StripAPIFromUrl(AppConfig.GetProdAPIUrl())}/AppRedirect/EnrollApp2Fa?sessionKey={sessionKey}";
						var wdp = new WebDisplayParams { WebAddress = url, ExitOnBack = true, ShowLoadingIndicator = true };
						AppConfig.Navigation.Navigate(AppView.WebDisplay, wdp);
						ShowLoginStep2FA();
					};
					Page.Dialog.Show();
					return;
				}
				// Here the error message is the authenticator app URL, which enables the download
				// button.
				if (wse.ErrorCode == "TOTPRequiredException")
				{
					AuthAppURL = wse.ErrorMessage;
					ShowLoginStep2FA();
					return;
				}
				if (wse.ErrorCode == "TOTPInvalidException")
				{
					ShowLoginStep2FA();
					ShowAlert(AppStrings.Current.InvalidVerificationCode);
					return;
				}

			}
			// The remaining failures are told apart by the exception message text.
			if (Model.IsDemoUser) ShowAlert(VirtualUI.T.DemoNotAvailable);
			else if (e.Message == "DeviceLimitException") ShowAlert(VirtualUI.T.DeviceLimitsMessage);
			else if (e.Message == "UserLimitException") ShowAlert(VirtualUI.T.UserLimitsMessage);
			else if (e.Message == "AccountSuspendedException") ShowAlert(VirtualUI.T.AccountSuspendedMessage);
			else ShowAlert(VirtualUI.T.VerificationFailed);

			WebServiceCaller.SendEventLogsAsync();
		}
		/// <summary>
		/// The server found several providers for the ID. The list is replaced, selection resets to
		/// the first, and the password step shows the picker, so the next tap sends
		/// SelectedContextId.
		/// </summary>
		private void MultiContextCallback(LoginTxResponse response)
		{

			_responseProviders = response.Providers ?? new();
			_lastContextSelected = 0;
			if (Page.Contexts.Visible)
				Page.Contexts.SelectedIndex = _lastContextSelected;
			ShowLoginStep2();
		}
		/// <summary>
		/// runLoginBits is true after a local sign-in and false after online verification. The
		/// incoming link from InitialiseModel is forwarded to the start screen.
		/// </summary>
		private void CompleteLogin(bool runLoginBits)
		{
			if (VirtualUI.P.Config.SaveUser)
				VirtualUI.D.SavedPassword = Model.Password;

			SetBusy(false, string.Empty);
			if (_isNewUser && !AppConfig.Provider.Config.DisablePassChange)
				ShowInfoMessage(AppStrings.Current.WelcomeChangePassword);

			object[] paramsList = _incomingUrl.HasValue() ? new object[] { _incomingUrl } : null;

			AppConfig.Recorder?.RecordUserLogin();
			AppConfig.Recorder?.RecordDeviceInfo(true);
			AppConfig.Navigation.OpenStartScreen(_isNewUser, runLoginBits, Context, paramsList);
		}
		/// <summary>
		/// Repeat taps while the dialog is open are ignored; the dialog starts with the model's
		/// email address.
		/// </summary>
		private void ForgotPassword()
		{
			if (Page.InputDialog.IsShowing) return;
			Page.InputDialog.Title = VirtualUI.T.ForgotPassword;
			Page.InputDialog.Message = VirtualUI.T.RecoveryMessage;
			Page.InputDialog.Option1 = VirtualUI.T.Send;
			Page.InputDialog.Option2 = VirtualUI.T.Cancel;
			Page.InputDialog.DefaultValue = Model.EmailAddress;
			Page.InputDialog.OptionSelected = (result) =>
			{
				if (result == null) return;
				if (result.Option == DialogOption.Option1 && result.Input.HasValue())
				{
					RequestPasswordReset(result.Input);
				}
			};
			Page.InputDialog.Show();
		}
		/// <summary>
		/// Sends a PUT to "loginreset" on the API URL chosen in step one, with a 10-second timeout.
		/// A failed response shows the server message if present, otherwise the default text.
		/// </summary>
		private void RequestPasswordReset(string email)
		{
			if (!email.IsValidEmail())
			{
				ShowAlert(VirtualUI.T.EmailInvalid);
				return;
			}
			try
			{
				var request = new LoginResetTx()
				{
					AccessKey = ServiceAccess.MakeAccessKey(0),
					Email = email
				};

				var client = new JsonServiceClient()
				{
					BaseUri = AppConfig.Settings.ApiServiceUrl,
					Timeout = new TimeSpan(0, 0, 10)
				};
				client.PutAsync<LoginResetTxResponse>("loginreset", request,
					(r) =>
					{
						if (r?.Success == true)
							ShowInfoMessage(VirtualUI.T.RecoverySuccess);
						else
							ShowAlert(r?.Message ?? VirtualUI.T.RecoveryFail);
					},
					(r, e) => RecoveryFail(e));
			}
			catch (Exception ex) { RecoveryFail(ex); }
		}
		/// <summary>
		/// The alert always shows; logging happens only when there is an exception.
		/// </summary>
		private void RecoveryFail(Exception e)
		{
			ShowAlert(VirtualUI.T.RecoveryFail);
			if (e != null) AppConfig.Logger.Error(nameof(LoginPR) + "." + nameof(RecoveryFail), e);
		}
	}
}
