/*
 * Collects timed appointments from visible device calendars and from Outlook, and keeps a private
 * list and the ListManager display in step with them. CheckCalendars is the entry point: for each
 * source it snapshots the current entries of that type, loads fresh ones in the background, and
 * hands both to UpdateAppointments. UpdateAppointments compares the two by UID and applies the
 * changes on the main thread. A semaphore per source lets each source run at most one refresh at a
 * time. Reload and ToggleCalendarID clear everything and go through CheckCalendars again, while
 * GetSystemCalendars fills Calendars with the device calendars the user can choose to hide.
 */
using Android.App;
using Android.Provider;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.Graphics;
using MeltaRo;

namespace WorkingHours;

/// <summary>
/// Manages loading and synchronizing device calendar appointments.
/// </summary>
static class CalendarHelper
{
    /// <summary>
    /// Calendars available on the device.
    /// </summary>
    public static List<CalendarWrapper>? Calendars;

    /// <summary>
    /// Loads the appointments of all visible device calendars.
    /// </summary>
    private static Task<List<AppointmentEntry>> PlatformCheckSystemCalendars()
    {
        var list = new List<AppointmentEntry>();
        // Without read permission the integration setting is switched off and an empty list comes
        // back, so later CheckCalendars calls skip system calendars and return early unless
        // Outlook is logged in.
        if (!Tools.HasPermission("android.permission.READ_CALENDAR"))
        {
            Settings.IntegrateSystemCalendar = false;
            return Task.FromResult(list);
        }

        // Builds one '?' per hidden calendar ID so the IDs are bound as selection arguments; two
        // hidden calendars give "?,?".
        string placeholders = string.Join(',', Settings.HiddenCalendars.Select(x => '?'));
        Android.Net.Uri.Builder builder = CalendarContract.Instances.ContentUri!.BuildUpon()!;
        // The Instances URI takes the range start and end as appended path segments in Unix
        // milliseconds. Here the range runs from seven days before today to the start of tomorrow,
        // and recurring events come back as single occurrences.
        ContentUris.AppendId(builder, QueryMinDate.ToUnixTimeMilliseconds());
        ContentUris.AppendId(builder, DateTime.Today.AddDays(1).ToUnixTimeMilliseconds());

        // Excludes all-day events and events from hidden calendars.
        string sel = "allDay = 0 AND calendar_id NOT IN (" + placeholders + ")";
        ICursor? cursor = Application.Context.ContentResolver!.Query(builder.Build()!, eventsProjection, sel, Settings.HiddenCalendars, null);
        if (cursor != null)
        {
            int idCol = cursor.GetColumnIndexOrThrow("event_id");
            int titleCol = cursor.GetColumnIndexOrThrow("title");
            int descCol = cursor.GetColumnIndexOrThrow("description");
            int colorCol = cursor.GetColumnIndexOrThrow("displayColor");
            int startCol = cursor.GetColumnIndexOrThrow("begin");
            int endCol = cursor.GetColumnIndexOrThrow("end");

            while (cursor.MoveToNext())
            {
                var start = cursor.GetLong(startCol).FromAndroidMillis().ToLocalTime();
                var end = cursor.GetLong(endCol).FromAndroidMillis().ToLocalTime();

                if (start > end)
                    continue;

                list.Add(new AppointmentEntry()
                {
                    Type = AppointmentType.System,
                    ID = cursor.GetInt(idCol).ToString(),
                    Title = cursor.GetString(titleCol)!,
                    Details = cursor.GetString(descCol)!,
                    Start = start,
                    End = end,
                    Color = new Android.Graphics.Color(cursor.GetInt(colorCol))
                });
            }

            cursor.Close();
        }

        return Task.FromResult(list);
    }

    /// <summary>
    /// Loads the device calendars once.
    /// </summary>
    public static void GetSystemCalendars()
    {
        // Fills the list only once. If the query returns no cursor, Calendars stays null and the
        // next call tries again.
        if (Calendars != null)
            return;

        ICursor? cursor = Application.Context.ContentResolver!.Query(CalendarContract.Calendars.ContentUri!, calendarProjection, null, null, null);
        if (cursor == null)
            return;

        int idCol = cursor.GetColumnIndexOrThrow("_id");
        int nameCol = cursor.GetColumnIndexOrThrow("name");
        int colorCol = cursor.GetColumnIndexOrThrow("calendar_color");
        int accCol = cursor.GetColumnIndexOrThrow("account_name");

        Calendars = new List<CalendarWrapper>();
        while (cursor.MoveToNext())
        {
            // Name joins the calendar name with its account in brackets, such as "Work
            // (Personal)".
            Calendars.Add(new CalendarWrapper()
            {
                ID = cursor.GetInt(idCol).ToString(),
                Name = cursor.GetString(nameCol) + " (" + cursor.GetString(accCol) + ")",
                Color = new Android.Graphics.Color(cursor.GetInt(colorCol))
            });
        }

        cursor.Close();
    }

