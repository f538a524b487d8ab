// Stand-in for Android (Mono.Android): the Android.App.Job surface the app calls, running headless.
using System;
using Android.Content;
using Android.OS;

namespace Android.App.Job
{
	public class JobInfo : Java.Lang.Object
	{
		internal int Id;
		internal Type Service;
		internal long Deadline;

		public sealed class Builder : Java.Lang.Object
		{
			readonly JobInfo _job = new JobInfo ();

			public Builder (int jobId, Android.Content.ComponentName jobService)
			{
				_job.Id = jobId;
				_job.Service = jobService.Type;
			}

			public Android.App.Job.JobInfo? Build () => _job;

			public Android.App.Job.JobInfo.Builder? SetOverrideDeadline (long maxExecutionDelayMillis)
			{
				_job.Deadline = maxExecutionDelayMillis;
				return this;
			}
		}
	}

	public class JobParameters : Java.Lang.Object
	{
		internal JobParameters (int jobId)
		{
			JobId = jobId;
		}

		public int JobId { get; }
	}

	/// <summary>Runs a scheduled job at its deadline: the job service is created and OnStartJob called on the UI thread.</summary>
	public class JobScheduler : Java.Lang.Object
	{
		internal JobScheduler () { }

		public virtual int Schedule (Android.App.Job.JobInfo job)
		{
			Looper.MainLooper.Post (() => {
				var s = (JobService) Activator.CreateInstance (job.Service);
				s.Attach (Application.Context);
				s.OnStartJob (new JobParameters (job.Id));
			}, job.Deadline);
			// Always reports success (1).
			return 1;
		}
	}

	public abstract class JobService : Android.App.Service
	{
		public JobService () { }
		/// <summary>
		/// Does nothing in this stub; on Android, JobFinished tells the system the job is done and
		/// may reschedule it.
		/// </summary>
		public void JobFinished (Android.App.Job.JobParameters? @params, bool wantsReschedule) { }
		public abstract bool OnStartJob (Android.App.Job.JobParameters? @params);
		public abstract bool OnStopJob (Android.App.Job.JobParameters? @params);
		public override IBinder OnBind (Intent intent) => null;
	}
}
