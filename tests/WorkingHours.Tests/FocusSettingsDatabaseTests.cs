using System.IO.Compression;
using SQLite;
using Xunit;
using static WorkingHours.Tests.AppDevice;

namespace WorkingHours.Tests;

/// <summary>
/// Focus sessions, the settings screens and the database: jobs 11, 13 and 14 through the device,
/// then the rules of migrating, importing and merging databases and of a session's phases.
/// </summary>
public class FocusSettingsDatabaseTests
{
    /// <summary>Lets seconds of a running session pass, as the clock would, by moving its start back.</summary>
    static void Pass(int seconds) => Device.Device.Main.Invoke(() => Settings.PomodoroStarted -= seconds);

    /// <summary>
    /// leaveOpen keeps the memory stream usable after disposing the gzip stream has written its
    /// end.
    /// </summary>
    static MemoryStream Gzip(string file)
    {
        var stream = new MemoryStream();
        using (var gzip = new GZipStream(stream, CompressionMode.Compress, leaveOpen: true))
            gzip.Write(File.ReadAllBytes(file));
        return stream;
    }

    /// <summary>
    /// A database of an old version, built as Migration expects it: before 3 times are text and there
    /// is no MigrationKey; before 4 tag relations have no value and tasks no tags; before 5 tags cannot
    /// be hidden. Unit 1 (2 March, 9:00-10:30) has a plain tag and a custom-value tag without value.
    /// </summary>
    static string OldDatabase(int version)
    {
        var path = Path.Combine(AppDevice.NewDir(), "old.db");
        using var db = new SQLiteConnection(path);
        db.Execute("CREATE TABLE Settings (SettingId varchar primary key not null, Value varchar)");
        // No watch start or pause: the old database has no running timer.
        db.Execute("INSERT INTO Settings VALUES ('WatchStarted', NULL), ('WatchPaused', NULL), ('DefaultProjectId', '1')");
        if (version > 2)
            db.Execute("INSERT INTO Settings VALUES ('MigrationKey', ?)", version.ToString());
        db.Execute("CREATE TABLE Projects (ProjectId integer primary key autoincrement not null, Name varchar not null, Icon varchar, Color varchar not null, " +
                   "HourlyRate float not null, Currency varchar not null, Details varchar not null, SortIndex integer not null, Hidden integer not null, IsLumpSum integer not null)");
        db.Execute("INSERT INTO Projects VALUES (1, 'No task', NULL, '#FF5875F7', 0, '$', '', 0, 0, 0)");
        db.Execute("CREATE TABLE Tags (TagId integer primary key autoincrement not null, Value varchar not null, Type integer not null, SortIndex integer not null, " +
                   "AutoAssign integer not null, Details varchar not null, Icon varchar, Color varchar not null, AdjustmentValue float not null)");
        // Km is a custom-value tag; its link to unit 1 has no value, and migration must drop it,
        // leaving only Office.
        db.Execute("INSERT INTO Tags VALUES (1, 'Office', 0, 0, 0, '', NULL, '#FF888888', 0), (2, 'Km', ?, 1, 0, '', NULL, '#FF888888', 0)", Tag.ConvertToType((int)TagType.CustomValue, 0));
        db.Execute("CREATE TABLE WorkUnitTags (WorkUnitId integer not null, TagId integer not null" + (version > 3 ? ", CustomValue varchar)" : ")"));
        db.Execute("INSERT INTO WorkUnitTags (WorkUnitId, TagId) VALUES (1, 1), (1, 2)");
        if (version > 3)
        {
            db.Execute("CREATE TABLE ProjectTags (ProjectId integer not null, TagId integer not null)");
            // Migration must empty this table.
            db.Execute("INSERT INTO ProjectTags VALUES (1, 2)");
        }
        var start = new DateTime(2026, 3, 2, 9, 0, 0);
        if (version > 2)
        {
            db.Execute("CREATE TABLE WorkUnits (WorkUnitId integer primary key autoincrement not null, ProjectId integer not null, Duration bigint not null, " +
                       "End bigint not null, Description varchar not null, Details varchar not null, Start bigint not null)");
            // From version 3, times are stored as ticks.
            db.Execute("INSERT INTO WorkUnits VALUES (1, 1, ?, ?, 'Design', '', ?)", TimeSpan.FromMinutes(90).Ticks, start.AddMinutes(90).Ticks, start.Ticks);
        }
        else
        {
            db.Execute("CREATE TABLE WorkUnits (WorkUnitId integer primary key autoincrement not null, ProjectId integer not null, Duration varchar, " +
                       "Start varchar not null, End varchar not null, Description varchar not null, Details varchar not null)");
            // Before version 3, times and the duration are text.
            db.Execute("INSERT INTO WorkUnits VALUES (1, 1, '01:30:00', '2026-03-02 09:00:00', '2026-03-02 10:30:00', 'Design', '')");
        }
        return path;
    }

