/*
 * Binds the shared shell activity base to the form entry print presenter and adds no behaviour.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Synotec.Mobile.Presenters;
using Synotec.Droid.UI;

namespace Synotec.Droid.Activities
{
    [Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class FormEntryPrintActivity : ShelledActivityBase<FormEntryPrintPR>
    {      
    }
}
