/*
 * Registers or removes one circular geofence around the location saved in settings, with enter and
 * exit transitions delivered to GeofenceReceiver through a broadcast PendingIntent.
 * RegisterGeofence checks the setting and location permissions first, switches geofencing off when
 * a permission is missing or an interactive registration fails, and reports success only when
 * verbose. StopGeofencing removes the fence through the ID both methods share.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Widget;
using Google.Android.Material.Dialog;
using Google.Android.Material.Snackbar;
using MeltaRo;
using static MeltaRo.Localized;

namespace WorkingHours;

internal static class GeofenceHelper
{
    /// <summary>
    /// Both methods use this one ID, so StopGeofencing removes exactly the fence that
    /// RegisterGeofence adds.
    /// </summary>
    private const string GeofenceID = "myGeoFenceId";
    public static Task StopGeofencing() => LocationServices.GetGeofencingClient(Platform.CurrentActivity).RemoveGeofencesAsync([GeofenceID]);

    public static async Task RegisterGeofence(bool verbose)
    {
        if (!Settings.UseGeofencing) return;
        // From API 29 background location is a separate permission, so fine location alone is not
        // enough there.
        if (!Tools.HasPermission(Android.Manifest.Permission.AccessFineLocation) ||
            (OperatingSystem.IsAndroidVersionAtLeast(29) && !Tools.HasPermission(Android.Manifest.Permission.AccessBackgroundLocation)))
        {
            Settings.UseGeofencing = false; // just in case something goes wrong I won't annoy every time the app starts
            return;
        }

        var request = new GeofencingRequest.Builder()
            .SetInitialTrigger(verbose ? GeofencingRequest.InitialTriggerEnter : 0)
            .AddGeofences([new GeofenceBuilder()
                .SetRequestId(GeofenceID)
                .SetCircularRegion(Settings.GeofenceLat, Settings.GeofenceLon, (int)Settings.GeofenceRadiusMeter)
                .SetExpirationDuration(Geofence.GeofenceNeverExpire)
                .SetNotificationResponsiveness(2 * 60 * 1000)
                .SetTransitionTypes(Geofence.GeofenceTransitionEnter | Geofence.GeofenceTransitionExit)
                .Build()])
            .Build();
        var context = Platform.CurrentActivity ?? Application.Context;
        var intent = new Intent(context, typeof(GeofenceReceiver));
        // From API 31 a PendingIntent must state its mutability; Mutable lets the location service
        // add the event data to the broadcast.
        var pendingIntentFlags = OperatingSystem.IsAndroidVersionAtLeast(31) ? PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent : PendingIntentFlags.UpdateCurrent;
        var pendingIntent = PendingIntent.GetBroadcast(context, 0, intent, pendingIntentFlags);
        try
        {
            await LocationServices.GetGeofencingClient(context).AddGeofencesAsync(request, pendingIntent);
            if (verbose)
            {
                if (Tools.RunningActivity.FindViewById(global::Android.Resource.Id.Content) is { } v)
                    Snackbar.Make(v, L(Resource.String.geo_activated) + " - " + L(Resource.String.geo_notificationresponsiveness_notice), BaseTransientBottomBar.LengthLong)
                        .SetAction("FAQ", _ => App.LaunchGeneralFAQ())
                        .SetTextMaxLines(10)
                        .Show();
                else Tools.ShowToast(Resource.String.geo_activated, ToastLength.Short);
            }
        }
        catch when (!verbose)
        {
            Tools.ShowToast(Resource.String.geo_activation_failed, ToastLength.Long);
        }
        catch (Exception ex)
        {
            Settings.UseGeofencing = false;
            var locIntent = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");
            // If no settings screen resolves or no activity is running, the only effect is the
            // disabled setting.
            if (ex is ApiException { StatusCode: 1000 } && locIntent.ResolveActivity(context.PackageManager) is not null && Tools.RunningActivity is { } act)
            {
                // Error code 1000 means "Need to turn on Location Services"
                new MaterialAlertDialogBuilder(act)
                    .SetTitle(Resource.String.geo_activation_failed)
                    .SetMessage(Resource.String.geo_location_enable_help)
                    .SetPositiveButton(Resource.String.open_settings, (_, _) => act.StartActivity(locIntent))
                    .Show();
            }
        }
    }
}
