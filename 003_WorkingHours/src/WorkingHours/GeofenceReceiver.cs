/*
 * Reacts to geofence transitions by starting the watch on entering the area and pausing it on
 * leaving. The work runs on a background task, while the watch change and the optional sync are
 * posted to the UI thread.
 */
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.OS;
using Android.Widget;
using MeltaRo;

namespace WorkingHours;

/// <summary>
/// Handles geofence transitions to start or stop the watch.
/// </summary>
[BroadcastReceiver(Exported = false)]
sealed class GeofenceReceiver : BroadcastReceiver
{
    /// <summary>
    /// Processes geofence transition events and toggles the watch accordingly.
    /// </summary>
    /// <param name="context">Broadcast context.</param>
    /// <param name="intent">Incoming Intent containing geofencing event data.</param>
    public override void OnReceive(Context? context, Intent? intent)
    {
        Task.Run(() =>
        {
            // Android 12 and later reach the default vibrator through VibratorManager; older
            // versions get the vibrator service directly.
            var vibrator = OperatingSystem.IsAndroidVersionAtLeast(31)
              ? ((VibratorManager?)Android.App.Application.Context.GetSystemService(Context.VibratorManagerService))?.DefaultVibrator
              : Android.App.Application.Context.GetSystemService(Context.VibratorService) as Android.OS.Vibrator;
            // The 200 ms buzz comes before the event is checked, so it fires for every broadcast,
            // errors included.
            vibrator?.Vibrate(Android.OS.VibrationEffect.CreateOneShot(200, Android.OS.VibrationEffect.DefaultAmplitude));

            GeofencingEvent? geofencingEvent = GeofencingEvent.FromIntent(intent!);
            if (geofencingEvent!.HasError)
            {
                // On error the code is logged and a short toast is shown, and the watch is left
                // unchanged.
                Tools.LogEvent("geofencing error code: " + geofencingEvent.ErrorCode.ToString());
                Tools.RunOnUiThread(() => Tools.ShowToast(Resource.String.geofencerror, ToastLength.Short));
                return;
            }

            // Acts only on transitions that change the watch state: entering while stopped starts
            // it, and leaving while running pauses it. Entering while running or leaving while
            // stopped does nothing.
            if ((geofencingEvent.GeofenceTransition == Geofence.GeofenceTransitionEnter && !DataManager.Current.IsWatchRunning)
              || (geofencingEvent.GeofenceTransition == Geofence.GeofenceTransitionExit && DataManager.Current.IsWatchRunning))
            {
                Tools.RunOnUiThread(async () =>
                {
                    DataManager.Current.StartStopFromBackground(
                        geofencingEvent.GeofenceTransition == Geofence.GeofenceTransitionExit ? WatchAction.Pause : WatchAction.Start,
                        null);

                    // Syncs only when GoToDetails is false, so the entry on the main page matches
                    // the new watch state.
                    if (Settings.GoToDetails is false)
                    {
                        // make sure the entry on main page is in sync
                        await SyncManager.Sync(false, true);
                    }
                });
            }
        });
    }
}
