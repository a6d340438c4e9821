using System.Globalization;
using System.Runtime.CompilerServices;

namespace WorkingHours;

/// <summary>
/// The app's settings, kept by SettingsHelper: a value that a preference screen writes lives under
/// that preference's key, every other one under the property's name.
/// </summary>
internal static class Settings
{
    /// <summary>
    /// CallerMemberName makes the property's name the key, so renaming such a property loses its
    /// stored value.
    /// </summary>
    static T Get<T>(T defaultValue, [CallerMemberName] string key = "") => SettingsHelper.GetSetting(key, defaultValue);
    static void Set<T>(T value, [CallerMemberName] string key = "") => SettingsHelper.SetSetting(key, value);

    /// <summary>
    /// Reads the settings afresh; on the first start it records the install date.
    /// </summary>
    public static void Init()
    {
        // This has to come before the line below, so the install date check does not read a stale
        // cached value.
        SettingsHelper.RemoveFromCache(null);
        // LastBackgroundTaskExecution and LastBackupPromptShown fall back to this date, so Init
        // must run before they are read.
        InstallationDateHelper.SetInstallDate(DateTimeOffset.UtcNow, false);
    }

    /// <summary>
    /// Explicit keys are the ones the preference screens write; the property can be renamed, the
    /// key cannot.
    /// </summary>
    public static string? AccentColor { get => Get<string?>(null, "accentColor"); set => Set(value, "accentColor"); }
    public static ChartType AnalyticsChartType { get => Get(ChartType.Bars); set => Set(value); }
    public static DataSource AnalyticsDataSource { get => Get(DataSource.Tasks); set => Set(value); }
    public static DataType AnalyticsDataType { get => Get(DataType.Duration); set => Set(value); }
    public static GraphTimeSpan AnalyticsTimespan { get => Get(GraphTimeSpan.ThisWeek); set => Set(value); }
    /// <summary>
    /// UTC.
    /// </summary>
    public static DateTime AppClosedTime { get => Get(DateTime.MinValue); set => Set(value); }
    public static bool Break { get => Get(false, "break"); set => Set(value, "break"); }
    public static TimeSpan BreakStart { get => Get(new TimeSpan(12, 0, 0)); set => Set(value); }
    public static TimeSpan BreakEnd { get => Get(new TimeSpan(12, 30, 0)); set => Set(value); }
    public static string? CloudUser { get => Get<string?>(null); set => Set(value); }
    public static bool CrossPlatformPromptShown { get => Get(false); set => Set(value); }
    public static bool CrossPromoLinkClicked { get => Get(false); set => Set(value); }
    /// <summary>
    /// The default is read anew each time, so until a date is stored, the custom range follows the
    /// local date.
    /// </summary>
    public static DateTime CustomTimeSpanStart { get => Get(DateTime.Today); set => Set(value); }
    public static DateTime CustomTimeSpanEnd { get => Get(DateTime.Today); set => Set(value); }
    public static bool DadModeActive { get => Get(false); set => Set(value); }
    /// <summary>
    /// Kept in the database, like the default task itself.
    /// </summary>
    public static int DefaultProjectId => int.Parse(DatabaseHelper.GetSetting(DatabaseHelper.DefaultProjectIdKey)!);
    public static bool ExportDescription { get => Get(true); set => Set(value); }
    public static bool ExportProject { get => Get(true); set => Set(value); }
    public static bool ExportStart { get => Get(true); set => Set(value); }
    public static bool ExportEnd { get => Get(true); set => Set(value); }
    public static bool ExportDuration { get => Get(true); set => Set(value); }
    public static bool ExportPause { get => Get(true); set => Set(value); }
    public static bool ExportTags { get => Get(true); set => Set(value); }
    public static bool ExportWage { get => Get(true); set => Set(value); }
    public static bool ExportDetailsWorkUnit { get => Get(false); set => Set(value); }
    public static bool ExportDetailsProject { get => Get(false); set => Set(value); }
    public static bool ExportDetailsTag { get => Get(false); set => Set(value); }
    /// <summary>
    /// -1: no tag after export.
    /// </summary>
    public static int ExportTagId { get => Get(-1); set => Set(value); }
    public static int ExportTimeSpanFormat { get => Get(0); set => Set(value); }
    public static string FileName { get => Get("WorkingHours"); set => Set(value); }
    /// <summary>
    /// Until the user picks a day, this follows the current culture and can change with it.
    /// </summary>
    public static DayOfWeek FirstDayOfWeek { get => Get(CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek, "pref_firstdayofweek"); set => Set(value, "pref_firstdayofweek"); }
    /// <summary>
    /// 0 xlsx, 1 csv.
    /// </summary>
    public static int Format { get => Get(0); set => Set(value); }
    /// <summary>
    /// 0, 0 is the default position; it is stored like any other until a place is set.
    /// </summary>
    public static double GeofenceLat { get => Get(0d); set => Set(value); }
    public static double GeofenceLon { get => Get(0d); set => Set(value); }
    public static float GeofenceRadiusMeter { get => Get(100f); set => Set(value); }
    public static bool GoToDetails { get => Get(false, "goToDetails"); set => Set(value, "goToDetails"); }
    public static int Grouping { get => Get(0); set => Set(value); }
    public static int Grouping2 { get => Get(0); set => Set(value); }
    /// <summary>
    /// The default is a shared empty array; replace the array rather than write into it.
    /// </summary>
    public static string[] HiddenCalendars { get => Get(Array.Empty<string>()); set => Set(value); }
    public static bool IntegrateSystemCalendar { get => Get(false, "integrateSystemCalendar"); set => Set(value, "integrateSystemCalendar"); }
    /// <summary>
    /// The key comes from Tools, so the purchase code and this property read the same value.
    /// </summary>
    public static bool IsProVersion { get => Get(false, Tools.ProVersionSettingsKey); set => Set(value, Tools.ProVersionSettingsKey); }
    /// <summary>
    /// Until the background task has run, it counts as run at the install.
    /// </summary>
    public static DateTimeOffset LastBackgroundTaskExecution { get => Get(InstallationDateHelper.GetInstallDate()); set => Set(value); }
    public static DateTimeOffset LastBackupPromptShown { get => Get(InstallationDateHelper.GetInstallDate()); set => Set(value); }
    /// <summary>
    /// MinValue means the notification has never been refreshed.
    /// </summary>
    public static DateTimeOffset LastNotificationRefresh { get => Get(DateTimeOffset.MinValue); set => Set(value); }
    public static int LastStartupPromptId { get => Get(0); set => Set(value); }
    public static bool LimitDateRange { get => Get(false); set => Set(value); }
    public static ListGrouping ListGrouping { get => Get(ListGrouping.ByDay, "pref_listGrouping"); set => Set(value, "pref_listGrouping"); }
    /// <summary>
    /// Written by Tools' prompts under the same key.
    /// </summary>
    public static bool MoreAppsShown => Get(false);
    /// <summary>
    /// Never, OnWeekdays, OnWorkdays, WhenActive or Always.
    /// </summary>
    public static string NotificationMode { get => Get("Never", "notificationMode"); set => Set(value, "notificationMode"); }
    public static bool PomodoroAutoStart { get => Get(false); set => Set(value); }
    public static float PomodoroBreakLengthMinutes { get => Get(5f); set => Set(value); }
    public static int PomodoroCurrentIndex { get => Get(0); set => Set(value); }
    /// <summary>
    /// With the defaults, a round is 4 sessions of 25 minutes, each followed by a 5 minute break.
    /// </summary>
    public static float PomodoroLengthMinutes { get => Get(25f); set => Set(value); }
    public static int PomodoroNotificationSound { get => Get(1); set => Set(value); }
    public static int PomodoroSessionCount { get => Get(4); set => Set(value); }
    /// <summary>
    /// Unix seconds; 0 while no focus session runs.
    /// </summary>
    public static long PomodoroStarted { get => Get(0L); set => Set(value); }
    public static bool PomodoroSyncWithTimer { get => Get(false); set => Set(value); }
    public static bool RatingGiven => Get(false);
    public static bool ReviewPromptShown => Get(false);
    /// <summary>
    /// With the default NoRounding, the granularity has no effect.
    /// </summary>
    public static RoundingGranularity RoundingGranularity { get => Get(RoundingGranularity._1Min, "pref_roundingGranularity"); set => Set(value, "pref_roundingGranularity"); }
    public static RoundingType RoundingType { get => Get(RoundingType.NoRounding, "pref_roundingType"); set => Set(value, "pref_roundingType"); }
    public static bool ShowBlockedBackgroundTaskWarning { get => Get(true); set => Set(value); }
    /// <summary>
    /// Written by the preference screens only.
    /// </summary>
    public static bool ShowBreaks => Get(true);
    public static bool ShowHiddenTags => Get(false);
    public static bool ShowHiddenTasks => Get(false);
    public static bool ShowTaskSelection => Get(true);
    public static bool ShowWorkInterval { get => Get(false, "pref_showWorkInterval"); set => Set(value, "pref_showWorkInterval"); }
    public static bool SplitDuration { get => Get(false); set => Set(value); }
    public static int StartupCount { get => Get(0); set => Set(value); }
    /// <summary>
    /// While Disabled, SyncManager.Sync returns NoData without starting anything.
    /// </summary>
    public static SyncMode SyncMode { get => Get(SyncMode.Disabled); set => Set(value); }
    /// <summary>
    /// MinValue means no sync yet: the cloud time then differs from any remote time by more than
    /// the 2 second tolerance, so a remote file is downloaded.
    /// </summary>
    public static DateTime SyncedTimestamp_Dropbox { get => Get(DateTime.MinValue, "syncedDatabaseTimestampDropbox"); set => Set(value, "syncedDatabaseTimestampDropbox"); }
    public static DateTime SyncedTimestamp_GoogleDrive { get => Get(DateTime.MinValue, "syncedDatabaseTimestampGoogleDrive"); set => Set(value, "syncedDatabaseTimestampGoogleDrive"); }
    /// <summary>
    /// The cloud times hold the uploaded modified time in network time, not the device time.
    /// </summary>
    public static DateTimeOffset SyncedTimestampCloud_Dropbox { get => Get(DateTimeOffset.MinValue, "syncedDatabaseTimestampCloudDropbox"); set => Set(value, "syncedDatabaseTimestampCloudDropbox"); }
    public static DateTimeOffset SyncedTimestampCloud_GoogleDrive { get => Get(DateTimeOffset.MinValue, "syncedDatabaseTimestampCloudGoogleDrive"); set => Set(value, "syncedDatabaseTimestampCloudGoogleDrive"); }
    /// <summary>
    /// 0 light, 1 dark, 2 as the system.
    /// </summary>
    public static int Theme { get => Get(2, "pref_theme"); set => Set(value, "pref_theme"); }
    public static int TimePickerInputMode { get => Get(0); set => Set(value); }
    public static int TimeSpanFormat { get => Get(0, "pref_timespanformat"); set => Set(value, "pref_timespanformat"); }
    public static bool TotalRow { get => Get(true); set => Set(value); }
    public static bool UnaskedReviewPromptShown { get => Get(false); set => Set(value); }
    public static bool UseGeofencing { get => Get(false, "useGeofencing"); set => Set(value, "useGeofencing"); }
}
