/*
 * Binds the shared shell activity base to the map capture presenter and adds no behaviour.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

using Synotec.Mobile.Presenters;

using Synotec.Droid.Utils;

namespace Synotec.Droid.Activities
{
	
	[Activity(Theme = "@style/Theme.Synotec",  ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MapCaptureActivity: ShelledActivityBase<MapCapturePR>
	{
	}
}