    /// <summary>
    /// Earliest date for which appointments are loaded.
    /// </summary>
    public static DateTime QueryMinDate => DateTime.Today.AddDays(-7);

    /// <summary>
    /// Refreshes the appointments of the device calendars and Outlook.
    /// </summary>
    public static void CheckCalendars()
    {
        if (ListManager.FilterActive || (!Settings.IntegrateSystemCalendar && !OutlookCalendarHelper.IsLoggedIn))
            return;

        // Wait(0) does not block, so if a system refresh is still running this call skips the
        // source instead of queuing another refresh.
        if (Settings.IntegrateSystemCalendar && CalendarSema.Wait(0))
        {
            // Takes the snapshot before the load starts, so the diff compares the fresh entries
            // against the list as it was at this point.
            var systemCalEntries = Appointments.Where(x => x.Type == AppointmentType.System).ToList();
            PlatformCheckSystemCalendars().ContinueWith(async x =>
            {
                await UpdateAppointments(systemCalEntries, x.Result).ConfigureAwait(false);
                // Releases the semaphore only after the diff is applied, so the next refresh reads
                // the updated entries.
                CalendarSema.Release();
            });
        }

        if (OutlookCalendarHelper.IsLoggedIn && OutlookSema.Wait(0))
        {
            var outlookEntries = Appointments.Where(x => x.Type == AppointmentType.Outlook).ToList();
            OutlookCalendarHelper.CheckOutlookAppointments(false).ContinueWith(async x =>
            {
                await UpdateAppointments(outlookEntries, x.Result).ConfigureAwait(false);
                OutlookSema.Release();
            });
        }
    }

    /// <summary>
    /// Removes all appointments and loads them again.
    /// </summary>
    public static void Reload()
    {
        // Removes every entry from the display before the list is cleared, so no old work units
        // remain when CheckCalendars adds the fresh ones.
        Appointments.ForEach(ListManager.RemoveWorkUnit);
        Appointments.Clear();
        CheckCalendars();
    }

    private static Task UpdateAppointments(List<AppointmentEntry> existing, List<AppointmentEntry> newEvents)
    {
        // Matches entries by UID only, so an appointment found in both lists is kept as it is even
        // if its other fields changed. For example, existing UIDs {A,B} and new UIDs {B,C} give
        // toAdd {C} and toRemove {A}.
        var toAdd = newEvents.ExceptBy(existing, x => x.UID).ToList();
        var toRemove = existing.ExceptBy(newEvents, x => x.UID).ToList();

        // When nothing changed, the main thread is not involved.
        if (toAdd.Count == 0 && toRemove.Count == 0)
            return Task.CompletedTask;

        // Changes the shared list and ListManager together on the main thread, removals first.
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            foreach (var entry in toRemove)
            {
                Appointments.Remove(entry);
                ListManager.RemoveWorkUnit(entry);
            }

            foreach (var entry in toAdd)
            {
                ListManager.AddWorkUnit(entry);
                Appointments.Add(entry);
            }
        });
    }

    /// <summary>
    /// Hides or shows the calendar with the given ID.
    /// </summary>
    /// <param name="calId">Calendar ID.</param>
    public static void ToggleCalendarID(string calId)
    {
        var hidden = Settings.HiddenCalendars.ToList();
        // Remove returns false when the ID was not hidden, and then the ID is added. With hidden
        // ["3"], toggling "3" gives [] and toggling "5" gives ["3","5"].
        if (!hidden.Remove(calId))
            hidden.Add(calId);

        Settings.HiddenCalendars = hidden.ToArray();
        // A full reload is needed because the hidden set is part of the query selection.
        Reload();
    }

    // Columns used when querying the system calendar.
    private static string[] calendarProjection = ["_id", "calendar_color", "account_name", "name"];
    // Columns used when querying the system calendar events.
    private static string[] eventsProjection = ["title", "description", "calendar_id", "displayColor", "event_id", "begin", "end"];

    /// <summary>
    /// Holds the appointments of both sources, told apart by their Type, matching what was added to
    /// ListManager.
    /// </summary>
    private static List<AppointmentEntry> Appointments = new List<AppointmentEntry>();
    /// <summary>
    /// Each source has its own single-slot semaphore, so an Outlook refresh and a system refresh
    /// can run side by side.
    /// </summary>
    private static SemaphoreSlim OutlookSema = new SemaphoreSlim(1);
    private static SemaphoreSlim CalendarSema = new SemaphoreSlim(1);
}
