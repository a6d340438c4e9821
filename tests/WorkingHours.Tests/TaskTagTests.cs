using System.Text.RegularExpressions;
using Xunit;
using static WorkingHours.Tests.AppDevice;

namespace WorkingHours.Tests;

/// <summary>
/// Tasks and tags: jobs 7 and 8 through the device, then the rules of tag kinds, overtime,
/// deleting and sorting tasks.
/// </summary>
public class TaskTagTests
{
    /// <summary>
    /// Type packs the kind and the subtype into one number through ConvertToType.
    /// </summary>
    static Tag NewTag(TagType kind, int subtype, double value = 0) => new()
    {
        Value = kind.ToString(), Details = "", Color = "#2196F3",
        Type = Tag.ConvertToType((int)kind, subtype), AdjustmentValue = value,
    };

    /// <summary>A unit of the given minutes at 50 an hour, with the tags (and custom values) in order.</summary>
    static WorkUnit Unit(int minutes, params (Tag Tag, string? Value)[] tags)
    {
        var start = DateTime.Today.AddHours(9);
        var unit = new WorkUnit
        {
            Project = new Project { HourlyRate = 50 },
            Start = start, End = start.AddMinutes(minutes), Duration = TimeSpan.FromMinutes(minutes),
        };
        foreach (var (tag, value) in tags)
            unit.Tags.Add(WorkUnitTag.Create(tag, unit, value!));
        return unit;
    }

    [Fact]
    public void TasksTakeAPaletteOrWheelColourAndAreDraggedDuplicatedAndLimitedForFreeUsers()
    {
        var dir = AppDevice.StartFresh();
        Run("nav", "menu tasks",
            "tap fabAdd", "type projectText Client A", "type hourlyRate 50", "tap colorPickerEditText", "tap colors_container 3", "menu save",
            "tap fabAdd", "type projectText Client B", "tap lumpSumButton", "type hourlyRate 400", "tap colorPickerEditText",
            "dialog positive", "touch colorWheel 300 60", "touch gradientSeekBar 300 20", "dialog positive");
        var wheelColour = Regex.Match(Screen(), "colorPickerEditText: \\w+ \"#(\\w+)\"").Groups[1].Value;
        // Dragging row 2 to row 0 turns "No task, Client A, Client B" into "Client B, No task,
        // Client A".
        Run("tap defaultProjectCheckbox", "menu save", "drag taskList 2 0");

        Assert.Equal(["Client B", "No task", "Client A"], DatabaseHelper.Projects.Select(x => x.Name));
        var wheelTask = DatabaseHelper.Projects[0];
        // The wheel colour is stored with an FF alpha prefix before the hex shown in the editor.
        Assert.Equal("#FF" + wheelColour, wheelTask.Color);
        Assert.True(wheelTask.IsLumpSum && wheelTask.IsDefaultProject);
        Assert.Equal(400, wheelTask.HourlyRate);
        // Palette entry 3 is stored as given, with no alpha prefix.
        Assert.Equal("#673AB7", DatabaseHelper.Projects[2].Color);

        Device.Device.Main.Invoke(() => IapHelper.IsProVersion = false); // the trial has ended
        // The duplicate and Client C make 5 tasks. The next add is refused.
        Run("longitem taskList 2", "menu duplicate", "tap fabAdd", "type projectText Client C", "menu save", "tap fabAdd");
        Assert.Contains("The free version allows up to 5 tasks.", Screen());
        Assert.Equal(5, DatabaseHelper.Projects.Count);

        // The restart shows the order and the wheel colour were stored.
        AppDevice.Start(dir);
        Assert.Equal(["Client B", "No task", "Client A", "Client A", "Client C"], DatabaseHelper.Projects.Select(x => x.Name));
        Assert.Equal("#FF" + wheelColour, DatabaseHelper.Projects[0].Color);
    }

    [Fact]
    public void TheColourWheelReportsOpaqueWhite()
    {
        AppDevice.Start(AppDevice.NewDir());
        var reported = Device.Device.Main.Invoke(() =>
        {
            var wheel = new FenlaRio.ColorWheelLib.ColorWheel(Android.App.Application.Context);
            int? rgb = null;
            wheel.SetColorChangeListener(x => rgb = x);
            wheel.SetRgb(255, 255, 255);
            return rgb;
        });
        // -1 is 0xFFFFFFFF as a signed int: white with alpha FF.
        Assert.Equal(-1, reported);
    }

