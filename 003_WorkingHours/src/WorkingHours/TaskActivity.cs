/*
 * Edits one project. OnCreate looks the project up by the "task" intent extra or creates a new
 * one, then fills the form fields, checkboxes, lump-sum toggle, colour picker and tag list from
 * it. Tag edits go straight into the project's observable Tags collection, whose change events
 * update the RecyclerView until OnDestroy unsubscribes. Field values are written back only in
 * OnPause through Helper.TrySaveTask, and only for a project already in the database or after the
 * save menu item set saveProject. The colour dialog reports back through OnColorSelected.
 */
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.TextField;
using MeltaRo;
using System.Collections.Specialized;
using static Android.Widget.CompoundButton;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace WorkingHours;

/// <summary>
/// Rotation, screen-size and keyboard changes do not recreate the activity, so the fields and
/// unsaved input survive them.
/// </summary>
[Activity(ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Keyboard)]
sealed class TaskActivity : AndroidX.AppCompat.App.AppCompatActivity, IOnColorSelectedListener {
    Project project = null!;
    /// <summary>
    /// Set only by the save menu item; lets OnPause save a project that is not yet in the database.
    /// </summary>
    bool saveProject;
    TextInputEditText hourlyRate = null!;
    TextInputEditText projectText = null!;
    TextInputEditText details = null!;
    TextInputEditText currency = null!;
    CheckBox defaultProjectCheckbox = null!;
    CheckBox hideProjectCheckbox = null!;
    MaterialButtonToggleGroup toggleButton = null!;
    List<Tag> initialTags = null!;
    RecyclerView tagList = null!;
    TextInputLayout colorPickerWrapper = null!, hourlyRateWrapper = null!;
    MaterialAutoCompleteTextView colorPicker = null!;
    string selectedColor = null!;

    protected override void OnCreate(Bundle? savedInstanceState) {
        base.OnCreate(savedInstanceState);
        AndroidX.Activity.EdgeToEdge.Enable(this);
        SetContentView(Resource.Layout.activity_task);
        var toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar_task)!;
        toolbar.NavigationClick += (_, _) => OnBackPressedDispatcher.OnBackPressed();
        toolbar.MenuItemClick += Toolbar_MenuItemClick;

        // Side insets pad both the toolbar and the root, but only the root also takes the bottom
        // inset.
        Tools.SetWindowInsetsListener(FindViewById(Resource.Id.coordinatorLayout), (v, insets) => {
            toolbar.SetPadding(insets.Left, 0, insets.Right, 0);
            v.SetPadding(insets.Left, 0, insets.Right, insets.Bottom);
        });
        FindViewById(Resource.Id.lastDialogLayout)!.SetOnApplyWindowInsetsListener(new KeyboardPaddingListener(null));

