using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Browser.CustomTabs;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Workers;
using System;

namespace Synotec.Droid.Activities
{
    /// <summary>
    /// Entry point for app links and NFC tag intents. Handling a link always ends in Finish. The
    /// AppUrlForReturn path opens a URL and does not finish.
    /// </summary>
    public class AppLinksActivity : Activity
    {
        public AppLinksActivity()
        {
        }

        public AppLinksActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // An AppUrlForReturn extra takes priority over the intent's data.
            if (Intent.Extras?.ContainsKey("AppUrlForReturn") == true)
            {
                this.LaunchAppForReturn(Intent.Extras.Get("AppUrlForReturn").ToString());
                return;
            }

            this.HandleIntent(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            //See https://developer.android.com/guide/components/activities/intro-activities#transition
            //Because we are allowing relaunch for StartupActivity (SingleTop), we need to check if this is actually the intent
            //that created the task and we need to not call his again. In that case it wasn't recreated.
            if ((intent.Flags & ActivityFlags.LaunchedFromHistory) == ActivityFlags.LaunchedFromHistory)
                return;

            this.HandleIntent(intent);
        }

        private void LaunchAppForReturn(string url)
        {
            // HTTP URLs open in a Custom Tab coloured with the provider's title colour or the
            // default background. Other URLs go to navigation's OpenWeb.
            if (url.IsHttpUrl())
            {
                var customTabsActivityManager = new CustomTabsActivityManager(this);
                var color = AppConfig.Provider?.Config?.TitleColor1 ?? AppConfig.Styles.Color_DefaultBg1;

                var customTabsIntent = new CustomTabsIntent.Builder(customTabsActivityManager.Session)
                    .SetToolbarColor((int)DroidUtils.ToColor(color))
                    .SetShowTitle(true)
                    .EnableUrlBarHiding()
                    .Build();

                // NoHistory keeps the tab out of the back stack once the user leaves it.
                customTabsIntent.Intent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewTask);
                customTabsIntent.LaunchUrl(this, Android.Net.Uri.Parse(url));
            }
            else
                AppConfig.Navigation.OpenWeb(url);
        }

        /// <summary>
        /// The link comes from the intent data, or else from an NFC tag. When navigation exists and
        /// the link has a value, it is handled in place, after a sync when SyncOnAppLink is set.
        /// Otherwise StartupActivity is started with LaunchUrl, even if the URL is empty. Finish
        /// always runs, even on an exception.
        /// </summary>
        private void HandleIntent(Intent intent)
        {
            string url = null;
            try
            {
                // We have to give the chance for the app to finish launching before responding to the app link. Passing this data into the
                // navigation helper seems to be a bit inconsistent as far as timing, so loading the initial page is most reliable.
                url = intent.Data?.ToString() ?? NFCManager.ReadIntent(intent);

                if (AppConfig.Navigation != null && url.HasValue())
                {
                    if (AppConfig.Provider?.Config?.SyncOnAppLink == true)
                    {
                        AppConfig.Navigation.CurrentPresenter?.SetBusy(true, AppStrings.Current.CheckingForUpdates);

                        TransferWorker.CheckForUpdates(() =>
                        {
                            //'A CheckForUpdates completion handler is given on background thread. This requires the use of RunOnUiThread for UI operations'
                            this.RunOnUiThread(() =>
                            {
                                AppConfig.Navigation.CurrentPresenter?.SetBusy(false);
                                AppConfig.Navigation.HandleIncomingAppLink(url);
                            });
                        }, true);
                    }
                    else
                        AppConfig.Navigation.HandleIncomingAppLink(url);

                    return;
                }
                var startupIntent = new Intent(ApplicationContext, typeof(StartupActivity));
                var extras = new Bundle();
                extras.PutString("LaunchUrl", url);
                startupIntent.PutExtras(extras);
                StartActivity(startupIntent);
            }
            finally
            {
                Finish();
            }
        }
    }
}
