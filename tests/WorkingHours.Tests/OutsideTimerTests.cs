using System.Globalization;
using Android.App;
using Android.Content;
using Xunit;
using static WorkingHours.Tests.AppDevice;

namespace WorkingHours.Tests;

/// <summary>
/// The app and its timer from outside: the gotodate intent (job 1), the notification, widget and
/// shortcuts (job 3), the notification's modes and the periodic job (job 12); then the rules of
/// the notification modes, the forgotten-timer prompt and actions from outside.
/// </summary>
public class OutsideTimerTests
{
    /// <summary>The notification shade as the `notifications` command shows it.</summary>
    static string Shade()
    {
        var shown = "";
        // Keeps the last line starting with the header; if none is printed, the result is empty.
        void Take(string line) => shown = line.StartsWith("== notifications ==") ? line : shown;
        Device.Device.Output += Take;
        try { Device.Device.Run("notifications"); }
        finally { Device.Device.Output -= Take; }
        return shown;
    }

    /// <summary>
    /// Ends in "choose " so the mode's index can be appended; split on '|' into commands.
    /// </summary>
    const string NotificationMode = "nav|menu settings|item tabs 1|item list 2|choose ";

    [Fact]
    public void GotodateFromAnotherAppExpandsTheGivenDay()
    {
        AppDevice.StartFresh();
        var day = DateTime.Today.AddDays(-3);
        Run("menu add", "type description Report", "tap dayPicker",
            "date " + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "dialog positive", "menu menuItemDone");
        // The day 3 days back is collapsed, so its entry is not shown yet.
        Assert.DoesNotContain("Report", Device.Device.Screen());

        // Invariant culture keeps the digits of the Date extra in yyyyMMdd form.
        Run("intent zenvafen.workinghours.gotodate SplashActivity Date=" + day.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        AppDevice.WaitFor(() => Device.Device.Screen().Contains("Report"));
        Assert.StartsWith("== MainActivity ==", Device.Device.Screen());
        Assert.False(ListManager.GetWorkDayForDate(day)!.IsCollapsed);
    }

    [Fact]
    public void NotificationButtonsAWidgetRowAndTheStopShortcutWorkTheTimer()
    {
        AppDevice.StartFresh();
        var timer = DataManager.Current;
        Run("nav", "menu tasks", "tap fabAdd", "type projectText Client A", "menu save");
        Run((NotificationMode + "0").Split('|'));
        Run("home", "notification 1 notificationShownPlay");
        AppDevice.WaitFor(() => timer.IsWatchRunning);
        Assert.Contains("notificationShownStopButton", Shade());
        Run("launch", "back", "nav", "menu timeline", "item timelineList 1", "home", "notification 1 notificationShownStopButton");
        AppDevice.WaitFor(() => timer.IsWatchStopped);
        // The running unit's details, left open, now show its end, duration and break.
        Run("launch");
        Assert.Contains("endPicker:", Screen());
        Run("home");

        // Row 1 of the widget is Client A, so the second unit belongs to it.
        Run("widget add 250", "widget tap 1 btnPlay 1");
        AppDevice.WaitFor(() => timer.IsWatchRunning);
        Assert.Equal("Client A", DataManager.CurrentTimerUnit!.Project.Name);
        Run("shortcut stop");
        AppDevice.WaitFor(() => Device.Device.Screen().Contains("timer: Chronometer \"--:--\""));

        Assert.False(timer.IsWatchActive);
        // The notification started No task, the widget Client A.
        Assert.Equal(["No task", "Client A"], DatabaseHelper.AllWorkUnits.Values.OrderBy(x => x.WorkUnitId).Select(x => x.Project.Name));
        Assert.Equal(["Work started", "Work stopped", "Work started", "Work stopped"], Device.Device.Toasts.TakeLast(4));
    }

    [Fact]
    public void NotificationFollowsItsModeAndThePeriodicJobRefreshesItOnANewDay()
    {
        AppDevice.StartFresh();
        Assert.Equal("== notifications ==", Shade());
        Run((NotificationMode + "0").Split('|'));
        Assert.Contains("\"Start timer\"", Shade());
        Run("item list 2", "choose 4", "back", "tap startFab");
        Thread.Sleep(1100);
        Run("tap stopFab");
        Assert.Equal("== notifications ==", Shade());

        Run((NotificationMode + "0").Split('|'));
        Run("home");
        Assert.Contains("s today)", Shade());
        // Midnight passes: today's work becomes yesterday's, the last refresh a day old.
        Device.Device.Main.Invoke(() =>
        {
            var unit = DatabaseHelper.AllWorkUnits.Values.Single();
            unit.Start = unit.Start.AddDays(-1);
            unit.End = unit.End.AddDays(-1);
            DatabaseHelper.Db.Update(unit);
            Settings.LastNotificationRefresh = Settings.LastNotificationRefresh.AddDays(-1);
        });
        Run("job 123");
        // The refresh runs in the background, so this waits up to 10 s for the notification to
        // change.
        Assert.True(SpinWait.SpinUntil(() => Shade().Contains("\"Start timer\""), 10000));
    }

    [Fact]
    public void NotificationModesHideItByTimerStateAndTodaysWork()
    {
        AppDevice.StartFresh();
        var timer = DataManager.Current;
        // OnWeekdays hides the notification only on Saturday and Sunday, so the expected value
        // follows the real day.
        var weekend = DateTime.Today.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;
        bool[] Hidden() => new[] { "Never", "WhenActive", "OnWorkdays", "OnWeekdays", "Always" }.Select(mode =>
        {
            Settings.NotificationMode = mode;
            return Helper.ShouldCancelNotification;
        }).ToArray();
        Device.Device.Main.Invoke(() =>
        {
            Assert.Equal([true, true, true, weekend, false], Hidden());
            timer.StartWatch();
            timer.PauseWatch();
            Assert.Equal([true, false, false, weekend, false], Hidden());
            timer.StopWatch();
            // Stopped again, WhenActive hides it, while OnWorkdays keeps showing it now that today
            // has work.
            Assert.Equal([true, true, false, weekend, false], Hidden());
        });
    }

    [Theory]
    [InlineData(11, 5, false, true)]
    [InlineData(9, 5, false, false)]
    [InlineData(11, 3, false, false)]
    [InlineData(200, 169, false, false)]
    [InlineData(11, 5, true, false)]
    public void ForgottenTimerPromptNeedsTenHoursRunningAndTheAppClosedFourHoursToSevenDaysAgo(int runHours, int closedHoursAgo, bool paused, bool prompt)
    {
        AppDevice.StartFresh();
        Device.Device.Main.Invoke(() =>
        {
            DataManager.Current.StartWatch(time: DateTime.Now.AddHours(-runHours));
            if (paused)
                DataManager.Current.PauseWatch();
            // The closed time is in UTC while the start is local.
            Settings.AppClosedTime = DateTime.UtcNow.AddHours(-closedHoursAgo);
            Helper.CheckRunningTimer();
        });
        Assert.Equal(prompt, Device.Device.Dialogs.Count > 0);
    }

    [Fact]
    public void OutsideActionsNeedProToggleOnResumeStopAtThePauseAndOpenTheUnitWithGoToDetails()
    {
        AppDevice.StartFresh();
        var timer = DataManager.Current;
        Device.Device.Main.Invoke(() =>
        {
            IapHelper.IsProVersion = false; // the trial has ended
            NotificationTimerReceiver.HandleInteraction(Application.Context, new Intent("start"));
        });
        AppDevice.WaitFor(() => Device.Device.Toasts.LastOrDefault() == "This needs the pro version.");
        Assert.False(timer.IsWatchActive);

        Device.Device.Main.Invoke(() =>
        {
            IapHelper.IsProVersion = true;
            // With GoToDetails, starting from outside opens the unit's details.
            Settings.GoToDetails = true;
            timer.StartStopFromBackground(WatchAction.Resume, null);
            Assert.True(timer.IsWatchRunning);
        });
        AppDevice.WaitFor(() => Device.Device.Top is WorkUnitActivity);
        var details = Device.Device.Top;
        // A second Resume while running pauses the timer.
        Device.Device.Main.Invoke(() => timer.StartStopFromBackground(WatchAction.Resume, null));
        Assert.True(timer.IsPaused);
        Thread.Sleep(2100);
        Device.Device.Main.Invoke(() => timer.StartStopFromBackground("stop", null));

        var unit = Assert.Single(DatabaseHelper.AllWorkUnits.Values);
        // Stopping while paused ends the unit when the pause began, not 2 s later.
        Assert.InRange(unit.End - unit.Start, TimeSpan.Zero, TimeSpan.FromSeconds(1));
        AppDevice.WaitFor(() => Device.Device.Top is WorkUnitActivity shown && shown != details);
        Assert.Contains("durationPicker", Device.Device.Screen());
    }
}
