/*
 * Starts a background download of all pending files from the current Activity. Nothing runs when
 * there is no Activity or when the startup screen is showing. Below API 21 an IntentService is
 * started; otherwise a JobScheduler job is scheduled with a zero deadline so it runs as soon as
 * possible. Both paths call FileDownloader.Initialise and then DownloadAll away from the main
 * thread and log any errors.
 */
using Android.Content;
using Android.OS;
using Android.App;
using Android.App.Job;
using Android.Runtime;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Workers;
using System;
using System.Threading.Tasks;

namespace Synotec.Droid.Abstraction
{
    public class DownloadService : DownloadServiceBase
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

                if ((int)Build.VERSION.SdkInt < 21)
                {
                    currentView.StartService(new Intent(currentView, typeof(AndroidDownloadService)));
                    return;
                }

                var service = new ComponentName(currentView, Java.Lang.Class.FromType(typeof(AndroidDownloadJobService)));
                // Each job gets a random id. JobScheduler replaces a pending job that has the same
                // id.
                var jobBuilder = new JobInfo.Builder(new Random().Next(), service)
                    .SetOverrideDeadline(0);
                var job = jobBuilder.Build();
                var jobScheduler = (JobScheduler)currentView.GetSystemService(Context.JobSchedulerService);
                jobScheduler.Schedule(job);
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error(ex);
            }
        }
    }

    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class AndroidDownloadJobService : JobService
    {
        /// <summary>
        /// The work runs on Task.Run. Returning true keeps the job alive until JobFinished is
        /// called, which happens on both success and failure and never asks for a reschedule.
        /// </summary>
        public override bool OnStartJob(JobParameters jobParams)
        {
            Task.Run(() =>
            {
                try
                {
                    FileDownloader.Initialise();
                    FileDownloader.DownloadAll();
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

        /// <summary>
        /// Returning false means a job stopped by the system is not retried.
        /// </summary>
        public override bool OnStopJob(JobParameters jobParams)
        {
            return false;
        }
    }

    [Service(Exported = false)]
    [IntentFilter(new string[] { "EDATADownloadService" })]
    public class AndroidDownloadService : IntentService
    {
        // A failed Initialise is only logged; OnHandleIntent still attempts DownloadAll.
        public AndroidDownloadService() : base("EDATADownloadService")
        {
            try
            {
                FileDownloader.Initialise();
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error(ex);
            }
        }

        // IntentService runs this on its worker thread, one intent at a time.
        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                FileDownloader.DownloadAll();
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error(ex);
            }
        }
    }
}
