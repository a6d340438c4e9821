/*
 * Maps the older layout of the WorkUnits table, where start, end and duration are stored as
 * strings, and converts its rows into WorkUnit objects for the version 3 migration.
 */
using System;
using SQLite;
using MeltaRo;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

using Android.Graphics;
using Android.Content;
using AndroidX.AppCompat.App;
using Android.App;
using Color = System.Drawing.Color;
using Android.Views;
using Google.Android.Material.BottomSheet;
using Android.Widget;

namespace WorkingHours;

[PreserveAttribute(AllMembers = true)]
[TableAttribute("WorkUnits")]
internal sealed class WorkUnitV1
{
    [AutoIncrement, PrimaryKey, NotNull]
    public int WorkUnitId { get; set; }
    [NotNull]
    public int ProjectId { get; set; }

    public string Duration { get; set; }
    [NotNull]
    public string Start { get; set; }
    [NotNull]
    public string End { get; set; }
    [NotNull]
    public string Description { get; set; }
    [NotNull]
    public string Details { get; set; }

    /// <summary>
    /// Start and End are parsed with the current culture and Duration with the invariant culture. A
    /// null Description or Details becomes an empty string, and any unparsable value throws and
    /// stops the migration.
    /// </summary>
    public static List<WorkUnit> GetAllWorkUnits(SQLiteConnection oldDb)
    {

        return oldDb.Table<WorkUnitV1>().Select(x => new WorkUnit()
        {
            WorkUnitId = x.WorkUnitId,
            ProjectId = x.ProjectId,
            Description = x.Description ?? "",
            Details = x.Details ?? "",
            Start = DateTime.Parse(x.Start),
            End = DateTime.Parse(x.End),
            Duration = TimeSpan.Parse(x.Duration, CultureInfo.InvariantCulture),
        }).ToList();
    }
}
