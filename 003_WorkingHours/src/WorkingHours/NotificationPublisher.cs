using Android.Content;
using Android.OS;

namespace WorkingHours;

/// <summary>
/// Receives direct actions from focus session notifications and forwards them to the focus session manager.
/// </summary>
[BroadcastReceiver]
sealed class NotificationPublisher : BroadcastReceiver
{
   public override void OnReceive(Context? context, Intent? intent)
   {
      // Continue and cancel go straight to the manager; any other action only takes a wake lock.
      if (intent?.Action == "continueSession")
      {
         FocusSessionManager.Current.ContinueTimer();
         return;
      }

      if (intent?.Action == "cancelSession")
      {
         FocusSessionManager.Current.Stop();
         return;
      }

      // Acquire a temporary wake lock to keep the CPU awake.
      PowerManager? powerManager = (PowerManager?)context?.GetSystemService(Context.PowerService);
      // A partial wake lock keeps the CPU running for five seconds so work set off by this
      // broadcast can run with the screen off.
      PowerManager.WakeLock? wakeLock = powerManager?.NewWakeLock(WakeLockFlags.Partial, "workinghours:focussession");
      wakeLock?.Acquire();

      // Release the wake lock after a delay
      Task.Delay(millisecondsDelay: 5000).ContinueWith(t => wakeLock?.Release());
   }
}
