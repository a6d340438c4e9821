using System.Collections.Concurrent;
using Android.Content;
using Xunit;
using static WorkingHours.Tests.AppDevice;

namespace WorkingHours.Tests;

/// <summary>
/// Appointments, the workplace, NFC tags and the Diarium reply: jobs 16 to 19 through the device,
/// then the rules they rest on (which events are loaded and how one is saved, when a geofence
/// reports being inside, what each tag does, what a day's reply holds).
/// </summary>
public class CalendarPlaceNfcTests
{
    /// <summary>
    /// The point tapped on the map, in the same "lat lon" form the location command takes; test 75
    /// expects it back as GeofenceLat and GeofenceLon.
    /// </summary>
    const string Workplace = "48.2085 16.3721";

    /// <summary>The titles of the appointments in the timeline's days, in order.</summary>
    static string Appointments() => string.Join(" ", ListManager.List.OfType<WorkDay>().SelectMany(x => x.ChildEntries).OfType<AppointmentEntry>().Select(x => x.Title).Order());

    /// <summary>
    /// Saves on the main thread a unit whose duration equals its span, with the given tags attached
    /// before the save.
    /// </summary>
    static WorkUnit AddUnit(Project task, DateTime start, int minutes, params Tag[] tags) => Device.Device.Main.Invoke(() =>
    {
        var unit = WorkUnit.CreateNew(start, start.AddMinutes(minutes), TimeSpan.FromMinutes(minutes), task.ProjectId);
        foreach (var tag in tags)
            unit.Tags.Add(WorkUnitTag.Create(tag, unit, null!));
        return DatabaseHelper.AddUpdateWorkUnit(unit);
    });

    /// <summary>Turns on workplace tracking (granting the location permission) and saves the workplace tapped on the map with 200 m.</summary>
    static void SetWorkplace()
    {
        Run("nav", "menu settings", "item tabs 1", "item list 4");
        // Turning tracking on asks for the location permission first; the map item is only opened
        // once the setting has taken.
        AppDevice.WaitFor(() => Device.Device.Dialogs.Count == 1);
        Run("dialog positive");
        AppDevice.WaitFor(() => Settings.UseGeofencing);
        // The slider value 200 is the radius in metres, stored as 200f.
        Run("item list 5", "maptap " + Workplace, "slide slider 200", "menu item_save", "back");
    }

    /// <summary>
    /// Tests that register the workplace call this last, so no geofence outlives them.
    /// </summary>
    static void StopGeofencing() => Device.Device.Main.Invoke(GeofenceHelper.StopGeofencing).Wait();

    /// <summary>
    /// Stopped is checked before paused; otherwise the running unit's task name, as the theory's
    /// expected states are written.
    /// </summary>
    static string TimerState() => DataManager.Current.IsWatchStopped ? "stopped" : DataManager.Current.IsPaused ? "paused" : DataManager.CurrentTimerUnit!.Project.Name;

    /// <summary>The lines the device prints while the test runs (what the app sends other packages among them).</summary>
    sealed class Printed : IDisposable
    {
        public readonly ConcurrentQueue<string> Lines = new();
        /// <summary>
        /// Subscribed here and unsubscribed on Dispose, so a using block bounds what is captured.
        /// </summary>
        public Printed() => Device.Device.Output += Lines.Enqueue;
        public void Dispose() => Device.Device.Output -= Lines.Enqueue;
        /// <summary>
        /// Only broadcasts to the Diarium package count; every other printed line is ignored.
        /// </summary>
        public string[] Replies => Lines.Where(x => x.StartsWith("broadcast to zenvafen.Diarium:")).ToArray();
    }

    [Fact]
    public void DeviceCalendarEventsShowInTheTimelineUntilTheirCalendarIsHidden()
    {
        AppDevice.StartFresh();
        var day = $"{DateTime.Today:yyyy-MM-dd}";
        Run("calendar add Work", "calendar add Private",
            $"event Work \"Standup\" {day}T09:00 {day}T09:30", $"event Private \"Dentist\" {day}T11:00 {day}T12:00",
            "nav", "menu settings", "item list 4", "back");
        // Titles are sorted, so this order holds whatever the events' times.
        AppDevice.WaitFor(() => Appointments() == "Dentist Standup");
        Assert.Contains("Standup | 09:00 09:30", Screen());

        // Row 1 of the calendar list is the second calendar added, Private; it is stored by its
        // id, "2".
        Run("nav", "menu settings", "item list 5", "item calendarList 1", "dialog positive", "back");
        AppDevice.WaitFor(() => Appointments() == "Standup");
        Assert.DoesNotContain("Dentist", Screen());
        Assert.Equal(["2"], Settings.HiddenCalendars);
    }

