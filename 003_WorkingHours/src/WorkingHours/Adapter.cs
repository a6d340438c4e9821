/*
 * Adapters that bind the app's projects, tags, place suggestions, pomodoro segments, settings tabs
 * and timeline entries to Android dropdowns, pagers and recycler views. The dropdown adapters give
 * their base class a list of display strings and keep the typed list beside it, so one position
 * indexes both and GetView adds icons, tints and check states. The recycler adapters share one
 * pattern. OnBindViewHolder calls SetContext to move the holder's PropertyChanged subscription to
 * the new item, then calls Item_PropertyChanged(null, null) once to fill the row. OnViewRecycled
 * calls SetContext(null) to detach it. SetContext must come first, because every handler reads the
 * item it stores.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.ProgressIndicator;
using Google.Android.Material.TextView;
using MeltaRo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace WorkingHours
{
    /// <summary>
    /// Dropdown of projects in which a null entry is a special row: a filter toggle when the row
    /// layout's text view is a CheckBox, or an "all tasks" choice otherwise.
    /// </summary>
    class ProjectSpinnerAdapter : NoFilterArrayAdapter
    {
        /// <summary>
        /// Parallel to the string list given to the base, so the position passed to GetView indexes
        /// both lists.
        /// </summary>
        List<Project> items;
        /// <summary>
        /// Null projects become empty strings so both lists have the same count; GetView writes the
        /// real text for that row.
        /// </summary>
        public ProjectSpinnerAdapter(View anchor, int layout, List<Project> items) : base(anchor, layout, Resource.Id.text, items.Select(x => x?.Name ?? "").ToList()) => this.items = items;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = base.GetView(position, convertView, parent);

            var icon = view.FindViewById<ImageView>(Resource.Id.icon);
            var label = view.FindViewById<TextView>(Resource.Id.text);

            var task = items[position];

            // Only the row whose position is stored in the text view's Tag keeps its background
            // highlight. Other rows, the null one included, lose it, because recycled views could
            // still carry an earlier highlight.
            if (position != (int)autoCompleteTextView?.Tag)
                view.Background = null;

            // A real project gets a circle icon in its color and, in the checkbox layout, a blank
            // check-box drawable tinted with the project color and checked from IsInFilter_CB.
            if (task != null)
            {
                if (icon != null)
                {
                    Helper.SetCircleIcon(icon, task.PlatformColor);
                }

                if (label is CheckBox checkbox)
                {
                    // The drawable is set on every bind because a recycled row may still carry the
                    // account-switch drawable that the null row sets below.
                    checkbox.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.ic_check_box_blank_outline, 0, 0, 0);
                    Helper.TintDrawable(checkbox, task.Color);
                    checkbox.Checked = task.IsInFilter_CB;
                }
            }
            else
            {
                // The null row in the checkbox layout toggles
                // ListManager.IncludeHiddenTasksInFilter, and its tint is cleared so it does not
                // keep a project color from a reused view.
                if (label is CheckBox checkbox)
                {
                    checkbox.Text = MeltaRo.Localized.L(Resource.String.workinghours_ignoretaskfilter);
                    checkbox.Checked = ListManager.IncludeHiddenTasksInFilter;
                    checkbox.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.ic_account_switch_outline, 0, 0, 0);
                    checkbox.CompoundDrawableTintList = null;
                }
                else
                {
                    // The null row in the plain layout reads "all tasks" with a label-off icon,
                    // and any color filter on the reused icon is cleared.
                    label.Text = MeltaRo.Localized.L(Resource.String.workinghours_alltasks);
                    if (icon != null)
                        icon.SetImageResource(Resource.Drawable.outline_label_off_24);
                    icon?.ClearColorFilter();
                }
            }
            return view;
        }
    }

    /// <summary>
    /// Dropdown of tags built like ProjectSpinnerAdapter but with no null row: both the constructor
    /// (x.Value) and GetView (tag.PlatformColor) read every entry.
    /// </summary>
    class TagSpinnerAdapter : NoFilterArrayAdapter
    {
        IList<Tag> items;
        public TagSpinnerAdapter(View anchor, int layout, IList<Tag> items) : base(anchor, layout, Resource.Id.text, items.Select(x => x.Value).ToList()) => this.items = items;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = base.GetView(position, convertView, parent);
            var tag = items[position];
            if (position != (int)autoCompleteTextView?.Tag)
                view.Background = null;

            var icon = view.FindViewById<ImageView>(Resource.Id.icon);
            if (icon != null)
            {
                Helper.SetCircleIcon(icon, tag.PlatformColor);
                // The icon's opacity follows the color's alpha channel, so A = 255 gives 1.0 and A
                // = 128 gives 128 / 255f, about 0.50.
                icon.Alpha = tag.PlatformColor.A / 255f;
            }

            var label = view.FindViewById<TextView>(Resource.Id.text);

            // Unlike the project adapter, no compound drawable is set here; only the tint and the
            // check state change.
            if (label is CheckBox checkbox)
            {
                Helper.TintDrawable(checkbox, tag.Color);
                checkbox.Checked = tag.IsInFilter_CB;
            }
            return view;
        }
    }

    /// <summary>
    /// Place suggestions shown in the platform's two-line list item: the base fills Text1 with the
    /// main text, and GetView fills Text2 with the secondary text.
    /// </summary>
    class LocationsAdapter : NoFilterArrayAdapter
    {
        IList<GooglePlacesStructuredFormat> items;
        /// <summary>
        /// A missing main text becomes an empty string so the string list keeps one entry per item.
        /// </summary>
        public LocationsAdapter(View anchor, List<GooglePlacesStructuredFormat> items) : base(anchor, Android.Resource.Layout.SimpleListItem2, Android.Resource.Id.Text1, items.Select(x => x.mainText?.text ?? "").ToList()) => this.items = items;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = base.GetView(position, convertView, parent);

            var label = view.FindViewById<TextView>(Android.Resource.Id.Text2);
            var item = items[position];
            var sec = item.secondaryText;
            // With no secondary text the second line is hidden and its text set to null, which
            // also clears leftover text from a recycled row.
            label.Visibility = Tools.SetVisible(sec != null);
            label.Text = sec?.text;
            return view;
        }
    }

    /// <summary>
    /// Pager with exactly two pages that are not created here; InstantiateItem finds existing
    /// children of the pager by id. Position 0 is the HTML page and any other position is the CSV
    /// page.
    /// </summary>
    class ExportPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        public override int Count => 2;

        public override Java.Lang.Object InstantiateItem(ViewGroup collection, int position)
        {
            var viewId = position == 0 ? Resource.Id.htmlExport_page : Resource.Id.csvExport_page;
            return collection.FindViewById(viewId);
        }
        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            // Titles follow the same split as InstantiateItem: 0 is the HTML title and any other
            // position is the CSV title.
            return new Java.Lang.String(Localized.L(position == 0 ? Resource.String.workinghours_htmlexport : Resource.String.workinghours_csvexport));
        }
        /// <summary>
        /// This works because InstantiateItem returns the page view itself as its key object.
        /// </summary>
        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return view == (View)@object;
        }
    }

    /// <summary>
    /// One horizontal progress segment per pomodoro item, each sized and filled from that item.
    /// </summary>
    class PomodoroSegmentAdapter : RecyclerView.Adapter
    {
        ObservableCollection<PomodoroItem> items;
        /// <summary>
        /// 2 dp converted to pixels once and applied to all four sides of every segment.
        /// </summary>
        int margin;
        public PomodoroSegmentAdapter(ObservableCollection<PomodoroItem> pomodoros)
        {
            items = pomodoros;
            this.margin = Tools.DpToPxRounded(2);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var context = parent.Context;
            var param = new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            param.SetMargins(margin);
            // Each segment is a PomodoroProgress frame; the holder adds the progress indicator to
            // it.
            return new PomodoroSegmentViewHolder(new PomodoroProgress(context) { LayoutParameters = param });
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder h, int position)
        {
            var holder = h as PomodoroSegmentViewHolder;
            var item = items[position];
            holder.SetContext(item);
            // Fills the progress right away, since no property change has fired for the new item
            // yet.
            holder.Item_PropertyChanged(null, null);
        }

        public override void OnViewRecycled(Java.Lang.Object h)
        {
            base.OnViewRecycled(h);
            var holder = h as PomodoroSegmentViewHolder;
            // Detaches the holder so a recycled segment no longer updates from its previous item.
            holder.SetContext(null);
        }

        public override int ItemCount => items.Count;
    }

    /// <summary>
    /// Holds a LinearProgressIndicator, with its track gap and stop indicator set to zero, inside
    /// the PomodoroProgress frame.
    /// </summary>
    class PomodoroSegmentViewHolder : RecyclerView.ViewHolder
    {
        private PomodoroItem _item;
        private LinearProgressIndicator progress;
        public PomodoroSegmentViewHolder(PomodoroProgress itemView) : base(itemView)
        {
            progress = new LinearProgressIndicator(itemView.Context) { IndicatorTrackGapSize = 0, TrackStopIndicatorSize = 0 };
            itemView.AddView(progress, new global::Android.Widget.LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old item to the new one. For a non-null
        /// item it also gives the frame the item for measuring, sets Max to the duration and turns
        /// HeightPx into a pixel track thickness. For null it only unsubscribes.
        /// </summary>
        public void SetContext(PomodoroItem item)
        {
            if (_item != null)
            {
                _item.PropertyChanged -= Item_PropertyChanged;
            }
            _item = item;
            if (_item != null)
            {
                _item.PropertyChanged += Item_PropertyChanged;
                (ItemView as PomodoroProgress).Item = _item;
                progress.Max = _item.DurationSeconds;
                progress.TrackThickness = _item.HeightPx.DpToPxRounded();
            }
        }

        /// <summary>
        /// Any property change copies RelativeProgressSeconds into the bar; _item must be non-null,
        /// so this runs only after SetContext with an item.
        /// </summary>
        public void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            progress.Progress = _item.RelativeProgressSeconds;
        }
    }

    /// <summary>
    /// Frame whose width is forced to the bound item's size, so each segment's width follows its
    /// pomodoro.
    /// </summary>
    class PomodoroProgress : FrameLayout
    {
        public PomodoroProgress(global::Android.Content.Context context) : base(context)
        {
        }

        public PomodoroItem Item { get; set; }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Exact width is Item.WidthPx times the display density, cast to int: 40 at density
            // 2.75 gives 110 px, 33 gives 90.75 and then 90. Item must be set before measuring,
            // which SetContext does during binding.
            var spec = MeasureSpec.MakeMeasureSpec((int)(Item.WidthPx * this.Resources.DisplayMetrics.Density), MeasureSpecMode.Exactly);
            base.OnMeasure(spec, heightMeasureSpec);
        }
    }

    /// <summary>
    /// Four settings tabs, each a new fragment made on demand by the ViewPager2 state adapter.
    /// </summary>
    class SettingsPagerAdapter : AndroidX.ViewPager2.Adapter.FragmentStateAdapter
    {
        public SettingsPagerAdapter(AndroidX.Fragment.App.FragmentActivity activity) : base(activity) { }

        /// <summary>
        /// Kept in the same order as TabIcons and the CreateFragment cases; ItemCount comes from
        /// this array, so a title without a matching case makes CreateFragment throw.
        /// </summary>
        public static int[] TabTitles = new int[]
        {
            Resource.String.workinghours_generalsettings,
            Resource.String.workinghours_timersettings,
            Resource.String.workinghours_databasesettings,
            Resource.String.workinghours_personalization,
        };

        public static int[] TabIcons = new int[]
        {
            Resource.Drawable.cog_art_24,
            Resource.Drawable.outline_timer_24,
            Resource.Drawable.database_cog_outline_web_art_24,
            Resource.Drawable.format_paint,
        };
        public override int ItemCount => TabTitles.Length;

        public override AndroidX.Fragment.App.Fragment CreateFragment(int position)
        {
            AndroidX.Fragment.App.Fragment result;
            switch (position)
            {
                case 0: result = new GeneralSettingsFragment(); break;
                case 1: result = new TimerSettingsFragment(); break;
                case 2: result = new DatabaseSettingsFragment(); break;
                case 3: result = new PersonalizationSettingsFragment(); break;
                // Any position outside 0 to 3 throws.
                default: throw new Exception("invalid index " + position);
            }
            return result;
        }
    }

    /// <summary>
    /// Grid of tag chips for work-unit tags, each built in code from a LinearLayout holding an icon
    /// and a single line of text.
    /// </summary>
    internal class TagGridAdapter : RecyclerView.Adapter
    {
        IList<WorkUnitTag> items;
        RecyclerViewClickListener listener;
        /// <summary>
        /// When set, chips show RelationValueFormatted instead of ValueFormatted.
        /// </summary>
        bool customValueOnly;
        int minHeight;
        LinearLayout.LayoutParams iconParams;
        LinearLayout.LayoutParams textParams;

        public TagGridAdapter(IList<WorkUnitTag> tags, RecyclerViewClickListener listener = null, bool customValueOnly = false)
        {
            this.items = tags;
            this.listener = listener;
            this.customValueOnly = customValueOnly;

            // All pixel sizes are computed once here, and the same layout-param objects are passed
            // to AddView for every row created.
            this.minHeight = 22.DpToPxRounded();
            iconParams = new LinearLayout.LayoutParams(global::Android.Views.ViewGroup.LayoutParams.WrapContent, 18.DpToPxRounded())
            {
                MarginEnd = 2.DpToPxRounded(),
                MarginStart = 2.DpToPxRounded()
            };
            textParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                MarginEnd = 4.DpToPxRounded()
            };
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var context = parent.Context;

            var layout = new LinearLayout(context);
            layout.SetGravity(GravityFlags.CenterVertical);
            layout.SetMinimumHeight(minHeight);
            layout.SetBackgroundResource(Resource.Drawable.ripple);
            // With no click listener the rows are disabled.
            if (listener == null)
                layout.Enabled = false;

            var image = new ImageView(context);
            image.SetAdjustViewBounds(true);
            image.SetImageResource(Resource.Drawable.ic_sunglasses_outline);
            layout.AddView(image, iconParams);

            var text = new MaterialTextView(context) { Ellipsize = global::Android.Text.TextUtils.TruncateAt.End };
            text.SetTextSize(global::Android.Util.ComplexUnitType.Sp, 13);
            text.SetMaxLines(1);
            layout.AddView(text, textParams);
            // The holder gets the icon and text views directly, so no id lookups are needed.
            return new TagGridViewHolder(layout, image, text, listener);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var tag = items[position];
            (holder as TagGridViewHolder).SetContext(tag, customValueOnly);
        }

        public override int ItemCount => items.Count;
    }

    /// <summary>
    /// Tints the chip background with the tag color and shows text and icon in white when the tag
    /// is marked dark, black otherwise.
    /// </summary>
    class TagGridViewHolder : ClickableViewHolder
    {
        ImageView icon;
        TextView text;
        public TagGridViewHolder(View itemView, ImageView icon, TextView text, RecyclerViewClickListener listener) : base(itemView, listener, useTag: true)
        {
            this.icon = icon;
            this.text = text;
        }

        public void SetContext(WorkUnitTag tag, bool customValueOnly)
        {
            ItemView.BackgroundTintList = ColorHelper.ToColorStateList(tag.Tag.PlatformColor);
            text.Text = customValueOnly ? tag.RelationValueFormatted : tag.ValueFormatted;
            var color = tag.Tag.DarkColor ? Android.Graphics.Color.White : Android.Graphics.Color.Black;
            text.SetTextColor(color);
            icon.SetColorFilter(color);
        }
    }

    /// <summary>
    /// Tag list that follows the shared subscribe-on-bind, detach-on-recycle pattern with the
    /// inflated tag layout.
    /// </summary>
    class TagListAdapter : RecyclerView.Adapter
    {
        SortedObservableCollection<Tag> items;
        RecyclerViewClickListener2 listener;
        public TagListAdapter(SortedObservableCollection<Tag> items, RecyclerViewClickListener2 listener)
        {
            this.items = items;
            this.listener = listener;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            return new TagListViewHolder(inflater.Inflate(Resource.Layout.tag, parent, false), listener);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder h, int position)
        {
            var holder = h as TagListViewHolder;
            var item = items[position];

            holder.SetContext(item);
            holder.Item_PropertyChanged(null, null);
        }

        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            base.OnViewRecycled(holder);

            var h = holder as TagListViewHolder;
            h.SetContext(null);
        }

        public override int ItemCount => items.Count;
    }

    /// <summary>
    /// Row for one tag: its value with adjustment info, its overtime, a colored circle and an
    /// indicator shown when the tag is hidden.
    /// </summary>
    class TagListViewHolder : ClickableViewHolder
    {
        Tag tag;
        TextView tagText;
        TextView overtimeText;
        ImageView circle;
        ImageView hiddenIndicator;

        public TagListViewHolder(View itemView, RecyclerViewClickListener2 listener) : base(itemView, listener, useTag: true)
        {
            tagText = itemView.FindViewById<TextView>(Resource.Id.text);
            overtimeText = itemView.FindViewById<TextView>(Resource.Id.overtime);
            circle = itemView.FindViewById<ImageView>(Resource.Id.circle);
            hiddenIndicator = itemView.FindViewById<ImageView>(Resource.Id.visibilityIndicator);
        }

        public void SetContext(Tag newTag)
        {
            if (tag != null)
            {
                tag.PropertyChanged -= Item_PropertyChanged;
            }
            tag = newTag;
            if (tag != null)
            {
                tag.PropertyChanged += Item_PropertyChanged;
            }
        }

        /// <summary>
        /// Called on bind and on every property change of the tag, so the whole row is rewritten
        /// each time.
        /// </summary>
        public void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            tagText.Text = $"{tag.Value} {tag.AdjustmentInfo}";

            var ot = tag.Overtime;
            // With no overtime the text is set to empty, which also clears leftover text from a
            // recycled row; the text color is left as it was.
            if (ot != null)
            {
                overtimeText.Text = ot.Text;
                overtimeText.SetTextColor(ot.OvertimeColor);
            }
            else
                overtimeText.Text = "";

            circle.SetColorFilter(tag.PlatformColor);
            hiddenIndicator.Visibility = Tools.SetVisible(tag.Hidden);
        }
    }

    /// <summary>
    /// Task list that follows the same bind and recycle pattern as TagListAdapter, with the
    /// inflated task layout.
    /// </summary>
    class TaskListAdapter : RecyclerView.Adapter
    {
        SortedObservableCollection<Project> items;
        RecyclerViewClickListener2 listener;
        public TaskListAdapter(SortedObservableCollection<Project> items, RecyclerViewClickListener2 listener)
        {
            this.items = items;
            this.listener = listener;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            return new TaskListViewHolder(inflater.Inflate(Resource.Layout.task, parent, false), listener);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder h, int position)
        {
            var holder = h as TaskListViewHolder;
            var item = items[position];

            holder.SetContext(item);
            holder.Item_PropertyChanged(null, null);
        }

        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            base.OnViewRecycled(holder);

            var h = holder as TaskListViewHolder;
            h.SetContext(null);
        }

        public override int ItemCount => items.Count;
    }

    /// <summary>
    /// Row for one project: name with hourly rate info, a marker shown only for the default
    /// project, a colored circle and an indicator shown when the project is hidden.
    /// </summary>
    class TaskListViewHolder : ClickableViewHolder
    {
        Project task;
        TextView taskText;
        TextView standardTask;
        ImageView circle;
        ImageView hiddenIndicator;

        public TaskListViewHolder(View itemView, RecyclerViewClickListener2 listener) : base(itemView, listener, useTag: true)
        {
            taskText = itemView.FindViewById<TextView>(Resource.Id.text);
            standardTask = itemView.FindViewById<TextView>(Resource.Id.textStandardTask);
            circle = itemView.FindViewById<ImageView>(Resource.Id.circle);
            hiddenIndicator = itemView.FindViewById<ImageView>(Resource.Id.visibilityIndicator);
        }

        public void SetContext(Project newTask)
        {
            if (task != null)
            {
                task.PropertyChanged -= Item_PropertyChanged;
            }
            task = newTask;
            if (task != null)
            {
                task.PropertyChanged += Item_PropertyChanged;
            }
        }

        public void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            taskText.Text = $"{task.Name} {task.HourlyRateInfo}";
            standardTask.Visibility = Tools.SetVisible(task.IsDefaultProject);
            circle.SetColorFilter(task.PlatformColor);
            hiddenIndicator.Visibility = Tools.SetVisible(task.Hidden);
        }
    }

    /// <summary>
    /// Timeline of mixed entries. GetItemViewType maps each entry's runtime type to an EntryType
    /// value, and OnCreateViewHolder inflates the matching layout and holder.
    /// </summary>
    class TimelineAdapter : RecyclerView.Adapter
    {
        SortedObservableCollection<ListEntry> items;
        RecyclerViewClickListener2 listener;
        RecyclerView.RecycledViewPool recycledViewPool;
        public TimelineAdapter(SortedObservableCollection<ListEntry> items, RecyclerView.RecycledViewPool recycledViewPool, RecyclerViewClickListener2 listener)
        {
            this.items = items;
            this.recycledViewPool = recycledViewPool;
            this.listener = listener;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            RecyclerView.ViewHolder holder;
            switch (viewType)
            {
                case (int)EntryType.WorkUnit:
                    // Work units get the shared recycled view pool for their nested tag list.
                    holder = new WorkUnitViewHolder(inflater.Inflate(Resource.Layout.workUnit, parent, false), recycledViewPool, listener); break;
                case (int)EntryType.WorkDay:
                    holder = new WorkDayViewHolder(inflater.Inflate(Resource.Layout.workDay, parent, false), listener); break;
                case (int)EntryType.Appointment:
                    holder = new AppointmentViewHolder(inflater.Inflate(Resource.Layout.appointment, parent, false), listener); break;
                // An entry of any other type gets view type -1 from GetItemViewType and ends here
                // with an ArgumentException.
                default: throw new ArgumentException("wrong viewType " + viewType);
            }

            return holder;
        }

        public override int GetItemViewType(int position)
        {
            var item = items[position];
            switch (item)
            {
                case WorkUnit _: return (int)EntryType.WorkUnit;
                case WorkDay _: return (int)EntryType.WorkDay;
                case AppointmentEntry _: return (int)EntryType.Appointment;
                default: return -1;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder h, int position)
        {
            // Binding treats every holder as a TimelineViewHolder, whose SetContext handles the
            // subscription for all entry types.
            var holder = h as TimelineViewHolder;
            var item = items[position];
            holder.SetContext(item);
            holder.Item_PropertyChanged(null, null);
        }

        public override void OnViewRecycled(Java.Lang.Object h)
        {
            base.OnViewRecycled(h);
            var holder = h as TimelineViewHolder;
            holder.SetContext(null);
        }

        public override int ItemCount => items.Count;
    }

    /// <summary>
    /// Base for timeline rows: it keeps the subscription to the bound entry, and each subclass
    /// casts _entry to its own type in Item_PropertyChanged.
    /// </summary>
    abstract class TimelineViewHolder : ClickableViewHolder
    {
        protected ListEntry _entry;
        public abstract void Item_PropertyChanged(object sender, PropertyChangedEventArgs e);
        protected TimelineViewHolder(View itemView, RecyclerViewClickListener2 listener) : base(itemView, listener, useTag: true) { }

        public void SetContext(ListEntry entry)
        {
            if (_entry != null)
            {
                _entry.PropertyChanged -= Item_PropertyChanged;
            }
            _entry = entry;
            if (_entry != null)
            {
                _entry.PropertyChanged += Item_PropertyChanged;
            }
        }
    }

    /// <summary>
    /// Row for one work day: text, daily sum, optional earnings, a timeline drawing and a colored
    /// overtime summary.
    /// </summary>
    class WorkDayViewHolder : TimelineViewHolder
    {
        TextView dayTextView;
        TextView overtimeTextView;
        TextView earnings;
        TextView duration;
        ImageView icon;
        TimelineView timelineView;

        public WorkDayViewHolder(View itemView, RecyclerViewClickListener2 listener) : base(itemView, listener)
        {
            dayTextView = itemView.FindViewById<TextView>(Resource.Id.dayTextView);
            overtimeTextView = itemView.FindViewById<TextView>(Resource.Id.overtime);
            earnings = itemView.FindViewById<TextView>(Resource.Id.earnings);
            duration = itemView.FindViewById<TextView>(Resource.Id.duration);
            icon = itemView.FindViewById<ImageView>(Resource.Id.icon);
            timelineView = itemView.FindViewById<TimelineView>(Resource.Id.timelineView);
        }

        public override void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var entry = _entry as WorkDay;
            icon.SetImageResource(entry.Icon);

            // The icon is updated on every call. When only Icon changed the rest is skipped; a
            // null event (the first bind) falls through to the full refresh.
            if (e?.PropertyName == nameof(WorkDay.Icon))
                return;

            dayTextView.Text = entry.ListElementText;
            duration.Text = Helper.FormatTimeSpan(entry.DailySum, null);
            earnings.Visibility = Tools.SetVisible(entry.HasEarnings);
            earnings.Text = entry.Earnings;
            timelineView.SetWorkDay(entry);

            // For each overtime the builder gets "⬤ " colored with the tag color and then the
            // overtime text in its own color, with two spaces between entries; pos tracks the
            // builder length to place spans. For "+1:00" then "-0:30": dot 0–2, text 2–7, gap to
            // 9, dot 9–11, text 11–16.
            var sb = new global::Android.Text.SpannableStringBuilder();
            int pos = 0;
            foreach (var overtime in entry.Overtimes)
            {
                if (pos > 0)
                {
                    sb.Append("  ");
                    pos += 2;
                }
                sb.Append("⬤ ");
                sb.SetSpan(new global::Android.Text.Style.ForegroundColorSpan(overtime.TagColor), pos, pos += 2, global::Android.Text.SpanTypes.ExclusiveExclusive);
                sb.Append(overtime.Text);
                sb.SetSpan(new global::Android.Text.Style.ForegroundColorSpan(overtime.OvertimeColor), pos, pos += overtime.Text.Length, global::Android.Text.SpanTypes.ExclusiveExclusive);
            }
            overtimeTextView.TextFormatted = sb;
            // pos stays 0 when there are no overtimes, so the line is hidden.
            overtimeTextView.Visibility = Tools.SetVisible(pos > 0);
        }
    }

    /// <summary>
    /// Row for one appointment: title, duration string, and an indicator tinted with the
    /// appointment color.
    /// </summary>
    class AppointmentViewHolder : TimelineViewHolder
    {
        TextView title;
        TextView duration;
        View projectIndicator;
        public AppointmentViewHolder(View itemView, RecyclerViewClickListener2 listener) : base(itemView, listener)
        {
            title = itemView.FindViewById<TextView>(Resource.Id.title);
            duration = itemView.FindViewById<TextView>(Resource.Id.duration);
            projectIndicator = itemView.FindViewById(Resource.Id.projectIndicator);
        }

        public override void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = _entry as AppointmentEntry;

            title.Text = item.Title;
            duration.Text = item.DurationString;
            projectIndicator.BackgroundTintList = ColorHelper.ToColorStateList(item.Color);
        }
    }
}
