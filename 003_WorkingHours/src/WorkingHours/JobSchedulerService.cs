/*
 * Runs as a periodic background job every 900000 ms (15 minutes), on any network, and is persisted
 * across reboots. Each run records its time, refreshes notifications once per calendar day,
 * re-registers the geofence when enabled and syncs. Errors are swallowed so that JobFinished is
 * still reached.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using System;

namespace WorkingHours
{
    [Service(Name = "zenvafen.workinghours.JobSchedulerService", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class JobSchedulerService : JobService
    {
        public override bool OnStartJob(JobParameters param)
        {
            DoJob(param);
            // Returning true tells the system that work continues after this method returns; DoJob
            // ends it with JobFinished.
            return true;
        }

        private async void DoJob(JobParameters param)
        {
            try
            {
                Settings.LastBackgroundTaskExecution = DateTimeOffset.Now;
                if (Settings.LastNotificationRefresh.Date != DateTimeOffset.Now.Date)
                {
                    Helper.SetupNotifications();
                }
                if (Settings.UseGeofencing)
                {
                    await GeofenceHelper.RegisterGeofence(false);
                }
                await SyncManager.Sync(false, null);
            }
            catch { }
            try
            {
                // False asks for no reschedule of this run; the periodic schedule still applies.
                JobFinished(param, false);
            }
            catch { }
        }

        public override bool OnStopJob(JobParameters param)
        {
            return false;
        }

        public static void ScheduleJob()
        {
            // Scheduling again with job id 123 replaces the existing job rather than adding a
            // second one.
            JobInfo jobInfo = new JobInfo.Builder(123, new ComponentName(Application.Context, Java.Lang.Class.FromType(typeof(JobSchedulerService))))
            .SetPeriodic(900000)
            .SetRequiredNetworkType(NetworkType.Any)
            .SetPersisted(true)
            .Build();

            JobScheduler jobScheduler = (JobScheduler)Android.App.Application.Context.GetSystemService(Context.JobSchedulerService);
            jobScheduler.Schedule(jobInfo);
        }
    }
}
