namespace WorkingHours;

public enum GroupingType { Daily, Monthly }
/// <summary>
/// The outcome of a sync run.
/// </summary>
public enum SyncResult { NewData, NoData, Failed }
/// <summary>
/// High byte of Tag.Type; the order is TagOptions.Types.
/// </summary>
public enum TagType { Default, AdjustWorkTime, AdjustEarnings, Overtime, RoundWorkTime, CustomValue, AdjustHourlyRate }
/// <summary>
/// Low byte of Tag.Type for the adjustment tags, in the order of TagOptions.Operators; 5 and up take a value per work unit.
/// </summary>
public enum AdjustmentType { Equals, Plus, Minus, Multiply, Divide, VariableEquals, VariablePlusMinus, VariableMultiply }
public enum OvertimeType { Daily, Weekly, Monthly, Total }
public enum CustomValueType { Numeric, Textual }
/// <summary>
/// The rounding preference's values; a rounding tag stores Up, Nearest or Down.
/// </summary>
public enum RoundingType { NoRounding, Up, Nearest, Down }
public enum RoundingGranularity { _1Min, _5Min, _6Min, _10Min, _12Min, _15Min, _30Min, _60Min }
/// <summary>
/// Stored as its number and used as the sort menu's item ids; an unset sorting reads as Custom.
/// </summary>
public enum SortType { NameAscending, NameDescending, DateAscending, DateDescending, MostRecentlyUsed, Color, Custom, Visibility }
public enum ListGrouping { ByDay, ByWeek, ByMonth, ByQuarter, ByYear, ByProject }
public enum GraphTimeSpan { Today, Yesterday, ThisWeek, LastWeek, ThisMonth, LastMonth, ThisQuarter, LastQuarter, ThisYear, LastYear, _7Days, _14Days, _30Days, _12Months, Total, Custom }
public enum DataType { Duration, Revenue }
public enum DataSource { Tasks, Tags }
public enum ChartType { Bars, Lines }
/// <summary>
/// The index in the export screen's grouping list.
/// </summary>
public enum ExportGrouping { None, Weeks, WorkDays, Tasks, WorkUnitDescription, Tags }
public enum ExportCellType { Text, Timespan, Date, Time, Number, Currency, Formula }
public enum PomodoroItemType { Pomodoro, Break }
public enum WatchAction { Start, Pause, Stop, Resume }
public enum EntryType { WorkUnit, WorkDay, Appointment }

static class NfcModes
{
    public const string MimeType = "application/zenvafen.workinghours";
}
