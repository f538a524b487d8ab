/*
 * A loading indicator that shows itself after every successful UI update and dismisses itself
 * through the native call queue.
 */
using Synotec.Common.Utils;
using Synotec.Droid.Activities;

namespace Synotec.Mobile.UI
{
    public partial class VLoadingIndicator : VDialog
    {
        public string Title { get; set; }

        public bool CanUserCancel { get; set; }

        public override bool UpdateUI(bool updateAllProps = false)
        {
            if (!base.UpdateUI(updateAllProps))
            {
                return false;
            }

            this.Show();
            return true;
        }

        public override void Dismiss()
        {
            // IsShowing is cleared at once, while the native dismissal is queued by name and
            // carried out when InvokeNative receives Dismiss.
            this.IsShowing = false;
            this.QueueNativeCall(nameof(Dismiss));
        }

        public override bool InvokeNative(object[] parameters, string methodName)
        {
            // The base gets the first chance at any queued method, and only Dismiss is handled
            // here.
            if (base.InvokeNative(parameters, methodName))
            {
                return true;
            }

            switch (methodName)
            {
                case nameof(Dismiss):
                    this.DismissNative();
                    return true;
                default:
                    return false;
            }
        }
    }
}
