/*
 * Defines the stored records for work units and their tag links, the localized option labels, and
 * the list-entry base that work units share. A WorkUnit holds its WorkUnitTag links, each pointing
 * to a Tag and possibly carrying a custom value. Its duration starts from the stored or running
 * time, is changed by each work-time tag in list order, and is then rounded by the global
 * settings. Earnings come from the project rate, changed first by hourly-rate tags and then by
 * earnings tags. Changes on an entry are also passed up to its owning WorkDay.
 */
using System.ComponentModel;

// ReSharper disable VirtualMemberCallInConstructor

namespace WorkingHours;

#region Database
//===================================
// Database
//===================================

[Table("WorkUnitTags"), Preserve(AllMembers = true)]
internal sealed class WorkUnitTag : ObservableBase
{
	[NotNull] public int WorkUnitId { get; set; }
	[NotNull] public int TagId { get; set; }
	public string? CustomValue { get; set; }
	/// <summary>
	/// Caches the parsed CustomValue, so the text is parsed only on the first read of
	/// RelationNumberValue for this instance.
	/// </summary>
	private double? _relationNumberValue;

	/// <summary>
	/// Must be assigned before ValueFormatted or RelationValueFormatted is read, because both read
	/// it without a null check.
	/// </summary>
	internal Tag Tag { get; set; } = null!;

	internal double RelationNumberValue
	{
		get
		{
			if (CustomValue == null)
				DatabaseHelper.FixCustomTagWithoutCustomValue(this);
			// Parsed with the invariant culture, so "1.5" gives 1.5 whatever the UI language; text
			// that is not a number makes double.Parse throw.
			return _relationNumberValue ??= double.Parse(CustomValue!, CultureInfo.InvariantCulture);
		}
	}

	public string ValueFormatted
	{
		get
		{
			if (!Tag.IsCustomValueTag)
				return Tag.Value;
			var result = RelationValueFormatted;
			// For example, a VariableMultiply value of 1.5 shows as the tag's symbol followed by
			// "1.5", while a VariablePlusMinus value of 30 gets an explicit "+" because negative
			// values already carry "-".
			if (Tag.AdjustmentType == AdjustmentType.VariableMultiply)
				result = Tag.AdjustmentSymbol + result;
			else if (Tag.AdjustmentType == AdjustmentType.VariablePlusMinus && RelationNumberValue >= 0)
				result = "+" + result;
			return Tag.Value + ": " + result;
		}
	}

	/// <summary>
	/// Work-time values other than multipliers are minutes, so 90 is formatted as a span of 1:30.
	/// Textual tags show their raw text, and other numbers use the current culture with up to 20
	/// decimals, for example 1234.5 as "1,234.5".
	/// </summary>
	public string RelationValueFormatted => Tag is { TagType: TagType.AdjustWorkTime, AdjustmentType: not AdjustmentType.VariableMultiply }
		? TimeSpan.FromMinutes(RelationNumberValue).FormatTimeSpan()
		: Tag.IsTextualCustomTag
			? CustomValue!
			: RelationNumberValue.ToString("#,0.####################", Tools.CurrentCulture);

	/// <summary>
	/// Sets the Tag navigation property directly so formatting works without a database load;
	/// WorkUnitId is 0 while the unit is unsaved.
	/// </summary>
	public static WorkUnitTag Create(Tag tag, WorkUnit unit, string value) => new()
	{
		TagId = tag.TagId,
		WorkUnitId = unit.WorkUnitId,
		CustomValue = value,
		Tag = tag
	};
}

[Table("ProjectTags"), Preserve(AllMembers = true)]
internal sealed class ProjectTag
{
	[NotNull] public int ProjectId { get; set; }
	[NotNull] public int TagId { get; set; }
}
#endregion

#region Options

/// <summary>
/// Labels are built once during static initialization, so they use the language that is active when
/// this class is first used.
/// </summary>
internal static class TagOptions
{
	// ReSharper disable twice UseNameofExpressionForPartOfTheString
	public static readonly string[] Operators =
	[
		"=", "+", "-", "×", "÷",
		"= (" + L("VariableEarningsAdjustment") + ")",
		"± (" + L("VariableEarningsAdjustment") + ")",
		"× (" + L("VariableEarningsAdjustment") + ")"
	];

