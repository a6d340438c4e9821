/*
 * Drives the timer settings screen, mainly the geofencing switch. The switch stays on only after a
 * chain of checks: pro status, fine location, background location on API 29 and later, then the
 * device location settings. Missing permissions are requested through launchers registered in
 * OnCreatePreferences. Their callbacks resume the chain through HasLocationPermissions and
 * EnableGeofencing, which ends in RegisterGeofence. The notification mode list stores a choice
 * only when notifications are enabled and the pro version is owned.
 */
namespace WorkingHours;

using Android.Content;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Preference;
using Google.Android.Material.Snackbar;
using MeltaRo;

internal sealed class TimerSettingsFragment : BaseSettingsFragment
{
    /// <summary>
    /// Three launchers are used: fine location, then background location, then the workplace picker
    /// activity. All are registered at the end of OnCreatePreferences.
    /// </summary>
    private ActivityResultLauncher? requestFinePermissions;
    private ActivityResultLauncher? requestBackgroundPermissions;
    private ActivityResultLauncher? getLocationLauncher;
    private SwitchPreferenceCompat? useGeofencingPref;
    private Preference? setWorkplacePref;
    private ListPreference? notificationModePref;

    public override void OnCreatePreferences(Android.OS.Bundle? savedInstanceState, string? rootKey)
    {
        AddPreferencesFromResource(Resource.Xml.timer_preferences);

        FindPreference("pref_nfc")!.PreferenceClick += (_, _) => Activity!.StartActivity(new Intent(Activity, typeof(NfcActivity)));
        FindPreference("goToDetails")!.PreferenceChange += (_, e) =>
        {
            Settings.GoToDetails = (bool)e.NewValue!;
            Helper.SetupNotifications();
            Helper.UpdateWidgets();
        };

        notificationModePref = (FindPreference("notificationMode") as ListPreference)!;
        // Only the final branch stores the new mode. The other branches leave
        // Settings.NotificationMode as it was and reset the list's displayed choice to index 4.
        notificationModePref.PreferenceChange += (_, e) =>
        {
            // Choosing "Never" removes the ongoing timer notification at once.
            if ((string)e.NewValue! == "Never")
            {
                Helper.NotificationManager.Cancel(Helper.TIMER_NOTIFICATION_ID);
            }
            else if (!Helper.NotificationManager.AreNotificationsEnabled())
            {
                // Delay by a frame, otherwise the dialog causes an empty list
                View!.Post(() => notificationModePref.SetValueIndex(4));
                (Activity as SettingsActivity)?.RequestNotificationPermission();
            }
            else if (IapHelper.IsProVersion == false)
            {
                // Delay by a frame, otherwise the dialog causes an empty list
                View!.Post(() => notificationModePref.SetValueIndex(4));
                IapHelper.ShowProFeaturePrompt();
            }
            else
            {
                Settings.NotificationMode = (string)e.NewValue!;
                Helper.SetupNotifications();
            }
        };
        // On opening, the list shows index 4 when notifications are off and the stored mode is not
        // "Never". The stored value itself is left unchanged.
        if (Settings.NotificationMode != "Never" && !Helper.NotificationManager.AreNotificationsEnabled())
        {
            notificationModePref.SetValueIndex(4);
        }

        setWorkplacePref = FindPreference("pref_setWorkplace")!;
        setWorkplacePref.PreferenceClick += (_, _) => getLocationLauncher!.Launch(new Intent(Activity, typeof(GeofenceActivity)));

        useGeofencingPref = (FindPreference("useGeofencing") as SwitchPreferenceCompat)!;
        // This check runs without prompting. A setting saved while the permissions were present is
        // turned off if they are now missing.
        if (!HasLocationPermissions(false))
        {
            Settings.UseGeofencing = false;
            useGeofencingPref.Checked = false;
        }

        setWorkplacePref.Visible = Settings.UseGeofencing;
        useGeofencingPref.PreferenceChange += async (_, e) =>
        {
            if ((bool)e.NewValue!)
            {
                // Cancel the click event to not cause a WakeLockViolation. Weird, right?
                await Task.Delay(10);
                // The switch is unchecked at once, and only EnableGeofencing checks it again. A
                // failed pro or permission check therefore leaves it off.
                useGeofencingPref.Checked = false;

                if (IapHelper.IsProVersion == false)
                {
                    IapHelper.ShowProFeaturePrompt();
                }
                else if (HasLocationPermissions(true))
                {
                    await EnableGeofencing();
                }
            }
            else
            {
                setWorkplacePref.Visible = Settings.UseGeofencing = false;
                await GeofenceHelper.StopGeofencing();
            }
        };

        requestFinePermissions = RegisterForActivityResult(new ActivityResultContracts.RequestPermission()!, new RequestPermissionCallback(async granted =>
        {
            if (granted)
            {
                // Passing true for justGrantedFinePermissions makes a missing background
                // permission be requested directly, rather than sending the user to app settings.
                if (HasLocationPermissions(true, true))
                {
                    await EnableGeofencing();
                }
            }
            else
            {
                ShowPermissionSnackBar();
            }
        }));
        requestBackgroundPermissions = RegisterForActivityResult(new ActivityResultContracts.RequestPermission()!, new RequestPermissionCallback(async granted =>
        {
            if (granted)
            {
                await EnableGeofencing();
            }
            else
            {
                ShowPermissionSnackBar();
            }
        }));
        getLocationLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult()!, new ActivityResultCallback(async result =>
        {
            // Only an Ok result from the workplace activity registers the geofence. Any other
            // result changes nothing.
            if (result.ResultCode == (int)Result.Ok)
            {
                await RegisterGeofence();
            }
        }));
    }

    /// <summary>
    /// Returns true only when fine location is granted and, on API 29 and later, background
    /// location is granted too. With promptForPermissions false, it only reports the result. With
    /// it true, it also starts the next step but still returns false. Callers therefore continue
    /// from the launcher callbacks rather than from the return value.
    /// </summary>
    private bool HasLocationPermissions(bool promptForPermissions, bool justGrantedFinePermissions = false)
    {
        if (!Tools.HasPermission(Android.Manifest.Permission.AccessFineLocation))
        {
            if (promptForPermissions)
            {
                Tools.ShowDialog(Localized.L(Resource.String.ok), null, Localized.L(Resource.String.geofence_permissions_message), Localized.L(Resource.String.geofence_permissions_title),
                    positiveAction: () => requestFinePermissions!.Launch(Android.Manifest.Permission.AccessFineLocation), cancelAction: null, negativeAction: null);
            }
            return false;
        }
        if (OperatingSystem.IsAndroidVersionAtLeast(29) && !Tools.HasPermission(Android.Manifest.Permission.AccessBackgroundLocation))
        {
            if (promptForPermissions)
            {
                if (!justGrantedFinePermissions)
                {
                    // Without a fresh fine location grant, the background permission is left to
                    // the app settings page.
                    AppInfo.ShowSettingsUI();
                }
                else if (OperatingSystem.IsAndroidVersionAtLeast(29))
                {
                    requestBackgroundPermissions!.Launch(Android.Manifest.Permission.AccessBackgroundLocation);
                }
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// The switch is set on first, so it reads as on while the location settings check runs. On
    /// success, the method stores the setting, shows the workplace entry and registers the
    /// geofence. An ApiException unchecks the switch and starts the system resolution dialog when
    /// the exception is resolvable. Settings.UseGeofencing is left unchanged in that case.
    /// </summary>
    public async Task EnableGeofencing()
    {
        // Prompt to enable location services
        useGeofencingPref!.Checked = true;
        try
        {
            var locationRequest = new Android.Gms.Location.LocationRequest.Builder(Android.Gms.Location.LocationRequest.PriorityLowPower, 0)!
                .Build();
            var locationSettingsRequest = new Android.Gms.Location.LocationSettingsRequest.Builder()!.AddLocationRequest(locationRequest)!.Build();
            // Throws ApiException when location settings are unmet; a resolvable one opens the
            // system dialog, with LOCATION_SETTINGS as its request code.
            await Android.Gms.Location.LocationServices.GetSettingsClient(Activity!).CheckLocationSettingsAsync(locationSettingsRequest);

            setWorkplacePref!.Visible = Settings.UseGeofencing = true;
            await RegisterGeofence();
        }
        catch (Android.Gms.Common.Apis.ApiException exception)
        {
            (exception as Android.Gms.Common.Apis.ResolvableApiException)?.StartResolutionForResult(Activity, Helper.LOCATION_SETTINGS);
            useGeofencingPref!.Checked = false;
        }
    }

    private async Task RegisterGeofence()
    {
        await GeofenceHelper.RegisterGeofence(true);

        // Both views are synced to Settings.UseGeofencing as it stands after the registration
        // call, whatever that call left it as.
        setWorkplacePref!.Visible = useGeofencingPref!.Checked = Settings.UseGeofencing;
    }

    private void ShowPermissionSnackBar()
    {
        var snackbar = Snackbar.Make(Activity!.FindViewById(Android.Resource.Id.Content)!, Resource.String.ok, BaseTransientBottomBar.LengthLong)!;
        _ = snackbar.SetAction(Resource.String.settings, _ => AppInfo.ShowSettingsUI());
        // Allowing ten lines keeps a long message from being cut short at the default line limit.
        _ = snackbar.SetTextMaxLines(10);
        snackbar.Show();
    }
}
