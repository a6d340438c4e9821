// Stands in for Android.App.Service (started by the device: one instance per class, OnCreate then
// OnStartCommand per start, OnDestroy when stopped) and Android.App.Job (JobScheduler keeps the jobs
// in Device.Jobs, the persisted ones also in the device directory; the device runs one on request, Device.RunJob).
using Android.Content;
using Android.OS;

namespace Android.App
{
    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3,
    }

    [Flags]
    public enum StopForegroundFlags
    {
        Remove = 1,
        Detach = 2,
    }

    public class ForegroundServiceStartNotAllowedException(string message) : Java.Lang.IllegalStateException(message);

    public abstract class Service : ContextWrapper
    {
        int foregroundId;

        protected Service() : base(null)
        {
        }

        protected Service(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }

        public void StopSelf() => global::Device.Device.StopService(this);

        /// <summary>Shows the service's notification while it runs in the foreground.</summary>
        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
        }

        /// <summary>
        /// The type is ignored in this stub; Android checks it against the types the service
        /// declares.
        /// </summary>
        public void StartForeground(int id, Notification notification, Android.Content.PM.ForegroundService foregroundServiceType) => StartForeground(id, notification);

        public void StopForeground(StopForegroundFlags flags)
        {
            if (foregroundId != 0 && flags.HasFlag(StopForegroundFlags.Remove))
                ((NotificationManager)GetSystemService(NotificationService)).Cancel(foregroundId);
            foregroundId = 0;
        }

        internal void Attach(Context baseContext) => AttachBaseContext(baseContext);
    }
}

namespace Android.App.Job
{
    public enum NetworkType
    {
        None = 0,
        Any = 1,
        Unmetered = 2,
    }

    public class JobInfo : Java.Lang.Object
    {
        JobInfo()
        {
        }

        public int Id { get; private set; }
        public Content.ComponentName Service { get; private set; }
        public long IntervalMillis { get; private set; }
        public bool IsPeriodic => IntervalMillis > 0;
        public bool IsPersisted { get; private set; }
        public NetworkType NetworkType { get; private set; }

        public class Builder(int jobId, Content.ComponentName jobService) : Java.Lang.Object
        {
            readonly JobInfo info = new() { Id = jobId, Service = jobService };

            /// <summary>
            /// Android raises a periodic interval below 15 minutes to 15 minutes; this stub keeps
            /// the interval as given.
            /// </summary>
            public Builder SetPeriodic(long intervalMillis) { info.IntervalMillis = intervalMillis; return this; }
            public Builder SetPersisted(bool isPersisted) { info.IsPersisted = isPersisted; return this; }
            public Builder SetRequiredNetworkType(NetworkType networkType) { info.NetworkType = networkType; return this; }
            public JobInfo Build() => info;
        }
    }

    public class JobParameters : Java.Lang.Object
    {
        internal JobParameters(int jobId) => JobId = jobId;

        public int JobId { get; }
    }

    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;

        internal JobScheduler()
        {
        }

        /// <summary>Keeps the job, replacing one with the same id.</summary>
        public int Schedule(JobInfo job)
        {
            lock (global::Device.Device.Jobs)
                global::Device.Device.Jobs[job.Id] = job;
            global::Device.Device.SaveJobs();
            return ResultSuccess;
        }

        public void Cancel(int jobId)
        {
            lock (global::Device.Device.Jobs)
                global::Device.Device.Jobs.Remove(jobId);
            global::Device.Device.SaveJobs();
        }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);
        public override IBinder OnBind(Content.Intent intent) => null;

        /// <summary>The job's work is done: the device releases the service, and drops a one-off job.</summary>
        public void JobFinished(JobParameters @params, bool reschedule) => global::Device.Device.JobFinished(this, @params, reschedule);
    }
}