	public static readonly string[] Types =
	[
		// do not change the order ¯\_(ツ)_/¯
		L("Default"), L("AdjustWorkingTime"), L("AdjustEarnings"), L("StandardHours"), L("WorkingTimeRounding"), L("CustomValue"), L("AdjustHourlyRate")
	];

	public static readonly string[] CustomValueTypes =
	[
		L("NumericalValue"), L("TextualValue")
	];

	public static readonly string[] OvertimeTypes =
	[
		L("StandardHours_Daily"), L("StandardHours_Weekly"), L("StandardHours_Monthly"), L("StandardHours_Total")
	];
	public static readonly string[] RoundingTypes =
	[
		L("RoundingType_UpToNext"), L("RoundingType_ToNearest"), L("RoundingType_DownToNext")
	];

	public static readonly string[] RoundingAdjustments =
	[
		L("RoundingGranularity_1Min"),
		L("RoundingGranularity_5Min"),
		L("RoundingGranularity_6Min"),
		L("RoundingGranularity_10Min"),
		L("RoundingGranularity_12Min"),
		L("RoundingGranularity_15Min"),
		L("RoundingGranularity_30Min"),
		L("RoundingGranularity_60Min")
	];
}

#endregion

#region Helper Classes
public sealed class Overtime
{
	public string Text { get; set; } = null!;
	public Color TagColor { get; set; }
	public Color OvertimeColor { get; set; }
}

#endregion

#region Entities

internal class ListEntry : ObservableBase, IComparable<ListEntry>
{
	/// <summary>
	/// Refreshes the owning WorkDay too, so its totals update; an empty name conventionally signals
	/// that every property changed.
	/// </summary>
	public void NotifyChanged(string name = "")
	{
		RaisePropertyChanged(name);
		WorkDay?.NotifyChanged();
	}

	internal WorkDay? WorkDay { get; set; }

	[NotNull] public DateTime Start { get; set; }

	/// <summary>
	/// Compares the other entry's Start against this one's, which reverses the order so sorting
	/// puts the newest entry first; a null other throws.
	/// </summary>
	public int CompareTo(ListEntry? other) => other!.Start.CompareTo(Start);

	public DateTime GetStartOfGrouping(ListGrouping grouping) => GetStartOfGrouping(grouping, Start);

	public static DateTime GetStartOfGrouping(ListGrouping grouping, DateTime date) => grouping switch
	{
		ListGrouping.ByDay => date.Date,
		ListGrouping.ByWeek => date.StartOfWeek(),
		ListGrouping.ByMonth => date.StartOfMonth(),
		ListGrouping.ByQuarter => date.StartOfQuarter(),
		ListGrouping.ByYear => date.StartOfYear(),
		_ => throw new ArgumentException("unknown list grouping " + grouping)
	};

}

[Table("WorkUnits"), Preserve(AllMembers = true)]
internal sealed class WorkUnit : ListEntry
{
	private bool isInEditMode;

	/// <summary>
	/// Keeps the given calendar day but takes the current clock time, so the one-hour default span
	/// is chosen as it would be today.
	/// </summary>
	public static WorkUnit CreateForDay(DateTime day) => CreateNew(day.Date + DateTime.Now.TimeOfDay);

	public static WorkUnit CreateNew() => CreateNew(DateTime.Now);

	private static WorkUnit CreateNew(DateTime now)
	{
		DateTime start, end;
		var nowDay = now.Date;
		// Takes the latest-ending unit only when the first list entry is a WorkDay; a running
		// timer has End equal to DateTime.MinValue, so it never wins MaxBy.
		if (ListManager.List.FirstOrDefault() is WorkDay currentDay &&
			currentDay.ChildWorkUnits.MaxBy(x => x.End) is { } lastUnit)
		{
			// Fills the gap since the last unit when that unit ended today, less than 4 hours ago
			// and more than a minute ago; for example, a unit that ended at 09:00 with now at
			// 10:20 gives 09:00–10:20.
			if (lastUnit.End.Date == nowDay && lastUnit.End > now.AddHours(-4) && now - lastUnit.End > TimeSpan.FromMinutes(1))
			{
				// Times are trimmed to whole minutes.
				start = lastUnit.End.Trim(TimeSpan.TicksPerMinute);
				end = now.Trim(TimeSpan.TicksPerMinute);
			}
			else
			{
				// Otherwise the span is one hour: at 10:15 it is 09:15–10:15, but at 00:30 the
				// hour before would cross midnight, so it becomes 00:30–01:30.
				start = (nowDay < now.AddHours(-1) ? now.AddHours(-1) : now).Trim(TimeSpan.TicksPerMinute);
				end = (nowDay < now.AddHours(-1) ? now : now.AddHours(1)).Trim(TimeSpan.TicksPerMinute);
			}
		}
		else
		{
			start = (nowDay < now.AddHours(-1) ? now.AddHours(-1) : now).Trim(TimeSpan.TicksPerMinute);
			end = (nowDay < now.AddHours(-1) ? now : now.AddHours(1)).Trim(TimeSpan.TicksPerMinute);
		}

		// The duration equals the full span, so a new unit starts with no pause.
		return CreateNew(start, end, end - start);
	}

