using System.Text.RegularExpressions;
using Xunit;
using static WorkingHours.Tests.AppDevice;

namespace WorkingHours.Tests;

public class WorkUnitTests
{
    /// <summary>The number of the first list row on the screen that shows the text.</summary>
    static int Row(string text) => int.Parse(Regex.Match(Device.Device.Screen(), @"(?m)^\s+(\d+): .*" + Regex.Escape(text)).Groups[1].Value);

    static List<WorkUnit> Units() => DatabaseHelper.Db.Table<WorkUnit>().ToList();

    static Tag NewTag(string value, Project? task = null, bool autoAssign = false) => Device.Device.Main.Invoke(() =>
    {
        var tag = Tag.CreateNew();
        tag.Value = value;
        tag.AutoAssign = autoAssign;
        if (task != null)
            tag.Projects.Add(task);
        DatabaseHelper.AddUpdateTag(tag);
        return tag;
    });

    static WorkUnit Save(Project task, string start, string end, TimeSpan duration, string text = "", params Tag[] tags) => Device.Device.Main.Invoke(() =>
    {
        var unit = WorkUnit.CreateNew(DateTime.Parse(start), DateTime.Parse(end), duration, task.ProjectId, text);
        DatabaseHelper.AddTagsToUnit(unit, tags);
        // Returns the unit as stored. After a midnight cut that is the last part.
        return DatabaseHelper.AddUpdateWorkUnit(unit);
    });

    [Fact]
    public void WorkUnitIsAddedEditedWithSuggestionsAndDeleted()
    {
        AppDevice.StartFresh();
        var task = NewTask("Client A");
        NewTag("Urgent");
        Run("menu add", "type description Design review", "tap projectSelector", $"choose {DatabaseHelper.Projects.IndexOf(task)}",
            "tap dayPicker", "date 2020-03-10", "dialog positive", "tap startPicker", "time 9:00", "dialog positive",
            "tap endPicker", "time 12:30", "dialog positive", "tap durationPicker", "time 5:00", "dialog positive",
            "tap pausePicker", "time 0:30", "dialog positive", "menu menuItemTag", "choose 0", "menu menuItemDone");
        // A duration longer than the span moves the start back from the end set last.
        var unit = Assert.Single(Units());
        // The 5:00 duration puts the start at 7:30. The 0:30 pause then leaves 4.5 h.
        Assert.Equal((DateTime.Parse("2020-03-10 7:30"), DateTime.Parse("2020-03-10 12:30"), TimeSpan.FromHours(4.5), task.ProjectId, "Design review"),
            (unit.Start, unit.End, unit.Duration, unit.ProjectId, unit.Description));
        Assert.Single(DatabaseHelper.Db.Table<WorkUnitTag>().Where(x => x.WorkUnitId == unit.WorkUnitId));

        // A new unit left with back is not stored; an excluded suggestion is not offered again.
        Run("menu add", "type description Des", "wait 1");
        Assert.Contains("0: Design review", Device.Device.Screen());
        // The clear button on suggestion 0 adds it to the excluded descriptions.
        Run("item description 0 suggestionClearButton", "type description De", "wait 1");
        Assert.DoesNotContain("0: Design review", Device.Device.Screen());
        Assert.Contains("Design review", DatabaseHelper.ExcludedDescriptions);
        Run("back");
        Assert.Single(Units());

        // Tapping the day row expands it so its units are listed.
        Run($"item timelineList {Row("10 Mar 2020")}");
        Run($"item timelineList {Row("Design review")}", "type description Review", "back");
        Assert.Equal("Review", Assert.Single(Units()).Description);
        // The negative answer keeps the unit; only the second delete removes it.
        Run($"item timelineList {Row("Review")}", "menu menuItemDelete", "dialog negative", "menu menuItemDelete", "dialog positive");
        Assert.Empty(Units());
    }