    [Fact]
    public void RoundingAndEarningsTagsChangeAUnitUntilRemovedFromItsDay()
    {
        AppDevice.StartFresh();
        Run("nav", "menu tasks", "tap fabAdd", "type projectText Client A", "type hourlyRate 50", "type currency EUR", "menu save",
            "nav", "menu tags",
            "tap fabAdd", "type tagText Round", "tap typeSelector", "choose 4", "tap granularitySelector", "choose 5", "menu save",
            "tap fabAdd", "type tagText Bonus", "tap typeSelector", "choose 2", "tap operatorSelector", "choose 1", "type valueText 10", "menu save",
            "nav", "menu timeline", "menu add", "tap projectSelector", "choose 1",
            "tap startPicker", "time 9:00", "dialog positive", "tap endPicker", "time 9:37", "dialog positive",
            "menu menuItemTag", "menu Round", "menu menuItemTag", "menu Bonus", "menu menuItemDone");

        var unit = Assert.Single(DatabaseHelper.AllWorkUnits.Values);
        Assert.Equal(TimeSpan.FromMinutes(37), unit.Duration);
        // 37 minutes rounded to 45 by the Round tag.
        Assert.Equal(TimeSpan.FromMinutes(45), unit.DurationWithTimer);
        // 45 minutes at 50 an hour is 37.50, and Bonus adds 10: 47.50.
        Assert.Equal(47.5, unit.Wage, 6);
        Assert.Contains("| EUR47.50 | 45 min", Screen());

        Run("longitem timelineList 0", "menu Remove tag", "menu Bonus");
        Assert.Equal(37.5, unit.Wage, 6);
        Assert.Contains("| EUR37.50 | 45 min", Screen());
    }

    [Fact]
    public void ConvertToTypePacksTheKindAboveTheSubtype()
    {
        var variable = new Tag { Type = Tag.ConvertToType((int)TagType.AdjustWorkTime, (int)AdjustmentType.VariablePlusMinus) };
        // The packed value of both; kind and subtype are read back out of it.
        Assert.Equal(262, variable.Type);
        Assert.Equal(TagType.AdjustWorkTime, variable.TagType);
        Assert.Equal(AdjustmentType.VariablePlusMinus, variable.AdjustmentType);
        Assert.True(variable.IsCustomValueTag);
        Assert.Equal(RoundingType.Down, new Tag { Type = Tag.ConvertToType((int)TagType.RoundWorkTime, (int)RoundingType.Down) }.RoundingType);
        Assert.True(new Tag { Type = Tag.ConvertToType((int)TagType.CustomValue, (int)CustomValueType.Textual) }.IsTextualCustomTag);
    }

    [Theory]
    [InlineData(AdjustmentType.Equals, 30, null, 30)]
    [InlineData(AdjustmentType.Plus, 30, null, 90)]
    [InlineData(AdjustmentType.Minus, 15, null, 45)]
    [InlineData(AdjustmentType.Multiply, 2, null, 120)]
    [InlineData(AdjustmentType.Divide, 4, null, 15)]
    [InlineData(AdjustmentType.VariableEquals, 0, "20", 20)]
    [InlineData(AdjustmentType.VariablePlusMinus, 0, "-10", 50)]
    [InlineData(AdjustmentType.VariableMultiply, 0, "1.5", 90)]
    public void WorkTimeTagsAdjustAnHourToTheUnroundedDuration(AdjustmentType op, double value, string? customValue, int minutes)
    {
        AppDevice.Start(AppDevice.NewDir());
        var unit = Unit(60, (NewTag(TagType.AdjustWorkTime, (int)op, value), customValue));
        // From 60 minutes, e.g. Plus 30 gives 90, Divide 4 gives 15, and a custom "-10" gives 50.
        Assert.Equal(TimeSpan.FromMinutes(minutes), unit.DurationWithTimerUnrounded);
    }

