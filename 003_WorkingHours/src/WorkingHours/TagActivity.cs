using Android.Views;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.TextField;
using Google.Android.Material.TimePicker;
using MeltaRo;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace WorkingHours;

/// <summary>
/// Edits the tag of the "tag" extra, or a new one without it. Like TaskActivity, an existing tag is
/// saved on every pause and a new one only after the save item. Only the fields of the chosen kind
/// of tag show; a tag already used on work units keeps its kind.
/// </summary>
[Activity(ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Keyboard)]
sealed class TagActivity : AndroidX.AppCompat.App.AppCompatActivity, IOnColorSelectedListener {
    Tag tag = null!;
    bool saveTag;
    List<Project> initialTasks = null!;
    TextInputEditText tagText = null!, details = null!, valueText = null!;
    TextInputLayout colorPickerWrapper = null!, operatorWrapper = null!, durationWrapper = null!, valueWrapper = null!, overtimeWrapper = null!, roundingWrapper = null!, granularityWrapper = null!, customValueWrapper = null!;
    MaterialAutoCompleteTextView colorPicker = null!, durationPicker = null!;
    CheckBox autoAssignCheckbox = null!, hideTagCheckbox = null!;
    RecyclerView taskList = null!;
    string selectedColor = null!;
    TimeSpan workTime;
    // Positions in the lists of TagOptions.
    int type, adjustmentType, overtimeType, roundingType, roundingGranularity, customValueType;

    protected override void OnCreate(Bundle? savedInstanceState) {
        base.OnCreate(savedInstanceState);
        AndroidX.Activity.EdgeToEdge.Enable(this);
        SetContentView(Resource.Layout.activity_tag);
        var toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar_tag)!;
        toolbar.NavigationClick += (_, _) => OnBackPressedDispatcher.OnBackPressed();
        toolbar.MenuItemClick += Toolbar_MenuItemClick;
        toolbar.Menu!.Add(0, Resource.Id.faq, 0, Resource.String.help);
        Tools.SetWindowInsetsListener(FindViewById(Resource.Id.coordinatorLayout)!, (v, insets) => {
            toolbar.SetPadding(insets.Left, 0, insets.Right, 0);
            v.SetPadding(insets.Left, 0, insets.Right, insets.Bottom);
        });
        FindViewById(Resource.Id.lastDialogLayout)!.SetOnApplyWindowInsetsListener(new KeyboardPaddingListener(null));

