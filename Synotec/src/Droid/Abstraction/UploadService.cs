/*
 * Runs pending uploads inside a foreground service that shows an ongoing notification. OnRun
 * starts AndroidUploadService from the current Activity unless there is none or the startup screen
 * is showing. The service calls StartForeground immediately and stops at once if nothing is
 * pending. Otherwise it starts a one-second timer that refreshes the remaining-file count while a
 * background task runs FileUploader.Initialise and UploadAll, and StopAll then ends everything.
 * AndroidUploadJobService runs the same upload as a JobService.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.App;
using AndroidX.Core.App;
using Synotec.Common;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Workers;
using System;
using Android.App.Job;
using System.Timers;

namespace Synotec.Droid.Abstraction
{
    using Service = Android.App.Service;
    public class UploadService : UploadServiceBase
    {
        protected override void OnRun()
        {
            try
            {
                var currentView = AppConfig.Navigation.CurrentView as Activity;
                if (currentView == null || currentView is Synotec.Droid.Activities.StartupActivity)
                {
                    return;
                }

                currentView.StartForegroundServiceCompat<AndroidUploadService>();
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error(ex);
            }
        }
    }

    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class AndroidUploadJobService : JobService
    {
        public override bool OnStartJob(JobParameters jobParams)
        {
            Task.Run(() =>
            {
                try
                {
                    FileUploader.Initialise();
                    FileUploader.UploadAll();
                    this.JobFinished(jobParams, false);
                }
                catch (Exception ex)
                {
                    AppConfig.Logger.Error(ex);
                    this.JobFinished(jobParams, false);
                }
            });

            return true;
        }

        public override bool OnStopJob(JobParameters jobParams)
        {
            return false;
        }
    }

    [Service()]
    public class AndroidUploadService : Service
    {
        /// <summary>
        /// Used by both StartForeground and the timer's Notify, so each update replaces the same
        /// notification.
        /// </summary>
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 98435;
        private System.Timers.Timer _notificationTimer;
        private NotificationManagerCompat _notificationManager;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// StartForeground comes first because a service started with StartForegroundService must
        /// promote itself quickly, even if it then stops immediately.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                _notificationManager = NotificationManagerCompat.From(this);
                var notification = new NotificationCompat.Builder(this)
                    .SetContentTitle(AppStrings.Current.UploadingFiles)
                    .SetSmallIcon(Resource.Drawable.ic_notification)
                    .SetOngoing(true)
                    .SetChannelId("EDATA")
                    .SetProgress(0, 0, true)
                    .Build();

                StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);

                // With nothing pending, the service stops again straight after StartForeground.
                if ((FileUploader.GetPendingUploadFiles()?.Count ?? 0) == 0)
                {
                    this.StopAll();
                    return StartCommandResult.NotSticky;
                }

                // Fires every 1000 ms on a pool thread until StopAll or OnDestroy removes it.
                this._notificationTimer = new System.Timers.Timer { Interval = 1000, AutoReset = true };
                this._notificationTimer.Elapsed += NotificationTimer_Elapsed;
                this._notificationTimer.Enabled = true;

                // The upload runs off the main thread. The finally block makes sure StopAll runs
                // after success, after a destroyed container and after any other error.
                Task.Run(() =>
                {
                    try
                    {
                        FileUploader.Initialise();
                        FileUploader.UploadAll();
                    }
                    catch (TinyIoC.TinyIoCResolutionException)
                    {
                        // Container is destroyed
                    }
                    catch (Exception ex)
                    {
                        AppConfig.Logger.Error(ex);
                    }
                    finally
                    {
                        this.StopAll();
                    }
                });
            }
            catch (TinyIoC.TinyIoCResolutionException)
            {
                this.StopAll();
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error(ex);
                this.StopAll();
            }

            // Sticky is returned after the task has started and also after the caught errors, so
            // the system may recreate the service and call this method again.
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// The count picks the singular text only for exactly 1. For example, 3 gives "3 " followed
        /// by FilesRemaining, and a null list gives "0 " followed by FilesRemaining. Errors are
        /// ignored so the timer keeps running.
        /// </summary>
        private void NotificationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                var pendingFiles = FileUploader.GetPendingUploadFiles();
                var detailText = $"{pendingFiles?.Count ?? 0} " +
                                 $"{(pendingFiles?.Count == 1 ? AppStrings.Current.FileRemaining : AppStrings.Current.FilesRemaining)}";

                var notification = new NotificationCompat.Builder(this)
                    .SetContentTitle(AppStrings.Current.UploadingFiles)
                    .SetContentText(detailText)
                    .SetSmallIcon(Resource.Drawable.ic_notification)
                    .SetOngoing(true)
                    .SetChannelId("EDATA")
                    .SetProgress(0, 0, true)
                    .Build();

                // Null-conditional because StopAll may clear the manager while a tick is still
                // running.
                _notificationManager?.Notify(SERVICE_RUNNING_NOTIFICATION_ID, notification);
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// The timer is detached and disposed first so no tick posts a notification after
        /// CancelAll. The foreground notification is then removed and the service stops. This can
        /// run on the upload task's thread or on the main thread.
        /// </summary>
        private void StopAll()
        {
            if (this._notificationTimer != null)
            {
                this._notificationTimer.Elapsed -= NotificationTimer_Elapsed;
                this._notificationTimer.Stop();
                this._notificationTimer.Close();
                this._notificationTimer = null;
            }

            _notificationManager?.CancelAll();
            _notificationManager = null;

            StopForeground(true);
            StopSelf();
        }

        /// <summary>
        /// Repeats the timer and notification cleanup in case the service is destroyed before
        /// StopAll runs. Any exception, including one from base.OnDestroy, is swallowed.
        /// </summary>
        public override void OnDestroy()
        {
            try
            {
                if (this._notificationTimer != null)
                {
                    this._notificationTimer.Elapsed -= NotificationTimer_Elapsed;
                    this._notificationTimer.Stop();
                    this._notificationTimer.Close();
                    this._notificationTimer = null;
                }

                _notificationManager?.CancelAll();
                _notificationManager = null;

                base.OnDestroy();
            }
            catch (Exception)
            {
               // Do nothing
            }
        }
    }
}
