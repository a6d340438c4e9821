using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Media;
using Android.OS;
using MeltaRo;

namespace WorkingHours;

/// <summary>
/// Background job that periodically checks for a day change and syncs data.
/// </summary>
[Service(Permission = "android.permission.BIND_JOB_SERVICE")]
sealed class PeriodicTask : JobService
{
   /// <summary>
   /// Handles job start by running the periodic tasks.
   /// </summary>
   /// <param name="param">Job parameters.</param>
   public override bool OnStartJob(JobParameters param)
   {
      // OnStartJob returns true because the work continues here; JobFinished must be called once
      // it ends.
      _ = Task.Run(async () =>
      {
         // The timestamp is set when the job starts, before the day check and sync.
         Settings.LastBackgroundTaskExecution = DateTimeOffset.UtcNow;
         Helper.CheckDayChange();
         await MainThread.InvokeOnMainThreadAsync(() =>
            SyncManager.Sync(false, true));

         // reschedule is false; the periodic job still runs again in its next period.
         JobFinished(param, reschedule: false);
      });

      return true;
   }

   /// <summary>
   /// Handles job stop notifications.
   /// </summary>
   /// <param name="param">Job parameters.</param>
   /// <returns>Always false.</returns>
   public override bool OnStopJob(JobParameters? param) => false;

   /// <summary>
   /// Schedules the periodic job with the JobScheduler.
   /// </summary>
   public static void ScheduleJob()
   {
      // A periodic job cannot be triggered in less than 15 minutes
      const int Period = 1000 * 60 * 15;
      // The fixed job ID 123 makes each call replace the scheduled job instead of adding another.
      var jobInfo = new JobInfo.Builder(123, new ComponentName(Application.Context, Java.Lang.Class.FromType(typeof(PeriodicTask))))
         .SetPeriodic(Period)
         .SetRequiredNetworkType(NetworkType.Any)
         .SetPersisted(true)
         .Build();

      var jobScheduler = (JobScheduler?)Application.Context.GetSystemService(Context.JobSchedulerService);
      jobScheduler?.Schedule(jobInfo);
   }
}