    [Fact]
    public void SessionWithoutAutoStartWaitsAtItsEndThenContinuesIntoItsBreak()
    {
        AppDevice.StartFresh();
        Run("nav", "menu pomodoro", "tap pomodoroSettingsBtn", "slide pomodoro_duration_slider 1", "slide pomodoro_count_slider 2", "back", "tap controlBtn");
        Run("tap pomodoroSettingsBtn");
        // The duration slider is disabled while a session runs.
        Assert.Contains("pomodoro_duration_slider: Slider \"1\" (1 of 1..120) (disabled)", Screen());
        Run("back");

        // One second past the 1-minute session, so its end has surely passed.
        Pass(61);
        AppDevice.WaitFor(() => FocusSessionManager.Current.AwaitingUserInteraction);
        Assert.Contains("pomodoroProgressText: TextView \"00:00\"", Screen());
        Assert.Contains("continueBtn: Button \"Start break\"", Screen());

        Run("tap continueBtn");
        Assert.True(FocusSessionManager.Current.BreakActive);
        // The pattern allows for the seconds that pass after the break starts at 05:00.
        Assert.Matches("pomodoroProgressText: TextView \"04:5\\d\"", Screen());
        Assert.DoesNotContain("continueBtn", Screen());
    }

    [Fact]
    public void TimeSpanFormatAndRoundingShowOnTheTimeline()
    {
        AppDevice.StartFresh();
        Run("tap startFab");
        // Makes the unit at least one second long before it is stopped.
        Thread.Sleep(1100);
        Run("tap stopFab", "nav", "menu settings", "item list 3", "choose 1", "item list 4", "choose 1", "item tabs 3", "item list 3", "choose 4", "back");

        // A unit of just over a second shows as 00:05 only through the format and rounding chosen
        // above.
        Assert.Contains("1: No task | 00:05", Screen());
    }

    [Fact]
    public void ExportedDatabaseImportedIntoAFreshDeviceShowsItsUnits()
    {
        var folder = AppDevice.NewDir();
        string file = Path.Combine(folder, "data.wh"), newer = Path.Combine(folder, "newer.wh");
        AppDevice.StartFresh();
        Run("tap startFab");
        Thread.Sleep(1100);
        Run("tap stopFab", "nav", "menu settings", "item tabs 2", "item list 2", "choose 0", "pick " + file);
        AppDevice.WaitFor(() => Device.Device.Toasts.Contains("Database exported"));
        var unit = Assert.Single(DatabaseHelper.AllWorkUnits.Values);
        // The second export then carries schema 6, which this app (v5) must refuse to import.
        Device.Device.Main.Invoke(() => DatabaseHelper.UpdateSetting(DatabaseHelper.MigrationKey, "6")); // as a newer app would
        Run("item list 2", "choose 0", "pick " + newer);
        AppDevice.WaitFor(() => Device.Device.Toasts.Count(x => x == "Database exported") == 2);

        AppDevice.StartFresh();
        Run("nav", "menu settings", "item tabs 2", "item list 1", "dialog positive", "pick " + newer);
        AppDevice.WaitFor(() => Device.Device.Toasts.Contains("Database is not compatible (new DB: v6, app: v5). Please update the app."));
        Run("item list 1", "dialog positive", "pick " + file);
        AppDevice.WaitFor(() => DatabaseHelper.AllWorkUnits.Count == 1);
        // Lets the timeline redraw after the import before the screen is read.
        Device.Device.Main.WaitIdle();
        Assert.Equal(unit.Start, Assert.Single(DatabaseHelper.AllWorkUnits.Values).Start);
        Assert.Contains($"{unit.Start:ddd, dd MMM yyyy}", Screen());
    }

