/*
 * Hosts the login presenter. When it is destroyed with no user signed in, it tells the location
 * service the app is exiting.
 */
using Synotec.Mobile;
using Synotec.Mobile.Presenters;
using Android.App;
using Android.Content.PM;

namespace Synotec.Droid.Activities
{
	[Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class LoginActivity : ShelledActivityBase<LoginPR>
	{
		protected override void OnDestroy()
		{
			if (AppConfig.User == null) AppConfig.Geo.OnAppExit();
			base.OnDestroy();
		}
	}
}