        projectText = FindViewById<TextInputEditText>(Resource.Id.projectText)!;
        details = FindViewById<TextInputEditText>(Resource.Id.details)!;
        hourlyRate = FindViewById<TextInputEditText>(Resource.Id.hourlyRate)!;
        currency = FindViewById<TextInputEditText>(Resource.Id.currency)!;
        colorPicker = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.colorPickerEditText)!;
        colorPickerWrapper = FindViewById<TextInputLayout>(Resource.Id.colorPickerTextInput)!;
        hourlyRateWrapper = FindViewById<TextInputLayout>(Resource.Id.hourlyRateTextInput)!;
        hideProjectCheckbox = FindViewById<CheckBox>(Resource.Id.hideProjectCheckbox)!;
        // This handler can use defaultProjectCheckbox before it is assigned below because it only
        // runs on a later check change. A checked hide box disables the default box, and the
        // default box stays disabled while it is checked.
        hideProjectCheckbox.CheckedChange += (_, e) => defaultProjectCheckbox.Enabled = !defaultProjectCheckbox.Checked && !e.IsChecked;
        defaultProjectCheckbox = FindViewById<CheckBox>(Resource.Id.defaultProjectCheckbox)!;
        // Any change of the default box locks both boxes, so during one visit a project made
        // default can't be unmarked or hidden.
        defaultProjectCheckbox.CheckedChange += (_, _) => defaultProjectCheckbox.Enabled = hideProjectCheckbox.Enabled = false;

        // A missing extra gives -1. When no project matches, the title is chosen while project is
        // still null, and a new project is created on the next line.
        project = DatabaseHelper.Projects.FirstOrDefault(x => x.ProjectId == Intent!.GetIntExtra("task", -1))!;
        toolbar.Title = project is null ? L(Resource.String.addProject) : project.Name;
        project ??= Project.CreateNew();
        initialTags = project.Tags.ToList();
        projectText.Text = project.Name;
        // A new project has nothing to delete; its name is focused and fully selected so typing
        // replaces it.
        if (!project.ExistsInDatabase) {
            projectText.RequestFocus();
            projectText.SetSelection(0, projectText.Text!.Length);
            toolbar.Menu!.RemoveItem(Resource.Id.delete);
            toolbar.SetNavigationIcon(Resource.Drawable.ic_check);
        }
        details.Text = project.Details;
        selectedColor = project.Color;
        hourlyRate.Text = project.HourlyRate.ToString();
        currency.Text = project.Currency;
        // Setting Checked fires the handlers above, so each Enabled value is assigned after the
        // Checked values to settle the final state.
        defaultProjectCheckbox.Checked = project.IsDefaultProject;
        defaultProjectCheckbox.Enabled = !project.IsDefaultProject && !project.Hidden;
        hideProjectCheckbox.Checked = project.Hidden;
        hideProjectCheckbox.Enabled = !project.IsDefaultProject;
        toggleButton = FindViewById<MaterialButtonToggleGroup>(Resource.Id.togglebutton)!;
        // Subscribed before toggleButton.Check so the initial selection already sets the rate
        // field's hint; P1 is the checked state.
        FindViewById<MaterialButton>(Resource.Id.lumpSumButton)!.CheckedChange += (_, e) => hourlyRateWrapper.Hint = L(e.P1 ? Resource.String.lumpSumAmount : Resource.String.hourlyRate);
        toggleButton.Check(project.IsLumpSum ? Resource.Id.lumpSumButton : Resource.Id.hourlyRateButton);
        colorPickerWrapper.SetStartIconTintList(ColorHelper.ToColorStateList(Tools.GetColor(selectedColor)));
        colorPicker.Text = ColorHelper.ToHex(ColorHelper.FromHex(selectedColor), false);
        // The dialog is created with the key "task", and the chosen colour comes back through
        // OnColorSelected.
        colorPicker.Click += (s, e) => Tools.ShowAllowStateLoss(ColorDialog.NewInstance("task", selectedColor), SupportFragmentManager, "picker");
        project.Tags.CollectionChanged += Tags_CollectionChanged;
        tagList = FindViewById<RecyclerView>(Resource.Id.tagList)!;
        // Clicking a row removes its tag; -1 is skipped because an unbound holder has no position.
        tagList.SetAdapter(new TagAdapter(project.Tags, (v, pos) => { if (pos != -1) { project.Tags.RemoveAt(pos); } }));
        var addTagBtn = FindViewById<Button>(Resource.Id.addTagBtn)!;
        addTagBtn.Click += (_, _) => {
            var menu = new AndroidX.AppCompat.Widget.PopupMenu(this, addTagBtn);
            menu.SetForceShowIcon(true);
            foreach (var tag in Helper.TagsToAddToTask(project)) {
                // Tag ids serve as menu item ids, so -1 stays reserved for the "add tag" entry.
                menu.Menu!.Add(0, tag.TagId, 0, tag.Value)!.SetCircleIcon(tag.PlatformColor);
            }
            menu.Menu!.Add(0, -1, 0, Resource.String.addTag)!.SetIcon(Resource.Drawable.ic_add);
            menu.MenuItemClick += (_, e) => {
                if (e.Item!.ItemId == -1) {
                    StartActivity(new Intent(this, typeof(TagActivity))!);
                } else {
                    var tag = DatabaseHelper.Tags.First(x => x.TagId == e.Item.ItemId);
                    // A tag is added only if the collection doesn't already contain it, so no tag
                    // appears twice.
                    if (!project.Tags.Contains(tag)) {
                        project.Tags.Add(tag);
                    }
                }
            };
            menu.Show();
        };
    }

    protected override void OnPause() {
        // Leaving a new project without the save action discards it. An existing project is saved
        // on every pause, and the tag list copied in OnCreate is passed alongside the current
        // Tags.
        if (saveProject || project.ExistsInDatabase) {
            Helper.TrySaveTask(project, projectText.Text, details.Text, hourlyRate.Text, selectedColor, currency.Text,
                               defaultProjectCheckbox.Checked, hideProjectCheckbox.Checked, toggleButton.CheckedButtonId == Resource.Id.lumpSumButton, initialTags);
        }
        base.OnPause();
    }

    protected override void OnDestroy() {
        // Detaching the handler and the adapter stops the project's Tags collection from keeping
        // references to this destroyed activity and its views.
        project.Tags.CollectionChanged -= Tags_CollectionChanged;
        tagList.SetAdapter(null);
        base.OnDestroy();
    }

    /// <summary>
    /// Forwards each collection change to Tools.HandleCollectionChange so that tagList's rows are
    /// updated.
    /// </summary>
    void Tags_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Tools.HandleCollectionChange(e, tagList);

    void Toolbar_MenuItemClick(object? sender, Toolbar.MenuItemClickEventArgs e) {
        if (e.Item.ItemId == Resource.Id.save) {
            // The flag must be set before leaving, because the save itself happens in OnPause.
            saveProject = true;
            OnBackPressedDispatcher.OnBackPressed();
        } else if (e.Item.ItemId == Resource.Id.delete) {
            // Back navigation is passed to TryDeleteTask as a callback rather than being called
            // here.
            DatabaseHelper.TryDeleteTask(project, OnBackPressedDispatcher.OnBackPressed);
        }
    }

    /// <summary>
    /// Only the colour is used, and key and amoledChanged are ignored; the icon tint and hex text
    /// are refreshed in the same way as in OnCreate.
    /// </summary>
    public void OnColorSelected(string newColor, string key, bool amoledChanged) {
        selectedColor = newColor;
        colorPickerWrapper.SetStartIconTintList(ColorHelper.ToColorStateList(Tools.GetColor(selectedColor)));
        colorPicker.Text = ColorHelper.ToHex(ColorHelper.FromHex(selectedColor), false);
    }
}
