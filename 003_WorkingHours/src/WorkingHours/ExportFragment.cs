/*
 * Builds the export screen, where the user picks which work units, columns and groupings to export
 * and then writes an XLSX or CSV file or sends the data to a separate invoicing app. OnCreateView
 * binds every control and loads its initial state from Settings. SaveExportSettings writes the
 * choices back to Settings before each export, before each invoice, and when the fragment is
 * destroyed. The export path runs ExportHelper, saves the bytes to a temporary file whose path is
 * kept in the static exportPath, and then lets the user save it through the system file picker or
 * share it. GroupingBox_ItemSelected keeps the column checkboxes consistent with the two grouping
 * levels.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.MaterialSwitch;
using Google.Android.Material.Tabs;
using Google.Android.Material.TextField;
using Java.Lang;
using MeltaRo;

namespace WorkingHours;
/// <summary>
/// Implements IDateRangeChanged so that code holding this fragment can call DateRangeChanged to
/// refresh the interval text and the previous/next buttons after the range changes.
/// </summary>
internal sealed class ExportFragment : Fragment, IDateRangeChanged
{
    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.fragment_pager_export, container, false)!;

        var viewPager = view.FindViewById<ViewPager>(Resource.Id.pager)!;
        // Switching tabs hides the soft keyboard so it does not stay open from the file name field
        // on the other page.
        viewPager.PageSelected += (_, _) => Tools.HideKeyboard(Activity!);
        viewPager.Adapter = new ExportPagerAdapter();
        view.FindViewById<TabLayout>(Resource.Id.tab_layout)!.SetupWithViewPager(viewPager);

        var export_main_layout = view.FindViewById(Resource.Id.export_main_layout);
        var export_select_layout = view.FindViewById(Resource.Id.export_select_layout);
        var exportBtn = view.FindViewById<ExtendedFloatingActionButton>(Resource.Id.export_ok_button)!;
        var invoiceBtn = view.FindViewById<ExtendedFloatingActionButton>(Resource.Id.invoice_button)!;

        exportBtn.Click += ExportButton_Click;
        invoiceBtn.Click += InvoiceButton_Click;

        // Adjust scroll insets
        Tools.SetWindowInsetsListener(view, (_, insets) =>
        {
            const int bottomMargin = 16; // dp
            var elevation = Resources!.GetDimension(Resource.Dimension.elevation);
            var marginPx = Tools.DpToPxRounded(bottomMargin);
            var pagerInset = (int)(insets.Bottom + elevation * 2 + marginPx * 2.5);
            export_main_layout!.SetPadding(insets.Left, 0, insets.Right, pagerInset);
            export_select_layout!.SetPadding(insets.Left, 0, insets.Right, pagerInset);

            // Adjust FAB position
            var layoutParams = (ViewGroup.MarginLayoutParams)invoiceBtn.LayoutParameters!;
            layoutParams.RightMargin = insets.Right + marginPx;
            layoutParams.LeftMargin = insets.Left + marginPx;
            layoutParams.BottomMargin = insets.Bottom + marginPx;
            invoiceBtn.LayoutParameters = layoutParams;
        });

        descriptionBox = view.FindViewById<CheckBox>(Resource.Id.description_box)!;
        projectBox = view.FindViewById<CheckBox>(Resource.Id.project_box)!;
        startBox = view.FindViewById<CheckBox>(Resource.Id.start_box)!;
        endBox = view.FindViewById<CheckBox>(Resource.Id.end_box)!;
        durationBox = view.FindViewById<CheckBox>(Resource.Id.duration_box)!;
        pauseBox = view.FindViewById<CheckBox>(Resource.Id.pause_box)!;
        tagsBox = view.FindViewById<CheckBox>(Resource.Id.tags_box)!;
        wageBox = view.FindViewById<CheckBox>(Resource.Id.wage_box)!;
        detailsWorkUnitBox = view.FindViewById<CheckBox>(Resource.Id.details_work_unit_box)!;
        detailsProjectBox = view.FindViewById<CheckBox>(Resource.Id.details_project_box)!;
        detailsTagBox = view.FindViewById<CheckBox>(Resource.Id.details_tag_box)!;

        dateRangePicker = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.export_timespan_box)!;

        // Tapping the date field opens TimeSpanDialog as a child fragment; ShowAllowStateLoss is
        // used instead of a plain show.
        dateRangePicker.Click += (_, _) =>
        {
            Tools.ShowAllowStateLoss(new TimeSpanDialog(), ChildFragmentManager, "timespan");
        };

        previousBtn = view.FindViewById<Button>(Resource.Id.export_previous_btn)!;
        nextBtn = view.FindViewById<Button>(Resource.Id.export_next_btn)!;

        previousBtn.Click += (_, _) =>
        {
            // Moves the stored interval one step back, then refreshes the picker text and the
            // button states from the new range.
            AnalyticsHelper.JumpToNextPreviousInterval(-1);
            DateRangeChanged();
        };

        nextBtn.Click += (_, _) =>
        {
            AnalyticsHelper.JumpToNextPreviousInterval(1);
            DateRangeChanged();
        };

        fileNameBox = view.FindViewById<TextInputEditText>(Resource.Id.export_fileName_box)!;

        // The file name is restored from Settings; SaveExportSettings writes it back.
        fileNameBox.Text = Settings.FileName;

        formatBox = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.format_box)!;
        formatBox.SetSimpleItems(formatOptions);
        // Each dropdown keeps its selected index in Tag, because the view only holds display text;
        // ItemClick updates Tag, and SaveExportSettings and the export code read it.
        formatBox.SetText(formatOptions[Settings.Format], false);
        formatBox.Tag = Settings.Format;
        formatBox.ItemClick += (_, e) => formatBox.Tag = e.Position;

        totalRowToggle = view.FindViewById<MaterialSwitch>(Resource.Id.total_row_toggle)!;
        totalRowToggle.Checked = Settings.TotalRow;

        splitDurationToggle = view.FindViewById<MaterialSwitch>(Resource.Id.split_duration_toggle)!;
        // Checked is set before the CheckedChange handler is attached, so no event fires here; the
        // initial visibility of the time-span format menu is applied separately further down.
        splitDurationToggle.Checked = Settings.SplitDuration;
        splitDurationToggle.CheckedChange += (_, _) =>
        {
            // The time-span format choice is hidden while durations are split, and shown again
            // when splitting is turned off.
            timeSpanFormatBoxWrapper.Visibility = Tools.SetVisible(!splitDurationToggle.Checked);
        };

        timeSpanFormatBoxWrapper = view.FindViewById<TextInputLayout>(Resource.Id.time_span_format_menu)!;
        timeSpanFormatBox = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.time_span_format_box)!;
        timeSpanFormatBox.SetSimpleItems(Helper.TimeSpanOptions);

        timeSpanFormatBox.SetText(Helper.TimeSpanOptions[Settings.ExportTimeSpanFormat], false);
        timeSpanFormatBox.Tag = Settings.ExportTimeSpanFormat;
        timeSpanFormatBox.ItemClick += (_, e) => timeSpanFormatBox.Tag = e.Position;

        // Applies the initial visibility that the CheckedChange handler would otherwise only set
        // after the first toggle.
        timeSpanFormatBoxWrapper.Visibility = Tools.SetVisible(!splitDurationToggle.Checked);

        // The first entry means no tag is added after export
        tags = [new Tag { Value = "—", TagId = -1, Color = "#00FFFFFF" }, .. DatabaseHelper.VisibleTags];
        // exportTagIndex points into the tags list built above, so index 0 stands for the
        // placeholder entry.
        var exportTagIndex = Helper.GetExportTagIndex(tags);
        var tagAfterExportBoxWrapper = view.FindViewById<TextInputLayout>(Resource.Id.tag_after_export_menu)!;
        tagAfterExportBox = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.tag_after_export_box)!;
        tagAfterExportBox.Adapter = new TagSpinnerAdapter(tagAfterExportBox, Resource.Layout.listitem_tag, tags);
        tagAfterExportBox.SetText(tags[exportTagIndex].Value, false);
        tagAfterExportBox.Tag = exportTagIndex;
        tagAfterExportBoxWrapper.SetStartIconTintList(tags[exportTagIndex].PlatformColor.ToColorStateList());

        tagAfterExportBox.ItemClick += (_, e) =>
        {
            // The box first shows the placeholder text; the chosen tag is stored and displayed
            // only if Helper.ExportTagChanged runs the callback.
            tagAfterExportBox.SetText(tags[0].Value, false);

            Helper.ExportTagChanged(e.Position, () =>
            {
                // The TagId goes into Settings while Tag keeps the list index, which the export
                // and invoice handlers use to look the tag back up.
                Settings.ExportTagId = tags[e.Position].TagId;
                tagAfterExportBox.Tag = e.Position;
                tagAfterExportBox.SetText(tags[e.Position].Value, false);
                tagAfterExportBoxWrapper.SetStartIconTintList(tags[e.Position].PlatformColor.ToColorStateList());
            });
        };

        groupingBox1 = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.grouping_box_1)!;
        groupingBox1.SetSimpleItems(groupingOptions);
        groupingBox1.ItemClick += GroupingBox_ItemSelected;

        groupingBox1.SetText(groupingOptions[Settings.Grouping], false);
        groupingBox1.Tag = Settings.Grouping;

        groupingBox2Wrapper = view.FindViewById<TextInputLayout>(Resource.Id.grouping_wrapper_2)!;
        groupingBox2 = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.grouping_box_2)!;
        groupingBox2.SetSimpleItems(groupingOptions);
        groupingBox2.ItemClick += GroupingBox_ItemSelected;

        groupingBox2.SetText(groupingOptions[Settings.Grouping2], false);
        groupingBox2.Tag = Settings.Grouping2;

        // Runs the selection handler once by hand with the restored second grouping, so that the
        // visibility and enabled rules apply to the saved settings before any user click.
        GroupingBox_ItemSelected(groupingBox2, new AdapterView.ItemClickEventArgs(null, null, Settings.Grouping2, 0));

        descriptionBox.Checked = Settings.ExportDescription;
        projectBox.Checked = Settings.ExportProject;
        startBox.Checked = Settings.ExportStart;
        endBox.Checked = Settings.ExportEnd;
        durationBox.Checked = Settings.ExportDuration;
        pauseBox.Checked = Settings.ExportPause;
        tagsBox.Checked = Settings.ExportTags;
        wageBox.Checked = Settings.ExportWage;
        detailsWorkUnitBox.Checked = Settings.ExportDetailsWorkUnit;
        detailsProjectBox.Checked = Settings.ExportDetailsProject;
        detailsTagBox.Checked = Settings.ExportDetailsTag;

        // The interval is adapted first so that DateRangeChanged shows text and button states for
        // a valid range.
        AnalyticsHelper.AdaptTimeSpan();
        DateRangeChanged();

        // Receives the result of the save-file picker; on cancel nothing is written, otherwise the
        // temporary export file at exportPath is copied to the chosen URI and a toast confirms it.
        createFileLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(result =>
        {
            if (result.ResultCode != (int)Android.App.Result.Ok)
            {
                return;
            }
            IOUtil.WriteToUrl(exportPath!, result.Data!.Data!, () =>
            {
                Tools.ShowToast(Resource.String.export_saved, ToastLength.Short);
                Helper.CheckNags();
            });
        }));

        return view;
    }

    public void DateRangeChanged()
    {
        // With LimitDateRange on, each button is enabled only if work units lie beyond that edge;
        // for example, if the earliest unit is on the 3rd and the range starts on the 1st,
        // previous is disabled.
        dateRangePicker.Text = AnalyticsHelper.GetCurrentIntervalText();
        previousBtn.Enabled = !Settings.LimitDateRange || minDate < Settings.CustomTimeSpanStart;
        nextBtn.Enabled = !Settings.LimitDateRange || maxDate > Settings.CustomTimeSpanEnd;
    }

    /// <summary>
    /// Handles clicks from either grouping box; the sender's Tag takes the clicked index before the
    /// rules below are evaluated.
    /// </summary>
    private void GroupingBox_ItemSelected(object? sender, AdapterView.ItemClickEventArgs e)
    {
        (sender as MaterialAutoCompleteTextView)!.Tag = e.Position;

        // The second grouping level is shown only when the first level is not index 0, the
        // no-grouping option.
        groupingBox2Wrapper.Visibility = Tools.SetVisible((int)groupingBox1.Tag! != 0);

        // Both levels may not hold the same grouping; for example, if both Tags hold 3, the second
        // level is reset to index 0.
        if ((int)groupingBox2.Tag! == (int)groupingBox1.Tag!)
        {
            groupingBox2.SetText(groupingOptions[0], false);
            groupingBox2.Tag = 0;
        }

        // Tag indices are cast straight to ExportGrouping, so the order of groupingOptions has to
        // match the enum values.
        var group1 = (ExportGrouping)(int)groupingBox1.Tag!;
        var group2 = (ExportGrouping)(int)groupingBox2.Tag!;

        // Start and end columns make sense only per work unit or per work day, so they stay
        // enabled with no grouping or with work-day grouping at either level.
        startBox.Enabled = endBox.Enabled = group1 == ExportGrouping.None || group1 == ExportGrouping.WorkDays || group2 == ExportGrouping.WorkDays;
        detailsProjectBox.Enabled = group1 is ExportGrouping.None or ExportGrouping.Tasks || group2 == ExportGrouping.Tasks;
        // Tag details apply when tags are the first level, or the second level under any real
        // first grouping.
        detailsTagBox.Enabled = group1 == ExportGrouping.Tags || (group1 != ExportGrouping.None && group2 == ExportGrouping.Tags);
        // A project or tags column is disabled when that same field is already a grouping level;
        // with group1 None the hidden second box is ignored.
        projectBox.Enabled = group1 switch { ExportGrouping.Tasks => false, ExportGrouping.None => true, _ => group2 != ExportGrouping.Tasks };
        tagsBox.Enabled = group1 switch { ExportGrouping.Tags => false, ExportGrouping.None => true, _ => group2 != ExportGrouping.Tags };

        // Each disabled checkbox is also hidden; its Checked value is kept and still saved to
        // Settings.
        startBox.Visibility = endBox.Visibility = Tools.SetVisible(startBox.Enabled);
        detailsProjectBox.Visibility = Tools.SetVisible(detailsProjectBox.Enabled);
        detailsTagBox.Visibility = Tools.SetVisible(detailsTagBox.Enabled);
        projectBox.Visibility = Tools.SetVisible(projectBox.Enabled);
        tagsBox.Visibility = Tools.SetVisible(tagsBox.Enabled);
    }

    private async void ExportButton_Click(object? sender, EventArgs e)
    {
        // Export is limited to the pro version; otherwise the upgrade prompt is shown and nothing
        // else happens.
        if (IapHelper.IsProVersion == false)
        {
            IapHelper.ShowProFeaturePrompt(false);
            return;
        }

        var workUnits = ExportHelper.WorkUnitsToExport();

        // A null result from WorkUnitsToExport ends the export before the progress dialog opens.
        if (workUnits == null)
        {
            return;
        }

        // Settings are saved before the export runs, because ExportHelper reads the column and
        // grouping choices from Settings.
        MyProgressDialog.Show(ChildFragmentManager, Localized.L(Resource.String.export));

        SaveExportSettings();

        // Format index 0 means .xlsx, any other index .csv; the user's file name is cleaned before
        // the extension is added.
        var fileName = Tools.CleanFileName(fileNameBox.Text!) + ((int)formatBox.Tag! == 0 ? ".xlsx" : ".csv");
        var bytes = await ExportHelper.ExportAsync(workUnits);

        // The temporary path is stored in the static exportPath, which both the save-file callback
        // and the share action read later.
        await File.WriteAllBytesAsync(exportPath = Tools.CreateTempFile(fileName), bytes);

        MyProgressDialog.DismissDialog();

        // Activity is checked again after the awaits, because the fragment may have been detached
        // while the export ran.
        var activity = Activity;
        if (activity == null)
        {
            return;
        }

        // The list entry with TagId -1 is the placeholder, so a tag is added to the exported work
        // units only when a real tag was picked.
        if (tags[(int)tagAfterExportBox.Tag!] is { TagId: not -1 } exportTag)
        {
            Helper.AddTag(workUnits, exportTag, ChildFragmentManager);
        }

        Tools.SetNegativeButton(new MaterialAlertDialogBuilder(activity).SetTitle(Resource.String.export)!, Resource.String.cancel)
            .SetItems([Localized.L(Resource.String.save_to_file), Localized.L(Resource.String.share)], (_, ev) =>
            {
                // Item 0 opens the save-file picker, whose result reaches createFileLauncher; item
                // 1 shares the temporary file with a message that names the exported date range.
                if (ev.Which == 0)
                {
                    Tools.SaveFile(createFileLauncher, fileName);
                    return;
                }
                var message = string.Format(Localized.L(Resource.String.calendar_work_time), Helper.FormatDate(Settings.CustomTimeSpanStart), Helper.FormatDate(Settings.CustomTimeSpanEnd));
                Tools.ShareFile(MyFileProvider.GetUriForPath(exportPath!), message);
            })
            .Show();
    }

    /// <summary>
    /// First checks whether the invoicing app is installed; if it is not, a dialog offers to open
    /// its store page and the method returns.
    /// </summary>
    private void InvoiceButton_Click(object? sender, EventArgs e)
    {
        try
        {
            // From API 33 on, GetPackageInfo takes PackageInfoFlags; older versions use the int
            // overload, whose warning is suppressed.
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                Activity!.PackageManager!.GetPackageInfo("zenvafen.grandtotal", PackageManager.PackageInfoFlags.Of(0));
            }
            else
            {
#pragma warning disable CA1422
                Activity!.PackageManager!.GetPackageInfo("zenvafen.grandtotal", 0);
#pragma warning restore CA1422
            }
        }
        catch (PackageManager.NameNotFoundException)
        {
            Tools.SetNegativeButton(new MaterialAlertDialogBuilder(Activity!).SetTitle(Resource.String.subtotal)!
                .SetMessage(Resource.String.missingApp_message)!
                .SetPositiveButton(Resource.String.to_app_store, (_, _) => Tools.LaunchUri("https://play.google.com/store/apps/details?id=zenvafen.grandtotal"))!, Resource.String.not_now)
                .Show();
            return;
        }

        // Settings are saved before the work units and invoice JSON are built, so those helpers
        // see the current choices.
        SaveExportSettings();

        var workUnits = ExportHelper.WorkUnitsToExport();

        if (workUnits == null)
        {
            return;
        }

        var invoiceJson = InvoiceHelper.GetInvoiceJson(workUnits);
        // A null invoice JSON ends the handler without starting any activity.
        if (invoiceJson == null)
        {
            return;
        }

        try
        {
            // The invoice data goes to the other app through an explicit action with extras for
            // protocol version, minimum app version and the JSON payload.
            StartActivity(new Intent("zenvafen.subtotal.invoice")
                .SetFlags(ActivityFlags.NewTask)
                .PutExtra("protocolVersion", 1)
                .PutExtra("minAppVersion", "2.6.8")
                .PutExtra("invoice", invoiceJson));

            // The tag is added only after StartActivity succeeds; if the activity is not found,
            // this line is skipped.
            if (tags[(int)tagAfterExportBox.Tag!] is { TagId: not -1 } exportTag)
            {
                Helper.AddTag(workUnits, exportTag, ChildFragmentManager);
            }
        }
        catch (ActivityNotFoundException)
        {
            // ignored
        }
    }

    /// <summary>
    /// Persists the current choices when the fragment is destroyed, so they are restored the next
    /// time the view is created.
    /// </summary>
    public override void OnDestroy()
    {
            base.OnDestroy();
            SaveExportSettings();
    }

    /// <summary>
    /// Reads every control into Settings, taking dropdown choices from their Tag indices; this must
    /// run only after OnCreateView has bound the fields.
    /// </summary>
    private void SaveExportSettings()
    {
        Settings.Grouping = (int)groupingBox1.Tag!;
        Settings.Grouping2 = (int)groupingBox2.Tag!;
        Settings.Format = (int)formatBox.Tag!;
        Settings.FileName = fileNameBox.Text!;
        Settings.TotalRow = totalRowToggle.Checked;
        Settings.SplitDuration = splitDurationToggle.Checked;
        Settings.ExportTimeSpanFormat = (int)timeSpanFormatBox.Tag!;
        Settings.ExportDescription = descriptionBox.Checked;
        Settings.ExportProject = projectBox.Checked;
        Settings.ExportStart = startBox.Checked;
        Settings.ExportEnd = endBox.Checked;
        Settings.ExportDuration = durationBox.Checked;
        Settings.ExportPause = pauseBox.Checked;
        Settings.ExportTags = tagsBox.Checked;
        Settings.ExportWage = wageBox.Checked;
        Settings.ExportDetailsWorkUnit = detailsWorkUnitBox.Checked;
        Settings.ExportDetailsProject = detailsProjectBox.Checked;
        Settings.ExportDetailsTag = detailsTagBox.Checked;
    }

    /// <summary>
    /// Static, so the path of the most recent export file is kept across fragment instances until
    /// the next export replaces it.
    /// </summary>
    private static string? exportPath;

    /// <summary>
    /// Replaced in OnCreateView by the placeholder entry plus the visible tags.
    /// </summary>
    private List<Tag> tags = ExportHelper.GetExportTags();
    private TextInputLayout timeSpanFormatBoxWrapper = null!;
    private TextInputLayout groupingBox2Wrapper = null!;
    private MaterialAutoCompleteTextView dateRangePicker = null!;
    private MaterialAutoCompleteTextView formatBox = null!;
    private MaterialAutoCompleteTextView timeSpanFormatBox = null!;
    private MaterialAutoCompleteTextView tagAfterExportBox = null!;
    private MaterialAutoCompleteTextView groupingBox1 = null!;
    private MaterialAutoCompleteTextView groupingBox2 = null!;
    private MaterialSwitch totalRowToggle = null!;
    private MaterialSwitch splitDurationToggle = null!;
    private CheckBox descriptionBox = null!;
    private CheckBox projectBox = null!;
    private CheckBox startBox = null!;
    private CheckBox endBox = null!;
    private CheckBox durationBox = null!;
    private CheckBox pauseBox = null!;
    private CheckBox tagsBox = null!;
    private CheckBox wageBox = null!;
    private CheckBox detailsWorkUnitBox = null!;
    private CheckBox detailsProjectBox = null!;
    private CheckBox detailsTagBox = null!;
    private Button nextBtn = null!;
    private Button previousBtn = null!;

    /// <summary>
    /// Index 0 is XLSX and index 1 is CSV; Settings.Format and formatBox.Tag store these indices.
    /// </summary>
    private static string[] formatOptions = [Localized.L(Resource.String.xlsx), Localized.L(Resource.String.csv)];

    /// <summary>
    /// The position of each entry is the ExportGrouping value it stands for, because
    /// GroupingBox_ItemSelected casts the index directly.
    /// </summary>
    private static string[] groupingOptions = [
        Localized.L(Resource.String.no_grouping),
        Localized.L(Resource.String.no_day_selection),
        Localized.L(Resource.String.work_days),
        Localized.L(Resource.String.tasks),
        Localized.L(Resource.String.projects),
        Localized.L(Resource.String.tags)
    ];

    /// <summary>
    /// The earliest and latest work-unit dates are read once when the fragment is constructed and
    /// are used by DateRangeChanged to limit navigation.
    /// </summary>
    private DateTime minDate = DatabaseHelper.GetMinWorkUnitDate();
    private DateTime maxDate = DatabaseHelper.GetMaxWorkUnitDate();
    private TextInputEditText fileNameBox = null!;
    /// <summary>
    /// Registered in OnCreateView and used by the save-file action to start the system picker.
    /// </summary>
    private ActivityResultLauncher createFileLauncher = null!;
}
