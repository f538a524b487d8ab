using System;
using System.IO;
using Android.Headless;
using Synotec.Common.Utils;
using Synotec.Droid.Activities;
using Synotec.Mobile;
using Synotec.Mobile.Models;
using Xunit;

namespace Synotec.Tests.Core
{
	/// <summary>The app started as StartupActivity.AppInit starts it, in a temp data folder.</summary>
	public sealed class StartedApp
	{
		public readonly string Home;
		public StartupActivity Activity;

		public StartedApp()
		{
			HeadlessAndroid.DataFolder = Directory.CreateTempSubdirectory("coretests-").FullName;
			HeadlessAndroid.VersionName = "23.09.4";
			// .NET reads SpecialFolder.Personal as HOME/Documents, Xamarin as HOME
			Home = Directory.CreateDirectory(Path.Combine(HeadlessAndroid.DataFolder, "files", "Documents")).Parent.FullName;
			Environment.SetEnvironmentVariable("SYNOTEC_API_URL", "http://127.0.0.1:5080");
		}

		public void Start()
		{
			Environment.SetEnvironmentVariable("HOME", Home);
			Activity = HeadlessAndroid.Run(() => new StartupActivity());
			HeadlessAndroid.Run(Activity.AppInit);
		}
	}

	// AppConfig is process-wide: these run alone
	[CollectionDefinition("StartedApp", DisableParallelization = true)]
	public class StartedAppCollection : ICollectionFixture<StartedApp> { }

	[Collection("StartedApp")]
	public class AppConfigTests
	{
		readonly StartedApp _app;

		public AppConfigTests(StartedApp app)
		{
			_app = app;
			app.Start();
		}

		[Fact]
		public void SettingsAreSavedAndReadBackOnTheNextStart()
		{
			Assert.Equal("http://127.0.0.1:5080/api/mobile/v2/", AppConfig.Settings.ApiServiceUrl);
			Assert.Null(AppConfig.Language);
			// download failover moves a transfer off ApiServiceUrl only when the provider's site root maps back to it
			Assert.Equal(AppConfig.Settings.ApiServiceUrl, AppConfig.AddAPIToUrl(AppConfig.StripAPIFromUrl(AppConfig.Settings.ApiServiceUrl) + "/"));
			var lastUsed = new DateTime(2026, 5, 4, 3, 2, 1);
			AppConfig.Settings.CurrentTranslation = "fr";
			AppConfig.Settings.LastInteractedTime = lastUsed;
			AppConfig.Settings.ApiServiceUrl = "http://10.0.2.2:5080/api/mobile/v2/";
			AppConfig.Settings.MapSettings = new MappingSettings { TileUrl = "https://tiles/{z}/{x}/{y}.png" };
			AppConfig.Settings.Save();

			_app.Start();
			Assert.Equal("fr", AppConfig.Language);
			Assert.Equal(lastUsed, AppConfig.Settings.LastInteractedTime);
			Assert.Equal("http://10.0.2.2:5080/api/mobile/v2/", AppConfig.Settings.ApiServiceUrl);
			Assert.Equal("https://tiles/{z}/{x}/{y}.png", AppConfig.Settings.MapSettings.TileUrl);
			Assert.True(File.Exists(Path.Combine(AppConfig.FileSystem.AppRoot, "settings.jsv")));
		}

		[Fact]
		public void AccessKeyJoinsDeviceProviderUserVersionAndAppCode()
		{
			Assert.Equal("3f2504e04f8911d39a0c0305e82c3301_1001_7_23.09_EDATA",
				ServiceAccess.MakeAccessKey("3F2504E0-4F89-11D3-9A0C-0305E82C3301", "1001", "7", "23.09", "EDATA"));

			var device = AppConfig.DeviceInfo.GetDeviceId();
			Assert.NotEqual(Guid.Empty, device);
			Assert.Equal($"{device:N}_5_0_23.09_EDATA", ServiceAccess.MakeAccessKey(5));
			Assert.Equal($"{device:N}_0_0_23.09_EDATA", ServiceAccess.MakeAccessKey());

			var phone = Guid.NewGuid();
			AppConfig.SetUser(new AppUser { Id = 42, DeviceIdPlain = phone });
			try
			{
				Assert.Equal($"{phone:N}_1001_42_23.09_EDATA", ServiceAccess.MakeAccessKey(1001));
				Assert.Matches("^[A-Za-z0-9._~-]+$", ServiceAccess.MakeAccessKey(1001));
			}
			finally
			{
				AppConfig.SetUser(null);
			}
		}
	}
}