    [Fact]
    public void RoundingTagsRoundOnlyWhatComesBeforeThem()
    {
        AppDevice.Start(AppDevice.NewDir());
        (Tag, string?) Round(RoundingType type) => (NewTag(TagType.RoundWorkTime, (int)type, 15), null);
        (Tag, string?) plus10 = (NewTag(TagType.AdjustWorkTime, (int)AdjustmentType.Plus, 10), null);
        // To 15 minutes: 37 up is 45, 37 nearest is 30, 38 down is 30.
        Assert.Equal(TimeSpan.FromMinutes(45), Unit(37, Round(RoundingType.Up)).DurationWithTimerUnrounded);
        Assert.Equal(TimeSpan.FromMinutes(30), Unit(37, Round(RoundingType.Nearest)).DurationWithTimerUnrounded);
        Assert.Equal(TimeSpan.FromMinutes(30), Unit(38, Round(RoundingType.Down)).DurationWithTimerUnrounded);
        // Rounded first, then +10: 45 + 10 = 55. With +10 first, 47 rounds up to 60.
        Assert.Equal(TimeSpan.FromMinutes(55), Unit(37, Round(RoundingType.Up), plus10).DurationWithTimerUnrounded);
        Assert.Equal(TimeSpan.FromMinutes(60), Unit(37, plus10, Round(RoundingType.Up)).DurationWithTimerUnrounded);
    }

    [Theory]
    [InlineData(TagType.AdjustHourlyRate, AdjustmentType.Equals, 100, null, 200)]
    [InlineData(TagType.AdjustHourlyRate, AdjustmentType.Plus, 10, null, 120)]
    [InlineData(TagType.AdjustHourlyRate, AdjustmentType.Minus, 10, null, 80)]
    [InlineData(TagType.AdjustHourlyRate, AdjustmentType.Multiply, 3, null, 300)]
    [InlineData(TagType.AdjustHourlyRate, AdjustmentType.Divide, 2, null, 50)]
    [InlineData(TagType.AdjustHourlyRate, AdjustmentType.VariableEquals, 0, "80", 160)]
    [InlineData(TagType.AdjustHourlyRate, AdjustmentType.VariablePlusMinus, 0, "-5", 90)]
    [InlineData(TagType.AdjustHourlyRate, AdjustmentType.VariableMultiply, 0, "1.5", 150)]
    [InlineData(TagType.AdjustEarnings, AdjustmentType.Equals, 70, null, 70)]
    [InlineData(TagType.AdjustEarnings, AdjustmentType.Plus, 10, null, 110)]
    [InlineData(TagType.AdjustEarnings, AdjustmentType.Minus, 10, null, 90)]
    [InlineData(TagType.AdjustEarnings, AdjustmentType.Multiply, 3, null, 300)]
    [InlineData(TagType.AdjustEarnings, AdjustmentType.Divide, 4, null, 25)]
    [InlineData(TagType.AdjustEarnings, AdjustmentType.VariableEquals, 0, "80", 80)]
    [InlineData(TagType.AdjustEarnings, AdjustmentType.VariablePlusMinus, 0, "-5", 95)]
    [InlineData(TagType.AdjustEarnings, AdjustmentType.VariableMultiply, 0, "1.5", 150)]
    public void RateAndEarningsTagsAdjustTwoHoursAtFifty(TagType kind, AdjustmentType op, double value, string? customValue, double wage)
    {
        AppDevice.Start(AppDevice.NewDir());
        var unit = Unit(120, (NewTag(kind, (int)op, value), customValue));
        // Two hours at 50 is 100. Rate tags scale the rate (Equals 100 gives 200) and earnings
        // tags the total (Plus 10 gives 110).
        Assert.Equal(wage, unit.GetWage(true), 6);
        // Without adjustments only earnings tags drop out, leaving 100.
        Assert.Equal(kind == TagType.AdjustEarnings ? 100 : wage, unit.GetWage(false), 6);
    }

    [Fact]
    public void EqualsTagsSetTheBaseBeforeTheOtherOperatorsWhateverTheirOrder()
    {
        AppDevice.Start(AppDevice.NewDir());
        (Tag, string?) Op(TagType kind, AdjustmentType op, double value) => (NewTag(kind, (int)op, value), null);
        // The rate is set to 100 and then raised by 10: 2 × 110 = 220. Earnings: 70 + 10 = 80.
        Assert.Equal(220, Unit(120, Op(TagType.AdjustHourlyRate, AdjustmentType.Plus, 10), Op(TagType.AdjustHourlyRate, AdjustmentType.Equals, 100)).Wage, 6);
        Assert.Equal(80, Unit(120, Op(TagType.AdjustEarnings, AdjustmentType.Plus, 10), Op(TagType.AdjustEarnings, AdjustmentType.Equals, 70)).Wage, 6);
    }

