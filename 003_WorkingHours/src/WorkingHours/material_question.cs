/*
 * Builds the Android UI for a time-tracking list: the card that shows one work unit, two
 * RecyclerView item decorations, and three dialogs. The view holder reads its WorkUnit on each
 * property-change notification and pushes the values into the card's views. AddCustomValueDialog
 * collects a value for a tag and passes it back as a string through a callback. ColorDialog
 * reports a chosen color to a listener and keeps the current choice in its Arguments bundle.
 * FilterDialog edits the shared static filter state in ListManager and reapplies the filters after
 * a change, while FilterPagerAdapter maps the dialog's two tabs onto views that already exist in
 * its layout.
 */
using System.ComponentModel;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Color;
using Google.Android.Material.DatePicker;
using Google.Android.Material.Dialog;
using Google.Android.Material.Tabs;
using Google.Android.Material.TextField;
using Google.Android.Material.TimePicker;
using System.Globalization;
using AndroidX.ViewPager.Widget;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Chip;
using Google.Android.Material.Shape;
using AndroidX.Preference;
using AndroidX.Core.View;
using MeltaRo;
using System;
using System.Linq;
using System.Collections.Generic;

namespace WorkingHours;

using static Helper;
using static Resource.String;
using static MeltaRo.Localized;
using static MeltaRo.Tools;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Button = Google.Android.Material.Button.MaterialButton;
using Object = Java.Lang.Object;
using PeriodChangedListener = System.Action<System.DateTime, System.DateTime>;
using Point = Android.Graphics.Point;
using String = Java.Lang.String;
using View = Android.Views.View;

/// <summary>
/// Binds a WorkUnit, read from the base class's _entry, to a timeline card. Item_PropertyChanged
/// serves both full binds and single-property updates.
/// </summary>
internal sealed class WorkUnitViewHolder : TimelineViewHolder
{
    private readonly RecyclerView tagsView;
    private readonly TextView project, description, duration, time;
    private readonly View projectIndicator;
    private readonly ImageView progressIcon;
    private readonly Android.Graphics.Drawables.AnimatedVectorDrawable drawable;

    /// <summary>
    /// Each card's horizontal tag row uses the RecycledViewPool passed in, so chip views can be
    /// reused across cards. RecycleChildrenOnDetach returns a row's chips to that pool when the
    /// card is detached, and the decoration adds 4dp between chips.
    /// </summary>
    public WorkUnitViewHolder(View itemView, RecyclerView.RecycledViewPool recycledViewPool, RecyclerViewClickListener2 listener) : base(itemView, listener)
    {
        projectIndicator = itemView.FindViewById(Resource.Id.cardHeaderIndicator);
        description = itemView.FindViewById<TextView>(Resource.Id.display_description);
        duration = itemView.FindViewById<TextView>(Resource.Id.display_duration);
        time = itemView.FindViewById<TextView>(Resource.Id.display_time);
        project = itemView.FindViewById<TextView>(Resource.Id.display_project);
        progressIcon = itemView.FindViewById<ImageView>(Resource.Id.progress_icon);
        // Holds the progress icon's animated drawable so the running-timer animation can be
        // started and stopped directly in Item_PropertyChanged.
        drawable = progressIcon.Drawable as Android.Graphics.Drawables.AnimatedVectorDrawable;

        tagsView = itemView.FindViewById<RecyclerView>(Resource.Id.display_tags);
        tagsView.HasFixedSize = true;
        tagsView.SetRecycledViewPool(recycledViewPool);
        tagsView.SetLayoutManager(new LinearLayoutManager(itemView.Context, AndroidX.RecyclerView.Widget.LinearLayoutManager.Horizontal, false) { RecycleChildrenOnDetach = true });
        tagsView.AddItemDecoration(new SpacingItemDecoration(DpToPxRounded(4)));
    }

