using Android.App;
using Android.Content;

namespace WorkingHours;

/// <summary>
/// Restores notifications and geofences after a reboot.
/// </summary>
[BroadcastReceiver(Exported = false)]
[IntentFilter(["android.intent.action.BOOT_COMPLETED", "android.intent.action.QUICKBOOT_POWERON"])]
sealed class BootReceiver : BroadcastReceiver
{
   // Handles boot events and re-registers notifications and geofences.
   public override async void OnReceive(Context? context, Intent? intent)
   {
      Helper.SetupNotifications();
      // OnReceive returns at this await, so geofence registration can finish after the broadcast
      // has been handled.
      await GeofenceHelper.RegisterGeofence(false);
   }
}
