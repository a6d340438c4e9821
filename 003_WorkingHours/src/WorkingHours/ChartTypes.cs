/*
 * Plain data holders for the chart: a date range plus, per series, daily hours and earnings.
 */
namespace WorkingHours;

internal sealed class AnalyticsData
{
  public DateTime Start { get; set; }
  public DateTime End { get; set; }
  /// <summary>
  /// When true, the chart draws one tick per month instead of per day.
  /// </summary>
  public bool ShowMonths { get; set; }
  public List<DiagramData> DiagramData { get; set; }
}

internal sealed class DiagramData
{
  public AnalyticsInfo AnalyticsInfo { get; set; }
  public List<DayData> Days { get; set; }
}

internal sealed class DayData
{
  public DateTimeOffset Day { get; set; }
  public double Hours { get; set; }
  public double Earnings { get; set; }
}