    /// <summary>
    /// Text, project tint and timer styling are refreshed on every call. The tag adapter is rebuilt
    /// only when PropertyName is null or empty, which in PropertyChanged convention means all
    /// properties changed.
    /// </summary>
    public override void Item_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
    {
        WorkUnit workUnit = (_entry as WorkUnit)!;

        description.Text = workUnit.Description + workUnit.Separator;
        project.Text = workUnit.Project.Name;
        time.Visibility = Tools.SetVisible(workUnit.ShowTimeInfo);
        time.Text = workUnit.ListElementText;
        duration.Text = Helper.FormatTimeSpan(workUnit.DurationWithTimer);

        projectIndicator.BackgroundTintList = workUnit.Project.PlatformColor.ToColorStateList();

        if (string.IsNullOrEmpty(e?.PropertyName))
        {
            // Passing true recycles the old chip views into the shared pool before the new adapter
            // binds. SuppressLayout(true) then stops further layout passes of the tag row.
            tagsView.SwapAdapter(new TagGridAdapter(workUnit.Tags), true);
            tagsView.SuppressLayout(true);
        }

        // The card of the current timer borrows the description's typeface for the project, time
        // and duration, and every other card falls back to Typeface.Default. Reassigning
        // LayoutParameters requests a new layout, so the indicator width change (8dp versus 4dp)
        // takes effect.
        project.Typeface = time.Typeface = duration.Typeface = workUnit.IsCurrentTimer ? description.Typeface : Typeface.Default;
        var layoutParams = projectIndicator.LayoutParameters!;
        layoutParams.Width = DpToPxRounded(workUnit.IsCurrentTimer ? 8 : 4);
        projectIndicator.LayoutParameters = layoutParams;

        // The icon is visible for the current timer even while it is paused, but it only animates
        // while IsTimerActive is true.
        progressIcon.Visibility = Tools.SetVisible(workUnit.IsCurrentTimer);
        // Start or Stop is called only when the running state differs from IsTimerActive, so
        // repeated updates do not restart an animation that is already playing.
        if (drawable.IsRunning != workUnit.IsTimerActive)
        {
            if (workUnit.IsTimerActive)
                drawable.Start();
            else
                drawable.Stop();
        }
    }
}

/// <summary>
/// Adds a fixed gap on the trailing side of every item except the last. The gap goes on the right
/// in left-to-right layouts and on the left in right-to-left layouts. With 3 items (ItemCount 3),
/// positions 0 and 1 get the gap and position 2 gets none.
/// </summary>
internal sealed class SpacingItemDecoration : RecyclerView.ItemDecoration
{
    private readonly int spacing;

    public SpacingItemDecoration(int spacingPx)
    {
        spacing = spacingPx;
    }

    public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
    {
        int position = parent.GetChildAdapterPosition(view);
        // A view with no adapter position returns early and its offsets are not touched.
        if (position == RecyclerView.NoPosition)
            return;

        // All four offsets start at zero, so only the trailing side set below can be non-zero.
        outRect.Set(0, 0, 0, 0);

        if (position < state.ItemCount - 1)
        {
            // Apply spacing only to non-last items
            if (parent.LayoutDirection == LayoutDirection.Rtl)
                outRect.Left = spacing;
            else
                outRect.Right = spacing;
        }
    }
}

/// <summary>
/// Reserves a 1dp gap below every item and draws a divider line in it. The materialDivider tint is
/// used under WorkUnitViewHolder rows and the lowDivider tint under any other holder type.
/// </summary>
internal sealed class TimelineItemDecoration : RecyclerView.ItemDecoration
{
    private readonly ShapeDrawable highDivider = new(), lowDivider = new();
    private readonly Rect tempRect = new();
    private readonly int dividerThickness = DpToPxRounded(1);

    public TimelineItemDecoration(Context context)
    {
        highDivider.SetTintList(MaterialColors.GetColorStateListOrNull(context, Resource.Attribute.materialDivider));
        lowDivider.SetTintList(MaterialColors.GetColorStateListOrNull(context, Resource.Attribute.lowDivider));
    }

    public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
    {
        outRect.Bottom = dividerThickness;
    }

