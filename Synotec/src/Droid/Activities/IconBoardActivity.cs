/*
 * Binds the shell activity base to the icon board presenter.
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
    /// <summary>
    /// Rotation is handled in place instead of by recreating the activity.
    /// </summary>
    [Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class IconBoardActivity : ShelledActivityBase<IconBoardPR>
    {
    }

}
