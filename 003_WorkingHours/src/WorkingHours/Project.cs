/*
 * Models one row of the Projects table, along with in-memory lists of its work units and tags that
 * other code fills. Its properties feed list views: rate text, filter membership checked against
 * shared ListManager state, and visibility in the overview through the static TaskFilter. Changes
 * are pushed to bound views through NotifyChanged, which can cascade to the project's work units
 * and their work days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Android.Graphics;
using SQLite;
using MeltaRo;
using static MeltaRo.ColorHelper;
using static MeltaRo.Tools;
using static MeltaRo.Localized;
using Android.Content;
using System.Drawing;

namespace WorkingHours;

[PreserveAttribute(AllMembers = true)]
[TableAttribute("Projects")]
internal sealed class Project: ObservableBase, IComparable, IComparable<Project>
{
    bool isInEditMode;

    public static string TaskFilter { get; set; } = "";

    /// <summary>
    /// A named change refreshes only that property; an empty name also refreshes every work unit
    /// and then each distinct work day once.
    /// </summary>
    public void NotifyChanged(string name = "")
    {
        RaisePropertyChanged(name);

        if (name != "")
        {
            return;
        }
        
        WorkUnits.ForEach(wu => { wu.RaisePropertyChanged(); });
        
        foreach (var workDay in WorkUnits.Select(x=>x.WorkDay).ToHashSet())
        {
            workDay.RaisePropertyChanged();
        }
    }

    public int CompareTo(Project other)
    {
        return SortIndex - other.SortIndex;
    }

    /// <summary>
    /// Orders by ProjectId, while the typed overload orders by SortIndex; a non-Project argument
    /// makes the cast null and throws.
    /// </summary>
    public int CompareTo(object obj) => ProjectId - (obj as Project).ProjectId;
    /// <summary>
    /// Max throws on an empty project list, so this needs at least one existing project; the new
    /// project sorts after all the others.
    /// </summary>
    public static Project CreateNew()
    {
        return new Project()
        {
            Name = L("NewProject"),
            Details = "",
            Currency = Helper.DefaultCurrencySymbol,
            HourlyRate = 0,
            Color = GetRandomColor().ToHex(),
            SortIndex = DatabaseHelper.Projects.Max(x => x.SortIndex) + 1,
        };
    }

    internal List<WorkUnit> WorkUnits { get; } = new List<WorkUnit>();

    [PrimaryKey, AutoIncrement, NotNull]
    public int ProjectId { get; set; }
    [NotNull]
    public string Name { get; set; }
    public string Icon { get; set; }
    [NotNull]
    public string Color { get; set; }
    [NotNull]
    public double HourlyRate { get; set; }

    [NotNull]
    public string Currency { get; set; }
    [NotNull]
    public string Details { get; set; }
    [NotNull]
    public int SortIndex { get; set; }
    [NotNull]
    public bool Hidden{ get; set; }
    [NotNull]
    public bool IsLumpSum { get; set; }

    public string HourlyRateInfo
    {
        get
        {
            if (HourlyRate <= 0)
            {
                return "";
            }

            if (IsLumpSum)
            {
                var hours = WorkUnits.Sum(x => x.DurationWithTimer.TotalHours);
                // Lump sum example: HourlyRate 500 over 8 recorded hours gives an effective rate
                // of (int)(500 / 8) = 62 per hour; with zero hours the per-hour part is left out.
                var hourlyRateString = hours == 0 ? "" : $" — {(int)(HourlyRate / hours)} {Currency}/{L("HoursAbbreviation")}";
                return $"({HourlyRate.ToString(Tools.CurrentCulture)} {Currency}{hourlyRateString})";
            }

            return $"({HourlyRate.ToString(Tools.CurrentCulture)} {Currency}/{L("HoursAbbreviation")})";

        }
    }

    internal ObservableCollection<Tag> Tags { get; } = new ObservableCollection<Tag>();

    public bool ExistsInDatabase
    {
        get
        {
            return ProjectId != 0;
        }
    }
    public bool IsHourlyRate
    {
        get
        {
            return !IsLumpSum;
        }
    }

    /// <summary>
    /// Parses the stored setting on every read; a value that is not an integer makes int.Parse
    /// throw.
    /// </summary>
    public bool IsDefaultProject => ProjectId == int.Parse(DatabaseHelper.GetSetting("DefaultProjectId"));

    public bool IsInFilter
    {
        get
        {
            // With no filter list every project passes; hidden projects pass when
            // IncludeHiddenTasksInFilter differs from the inversion flag, and visible ones when
            // their list membership differs from it.
            return ListManager.ProjectsFilterList == null
                || (Hidden && ListManager.IncludeHiddenTasksInFilter != ListManager.TaskFilterInverted)
                || (!Hidden && !(ListManager.ProjectsFilterList.Contains(this) == ListManager.TaskFilterInverted));
        }
    }

    public bool IsInFilter_CB
    {
        // Checkbox state: true only when a filter list exists and contains this project.
        get => ListManager.ProjectsFilterList?.Contains(this) ?? false;
    }

    public void CheckLumpFeeAdjustments()
    {
        if (!IsLumpSum || HourlyRate == 0)
        {
            return;
        }

        // Only lump-sum projects with a rate need this, because their per-hour share depends on
        // all units; each work day is notified once.
        var changedWorkDays = WorkUnits.Select(x => x.WorkDay).Distinct().ToList();

        foreach (var workDay in changedWorkDays)
        {
            workDay.NotifyChanged();
        }
    }

    public void ToggleHidden()
    {
        // The guards apply only to hiding; unhiding always goes through.
        if (!Hidden)
        {
            //project can not be hidden if it is assigned to timer
            if (DataManager.CurrentTimerUnit?.ProjectId == ProjectId)
            {
                return;
            }

            //cant hide when it's the only visible one
            if (DatabaseHelper.Projects.All(x => x == this || x.Hidden))
            {
                return;
            }
        }

        Hidden = !Hidden;

        // A hidden project cannot stay the default, so the default is reset before the change is
        // saved and the filters are reapplied.
        if (IsDefaultProject && Hidden)
        {
            DatabaseHelper.ResetDefaultProject();
        }

        DatabaseHelper.AddUpdateProject(this);

        ListManager.ApplyFilters(false);
    }

    public bool DarkColor { get => IsDarkColor(Color); }

    public bool ShowInTaskOverview
    {
        get
        {
             // TaskFilter is static, so one search text applies to every project; an empty text
             // matches all names.
             return (!Hidden || Settings.ShowHiddenTasks) && 
                (TaskFilter == "" || Name.Contains(TaskFilter, StringComparison.OrdinalIgnoreCase));
        }
    }
    public Android.Graphics.Color PlatformColor { get => ColorHelper.ToPlatformColor(SystemColor); }

    public System.Drawing.Color SystemColor { get => ColorHelper.FromHex(Color); }

    internal bool IsInEditMode { 
        get => isInEditMode; 
        set { 
            isInEditMode = value; 
            // A property name is passed, so NotifyChanged does not cascade to work units.
            NotifyChanged(nameof(IsInEditMode));
        } 
    }

    public override string ToString()
    {
        return Name;
    }
}