    /// <summary>
    /// A child's divider is skipped when the next visible child has a different holder type, so
    /// lines appear only between neighbours of the same type and under the last visible child,
    /// whose next child is null. For visible rows [WorkUnit, WorkUnit, other], row 0 gets a high
    /// divider, row 1 is skipped, and row 2 gets a low divider.
    /// </summary>
    public override void OnDraw(Canvas canvas, RecyclerView parent, RecyclerView.State state)
    {
        int right = parent.Width;
        int childCount = parent.ChildCount;

        for (int i = 0; i < childCount; i++)
        {
            var child = parent.GetChildAt(i);
            var holderType = parent.GetChildViewHolder(child)!.GetType();
            var nextChild = parent.GetChildAt(i + 1);

            if (nextChild != null && parent.GetChildViewHolder(nextChild)!.GetType() != holderType)
                continue;

            // The decorated bounds include the 1dp offset from GetItemOffsets, so their bottom is
            // the bottom of the reserved gap. Adding TranslationY keeps the line attached to its
            // row while the row animates, and subtracting the thickness places the line exactly
            // inside the gap.
            parent.GetDecoratedBoundsWithMargins(child, tempRect);
            var bottom = tempRect.Bottom + (int)Math.Round(child.TranslationY);
            var top = bottom - dividerThickness;

            if (holderType == typeof(WorkUnitViewHolder))
            {
                highDivider.SetBounds(0, top, right, bottom);
                highDivider.Draw(canvas);
            }
            else
            {
                lowDivider.SetBounds(0, top, right, bottom);
                lowDivider.Draw(canvas);
            }
        }
    }
}

/// <summary>
/// Asks for a value for one tag and hands the result to a callback as a string. For AdjustWorkTime
/// tags whose adjustment type is not VariableMultiply it shows a time picker with an add/subtract
/// toggle, and otherwise a text field. Suggestions come from the tag's stored relations.
/// </summary>
internal sealed class AddCustomValueDialog : DialogFragment, RecyclerViewClickListener
{
    /// <summary>
    /// The callback and tag live only in fields set here, not in Arguments, so an instance
    /// recreated by the fragment manager starts with both unset.
    /// </summary>
    public static AddCustomValueDialog GetInstance(Tag tag, Action<string> callback) => new()
    {
        callback = callback,
        tag = tag
    };

    private Action<string>? callback;
    private Tag tag = null!;
    private TimeSpan pickedDuration = TimeSpan.Zero;
    private bool showDurationPicker;
    private List<WorkUnitTag> suggestions = null!;
    private TextInputEditText valueField = null!;
    private MaterialAutoCompleteTextView durationPicker = null!;
    private MaterialButtonToggleGroup toggleButton = null!;