	public static WorkUnit CreateNew(DateTime start, DateTime end, TimeSpan duration,
		int? projectId = null, string? description = null, string? details = null)
	{
		var unit = new WorkUnit();
		if (projectId is not null)
		{
			unit.Project = DatabaseHelper.Projects.FirstOrDefault(x => x.ProjectId == projectId);
		}
		// Used when no projectId is given or no project matches it; the next line assumes a
		// default project exists.
		unit.Project ??= DatabaseHelper.GetDefaultProject();
		unit.ProjectId = unit.Project!.ProjectId;
		// Stored values are trimmed to whole seconds.
		unit.Start = start.Trim(TimeSpan.TicksPerSecond);
		unit.End = end.Trim(TimeSpan.TicksPerSecond);
		unit.Duration = duration.Trim(TimeSpan.TicksPerSecond);
		unit.Description = description ?? "";
		unit.Details = details ?? "";
		unit.SubtractBreak = true;
		// Union drops tags that are both auto-assigned and on the project, so each one is added
		// once.
		DatabaseHelper.AddTagsToUnit(
			unit,
			DatabaseHelper.Tags.Where(x => x.AutoAssign).Union(unit.Project!.Tags)
		);
		return unit;
	}

	public static WorkUnit FromAppointment(AppointmentEntry appointment, int? projectId = null) => CreateNew(
		appointment.Start, appointment.End, appointment.End - appointment.Start, 
		projectId, appointment.Title, appointment.Details);

	[PrimaryKey, NotNull, AutoIncrement] public int WorkUnitId { get; set; }
	internal Project Project { get; set; }
	[NotNull] public int ProjectId { get; set; }
	[NotNull] public TimeSpan Duration { get; set; }
	[NotNull] public DateTime End { get; set; }
	[NotNull] public string Description { get; set; }
	[NotNull] public string Details { get; set; }
	public bool ExistsInDatabase => WorkUnitId != 0;
	internal ObservableCollection<WorkUnitTag> Tags { get; set; } = new();
	internal bool SubtractBreak { get; set; }
	/// <summary>
	/// Span minus the tag-adjusted duration, floored at zero; an 8 h span with 7.5 h gives 30 min.
	/// A running timer's MinValue End makes the result negative, so it shows 0.
	/// </summary>
	public long PauseUnroundedTicks => Math.Max(0, (End - Start - DurationWithTimerUnrounded).Ticks);
	/// <summary>
	/// Uses the stored Duration without tags or timer, and is zero while the timer runs.
	/// </summary>
	public TimeSpan PauseRaw => End == DateTime.MinValue ? TimeSpan.Zero : End - Start - Duration;
	public bool ShowPausePanel => !IsCurrentTimer && Settings.ShowBreaks;
	public bool CanClearPause => PauseRaw >= TimeSpan.FromMinutes(1);
	public bool HasDescription => !string.IsNullOrEmpty(Description);
	public bool HasDetails => !string.IsNullOrEmpty(Details);

	/// <summary>
	/// A threshold of one hundredth treats tiny floating-point leftovers as no earnings.
	/// </summary>
	public bool HasEarnings => Math.Abs(Wage) >= 0.01;
	public string ListElementText => Settings.ListGrouping switch
	{
		ListGrouping.ByDay => $"{Start.FormatTime()} - {End.FormatTime()}",
		_ => Settings.ShowWorkInterval
			? $"{Start.FormatDateWithWeekday()}, {Start.FormatTime()} - {End.FormatTime()}"
			: Start.FormatDateWithWeekday()
	};

	public double Wage => GetWage(true);

