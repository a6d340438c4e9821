/*
 * Wires the personalization screen. Choosing a theme stores it and calls Helper.UpdateTheme, while
 * changing the accent color only sets MainActivity.ThemeChanged. The first-day and time-span lists
 * are filled in code, and their handlers store the chosen index and then refresh the list.
 */
namespace WorkingHours;

using System.Linq;
using Android.OS;
using AndroidX.Preference;
using MeltaRo;

internal sealed class PersonalizationSettingsFragment : BaseSettingsFragment
{
    public override void OnCreatePreferences(Bundle? savedInstanceState, string? rootKey)
    {
        AddPreferencesFromResource(Resource.Xml.personalization_preferences);

        FindPreference("accentColor")!.PreferenceChange += (_, _) => MainActivity.ThemeChanged = true;
        FindPreference("pref_theme")!.PreferenceChange += (_, e) =>
        {
            Settings.Theme = int.Parse((string)e.NewValue!);
            Helper.UpdateTheme();
        };

        var firstDayPref = (FindPreference("pref_firstdayofweek") as ListPreference)!;
        // DayOfWeek runs from Sunday = 0 to Saturday = 6. Entry i is therefore the current
        // culture's name for day i, and its value "i" parses straight back to the enum.
        firstDayPref.SetEntries([.. Enumerable.Range(0, 7).Select(x => Tools.CurrentCulture.DateTimeFormat.GetDayName((DayOfWeek)x))]);
        firstDayPref.SetEntryValues([.. Enumerable.Range(0, 7).Select(x => x.ToString())]);
        firstDayPref.SetValueIndex((int)Settings.FirstDayOfWeek);
        firstDayPref.PreferenceChange += (_, e) =>
        {
            Settings.FirstDayOfWeek = (DayOfWeek)int.Parse((string)e.NewValue!);
            ListManager.ReloadList();
        };

        var timeSpanFormatPref = (FindPreference("pref_timespanformat") as ListPreference)!;
        timeSpanFormatPref.SetEntries(Helper.TimeSpanOptions);
        // The values are indices into Helper.TimeSpanOptions, so three options give "0", "1" and
        // "2". The parsed index is what Settings.TimeSpanFormat keeps.
        timeSpanFormatPref.SetEntryValues([.. Enumerable.Range(0, Helper.TimeSpanOptions.Length).Select(x => x.ToString())]);
        timeSpanFormatPref.PreferenceChange += (_, e) =>
        {
            Settings.TimeSpanFormat = int.Parse((string)e.NewValue!);
            ListManager.NotifyAllListEntries();
        };

        FindPreference("pref_showWorkInterval")!.PreferenceChange += (_, e) =>
        {
            Settings.ShowWorkInterval = (bool)e.NewValue!;
            ListManager.NotifyAllListEntries();
        };
    }
}
