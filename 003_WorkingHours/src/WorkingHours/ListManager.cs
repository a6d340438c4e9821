using MeltaRo;

namespace WorkingHours;

/// <summary>
/// The timeline: each work day (or week, month ... as grouped) followed, while expanded, by its
/// work units and appointments, newest first; and the filter that narrows it. It also keeps
/// DatabaseHelper.AllWorkUnits in step with the units it adds and removes.
/// </summary>
internal static class ListManager
{
    public static SortedObservableCollection<ListEntry> List { get; } = new();
    static readonly List<AppointmentEntry> appointments = [];

    public static void LoadList() => ReloadList();

    /// <summary>
    /// Builds the list afresh; days keep whether they were collapsed. With the filter on, only the
    /// days with matching units show, with those units and no appointments.
    /// </summary>
    public static void ReloadList()
    {
        var grouping = Settings.ListGrouping;
        var collapsed = List.OfType<WorkDay>().DistinctBy(x => x.Start).ToDictionary(x => x.Start, x => x.IsCollapsed);
        var entries = new List<ListEntry>();
        foreach (var group in DatabaseHelper.AllWorkUnits.Values.Concat<ListEntry>(FilterActive ? [] : appointments).GroupBy(x => x.GetStartOfGrouping(grouping)))
        {
            var day = new WorkDay(group.Key, [.. group.OfType<WorkUnit>()], grouping);
            foreach (var appointment in group.OfType<AppointmentEntry>())
                day.AddChildEntry(appointment);
            foreach (var entry in day.ChildEntries)
                entry.WorkDay = day;
            if (FilterActive && day.FilteredChildWorkUnits.Count == 0)
                continue;
            day.IsCollapsed = collapsed.GetValueOrDefault(day.Start, day.IsCollapsed);
            entries.Add(day);
            if (day.IsExpanded)
                entries.AddRange(VisibleChildren(day));
        }
        List.InitWithRange(entries, false);
    }

    static IEnumerable<ListEntry> VisibleChildren(WorkDay day) => FilterActive ? day.FilteredChildWorkUnits : day.ChildEntries;

    public static WorkDay? GetWorkDayForDate(DateTime date)
    {
        var start = ListEntry.GetStartOfGrouping(Settings.ListGrouping, date);
        return List.OfType<WorkDay>().FirstOrDefault(x => x.GetStartOfGrouping(Settings.ListGrouping) == start);
    }

    /// <summary>
    /// Adds a saved work unit or an appointment to its day, making the day when there is none.
    /// </summary>
    public static void AddWorkUnit(ListEntry entry)
    {
        if (entry is WorkUnit unit)
            DatabaseHelper.AllWorkUnits[unit.WorkUnitId] = unit;
        else if (entry is AppointmentEntry appointment)
            appointments.Add(appointment);
        var day = GetWorkDayForDate(entry.Start);
        if (day == null)
            List.Add(day = new WorkDay(entry.GetStartOfGrouping(Settings.ListGrouping), Settings.ListGrouping));
        day.AddChildEntry(entry);
        entry.WorkDay = day;
        if (day.IsExpanded)
            List.Add(entry);
    }

    /// <summary>
    /// Removes the entry from the list and from its day, and the day with its last entry.
    /// </summary>
    public static void RemoveWorkUnit(ListEntry entry)
    {
        if (entry is WorkUnit unit)
            DatabaseHelper.AllWorkUnits.Remove(unit.WorkUnitId);
        else if (entry is AppointmentEntry appointment)
            appointments.Remove(appointment);
        List.Remove(entry);
        if (entry.WorkDay is { } day)
        {
            day.RemoveChildEntry(entry);
            if (day.ChildEntries.Count == 0)
                List.Remove(day);
        }
        entry.WorkDay = null;
    }

