using Android.App;
using Android.Content.PM;
using Synotec.Mobile.Presenters;

namespace Synotec.Droid.Activities
{
    /// <summary>
    /// Tasks screen.
    /// </summary>
    [Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class TasksActivity : ShelledActivityBase<TasksPR>
    {
    }
}