    [Theory]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    public async Task OldDatabaseIsMigratedAtStartAndOnImport(int version)
    {
        var old = OldDatabase(version);
        var dir = AppDevice.NewDir();
        // The app opens files/data.db in its directory at start, so the old file is migrated
        // there.
        Directory.CreateDirectory(Path.Combine(dir, "files"));
        File.Copy(old, Path.Combine(dir, "files", "data.db"));
        AppDevice.Start(dir);
        var unit = Assert.Single(DatabaseHelper.AllWorkUnits.Values);
        Assert.Equal((new DateTime(2026, 3, 2, 9, 0, 0), TimeSpan.FromMinutes(90)), (unit.Start, unit.Duration));
        Assert.Equal("Office", Assert.Single(unit.Tags).Tag.Value);
        Assert.Equal("5", DatabaseHelper.GetSetting(DatabaseHelper.MigrationKey));
        Assert.Empty(DatabaseHelper.Db.Table<ProjectTag>());

        AppDevice.Start(AppDevice.NewDir());
        // The same old file, gzipped as an export would be, is migrated on import too.
        await DatabaseHelper.ApplyNewDatabase(Gzip(old));
        var db = DatabaseHelper.Db;
        Assert.Equal(new DateTime(2026, 3, 2, 10, 30, 0), Assert.Single(db.Table<WorkUnit>()).End);
        Assert.Equal(1, Assert.Single(db.Table<WorkUnitTag>()).TagId);
        Assert.Equal("5", db.Find<Setting>(DatabaseHelper.MigrationKey).Value);
    }

    [Fact]
    public async Task ApplyNewDatabaseRefusesANewerSchemaReplacesOrMergesLocalUnits()
    {
        AppDevice.StartFresh();
        void AddUnit(int hour) => Device.Device.Main.Invoke(() =>
            DatabaseHelper.AddUpdateWorkUnit(WorkUnit.CreateNew(DateTime.Today.AddHours(hour), DateTime.Today.AddHours(hour + 1), TimeSpan.FromHours(1))));
        int[] Hours() => DatabaseHelper.Db.Table<WorkUnit>().ToList().Select(x => x.Start.Hour).Order().ToArray();
        AddUnit(9);
        var exported = DatabaseHelper.GetCompressedDatabaseData();
        Device.Device.Main.Invoke(() => DatabaseHelper.UpdateSetting(DatabaseHelper.MigrationKey, "6"));
        var newer = DatabaseHelper.GetCompressedDatabaseData();
        // Back to 5 before unit 14 is added, so only the copy exported at 6 is newer.
        Device.Device.Main.Invoke(() => DatabaseHelper.UpdateSetting(DatabaseHelper.MigrationKey, "5"));
        AddUnit(14);

        var refused = await Assert.ThrowsAsync<SQLiteException>(() => DatabaseHelper.ApplyNewDatabase(new MemoryStream(newer)));
        // A refused import leaves the local units untouched.
        Assert.Equal(SQLite3.Result.SchemaChngd, refused.Result);
        Assert.EndsWith("Please update the app.", refused.Message);
        Assert.Equal([9, 14], Hours());

        // Merging keeps the local unit at 14 and adds no second unit at 9; it returns true,
        // replacing returns false.
        Assert.True(await DatabaseHelper.ApplyNewDatabase(new MemoryStream(exported), merge: true));
        Assert.Equal([9, 14], Hours());
        Assert.False(await DatabaseHelper.ApplyNewDatabase(new MemoryStream(exported)));
        Assert.Equal([9], Hours());
    }

    [Fact]
    public void SessionsAndBreaksAlternateAndAutoStartRunsThemToTheEnd()
    {
        AppDevice.StartFresh();
        var session = FocusSessionManager.Current;
        string Phases() => string.Join(" ", session.Pomodoros.Select(x => $"{x.Type}-{x.MaximumSeconds}-{session.GetNotificationInfo(x).NotificationId}"));
        Device.Device.Main.Invoke(() =>
        {
            Settings.PomodoroLengthMinutes = 1;
            Settings.PomodoroSessionCount = 2;
            Settings.PomodoroBreakLengthMinutes = 0;
            session.Init();
        });
        // A 0-minute break gives no break phases; MaximumSeconds add up: 60, then 120.
        Assert.Equal("Pomodoro-60-pomodoro Pomodoro-120-complete", Phases());

        Device.Device.Main.Invoke(() =>
        {
            Settings.PomodoroBreakLengthMinutes = 1;
            Settings.PomodoroAutoStart = true;
            session.Init();
            session.Start();
        });
        // With a 1-minute break: 60, 120, 180; each notification names the phase that follows.
        Assert.Equal("Pomodoro-60-break Break-120-pomodoro Pomodoro-180-complete", Phases());
        Pass(61);
        AppDevice.WaitFor(() => session.BreakActive);
        Pass(60);
        AppDevice.WaitFor(() => session.PomodoroActive && Settings.PomodoroCurrentIndex == 2);
        Pass(60);
        AppDevice.WaitFor(() => session.IsStopped);
        // The phase index is reset to 0 once the session ends.
        Assert.Equal(0, Settings.PomodoroCurrentIndex);
    }
}
