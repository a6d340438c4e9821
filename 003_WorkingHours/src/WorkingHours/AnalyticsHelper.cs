/*
 * Turns the analytics time range and data type stored in Settings into per-item sums, chart series
 * and interval labels. AdaptTimeSpan and JumpToNextPreviousInterval write CustomTimeSpanStart and
 * CustomTimeSpanEnd, and every other method reads that range back from Settings, so the range must
 * be set before sums or chart data are computed. GetDataSourceForAnalytics builds the item list.
 * UpdateProjectsSum fills each item's sum text and relevance and then the total's. GetData groups
 * the selected, relevant items' work units into day or month buckets for the diagram.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MeltaRo;

namespace WorkingHours
{
    static class AnalyticsHelper
    {
        /// <summary>
        /// Changes the items in place and returns a filtered copy, so callers must use the returned
        /// list to drop items with nothing in the current range.
        /// </summary>
        public static List<AnalyticsInfo> UpdateProjectsSum(List<AnalyticsInfo> data)
        {
            var start = Settings.CustomTimeSpanStart;
            var end = Settings.CustomTimeSpanEnd;

            foreach (var project in data.Where(x => !x.IsTotal))
            {
                var workunits = project.GetWorkUnits(start, end);
                // Duration mode sums DurationWithTimer ticks into one TimeSpan, and the item is
                // relevant only if that sum is above zero.
                if (Settings.AnalyticsDataType == DataType.Duration)
                {
                    var sum = new TimeSpan(workunits.Sum(x => x.DurationWithTimer.Ticks));
                    project.Sum = ": " + Helper.FormatTimeSpan(sum);
                    project.IsRelevant = sum > TimeSpan.Zero;
                }
                else
                {
                    var sum = Helper.FormatWage(workunits.Sum(x => x.Wage), project.Currency, false);
                    // An empty formatted wage stays empty, without the ": " prefix, and marks the
                    // item irrelevant.
                    project.Sum = sum == "" ? "" : ": " + sum;
                    project.IsRelevant = sum != "";
                }
                // Raised by hand after Sum and IsRelevant change, so listeners bound to Info see
                // the new text.
                project.RaisePropertyChanged("Info");
            }
            // Must run after the loop, because the total only sums items whose IsRelevant was just
            // recomputed.
            UpdateTotalProjectSum(data);
            // The total item is always kept: IsRelevant is always true for it.
            return data.Where(x => x.IsRelevant).ToList();
        }

        /// <summary>
        /// Expects an IsTotal item in the list. Its sum covers only items that are selected,
        /// relevant and not the total, and any data type other than Duration or Revenue throws.
        /// </summary>
        public static void UpdateTotalProjectSum(List<AnalyticsInfo> projects)
        {
            var start = Settings.CustomTimeSpanStart;
            var end = Settings.CustomTimeSpanEnd;
            var workUnits = projects.Where(x => !x.IsTotal && x.IsSelected && x.IsRelevant).SelectMany(x => x.GetWorkUnits(start, end));
            var totalProjectItem = projects.Find(x => x.IsTotal);
            totalProjectItem.Sum = ": " + (
                Settings.AnalyticsDataType switch
                {
                    DataType.Duration => Helper.FormatTimeSpan(new TimeSpan(workUnits.Sum(x => x.DurationWithTimer.Ticks))),
                    DataType.Revenue => Helper.GetWageSumFormatted(workUnits),
                    _ => throw new NotImplementedException()
                });
            totalProjectItem.RaisePropertyChanged("Info");
        }

        public static AnalyticsData GetData(List<AnalyticsInfo> data)
        {
            // Times are cut to midnight so the range and the buckets compare by calendar day.
            var start = Settings.CustomTimeSpanStart.Date;
            var end = Settings.CustomTimeSpanEnd.Date;
            // Ranges whose end lies more than 31 days after the start are bucketed by month instead
            // of by day; a 32-day range (start to end 31 days apart) still shows days.
            bool showMonths = (end - start).TotalDays > 31;
            // The total item gets its own series only in line charts. Every other item contributes
            // just its own work units.
            var diagramData = data.Where(x => x.IsSelected && x.IsRelevant && (!x.IsTotal || Settings.AnalyticsChartType == ChartType.Lines))
                .Select(dataItem =>
                {
                    IEnumerable<AnalyticsInfo> projs = new[] { dataItem };
                    if (dataItem.IsTotal)
                    {
                        // The total's series takes every selected item except itself; unlike the
                        // filter above, IsRelevant is not checked here.
                        projs = data.Where(x => x.IsSelected).Except(projs);
                    }

                    var diaItem = new DiagramData
                    {
                        AnalyticsInfo = dataItem,
                        Days = projs
                        .SelectMany(pi => pi.GetWorkUnits(start, end))
                        .GroupBy(x => showMonths ? x.Start.StartOfMonth() : x.Start.Date)
                        .OrderBy(x => x.Key)
                        .Select(x => new DayData
                        {
                            Day = x.Key,
                            Earnings = x.Sum(y => y.Wage),
                            Hours = new TimeSpan(x.Sum(y => y.DurationWithTimer.Ticks)).TotalHours
                        }).ToList()
                    };
                    // Fills gaps so the list has one entry per day or month from start to end. For
                    // example, with Jan 1–3 and work only on Jan 2, the list [Jan 2] gets Jan 1
                    // inserted at 0, keeps Jan 2 at 1, and appends Jan 3 at 2.
                    var t = showMonths ? start.StartOfMonth() : start.Date;
                    int i = 0;
                    while (t <= end)
                    {
                        // A bucket is missing when the list ends before index i or holds a later
                        // key there. Inserting at i keeps index i in step with t.
                        if (diaItem.Days.Count <= i || diaItem.Days[i].Day.Date > t)
                        {
                            diaItem.Days.Insert(i, new DayData { Day = t });
                        }

                        t = showMonths ? t.AddMonths(1) : t.AddDays(1);
                        i++;
                    }
                    return diaItem;
                }).ToList();
            return new AnalyticsData() { DiagramData = diagramData, Start = start, End = end, ShowMonths = showMonths };
        }

        /// <summary>
        /// Quarters come from (Month + 2) / 3, so May gives (5 + 2) / 3 = 2, shown as Q2. Custom
        /// and rolling ranges show both end dates.
        /// </summary>
        public static string GetCurrentIntervalText()
        {
            var start = Settings.CustomTimeSpanStart;
            var end = Settings.CustomTimeSpanEnd;
            return Settings.AnalyticsTimespan switch
            {
                GraphTimeSpan.Today or GraphTimeSpan.Yesterday => start.ToShortDateStringFixed(),
                GraphTimeSpan.ThisWeek or GraphTimeSpan.LastWeek => Localized.L("Week") + " " + GetWeekOfYear(start),
                GraphTimeSpan.ThisMonth or GraphTimeSpan.LastMonth => start.ToMonthYearStringFixed(),
                GraphTimeSpan.ThisQuarter or GraphTimeSpan.LastQuarter => "Q" + ((start.Month + 2) / 3).ToString() + " " + start.Year.ToString(),
                GraphTimeSpan.ThisYear or GraphTimeSpan.LastYear => start.Year.ToString(),
                _ => start.ToShortDateStringFixed() + " - " + end.ToShortDateStringFixed(),
            };
        }

        /// <summary>
        /// With a Monday week start, ISO 8601 week numbers and the ISO year are used, so early
        /// January can show as week 52 or 53 of the prior year. Any other first day uses the
        /// culture calendar with the first-four-day rule and the plain calendar year.
        /// </summary>
        static string GetWeekOfYear(DateTime date)
        {
            if (Settings.FirstDayOfWeek == DayOfWeek.Monday)
            {
                return ISOWeek.GetWeekOfYear(date).ToString() + " " + ISOWeek.GetYear(date);
            }
            return Tools.CurrentCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, Settings.FirstDayOfWeek).ToString() + " " + date.Year.ToString();
        }

        /// <summary>
        /// i is the number of intervals to move, negative to go back. Preset ranges are realigned
        /// to their week, month, quarter or year, and other ranges move by their own length.
        /// </summary>
        public static void JumpToNextPreviousInterval(int i)
        {
            var start = Settings.CustomTimeSpanStart;
            var end = Settings.CustomTimeSpanEnd;
            var timespan = Settings.AnalyticsTimespan;
            try
            {
                if (timespan is GraphTimeSpan.ThisWeek or GraphTimeSpan.LastWeek)
                {
                    start = Helper.StartOfWeek(start).AddDays(7 * i);
                    end = start.AddDays(6);
                }
                else if (timespan is GraphTimeSpan.ThisMonth or GraphTimeSpan.LastMonth)
                {
                    start = start.StartOfMonth().AddMonths(i);
                    end = start.AddMonths(1).AddDays(-1);
                }
                else if (timespan is GraphTimeSpan.ThisQuarter or GraphTimeSpan.LastQuarter)
                {
                    start = start.StartOfQuarter().AddMonths(3 * i);
                    end = start.AddMonths(3).AddDays(-1);
                }
                else if (timespan is GraphTimeSpan.ThisYear or GraphTimeSpan.LastYear)
                {
                    start = start.StartOfYear().AddYears(i);
                    end = start.AddYears(1).AddDays(-1);
                }
                else if (timespan is GraphTimeSpan._12Months)
                {
                    // The 12-month window moves a whole year and keeps its month start.
                    start = start.StartOfMonth().AddYears(i);
                    end = start.AddYears(1).AddDays(-1);
                }
                else
                {
                    // Length counts both ends: a 7-day range has end − start = 6 days, so i = 1
                    // shifts both ends by 7 days.
                    var days = ((end - start).TotalDays + 1) * i;
                    start = start.AddDays(days);
                    end = end.AddDays(days);
                }
            }
            catch (ArgumentOutOfRangeException)
            { }

            // Date arithmetic past DateTime's limits throws ArgumentOutOfRangeException, which is
            // swallowed, so any values assigned before it stay. This check then keeps start from
            // lying after end.
            if (start > end)
            {
                start = end;
            }

            Settings.CustomTimeSpanStart = start;
            Settings.CustomTimeSpanEnd = end;
        }

        /// <summary>
        /// Builds one item per project or tag that passes its filter, plus one extra item built
        /// from null. The cast picks which constructor overload receives the null. Other data
        /// sources throw.
        /// </summary>
        public static List<AnalyticsInfo> GetDataSourceForAnalytics()
        {
            IEnumerable<AnalyticsInfo> data = Settings.AnalyticsDataSource switch
            {
                DataSource.Tasks => DatabaseHelper.Projects.Where(x => x.IsInFilter).Select(x => new AnalyticsInfo(x)).Append(new((Project)null)),
                DataSource.Tags => DatabaseHelper.Tags.Where(x => x.IsInFilter).Select(x => new AnalyticsInfo(x)).Append(new((Tag)null)),
                _ => throw new NotImplementedException()
            };
            return data.ToList();
        }

        /// <summary>
        /// Recomputes the stored range from the preset, relative to today. Custom returns early and
        /// keeps the user's range, and an unknown preset throws.
        /// </summary>
        public static void AdaptTimeSpan()
        {
            DateTime start, end;
            var time = Settings.AnalyticsTimespan;
            if (time == GraphTimeSpan.Today)
            {
                start = end = DateTime.Today;
            }
            else if (time == GraphTimeSpan.Yesterday)
            {
                start = end = DateTime.Today.AddDays(-1);
            }
            else if (time is GraphTimeSpan.ThisWeek or GraphTimeSpan.LastWeek)
            {
                start = Helper.StartOfWeek(DateTime.Today);
                end = start.AddDays(6);
                if (time == GraphTimeSpan.LastWeek)
                {
                    start = start.AddDays(-7);
                    end = end.AddDays(-7);
                }
            }
            else if (time is GraphTimeSpan.ThisMonth or GraphTimeSpan.LastMonth)
            {
                start = DateTime.Today.StartOfMonth();
                if (time == GraphTimeSpan.LastMonth)
                {
                    start = start.AddMonths(-1);
                }
                end = start.AddMonths(1).AddDays(-1);
            }
            else if (time is GraphTimeSpan.ThisQuarter or GraphTimeSpan.LastQuarter)
            {
                start = DateTime.Today.StartOfQuarter();
                if (time == GraphTimeSpan.LastQuarter)
                {
                    start = start.AddMonths(-3);
                }
                end = start.AddMonths(3).AddDays(-1);
            }
            else if (time is GraphTimeSpan.ThisYear or GraphTimeSpan.LastYear)
            {
                start = DateTime.Today.StartOfYear();
                end = start.AddYears(1).AddDays(-1);
                if (time == GraphTimeSpan.LastYear)
                {
                    // End was computed before this shift, so LastYear spans 1 January to 31
                    // December of the prior year.
                    start = start.AddYears(-1);
                    end = end.AddYears(-1);
                }
            }
            else if (time == GraphTimeSpan._7Days)
            {
                // Rolling ranges include today: Today − 6 through Today is seven days.
                start = DateTime.Today.AddDays(-6);
                end = DateTime.Today;
            }
            else if (time == GraphTimeSpan._14Days)
            {
                start = DateTime.Today.AddDays(-13);
                end = DateTime.Today;
            }
            else if (time == GraphTimeSpan._30Days)
            {
                start = DateTime.Today.AddDays(-29);
                end = DateTime.Today;
            }
            else if (time == GraphTimeSpan._12Months)
            {
                // Starts at the month eleven months back and ends on the last day of the current
                // month. For example, mid-March gives 1 April of the previous year through 31
                // March.
                start = DateTime.Today.StartOfMonth().AddMonths(-11);
                end = start.AddYears(1).AddDays(-1);
            }
            else if (time == GraphTimeSpan.Total)
            {
                // Spans from the earliest to the latest work unit date in the database.
                start = DatabaseHelper.GetMinWorkUnitDate();
                end = DatabaseHelper.GetMaxWorkUnitDate();
            }
            else if (time is GraphTimeSpan.Custom)
                return;
            else
                throw new Exception();

            Settings.CustomTimeSpanStart = start;
            Settings.CustomTimeSpanEnd = end;
        }
    }
}
