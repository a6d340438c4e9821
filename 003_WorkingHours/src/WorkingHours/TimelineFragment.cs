/*
 * Shows ListManager.List, a mixed list of WorkDay headers, WorkUnit rows and AppointmentEntry
 * rows, and drives the stopwatch through four floating buttons: start, stop, pause and resume.
 * Current_PropertyChanged reacts to DataManager state changes by showing or hiding those buttons
 * and by starting or stopping a System.Threading.Timer. The timer's callback moves
 * CurrentTimerUnit.OnTimerUpdate onto the UI thread. OnCreateView sets up the subscriptions and
 * the timer, OnDestroyView disposes and unsubscribes them, and OnStart and OnStop pause the timer
 * while the fragment is not started. Context menus are filled at run time, using menu group ids
 * and item id -1 to tell the handlers which action was picked.
 */
namespace WorkingHours;

using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Graphics;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Dialog;
using Google.Android.Material.FloatingActionButton;
using MeltaRo;

internal sealed class TimelineFragment : Fragment, RecyclerViewClickListener2, RecyclerViewClickListener
{
    SortedObservableCollection<ListEntry> mainList = ListManager.List;
    DataManager dataManager = DataManager.Current;
    FloatingActionButton? startFab;
    FloatingActionButton? stopFab;
    FloatingActionButton? pauseFab;
    FloatingActionButton? resumeFab;
    RecyclerView? recyclerView;
    LinearLayout? noItemsWrapper;
    TextView? noItemsBody;
    Timer timer = null!; // This will be initialized in OnCreateView and disposed in OnDestroyView.

    /// <summary>
    /// This runs on a timer thread. It does nothing unless the fragment is still added and the
    /// current timer unit is active. The unit is read again inside the UI-thread callback because
    /// it can change before that callback runs.
    /// </summary>
    void TimerElapsed()
    {
        if (!this.IsAdded || DataManager.CurrentTimerUnit?.IsTimerActive != true)
            return;

        this.Activity?.RunOnUiThread(() => DataManager.CurrentTimerUnit?.OnTimerUpdate());
    }

    /// <summary>
    /// Used to jump to a given day. A collapsed day is expanded first so its children are in the
    /// list. The method then waits briefly before looking up the day's index, and scrolls so the
    /// day header sits at the top with no offset.
    /// </summary>
    public async void ScrollIntoView(DateTime date)
    {
        var workday = ListManager.GetWorkDayForDate(date);

        if (workday == null)
            return;

        if (workday.IsCollapsed)
            ListManager.ToggleWorkDay(workday);

        // ToggleWorkDay changes the list; the delay gives those changes time to be applied before
        // IndexOf reads positions.
        await Task.Delay(50); // Wait until items have been changed
        int pos = this.mainList.IndexOf(workday);
        (this.recyclerView?.GetLayoutManager() as LinearLayoutManager)?.ScrollToPositionWithOffset(pos, 0);
    }