    [Fact]
    public void EnteringTheWorkplaceStartsTheTimerAndLeavingPausesIt()
    {
        AppDevice.StartFresh();
        // Starting far from the workplace keeps the save from reporting being inside at once.
        Run("location 48.25 16.40");
        SetWorkplace();
        Assert.Equal((48.2085, 16.3721, 200f), (Settings.GeofenceLat, Settings.GeofenceLon, Settings.GeofenceRadiusMeter));

        // About 56 m north and 30 m east of the workplace, roughly 63 m in all, well inside the
        // 200 m radius.
        Run("location 48.2090 16.3725");
        AppDevice.WaitFor(() => DataManager.Current.IsWatchRunning);
        Run("location 48.25 16.40");
        AppDevice.WaitFor(() => DataManager.Current.IsPaused);
        Assert.Contains("resumeFab", Screen());
        // Leaving pauses the running unit; it does not start a second one.
        Assert.Single(DatabaseHelper.AllWorkUnits.Values);
        StopGeofencing();
    }

    [Fact]
    public void AWrittenTagStartsItsTask()
    {
        AppDevice.StartFresh();
        var task = NewTask("Client A");
        Run("nav", "menu settings", "item tabs 1", "item list 3",
            "tap type_selector", "choose 2", "tap project_selector", "choose 1", "nfc readonly");
        Assert.Contains("Tag is read-only", Device.Device.Toasts);
        // The blank tag is written; after leaving the write screen, the same tag is read as an
        // action.
        Run("nfc blank", "back", "nfc again");

        AppDevice.WaitFor(() => DataManager.Current.IsWatchRunning);
        Assert.Equal(task.ProjectId, DataManager.CurrentTimerUnit!.ProjectId);
        Assert.Contains("Client A | ", Screen());
    }

    [Fact]
    public void TheDiariumReplyHoldsTheDaysTotalPerTask()
    {
        AppDevice.StartFresh();
        // A fresh database holds exactly one task, No task.
        var noTask = DatabaseHelper.Projects.Single();
        var task = NewTask("Client A");
        var today = DateTime.Today;
        AddUnit(task, today.AddHours(9), 90);
        AddUnit(noTask, today.AddHours(11), 45);
        AddUnit(task, today.AddHours(13), 15);
        // Yesterday's 480 minutes must not count; Client A's total is 90 + 15 = 105 min, shown as
        // 1 h 45 min.
        AddUnit(task, today.AddDays(-1).AddHours(9), 480);

        using var printed = new Printed();
        Run($"broadcast zenvafen.workinghours.REQUEST_WORKINGHOURS Date={today:yyyyMMdd}");
        AppDevice.WaitFor(() => printed.Replies.Length == 1);
        Assert.Equal($"broadcast to zenvafen.Diarium: zenvafen.Diarium.RECEIVE_WORKINGHOURS {{Date={today:yyyyMMdd}, "
            + $"{noTask.ProjectId}={noTask.Color}|||||No task: 45 min, {task.ProjectId}={task.Color}|||||Client A: 1 h 45 min}}", printed.Replies[0]);
    }

    [Fact]
    public void OnlyEventsOfTheLastWeekWithATimeAreLoadedAndOneSavesAsAUnitOfItsTimes()
    {
        AppDevice.StartFresh();
        var task = NewTask("Client A");
        string At(int days, string time) => $"{DateTime.Today.AddDays(days):yyyy-MM-dd}T{time}";
        // The all-day event, the one 8 days back and tomorrow's are all skipped; only Review, 6
        // days back, is loaded.
        Run("calendar add Work",
            $"event Work \"Holiday\" {DateTime.Today:yyyy-MM-dd} {DateTime.Today:yyyy-MM-dd} allday",
            $"event Work \"Old\" {At(-8, "09:00")} {At(-8, "10:00")}",
            $"event Work \"Tomorrow\" {At(1, "09:00")} {At(1, "10:00")}",
            $"event Work \"Review\" {At(-6, "09:00")} {At(-6, "10:15")}",
            "nav", "menu settings", "item list 4", "back");
        AppDevice.WaitFor(() => Appointments() == "Review");

        // The saved unit takes the event's title as description, its 09:00 start and its 75
        // minutes (09:00 to 10:15).
        Run("item timelineList 0", "item timelineList 1", "menu saveWithTask", "menu Client A");
        var unit = Assert.Single(DatabaseHelper.Db.Table<WorkUnit>().ToList());
        Assert.Equal(("Review", task.ProjectId, DateTime.Today.AddDays(-6).AddHours(9), TimeSpan.FromMinutes(75)),
            (unit.Description, unit.ProjectId, unit.Start, unit.Duration));
    }

