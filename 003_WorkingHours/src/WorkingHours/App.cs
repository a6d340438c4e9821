/*
 * Sets up the app when the process starts (billing callback, colors, platform helpers, settings,
 * cached projects and lists, crash reporting, theme), then watches every activity through
 * lifecycle callbacks. OnActivityCreated applies the saved accent theme. OnActivityStarted and
 * OnActivityStopped keep a count of started activities, so the first start and the last stop act
 * as app open and app close, and each of them can sync. Restart and PendingRestart let a database
 * reset reload the main screen either now or at the next activity start. Trial, Pro and
 * localization helpers are shared with other classes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using MeltaRo;
using Android.Runtime;
using Google.Android.Material.Color;
using System.IO;
using WorkingHours.Sync;

namespace WorkingHours;

[Application(Label = "WorkingHours", Icon = "@mipmap/ic_launcher", Theme = "@style/AppTheme", AllowBackup = false, SupportsRtl = true)]
[MetaData("com.google.android.geo.API_KEY", Value = "YOUR_GOOGLE_MAPS_API_KEY")]
[MetaData("com.google.android.gms.version", Value = "@integer/google_play_services_version")]
[MetaData("com.google.android.gms.ads.APPLICATION_ID", Value = "YOUR_ADMOB_APP_ID")]
[MetaData("com.google.android.gms.ads.DELAY_APP_MEASUREMENT_INIT", Value = "true")]
internal sealed class App : Application, Application.IActivityLifecycleCallbacks
{
    public static string DatabasePath = Path.Combine(Application.Context.FilesDir!.AbsolutePath, "data.db");

    public App(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
    {
    }

    /// <summary>
    /// Set by Restart when no activity is visible, and consumed by the next OnActivityStarted,
    /// which opens the main screen with forceReload.
    /// </summary>
    public static bool PendingRestart { get; set; }

    public override void OnCreate()
    {
        base.OnCreate();
        _ = Task.Run(() => { return DateTime.Today; });
        const string BASE64_PUBLIC_KEY = "YOUR_BASE64_PUBLIC_KEY";
        // The purchase callback reloads with forceLoad true, so an already cached IsProVersion
        // does not stop the update.
        GoogleBillingHelper.Init(BASE64_PUBLIC_KEY, "pro_version", async () => await IapHelper.ReloadLicense(true));

        DynamicColors.ApplyToActivitiesIfAvailable(this);
        RegisterActivityLifecycleCallbacks(this);
        Platform.Init(this);
        Tools.Init(new GumroadProduct("workinghours_android", "YOUR_GUMROAD_PRODUCT_ID"));

        Initialize();
        Tools.ConfigureCrashReporting();
        Helper.UpdateTheme();
    }

    /// <summary>
    /// Upper-cases the saved accent key and applies its theme if ColorPreference.Colors contains
    /// it. If dynamic colors are available, an unknown key is cleared and the dynamic palette
    /// stays. Otherwise the first entry is saved and applied. A null key leaves the theme
    /// unchanged.
    /// </summary>
    public void OnActivityCreated(Activity activity, Bundle? savedInstanceState)
    {
        var colorKey = Settings.AccentColor?.ToUpper();
        if (colorKey == null)
            return;
        if (ColorPreference.Colors.TryGetValue(colorKey, out int colorId))
        {
            activity.SetTheme(colorId);
            return;
        }

        if (DynamicColors.IsDynamicColorAvailable)
        {
            Settings.AccentColor = null;
            return;
        }

        var first = ColorPreference.Colors.First();
        Settings.AccentColor = first.Key;
        activity.SetTheme(first.Value);
    }

    public void OnActivityDestroyed(Activity activity)
    {
    }

    public void OnActivityPaused(Activity activity)
    {
    }

    public void OnActivityResumed(Activity activity)
    {
    }

    public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
    {
    }

    /// <summary>
    /// Started activities minus stopped ones. Reaching 1 marks the app coming to the foreground,
    /// and returning to 0 marks it leaving.
    /// </summary>
    private int numStarted;

    public async void OnActivityStarted(Activity activity)
    {
        if (PendingRestart)
        {
            PendingRestart = false;
            activity.StartActivity(MainActivity.GetIntent(activity, "forceReload"));
        }

        if (++numStarted == 1)
        {
            Tools.IsAppOpen = true;
            // Sync is skipped within 3 minutes of Tools.LastPickerTime. For example, coming back 2
            // minutes after a picker closed goes straight to CheckRunningTimer.
            if (DateTime.UtcNow - Tools.LastPickerTime > TimeSpan.FromMinutes(3))
            {
                await Task.Delay(100);
                await SyncManager.Sync(false, false);
            }

            Helper.CheckRunningTimer();
        }
    }

    public async void OnActivityStopped(Activity activity)
    {
        // The sync with its second argument true runs before AppClosedTime is stored.
        // AppClosedTime is stored even when the sync is skipped.
        if (--numStarted == 0)
        {
            Tools.IsAppOpen = false;
            if (DateTime.UtcNow - Tools.LastPickerTime > TimeSpan.FromMinutes(3))
                await SyncManager.Sync(false, true);
            Settings.AppClosedTime = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Resets the database state, then reloads through MainActivity at once if an activity is
    /// visible, or defers the reload via PendingRestart.
    /// </summary>
    public static void Restart()
    {
        DatabaseHelper.Reset();

        if (Tools.IsAppOpen && Tools.RunningActivity is Activity a)
            a.StartActivity(MainActivity.GetIntent(a, "forceReload"));
        else
            PendingRestart = true;
    }

    public static bool DarkTheme => Helper.IsDarkTheme;

    public static new string GetString(int resId) => Localized.L(resId);
    public static string GetString(string name) => Localized.L(name);

    /// <summary>
    /// Part of the synced file's name, so only the same major version shares it.
    /// </summary>
    public const int MajorVersion = 1;

    public static bool? IsProVersion => IapHelper.IsProVersion;
    private static DateTimeOffset TrialEndDate => MeltaRo.InstallationDateHelper.GetInstallDate().AddDays(7);
    public static bool InTrialPhase => TrialEndDate > DateTimeOffset.UtcNow;
    public static string GetTrialDaysRemainingText()
    {
        // Days left in the 7-day trial, rounded down. For example, 2.9 days remaining shows 2, and
        // anything under one day shows 0.
        int days = (int)Math.Floor((TrialEndDate - DateTimeOffset.UtcNow).TotalDays);
        return $"{Localized.L("Currently")}: {Localized.L("ProVersionTrial")} ({string.Format(Localized.L("DaysLeft"), days)})";
    }

    private static void Initialize()
    {
        Tools.ProVersionSettingsKey = "proVersion";
        Settings.Init();
        Settings.StartupCount++;
        DatabaseHelper.LoadProjects();
        ListManager.LoadList();
        // Reading Current is enough to create the focus session instance; the result is discarded.
        _ = FocusSessionManager.Current;
        OutlookCalendarHelper.Init();
        Tools.SetupTimeZoneChangedListener();
    }

    public static void LaunchFAQ()
    {
        Tools.LaunchUri("https://help-site.example/faq");
    }

    public static void LaunchGeneralFAQ()
    {
        Tools.LaunchUri("https://help-site.example/faq?topic=general");
    }

    public static void LaunchSyncFAQ()
    {
        Tools.LaunchUri("https://help-site.example/faq?topic=sync");
    }

    public static void LaunchTagsFAQ()
    {
        Tools.LaunchUri("https://help-site.example/faq?topic=tags");
    }

    /// <summary>
    /// Returns true only for a confirmed non-Pro user with no Pro feature enabled. Pro or unknown
    /// (null) status returns false and changes nothing. If any Pro feature is on, all of them are
    /// switched off, the prompt is shown, and false is returned.
    /// </summary>
    public static bool TryResetProFeatures()
    {
        if (IsProVersion != false)
            return false;

        if (Settings.SyncMode != SyncMode.Disabled || OutlookCalendarHelper.IsLoggedIn || Settings.PomodoroSyncWithTimer || Settings.UseGeofencing || Settings.NotificationMode != "Never")
        {
            Settings.NotificationMode = "Never";
            Settings.SyncMode = SyncMode.Disabled;
            Settings.CloudUser = null;
            Settings.PomodoroSyncWithTimer = false;
            FocusSessionManager.Current.Stop(true);
            OutlookCalendarHelper.Disconnect();
            Settings.UseGeofencing = false;
            GeofenceHelper.StopGeofencing();
            IapHelper.ShowProFeaturePrompt(true);
            return false;
        }
        return true;
    }
}