    public static void RemoveWorkUnits(List<WorkUnit> units)
    {
        foreach (var group in units.GroupBy(x => x.WorkDay))
        {
            foreach (var unit in group)
            {
                DatabaseHelper.AllWorkUnits.Remove(unit.WorkUnitId);
                List.Remove(unit);
                unit.WorkDay = null;
            }
            if (group.Key is not { } day)
                continue;
            day.RemoveChildEntries(group);
            if (day.ChildEntries.Count == 0)
                List.Remove(day);
        }
    }

    /// <summary>
    /// Puts an edited unit back in order, in another day if its start moved there.
    /// </summary>
    public static void RearrangeWorkUnit(WorkUnit unit)
    {
        if (unit.WorkDay?.GetStartOfGrouping(Settings.ListGrouping) == unit.GetStartOfGrouping(Settings.ListGrouping))
        {
            List.RearrangeItem(unit);
            return;
        }
        RemoveWorkUnit(unit);
        AddWorkUnit(unit);
    }

    public static void ToggleWorkDay(WorkDay day)
    {
        day.IsCollapsed = !day.IsCollapsed;
        if (day.IsCollapsed)
            day.ChildEntries.ForEach(x => List.Remove(x));
        else
            List.AddRange(VisibleChildren(day));
        day.RaisePropertyChanged(nameof(WorkDay.Icon));
    }

    public static void NotifyAllListEntries()
    {
        foreach (var entry in List)
            entry.RaisePropertyChanged();
    }

    #region filter

    public static bool FilterActive { get; private set; }
    public static string SearchTerm { get; set; } = "";
    /// <summary>
    /// The chosen visible tasks; null while the filter is off, like TagFilterList.
    /// </summary>
    public static HashSet<Project>? ProjectsFilterList { get; private set; }
    public static HashSet<int>? TagFilterList { get; private set; }
    public static bool TaskFilterInverted { get; set; }
    public static bool TagFilterInverted { get; set; }
    public static bool TagFilterAndOperator { get; set; }
    public static bool IncludeHiddenTasksInFilter { get; set; }
    public static bool AllTasksFilterState => DatabaseHelper.VisibleProjects.All(ProjectsFilterList!.Contains) && (IncludeHiddenTasksInFilter || !DatabaseHelper.Projects.Any(x => x.Hidden));
    public static bool AllTagsFilterState => DatabaseHelper.Tags.All(x => TagFilterList!.Contains(x.TagId));

    /// <summary>
    /// Starts with everything chosen, so the list is unchanged until the user narrows it.
    /// </summary>
    public static void EnableFilter()
    {
        FilterActive = true;
        SearchTerm = "";
        ProjectsFilterList = [.. DatabaseHelper.VisibleProjects];
        TagFilterList = [.. DatabaseHelper.Tags.Select(x => x.TagId)];
        IncludeHiddenTasksInFilter = true;
        TaskFilterInverted = TagFilterInverted = TagFilterAndOperator = false;
    }

    public static void DisableFilter()
    {
        FilterActive = false;
        SearchTerm = "";
        ProjectsFilterList = null;
        TagFilterList = null;
    }

    /// <summary>
    /// Rebuilds the list while the filter is on; force rebuilds it also when the filter was just
    /// turned off.
    /// </summary>
    public static void ApplyFilters(bool force = false)
    {
        if (FilterActive || force)
            ReloadList();
    }