    public override Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState)
    {
        // Without a callback there is nowhere to deliver the value. The dialog dismisses itself
        // and still returns a base Dialog, because the framework expects one from this method.
        if (callback == null)
        {
            DismissAllowingStateLoss();
            return base.OnCreateDialog(savedInstanceState);
        }

        var view = LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_tags, null)!;
        valueField = view.FindViewById<TextInputEditText>(Resource.Id.valueEdit)!;
        var ioIcon = view.FindViewById(Resource.Id.ioIcon)!;

        durationPicker = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.durationPicker)!;
        toggleButton = view.FindViewById<MaterialButtonToggleGroup>(Resource.Id.toggleButton)!;

        // This flag selects the mode for the whole dialog, including the save handler and
        // OnItemClick.
        showDurationPicker = tag.TagType == TagType.AdjustWorkTime && tag.AdjustmentType != AdjustmentType.VariableMultiply;

        if (showDurationPicker)
        {
            valueField.Visibility = ViewStates.Gone;

            // The picker opens at the current pickedDuration, which starts at zero, and only hours
            // and minutes are taken back. The picked amount therefore stays below 24 hours.
            durationPicker.Text = Helper.FormatTimeSpan(pickedDuration);
            durationPicker.Click += (_, _) =>
            {
                var picker = new MaterialTimePicker.Builder()
                    .SetTitleText(tag.Value)
                    .SetTimeFormat(TimeFormat.Clock24h)
                    .SetHour(pickedDuration.Hours)
                    .SetMinute(pickedDuration.Minutes)
                    .Build()!;

                picker.AddOnPositiveButtonClickListener(new DefaultClickListener(() =>
                {
                    pickedDuration = new TimeSpan(picker.Hour, picker.Minute, 0);
                    durationPicker.Text = Helper.FormatTimeSpan(pickedDuration);
                }));

                picker.Show(Activity!.SupportFragmentManager, picker.ToString());
            };
        }
        else
        {
            ioIcon.Visibility = ViewStates.Gone;

            var textInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.outlinedTextFieldLayout)!;
            textInputLayout.Hint = tag.PlaceholderString;
            // Numeric tags get signed decimal input. The DigitsKeyListener limits typing to
            // digits, '.', ',' and '-', so either decimal separator can be entered.
            valueField.InputType = tag.IsTextualCustomTag ? Android.Text.InputTypes.ClassText : Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned;
            if (!tag.IsTextualCustomTag)
                valueField.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance("0123456789.,-");

            // Every tag type except CustomValue shows its adjustment symbol as a prefix to the
            // field.
            if (tag.TagType != TagType.CustomValue)
                textInputLayout.PrefixText = tag.AdjustmentSymbol;
        }

        suggestions = DatabaseHelper.GetAllRelationsForTag(tag);

        var suggestionView = view.FindViewById<MaxHeightRecyclerView>(Resource.Id.relationsSuggestions)!;
        suggestionView.SetLayoutManager(new WrappingRowLayoutManager(4));
        // Passing this as the click listener routes suggestion taps to OnItemClick, which uses the
        // same suggestions list for indexing.
        suggestionView.SetAdapter(new TagGridAdapter(suggestions, this));

        valueField.FocusTextView();

        var dialog = new MaterialAlertDialogBuilder(Activity)
            .SetTitle(tag.Value)
            .SetView(view)
            .SetNegativeButton(Resource.String.cancel)
            .SetPositiveButton(Resource.String.save, (_, _) =>
            {
                // Duration mode returns signed total minutes in invariant culture. For example,
                // 1:30 picked with subtract checked yields "-90". Any toggle state other than
                // buttonAdd, including none checked, gives the minus sign.
                if (showDurationPicker)
                {
                    string prefix = toggleButton.CheckedButtonId != Resource.Id.buttonAdd ? "-" : "";
                    callback(prefix + pickedDuration.TotalMinutes.ToString(CultureInfo.InvariantCulture));
                }
                else
                    callback(valueField.Text!);
            })
            .Create()!;

        // The positive button is wired in ShowEvent because AlertDialog exposes its buttons only
        // once it is shown. Save starts disabled, each text change revalidates it with
        // IsValidCustomValue, and the Enter key saves only while the button is enabled.
        if (!showDurationPicker)
        {
            dialog.ShowEvent += (_, _) =>
            {
                var positiveBtn = dialog.GetButton((int)DialogButtonType.Positive);
                positiveBtn.Enabled = false;

                valueField.EditorAction += (_, e) =>
                {
                    if (EnterClicked(e) && positiveBtn.Enabled)
                        positiveBtn.CallOnClick();
                };

                valueField.TextChanged += (_, _) =>
                {
                    positiveBtn.Enabled = tag.IsValidCustomValue(valueField.Text!, false);
                };
            };
        }

        return dialog;
    }

    /// <summary>
    /// In duration mode the relation value is read as signed minutes. Its sign sets the toggle and
    /// its magnitude becomes pickedDuration, so -45 checks buttonSub and shows 45 minutes. In text
    /// mode the formatted value is copied into the field and the cursor is moved to the end; the
    /// text change also revalidates the save button.
    /// </summary>
    public void OnItemClick(RecyclerView.ViewHolder viewHolder, int position)
    {
        if (showDurationPicker)
        {
            double relationValue = suggestions[position].RelationNumberValue;
            toggleButton.Check(relationValue < 0 ? Resource.Id.buttonSub : Resource.Id.buttonAdd);
            durationPicker.Text = Helper.FormatTimeSpan(pickedDuration = TimeSpan.FromMinutes(relationValue).Duration());
        }
        else
        {
            valueField.Text = suggestions[position].RelationValueFormatted;
            valueField.SetSelection(valueField.Text!.Length);
        }
    }
}

