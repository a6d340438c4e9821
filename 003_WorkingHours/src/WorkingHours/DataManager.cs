using System.Globalization;
using MeltaRo;

namespace WorkingHours;

/// <summary>
/// The timer. The running unit is the one whose End is DateTime.MinValue; its Duration holds the
/// time up to its last pause. The database settings WatchStarted and WatchPaused hold the UTC ticks
/// of the last start or resume while it runs, and of the pause while it is paused.
/// </summary>
internal sealed class DataManager : ObservableBase
{
    static DataManager? current;
    public static DataManager Current => current ??= new();

    DataManager() => Init();

    public static WorkUnit? CurrentTimerUnit { get; set; }

    public bool IsWatchActive => CurrentTimerUnit != null;
    public bool IsWatchRunning => IsWatchActive && DatabaseHelper.GetSetting(DatabaseHelper.WatchStartedKey) != null;
    public bool IsPaused => IsWatchActive && !IsWatchRunning;
    public bool IsWatchStopped => !IsWatchActive;

    /// <summary>
    /// Finds the running unit again, as after the database changed.
    /// </summary>
    public void Init()
    {
        CurrentTimerUnit = DatabaseHelper.AllWorkUnits.Values.FirstOrDefault(x => x.IsCurrentTimer);
        RaiseWatchChanged();
    }

    static DateTime? Stamp(string key) => DatabaseHelper.GetSetting(key) is { } ticks ? new DateTime(long.Parse(ticks, CultureInfo.InvariantCulture), DateTimeKind.Utc) : null;

    static void SetStamps(DateTime? started, DateTime? paused)
    {
        DatabaseHelper.UpdateSetting(DatabaseHelper.WatchStartedKey, started?.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));
        DatabaseHelper.UpdateSetting(DatabaseHelper.WatchPausedKey, paused?.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The time since the last start or resume, while running.
    /// </summary>
    public static TimeSpan GetWatchElapsed() => Stamp(DatabaseHelper.WatchStartedKey) is { } started ? DateTime.UtcNow - started : TimeSpan.Zero;

    public static TimeSpan GetDurationToday() => new(DatabaseHelper.AllWorkUnits.Values.Where(x => x.Start.Date == DateTime.Today).Sum(x => x.DurationWithTimer.Ticks));

    public static bool HasWorkedToday => DatabaseHelper.AllWorkUnits.Values.Any(x => x.Start.Date == DateTime.Today);

    /// <summary>
    /// Resumes a paused timer or starts a new unit; a task other than the active timer's stops
    /// that one first. With the focus session tied to the timer, a session starts too.
    /// </summary>
    public void StartWatch(int? projectId = null, string? title = null, string? details = null, DateTime? time = null)
    {
        var now = time ?? DateTime.Now;
        if (IsWatchActive && projectId != null && projectId != CurrentTimerUnit!.ProjectId)
            StopWatch(time: now);
        if (IsPaused)
            SetStamps(now, null);
        else if (IsWatchStopped)
        {
            SetStamps(now, null);
            DatabaseHelper.AddUpdateWorkUnit(CurrentTimerUnit = WorkUnit.CreateNew(now, DateTime.MinValue, TimeSpan.Zero, projectId, title, details), false);
        }
        if (Settings.PomodoroSyncWithTimer && FocusSessionManager.Current.IsStopped)
            FocusSessionManager.Current.Start();
        WatchChanged(CurrentTimerUnit);
    }

    public void PauseWatch(DateTime? time = null)
    {
        if (!IsWatchRunning)
            return;
        var now = time ?? DateTime.Now;
        AddElapsed(now);
        SetStamps(null, now);
        DatabaseHelper.AddUpdateWorkUnit(CurrentTimerUnit!, false);
        WatchChanged(CurrentTimerUnit);
    }

    /// <summary>
    /// Ends the unit at time, or now; a paused one at its pause. A focus session tied to the timer
    /// stops with it.
    /// </summary>
    public void StopWatch(bool isLocationStop = false, bool isInBackground = false, DateTime? time = null, bool saveNavigationState = false)
    {
        if (CurrentTimerUnit is not { } unit)
            return;
        var end = time ?? Stamp(DatabaseHelper.WatchPausedKey)?.ToLocalTime() ?? DateTime.Now;
        if (IsWatchRunning)
            AddElapsed(end);
        unit.End = (end < unit.Start ? unit.Start : end).Trim(TimeSpan.TicksPerSecond);
        SetStamps(null, null);
        CurrentTimerUnit = null;
        DatabaseHelper.AddUpdateWorkUnit(unit, false);
        if (Settings.PomodoroSyncWithTimer)
            FocusSessionManager.Current.Stop(syncTimers: false);
        WatchChanged(unit);
    }

    public void StopTimerAndCheckNags()
    {
        StopWatch();
        Helper.CheckNags();
    }

    /// <summary>
    /// Starts a new timer on the unit's task, description, details and tags.
    /// </summary>
    public void ResumeWork(WorkUnit unit)
    {
        StopWatch();
        StartWatch(unit.ProjectId, unit.Description, unit.Details);
        DatabaseHelper.AddTagsFromExistingWorkUnit(CurrentTimerUnit!, unit);
    }

    /// <summary>
    /// From the notification, widget and shortcuts: "start", "pause" or "stop".
    /// </summary>
    public void StartStopFromBackground(string action, Dictionary<string, string>? args)
        => StartStopFromBackground(action switch { "start" => WatchAction.Start, "pause" => WatchAction.Pause, _ => WatchAction.Stop }, args);

    /// <summary>
    /// An action from outside the app; args["project"] is the task to start. Resume toggles
    /// between pause and run. With GoToDetails the unit opens afterwards.
    /// </summary>
    public void StartStopFromBackground(WatchAction action, Dictionary<string, string>? args)
    {
        int? projectId = args?.GetValueOrDefault("project") is { } id ? int.Parse(id, CultureInfo.InvariantCulture) : null;
        var unit = CurrentTimerUnit;
        if (action == WatchAction.Stop)
            StopWatch(isInBackground: true);
        else if (action == WatchAction.Pause || action == WatchAction.Resume && IsWatchRunning)
            PauseWatch();
        else
            StartWatch(projectId);
        if (Settings.GoToDetails && (CurrentTimerUnit ?? unit) is { } shown)
        {
            var context = Application.Context;
            MainActivity.GetStackBuilder(context).AddNextIntent(WorkUnitActivity.GetIntent(context, shown.WorkUnitId)).StartActivities();
        }
    }

    void AddElapsed(DateTime until)
    {
        var elapsed = until.ToUniversalTime() - Stamp(DatabaseHelper.WatchStartedKey)!.Value;
        if (elapsed > TimeSpan.Zero)
            CurrentTimerUnit!.Duration = (CurrentTimerUnit.Duration + elapsed).Trim(TimeSpan.TicksPerSecond);
    }

    void WatchChanged(WorkUnit? unit)
    {
        unit?.NotifyChanged(nameof(WorkUnit.IsCurrentTimer));
        RaiseWatchChanged();
        Helper.ReflectWatchChanges(unit);
    }

    void RaiseWatchChanged()
    {
        RaisePropertyChanged(nameof(IsWatchActive));
        RaisePropertyChanged(nameof(IsWatchRunning));
        RaisePropertyChanged(nameof(IsWatchStopped));
        RaisePropertyChanged(nameof(IsPaused));
    }
}