    /// <summary>
    /// Whether the unit passes the filter: its task is chosen, its description or details contain
    /// the search term, and it carries any chosen tag (all of them with the AND operator), or,
    /// inverted, does not. With every tag chosen and the OR operator the tags do not narrow.
    /// </summary>
    public static bool AppliesFilter(WorkUnit unit)
    {
        if (!FilterActive)
            return true;
        if (!unit.Project.IsInFilter || SearchTerm != "" && !unit.Description.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) && !unit.Details.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase))
            return false;
        if (AllTagsFilterState && !TagFilterInverted && !TagFilterAndOperator)
            return true;
        var match = TagFilterAndOperator ? TagFilterList!.All(id => unit.Tags.Any(x => x.TagId == id)) : unit.Tags.Any(x => TagFilterList!.Contains(x.TagId));
        return match != TagFilterInverted;
    }

    #endregion
    #region duplicate, split, suggestions

    /// <summary>
    /// Copies the unit, tags included, to today at the same time of day.
    /// </summary>
    public static void DuplicateUnit(WorkUnit unit, bool updatePlatformSpecifics)
    {
        var start = DateTime.Today + unit.Start.TimeOfDay;
        AddCopy(unit, start, start + (unit.End - unit.Start), unit.Duration, updatePlatformSpecifics);
    }

    /// <summary>
    /// Copies the day's finished units (those passing the filter) to today.
    /// </summary>
    public static void DuplicateDay(WorkDay day)
    {
        foreach (var unit in day.FilteredChildWorkUnits.Where(x => !x.IsCurrentTimer).ToList())
            DuplicateUnit(unit, false);
        Helper.UpdatePlatformSpecifics();
    }

    /// <summary>
    /// Splits at fraction of the unit's time: the first part keeps that share of the duration, cut
    /// to whole seconds, and the second, a copy, the rest.
    /// </summary>
    public static void SplitWorkUnit(WorkUnit unit, double fraction)
    {
        var splitTime = (unit.Start + (unit.End - unit.Start) * fraction).Trim(TimeSpan.TicksPerSecond);
        var firstDuration = (unit.Duration * fraction).Trim(TimeSpan.TicksPerSecond);
        AddCopy(unit, splitTime, unit.End, unit.Duration - firstDuration);
        unit.End = splitTime;
        unit.Duration = firstDuration;
        DatabaseHelper.AddUpdateWorkUnit(unit);
    }

    static void AddCopy(WorkUnit unit, DateTime start, DateTime end, TimeSpan duration, bool updatePlatformSpecifics = true)
    {
        var copy = WorkUnit.CreateNew(start, end, duration, unit.ProjectId, unit.Description, unit.Details);
        // The duration is taken as it is, without the break subtracted again.
        copy.SubtractBreak = false;
        DatabaseHelper.AddUpdateWorkUnit(copy, updatePlatformSpecifics);
        DatabaseHelper.AddTagsFromExistingWorkUnit(copy, unit);
    }

    /// <summary>
    /// A copy is a new task, so the free version's limit on tasks holds.
    /// </summary>
    public static void DuplicateTask(Project task)
    {
        if (IapHelper.IsProVersion == false && DatabaseHelper.Projects.Count >= 5)
        {
            IapHelper.ShowMaxTasksPrompt();
            return;
        }
        var copy = Project.CreateNew();
        copy.Name = task.Name;
        copy.Details = task.Details;
        copy.Color = task.Color;
        copy.HourlyRate = task.HourlyRate;
        copy.Currency = task.Currency;
        copy.IsLumpSum = task.IsLumpSum;
        foreach (var tag in task.Tags)
            copy.Tags.Add(tag);
        DatabaseHelper.AddUpdateProject(copy);
    }

    public static void DuplicateTag(Tag tag)
    {
        var copy = Tag.CreateNew();
        copy.Value = tag.Value;
        copy.Details = tag.Details;
        copy.Color = tag.Color;
        copy.Type = tag.Type;
        copy.AdjustmentValue = tag.AdjustmentValue;
        copy.AutoAssign = tag.AutoAssign;
        foreach (var task in tag.Projects)
            copy.Projects.Add(task);
        DatabaseHelper.AddUpdateTag(copy);
    }

    /// <summary>
    /// The descriptions used, most recent first, without the excluded ones.
    /// </summary>
    public static List<string> GetDescriptionCache() => DatabaseHelper.AllWorkUnits.Values.OrderByDescending(x => x.Start).Select(x => x.Description)
        .Where(x => x != "" && !DatabaseHelper.ExcludedDescriptions.Contains(x)).Distinct().ToList();

    public static List<string> GetDescriptionSuggestions(string text, List<string> cache) => cache.Where(x => x != text && x.Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();

    #endregion
}