/// <summary>
/// Shows a grid of color buttons and ticks the one currently selected. Accent mode lists the keys
/// of ColorPreference.Colors, and any other mode lists ColorPickerPalette and adds a custom-color
/// button. A choice is written to Arguments, sent to the listener, and the dialog is then
/// dismissed.
/// </summary>
internal sealed class ColorDialog : DialogFragment
{
    /// <summary>
    /// Mode and current color travel in the Arguments bundle, which survives recreation of the
    /// fragment.
    /// </summary>
    public static ColorDialog NewInstance(string mode, string color) => new()
    {
        Arguments =
        Tools.WithString(
        Tools.WithString(new Bundle(2), MODE_KEY, mode)!,
        SELECTED_COLOR_KEY, color)
    };

    private IOnColorSelectedListener? listener;
    private const string MODE_KEY = "mode", SELECTED_COLOR_KEY = "selected_color";

    public override Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState)
    {
        var view = LayoutInflater.From(Activity).Inflate(Resource.Layout.color_dialog, null)!;

        string mode = Arguments!.GetString(MODE_KEY)!;
        string? selectedColorValue = Arguments.GetString(SELECTED_COLOR_KEY);

        // The listener is taken from the host Activity when it implements the interface, and can
        // otherwise be supplied through SetOnColorSelectedListener. OnResume dismisses the dialog
        // if neither happened.
        if (Activity is IOnColorSelectedListener parentListener)
            listener = parentListener;

        var neutralButton = view.FindViewById<Button>(Resource.Id.button_dynamiccolor)!;
        // A null selected color stands for the dynamic-color choice, so its button gets the tick.
        // That button is shown only in accent mode and only when dynamic colors are available.
        if (selectedColorValue == null)
            neutralButton.SetIconResource(Resource.Drawable.ic_done);

        neutralButton.Visibility = Tools.SetVisible(mode == "accent" && DynamicColors.IsDynamicColorAvailable);
        neutralButton.Click += (_, _) =>
        {
            Arguments!.PutString(SELECTED_COLOR_KEY, null); //the selected color is stored in the arguments because it can only be known by the activity after rotating the device. however, the dialog can be rotated
            listener?.OnColorSelected(null, mode, false);
            DismissAllowingStateLoss();
        };

        var colorContainer = view.FindViewById<GridLayout>(Resource.Id.colors_container)!;
        int margin = DpToPxRounded(6);

        foreach (var color in mode == "accent" ? ColorPreference.Colors.Keys.ToList() : ColorPickerPalette)
        {
            // In accent mode the button's second argument is the palette value looked up with the
            // upper-cased key. Other modes pass -1.
            var colorButton = GetColorButton(Activity!, color, mode == "accent" ? ColorPreference.Colors[color.ToUpper()] : -1);
            if (color == selectedColorValue)
                colorButton.SetIconResource(Resource.Drawable.ic_done);

            colorContainer.AddView(colorButton);
            // Margins are set after AddView because the cast relies on the layout params the
            // GridLayout has just assigned; each button gets 6dp on every side.
            var layoutParams = (ViewGroup.MarginLayoutParams)colorButton.LayoutParameters!;
            layoutParams.SetMargins(margin, margin, margin, margin);
            colorButton.LayoutParameters = layoutParams;

            colorButton.Click += (_, _) =>
            {
                Arguments!.PutString(SELECTED_COLOR_KEY, color);
                listener?.OnColorSelected(color, mode, false);
                DismissAllowingStateLoss();
            };
        }

        var builder = new MaterialAlertDialogBuilder(Activity)
            .SetNegativeButton(Resource.String.cancel)
            .SetTitle(mode == "accent" ? Resource.String.select_accent_color : Resource.String.select_color_hint)
            .SetView(view);

        // Outside accent mode, the positive button opens ColorWheelDialog with the same mode and
        // the initially selected color.
        if (mode != "accent") //color picker
        {
            builder.SetPositiveButton(Resource.String.select_custom_color, (_, _) =>
            {
                ColorWheelDialog.NewInstance(mode, selectedColorValue).ShowAllowStateLoss(((Context as FragmentActivity)!).SupportFragmentManager, "colorWheelPicker");
            });
        }

        return builder.Create()!;
    }

    /// <summary>
    /// Covers the case where no listener was found or set, for example after recreation when only
    /// SetOnColorSelectedListener supplied one.
    /// </summary>
    public override void OnResume()
    {
        base.OnResume();

        if (listener == null)
            DismissAllowingStateLoss();
    }

    public void SetOnColorSelectedListener(IOnColorSelectedListener l)
    {
        listener = l;
    }
}

