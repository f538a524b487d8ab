extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Android.Headless;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile;
using Synotec.Mobile.Models;
using Xunit;

namespace Synotec.Tests.Jobs
{
	/// <summary>Sign-in's other cases: single sign-on, forgotten password, support login, log out, settings and password change.</summary>
	public class AccountTests
	{
		static string SignIn(AppRun run, string loginId, string password = "password1") =>
			run.Run("type LoginIdBox " + loginId, "tap Next", "type PasswordBox " + password, "tap Sign in");

		static string Code(string secret) => server::Synotec.Server.Totp.Code(secret, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);

		[Fact]
		public void OrganisationPicker_SignsIntoThePickedOne()
		{
			using var run = new AppRun();
			var screen = SignIn(run, "multi@example.com");
			Assert.Contains("activity LoginActivity", screen);
			screen = run.Run("tap Acme Field Services");
			Assert.Contains("  item \"Acme Field Services\"\n  item \"Beta Utilities\"", screen);

			// Beta Utilities asks for a code, which the app sends without the organisation
			screen = run.Run("pick Beta Utilities", "tap Sign in", "type TOTPBox 000000", "tap Next");
			Assert.Contains("toast \"The verification code is not valid.\"", screen);
			screen = run.Run("type TOTPBox " + Code("JBSWY3DPEHPK3PXP"), "tap Next");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.Equal(1002, Assert.Single(AppUser.GetUsersInOrderOfLastSync("multi@example.com")).ProviderId);
			Assert.Single(run.ServerState.Users["1002:31"].Devices);
			Assert.Empty(run.ServerState.Users["1001:3"].Devices);
		}

		[Fact]
		public void TwoFactorCode_RefusesAWrongOne_ThenSignsIn()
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
		public void TwoFactorEnrolment_OpensTheEnrolmentPage_ThenTakesTheCode()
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
		public void DemoButton_SignsIntoTheDemoAccount()
		{
			using var run = new AppRun();
			var screen = run.Run("tap See demo");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.True(AppConfig.User.IsDemoUser);
			Assert.Equal(9001, AppConfig.User.ProviderId);
			Assert.Single(run.ServerState.Users["9001:90"].Devices);
		}

		[Fact]
		public void Refusals_SuspendedDeviceLimitAndUserLimit()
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
		public void SingleSignOn_ThroughTheBrowser_SignsInWithTheIdentityProvidersSubject()
		{
			using var run = new AppRun();
			var screen = run.Run("type LoginIdBox sso@example.com", "tap Next");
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

			// For a single sign-on user, log out opens the identity provider's sign-out page
			screen = run.Run("tap RightBtn0", "tap Log out");
			Assert.Contains("opened Intent { act=android.intent.action.VIEW dat=" + user.LogOutUrl, screen);
			Assert.Contains("activity LoginActivity", screen);
		}

		[Fact]
		public void ForgotPassword_RequestsTheRecoveryEmail()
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
		public void SupportLogin_ActsAsTheUserOnTheSupportDevice()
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
		public void LogOut_ByHand_AndForcedByTheServer()
		{
			using var run = new AppRun();
			SignIn(run, "alice@example.com");
			var screen = run.Run("tap RightBtn0", "tap Log out");
			Assert.Contains("activity LoginActivity", screen);
			Assert.Null(AppConfig.User);
			Assert.Contains("activity LoginActivity", run.Launch());

			SignIn(run, "alice@example.com");
			run.ServerState.Users["1001:1"].Devices.Clear();
			screen = run.Run("tap Sync");
			Assert.Contains("activity LoginActivity", screen);
			Assert.Contains("dialog \"Please log out and sign in again.\"", screen);
			Assert.Null(AppConfig.User);
		}