	public double GetWage(bool withEarningAdjustments)
	{
		// get work unit salary adjustment
		var hourlyRate = Project.HourlyRate;
		double workHours = 0;
		// For lump-sum projects, workHours becomes this unit's share of all project time, so the
		// rate acts as a total fee: 2 h of 8 h at 1000 gives 0.25 × 1000 = 250. An unsaved unit
		// adds its own ticks to the total, and a non-positive rate or zero duration leaves the
		// share at 0.
		if (!Project.IsLumpSum)
			workHours = DurationWithTimer.TotalHours;
		else if (Project.HourlyRate > 0 && DurationWithTimer.Ticks > 0)
		{
			var totalSum = Project.WorkUnits.Sum(x => x.DurationWithTimer.Ticks);
			if (!ExistsInDatabase) totalSum += DurationWithTimer.Ticks;
			workHours = (double)DurationWithTimer.Ticks / totalSum;
		}

		// Rate-setting tags run first, and the last matching tag in list order wins.
		foreach (var unitTag in Tags.Where(x => x.Tag.TagType == TagType.AdjustHourlyRate))
		{
			var tag = unitTag.Tag;

			if (tag.AdjustmentType == AdjustmentType.Equals)
				hourlyRate = tag.AdjustmentValue;
			else if (tag.AdjustmentType == AdjustmentType.VariableEquals)
				hourlyRate = unitTag.RelationNumberValue;
		}


		// Multiply and divide add their change relative to the base rate instead of compounding:
		// base 20 with ×1.5 and +5 gives 20 + 10 + 5 = 35, and two ×1.5 tags give 40, not 45.
		var adjustedHourlyRate = hourlyRate;
		foreach (var unitTag in Tags.Where(x => x.Tag.TagType == TagType.AdjustHourlyRate))
		{
			var tag = unitTag.Tag;
			
			if (tag.AdjustmentType == AdjustmentType.Plus)
				adjustedHourlyRate += tag.AdjustmentValue;
			else if (tag.AdjustmentType == AdjustmentType.Minus)
				adjustedHourlyRate -= tag.AdjustmentValue;
			else if (tag.AdjustmentType == AdjustmentType.Multiply)
				adjustedHourlyRate += hourlyRate * tag.AdjustmentValue - hourlyRate;
			else if (tag.AdjustmentType == AdjustmentType.Divide)
				adjustedHourlyRate += hourlyRate / tag.AdjustmentValue - hourlyRate;
			else if (tag.AdjustmentType == AdjustmentType.VariablePlusMinus)
				adjustedHourlyRate += unitTag.RelationNumberValue;
			else if (tag.AdjustmentType == AdjustmentType.VariableMultiply)
				adjustedHourlyRate += hourlyRate * unitTag.RelationNumberValue - hourlyRate;
		}

		var wage = adjustedHourlyRate * workHours;

		// With the flag false, only hourly-rate tags apply, and earnings tags are ignored.
		if (!withEarningAdjustments)
			return wage;

		// get salary adjustments, apply fix ones first, then the variable ones
		var earningAdjustment = wage;
		foreach (var unitTag in Tags.Where(x => x.Tag.TagType == TagType.AdjustEarnings))
		{
			var tag = unitTag.Tag;

			// An Equals or VariableEquals earnings tag replaces the computed wage, and the last
			// one wins.
			if (tag.AdjustmentType == AdjustmentType.Equals)
				earningAdjustment = tag.AdjustmentValue;
			else if (tag.AdjustmentType == AdjustmentType.VariableEquals)
				earningAdjustment = unitTag.RelationNumberValue;
		}
		
		// get adjusted wage
		var adjustedWage = earningAdjustment;
		// Same delta scheme, based on the replaced amount: wage 100, Equals 80, ×1.1 gives 80 + 8
		// = 88.
		foreach (var unitTag in Tags.Where(x => x.Tag.TagType == TagType.AdjustEarnings))
		{
			var tag = unitTag.Tag;
			
			if (tag.AdjustmentType == AdjustmentType.Plus)
				adjustedWage += tag.AdjustmentValue;
			else if (tag.AdjustmentType == AdjustmentType.Minus)
				adjustedWage -= tag.AdjustmentValue;
			else if (tag.AdjustmentType == AdjustmentType.Multiply)
				adjustedWage += earningAdjustment * tag.AdjustmentValue - earningAdjustment;
			else if (tag.AdjustmentType == AdjustmentType.Divide)
				adjustedWage += earningAdjustment / tag.AdjustmentValue - earningAdjustment;
			else if (tag.AdjustmentType == AdjustmentType.VariablePlusMinus)
				adjustedWage += unitTag.RelationNumberValue;
			else if (tag.AdjustmentType == AdjustmentType.VariableMultiply)
				adjustedWage += earningAdjustment * unitTag.RelationNumberValue - earningAdjustment;
		}

		return adjustedWage;
	}

