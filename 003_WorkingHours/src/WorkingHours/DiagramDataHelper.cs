/*
 * Fills project sums and chart data for the analytics view from each project's work units. Every
 * method keeps only units whose start date lies in the inclusive range and that pass
 * ListManager.AppliesFilter. UpdateProjectsSum sets each project's sum and relevance, then calls
 * UpdateTotalProjectSum, which relies on those IsRelevant flags for the entry with no Project.
 * GetData turns selected entries into daily or monthly points, where the entry with no Project
 * collects all other selected projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MeltaRo;

namespace WorkingHours
{
	public class DiagramDataHelper
    {
        #region getter

        public static void UpdateProjectsSum(List<ProjectInfo> projects, DateTime start, DateTime end)
        {
            // The entry with no Project is the total and is skipped here.
            // Settings.AnalyticsDataType picks whether hours or wages are summed.
            foreach (var item in projects.Where(x => x.Project != null))
            {
                var workUnits = item.Project.WorkUnits.Where(x => x.Start.Date >= start && x.Start.Date <= end && ListManager.AppliesFilter(x));

                if (Settings.AnalyticsDataType == AnalyticsDataType.Hours)
                {
                    // Durations are summed as ticks; for example, 1 h 30 min plus 45 min gives 2 h
                    // 15 min before formatting.
                    var sum = new TimeSpan(workUnits.Sum(x => x.DurationWithTimer.Ticks));
                    item.Sum = ": " + Helper.FormatTimeSpan(sum);
                    item.IsRelevant = sum > TimeSpan.Zero;
                }
                else
                {
					var sum = Helper.FormatWage(workUnits.Sum(x => x.Wage), item.Project.Currency, false);

					// An empty formatted wage leaves Sum empty and marks the project not relevant,
					// which also drops it from the total.
					item.Sum = sum == "" ? "" : ": " + sum;
                    item.IsRelevant = sum != "";
                }

                // Info joins the name and Sum, and setting Sum raises nothing, so this
                // notification is what refreshes the label.
                item.RaisePropertyChanged(nameof(item.Info));
            }

            UpdateTotalProjectSum(projects, start, end);
        }        

        public static void UpdateTotalProjectSum(List<ProjectInfo> projects, DateTime start, DateTime end)
        {
            // The entry with no Project holds the total; without one there is nothing to update.
            var totalProj = projects.FirstOrDefault(x => x.Project == null);
            if (totalProj == null)
                return;

            // Only selected projects that got a non-zero result in the current mode are added up.
            var relevantProjects = projects.Where(x => x.Project != null && x.IsSelected && x.IsRelevant);
            var workUnits = relevantProjects.SelectMany(proj => proj.Project.WorkUnits.Where(x => x.Start.Date >= start && x.Start.Date <= end && ListManager.AppliesFilter(x)));

            if (Settings.AnalyticsDataType == AnalyticsDataType.Hours)
                totalProj.Sum = ": " + Helper.FormatTimeSpan(new TimeSpan(workUnits.Sum(x => x.DurationWithTimer.Ticks)));
            else
            {
                // The currency is chosen from all relevant projects together, and the third
                // argument differs from the per-project call.
                var sum = Helper.FormatWage(workUnits.Sum(x => x.Wage), Helper.GetCurrency(relevantProjects.Select(x => x.Project)), true);
                totalProj.Sum = ": " + sum;
            }

            totalProj.RaisePropertyChanged(nameof(totalProj.Info));
        }

        public static List<DiagramData> GetData(List<ProjectInfo> activeProjects, DateTimeOffset start, DateTimeOffset end, GroupingType groupingType)
        {
            var data = new List<DiagramData>();

            foreach (var project in activeProjects.Where(x => x.IsSelected))
            {
                var d = new DiagramData() { Project = project.Project };

				IEnumerable<WorkUnit> workUnits; 

				// A project entry uses only its own units. The total entry takes the units of
				// every other selected project, with itself removed by Except.
				if (project.Project != null)
					workUnits = (new [] { project }).SelectMany(pi => pi.Project.WorkUnits.Where(x => x.Start.Date >= start && x.Start.Date <= end && ListManager.AppliesFilter(x)));
				else
					workUnits = activeProjects.Where(x => x.IsSelected).Except(new [] { project }).SelectMany(pi => pi.Project.WorkUnits.Where(x => x.Start.Date >= start && x.Start.Date <= end && ListManager.AppliesFilter(x)));
                   

                // Monthly points are dated the first of the month at 00:00:05 UTC, so units from
                // two days of one month fold into one point. Daily points sit five minutes after
                // midnight. Hours come from TotalHours, so 90 minutes gives 1.5.
                if (groupingType == GroupingType.Monthly)
                    d.Days.AddRange(workUnits.GroupBy(x => new { Month = x.Start.Month, Year = x.Start.Year }).
                                    Select(x => new DayData() { Day = new DateTimeOffset(x.Key.Year, x.Key.Month, 1, 0, 0, 5, TimeSpan.Zero), Project = project.Project, Earnings = x.Sum(y => y.Wage), Hours = new TimeSpan(x.Sum(y => y.DurationWithTimer.Ticks)).TotalHours }));
                else
                    d.Days.AddRange(workUnits.GroupBy(x => x.Start.Date).
                                    Select(x => new DayData() { Day = (DateTimeOffset)x.Key.AddMinutes(5), Project = project.Project, Earnings = x.Sum(y => y.Wage), Hours = new TimeSpan(x.Sum(y => y.DurationWithTimer.Ticks)).TotalHours }));

                // Groups come out in first-seen order, so the points are sorted by date.
                d.Days = d.Days.OrderBy(x => x.Day).ToList();

                data.Add(d);
            }

            return data;
        }
        #endregion
    }
}
