/*
 * Describes one session or break over an absolute range of seconds. Its pixel size, drawn progress
 * and remaining-time text all derive from that range.
 */
using MeltaRo;

namespace WorkingHours;

internal sealed class PomodoroItem : ObservableBase
{
    public PomodoroItem(PomodoroItemType type, int start, int end, int progress)
    {
        Type = type;
        MinimumSeconds = start;
        MaximumSeconds = end;
        DurationSeconds = end - start;
        ProgressSeconds = progress;
    }

    public PomodoroItemType Type { get; }

    public int MinimumSeconds { get; }

    public int MaximumSeconds { get; }

    public int DurationSeconds { get; }

    public int ProgressSeconds { get; set; }

    public int HeightPx => Type == PomodoroItemType.Break ? 4 : 5;

    /// <summary>
    /// One pixel per 30 seconds, so a 1500 s item is 50 px wide.
    /// </summary>
    public double WidthPx => DurationSeconds / 30d;

    /// <summary>
    /// Capped at the duration so overrun never draws past WidthPx.
    /// </summary>
    public double ProgressPx => Math.Min(DurationSeconds, RelativeProgressSeconds) / 30d;

    /// <summary>
    /// Example: start 1500, progress 1800 gives 300.
    /// </summary>
    public int RelativeProgressSeconds => ProgressSeconds - MinimumSeconds;

    public string RemainingDurationString
    {
        get
        {
            var dur = TimeSpan.FromSeconds(DurationSeconds - RelativeProgressSeconds);
            // TotalMinutes keeps 4500 s as 75:00 instead of wrapping at an hour.
            return $"{(int)dur.TotalMinutes:00}:{dur.Seconds:00}";
        }
    }

    public bool AlertScheduled { get; set; }
}
