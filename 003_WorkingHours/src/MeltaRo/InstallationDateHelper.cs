/*
 * Stores the installation date in two places, the settings helper and a private Android
 * shared-preferences file named "roaming", and reads it back. When reading, the shared-preferences
 * copy wins if present. A date that is not earlier than now is rejected: both stores are
 * overwritten with now and the event is logged.
 */
using Android.Content;
using static System.DateTimeOffset;

namespace MeltaRo;

internal static class InstallationDateHelper
{
    public const string Key = "installationDate";

    /// <summary>
    /// Reads only the settings copy, and the cast truncates, so 2.9 elapsed days gives 2.
    /// </summary>
    public static int DaysSinceInstallation
        => (int)(UtcNow - SettingsHelper.GetSetting<DateTimeOffset>(Key)).TotalDays;

    public static DateTimeOffset GetInstallDate()
    {
        var date = SettingsHelper.GetSetting<DateTimeOffset>(Key);
        ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("roaming", FileCreationMode.Private);
        if (prefs.Contains(Key))
        {
            // Stored as UTC ticks, so a zero offset rebuilds the same instant.
            date = new DateTimeOffset(prefs.GetLong(Key, 0), TimeSpan.Zero);
        }
        // A date equal to or later than now counts as invalid.
        if (date < UtcNow) return date;

        // should never land here
        SetInstallDate(UtcNow, force_set: true);
        Tools.LogEvent("detected invalid installation date", new Dictionary<string, object>() { ["date"] = $"now: {UtcNow:G}, installation: {date:G}" });
        return UtcNow;
    }

    public static void SetInstallDate(DateTimeOffset date, bool force_set)
    {
        // update both preferences
        if (force_set || !SettingsHelper.HasSetting(Key))
        {
            SettingsHelper.SetSetting(Key, date);
        }
        ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("roaming", FileCreationMode.Private);
        if (force_set || !prefs.Contains(Key))
        {
            prefs.Edit().PutLong(Key, date.UtcTicks).Apply();
        }
    }
}
