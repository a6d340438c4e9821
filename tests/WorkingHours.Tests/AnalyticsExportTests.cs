using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Xunit;
using static WorkingHours.Tests.AppDevice;

namespace WorkingHours.Tests;

/// <summary>
/// Analytics and export: jobs 9 and 10 through the device, then the rules of the chart's buckets,
/// the CSV's grouping and columns and the invoice's sums.
/// </summary>
public class AnalyticsExportTests
{
    /// <summary>
    /// Client A at 50 and Client B at 80 an hour (in the region's currency, or the one given), a tag
    /// Urgent; on 2 March 2026 Client A 9-11 and Client B 13-14:30, both Urgent, on 4 March Client A 10-13.
    /// </summary>
    static List<WorkUnit> Seed(string? currency = null) => Device.Device.Main.Invoke(() =>
    {
        Project NewTask(string name, double rate)
        {
            var task = Project.CreateNew();
            (task.Name, task.HourlyRate, task.Currency) = (name, rate, currency ?? task.Currency);
            DatabaseHelper.AddUpdateProject(task);
            return task;
        }
        var (a, b, urgent) = (NewTask("Client A", 50), NewTask("Client B", 80), Tag.CreateNew());
        urgent.Value = "Urgent";
        DatabaseHelper.AddUpdateTag(urgent);
        WorkUnit Unit(Project task, int day, int hour, double hours, bool tagged)
        {
            var start = new DateTime(2026, 3, day, hour, 0, 0);
            var unit = DatabaseHelper.AddUpdateWorkUnit(WorkUnit.CreateNew(start, start.AddHours(hours), TimeSpan.FromHours(hours), task.ProjectId));
            if (tagged)
                urgent.AddToWorkUnits([unit]);
            return unit;
        }
        return new List<WorkUnit> { Unit(a, 2, 9, 2, true), Unit(b, 2, 13, 1.5, true), Unit(a, 4, 10, 3, false) };
    });

    [Fact]
    public void TheLegendSumsEachTaskAndTheTotalOnlyTheTickedOnes()
    {
        AppDevice.StartFresh();
        Seed("€");
        Run("nav", "menu analytics", "tap dateRangePicker", "tap durationPicker", "choose 14", "dialog positive");
        Assert.Contains("0: Client A: 5 h (checked)\n        1: Client B: 1 h 30 min (checked)\n        2: Total: 6 h 30 min (checked)", Screen());

        Run("item legend 1");
        Assert.Contains("1: Client B: 1 h 30 min\n        2: Total: 5 h (checked)", Screen());

        Run("tap moneyBtn", "tap customersBtn");
        // A tag's sum is in its units' currency.
        Assert.Contains("0: Urgent: €220.00 (checked)\n        1: Total: €220.00 (checked)", Screen());
    }

    [Fact]
    public void AFingerHeldOnTheChartDrawsThatDaysTrackballUntilLifted()
    {
        AppDevice.StartFresh();
        Seed();
        var png = Path.Combine(AppDevice.NewDir(), "chart.png");
        // The chart's three days are 2 to 4 March: a row of pixels across the bar of 4 March, in the right third.
        string BarOf4March()
        {
            Run($"png chart {png}");
            using var chart = SkiaSharp.SKBitmap.Decode(png);
            return string.Concat(Enumerable.Range(chart.Width * 2 / 3, chart.Width / 3).Select(x => chart.GetPixel(x, chart.Height * 3 / 5)));
        }
        Run("nav", "menu analytics", "tap dateRangePicker", "tap durationPicker", "choose 14", "dialog positive");
        var untouched = BarOf4March();

        Run("touch chart 300 100");
        Assert.NotEqual(untouched, BarOf4March());
        Run("lift");
        Assert.Equal(untouched, BarOf4March());
    }

    [Fact]
    public void AnXlsxExportByDayAndTaskHoldsARowPerGroupAndATotalRow()
    {
        AppDevice.StartFresh();
        Seed();
        var file = Path.Combine(AppDevice.NewDir(), "out.xlsx");
        Run("nav", "menu export", "tap export_ok_button");
        Assert.Equal("No work units to export", Device.Device.Toasts.Last());

        Run("tap export_timespan_box", "tap durationPicker", "choose 14", "dialog positive",
            "tap grouping_box_1", "choose 2", "tap grouping_box_2", "choose 3", "tap export_ok_button");
        AppDevice.WaitFor(() => Screen().Contains("0: Save to file"));
        Run("choose 0", $"pick {file}");
        AppDevice.WaitFor(() => Device.Device.Toasts.Last() == "Export saved");

        XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        using var zip = ZipFile.OpenRead(file);
        var cells = XDocument.Load(zip.GetEntry("xl/worksheets/sheet1.xml")!.Open()).Descendants(ns + "c")
            .ToDictionary(c => (string)c.Attribute("r")!, c => c.Value);
        string Row(int row, string columns = "ABCDEFGHI") => string.Join("|", columns.Select(c => cells.GetValueOrDefault($"{c}{row}")));
        DateTime Date(string cell) => DateTime.FromOADate(double.Parse(cells[cell], System.Globalization.CultureInfo.InvariantCulture));

        Assert.Equal("Day|Start|End|Task|Description|Duration|Break|Earnings|Tags", Row(1));
        Assert.Equal("Client A||2 h|0 s|100|Urgent", Row(2, "DEFGHI"));
        Assert.Equal("Client B||1 h 30 min|0 s|120|Urgent", Row(3, "DEFGHI"));
        Assert.Equal("Client A||3 h|0 s|150|", Row(4, "DEFGHI"));
        Assert.Equal([new(2026, 3, 2), new(2026, 3, 2, 13, 0, 0), new(2026, 3, 2, 14, 30, 0), new(2026, 3, 4, 13, 0, 0)],
            new[] { "A3", "B3", "C3", "C4" }.Select(Date));
        Assert.DoesNotContain("A5", cells.Keys);
        Assert.Equal("Total|||||6 h 30 min|0 s|370|", Row(6));
    }

