/*
 * Launcher activity that registers the platform services, initialises app configuration and starts
 * navigation, passing an optional launch URL. A launcher relaunch into an existing task finishes
 * at once. Any startup exception is written to the crash log and the activity closes.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Synotec.Common.Utils;
using Synotec.Common;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Droid.Utils;
using File = Java.IO.File;
using Thread = System.Threading.Thread;

namespace Synotec.Droid.Activities
{
	/// <summary>
	/// NoHistory keeps this splash activity out of the back stack once navigation moves on.
	/// </summary>
	[Activity(MainLauncher = true, Theme = "@style/Theme.Splash", NoHistory = true, Icon="@drawable/icon", RoundIcon="@drawable/icon_circle" )]
	public class StartupActivity : Activity
	{
		object[] _launchParams;

		public StartupActivity()
		{
		}

		public StartupActivity(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// A plain launcher start while the app's task already exists finishes at once, so the
			// existing task comes forward. A start with a LaunchUrl extra still proceeds.
			if (!IsTaskRoot && Intent.HasCategory("android.intent.category.LAUNCHER") && Intent.Action != null && Intent.Action.Equals("android.intent.action.MAIN"))
			{
				if (Intent.Extras?.ContainsKey("LaunchUrl") != true)
				{
					Finish();
					return;
				}
			}
			
			try
            {
				// The crash log path is set first so later failures in this block can be written.
				CrashLog.SetLogPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
				var aes = new System.Security.Cryptography.AesCryptoServiceProvider();
				AppInit();
				
				// Holds either nothing or a single LaunchUrl string, which is handed to
				// navigation.
				_launchParams = new object[] { };
				if (Intent.Extras != null && Intent.Extras.ContainsKey("LaunchUrl"))
				{
					_launchParams = new object[] { Intent.Extras.Get("LaunchUrl").ToString() };
				}
				AppConfig.Navigation.Start(_launchParams);
			}
			catch (Exception ex)
			{
				CrashLog.Write(ex);
				// QuitApp calls the base OnDestroy and then Finish.
				QuitApp();
			}
		}

		void QuitApp()
		{
			base.OnDestroy();
			Finish();
		}

		public void AppInit()
		{
			// Platform services are registered before AppConfig.Initialise and
			// DroidUtils.Initialise run. Upload and download services are registered only after
			// both.
			AppConfig.IoC.Register<Mobile.Abstraction.FileSystemBase>(new Abstraction.FileSystem(this));
			AppConfig.IoC.Register<Mobile.Abstraction.DeviceBase>(new Abstraction.Device(this));
			AppConfig.IoC.Register<Mobile.Abstraction.GeoBase>(new Abstraction.Geo());
			AppConfig.IoC.Register<Mobile.Abstraction.LoggerBase>(new Abstraction.Logger());
			AppStrings.SetCurrent(new Mobile.UI.AppStringsWrapper());
			AppConfig.IoC.Register<Mobile.Abstraction.StylesBase>(new Abstraction.Styles());
			AppConfig.IoC.Register<Mobile.Abstraction.NavigationBase>(new Abstraction.Navigation
			{
				CurrentView = this
			});
			AppConfig.Initialise();
			DroidUtils.Initialise(this);
			AppConfig.IoC.Register<Mobile.Abstraction.UploadServiceBase>(new Abstraction.UploadService());
			AppConfig.IoC.Register<Mobile.Abstraction.DownloadServiceBase>(new Abstraction.DownloadService());
		}

		public override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			// Matches the 32-bit window format used by the shelled activities and passes this
			// activity to the registered Device for display metrics.
			Window.SetFormat(Android.Graphics.Format.Rgba8888);
			((Abstraction.Device) AppConfig.DeviceInfo).SetDisplayInfo(this);
		}
	}
}
