/*
 * Shows a VDialogBox on Android as a non-cancelable AlertDialog. The dialog's message sits above a
 * ListView of option rows inflated from list_buttons. AssignHost must supply the activity first,
 * because ShowNative builds the dialog on it. A row click unhooks the list and passes the row
 * position to OnOptionSelected. OnDetachNative unhooks the list, dismisses the dialog and clears
 * the list, dialog and host references.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Synotec.Common.Utils;
using Synotec.Droid.Activities;
using Synotec.Droid;
using Synotec.Droid.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synotec.Mobile.UI
{
    public partial class VDialogBox
    {
        private ShelledActivityBase _shell = null;
        private AlertDialog _alertDialog = null;

        private AlertDialog BuildDialog(Context context, string[] options)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(context);
            builder.SetIconAttribute(global::Android.Resource.Attribute.AlertDialogIcon);
            builder.SetTitle(Title);
            builder.SetCancelable(false);

            View view = LayoutInflater.From(context).Inflate(Resource.Layout.list_buttons, null);
            TextView message = view.FindViewById<TextView>(Resource.Id.TextViewListMessage);

            // With no message, the text view is shrunk to a small fixed height from
            // DroidUtils.Dps(5) instead of being given text.
            if (string.IsNullOrEmpty(this.Message))
            {
                message.SetHeight(DroidUtils.Dps(5));
            }
            else
            {
                message.Text = Message;
            }

            _listView = view.FindViewById<ListView>(Resource.Id.ListViewButtons);
            _listView.Adapter = new AlertsButtonAdapter(context, options);
            // A transparent selector and a zero divider height leave the look of each row to
            // AlertsButtonAdapter.
            _listView.Selector = new ColorDrawable(Color.Transparent);
            _listView.DividerHeight = 0;
            _listView.ItemClick += HandleListViewItemClick;
            builder.SetView(view);

            return builder.Create();
        }

        /// <summary>
        /// Kept so the item click handler can be unhooked once, on the first click or on detach,
        /// whichever comes first.
        /// </summary>
        private ListView _listView;

        private void HandleListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (_listView != null)
            {
                // Unhooking before reporting means a second tap on this list is not delivered;
                // only a dialog built again by BuildDialog gets a hooked list.
                _listView.ItemClick -= HandleListViewItemClick;
            }

            _listView = null;
            OnOptionSelected(e.Position);
        }

        public void AssignHost(ShelledActivityBase shell)
        {
            _shell = shell;

            OnAssignHost();
        }

        protected override bool ShowNative()
        {
            // Option1 always comes first, and an empty Option2 or Option3 is skipped, so a list
            // position is not a fixed option number. With Option2 empty and Option3 set, the list
            // is [Option1, Option3], and tapping Option3 reports position 1.
            var optionsList = new List<string> { Option1 };

            if (Option2.HasValue())
            {
                optionsList.Add(Option2);
            }

            if (Option3.HasValue())
            {
                optionsList.Add(Option3);
            }

            _alertDialog = BuildDialog(_shell, optionsList.ToArray());
            _alertDialog.Show();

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
            if (_listView != null)
            {
                _listView.ItemClick -= HandleListViewItemClick;
            }

            _listView = null;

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
