extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Android.Headless;
using Synotec.Common;
using Synotec.Mobile;
using Synotec.Mobile.Models;
using Xunit;

namespace Synotec.Tests.Jobs
{
	/// <summary>A2's other cases, single sign-on, forgotten password, support login, log out, settings and password change.</summary>
	public class AccountTests
	{
		static string SignIn(AppRun run, string loginId, string password = "password1") =>
			Dump(run.Run("type LoginIdBox " + loginId, "tap Next", "type PasswordBox " + password, "tap Sign in"));
		static string Dump(string s) { File.AppendAllText("/tmp/acct/screens.txt", s + "\n----\n"); return s; }

		static string Code(string secret) => server::Synotec.Server.Totp.Code(secret, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);

		[Fact]
		public void A2_OrganisationPicker_SignsIntoThePickedOne()
		{
			using var run = new AppRun();
			var screen = SignIn(run, "multi@example.com");
			Assert.Contains("activity LoginActivity", screen);
			screen = run.Run("tap Acme Field Services");
			Assert.Contains("  item \"Acme Field Services\"\n  item \"Beta Utilities\"", screen);

			screen = run.Run("pick Acme Field Services", "tap Sign in");
			Assert.Contains("[Title] label \"Acme Field Services\"", screen);
			Assert.Equal(1001, Assert.Single(AppUser.GetUsersInOrderOfLastSync("multi@example.com")).ProviderId);
			Assert.Single(run.ServerState.Users["1001:3"].Devices);
			Assert.Empty(run.ServerState.Users["1002:31"].Devices);
		}

		[Fact]
		public void A2_TwoFactorCode_RefusesAWrongOne_ThenSignsIn()
		{
			using var run = new AppRun();
			var screen = SignIn(run, "totp@example.com");
			Assert.Contains("[TOTPBox] field", screen);
			Assert.Contains("[TOTPDownloadBtn] button \"Download an authenticator app\"", screen);

			screen = run.Run("type TOTPBox 000000", "tap Next");
			Assert.Contains("toast \"The verification code is not valid.\"", screen);
			Assert.Empty(run.ServerState.Users["1002:21"].Devices);

			screen = run.Run("type TOTPBox " + Code("JBSWY3DPEHPK3PXP"), "tap Next");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.True(Assert.Single(run.ServerState.Users["1002:21"].Devices).TwoFaTrusted);
			Assert.True(AppConfig.Provider.TwoFAVerifyOnEachLogin);
		}

		[Fact]
		public void A2_TwoFactorEnrolment_OpensTheEnrolmentPage_ThenTakesTheCode()
		{
			using var run = new AppRun();
			var screen = SignIn(run, "enrol@example.com");
			Assert.Contains("dialog \"Two-factor authentication\"", screen);
			Assert.False(run.ServerState.Users["1002:22"].TotpEnrolled);

			screen = run.Run("tap OK");
			Assert.Contains("activity WebDisplayActivity", screen);
			Assert.Contains(run.ApiUrl.Replace("/api/mobile/v2/", "/AppRedirect/EnrollApp2Fa?sessionKey="), screen);

			screen = run.Run("back", "type TOTPBox " + Code("KRSXG5CTMVRXEZLU"), "tap Next");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.True(run.ServerState.Users["1002:22"].TotpEnrolled);
		}

		[Fact]
		public void A2_DemoButton_SignsIntoTheDemoAccount()
		{
			using var run = new AppRun();
			var screen = run.Run("tap See demo");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.True(AppConfig.User.IsDemoUser);
			Assert.Equal(9001, AppConfig.User.ProviderId);
			Assert.Single(run.ServerState.Users["9001:90"].Devices);
		}

		[Fact]
		public void A2_Refusals_SuspendedDeviceLimitAndUserLimit()
		{
			using var run = new AppRun();
			var refusals = new Dictionary<string, string>
			{
				["suspended@example.com"] = "Your account has been suspended. Please contact your administrator.",
				["limited@example.com"] = "The device limit of your account has been reached.",
				["full@example.com"] = "The user limit of your organisation has been reached.",
			};
			foreach (var (loginId, message) in refusals)
			{
				var screen = SignIn(run, loginId);
				Assert.Contains("activity LoginActivity", screen);
				Assert.Contains($"toast \"{message}\"", screen);
				run.Run("tap Change user");
			}
			Assert.Equal(0, AppUser.UserCount());
			Assert.Single(run.ServerState.Users["1001:6"].Devices);
		}