		[Fact]
		public void Settings_ShowTheUser_AndKeepTheOptions()
		{
			using var run = new AppRun();
			SignIn(run, "alice@example.com");
			var screen = run.Run("tap RightBtn0");
			Assert.Contains("[Company] label \"Acme Field Services\"", screen);
			Assert.Contains("[FirstName] label \"Alice\"", screen);
			Assert.Contains("[LoginId] label \"alice@example.com\"", screen);
			Assert.Contains("Nothing is waiting to upload.", screen);

			screen = run.Run("tap BasicCamera");
			Assert.Contains("dialog \"Basic camera\"", screen);
			screen = run.Run("tap Cancel");
			Assert.Contains("[BasicCamera] check [ ]", screen);
			screen = run.Run("tap BasicCamera", "tap Yes", "tap RememberAnswers");
			Assert.Contains("[BasicCamera] check [x]", screen);
			Assert.Contains("[RememberAnswers] check [x]", screen);
			var saved = Assert.Single(AppUser.GetUsersInOrderOfLastSync("alice@example.com"));
			Assert.True(saved.BasicCamera && saved.RememberAnswers);

			// turning remembered answers off deletes what every form remembered
			var form = Screen.GetAll<FormScreen>(ScreenType.Form, false).First();
			Directory.CreateDirectory(form.RememberedFilesDirectoryPath);
			File.WriteAllText(form.RememberedInstanceXmlPath, "<data/>");
			run.Run("tap RememberAnswers");
			Assert.False(File.Exists(form.RememberedInstanceXmlPath));
			Assert.False(Directory.Exists(form.RememberedFilesDirectoryPath));
			Assert.False(Assert.Single(AppUser.GetUsersInOrderOfLastSync("alice@example.com")).RememberAnswers);

			// the server's second language: picked here it shows at once, stays over a relaunch, and the login screen has it too
			screen = run.Run("tap LanguagePicker");
			Assert.Contains("  item \"English\"\n  item \"Deutsch\"", screen);
			Assert.Contains("[OptionsHeader] label \"Optionen\"", run.Run("pick Deutsch"));
			run.Launch();
			Assert.Contains("[OptionsHeader] label \"Optionen\"", run.Run("tap RightBtn0"));
			Assert.Contains("[OptionsHeader] label \"Options\"", run.Run("tap LanguagePicker", "pick English"));
			screen = run.Run("tap LogOutBtn", "tap Translations", "pick Deutsch");
			Assert.Contains("[LoginBtn] button \"Weiter\"", screen);
		}

		[Fact]
		public void ChangePassword_ShowsThePolicyError_ThenChangesItOnBothSides()
		{
			using var run = new AppRun();
			SignIn(run, "alice@example.com");
			run.Run("tap RightBtn0");
			var screen = run.Run("type NewPassword short1", "type ConfirmPassword short1", "tap Change password");
			Assert.Contains("toast \"The password must have at least 8 characters.\"", screen);
			Assert.Null(run.ServerState.Users["1001:1"].Password);

			screen = run.Run("type NewPassword newpass123", "type ConfirmPassword newpass123", "tap Change password");
			Assert.Contains("toast \"Your password has been changed.\"", screen);
			Assert.Equal("newpass123", run.ServerState.Users["1001:1"].Password);
			Assert.Single(AppUser.GetUsersInOrderOfLastSync("alice@example.com", "newpass123", 0));
			Assert.Empty(AppUser.GetUsersInOrderOfLastSync("alice@example.com", "password1", 0));
		}

		[Fact]
		public void PushNotifications_RegisterTheToken_AndShowTheMessage()
		{
			using var run = new AppRun();
			var token = File.ReadAllText(Path.Combine(run.DataDir, "firebase_token"));
			SignIn(run, "alice@example.com");
			run.Run("tap Sync");
			Assert.Equal(token, run.ServerState.Users["1001:1"].PnsId);

			var screen = run.Run("push \"Site visit\" Please visit York today edata://site?id=S02");
			Assert.Contains("notification \"Site visit\" \"Please visit York today\"", screen);
			screen = run.Run("tap notification Site visit");
			Assert.Contains("label \"York pump station 1\"", screen);
		}

