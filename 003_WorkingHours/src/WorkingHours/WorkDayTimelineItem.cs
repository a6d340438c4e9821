namespace WorkingHours;

/// <summary>
/// A bar of a work day's timeline; start and width are fractions of the period.
/// </summary>
internal sealed class WorkDayTimelineItem
{
    public float Start { get; set; }
    public float Width { get; set; }
    public System.Drawing.Color Color { get; set; }
}