        // Without the extra the id is -1, no tag matches, and a new tag is created below.
        tag = DatabaseHelper.Tags.FirstOrDefault(x => x.TagId == Intent!.GetIntExtra("tag", -1))!;
        // The title is set before a new tag replaces null, so only an existing tag shows its name.
        toolbar.Title = tag is null ? Localized.L(Resource.String.new_tag) : tag.Value;
        tag ??= Tag.CreateNew();
        // A copy of the task list as opened, passed to the save so it can compare it with the
        // edited list.
        initialTasks = tag.Projects.ToList();
        tagText = FindViewById<TextInputEditText>(Resource.Id.tagText)!;
        tagText.Text = tag.Value;
        if (!tag.ExistsInDatabase) {
            tagText.RequestFocus();
            tagText.SetSelection(0, tagText.Text!.Length);
            toolbar.Menu.RemoveItem(Resource.Id.delete);
            toolbar.SetNavigationIcon(Resource.Drawable.ic_check);
        }
        details = FindViewById<TextInputEditText>(Resource.Id.details)!;
        details.Text = tag.Details;
        selectedColor = tag.Color;
        colorPickerWrapper = FindViewById<TextInputLayout>(Resource.Id.colorPickerTextInput)!;
        colorPicker = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.colorPickerEditText)!;
        // Fills the picker's text and icon the same way a pick from the color dialog does.
        OnColorSelected(selectedColor);
        colorPicker.Click += (_, _) => Tools.ShowAllowStateLoss(ColorDialog.NewInstance("tag", selectedColor), SupportFragmentManager, "picker");

        // The low byte of Type is the subtype of whichever kind the tag is.
        int subtype = tag.Type & 0xFF;
        // Is compares this list position with the TagType value, so the order of TagOptions.Types
        // must follow the TagType enum.
        type = (int)tag.TagType;
        var used = DatabaseHelper.HasTagBeenUsed(tag);
        Select(Resource.Id.typeSelector, TagOptions.Types, type, x => type = x).Enabled = !used;
        Select(Resource.Id.operatorSelector, TagOptions.Operators, adjustmentType = IsAdjustment ? subtype : 0, x => adjustmentType = x);
        Select(Resource.Id.overtimeSelector, TagOptions.OvertimeTypes, overtimeType = Is(TagType.Overtime) ? subtype : 0, x => overtimeType = x);
        // A rounding tag stores RoundingType Up, Nearest or Down, the list shows only those three.
        Select(Resource.Id.roundingSelector, TagOptions.RoundingTypes, roundingType = Is(TagType.RoundWorkTime) ? Math.Max(subtype - 1, 0) : 0, x => roundingType = x);
        // The stored value is the rounding step in minutes, turned into a position in the
        // granularity list.
        Select(Resource.Id.granularitySelector, TagOptions.RoundingAdjustments, roundingGranularity = Is(TagType.RoundWorkTime) ? Helper.MinutesToRoundingGranularity((int)tag.AdjustmentValue) : 0, x => roundingGranularity = x);
        Select(Resource.Id.customValueSelector, TagOptions.CustomValueTypes, customValueType = Is(TagType.CustomValue) ? subtype : 0, x => customValueType = x).Enabled = !used;
        operatorWrapper = FindViewById<TextInputLayout>(Resource.Id.operatorWrapper)!;
        overtimeWrapper = FindViewById<TextInputLayout>(Resource.Id.overtimeWrapper)!;
        roundingWrapper = FindViewById<TextInputLayout>(Resource.Id.roundingWrapper)!;
        granularityWrapper = FindViewById<TextInputLayout>(Resource.Id.granularityWrapper)!;
        customValueWrapper = FindViewById<TextInputLayout>(Resource.Id.customValueWrapper)!;

        // Fixed work-time adjustments are a duration in minutes, every other value is a number.
        valueWrapper = FindViewById<TextInputLayout>(Resource.Id.valueWrapper)!;
        valueText = FindViewById<TextInputEditText>(Resource.Id.valueText)!;
        valueText.Text = tag.AdjustmentValue.ToString(Tools.CurrentCulture);
        durationWrapper = FindViewById<TextInputLayout>(Resource.Id.durationWrapper)!;
        durationPicker = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.durationPicker)!;
        // Only the first three operators take a fixed duration; 90 stored minutes show as 1:30.
        // For every other kind the picker starts at zero.
        workTime = Is(TagType.AdjustWorkTime) && adjustmentType < 3 ? TimeSpan.FromMinutes(tag.AdjustmentValue) : TimeSpan.Zero;
        durationPicker.Text = workTime.FormatTimeSpan();
        durationPicker.Click += (_, _) => {
            // The picker shows only the hours part of the duration, so 1500 minutes (1 day 1 hour)
            // open at 1:00.
            var picker = new MaterialTimePicker.Builder().SetTitleText(Resource.String.duration)!.SetTimeFormat(TimeFormat.Clock24h)!
                .SetHour(workTime.Hours).SetMinute(workTime.Minutes).Build()!;
            picker.AddOnPositiveButtonClickListener(new DefaultClickListener(() => {
                workTime = new TimeSpan(picker.Hour, picker.Minute, 0);
                durationPicker.Text = workTime.FormatTimeSpan();
            }));
            picker.Show(SupportFragmentManager, picker.ToString());
        };
        // This must run after every wrapper above has been found, since it sets their visibility.
        UpdateFields();

        autoAssignCheckbox = FindViewById<CheckBox>(Resource.Id.autoAssignCheckbox)!;
        autoAssignCheckbox.Checked = tag.AutoAssign;
        hideTagCheckbox = FindViewById<CheckBox>(Resource.Id.hideTagCheckbox)!;
        hideTagCheckbox.Checked = tag.Hidden;

        // The tag's list can outlive this screen, so the handler is removed again in OnDestroy.
        tag.Projects.CollectionChanged += Tasks_CollectionChanged;
        taskList = FindViewById<RecyclerView>(Resource.Id.taskList)!;
        // A position of -1 means the row is no longer bound, and nothing is removed.
        taskList.SetAdapter(new TaskAdapter(tag.Projects, pos => { if (pos != -1) { tag.Projects.RemoveAt(pos); } }));
        var addTaskBtn = FindViewById<Button>(Resource.Id.addTaskBtn)!;
        addTaskBtn.Click += (_, _) => {
            var menu = new AndroidX.AppCompat.Widget.PopupMenu(this, addTaskBtn);
            menu.SetForceShowIcon(true);
            // Menu item ids are the task ids, and -1 marks the entry that adds a new task.
            foreach (var task in DatabaseHelper.VisibleProjects.Except(tag.Projects)) {
                menu.Menu!.Add(0, task.ProjectId, 0, task.Name)!.SetCircleIcon(task.PlatformColor);
            }
            menu.Menu!.Add(0, -1, 0, Resource.String.WorkUnit_AddTask)!.SetIcon(Resource.Drawable.ic_add);
            menu.MenuItemClick += (_, e) => {
                if (e.Item!.ItemId == -1) {
                    Helper.TryAddTask();
                } else {
                    var task = DatabaseHelper.Projects.First(x => x.ProjectId == e.Item.ItemId);
                    // The list may have changed since the menu was built.
                    if (!tag.Projects.Contains(task)) {
                        tag.Projects.Add(task);
                    }
                }
            };
            menu.Show();
        };
    }

    bool Is(TagType kind) => type == (int)kind;

    bool IsAdjustment => Is(TagType.AdjustWorkTime) || Is(TagType.AdjustEarnings) || Is(TagType.AdjustHourlyRate);

    /// <summary>
    /// A drop-down of the given choices; picking one updates the fields shown.
    /// </summary>
    MaterialAutoCompleteTextView Select(int id, string[] items, int selected, Action<int> onSelect) {
        var view = FindViewById<MaterialAutoCompleteTextView>(id)!;
        view.SetSimpleItems(items);
        // Passing false keeps the drop-down from filtering and opening on this text; selected must
        // be a valid index into items.
        view.SetText(items[selected], false);
        view.ItemClick += (_, e) => {
            onSelect(e.Position);
            UpdateFields();
        };
        return view;
    }

    /// <summary>
    /// Operators from VariableEquals on take their value per work unit, so the tag has none.
    /// </summary>
    void UpdateFields() {
        // Operators 0 to 2 take a duration, 3 and 4 a number, and from 5 on no value at all.
        bool fixedWorkTime = Is(TagType.AdjustWorkTime) && adjustmentType < 3;
        operatorWrapper.Visibility = IsAdjustment.SetVisible();
        durationWrapper.Visibility = fixedWorkTime.SetVisible();
        // && binds before ||: every overtime tag shows the value, and an adjustment shows it only
        // for operators 3 and 4.
        valueWrapper.Visibility = (Is(TagType.Overtime) || IsAdjustment && !fixedWorkTime && adjustmentType < 5).SetVisible();
        overtimeWrapper.Visibility = Is(TagType.Overtime).SetVisible();
        roundingWrapper.Visibility = granularityWrapper.Visibility = Is(TagType.RoundWorkTime).SetVisible();
        customValueWrapper.Visibility = Is(TagType.CustomValue).SetVisible();
    }

    protected override void OnPause() {
        // An existing tag is saved on every pause; a new one only once the save item has set
        // saveTag.
        if (saveTag || tag.ExistsInDatabase) {
            Helper.TrySaveTag(tag, (TagType)type, adjustmentType, tagText.Text!, details.Text!, selectedColor, autoAssignCheckbox.Checked, hideTagCheckbox.Checked,
                              overtimeType, roundingType + 1, customValueType, roundingGranularity, workTime, valueText.Text!, valueText.Text!, initialTasks);
        }
        base.OnPause();
    }

    protected override void OnDestroy() {
        // The handler is removed and the adapter detached so the tag's list keeps no reference to
        // this screen.
        tag.Projects.CollectionChanged -= Tasks_CollectionChanged;
        taskList.SetAdapter(null);
        base.OnDestroy();
    }

    void Tasks_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Tools.HandleCollectionChange(e, taskList);

    void Toolbar_MenuItemClick(object? sender, Toolbar.MenuItemClickEventArgs e) {
        if (e.Item.ItemId == Resource.Id.save) {
            // This must be set before going back, because the OnPause that follows reads it.
            saveTag = true;
            OnBackPressedDispatcher.OnBackPressed();
        } else if (e.Item.ItemId == Resource.Id.delete) {
            // The screen closes only through the callback passed here.
            DatabaseHelper.TryDeleteTag(tag, OnBackPressedDispatcher.OnBackPressed);
        } else if (e.Item.ItemId == Resource.Id.faq) {
            App.LaunchTagsFAQ();
        }
    }

    public void OnColorSelected(string? newColor, string? key = null, bool amoledChanged = false) {
        selectedColor = newColor!;
        colorPickerWrapper.SetStartIconTintList(ColorHelper.ToColorStateList(Tools.GetColor(selectedColor)));
        colorPicker.Text = ColorHelper.ToHex(ColorHelper.FromHex(selectedColor), false);
    }

    /// <summary>
    /// The tag's tasks, in the rows of the task screen's tag list; a tap on the row's end removes one.
    /// </summary>
    sealed class TaskAdapter(ObservableCollection<Project> tasks, Action<int> onRemove) : RecyclerView.Adapter {
        public override int ItemCount => tasks.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup? parent, int viewType) {
            var holder = new TaskViewHolder(LayoutInflater.From(parent!.Context)!.Inflate(Resource.Layout.tag_item, parent, false)!);
            // The handler is attached once per holder and reads the position at tap time, so
            // recycled rows remove the right task.
            holder.ItemView.FindViewById(Resource.Id.framelayout)!.Click += (_, _) => onRemove(holder.BindingAdapterPosition);
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            holder.ItemView.FindViewById<TextView>(global::Android.Resource.Id.Text1)!.Text = tasks[position].Name;
            holder.ItemView.FindViewById<ImageView>(Resource.Id.tagIcon)!.SetColorFilter(tasks[position].PlatformColor);
        }

        sealed class TaskViewHolder(View itemView) : RecyclerView.ViewHolder(itemView);
    }
}
