/*
 * Binds the shared shell activity base to the detail presenter and adds no behaviour of its own.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Synotec.Mobile.Presenters;
using Synotec.Droid.Utils;
using Synotec.Droid.UI;

namespace Synotec.Droid.Activities
{
    [Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DetailActivity : ShelledActivityBase<DetailPR>
    {
    }
}