/// <summary>
/// Bottom sheet that edits ListManager's static filter state across a projects page and a tags
/// page. Each edit writes to ListManager and calls ApplyFilters(false). Most handlers first check
/// FilterActive and dismiss the sheet instead when filtering is off; the invert and AND checkbox
/// handlers and the select-all-tags handler skip that check.
/// </summary>
internal sealed class FilterDialog : BottomSheetDialogFragment
{
    private TextInputEditText filterText = null!;
    private Android.Widget.Button selectAllTagsButton = null!;
    private Android.Widget.Button selectAllTasksButton = null!;
    private CheckBox invertTagFilterBox = null!, invertTaskFilterBox = null!, andOperatorBox = null!;
    private ListView projectsFilterList = null!, tagsFilterList = null!;
    private List<Project> projects = null!;

    public override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        if (!ListManager.FilterActive)
            DismissAllowingStateLoss();
    }

    public override Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState)
    {
        var dialog = new BottomSheetDialog(Context!);
        dialog.SetContentView(Resource.Layout.filter_dialog);
        // With SkipCollapsed, the sheet moves between expanded and hidden with no collapsed state
        // in between.
        dialog.Behavior.SkipCollapsed = true;

        this.tagsFilterList = dialog.FindViewById<ListView>(Resource.Id.tags_filter_list)!;
        this.projectsFilterList = dialog.FindViewById<ListView>(Resource.Id.projects_filter_list)!;

        // The header is padded at the top and sides, and both lists get bottom padding, so their
        // last rows clear the system bars.
        ViewCompat.SetOnApplyWindowInsetsListener(dialog.FindViewById(Resource.Id.tagfilter)!, new WindowInsetsListener((v, insets) =>
        {
            v.SetPadding(insets.Left, insets.Top, insets.Right, 0);
            tagsFilterList.SetPadding(0, 0, 0, insets.Bottom);
            projectsFilterList.SetPadding(0, 0, 0, insets.Bottom);
        }, true));

        projects = DatabaseHelper.VisibleProjects.ToList();
        // When any project is hidden, a null entry at index 0 stands for "hidden tasks". The click
        // handler maps that row to IncludeHiddenTasksInFilter instead of a project.
        if (DatabaseHelper.Projects.Any(x => x.Hidden))
            projects.Insert(0, null!);

        var viewPager = dialog.FindViewById<ViewPager>(Resource.Id.filter_dialog_viewpager)!;
        viewPager.Adapter = new FilterPagerAdapter();

        var tabs = dialog.FindViewById<TabLayout>(Resource.Id.filter_dialog_tabs)!;
        tabs.SetupWithViewPager(viewPager);
        tabs.GetTabAt(0)!.SetIcon(Resource.Drawable.ic_perm_group_calendar);
        tabs.GetTabAt(1)!.SetIcon(Resource.Drawable.ic_label);

        this.selectAllTagsButton = dialog.FindViewById<Android.Widget.Button>(Resource.Id.button_selectalltags)!;
        this.selectAllTasksButton = dialog.FindViewById<Android.Widget.Button>(Resource.Id.button_selectalltasks)!;
        invertTagFilterBox = dialog.FindViewById<CheckBox>(Resource.Id.tag_filter_invert)!;
        invertTaskFilterBox = dialog.FindViewById<CheckBox>(Resource.Id.task_filter_invert)!;
        andOperatorBox = dialog.FindViewById<CheckBox>(Resource.Id.tag_filter_and_operator)!;
        filterText = dialog.FindViewById<TextInputEditText>(Resource.Id.filter_text)!;

        this.projectsFilterList.ItemClick += ProjectsFilterList_ItemClick;
        this.tagsFilterList.ItemClick += TagsFilterList_ItemClick;
        this.invertTagFilterBox.CheckedChange += InvertTagFilterBox_CheckedChange;
        this.invertTaskFilterBox.CheckedChange += InvertTaskFilterBox_CheckedChange;
        andOperatorBox.CheckedChange += AndOperatorBox_CheckedChange;
        this.selectAllTasksButton.Click += SelectAllTasksButton_Click;
        this.selectAllTagsButton.Click += SelectAllTagsButton_Click;

        // The checkboxes are set after their handlers are attached. A value that differs from the
        // default therefore fires CheckedChange, which writes the same value back and reapplies
        // the filters.
        CheckButtonTexts();

        andOperatorBox.Checked = ListManager.TagFilterAndOperator;
        invertTagFilterBox.Checked = ListManager.TagFilterInverted;
        invertTaskFilterBox.Checked = ListManager.TaskFilterInverted;

        this.projectsFilterList.Adapter = new ProjectSpinnerAdapter(projectsFilterList, Resource.Layout.cardview_project_filter, projects);
        this.tagsFilterList.Adapter = new TagSpinnerAdapter(tagsFilterList, Resource.Layout.cardview_project_filter, DatabaseHelper.Tags);

        filterText.Text = ListManager.SearchTerm;
        filterText.SetSelection(ListManager.SearchTerm.Length);

        // The search term is stored on every text change, while the filter pass is left to the
        // Delayer, which is reset on each keystroke.
        var delayer = new Delayer(250, () => ListManager.ApplyFilters(false));

        filterText.TextChanged += (_, e) =>
        {
            if (!ListManager.FilterActive)
                DismissAllowingStateLoss();
            else
            {
                ListManager.SearchTerm = e.Text!.ToString()!;
                delayer.Reset();
            }
        };

        return dialog;
    }

    /// <summary>
    /// A click on the row toggles its checkbox manually. The position indexes the local projects
    /// list, placeholder included, which is the same list handed to the adapter. Real projects are
    /// added to or removed from the filter set, and the null row switches hidden tasks on or off.
    /// </summary>
    private void ProjectsFilterList_ItemClick(object? sender, AdapterView.ItemClickEventArgs e)
    {
        if (!ListManager.FilterActive)
            DismissAllowingStateLoss();
        else
        {
            var checkbox = e.View!.FindViewById<CheckBox>(Resource.Id.text)!;
            checkbox.Checked = !checkbox.Checked;

            var project = projects[e.Position];
            if (project != null)
            {
                if (checkbox.Checked)
                    ListManager.ProjectsFilterList.Add(project);
                else
                    ListManager.ProjectsFilterList.Remove(project);
            }
            else
                ListManager.IncludeHiddenTasksInFilter = checkbox.Checked;

            ListManager.ApplyFilters(false);
            CheckButtonTexts();
        }
    }

    /// <summary>
    /// The position indexes DatabaseHelper.Tags, the list given to the tag adapter, and the filter
    /// stores the tag's TagId.
    /// </summary>
    private void TagsFilterList_ItemClick(object? sender, AdapterView.ItemClickEventArgs e)
    {
        if (!ListManager.FilterActive)
            DismissAllowingStateLoss();
        else
        {
            var checkbox = e.View!.FindViewById<CheckBox>(Resource.Id.text)!;
            checkbox.Checked = !checkbox.Checked;

            var tag = DatabaseHelper.Tags[e.Position];
            if (checkbox.Checked)
                ListManager.TagFilterList.Add(tag.TagId);
            else
                ListManager.TagFilterList.Remove(tag.TagId);

            ListManager.ApplyFilters(false);
            CheckButtonTexts();
        }
    }

    private void InvertTaskFilterBox_CheckedChange(object? sender, CompoundButton.CheckedChangeEventArgs e)
    {
        ListManager.TaskFilterInverted = e.IsChecked;
        ListManager.ApplyFilters(false);
    }

    private void InvertTagFilterBox_CheckedChange(object? sender, CompoundButton.CheckedChangeEventArgs e)
    {
        ListManager.TagFilterInverted = e.IsChecked;
        ListManager.ApplyFilters(false);
    }

    private void AndOperatorBox_CheckedChange(object? sender, CompoundButton.CheckedChangeEventArgs e)
    {
        ListManager.TagFilterAndOperator = e.IsChecked;
        ListManager.ApplyFilters(false);
    }

    /// <summary>
    /// The states are compared with == true, so both null and false show the "select" text.
    /// </summary>
    private void CheckButtonTexts()
    {
        selectAllTasksButton.Text = L(ListManager.AllTasksFilterState == true ? Resource.String.unselect_all_tasks : Resource.String.select_all_tasks);
        selectAllTagsButton.Text = L(ListManager.AllTagsFilterState == true ? Resource.String.unselect_all_tasks : Resource.String.select_all_tasks);
    }

    /// <summary>
    /// When every tag is already selected the set is cleared, and otherwise all tag ids are added.
    /// The adapter is then notified so the visible checkboxes redraw.
    /// </summary>
    private void SelectAllTagsButton_Click(object? sender, EventArgs e)
    {
        if (ListManager.AllTagsFilterState == true)
            ListManager.TagFilterList.Clear();
        else
            ListManager.TagFilterList.UnionWith(DatabaseHelper.Tags.Select(x => x.TagId));

        ((tagsFilterList.Adapter as ArrayAdapter)!).NotifyDataSetChanged();
        ListManager.ApplyFilters(false);
        CheckButtonTexts();
    }

    /// <summary>
    /// The hidden-tasks flag follows the opposite of the current all-selected state. Only visible
    /// projects are added to the set, because the hidden row is represented by that flag.
    /// </summary>
    private void SelectAllTasksButton_Click(object? sender, EventArgs e)
    {
        if (!ListManager.FilterActive)
            DismissAllowingStateLoss();
        else
        {
            bool value = ListManager.AllTasksFilterState == true;
            ListManager.IncludeHiddenTasksInFilter = !value;

            if (value == true)
                ListManager.ProjectsFilterList.Clear();
            else
                ListManager.ProjectsFilterList.UnionWith(DatabaseHelper.VisibleProjects);

            ((projectsFilterList.Adapter as ArrayAdapter)!).NotifyDataSetChanged();
            ListManager.ApplyFilters(false);
            CheckButtonTexts();
        }
    }

    /// <summary>
    /// Closing the sheet asks MainActivity, when it is the host, to refresh its analysis.
    /// </summary>
    public override void OnDismiss(IDialogInterface dialog)
    {
        base.OnDismiss(dialog);
        (Activity as MainActivity)?.RefreshAnalysis();
    }
}

/// <summary>
/// Builds no pages itself. InstantiateItem returns child views already in the ViewPager's layout:
/// tagfilter for position 0 and projectfilter for position 1. Position 0 is titled with the project
/// string and position 1 with the tag string. IsViewFromObject matches by reference, because the
/// returned object is the view itself.
/// </summary>
internal sealed class FilterPagerAdapter : PagerAdapter
{
    public override int Count => 2;

    public override Object InstantiateItem(ViewGroup collection, int position)
    {
        return collection.FindViewById(position == 0 ? Resource.Id.tagfilter! : Resource.Id.projectfilter!)!;
    }

    public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
    {
        return new String(L(position == 0 ? Resource.String.project : Resource.String.tag));
    }

    public override bool IsViewFromObject(View view, Object @object)
    {
        return view == (View)@object;
    }
}
