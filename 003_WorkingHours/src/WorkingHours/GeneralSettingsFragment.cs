/*
 * Wires the general settings screen. Each preference handler writes the new value into Settings
 * and then calls ListManager or CalendarHelper. Break start and end are edited through Material
 * time pickers, which refuse a start that is not earlier than the end. The rounding granularity
 * entry is shown and retitled from the current rounding type. Enabling system calendar integration
 * may first go through a permission launcher registered in the same method. The Outlook switch
 * drives sign-in and sign-out.
 */
namespace WorkingHours;

using Android.OS;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Google.Android.Material.TimePicker;
using MeltaRo;

internal sealed class GeneralSettingsFragment : BaseSettingsFragment
{
    /// <summary>
    /// Launched when the system calendar switch is turned on without the calendar permission. It is
    /// assigned near the end of OnCreatePreferences, which runs before any change event can fire.
    /// </summary>
    private ActivityResultLauncher? requestCalendarPermission;
    private Preference? roundingGranularityPref;

    public override void OnCreatePreferences(Bundle? savedInstanceState, string? rootKey)
    {
        AddPreferencesFromResource(Resource.Xml.general_preferences);

        (FindPreference("pref_listGrouping") as ListPreference)!.PreferenceChange += (_, e) =>
        {
            // ListPreference values arrive as strings holding the enum's integer, so "1" becomes
            // (ListGrouping)1. A non-numeric value would make int.Parse throw.
            Settings.ListGrouping = (ListGrouping)int.Parse((string)e.NewValue!);
            ListManager.ReloadList();
        };

        var breakStartPref = FindPreference("pref_breakStart")!;
        var breakEndPref = FindPreference("pref_breakEnd")!;
        // Both break time entries start hidden or shown according to the stored flag, and they
        // follow the switch afterwards.
        breakStartPref.Visible = breakEndPref.Visible = Settings.Break;
        FindPreference("break")!.PreferenceChange += (_, e) =>
        {
            Settings.Break = (bool)e.NewValue!;
            breakStartPref.Visible = breakEndPref.Visible = Settings.Break;
        };
        breakStartPref.Summary = Helper.FormatTime(DateTime.Today + Settings.BreakStart);
        breakStartPref.PreferenceClick += (a, b) =>
        {
            var picker = new MaterialTimePicker.Builder()
                .SetTitleText(Resource.String.break_start)!
                .SetTimeFormat(Tools.Is24hFormat ? TimeFormat.Clock24h : TimeFormat.Clock12h)!
                .SetHour(Settings.BreakStart.Hours)
                .SetMinute(Settings.BreakStart.Minutes)
                .Build()!;
            _ = picker.AddOnPositiveButtonClickListener(new DefaultClickListener(() =>
            {
                var time = new TimeSpan(picker.Hour, picker.Minute, 0);
                // The start must stay strictly before the end. With the end at 13:00, picking
                // 13:30 or 13:00 leaves the start and its summary unchanged, and no message is
                // shown.
                if (Settings.BreakEnd > time)
                {
                    Settings.BreakStart = time;
                    breakStartPref.Summary = Helper.FormatTime(DateTime.Today + Settings.BreakStart);
                }
            }));
            // Each break picker is shown under its own ToString() as the tag.
            picker.Show(ChildFragmentManager, picker.ToString());
        };
        breakEndPref.Summary = Helper.FormatTime(DateTime.Today + Settings.BreakEnd);
        breakEndPref.PreferenceClick += (a, b) =>
        {
            var picker = new MaterialTimePicker.Builder()
                .SetTitleText(Resource.String.break_end)!
                .SetTimeFormat(Tools.Is24hFormat ? TimeFormat.Clock24h : TimeFormat.Clock12h)!
                .SetHour(Settings.BreakEnd.Hours)
                .SetMinute(Settings.BreakEnd.Minutes)
                .Build()!;
            _ = picker.AddOnPositiveButtonClickListener(new DefaultClickListener(() =>
            {
                var time = new TimeSpan(picker.Hour, picker.Minute, 0);
                // This mirrors the start check: the end is kept only when it is later than the
                // current start.
                if (time > Settings.BreakStart)
                {
                    Settings.BreakEnd = time;
                    breakEndPref.Summary = Helper.FormatTime(DateTime.Today + Settings.BreakEnd);
                }
            }));
            picker.Show(ChildFragmentManager, picker.ToString());
        };

        roundingGranularityPref = FindPreference("pref_roundingGranularity")!;
        roundingGranularityPref.PreferenceChange += (_, e) =>
        {
            Settings.RoundingGranularity = (RoundingGranularity)int.Parse((string)e.NewValue!);
            // Only ListManager.NotifyAllListEntries is called here, whereas grouping changes call
            // ListManager.ReloadList.
            ListManager.NotifyAllListEntries();
        };
        // Applies the stored rounding type once at creation. The type handler below repeats this
        // after every change, so the granularity entry's visibility and titles keep following it.
        UpdateRoundingGranularityPreference();
        FindPreference("pref_roundingType")!.PreferenceChange += (_, e) =>
        {
            Settings.RoundingType = (RoundingType)int.Parse((string)e.NewValue!);
            ListManager.NotifyAllListEntries();

            UpdateRoundingGranularityPreference();
        };

        var selectSystemCalendarPref = FindPreference("pref_selectSystemCalendars")!;
        selectSystemCalendarPref.PreferenceClick += SelectSystemCalendarPref_PreferenceClick;

        var selectOutlookCalendarPref = FindPreference("pref_selectOutlookCalendars")!;
        selectOutlookCalendarPref.PreferenceClick += SelectOutlookCalendarPref_PreferenceClick;

        var integrateSystemCalendarPref = (FindPreference("integrateSystemCalendar") as SwitchPreferenceCompat)!;
        // The calendar picker entry is visible only while system calendar integration is switched
        // on.
        selectSystemCalendarPref.Visible = integrateSystemCalendarPref.Checked;
        integrateSystemCalendarPref.PreferenceChange += (_, e) =>
        {
            // If trying to enable but permission is missing
            if ((bool)e.NewValue! && !Tools.HasPermission(Android.Manifest.Permission.ReadCalendar))
            {
                // The setting is not written in this branch. The permission callback below sets
                // the switch and the picker visibility from the grant result instead.
                requestCalendarPermission!.Launch(Android.Manifest.Permission.ReadCalendar);
            }
            else
            {
                Settings.IntegrateSystemCalendar = selectSystemCalendarPref.Visible = (bool)e.NewValue;
                CalendarHelper.Reload();
            }
        };
        // The launcher is registered during preference creation because AndroidX requires
        // launchers to be registered before the fragment starts.
        requestCalendarPermission = RegisterForActivityResult(new ActivityResultContracts.RequestPermission()!, new RequestPermissionCallback(granted =>
        {
            integrateSystemCalendarPref.Checked = selectSystemCalendarPref.Visible = granted;
            CalendarHelper.Reload();

            // After a denial, a false rationale result means Android will not show the prompt
            // again, so the app settings page is opened for the user to grant the permission
            // there.
            if (!granted && !ShouldShowRequestPermissionRationale(Android.Manifest.Permission.ReadCalendar))
            {
                AppInfo.ShowSettingsUI();
            }
        }));

        var outlookCalendarPref = (FindPreference("outlookCalendar") as SwitchPreferenceCompat)!;
        selectOutlookCalendarPref.Visible = outlookCalendarPref.Checked = OutlookCalendarHelper.IsLoggedIn;
        outlookCalendarPref.PreferenceChange += async (_, e) =>
        {
            if ((bool)e.NewValue!)
            {
                // The switch is disabled during the sign-in await so it cannot be toggled again
                // mid-flow.
                outlookCalendarPref.Enabled = false;

                // Open sign in
                await OutlookCalendarHelper.Connect();

                // Ensure the preference is correctly checked regardless of how the user closes the sign in page
                View?.Post(() => outlookCalendarPref.Checked = OutlookCalendarHelper.IsLoggedIn);

                outlookCalendarPref.Enabled = true;
            }
            else
            {
                OutlookCalendarHelper.Disconnect();
            }

            selectOutlookCalendarPref.Visible = OutlookCalendarHelper.IsLoggedIn;
        };
    }

