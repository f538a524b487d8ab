/*
 * Shows a VLoadingIndicator on Android as a ProgressDialog on the host activity and reuses that
 * one dialog across shows. ShowNative and DismissNative take the same lock, so creating or
 * updating the dialog does not interleave with dismissing it. OnDetachNative dismisses a visible
 * dialog and drops the dialog and host references.
 */
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid.Activities;
using Synotec.Droid.Utils;
using System;

namespace Synotec.Mobile.UI
{
    public partial class VLoadingIndicator
    {
        private ShelledActivityBase _shell = null;
        private ProgressDialog _progressDialog = null;
        private object _semaphore = new object();

        private void HandleLoadingCancel(object sender, EventArgs e)
        {
            DismissNative();
        }

        public void AssignHost(ShelledActivityBase shell)
        {
            this._shell = shell;

            OnAssignHost();
        }

        protected override bool ShowNative()
        {
            lock (_semaphore)
            {
                // An existing dialog just takes the new message and is shown again if hidden, so
                // repeated shows never stack dialogs.
                if (_progressDialog != null)
                {
                    _progressDialog.SetMessage(this.Message);

                    if (!_progressDialog.IsShowing)
                    {
                        _progressDialog.Show();
                    }

                    return true;
                }

                // Without an assigned host, no dialog is created and false is returned.
                if (_shell == null)
                {
                    return false;
                }

                if (this.CanUserCancel)
                {
                    // This overload makes the spinner indeterminate and cancelable, and
                    // HandleLoadingCancel dismisses it on cancel. The title is empty in both
                    // branches.
                    _progressDialog = ProgressDialog.Show(_shell, string.Empty, Message, true, true, this.HandleLoadingCancel);
                }
                else
                {
                    _progressDialog = ProgressDialog.Show(_shell, string.Empty, Message);
                }
            }

            return true;
        }

        protected override void DismissNative()
        {
            lock (_semaphore)
            {
                if (_progressDialog != null && _progressDialog.IsShowing)
                {
                    _progressDialog.Dismiss();
                }
            }
        }

        public override void OnDetachNative()
        {
            if (_progressDialog != null && _progressDialog.IsShowing)
            {
                DismissNative();
            }

            _progressDialog = null;
            _shell = null;

            base.OnDetachNative();
        }
    }
}