		[Fact]
		public void A3_SingleSignOn_ThroughTheBrowser_SignsInWithTheIdentityProvidersSubject()
		{
			using var run = new AppRun();
			var screen = Dump(run.Run("type LoginIdBox sso@example.com", "tap Next"));
			var authorize = HeadlessAndroid.ExternalApps.Last().Data.ToString();
			Assert.Contains("opened Intent { act=android.intent.action.VIEW dat=" + authorize, screen);
			Assert.StartsWith(run.ApiUrl.Replace("/api/mobile/v2/", "/oidc/authorize?"), authorize);

			// the user signs in on the identity provider's page; the browser follows its redirect back to the app
			using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
			var form = System.Web.HttpUtility.ParseQueryString(new Uri(authorize).Query);
			var fields = form.AllKeys.ToDictionary(k => k, k => form[k]);
			fields["username"] = "sso@example.com";
			fields["password"] = "password1";
			var answer = browser.PostAsync(authorize.Split('?')[0], new FormUrlEncodedContent(fields)).Result;
			Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
			var back = answer.Headers.GetValues("Location").Single();
			Assert.Contains("code=", back);
			Assert.StartsWith("edata://oidc", back);

			screen = run.Run("link " + back);
			Assert.Contains("activity IconBoardActivity", screen);
			var user = Assert.Single(AppUser.GetUsersInOrderOfLastSync("sso@example.com"));
			Assert.Equal(LoginAuthMethod.Oidc, user.AuthMethod);
			Assert.EndsWith("&post_logout_redirect_uri=edata://oidclogout", user.LogOutUrl);
			Assert.DoesNotContain("{0}", user.LogOutUrl);
			Assert.Single(run.ServerState.Users["1001:4"].Devices);
		}

		[Fact]
		public void A4_ForgotPassword_RequestsTheRecoveryEmail()
		{
			using var run = new AppRun();
			run.Run("type LoginIdBox bob@example.com", "tap Next");
			var screen = run.Run("tap Forgot password?", "type TextInputResponse nobody@example.com", "tap Send");
			Assert.Contains("toast \"No account uses this email address.\"", screen);

			screen = run.Run("tap Forgot password?", "type TextInputResponse bob@example.com", "tap Send");
			Assert.Contains("toast \"A password reset has been sent to your email address.\"", screen);
			Assert.Contains("password reset mail to bob@example.com", File.ReadAllText(Path.Combine(run.ServerState.DataDir, "mail.log")));
		}

		[Fact]
		public void A5_SupportLogin_ActsAsTheUserOnTheSupportDevice()
		{
			using var run = new AppRun();
			const string support = "5f0c1a2b-3c4d-4e5f-8a9b-0c1d2e3f4a5b+1001+2+view+https://support.example/case+";
			var screen = run.Run("type LoginIdBox " + support + "135791", "tap Next");
			Assert.Contains("toast \"Verification failed.\"", screen);

			screen = run.Run("type LoginIdBox " + support + "246810", "tap Next");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.Equal("Bob", AppConfig.User.FirstName);
			Assert.False(AppConfig.SupportLogin.UploadFormForReal);
			var device = Guid.Parse("5f0c1a2b-3c4d-4e5f-8a9b-0c1d2e3f4a5b");
			Assert.Equal(device, AppConfig.DeviceInfo.GetDeviceId());
			Assert.Equal(device, Assert.Single(run.ServerState.Users["1001:2"].Devices).DeviceId);
		}

		[Fact]
		public void A6_LogOut_ByHand_AndForcedByTheServer()
		{
			using var run = new AppRun();
			SignIn(run, "alice@example.com");
			var screen = Dump(run.Run("tap RightBtn0", "tap Log out"));
			Assert.Contains("activity LoginActivity", screen);
			Assert.Null(AppConfig.User);
			Assert.Contains("activity LoginActivity", run.Launch());

			SignIn(run, "alice@example.com");
			run.ServerState.Users["1001:1"].Devices.Clear();
			run.Phone.TimeoutMs = 5000;
			screen = Dump(run.Run("tap Sync"));
			Dump(string.Join("\n", HeadlessAndroid.Logcat.TakeLast(30)));
			Dump("running " + Synotec.Mobile.Workers.TransferWorker.IsRunning + " acts " + string.Join(",", HeadlessAndroid.Activities.Select(a => a.GetType().Name + ":" + (a as Synotec.Droid.Activities.ShelledActivityBase)?.IPresenter?.IsBusy + ":" + (a as Synotec.Droid.Activities.ShelledActivityBase)?.IPresenter?.BgWorker?.IsBusy + ":" + (a as Synotec.Droid.Activities.ShelledActivityBase)?.IPresenter?.GetType().Name)));
			Assert.Contains("activity LoginActivity", screen);
			Assert.Contains("dialog \"Please log out and sign in again.\"", screen);
			Assert.Null(AppConfig.User);
		}
	}
}