    [Fact]
    public void OnlySavingTheWorkplaceReportsBeingInsideAtOnce()
    {
        AppDevice.StartFresh();
        // The device is already at the workplace, so saving the workplace reports being inside and
        // starts the timer.
        Run("location " + Workplace);
        SetWorkplace();
        AppDevice.WaitFor(() => DataManager.Current.IsWatchRunning);
        Run("tap stopFab");

        // Each start of MainActivity registers the workplace again, without the initial report.
        Device.Device.Main.Invoke(() => GeofenceHelper.RegisterGeofence(false)).Wait();
        // Gives a late report a second to arrive; the stopped timer must stay stopped.
        Thread.Sleep(1000);
        Assert.True(DataManager.Current.IsWatchStopped);
        StopGeofencing();
    }

    [Theory]
    [InlineData("mime application/zenvafen.workinghours 0|{A}", "Client A", "stopped")]
    [InlineData("mime application/zenvafen.workinghours 0|{A}", "No task", "Client A")]
    [InlineData("mime application/zenvafen.workinghours 1|{A}", "Client A", "paused")]
    [InlineData("mime application/zenvafen.workinghours 3|{A}", "Client A", "stopped")]
    [InlineData("mime application/zenvafen.workinghours 4|{A}", "Client A", "paused")]
    public void EachTagActionChangesTheTimerAsItsKindSays(string tag, string before, string after)
    {
        AppDevice.StartFresh();
        var task = NewTask("Client A");
        // "stopped" means no timer is started before the tag is read.
        if (before != "stopped")
            Device.Device.Main.Invoke(() => DataManager.Current.StartWatch(DatabaseHelper.Projects.Single(x => x.Name == before).ProjectId));

        // A tag holds its kind, a bar and a task id.
        Run("nfc " + tag.Replace("{A}", task.ProjectId.ToString()));
        AppDevice.WaitFor(() => TimerState() == after);
    }

    [Fact]
    public void ADaysTotalsCountTagsAndNoOtherDayAndAMalformedDateGetsNoReply()
    {
        AppDevice.StartFresh();
        var task = NewTask("Client A");
        var plus10 = new Tag
        {
            Value = "+10", Details = "", Color = "#2196F3", AdjustmentValue = 10,
            Type = Tag.ConvertToType((int)TagType.AdjustWorkTime, (int)AdjustmentType.Plus),
        };
        Device.Device.Main.Invoke(() => DatabaseHelper.AddUpdateTag(plus10));
        var today = DateTime.Today;
        AddUnit(task, today.AddHours(9), 90);
        // The +10 tag adds 10 minutes: 90 + 15 + 10 = 115 min, shown as 1 h 55 min.
        AddUnit(task, today.AddHours(13), 15, plus10);
        // This unit ends at today's midnight and the next starts at tomorrow's; neither counts for
        // today.
        AddUnit(task, today.AddDays(-1).AddHours(23), 30);
        AddUnit(task, today.AddDays(1).AddHours(0), 30);

        (string, string)[] Totals(DateTime date) => Device.Device.Main.Invoke(() => DatabaseHelper.GetWorkUnitsForDiarium(date).ToArray());
        Assert.Equal([(task.ProjectId.ToString(), $"{task.Color}|||||Client A: 1 h 55 min")], Totals(today));
        Assert.Empty(Totals(today.AddDays(-2)));

        using var printed = new Printed();
        // A dashed date, a trailing character, month 13 with day 32 and an empty value each get no
        // reply.
        foreach (var date in new[] { $"{today:yyyy-MM-dd}", $"{today:yyyyMMdd}X", "20261332", "" })
            Device.Device.Main.Invoke(() => new DiariumReceiver().OnReceive(Android.App.Application.Context, new Intent().PutExtra("Date", date)));
        Device.Device.Main.Invoke(() => new DiariumReceiver().OnReceive(Android.App.Application.Context, new Intent().PutExtra("Date", "20200101")));
        AppDevice.WaitFor(() => printed.Replies.Length > 0);
        // Waits a little past the first reply so a late reply to a malformed date would still
        // show.
        Thread.Sleep(200);
        Assert.Equal(["broadcast to zenvafen.Diarium: zenvafen.Diarium.RECEIVE_WORKINGHOURS {Date=20200101}"], printed.Replies);
    }
}
