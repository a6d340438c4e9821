using System.Globalization;
using MeltaRo;
using Xunit;
using static WorkingHours.Tests.AppDevice;

namespace WorkingHours.Tests;

public class TimerTests
{
    [Fact]
    public void TimerRunsOnTheChosenTaskWithoutItsPauseAndAForgottenOneStopsWhenTheAppWasClosed()
    {
        var dir = AppDevice.StartFresh();
        Run("nav", "menu tasks", "tap fabAdd", "type projectText Client A", "menu save", "nav", "menu timeline",
            "tap startFab");
        // Taken before the task is chosen, so elapsed bounds the unit from above.
        var started = DateTime.Now;
        Run("choose 1");
        Thread.Sleep(1500);
        Run("tap pauseFab");
        Assert.Contains("resumeFab", Device.Device.Screen());
        Thread.Sleep(2000); // a pause of exactly 1 s is added back
        Run("tap resumeFab");
        Thread.Sleep(1000);
        Run("tap stopFab");
        var elapsed = DateTime.Now - started;

        var screen = Device.Device.Screen();
        Assert.Contains("startFab", screen);
        Assert.DoesNotContain("stopFab", screen);
        var unit = Assert.Single(DatabaseHelper.AllWorkUnits.Values);
        Assert.Equal("Client A", unit.Project.Name);
        // At least the 2.5 s run less slack. At most elapsed less the 2 s pause, which is taken
        // off.
        Assert.InRange(unit.Duration, TimeSpan.FromSeconds(2), elapsed - TimeSpan.FromSeconds(2));
        // Start to end includes the pause, so the span exceeds the duration.
        Assert.True(unit.End - unit.Start > unit.Duration);

        // A timer left running overnight: started 11 h ago, the app closed (home) 5 h ago.
        Run("tap startFab", "choose 0", "home");
        Device.Device.Main.Invoke(() =>
        {
            var running = DataManager.CurrentTimerUnit!;
            var back = TimeSpan.FromHours(11);
            // The unit and the stored watch start move back together, as invariant-culture ticks,
            // so both still agree.
            running.Start -= back;
            DatabaseHelper.Db.Update(running);
            var ticks = long.Parse(DatabaseHelper.GetSetting(DatabaseHelper.WatchStartedKey)!, CultureInfo.InvariantCulture) - back.Ticks;
            DatabaseHelper.UpdateSetting(DatabaseHelper.WatchStartedKey, ticks.ToString(CultureInfo.InvariantCulture));
            // Closed 5 h ago after starting 11 h ago leaves 6 h of work.
            Settings.AppClosedTime -= TimeSpan.FromHours(5);
        });

        AppDevice.Start(dir);
        AppDevice.WaitFor(() => Device.Device.Dialogs.Count == 1);
        var closed = Settings.AppClosedTime.ToLocalTime();
        Assert.Contains($"the app was closed at {closed.FormatTime()}", Device.Device.Screen());
        Run("dialog positive");

        Assert.False(DataManager.Current.IsWatchActive);
        // Split at midnight when it started yesterday; the last part then ends up to a minute later.
        var forgotten = DatabaseHelper.Db.Table<WorkUnit>().ToList().Where(x => x.WorkUnitId != unit.WorkUnitId).ToList();
        // The end falls between the closing time cut to the second and a minute after it.
        Assert.InRange(forgotten.Max(x => x.End), closed.Trim(TimeSpan.TicksPerSecond), closed.AddMinutes(1));
        Assert.InRange(new TimeSpan(forgotten.Sum(x => x.Duration.Ticks)), TimeSpan.FromHours(6), TimeSpan.FromHours(6) + TimeSpan.FromSeconds(10));
    }
}