    [Fact]
    public void UnitIsSplitDuplicatedAndReassignedAndDayDuplicatedReassignedAndDeleted()
    {
        AppDevice.StartFresh();
        var (a, b) = (NewTask("Client A"), NewTask("Client B"));
        Save(a, "2020-03-10 13:00", "2020-03-10 15:00", TimeSpan.FromHours(2), "Code review");
        Save(a, "2020-03-10 9:00", "2020-03-10 10:00", TimeSpan.FromHours(1), "Design");
        Save(b, "2020-03-11 10:00", "2020-03-11 12:00", TimeSpan.FromHours(2), "Deploy");

        Run($"item timelineList {Row("10 Mar 2020")}");
        // Splits 13:00–15:00 into 13:00–14:00 and 14:00–15:00, one hour each.
        Run($"longitem timelineList {Row("Code review")}", "menu Split", "slide splitSlider 840", "dialog positive");
        Run($"longitem timelineList {Row("Design")}", "menu Set task", "menu Client B");
        // Duplicates, of a unit or a day, land on today.
        Run($"longitem timelineList {Row("Design")}", "menu Duplicate");
        Run($"longitem timelineList {Row("11 Mar 2020")}", "menu Set task", "menu Client A");
        Run($"longitem timelineList {Row("11 Mar 2020")}", "menu Duplicate");
        Run($"longitem timelineList {Row("11 Mar 2020")}", "menu Delete", "dialog negative");
        Assert.Equal(6, Units().Count);
        // After the refused delete 6 units remain. Confirming removes the 11 Mar day, leaving 5.
        Run($"longitem timelineList {Row("11 Mar 2020")}", "menu Delete", "dialog positive");

        string Of(WorkUnit x) => $"{x.Start:HH:mm}-{x.End:HH:mm} {x.Duration} {x.ProjectId} {x.Description}";
        Assert.Equal([$"09:00-10:00 01:00:00 {b.ProjectId} Design", $"13:00-14:00 01:00:00 {a.ProjectId} Code review", $"14:00-15:00 01:00:00 {a.ProjectId} Code review"],
            Units().Where(x => x.Start.Date == new DateTime(2020, 3, 10)).Select(Of).Order());
        Assert.Equal([$"09:00-10:00 01:00:00 {b.ProjectId} Design", $"10:00-12:00 02:00:00 {a.ProjectId} Deploy"],
            Units().Where(x => x.Start.Date == DateTime.Today).Select(Of).Order());
        Assert.Equal(5, Units().Count);
        Assert.DoesNotContain("11 Mar 2020", Device.Device.Screen());
    }

    [Fact]
    public void TimelineGroupsExpandsAndFilters()
    {
        AppDevice.StartFresh();
        var (a, b) = (NewTask("Client A"), NewTask("Client B"));
        var (urgent, remote) = (NewTag("Urgent"), NewTag("Remote"));
        NewTag("Other");
        Save(a, "2020-03-10 9:00", "2020-03-10 10:00", TimeSpan.FromHours(1), "Code review", urgent);
        Save(b, "2020-03-11 9:00", "2020-03-11 10:00", TimeSpan.FromHours(1), "Deploy");
        Save(a, "2020-05-04 9:00", "2020-05-04 10:00", TimeSpan.FromHours(1), "Planning", urgent, remote);
        string[] days = ["10 Mar 2020", "11 Mar 2020", "4 May 2020"];
        void Shown(params string[] shown) => Assert.Equal(shown, days.Where(Device.Device.Screen().Contains));

        // Grouping 3 is by quarter, 4 by year and 0 by day. Q2 holds only the 1 h May unit.
        Run("nav", "menu settings", "item list 0", "choose 3", "back");
        Assert.Contains("0: Q2 2020 | 1 h", Device.Device.Screen());
        Run($"item timelineList {Row("Q1 2020")}");
        Assert.Contains("Tue, 10 Mar 2020 | Code review", Device.Device.Screen());
        Run($"item timelineList {Row("Q1 2020")}");
        Assert.DoesNotContain("Code review", Device.Device.Screen());
        Run("nav", "menu settings", "item list 0", "choose 4", "back");
        Assert.Contains("0: 2020 | 3 h", Device.Device.Screen());
        Run("nav", "menu settings", "item list 0", "choose 0", "back");
        Shown(days);

        // Unticking Client A leaves only Client B's day.
        Run("menu filter", $"item projects_filter_list {DatabaseHelper.VisibleProjects.ToList().IndexOf(a)}");
        Shown("11 Mar 2020");
        Run("tap task_filter_invert");
        Shown("10 Mar 2020", "4 May 2020");
        Run("tap task_filter_invert", "tap button_selectalltasks", "type filter_text plan", "wait 1");
        Shown("4 May 2020");
        // Select-all on the tags tab unticks every tag, so nothing passes.
        Run("type filter_text", "wait 1", "item filter_dialog_tabs 1", "tap button_selectalltags");
        Assert.Contains("No items match the filter.", Device.Device.Screen());
        Run($"item tags_filter_list {DatabaseHelper.Tags.IndexOf(urgent)}", $"item tags_filter_list {DatabaseHelper.Tags.IndexOf(remote)}");
        Shown("10 Mar 2020", "4 May 2020");
        // OR showed either tag. AND needs both, which only 4 May has.
        Run("tap tag_filter_and_operator");
        Shown("4 May 2020");
        Run("tap tag_filter_invert");
        Shown("10 Mar 2020", "11 Mar 2020");
        // Back leaves filter mode on the timeline shown again, and returns to it from another screen.
        Run("back", "nav", "menu analytics", "nav", "menu timeline", "back");
        Assert.False(ListManager.FilterActive);
        Shown(days);
        Run("menu filter", "back", "nav", "menu analytics", "menu clear_filter", "back");
        Assert.False(ListManager.FilterActive);
        Shown(days);
    }