    [Fact]
    public void WorkDayOvertimesCompareTheTaggedUnitsWithTheStandardHoursOfTheGrouping()
    {
        AppDevice.Start(AppDevice.NewDir());
        var daily = NewTag(TagType.Overtime, (int)OvertimeType.Daily, 8);
        var weekly = NewTag(TagType.Overtime, (int)OvertimeType.Weekly, 40);
        Device.Device.Main.Invoke(() => { DatabaseHelper.AddUpdateTag(daily); DatabaseHelper.AddUpdateTag(weekly); });
        // 9 hours carrying both the daily 8 h and the weekly 40 h tag.
        var tagged = Unit(9 * 60, (daily, null), (weekly, null));
        WorkDay Day(ListGrouping grouping, params WorkUnit[] units) => new(DateTime.Today, units.ToList(), grouping);

        // Only the tagged unit counts: 9 − 8 = +1 h. The untagged 2 h unit is left out.
        Assert.Equal("+1 h", Assert.Single(Day(ListGrouping.ByDay, tagged, Unit(120)).Overtimes).Text);
        Assert.Equal("-7 h", Assert.Single(Day(ListGrouping.ByDay, Unit(60, (daily, null))).Overtimes).Text);
        // With no tagged unit there is no overtime at all.
        Assert.Empty(Day(ListGrouping.ByDay, Unit(600)).Overtimes);
        Settings.ListGrouping = ListGrouping.ByWeek;
        // By week: 9 − 40 = −31 h.
        Assert.Equal("-31 h", Assert.Single(Day(ListGrouping.ByWeek, tagged).Overtimes).Text);
        Settings.ListGrouping = ListGrouping.ByQuarter;
        // Quarters take neither the daily nor the weekly tag.
        Assert.Empty(Day(ListGrouping.ByQuarter, tagged).Overtimes);
    }

    [Fact]
    public void TryDeleteTaskRefusesTheLastVisibleTaskEvenBesideAHiddenOne()
    {
        AppDevice.StartFresh();
        var visible = DatabaseHelper.Projects.Single();
        var hidden = Device.Device.Main.Invoke(() =>
        {
            var task = Project.CreateNew();
            task.Hidden = true;
            DatabaseHelper.AddUpdateProject(task);
            return task;
        });

        // The hidden task does not count, so the only visible one is refused.
        Device.Device.Main.Invoke(() => DatabaseHelper.TryDeleteTask(visible));
        Assert.Contains("The last visible task cannot be deleted.", Screen());
        Run("dialog positive");
        // The hidden task may be deleted once the dialog is confirmed.
        Device.Device.Main.Invoke(() => DatabaseHelper.TryDeleteTask(hidden));
        Run("dialog positive");
        Assert.Equal([visible], DatabaseHelper.Projects);
    }

    [Theory]
    [InlineData(SortType.NameAscending, "A B C No task")]
    [InlineData(SortType.NameDescending, "No task C B A")]
    [InlineData(SortType.DateDescending, "A C B No task")]
    [InlineData(SortType.MostRecentlyUsed, "B A No task C")]
    [InlineData(SortType.Color, "A No task B C")]
    [InlineData(SortType.Visibility, "No task B A C")]
    public void SortTasksOrdersByTheSortTypeAndKeepsItAfterARestart(SortType sortType, string order)
    {
        var dir = AppDevice.NewDir();
        AppDevice.Start(dir);
        Device.Device.Main.Invoke(() =>
        {
            // "No task" yellow, then B green, C blue and hidden, A red, created in that order.
            DatabaseHelper.Projects[0].Color = "#FFFF00";
            foreach (var (name, colour) in new[] { ("B", "#00FF00"), ("C", "#0000FF"), ("A", "#FF0000") })
            {
                var task = Project.CreateNew();
                (task.Name, task.Color, task.Hidden) = (name, colour, name == "C");
                DatabaseHelper.AddUpdateProject(task);
                // C gets no unit. B's unit starts at 10 and A's at 8, so B is the most recently
                // used.
                if (name != "C")
                    DatabaseHelper.AddUpdateWorkUnit(WorkUnit.CreateNew(DateTime.Today.AddHours(name == "B" ? 10 : 8), DateTime.Today.AddHours(11), TimeSpan.FromHours(1), task.ProjectId));
            }
            // Stores the recoloured default task.
            DatabaseHelper.AddUpdateProject(DatabaseHelper.Projects[0]);
            DatabaseHelper.SortTasks(sortType);
        });
        Assert.Equal(order, string.Join(" ", DatabaseHelper.Projects.Select(x => x.Name)));

        // The restart shows the sort order was stored.
        AppDevice.Start(dir);
        Assert.Equal(order, string.Join(" ", DatabaseHelper.Projects.Select(x => x.Name)));
    }
}
