/*
 * Binds the shell activity base to the listing presenter and reports scrolling back to it.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Android.Views;

using Synotec.Mobile;
using Synotec.Mobile.Presenters;
using Synotec.Mobile.Presenters.ListingWidgets;
using Synotec.Droid.Utils;
using Synotec.Droid.UI;

namespace Synotec.Droid.Activities
{
    [Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ListingActivity : ShelledActivityBase<ListingPR>, ViewTreeObserver.IOnScrollChangedListener
    {
        /// <summary>
        /// Every scroll change marks the presenter as user-interacting; nothing here clears the
        /// flag.
        /// </summary>
        public void OnScrollChanged() { Presenter.IsUserInteracting = true; }
    }
}