    static string Span(WorkUnit x) => $"{x.Start:yyyy-MM-dd HH:mm:ss}-{x.End:HH:mm:ss} {x.Duration}";

    [Fact]
    public void SavingCutsAUnitAtMidnightAndCarriesTheRestToTheNextDay()
    {
        AppDevice.Start(AppDevice.NewDir());
        var tag = NewTag("Night");
        var last = Save(NewTask("Client A"), "2020-03-10 22:00", "2020-03-11 02:00", TimeSpan.FromHours(4), "Deploy", tag);
        var units = Units().OrderBy(x => x.Start).ToList();
        // 4 h from 22:00 is cut at 23:59 (1:59). The remaining 2:01 starts at midnight.
        Assert.Equal(["2020-03-10 22:00:00-23:59:00 01:59:00", "2020-03-11 00:00:00-02:01:00 02:01:00"], units.Select(Span));
        Assert.Equal(units[1].WorkUnitId, last.WorkUnitId);
        Assert.All(units, x => Assert.Equal("Deploy", x.Description));
        // The tag is copied to both parts.
        Assert.Equal(2, DatabaseHelper.Db.Table<WorkUnitTag>().Count(x => x.TagId == tag.TagId));
    }

    [Theory]
    [InlineData("11:00", "13:00", 120, 90)]
    [InlineData("11:00", "12:10", 70, 60)]
    [InlineData("12:40", "13:00", 20, 20)]
    public void SavingTakesOffThePartOfTheBreakInsideTheUnitOnce(string start, string end, int minutes, int expected)
    {
        AppDevice.Start(AppDevice.NewDir());
        Device.Device.Main.Invoke(() => Settings.Break = true);
        // The cases show how much break lies inside each unit: 11–13 loses 30 minutes, 11–12:10
        // loses 10, and 12:40–13:00 loses nothing.
        var unit = Save(NewTask("Client A"), "2020-03-10 " + start, "2020-03-10 " + end, TimeSpan.FromMinutes(minutes));
        // Saving the same unit again takes nothing more off.
        Device.Device.Main.Invoke(() => DatabaseHelper.AddUpdateWorkUnit(unit));
        Assert.Equal(TimeSpan.FromMinutes(expected), Assert.Single(Units()).Duration);
    }

    [Fact]
    public void SplitKeepsTheShareOfTheDurationInWholeSecondsAndCopiesTheRest()
    {
        AppDevice.Start(AppDevice.NewDir());
        var tag = NewTag("Urgent");
        var unit = Save(NewTask("Client A"), "2020-03-10 13:00", "2020-03-10 15:00", new TimeSpan(1, 0, 1), "Review", tag);
        Device.Device.Main.Invoke(() => ListManager.SplitWorkUnit(unit, 1.0 / 3));
        var units = Units().OrderBy(x => x.Start).ToList();
        // One third of 3601 s is 1200.33, kept as 1200 s. The other part gets 2401 s. The span is
        // cut at 13:40, a third of 2 h.
        Assert.Equal(["2020-03-10 13:00:00-13:40:00 00:20:00", "2020-03-10 13:40:00-15:00:00 00:40:01"], units.Select(Span));
        Assert.All(units, x => Assert.Equal(("Review", unit.ProjectId), (x.Description, x.ProjectId)));
        Assert.Equal(2, DatabaseHelper.Db.Table<WorkUnitTag>().Count(x => x.TagId == tag.TagId));
    }