		[Fact]
		public void AppLink_OpensTheScreenItsLaunchRuleNames()
		{
			using var run = new AppRun();
			SignIn(run, "alice@example.com");
			var screen = run.Run("link edata://site?id=S02");
			Assert.Contains("[Title] label \"Site detail\"", screen);
			Assert.Contains("label \"York pump station 1\"", screen);

			// a link no rule names leaves the app where it is
			screen = run.Run("back", "link edata://unknown?id=S01");
			Assert.Contains("activity IconBoardActivity", screen);

			// a tag read with the app in the background opens its screen; the launcher icon brings the app back as it was
			screen = run.Run("home", "nfc edata://site?id=S05");
			Assert.Contains("label \"York pump station 2\"", screen);
			Assert.Contains("home screen: the app is in the background", run.Run("home"));
			Assert.Contains("label \"York pump station 2\"", run.Run("open"));
		}

		static string EventsOnServer(AppRun run, params string[] expected)
		{
			var path = Path.Combine(run.ServerState.DataDir, "events.jsonl");
			for (var until = DateTime.UtcNow.AddSeconds(10); ; System.Threading.Thread.Sleep(50))
			{
				var text = File.Exists(path) ? File.ReadAllText(path) : "";
				if (expected.All(text.Contains) || DateTime.UtcNow > until)
					return text;
			}
		}

		[Fact]
		public void CrashLogAndErrors_AreUploadedAsDeviceEvents()
		{
			using var run = new AppRun();
			Synotec.Mobile.Utils.CrashLog.Write(new InvalidOperationException("start-up failed"));
			Assert.Contains("start-up failed", Synotec.Mobile.Utils.CrashLog.Read());
			run.Launch();
			var events = EventsOnServer(run, "start-up failed");
			Assert.Contains("AppCrash", events);
			Assert.Null(Synotec.Mobile.Utils.CrashLog.Read());

			// alice's log level 1 sends her errors with the next sync
			SignIn(run, "alice@example.com");
			AppConfig.Logger.Error("R1", new Exception("pump reading out of range"));
			run.Run("tap Sync");
			events = EventsOnServer(run, "pump reading out of range");
			Assert.Contains("ErrorLog", events);
			Assert.Contains("alice@example.com", events);
		}

		static string[] AppStateOnServer(AppRun run, int count)
		{
			var dir = Path.Combine(run.ServerState.DataDir, "appstate");
			for (var until = DateTime.UtcNow.AddSeconds(10); ; System.Threading.Thread.Sleep(50))
			{
				var names = Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
				if (names.Length >= count || DateTime.UtcNow > until)
					return names;
			}
		}

		[Fact]
		public void ServerRequestedDump_UploadsTheDatabasesAndListing_ThenTheNamedFiles()
		{
			using var run = new AppRun();
			SignIn(run, "alice@example.com");
			var prefix = $"1001-1-{AppConfig.User.DeviceIdPlain}-";
			run.ServerState.Users["1001:1"].DumpRequest = "DUMP-1";
			run.Run("tap Sync");
			Assert.Equal(new[] { prefix + "app.ldb", prefix + "dirlisting.txt", prefix + "users.ldb" }, AppStateOnServer(run, 3));
			Assert.Contains("settings.jsv", File.ReadAllText(Path.Combine(run.ServerState.DataDir, "appstate", prefix + "dirlisting.txt")));
			Assert.Equal("DUMP-1", AppConfig.User.LastDumpRequest);

			run.ServerState.Users["1001:1"].DumpRequest = "DUMP-2|settings.jsv";
			run.Run("tap Sync");
			Assert.Contains(prefix + "settings.jsv", AppStateOnServer(run, 4));
		}

		[Fact]
		public void SessionRecorder_IsNeverStartedOnAndroid()
		{
			using var run = new AppRun();
			SignIn(run, "alice@example.com");
			var screen = run.Run("tap RightBtn0");
			Assert.Contains("[LogOutBtn] button \"Log out\"", screen);
			// the start/stop controls stay hidden, nothing assigns the recorder and Android gives it no folder
			Assert.DoesNotContain("AppRecording", screen);
			Assert.Null(AppConfig.Recorder);
			Assert.Null(AppConfig.FileSystem.AppRecordingRoot);
			Assert.Contains("activity LoginActivity", run.Run("tap Log out"));
		}
	}
}