    /// <summary>
    /// Each DataManager property maps to specific buttons: IsWatchActive to stop, IsWatchRunning to
    /// pause and the timer, and IsWatchStopped or IsPaused to start and resume.
    /// </summary>
    void Current_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DataManager.IsWatchActive))
        {
            if (this.dataManager.IsWatchActive)
                this.stopFab?.Show();
            else
                this.stopFab?.Hide();
        }
        else if (e.PropertyName == nameof(DataManager.IsWatchRunning))
        {
            // Pause is offered and the display is ticked only while the watch is running.
            if (this.dataManager.IsWatchRunning)
            {
                this.pauseFab?.Show();
                this.StartTimer();
            }
            else
            {
                this.pauseFab?.Hide();
                this.StopTimer();
            }
        }
        else if (e.PropertyName is nameof(DataManager.IsWatchStopped) or nameof(DataManager.IsPaused))
        {
            // If the watch is paused, resume is shown and start is left untouched. If it is
            // stopped but not paused, resume is hidden and start is shown. If it is neither, both
            // are hidden.
            if (this.dataManager.IsWatchStopped || this.dataManager.IsPaused)
            {
                if (this.dataManager.IsPaused)
                {
                    this.resumeFab?.Show();
                }
                else
                {
                    this.resumeFab?.Hide();
                    this.startFab?.Show();
                }
            }
            else
            {
                this.startFab?.Hide();
                this.resumeFab?.Hide();
            }
        }
    }

    /// <summary>
    /// Starts repeated TimerElapsed callbacks through the StartPeriodic helper with an argument of
    /// 1000.
    /// </summary>
    void StartTimer() => this.timer.StartPeriodic(1000);

    void StopTimer()
    {
        this.timer.Stop();
        // One last TimerElapsed runs right after stopping. It only updates the display if the
        // fragment is added and the current unit's timer is still active.
        this.TimerElapsed();
    }

    public override void OnStop()
    {
        // The timer is stopped only when it would be running; OnStart restarts it under the same
        // condition, so the two calls stay paired.
        if (this.dataManager.IsWatchRunning)
            this.StopTimer();

        base.OnStop();
    }

    public override void OnStart()
    {
        base.OnStart();

        if (this.dataManager.IsWatchRunning)
            this.StartTimer();
    }

    public override void OnResume()
    {
        base.OnResume();
        // Calendars are checked again on every resume, not only on first creation.
        CalendarHelper.CheckCalendars();
    }

    void CheckForNoItems()
    {
        this.noItemsWrapper!.Visibility = Tools.SetVisible(this.mainList.Count == 0);
        // The body text is set again each time, along with the visibility of the "no work units"
        // wrapper.
        this.noItemsBody!.Text = Helper.GetNoWorkUnitsText("▶");
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        View view = inflater.Inflate(Resource.Layout.fragment_timeline, container, false)!;

        this.noItemsWrapper = view.FindViewById<LinearLayout>(Resource.Id.no_items_wrapper);
        this.noItemsBody = view.FindViewById<TextView>(Resource.Id.no_items);
        // This needs only mainList and the two empty-state views, so it can run before the
        // RecyclerView is set up.
        this.CheckForNoItems();

        this.recyclerView = view.FindViewById<RecyclerView>(Resource.Id.timelineList);
        this.recyclerView!.HasFixedSize = true;

        this.recyclerView!.AddItemDecoration(new TimelineItemDecoration(this.Context!));

        RecyclerView.RecycledViewPool viewPool = new();
        // View type 0 can keep up to 50 recycled views. The pool is passed to the adapter, which
        // decides how to use it.
        viewPool.SetMaxRecycledViews(0, 50);
        this.recyclerView.SetAdapter(new TimelineAdapter(this.mainList, viewPool, this));

        Tools.SetWindowInsetsListener(this.recyclerView, (v, insets) =>
        {
            float fabSize = this.Resources!.GetDimension(Resource.Dimension.fab_size);
            int marginPx = Tools.DpToPxRounded(16f);
            v.SetPadding(insets.Left, 0, insets.Right, (int)(insets.Bottom + fabSize + (marginPx * 2)));

            // The FAB fields are read when the listener runs, not when it is registered. They are
            // assigned later in this method. Every button gets the bottom margin, but only start
            // and stop get a side margin, on the left in right-to-left layouts and on the right
            // otherwise.
            foreach (FloatingActionButton fab in new[] { this.startFab!, this.pauseFab!, this.stopFab!, this.resumeFab! })
            {
                var lp = (ViewGroup.MarginLayoutParams)fab.LayoutParameters!;
                lp.BottomMargin = insets.Bottom + marginPx;

                if (fab == this.startFab || fab == this.stopFab)
                {
                    if (fab.LayoutDirection == LayoutDirection.Rtl)
                        lp.LeftMargin = insets.Left + marginPx;
                    else
                        lp.RightMargin = insets.Right + marginPx;
                }

                fab.LayoutParameters = lp;
            }
        });

        // These handlers are removed again in OnDestroyView; both sources are shared state that
        // does not belong to this fragment.
        this.mainList.CollectionChanged += this.List_CollectionChanged;
        this.dataManager.PropertyChanged += this.Current_PropertyChanged;

        // A Timer built with only a callback does not fire until it is started. StartTimer starts
        // it now only if the watch is already running; later changes arrive through
        // Current_PropertyChanged.
        this.timer = new Timer(s => this.TimerElapsed());
        if (this.dataManager.IsWatchRunning)
            this.StartTimer();

        this.startFab = view.FindViewById<FloatingActionButton>(Resource.Id.startFab);
        // Each button's initial visibility is set from the current state, because PropertyChanged
        // reports only later changes.
        this.startFab!.Click += (_, _) => Helper.ShowTaskSelection(this.startFab);
        if (this.dataManager.IsWatchStopped)
            this.startFab.Show();

        this.stopFab = view.FindViewById<FloatingActionButton>(Resource.Id.stopFab);
        // Stopping goes through StopTimerAndCheckNags.
        this.stopFab!.Click += (_, _) => this.dataManager.StopTimerAndCheckNags();
        if (this.dataManager.IsWatchActive)
            this.stopFab.Show();

        this.pauseFab = view.FindViewById<FloatingActionButton>(Resource.Id.pauseFab);
        this.pauseFab!.Click += (_, _) =>
        {
            this.dataManager.PauseWatch();
        };

        if (this.dataManager.IsWatchRunning)
            this.pauseFab.Show();

        this.resumeFab = view.FindViewById<FloatingActionButton>(Resource.Id.resumeFab);
        this.resumeFab!.Click += (_, _) =>
        {
            // The IsPaused check makes a stray tap on the resume button do nothing when the watch
            // is not paused.
            if (this.dataManager.IsPaused)
                this.dataManager.StartWatch();
        };

        if (this.dataManager.IsPaused)
            this.resumeFab.Show();

        return view;
    }

    public override void OnDestroyView()
    {
        // The timer is disposed before unsubscribing, so no further ticks are scheduled against
        // this view.
        this.timer.Dispose();
        this.mainList.CollectionChanged -= this.List_CollectionChanged;
        this.dataManager.PropertyChanged -= this.Current_PropertyChanged;

        this.recyclerView!.SetAdapter(null);
        base.OnDestroyView();
    }

    void List_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // The adapter handles the change first. An item added at index 1, just below the first
        // entry, then triggers a smooth scroll to the top so it comes into view.
        e.HandleCollectionChange(this.recyclerView!);

        // Smoothly scroll to it after adapter has handled the insertion.
        if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex == 1)
            this.recyclerView!.SmoothScrollToPosition(0);

        // The empty-state check runs after every change, including removals that empty the list.
        this.CheckForNoItems();
    }

    public void OnItemClick(RecyclerView.ViewHolder viewHolder, int position)
    {
        // A tap depends on the entry type: a work unit opens its editor, a day header collapses or
        // expands its children, and an appointment opens its context menu.
        ListEntry item = this.mainList[position];

        if (item is WorkUnit wu)
        {
            this.StartActivity(WorkUnitActivity.GetIntent(this.Context!, wu.WorkUnitId));
        }
        else if (item is WorkDay workDay)
        {
            // Toggle shows/hides children
            ListManager.ToggleWorkDay(workDay);
        }
        else if (item is AppointmentEntry ae)
        {
            this.ShowAppointmentContextMenu(ae, viewHolder.ItemView);
        }
    }

    /// <summary>
    /// The handler decodes the chosen item by id or group. The start, save and fetch-details ids
    /// act directly. Group 1 means "start with this project" and group 2 means "save with this
    /// project", and in both cases the item id is the ProjectId.
    /// </summary>
    void ShowAppointmentContextMenu(AppointmentEntry ae, View anchorView)
    {
        var menu = Tools.ShowContextMenu(anchorView, Resource.Menu.appointment_context, (_, e) =>
        {
            if (e.Item!.ItemId == Resource.Id.start)
                this.dataManager.StartWatch(title: ae.Title, details: ae.Details);
            else if (e.Item.ItemId == Resource.Id.save)
                DatabaseHelper.AddUpdateWorkUnit(WorkUnit.FromAppointment(ae), true);
            else if (e.Item.ItemId == Resource.Id.fetchDetails)
                this.StartActivity(new Intent(Intent.ActionView, CalendarContract.Events.ContentUri!.BuildUpon()!.AppendPath(ae.ID)!.Build()));
            else if (e.Item.GroupId == 1)
                this.dataManager.StartWatch(projectId: e.Item.ItemId, title: ae.Title, details: ae.Details);
            else if (e.Item.GroupId == 2)
                DatabaseHelper.AddUpdateWorkUnit(WorkUnit.FromAppointment(ae, e.Item.ItemId), true);
        }).Menu!;

        // The fetch-details item, which opens the calendar event by its ID, is not offered for
        // Outlook appointments.
        if (ae.Type == AppointmentType.Outlook)
            menu.RemoveItem(Resource.Id.fetchDetails);

        // When task selection is on, the plain start and save items are replaced by submenus
        // listing every visible project. When it is off, those submenus are removed instead.
        if (Settings.ShowTaskSelection)
        {
            // Add submenu items
            var start = menu.FindItem(Resource.Id.startWithTask);
            var save = menu.FindItem(Resource.Id.saveWithTask);

            foreach (Project task in DatabaseHelper.VisibleProjects)
            {
                // Each project is added to both submenus under its own group, using ProjectId as
                // the item id, so the handler above can tell start from save and find the project.
                Helper.SetCircleIcon(start!.SubMenu!.Add(1, task.ProjectId, 0, task.Name), task.PlatformColor);
                Helper.SetCircleIcon(save!.SubMenu!.Add(2, task.ProjectId, 0, task.Name), task.PlatformColor);
            }

            // Remove superfluous start and save menu items
            menu.RemoveItem(Resource.Id.start);
            menu.RemoveItem(Resource.Id.save);
        }
        else
        {
            // Remove menus for adding a task
            menu.RemoveItem(Resource.Id.startWithTask);
            menu.RemoveItem(Resource.Id.saveWithTask);
        }
    }

    public void OnLongItemClick(RecyclerView.ViewHolder viewHolder, int position)
    {
        // Each entry type gets its own context menu. The work unit and work day menus share the
        // same encoding: group 0 sets the project, group 1 removes a tag and group 2 adds a tag,
        // with item id -1 meaning "create new".
        ListEntry item = this.mainList[position];

        // Work unit
        if (item is WorkUnit workUnit)
        {
            var menu = Tools.ShowContextMenu(viewHolder.ItemView, Resource.Menu.work_unit_context, (_, e) =>
            {
                if (e.Item!.ItemId == Resource.Id.resume)
                    this.dataManager.ResumeWork(workUnit);
                else if (e.Item.ItemId == Resource.Id.duplicate)
                    ListManager.DuplicateUnit(workUnit, true);
                else if (e.Item.ItemId == Resource.Id.split)
                    Tools.ShowAllowStateLoss(SplitWorkUnitDialog.NewInstance(workUnit), this.ChildFragmentManager, "split");
                else if (e.Item.ItemId == Resource.Id.delete)
                    DatabaseHelper.TryDeleteWorkUnit(workUnit);
                else if (e.Item.GroupId == 0)
                {
                    // Item id -1 is the "new project" entry added at the end of the project
                    // submenu below.
                    if (e.Item.ItemId == -1)
                        Helper.TryAddTask();
                    else
                    {
                        // The project is looked up again when the item is picked, and nothing
                        // happens if it is no longer among the visible projects.
                        var task = DatabaseHelper.VisibleProjects.FirstOrDefault(x => x.ProjectId == e.Item.ItemId);
                        if (task != null)
                            DatabaseHelper.SetProject(workUnit, task);
                    }
                }
                else if (e.Item.GroupId == 1)
                    DatabaseHelper.RemoveTag(workUnit, e.Item.ItemId);
                else if (e.Item.GroupId == 2)
                {
                    if (e.Item.ItemId == -1)
                        this.StartActivity(new Intent(this.Context!, typeof(TagActivity)));
                    else
                        Helper.AddTag([workUnit], DatabaseHelper.Tags.First(x => x.TagId == e.Item.ItemId), this.ChildFragmentManager);
                }
            }).Menu!;

            var addToProject = menu.FindItem(Resource.Id.addProjectGroup);

            foreach (Project task in DatabaseHelper.VisibleProjects)
                Helper.SetCircleIcon(addToProject!.SubMenu!.Add(0, task.ProjectId, 0, task.Name), task.PlatformColor);

            // The "new project" entry uses id -1, which no project id can match here.
            addToProject!.SubMenu!.Add(0, -1, 0, Localized.L(Resource.String.new_project))!.SetIcon(Resource.Drawable.baseline_open_in_new_24);

            var addTag = menu.FindItem(Resource.Id.addTag);

            // Only tags that the work unit can still take are offered for adding.
            foreach (Tag tag in workUnit.GetAddableTags())
                Helper.SetCircleIcon(addTag!.SubMenu!.Add(2, tag.TagId, 0, tag.Value), tag.PlatformColor);

            addTag!.SubMenu!.Add(2, -1, 0, Localized.L(Resource.String.new_tag))!.SetIcon(Resource.Drawable.baseline_add_24);

            var removeTag = menu.FindItem(Resource.Id.removeTag);

            foreach (var tag in workUnit.Tags)
                Helper.SetCircleIcon(removeTag!.SubMenu!.Add(1, tag.TagId, 0, tag.Tag.Value), tag.Tag.PlatformColor);

            // The "remove tag" item is dropped when the unit has no tags, rather than showing an
            // empty submenu.
            if (removeTag!.SubMenu!.Size() == 0)
                menu.RemoveItem(Resource.Id.removeTag);

            // Split is hidden for the running unit and for units shorter than one minute. For
            // example, a unit of 45 seconds has no split option.
            if (item == DataManager.CurrentTimerUnit || workUnit.Duration < TimeSpan.FromMinutes(1))
                menu.RemoveItem(Resource.Id.split);

            // The running unit also cannot be resumed or duplicated from this menu.
            if (item == DataManager.CurrentTimerUnit)
            {
                menu.RemoveItem(Resource.Id.resume);
                menu.RemoveItem(Resource.Id.duplicate);
            }
        }

        // Work day
        else if (item is WorkDay workDay)
        {
            // The filtered child units are read once and used both to fill the tag submenus and by
            // the handler, so both act on the same set of units.
            var workUnits = workDay.FilteredChildWorkUnits;
            var menu = Tools.ShowContextMenu(viewHolder.ItemView, Resource.Menu.work_day_context, (_, e) =>
            {
                // Adding a unit from a day header passes the day's start as ticks under the
                // "workDay" extra key.
                if (e.Item!.ItemId == Resource.Id.addWorkUnit)
                    this.StartActivity(new Intent(this.Context!, typeof(WorkUnitActivity)).PutExtra("workDay", workDay.Start.Ticks));
                else if (e.Item.ItemId == Resource.Id.delete)
                    DatabaseHelper.TryDeleteWorkDay(workDay);
                else if (e.Item.ItemId == Resource.Id.duplicate)
                    ListManager.DuplicateDay(workDay);
                else if (e.Item.GroupId == 0)
                {
                    if (e.Item.ItemId == -1)
                        Helper.TryAddTask();
                    else
                    {
                        var task = DatabaseHelper.VisibleProjects.FirstOrDefault(x => x.ProjectId == e.Item.ItemId);
                        // The chosen project is applied to the whole day through
                        // SetTaskForWorkDay.
                        if (task != null)
                            DatabaseHelper.SetTaskForWorkDay(workDay, task);
                    }
                }
                else if (e.Item.GroupId == 1)
                    DatabaseHelper.RemoveTagFromWorkUnits(e.Item.ItemId, workUnits);
                else if (e.Item.GroupId == 2)
                {
                    if (e.Item.ItemId == -1)
                        this.StartActivity(new Intent(this.Context!, typeof(TagActivity)));
                    else
                    {
                        var tag = DatabaseHelper.Tags.First(x => x.TagId == e.Item.ItemId);
                        Helper.AddTag(workUnits, tag, this.ChildFragmentManager);
                    }
                }
            }).Menu!;

            // Adding a unit from a day header is only offered when the list is grouped by day, and
            // duplicating a day only when grouped by day or by project.
            if (Settings.ListGrouping != ListGrouping.ByDay)
                menu.RemoveItem(Resource.Id.addWorkUnit);

            if (Settings.ListGrouping is not (ListGrouping.ByDay or ListGrouping.ByProject))
                menu.RemoveItem(Resource.Id.duplicate);

            var addToProject = menu.FindItem(Resource.Id.addProjectGroup);

            foreach (Project task in DatabaseHelper.VisibleProjects)
                Helper.SetCircleIcon(addToProject!.SubMenu!.Add(0, task.ProjectId, 0, task.Name), task.PlatformColor);

            addToProject!.SubMenu!.Add(0, -1, 0, Localized.L(Resource.String.new_project))!.SetIcon(Resource.Drawable.baseline_open_in_new_24);

            var addTag = menu.FindItem(Resource.Id.addTag);

            // The add and remove tag lists are worked out over all of the day's filtered units,
            // not over one unit.
            foreach (Tag tag in WorkDay.GetAddableTags(workUnits))
                Helper.SetCircleIcon(addTag!.SubMenu!.Add(2, tag.TagId, 0, tag.Value), tag.PlatformColor);

            addTag!.SubMenu!.Add(2, -1, 0, Localized.L(Resource.String.new_tag))!.SetIcon(Resource.Drawable.baseline_add_24);

            var removeTag = menu.FindItem(Resource.Id.removeTag);

            foreach (var tag in WorkDay.GetRemovableTags(workUnits))
                Helper.SetCircleIcon(removeTag!.SubMenu!.Add(1, tag.TagId, 0, tag.Value), tag.PlatformColor);

            // As with single units, an empty "remove tag" submenu is removed.
            if (removeTag!.SubMenu!.Size() == 0)
                menu.RemoveItem(Resource.Id.removeTag);
        }

        // Trigger appointment context menu
        else if (item is AppointmentEntry ae)
            this.ShowAppointmentContextMenu(ae, viewHolder.ItemView);
    }
}
