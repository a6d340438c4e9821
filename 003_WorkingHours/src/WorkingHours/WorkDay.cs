/*
 * Represents one period of the work list (a day, week, month, quarter or year, set by the
 * grouping) and the work units inside it. It holds two lists, one of work units and one of list
 * entries; the add and remove methods keep them in step and raise one change notification per
 * call. The other members compute the period's duration sum, earnings, per-tag overtime and
 * timeline bars from the units that pass the active list filter.
 */
using MeltaRo;
using MeltaRo.Extensions;

namespace WorkingHours;
internal sealed class WorkDay : ListEntry
{
	private readonly ListGrouping grouping;
	public WorkDay(DateTime day, ListGrouping grouping) : this(day, [], grouping) { }
	public WorkDay(DateTime day, List<WorkUnit> workUnits, ListGrouping grouping)
	{
		this.grouping = grouping;
		// The unit list passed in is kept as is, while ChildEntries is a separate new list built
		// from it, so later edits must go through the add and remove methods to reach both.
		ChildWorkUnits = workUnits;
		ChildEntries = workUnits.Cast<ListEntry>().ToList();
		// https://stackoverflow.com/questions/7560065/which-is-the-fastest-way-to-select-and-create-a-new-list-using-linq
		Start = grouping switch
		{
			ListGrouping.ByDay => day.AddDays(1).AddTicks(-2),
			ListGrouping.ByWeek => day.AddDays(7).AddTicks(-2),
			ListGrouping.ByMonth => day.AddMonths(1).AddTicks(-2),
			ListGrouping.ByQuarter => day.AddMonths(3).AddTicks(-2),
			ListGrouping.ByYear => day.AddYears(1).AddTicks(-2),
			_ => throw new ArgumentException("unknown ListGrouping value " + grouping.ToString()),
		};
		// Only the period that contains today starts expanded.
		IsCollapsed = grouping switch
		{
			ListGrouping.ByDay => day != DateTime.Today,
			ListGrouping.ByWeek => Helper.StartOfWeek(day) != Helper.StartOfWeek(DateTime.Today),
			ListGrouping.ByMonth => day.StartOfMonth() != DateTime.Today.StartOfMonth(),
			ListGrouping.ByQuarter => day.StartOfQuarter() != DateTime.Today.StartOfQuarter(),
			ListGrouping.ByYear => day.StartOfYear() != DateTime.Today.StartOfYear(),
			_ => throw new ArgumentException("unknown ListGrouping value " + grouping.ToString()),
		};
	}
	public TimeSpan DailySum => new(FilteredChildWorkUnits.Sum(x => x.DurationWithTimer.Ticks));
	public List<WorkUnit> ChildWorkUnits { get; }
	public List<WorkUnit> FilteredChildWorkUnits => ListManager.FilterActive ? ChildWorkUnits.Where(ListManager.AppliesFilter).ToList() : ChildWorkUnits;
	public List<ListEntry> ChildEntries { get; }
	public bool IsCollapsed { get; set; }
	public bool IsExpanded => !IsCollapsed;
	/// <summary>
	/// Uses the absolute sum, so a negative total of at least one cent also counts as earnings.
	/// </summary>
	public bool HasEarnings => Math.Abs(FilteredChildWorkUnits.Sum(x => x.Wage)) >= .01;
	public string Earnings => Helper.GetWageSumFormatted(FilteredChildWorkUnits);
	public string ListElementText => grouping switch
	{
		ListGrouping.ByDay => Helper.FormatDateWithWeekday(Start),
		ListGrouping.ByWeek => Helper.FormatDate(Start.Date.AddDays(-6)) + " - " + Helper.FormatDate(Start.Date),
		ListGrouping.ByMonth => Start.Date.ToMonthYearStringFixed(),
		ListGrouping.ByQuarter => "Q" + (((Start.Month + 2) / 3).ToString() + " " + Start.Year),
		ListGrouping.ByYear => Start.Year.ToString(),
		_ => throw new ArgumentException("unknown ListGrouping value " + grouping.ToString()),
	};
	internal IEnumerable<Overtime> Overtimes
	{
		get
		{
			// Picks the overtime tag type from the global list grouping setting; quarter and year
			// map to -1.
			int type = Tag.ConvertToType((int)TagType.Overtime, Settings.ListGrouping switch
			{
				ListGrouping.ByDay => 0,
				ListGrouping.ByWeek => 1,
				ListGrouping.ByMonth => 2,
				_ => -1,
			});
			if (type == 767) { yield break; }
			foreach (Tag tag in DatabaseHelper.Tags.Where(x => x.Type == type))
			{
				// Only units carrying this tag count toward its overtime, whether or not they pass
				// the list filter.
				IEnumerable<WorkUnit> applicableWUs = ChildWorkUnits.Where(x => x.Tags.Any(y => y.TagId == tag.TagId));
				if (applicableWUs.Any())
				{
					TimeSpan adjustedDuration = new(applicableWUs.Sum(x => x.DurationWithTimer.Ticks)); // can't use simple Sum() for TimeSpans, since that doesn't exist in C#
					// Subtracting the tag's target hours leaves the surplus or deficit: 9 hours
					// logged against a value of 8 gives +1 hour.
					adjustedDuration -= TimeSpan.FromHours(tag.AdjustmentValue);
					yield return new Overtime()
					{
						Text = Tag.OvertimeFromValue(adjustedDuration),
						OvertimeColor = Tag.OvertimeColorFromValue(adjustedDuration),
						TagColor = tag.PlatformColor
					};
				}
			}
		}
	}
	// maintains the ChildEntries array so that edits to ChildWorkUnits get reflected there as well and vice versa
	public void AddChildEntry(ListEntry entry)
	{
		ChildEntries.Add(entry);
		if (entry is WorkUnit unit) { ChildWorkUnits.Add(unit); }
		NotifyChanged("");
	}
	public void RemoveChildEntry(ListEntry entry)
	{
		ChildEntries.Remove(entry);
		if (entry is WorkUnit unit) { ChildWorkUnits.Remove(unit); }
		NotifyChanged("");
	}
	public void RemoveChildEntries(IEnumerable<WorkUnit> entries)
	{
		foreach (WorkUnit entry in entries)
		{
			// Removes from both lists per unit and notifies once after the loop.
			ChildEntries.Remove(entry);
			ChildWorkUnits.Remove(entry);
		}
		NotifyChanged("");
	}
	public List<WorkDayTimelineItem> GetTimeline()
	{
		// Period length in days. Quarter uses an average of 365/4, and year ignores leap years.
		float days = grouping switch
		{
			ListGrouping.ByDay => 1,
			ListGrouping.ByWeek => 7,
			ListGrouping.ByMonth => DateTime.DaysInMonth(Start.Year, Start.Month),
			ListGrouping.ByQuarter => 365f / 4,
			ListGrouping.ByYear => 365,
			_ => throw new ArgumentException("unknown ListGrouping value " + grouping.ToString()),
		};
		float scale = days * 24;
		DateTime start = GetStartOfGrouping(grouping);
		// Each bar's Start and Width are fractions of the whole period: for a day, a unit from
		// 06:00 lasting 3 hours gives 6/24 = 0.25 and 3/24 = 0.125. A running timer is measured up
		// to now.
		return FilteredChildWorkUnits.Select(wu => new WorkDayTimelineItem
		{
			Start = (float)(wu.Start - start).TotalHours / scale,
			Width = (float)((wu.IsCurrentTimer ? DateTime.Now : wu.End) - wu.Start).TotalHours / scale,
			Color = wu.Project.SystemColor,
		}).ToList();
	}
	/// <summary>
	/// A visible tag is addable if at least one selected unit does not carry it yet.
	/// </summary>
	public static IEnumerable<Tag> GetAddableTags(List<WorkUnit> units)
		=> DatabaseHelper.VisibleTags.Where(x => units.Any(y => y.Tags.All(z => z.TagId != x.TagId)));
	/// <summary>
	/// Removable tags are every tag on any selected unit, counted once per tag id.
	/// </summary>
	public static IEnumerable<Tag> GetRemovableTags(List<WorkUnit> units)
		=> units.SelectMany(x => x.Tags).DistinctBy(x => x.TagId).Select(x => x.Tag);
	public int Icon => IsCollapsed ? Resource.Drawable.ic_arrow_right_24 : Resource.Drawable.ic_arrow_down_24;
}
