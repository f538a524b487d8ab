/*
 * Binds the shell activity base to the task details presenter.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Synotec.Droid.Managers;
using Synotec.Droid.Utils;
using Synotec.Droid.UI;
using Synotec.Mobile.Presenters;

namespace Synotec.Droid.Activities
{
    /// <summary>
    /// Rotation and resizing are handled in place instead of by recreating the activity.
    /// </summary>
    [Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class TaskDetailsActivity : ShelledActivityBase<TaskDetailsPR>
    {
    }
}
