namespace WorkingHours;

public enum GroupingType { Daily, Monthly }
/// <summary>
/// The outcome of a sync run.
/// </summary>
public enum SyncResult { NewData, NoData, Failed }