    private void SelectOutlookCalendarPref_PreferenceClick(object? sender, Preference.PreferenceClickEventArgs e)
    {
        // When no Outlook calendars are held, the click does nothing.
        if (OutlookCalendarHelper.Calendars == null)
        {
            return;
        }

        // Each Outlook calendar is wrapped in a CalendarWrapper and copied into a new collection
        // for the dialog. The system calendar handler below opens the same dialog under the same
        // tag.
        Tools.ShowAllowStateLoss(new SelectCalendarsDialog { Calendars = [.. OutlookCalendarHelper.Calendars.Select(x => new CalendarWrapper(x))] }, ChildFragmentManager, "selectCalendars");
    }

    private void SelectSystemCalendarPref_PreferenceClick(object? sender, Preference.PreferenceClickEventArgs e)
    {
        // This is called before CalendarHelper.Calendars is read, so the dialog receives the list
        // as it stands after the call.
        CalendarHelper.GetSystemCalendars();
        Tools.ShowAllowStateLoss(new SelectCalendarsDialog { Calendars = CalendarHelper.Calendars }, ChildFragmentManager, "selectCalendars");
    }

    private void UpdateRoundingGranularityPreference()
    {
        // The entry is hidden for NoRounding. The default arm covers NoRounding and any other
        // value by reusing the "up" title.
        roundingGranularityPref!.Visible = Settings.RoundingType is not RoundingType.NoRounding;
        var name = Settings.RoundingType switch
        {
            RoundingType.Up => Resource.String.rounding_granularity_up,
            RoundingType.Nearest => Resource.String.rounding_granularity_nearest,
            RoundingType.Down => Resource.String.rounding_granularity_down,
            _ => Resource.String.rounding_granularity_up
        };
        (roundingGranularityPref as ListPreference)!.SetTitle(name);
        (roundingGranularityPref as ListPreference)!.SetDialogTitle(name);
    }
}
