/*
 * A toast that shows itself again after each successful UI update.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid.Activities;
using Synotec.Droid.Utils;

namespace Synotec.Mobile.UI
{
    public partial class VToast : VDialog
    {
        public string FontColor { get; set; }
        public int Duration { get; set; }
        public override bool UpdateUI(bool updateAllProps = false)
        {
            if (!base.UpdateUI(updateAllProps))
            {
                return false;
            }

            // On the UI thread, the current toast is cancelled before the new one is shown, so
            // repeated updates replace one another instead of stacking. With no root layout or
            // context, nothing is queued, yet true is still returned.
            this.RootLayout?.Context?.QueueOnUiThread(() =>
            {
                this.DismissNative();
                this.ShowNative();
            });
            return true;
        }
    }
}
