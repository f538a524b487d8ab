/*
 * Binds the shared shell activity base to the task files presenter and declares only its theme and
 * configuration handling.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Synotec.Mobile.Presenters;
using Synotec.Droid.Managers;
using Synotec.Droid.Utils;
using Synotec.Droid.UI;

namespace Synotec.Droid.Activities
{
    [Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class TaskFilesActivity : ShelledActivityBase<TaskFilesPR>
    {
    }
}