	public string WageFormatted => Helper.FormatWage(Wage, Project.Currency);

	/// <summary>
	/// While this unit is the running timer and the watch runs, the elapsed time is added to the
	/// stored Duration.
	/// </summary>
	public TimeSpan DurationWithTimerRaw => !IsCurrentTimer || !DataManager.Current.IsWatchRunning
		? Duration
		: Duration + DataManager.GetWatchElapsed();

	public TimeSpan DurationWithTimerUnrounded
	{
		get
		{
			TimeSpan duration = DurationWithTimerRaw;

			// Tags apply in collection order, so their order matters: rounding and then adding 10
			// min differs from adding and then rounding. Plus is capped at one day,
			// VariablePlusMinus is clamped to ±1440 minutes, and Minus has no floor.
			foreach (var unitTag in Tags)
			{
				var tag = unitTag.Tag;
				if (tag.TagType == TagType.AdjustWorkTime)
				{
					duration = tag.AdjustmentType switch
					{
						AdjustmentType.Equals => TimeSpan.FromMinutes(tag.AdjustmentValue),
						AdjustmentType.Plus => (duration + TimeSpan.FromMinutes(tag.AdjustmentValue)).MinTimeSpan(TimeSpan.FromDays(1)),
						AdjustmentType.Minus => duration - TimeSpan.FromMinutes(tag.AdjustmentValue),
						AdjustmentType.Multiply => duration * tag.AdjustmentValue,
						AdjustmentType.Divide => duration / tag.AdjustmentValue,
						AdjustmentType.VariableEquals => TimeSpan.FromMinutes(unitTag.RelationNumberValue),
						AdjustmentType.VariablePlusMinus => TimeSpan.FromMinutes(Math.Clamp(duration.TotalMinutes + unitTag.RelationNumberValue, -1440, 1440)),
						AdjustmentType.VariableMultiply => duration * unitTag.RelationNumberValue,
						_ => duration
					};
				}
				else if (tag.TagType == TagType.RoundWorkTime)
				{
					// The tag's AdjustmentValue is cut to whole minutes and used as the rounding
					// step.
					duration = Helper.RoundDurationToMinutes(duration, (int)tag.AdjustmentValue, tag.RoundingType);
				}
			}
			return duration;
		}
	}

	// used to display running work tracking
	public TimeSpan DurationWithTimer
	{
		get
		{
			// Global rounding runs after every tag adjustment, so it sees the adjusted duration.
			TimeSpan duration = DurationWithTimerUnrounded;

			// custom rounding
			if (Settings.RoundingType != RoundingType.NoRounding) 
			{
				int minutes = Helper.RoundingGranularityToMinutes(Settings.RoundingGranularity);
				duration = Helper.RoundDurationToMinutes(duration, minutes, Settings.RoundingType);
			}

			return duration;
		}
	}

	public string Separator => HasDescription ? " • " : "";

	/// <summary>
	/// End equal to DateTime.MinValue is the marker for the entry being timed now.
	/// </summary>
	public bool IsCurrentTimer => End == DateTime.MinValue;

	internal bool IsInEditMode
	{
		get => isInEditMode;
		set { isInEditMode = value; NotifyChanged(nameof(IsInEditMode)); }
	}

	public bool IsTimerActive => IsCurrentTimer && DataManager.Current.IsWatchRunning;

	public bool ShowTimeInfo => Settings.ShowWorkInterval || Settings.ListGrouping != ListGrouping.ByDay;

	/// <summary>
	/// Returns the visible tags not already on this unit, matched by TagId.
	/// </summary>
	public IEnumerable<Tag> GetAddableTags() => Tools.ExceptBy(DatabaseHelper.VisibleTags, Tags, x => x.TagId, x => x.TagId);

	/// <summary>
	/// A lump-sum share depends on every unit's duration, so each tick also asks the project to
	/// recheck its fee adjustments.
	/// </summary>
	public void OnTimerUpdate()
	{
		NotifyChanged(nameof(DurationWithTimer));
		Project.CheckLumpFeeAdjustments();
	}
}

#endregion
