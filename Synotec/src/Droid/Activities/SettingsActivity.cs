using Android.App;
using Android.Content.PM;
using Synotec.Mobile.Presenters;

namespace Synotec.Droid.Activities
{
    /// <summary>
    /// Settings screen.
    /// </summary>
    [Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SettingsActivity : ShelledActivityBase<SettingsPR>
    {
    }
}
