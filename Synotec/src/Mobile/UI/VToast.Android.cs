/*
 * Shows a VToast on Android as a Toast with a custom view: a padded LinearLayout with a rounded,
 * flat background and centered message text. AssignHost marks the toast as attached itself instead
 * of calling OnAssignHost. DismissNative cancels the last toast shown, if there is one.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid.Activities;
using Synotec.Droid.Utils;

namespace Synotec.Mobile.UI
{
    public partial class VToast
    {
        private ShelledActivityBase _shell = null;
        private Toast _toast = null;

        public void AssignHost(ShelledActivityBase shell)
        {
            _shell = shell;
            IsAttached = true;
        }

        protected override bool ShowNative()
        {
            // Only the top-left corner radius is used. Both gradient stops are BgColor, so the
            // result is a flat fill with rounded corners.
            int radius = this.CornerRadius.TopLeft;
            int[] colors = new int[]
            {
                (int)this.BgColor.ToColor(),
                (int)this.BgColor.ToColor(),
            };

            using (var layout = new LinearLayout(_shell))
            using (DrawableGradient drawable = new DrawableGradient(colors, radius))
            using (var text = new TextView(_shell))
            {
                // Whitespace around the message is trimmed, and the toast is always shown with
                // ToastLength.Long.
                text.Text = this.Message.Trim();
                text.SetTextColor(FontColor.ToColor());
                text.Gravity = GravityFlags.Center;
                layout.Background = drawable;

                layout.AddView(text);
                layout.SetPadding(DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10));

                _toast = new Toast(_shell)
                {
                    Duration = ToastLength.Long,
                    View = layout,
                };
            }

            _toast.Show();

            return true;
        }

        protected override void DismissNative()
        {
            _toast?.Cancel();
        }

        public override void OnDetachNative()
        {
            _toast = null;
            _shell = null;
            base.OnDetachNative();
        }
    }
}
