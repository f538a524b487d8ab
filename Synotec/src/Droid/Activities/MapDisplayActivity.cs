/*
 * Binds the shared shell activity base to the map display presenter; rotation does not recreate
 * it.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Synotec.Mobile.Presenters;
using Synotec.Droid.UI;

namespace Synotec.Droid.Activities
{
    [Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MapDisplayActivity : ShelledActivityBase<MapDisplayPR>
    {
    }
}