    [Fact]
    public void SettingATaskSwapsTheOldTasksTagsForTheNewOnes()
    {
        AppDevice.Start(AppDevice.NewDir());
        var (a, b) = (NewTask("Client A"), NewTask("Client B"));
        var (ofA, autoOfA, ofB, own) = (NewTag("Of A", a), NewTag("Auto", a, true), NewTag("Of B", b), NewTag("Own"));
        var unit = Save(a, "2020-03-10 9:00", "2020-03-10 10:00", TimeSpan.FromHours(1), "", own);
        int[] Stored() => [.. DatabaseHelper.Db.Table<WorkUnitTag>().Select(x => x.TagId).Order()];
        // Saving under A adds A's tags to the unit's own.
        Assert.Equal([ofA.TagId, autoOfA.TagId, own.TagId], Stored());

        Device.Device.Main.Invoke(() => DatabaseHelper.SetProject(unit, b));
        // A's plain tag is dropped, the auto-assigned one stays, and B's is added.
        Assert.Equal([autoOfA.TagId, ofB.TagId, own.TagId], Stored());
        Assert.Equal(Stored(), unit.Tags.Select(x => x.TagId).Order());
        Assert.Equal(b.ProjectId, Assert.Single(Units()).ProjectId);
        // The unit is moved from A's list to B's.
        Assert.Equal((false, true), (a.WorkUnits.Contains(unit), b.WorkUnits.Contains(unit)));

        // An unsaved task is not taken.
        Device.Device.Main.Invoke(() => DatabaseHelper.SetProject(unit, Project.CreateNew()));
        Assert.Equal(b.ProjectId, Assert.Single(Units()).ProjectId);
    }

    [Fact]
    public void FilterKeepsChosenTasksAndTagsInvertedOrAllMatching()
    {
        AppDevice.Start(AppDevice.NewDir());
        var (a, b) = (NewTask("Client A"), NewTask("Client B"));
        var (x, y, z) = (NewTag("X"), NewTag("Y"), NewTag("Z"));
        WorkUnit[] units = [Save(a, "2020-03-10 9:00", "2020-03-10 10:00", TimeSpan.FromHours(1), "none"),
            Save(b, "2020-03-10 10:00", "2020-03-10 11:00", TimeSpan.FromHours(1), "x", x),
            Save(a, "2020-03-10 11:00", "2020-03-10 12:00", TimeSpan.FromHours(1), "xy", x, y)];
        string Passing() => string.Join(",", units.Where(ListManager.AppliesFilter).Select(u => u.Description));

        ListManager.EnableFilter();
        // With every task and tag chosen, untagged units pass as well.
        Assert.Equal("none,x,xy", Passing());
        // With every tag chosen the AND operator still asks for all of them.
        ListManager.TagFilterAndOperator = true;
        Assert.Equal("", Passing());
        ListManager.TagFilterAndOperator = false;
        ListManager.ProjectsFilterList!.Remove(a);
        Assert.Equal("x", Passing());
        ListManager.TaskFilterInverted = true;
        Assert.Equal("none,xy", Passing());
        ListManager.TaskFilterInverted = false;
        ListManager.ProjectsFilterList.Add(a);
        // Once Z is unticked, a unit needs one of the chosen tags, so "none" drops out.
        ListManager.TagFilterList!.Remove(z.TagId);
        Assert.Equal("x,xy", Passing());
        ListManager.TagFilterAndOperator = true;
        Assert.Equal("xy", Passing());
        ListManager.TagFilterInverted = true;
        // Inverted AND drops only units carrying both X and Y.
        Assert.Equal("none,x", Passing());
        ListManager.TagFilterAndOperator = false;
        // Inverted OR keeps only units with neither X nor Y.
        Assert.Equal("none", Passing());
        ListManager.DisableFilter();
        Assert.Equal("none,x,xy", Passing());
    }
}
