/*
 * Service that runs in the foreground with the app's notification and hands bound clients a
 * LocalBinder pointing back to itself. A start intent carrying the "stop" extra ends it.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace WorkingHours
{
    [Service(Name = "zenvafen.workinghours.MyService")]
    public class MyService : Service
    {
        public const string MyServiceStop = "stop";

        LocalBinder binder = new LocalBinder();

        // raises when the service is being created.
        public override void OnCreate()
        {
            binder.RService = this;
        }

        // raises when the service is being bound.
        public override IBinder OnBind(Intent intent)
        {
            return binder;
        }

        // raises when the service is start / re - start.
        [return: global::Android.Runtime.GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [global::Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId)
        {
            Helper.EnsureNotificationChannel((NotificationManager)Application.Context.GetSystemService(Context.NotificationService));
            // Every start command first promotes the service with notification id 1, even one that
            // asks to stop. The channel is ensured before the notification is built.
            StartForeground(1, Helper.BuildNotification());

            // A null intent, which a sticky service gets when the system restarts it, or a true
            // "stop" extra removes the notification and stops the service.
            if (intent == null || intent.GetBooleanExtra(MyServiceStop, false))
            {
                StopForeground(true);
                StopSelf();
            }

            // Sticky asks the system to recreate the service after it is killed.
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// RService is set in OnCreate, before any client binds, and Service only returns it.
        /// </summary>
        public class LocalBinder : Binder
        {
            public MyService RService;

            public MyService Service
            {
                get { return RService; }
            }
        }
    }
}
