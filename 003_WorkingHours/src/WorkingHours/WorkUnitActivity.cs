/*
 * Edits a single work entry: it loads a stored entry by the id in the intent, or creates one for a
 * given day, or creates a blank one. It binds the entry's fields to inputs and pickers, and writes
 * the entry back to the database when the screen pauses. Every time, pause and duration picker
 * funnels into TimeChanged, which keeps start, end and duration consistent with each other. The
 * date picker shifts start and end together. The entry's property and tag-collection events keep
 * earnings, field visibility and the tag list current, and they are unsubscribed in OnDestroy. The
 * file also holds a checkbox list adapter and a description suggestion adapter whose rows can
 * exclude a suggestion.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Ads;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Graphics;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.DatePicker;
using Google.Android.Material.TextField;
using Google.Android.Material.TimePicker;
using MeltaRo;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using static Android.Views.View;

namespace WorkingHours
{
    /// <summary>
    /// The listed configuration changes are handled by the running activity instead of recreating
    /// it, so edits in the fields survive rotation; OnConfigurationChanged only reloads the ad.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Density | ConfigChanges.FontScale | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize | ConfigChanges.UiMode)]
    internal sealed class WorkUnitActivity : AppCompatActivity, RecyclerViewClickListener
    {
        /// <summary>
        /// The entry being edited: taken from DatabaseHelper.AllWorkUnits, or newly created when
        /// the intent names no known entry.
        /// </summary>
        WorkUnit workUnit;
        /// <summary>
        /// Selectable projects followed by one trailing null, which stands for the row that starts
        /// adding a project. projectSelector.Tag stores an index into this list.
        /// </summary>
        List<Project> projects;
        /// <summary>
        /// saveEntry is set only by the Done menu item. changesMade gates saving in OnPause.
        /// durationChanged stays true once the duration picker has been used, after which
        /// TimeChanged stops deriving the duration from the start/end span.
        /// </summary>
        bool saveEntry = false, changesMade = false, durationChanged = false;
        FrameLayout adContainer;
        AdView adView;
        RecyclerView tagList;
        TextInputEditText details, earnings;
        /// <summary>
        /// lastTimespanPickerUsed remembers whether start or end was set last, which decides which
        /// edge moves when a typed duration does not fit.
        /// </summary>
        MaterialAutoCompleteTextView description, projectSelector, dayPicker, startPicker, endPicker, durationPicker, pausePicker, lastTimespanPickerUsed;
        TextInputLayout projectSelectorWrapper, dayPickerWrapper, endPickerWrapper, durationWrapper, earningsWrapper, pauseWrapper;
        /// <summary>
        /// Constructed with MakeSuggestions as its callback and reset on every description edit.
        /// </summary>
        Delayer delayer;
        /// <summary>
        /// Filled lazily on the first MakeSuggestions call. DescriptionAdapter reads it through a
        /// lambda so it sees the list after loading.
        /// </summary>
        List<string> descriptionCache;

        /// <summary>
        /// async void: everything up to the license reload runs synchronously during creation, and
        /// the ad is requested only after the license state is known.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AndroidX.Activity.EdgeToEdge.Enable(this);

            SetContentView(Resource.Layout.activity_workunit);

            adContainer = FindViewById<FrameLayout>(Resource.Id.adContainer);
            
            var toolbar = FindViewById<MaterialToolbar>(Resource.Id.topAppBar);
            toolbar.NavigationClick += (_, _) => OnBackPressedDispatcher.OnBackPressed();
            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            // The toolbar and ad container take only side insets, while the coordinator also takes
            // the bottom inset.
            Tools.SetWindowInsetsListener(FindViewById(Resource.Id.coordinator), (View v, Insets insets) =>
            {
                toolbar.SetPadding(insets.Left, 0, insets.Right, 0);
                v.SetPadding(insets.Left, 0, insets.Right, insets.Bottom);
                adContainer.SetPadding(insets.Left, 0, insets.Right, 0);
            });
            FindViewById(Resource.Id.detailsLayout).SetOnApplyWindowInsetsListener(new KeyboardPaddingListener(null));

            description = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.description);
            description.Adapter = new DescriptionAdapter(description, () => descriptionCache);
            description.ItemClick += (_, _) => Tools.HideKeyboard(description);

            delayer = new(250, MakeSuggestions, true);
            delayer.Reset();

            adContainer.Click += (_, _) => Tools.ShowMoreApps();

            details = FindViewById<TextInputEditText>(Resource.Id.bigDescription);
            endPickerWrapper = FindViewById<TextInputLayout>(Resource.Id.endPickerWrapper);
            durationWrapper = FindViewById<TextInputLayout>(Resource.Id.durationWrapper);
            dayPickerWrapper = FindViewById<TextInputLayout>(Resource.Id.dayPickerWrapper);
            earnings = FindViewById<TextInputEditText>(Resource.Id.wageInput);
            earningsWrapper = FindViewById<TextInputLayout>(Resource.Id.wageInputWrapper);
            projectSelector = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.projectSelector);
            projectSelectorWrapper = FindViewById<TextInputLayout>(Resource.Id.projectSelectorWrapper);
            dayPicker = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.dayPicker);
            startPicker = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.startPicker);
            endPicker = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.endPicker);
            durationPicker = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.durationPicker);
            pauseWrapper = FindViewById<TextInputLayout>(Resource.Id.pauseWrapper);
            pausePicker = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.pausePicker);
            tagList = FindViewById<RecyclerView>(Resource.Id.tagList);
            tagList.SetLayoutManager(new WrappingRowLayoutManager(4, false));

            // -1 means no entry id. An id missing from AllWorkUnits leaves workUnit null, so the
            // entry falls through to CreateNew below.
            int workUnitId = Intent.GetIntExtra("workUnit", -1);
            if (workUnitId != -1)
                DatabaseHelper.AllWorkUnits.TryGetValue(workUnitId, out workUnit);
            else if (Intent.HasExtra("workDay"))
                workUnit = WorkUnit.CreateForDay(new(Intent.GetLongExtra("workDay", 0)));
            workUnit ??= WorkUnit.CreateNew();
            // An entry not yet in the database counts as changed, so pressing Done saves it even
            // if nothing was edited.
            changesMade = !workUnit.ExistsInDatabase;

            // These handlers are detached in OnDestroy; otherwise the entry would keep referencing
            // this activity after it closes.
            workUnit.PropertyChanged += WorkUnit_PropertyChanged;
            workUnit.Tags.CollectionChanged += WorkUnitTags_CollectionChanged;

            startPicker.Text = Helper.FormatTime(workUnit.Start);
            dayPicker.Text = Helper.FormatDate(workUnit.Start);
            // A running timer has no fixed end, so the end, duration and day fields are hidden
            // until IsCurrentTimer changes.
            endPickerWrapper.Visibility = durationWrapper.Visibility = dayPickerWrapper.Visibility = Tools.SetVisible(!workUnit.IsCurrentTimer);
            pauseWrapper.Visibility = Tools.SetVisible(workUnit.ShowPausePanel);
            // The clear-pause icon trims start and end to whole minutes, then sets a zero pause.
            // PauseChanged makes the duration equal to the full start-to-end span.
            pauseWrapper.SetEndIconOnClickListener(new DefaultClickListener(() =>
            {
                workUnit.Start = Tools.Trim(workUnit.Start, TimeSpan.TicksPerMinute);
                workUnit.End = Tools.Trim(workUnit.End, TimeSpan.TicksPerMinute);
                PauseChanged(0, 0);
            }));
            pauseWrapper.EndIconVisible = workUnit.CanClearPause;
            UpdateEarnings();
            // End, duration and pause text is filled only for finished entries;
            // WorkUnit_PropertyChanged fills it when a timer stops.
            if (!workUnit.IsCurrentTimer)
            {
                endPicker.Text = Helper.FormatTime(workUnit.End);
                durationPicker.Text = Helper.FormatTimeSpan(workUnit.Duration);
                pausePicker.Text = Helper.FormatTimeSpan(workUnit.PauseRaw);
            }
            tagList.SetAdapter(new TagGridAdapter(workUnit.Tags, this, false));
            details.Text = workUnit.Details;
            description.Text = workUnit.Description;
            // A new entry gets focus on its description, has no delete action, and shows a close
            // icon instead of back.
            if (!workUnit.ExistsInDatabase)
            {
                description.RequestFocus();
                toolbar.Menu.RemoveItem(Resource.Id.menuItemDelete);
                toolbar.SetNavigationIcon(Resource.Drawable.baseline_close_24);
            }
            // Must run before IndexOf below, because it fills projects.
            InitTaskPicker();

            // A project not in the list gives index -1, so a fresh Project supplies the displayed
            // name and colour.
            var idx = projects.IndexOf(workUnit.Project);
            var project = idx == -1 ? Project.CreateNew() : projects[idx];
            projectSelector.Tag = idx;
            projectSelector.SetText(project.Name, false);
            projectSelectorWrapper.SetStartIconTintList(project.PlatformColor.ToColorStateList());

            // Handlers are attached only after the initial texts are set, so filling the fields
            // above does not count as an edit.
            dayPicker.Click += DayPicker_Click;
            startPicker.Click += ShowTimePicker;
            endPicker.Click += ShowTimePicker;
            durationPicker.Click += ShowTimePicker;
            pausePicker.Click += ShowTimePicker;
            description.TextChanged += Description_TextChanged;
            details.TextChanged += Details_TextChanged;
            projectSelector.ItemClick += ProjectSelector_ItemClick;

            await IapHelper.ReloadLicense(false);
            TryLoadAd();
        }

        /// <summary>
        /// Builds the dropdown from the current description text. The end icon becomes a dropdown
        /// arrow when there are suggestions and a clear button otherwise. The adapter is emptied
        /// before the new suggestions are added.
        /// </summary>
        void MakeSuggestions()
        {
            if (descriptionCache == null)
                descriptionCache = ListManager.GetDescriptionCache();
            var suggestions = ListManager.GetDescriptionSuggestions(description.Text, descriptionCache);

            description.GetInputLayout().EndIconMode = suggestions.Count > 0 ? TextInputLayout.EndIconDropdownMenu : TextInputLayout.EndIconClearText;
            (description.Adapter as ArrayAdapter<string>).Clear();
            (description.Adapter as ArrayAdapter<string>).AddAll(suggestions);
        }

        /// <summary>
        /// Hidden projects are left out unless the entry already uses one. The appended null
        /// becomes the last row, used for adding a project. This runs again after returning from
        /// project creation so a new project appears.
        /// </summary>
        void InitTaskPicker()
        {
            projects = DatabaseHelper.Projects.Where(x => !x.Hidden || x.ProjectId == workUnit.ProjectId).ToList();
            projects.Add(null);
            projectSelector.Adapter = new ProjectSpinnerAdapter(projectSelector, Resource.Layout.spinner_rows_dark, projects);
        }

        /// <summary>
        /// The activity is not recreated for the configured changes, so the ad is requested again
        /// for the new size.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            TryLoadAd();
        }

        /// <summary>
        /// Every position except the last selects a project. For example, with three projects plus
        /// the null row, positions 0 to 2 select and position 3 adds a project. The database is
        /// touched only when the choice differs from the entry's current project.
        /// </summary>
        void ProjectSelector_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (e.Position < projects.Count - 1)
            {
                projectSelector.Tag = e.Position;
                projectSelectorWrapper.SetStartIconTintList(projects[e.Position].PlatformColor.ToColorStateList());
                var newTask = projects[e.Position];
                if (newTask != workUnit.Project)
                {
                    changesMade = true;
                    DatabaseHelper.SetProject(workUnit, newTask);
                }
            }
            else
            {
                // The tapped add row would otherwise be left as the field text, so the current
                // project's name is restored before adding starts.
                projectSelector.SetText(workUnit.Project.Name, false);
                Helper.TryAddTask();
            }
        }

        /// <summary>
        /// Every keystroke is copied straight into the entry; saving happens later in OnPause.
        /// </summary>
        void Details_TextChanged(object sender, TextChangedEventArgs e)
        {
            changesMade = true;
            workUnit.Details = details.Text;
        }

        /// <summary>
        /// Besides copying the text, this restarts the delayer so suggestions follow the latest
        /// input.
        /// </summary>
        void Description_TextChanged(object sender, TextChangedEventArgs e)
        {
            delayer.Reset();
            changesMade = true;
            workUnit.Description = description.Text;
        }

        void WorkUnitTags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Tools.HandleCollectionChange(e, tagList);

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == Helper.CREATE_TASK_REQUEST_CODE)
                InitTaskPicker();
        }

        /// <summary>
        /// The builder is preset from whichever field was tapped. Duration and pause use a 24-hour
        /// clock so the hour value reads as a count of hours. On confirm, the pause result goes to
        /// PauseChanged and every other result goes to TimeChanged.
        /// </summary>
        void ShowTimePicker(object sender, EventArgs e)
        {
            var builder = new MaterialTimePicker.Builder();
            if (sender == startPicker)
                builder.SetTitleText(Resource.String.start)
                    .SetTimeFormat(Tools.Is24hFormat ? TimeFormat.Clock24h : TimeFormat.Clock12h)
                    .SetInputMode(Settings.TimePickerInputMode)
                    .SetHour(workUnit.Start.Hour)
                    .SetMinute(workUnit.Start.Minute);
            else if (sender == endPicker)
                builder.SetTitleText(Resource.String.end)
                    .SetTimeFormat(Tools.Is24hFormat ? TimeFormat.Clock24h : TimeFormat.Clock12h)
                    .SetInputMode(Settings.TimePickerInputMode)
                    .SetHour(workUnit.End.Hour)
                    .SetMinute(workUnit.End.Minute);
            else if (sender == durationPicker)
                builder.SetTitleText(Resource.String.duration)
                    .SetTimeFormat(TimeFormat.Clock24h)
                    .SetHour(workUnit.Duration.Hours)
                    .SetMinute(workUnit.Duration.Minutes);
            else if (sender == pausePicker)
                builder.SetTitleText(Resource.String.pause)
                    .SetTimeFormat(TimeFormat.Clock24h)
                    .SetHour(workUnit.PauseRaw.Hours)
                    .SetMinute(workUnit.PauseRaw.Minutes);
            var picker = builder.Build();
            picker.AddOnPositiveButtonClickListener(new DefaultClickListener(() =>
            {
                // Only the start and end pickers store the chosen input mode for next time.
                if (sender == startPicker || sender == endPicker)
                    Settings.TimePickerInputMode = picker.InputMode;
                if (sender == pausePicker)
                    PauseChanged(picker.Hour, picker.Minute);
                else
                    TimeChanged(sender, picker.Hour, picker.Minute);
            }));
            picker.Show(SupportFragmentManager, picker.ToString());
        }

        /// <summary>
        /// The selection starts at the entry's current start day. Only the confirmed start date of
        /// the result is used.
        /// </summary>
        void DayPicker_Click(object sender, EventArgs e)
        {            
            var picker = MaterialDatePicker.Builder.DatePicker()
                .SetTitleText(Resource.String.select_date)
                .SetSelection(workUnit.Start.ToAndroidMillis())
                .SetCalendarConstraints(Helper.GetDatePickerConstraints(false))
                .Build();

            picker.AddOnPositiveButtonClickListener(new DatePickerResultListener((start, end) =>
            {
                changesMade = true;
                // Start and end move by the same whole-day difference, so times of day and
                // duration stay intact. Example: 3 Mar 22:00 to 4 Mar 02:00, with 10 Mar picked,
                // gives a 7-day shift, ending 11 Mar 02:00.
                TimeSpan daySpan = start.Date - workUnit.Start.Date;
                workUnit.Start += daySpan;
                workUnit.End += daySpan;
                // The end hint shows the end's date when the end time of day is earlier than the
                // start, meaning it falls on another day.
                endPickerWrapper.Hint = $"{Localized.L(Resource.String.end)} {(workUnit.End.TimeOfDay < workUnit.Start.TimeOfDay ? $"({Helper.FormatDate(workUnit.End)})" : "")}";
                workUnit.NotifyChanged("");
                dayPicker.Text = Helper.FormatDate(workUnit.Start);
            }));
            picker.Show(SupportFragmentManager, picker.ToString());
        }

        /// <summary>
        /// Turns a pause into a duration. Example: 08:00 to 17:00 with a 1:00 pause sends 8:00 as a
        /// duration change. A pause longer than the span gives zero.
        /// </summary>
        void PauseChanged(int hour, int minute)
        {
            var workSpan = workUnit.End - workUnit.Start - new TimeSpan(hour, minute, 0);
            if (workSpan < TimeSpan.Zero)
                workSpan = TimeSpan.Zero;
            TimeChanged(durationPicker, workSpan.Hours, workSpan.Minutes);
        }

        /// <summary>
        /// Reconciles one picked time with the rest of the entry. A running timer can only have its
        /// start moved, to a time no later than now. A finished entry recomputes start, end and
        /// duration together, then refreshes every time field.
        /// </summary>
        void TimeChanged(object sender, int hour, int minute)
        {
            var time = new TimeSpan(hour, minute, 0);
            if (workUnit.IsCurrentTimer)
            {
                if (time <= DateTime.Now.TimeOfDay)
                {
                    // Example: start 09:00 moved to 08:30 gives timeDiff +30 minutes, so the
                    // elapsed duration grows by 30 minutes. Moving start later shrinks it, and a
                    // result below zero pauses and restarts the watch and clamps the duration to
                    // zero.
                    var newStart = workUnit.Start.Date + time;
                    var timeDiff = workUnit.Start - newStart;
                    workUnit.Start = newStart;
                    if (workUnit.Duration + timeDiff < TimeSpan.Zero)
                    {
                        DataManager.Current.PauseWatch();
                        DataManager.Current.StartWatch();
                    }
                    workUnit.Duration += timeDiff;
                    if (workUnit.Duration < TimeSpan.Zero)
                        workUnit.Duration = TimeSpan.Zero;
                    workUnit.NotifyChanged("");
                    startPicker.Text = Helper.FormatTime(workUnit.Start);
                    changesMade = true;
                }
            }
            else
            {
                if (sender == startPicker || sender == endPicker)
                    lastTimespanPickerUsed = (MaterialAutoCompleteTextView)sender;
                
                // Only the value from the tapped picker replaces the entry's own; the other two
                // come from the entry.
                var start = sender == startPicker ? time : workUnit.Start.TimeOfDay;
                var end = sender == endPicker ? time : workUnit.End.TimeOfDay;
                var duration = sender == durationPicker ? time : workUnit.Duration;
                var maxDuration = end - start;
                durationChanged = durationChanged || sender == durationPicker;

                // An end earlier than the start means the entry crosses midnight. Example: 22:00
                // to 02:00 gives -20h, so end becomes 26:00 and the span becomes 4h.
                if (maxDuration < TimeSpan.Zero)
                {
                    end = end.Add(TimeSpan.FromDays(1));
                    maxDuration = maxDuration.Add(TimeSpan.FromDays(1));
                }
                // A duration longer than the span from a start or end edit is cut to the span. A
                // typed duration instead moves the edges. The end moves if start was set last and
                // the result stays within the day; otherwise start moves back from end, or the
                // entry starts at 00:00 when that would go below midnight. Example: 09:00 to 10:00
                // with 3h typed after setting start gives 09:00 to 12:00.
                if (duration > maxDuration)
                {
                    if (sender == durationPicker)
                    {
                        if (lastTimespanPickerUsed == startPicker && start + duration < TimeSpan.FromDays(1))
                            end = start + duration;
                        if (end - duration >= TimeSpan.Zero)
                            start = end - duration;
                        else
                        {
                            start = TimeSpan.Zero;
                            end = duration;
                        }
                    }
                    else
                        duration = maxDuration;
                }
                // Until the duration is set directly, a duration shorter than the span keeps its
                // gap (the pause) fixed: the duration changes by as much as the moved edge.
                // Example: 08:00 to 17:00 with 8h, start moved to 07:00, gives 9h. When that would
                // go negative, the whole span is used.
                if (maxDuration > duration && !durationChanged)
                {
                    var oldStart = workUnit.Start.TimeOfDay;
                    // oldEnd is measured from the start's date, so an end on the next day counts
                    // beyond 24 hours, like the adjusted end above.
                    var oldEnd = workUnit.End - workUnit.Start.Date;
                    if (sender == startPicker && duration + oldStart - start >= TimeSpan.Zero)
                        duration += oldStart - start;
                    else if (sender == endPicker && duration + end - oldEnd >= TimeSpan.Zero)
                        duration += end - oldEnd;
                    else
                        duration = maxDuration;
                }
                workUnit.Duration = duration;
                workUnit.Start = workUnit.Start.Date + start;
                // End is built from the start's date plus end, so an end of 24h or more lands on
                // the following day.
                workUnit.End = workUnit.Start.Date + end;
                
                workUnit.NotifyChanged("");
                endPickerWrapper.Hint = Localized.L(Resource.String.end) + " " + (workUnit.Start.Date != workUnit.End.Date ? $"({Helper.FormatDate(workUnit.End)})" : "");
                durationPicker.Text = Helper.FormatTimeSpan(workUnit.Duration);
                pausePicker.Text = Helper.FormatTimeSpan(workUnit.PauseRaw);
                startPicker.Text = Helper.FormatTime(workUnit.Start);
                endPicker.Text = Helper.FormatTime(workUnit.End);
                pauseWrapper.EndIconVisible = workUnit.CanClearPause;
                changesMade = true;
            }
        }

        /// <summary>
        /// Done marks the entry for saving and leaves, and the save itself happens in OnPause.
        /// Delete passes the back action as a callback so the screen closes after deletion.
        /// </summary>
        void Toolbar_MenuItemClick(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == Resource.Id.menuItemDone)
            {
                saveEntry = true;
                OnBackPressedDispatcher.OnBackPressed();
            }
            else if (e.Item.ItemId == Resource.Id.menuItemDelete)
                DatabaseHelper.TryDeleteWorkUnit(workUnit, OnBackPressedDispatcher.OnBackPressed);
            else if (e.Item.ItemId == Resource.Id.menuItemTag)
            {
                var v = FindViewById(Resource.Id.menuItemTag);
                var menu = new AndroidX.AppCompat.Widget.PopupMenu(this, v);
                menu.SetForceShowIcon(true);
                
                // Each menu item's id is the tag's TagId, so the click handler finds the tag by
                // id. -1 is reserved for the edit-tags item.
                foreach (var tag in workUnit.GetAddableTags())
                    menu.Menu.Add(0, tag.TagId, 0, tag.Value).SetCircleIcon(tag.PlatformColor);
                menu.Menu.Add(0, -1, 0, Resource.String.editTags).SetIcon(Resource.Drawable.ic_coloricon);

                menu.MenuItemClick += (s, ev) =>
                {
                    if (ev.Item.ItemId == -1)
                        StartActivity(new Intent(this, typeof(TagActivity)));
                    else
                        Helper.AddTag([workUnit], DatabaseHelper.Tags.First(x => x.TagId == ev.Item.ItemId), SupportFragmentManager);
                };

                menu.Show();
            }
        }

        /// <summary>
        /// Saves only when something changed and either the entry is already stored or Done was
        /// pressed. A new entry left any other way is discarded, while a stored entry is saved on
        /// any exit.
        /// </summary>
        protected override void OnPause()
        {
            adView?.Pause();
            if (changesMade && (saveEntry || workUnit.ExistsInDatabase))
                DatabaseHelper.AddUpdateWorkUnit(workUnit, true);
            base.OnPause();
        }

        /// <summary>
        /// Earnings are recomputed on every return, since the project, tags or wages may have been
        /// edited on another screen.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            adView?.Resume();
            UpdateEarnings();
        }

        /// <summary>
        /// Detaches the entry's events and clears the tag adapter so the entry and collection stop
        /// referencing this activity's views. It also releases the ad and the delayer.
        /// </summary>
        protected override void OnDestroy()
        {
            workUnit.Tags.CollectionChanged -= WorkUnitTags_CollectionChanged;
            workUnit.PropertyChanged -= WorkUnit_PropertyChanged;
            adView?.Destroy();
            delayer.Dispose();
            tagList.SetAdapter(null);
            base.OnDestroy();
        }

        void UpdateEarnings()
        {
            earningsWrapper.Visibility = Tools.SetVisible(workUnit.HasEarnings);
            earnings.Text = workUnit.WageFormatted;
        }

        /// <summary>
        /// A change of IsCurrentTimer, such as the timer stopping, reveals the end, duration and
        /// day fields and fills them from the entry. Every property change refreshes earnings.
        /// </summary>
        void WorkUnit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsCurrentTimer")
            {
                endPickerWrapper.Visibility = durationWrapper.Visibility = dayPickerWrapper.Visibility = Tools.SetVisible(!workUnit.IsCurrentTimer);
                pauseWrapper.Visibility = Tools.SetVisible(workUnit.ShowPausePanel);
                endPicker.Text = Helper.FormatTime(workUnit.End);
                durationPicker.Text = Helper.FormatTimeSpan(workUnit.Duration);
                pausePicker.Text = Helper.FormatTimeSpan(workUnit.PauseRaw);
            }
            UpdateEarnings();
        }

        /// <summary>
        /// The default -1 opens the screen for a new, empty entry.
        /// </summary>
        public static Intent GetIntent(Context c, int workUnitId = -1) => new Intent(c, typeof(WorkUnitActivity)).PutExtra("workUnit", workUnitId);

        /// <summary>
        /// Ads are requested only outside the pro version. The created view is kept so pause,
        /// resume and destroy can reach it.
        /// </summary>
        void TryLoadAd()
        {
            if (IapHelper.IsProVersion == false)
                AdMob.LoadAd(this, adContainer, "ca-app-pub-0000000000000000/0000000000", a => adView = a);
        }

        /// <summary>
        /// Opens a delete menu for the tapped tag. The item is disabled as soon as it is chosen so
        /// a second tap cannot remove the tag again. The tag is looked up by the position captured
        /// at click time.
        /// </summary>
        public void OnItemClick(RecyclerView.ViewHolder viewHolder, int position)
        {
            viewHolder.ItemView.ShowContextMenu(Resource.Menu.menu_tagdelete, (s, e) => 
            {
                e.Item.SetEnabled(false);
                DatabaseHelper.RemoveTag(workUnit, workUnit.Tags[position].TagId);
            });
        }
    }

    /// <summary>
    /// Shows checkable rows of AnalyticsInfo. UpdateData replaces the whole list and refreshes
    /// every row.
    /// </summary>
    internal sealed class CheckableTaskAdapter : RecyclerView.Adapter
    {
        RecyclerViewClickListener listener;
        List<AnalyticsInfo> items;

        public CheckableTaskAdapter(RecyclerViewClickListener listener)
        {
            this.listener = listener;
            items = [];
        }

        public void UpdateData(List<AnalyticsInfo> newItems)
        {
            items = newItems;
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            => new CheckableTaskViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_chart_multiselect, parent, false), listener);

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => (holder as CheckableTaskViewHolder).UpdateValues(items[position]);

        public override int ItemCount => items.Count;
    }

    /// <summary>
    /// Each bind sets the checkbox text and state and tints it with the item's colour.
    /// </summary>
    internal sealed class CheckableTaskViewHolder : ClickableViewHolder
    {
        CheckBox checkBox;

        public CheckableTaskViewHolder(View itemView, RecyclerViewClickListener listener) : base(itemView, listener, true)
        {
            checkBox = itemView.FindViewById<CheckBox>(Resource.Id.checkBox);
        }

        public void UpdateValues(AnalyticsInfo task)
        {
            checkBox.Text = task.Info;
            checkBox.Checked = task.IsSelected;
            Helper.TintDrawable(checkBox, task.Color.ToHex());
        }
    }

    /// <summary>
    /// Suggestion rows carry a clear button. Clicking it records the suggestion as an exclusion
    /// against the cached list and removes it from the dropdown.
    /// </summary>
    internal sealed class DescriptionAdapter(View view, Func<List<string>> descriptionCache) : NoFilterArrayAdapter(view, Resource.Layout.suggestion_dropdown, Android.Resource.Id.Text1, []), IOnClickListener
    {
        public override View GetView(int position, View view, ViewGroup parent)
        {
            var v = base.GetView(position, view, parent);
            var clearButton = v.FindViewById(Resource.Id.suggestionClearButton);
            // Rows are recycled, so the button's position tag is reset on every bind; OnClick
            // reads it back to find the suggestion.
            clearButton.Tag = position;
            clearButton.SetOnClickListener(this);
            return v;
        }

        public void OnClick(View v)
        {
            var suggestion = GetItem((int)v.Tag);
            DatabaseHelper.AddDescriptionExclusion(suggestion, descriptionCache());
            Remove(suggestion);
        }
    }
}
