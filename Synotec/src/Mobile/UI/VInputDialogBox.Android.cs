/*
 * Shows a VInputDialogBox on Android as a non-cancelable AlertDialog with a message, an EditText
 * filled in from DefaultValue, and three buttons labelled Option1 to Option3. All three buttons
 * share HandleTextDialog, which turns the pressed button into a DialogOption and passes it to
 * OnOptionSelected with the current text. AssignHost stores the activity that inflates the layout,
 * while the builder uses DroidUtils.CurrentActivity. OnDetachNative dismisses the dialog and
 * clears the host.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid.Activities;
using Synotec.Droid;
using Synotec.Droid.Utils;

namespace Synotec.Mobile.UI
{
    public partial class VInputDialogBox
    {
        private ShelledActivityBase _shell = null;
        private AlertDialog _alertDialog = null;
        private EditText _alertText = null;

        private void HandleTextDialog(object sender, DialogClickEventArgs e)
        {
            DialogOption? option = null;
            // Android reports Positive, Negative and Neutral as -1, -2 and -3. A press on the
            // Option2 button therefore arrives as -2 and maps to DialogOption.Option2, and any
            // other value gives a null option.
            switch (e.Which)
            {
                case (int)DialogButtonType.Positive:
                    option = DialogOption.Option1;
                    break;
                case (int)DialogButtonType.Negative:
                    option = DialogOption.Option2;
                    break;
                case (int)DialogButtonType.Neutral:
                    option = DialogOption.Option3;
                    break;
                default:
                    option = null;
                    break;
            }

            // The text is read when the button is pressed, so the result holds what the user has
            // typed, or null if no input field is set.
            this.OnOptionSelected(
                new OptionSelectedResult
                {
                    Option = option,
                    Input = _alertText?.Text
                }
            );
        }

        public void AssignHost(ShelledActivityBase shell)
        {
            _shell = shell;

            OnAssignHost();
        }

        protected override bool ShowNative()
        {
            View view = LayoutInflater.From(_shell).Inflate(Resource.Layout.dialog_input, null);
            TextView message = view.FindViewById<TextView>(Resource.Id.TextViewListMessage);
            _alertText = view.FindViewById<EditText>(Resource.Id.TextInputResponse);

            if (Message.HasValue())
            {
                message.Text = Message;
            }
            else
            {
                // An empty message collapses to the same small fixed height that VDialogBox uses.
                message.SetHeight(DroidUtils.Dps(5));
            }

            if (HintText.HasValue())
            {
                _alertText.Hint = HintText;
            }

            _alertText.Text = DefaultValue;

            _alertDialog = new AlertDialog.Builder(DroidUtils.CurrentActivity)
                .SetTitle(Title)
                .SetView(view)
                .SetPositiveButton(this.Option1, this.HandleTextDialog)
                .SetNegativeButton(this.Option2, this.HandleTextDialog)
                .SetNeutralButton(this.Option3, this.HandleTextDialog)
                .SetCancelable(false)
                .Show();

            return true;
        }

        protected override void DismissNative()
        {
            if (_alertDialog == null)
            {
                return;
            }

            _alertDialog.Dismiss();
        }

        public override void OnDetachNative()
        {
            if (_alertDialog != null)
            {
                DismissNative();
            }

            _alertDialog = null;
            _shell = null;

            base.OnDetachNative();
        }
    }
}
