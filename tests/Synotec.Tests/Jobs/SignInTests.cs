/*
 * Checks sign-in through the login screen, which takes the identity on one step and the password
 * on the next, while the fake server records registered devices. One test relaunches after signing
 * in and expects the stored sign-in to skip the login screen. The other has a wrong password
 * refused before the right one reaches the board and stores the user's downloaded screens.
 */
using System.IO;
using System.Linq;
using Synotec.Mobile;
using Synotec.Mobile.Models;
using Xunit;

namespace Synotec.Tests.Jobs
{
	/// <summary>Launch, sign in with a password, and open the app again.</summary>
	public class SignInTests
	{
		/// <summary>
		/// Key of this user in the fake server's user table.
		/// </summary>
		const string AliceDevices = "1001:1";

		[Fact]
		public void RelaunchResumesTheSavedSignIn()
		{
			using var run = new AppRun();
			Assert.Contains("activity LoginActivity", run.Screen);
			Assert.Contains("[LoginIdBox] field", run.Screen);

			run.Run("type LoginIdBox alice@example.com", "tap Next", "type PasswordBox password1", "tap Sign in");
			Assert.Contains("activity IconBoardActivity", run.Screen);
			// The relaunch below depends on this stored file being present.
			Assert.True(File.Exists(Path.Combine(run.Files, "EDATA")), "the password is kept in the key store");

			// Launch restarts the app over the same files. A single device afterwards shows the
			// relaunch did not register the device again.
			var screen = run.Launch();
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.Contains("[Title] label \"Acme Field Services\"", screen);
			Assert.DoesNotContain("LoginIdBox", screen);
			Assert.Equal("alice@example.com", AppConfig.User.LoginId);
			Assert.Single(run.ServerState.Users[AliceDevices].Devices);
		}

		[Fact]
		public void SignInWithPassword_RefusesAWrongOne_ThenReachesTheIconBoard()
		{
			using var run = new AppRun();
			var screen = run.Run("type LoginIdBox alice@example.com", "tap Next");
			Assert.Contains("[LoginIdLabel] label \"alice@example.com\"", screen);
			Assert.Contains("[PasswordBox] field", screen);

			screen = run.Run("type PasswordBox wrongpass1", "tap Sign in");
			Assert.Contains("activity LoginActivity", screen);
			Assert.Contains("toast \"Verification failed.\"", screen);
			// After the refusal, the user has either no server entry or no devices under it.
			Assert.False(run.ServerState.Users.TryGetValue(AliceDevices, out var refused) && refused.Devices.Count > 0);

			screen = run.Run("type PasswordBox password1", "tap Sign in");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.Contains("button \"Site inspection\"", screen);
			Assert.Contains("label \"3 tasks outstanding\"", screen);
			Assert.Single(run.ServerState.Users[AliceDevices].Devices);
			// The local user list then holds just this user, and the user's screen layouts sit
			// under a folder named by the user's Id.
			var user = Assert.Single(AppUser.GetUsersInOrderOfLastSync("alice@example.com"));
			Assert.Equal(1001, user.ProviderId);
			Assert.NotEmpty(Directory.GetFiles(Path.Combine(run.Files, user.Id.ToString(), "Screens"), "layout.jsv", SearchOption.AllDirectories));

			screen = run.Run("tap Site inspection");
			Assert.Contains("activity FormActivity", screen);
			Assert.Contains("[Title] label \"Site inspection\"", screen);
		}
	}
}
