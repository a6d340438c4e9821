/*
 * Runs as a foreground service showing the focus session notification while FocusSessionManager
 * reports an active session. Each start command posts the notification through StartForeground
 * first. Only then does it check whether the session is still active, and it stops itself if not.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace WorkingHours;

/// <summary>
/// Keeps focus session progress visible as a foreground service while the timer is running.
/// </summary>
[Service(Name = "zenvafen.workinghours.FocusSessionService")]
sealed class FocusSessionService : Service
{
   public override IBinder? OnBind(Intent? intent) => null;

   public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId)
   {
      FocusSessionManager manager = FocusSessionManager.Current;
      Helper.EnsurePomodoroProgressNotificationChannel();

      try
      {
         // Android 14 and later need a declared foreground service type; 0 is passed on older
         // versions.
         int serviceType = OperatingSystem.IsAndroidVersionAtLeast(34) ? (int)Android.Content.PM.ForegroundService.TypeSpecialUse : 0;
         AndroidX.Core.App.ServiceCompat.StartForeground(
               this,
               Helper.POMODORO_PROGRESS_NOTIFICATION_ID,
               Helper.BuildPomodoroNotification(manager),
               serviceType);
      }
      catch (ForegroundServiceStartNotAllowedException)
      {
         // If the system refuses the foreground start, the service stops and is not restarted.
         this.StopSelf();
         return StartCommandResult.NotSticky;
      }

      // StartForeground was called even for an inactive session, because a service started through
      // StartForegroundService must call it promptly.
      if (!manager.IsActive)
      {
         this.StopForeground(StopForegroundFlags.Remove);
         this.StopSelf();
      }

      // Sticky lets the system recreate the service while a session is running.
      return manager.IsActive ? StartCommandResult.Sticky : StartCommandResult.NotSticky;
   }

   public static void StartForegroundService()
   {
      Context context = Application.Context;
      try
      {
         AndroidX.Core.Content.ContextCompat.StartForegroundService(context, new Intent(context, typeof(FocusSessionService)));
      }
      catch (ForegroundServiceStartNotAllowedException) { }
   }
}