    [Fact]
    public void GetDataBucketsByDayUpTo31DaysApartAndByMonthBeyond()
    {
        AppDevice.Start(AppDevice.NewDir());
        Seed();
        List<(string Name, DateTimeOffset[] Days, double[] Hours)> Series(DateTime start, DateTime end, ChartType type) => Device.Device.Main.Invoke(() =>
        {
            (Settings.CustomTimeSpanStart, Settings.CustomTimeSpanEnd, Settings.AnalyticsChartType) = (start, end, type);
            var data = AnalyticsHelper.GetData(AnalyticsHelper.UpdateProjectsSum(AnalyticsHelper.GetDataSourceForAnalytics()));
            return data.DiagramData.Select(x => (x.AnalyticsInfo.Name, x.Days.Select(y => y.Day).ToArray(), x.Days.Select(y => y.Hours).ToArray())).ToList();
        });

        var days = Series(new(2026, 3, 1), new(2026, 3, 5), ChartType.Lines);
        Assert.Equal(["Client A", "Client B", "Total"], days.Select(x => x.Name));
        Assert.Equal(Enumerable.Range(1, 5).Select(d => new DateTimeOffset(new DateTime(2026, 3, d))), days[0].Days);
        Assert.Equal([0, 2, 0, 3, 0], days[0].Hours);
        Assert.Equal([0, 1.5, 0, 0, 0], days[1].Hours);
        Assert.Equal([0, 3.5, 0, 3, 0], days[2].Hours);

        Assert.Equal(32, Series(new(2026, 3, 1), new(2026, 4, 1), ChartType.Bars).Single(x => x.Name == "Client A").Hours.Length);
        var months = Series(new(2026, 2, 15), new(2026, 4, 2), ChartType.Bars);
        Assert.Equal(["Client A", "Client B"], months.Select(x => x.Name));
        Assert.Equal([new DateTimeOffset(new DateTime(2026, 2, 1)), new DateTimeOffset(new DateTime(2026, 3, 1)), new DateTimeOffset(new DateTime(2026, 4, 1))], months[0].Days);
        Assert.Equal([0, 5, 0], months[0].Hours);
        Assert.Equal([0, 1.5, 0], months[1].Hours);
    }

    [Theory]
    [InlineData(ExportGrouping.Tasks, ExportGrouping.None, false,
        "Task,Description,Duration,Break,Earnings,Tags,\nClient A,,05:00,00:00,¤250.00,Urgent,\nClient B,,01:30,00:00,¤120.00,Urgent,\n\nTotal,,06:30,00:00,¤370.00,\n")]
    [InlineData(ExportGrouping.Tags, ExportGrouping.WorkDays, false,
        "Tag,Day,Start,End,Description,Duration,Break,Earnings,Tasks,\nUrgent,03/02/2026,09:00,14:30,,03:30,00:00,¤220.00,\"Client A, Client B\",\n\nTotal,,,,,03:30,00:00,¤220.00,\n")]
    [InlineData(ExportGrouping.None, ExportGrouping.Tasks, true,
        "Day,Start,End,Description,Duration (Hours),Duration (Minutes),Break (Hours),Break (Minutes),Earnings,Task,Tags,\n" +
        "03/02/2026,09:00,11:00,,2,0,0,0,¤100.00,Client A,Urgent,\n03/02/2026,13:00,14:30,,1,30,0,0,¤120.00,Client B,Urgent,\n" +
        "03/04/2026,10:00,13:00,,3,0,0,0,¤150.00,Client A,,\n\nTotal,,,,6,30,0,0,¤370.00,\n")]
    public async Task CsvExportGroupsInTwoLevelsAndDropsTheColumnsAGroupingHolds(ExportGrouping first, ExportGrouping second, bool split, string csv)
    {
        AppDevice.Start(AppDevice.NewDir());
        var units = Seed();
        var bytes = await Device.Device.Main.Invoke(() =>
        {
            (Settings.Format, Settings.Grouping, Settings.Grouping2, Settings.SplitDuration, Settings.ExportTimeSpanFormat) = (1, (int)first, (int)second, split, 4);
            Settings.ExportProject = true;
            return ExportHelper.ExportAsync(units);
        });
        Assert.Equal(csv, Encoding.UTF8.GetString(bytes));
    }

    [Fact]
    public void TheInvoiceHasAPositionPerTaskWithItsHoursAndEarnings()
    {
        AppDevice.Start(AppDevice.NewDir());
        var units = Seed();
        var json = JsonDocument.Parse(Device.Device.Main.Invoke(() => InvoiceHelper.GetInvoiceJson(units))!).RootElement;
        Assert.Equal("2026-03-02T00:00:00 2026-03-04T00:00:00", $"{json.GetProperty("Start")} {json.GetProperty("End")}");
        Assert.Equal(["Client A 5 250 ¤", "Client B 1.5 120 ¤"], json.GetProperty("Positions").EnumerateArray()
            .Select(x => $"{x.GetProperty("Description")} {x.GetProperty("Hours")} {x.GetProperty("Amount")} {x.GetProperty("Currency")}"));
    }
}
