using Xunit;

namespace WorkingHours.Tests;

public class TimerTests
{
    [Fact]
    public void TimerFromTheTimelineStoresOneWorkUnitThatOutlivesARestart()
    {
        var dir = AppDevice.StartFresh();
        var started = DateTime.Now;
        Device.Device.Run("tap startFab");
        Thread.Sleep(2000);
        Device.Device.Run("tap stopFab");
        var elapsed = DateTime.Now - started;

        var screen = Device.Device.Screen();
        Assert.Contains("startFab", screen);
        Assert.DoesNotContain("stopFab", screen);

        AppDevice.Start(dir);
        var units = DatabaseHelper.Db.Table<WorkUnit>().ToList();
        var unit = Assert.Single(units);
        Assert.Equal(DateTime.Today, unit.Start.Date);
        // Start and end are stored to the second, so the duration may reach one second past the elapsed time.
        Assert.InRange(unit.Duration, TimeSpan.FromSeconds(1), elapsed + TimeSpan.FromSeconds(1));
        Assert.Equal(unit.Duration, unit.End - unit.Start);
        Assert.Contains($"{unit.Start:ddd, d MMM yyyy}", Device.Device.Screen());
    }
}
