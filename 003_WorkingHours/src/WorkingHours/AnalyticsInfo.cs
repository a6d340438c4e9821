using MeltaRo;

namespace WorkingHours;

/// <summary>
/// A row of the chart legend and a series of the chart: one task or tag, or, without either, the
/// total of all.
/// </summary>
internal sealed class AnalyticsInfo : ObservableBase
{
    readonly Project? project;
    readonly Tag? tag;

    public AnalyticsInfo(Project? project) => this.project = project;

    public AnalyticsInfo(Tag? tag) => this.tag = tag;

    public bool IsTotal => project == null && tag == null;
    public bool IsSelected { get; set; } = true;
    bool relevant;
    /// <summary>
    /// Whether the item has something to show in the period; the total always has.
    /// </summary>
    public bool IsRelevant { get => relevant || IsTotal; set => relevant = value; }
    /// <summary>
    /// The formatted sum with its separator, e.g. ": 5 h".
    /// </summary>
    public string Sum { get; set; } = "";
    public string Name => project?.Name ?? tag?.Value ?? Localized.L("Total");
    public string Info => Name + Sum;
    /// <summary>
    /// A task's own currency; a tag's that of its units in the period; the total has none of its own.
    /// </summary>
    public string? Currency => tag != null ? Helper.GetCurrency(GetWorkUnits(Settings.CustomTimeSpanStart, Settings.CustomTimeSpanEnd)) : project?.Currency;
    public System.Drawing.Color Color => project?.SystemColor ?? tag?.SystemColor ?? System.Drawing.Color.Gray;

    /// <summary>
    /// The item's units that start on a day from start to end and pass the filter.
    /// </summary>
    public IEnumerable<WorkUnit> GetWorkUnits(DateTime start, DateTime end)
        => (project?.WorkUnits ?? DatabaseHelper.AllWorkUnits.Values.Where(x => tag == null || x.Tags.Any(y => y.TagId == tag.TagId)))
            .Where(x => x.Start.Date >= start.Date && x.Start.Date <= end.Date && ListManager.AppliesFilter(x));
}
