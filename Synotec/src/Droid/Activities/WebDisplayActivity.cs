/*
 * Binds the shell activity base to the web display presenter.
 */
using Android.App;
using Android.Content.PM;
using Synotec.Droid.Abstraction;
using Synotec.Droid.Managers;
using Synotec.Droid.Utils;
using Synotec.Mobile.Presenters;

namespace Synotec.Droid.Activities
{
    /// <summary>
    /// Handles rotation in place, so Android does not restart the activity.
    /// </summary>
    [Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class WebDisplayActivity : ShelledActivityBase<WebDisplayPR>
    {
    }
}
