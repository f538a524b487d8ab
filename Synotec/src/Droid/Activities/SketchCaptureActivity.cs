using Android.App;
using Android.Content.PM;
using Android.OS;

using Synotec.Mobile.Presenters;

namespace Synotec.Droid.Activities
{
	[Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class SketchCaptureActivity : ShelledActivityBase<SketchPR>
	{
        /// <summary>
        /// Runs base setup first, then unsubscribes CheckIfVisibleScreenSizeChanged from the root's
        /// global layout event, so this screen does not run it on layout passes.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // This event listener is not removed in OnDestroy() of ShelledActivityBase
            // when inheriting from that base calss so we need it removed here.
            WindowRoot.ViewTreeObserver.GlobalLayout -= CheckIfVisibleScreenSizeChanged;
        }
    }
}
