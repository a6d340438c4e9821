/*
 * Dialog for choosing the analytics time range from a preset list, from start and end fields
 * backed by Material date pickers, and from a switch that limits the range. Each change is written
 * to Settings right away, the dialog's own texts are refreshed, and the current fragment of
 * MainActivity is told through IDateRangeChanged so it can re-read Settings. Picking a date
 * switches the span to Custom and keeps start no later than end. No listener is passed for the
 * positive button, since every change has already been applied.
 */
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.DatePicker;
using Google.Android.Material.Dialog;
using Google.Android.Material.MaterialSwitch;
using Google.Android.Material.TextField;
using MeltaRo;
using System.Linq;

namespace WorkingHours;

internal sealed class TimeSpanDialog :
    DialogFragment
{
    public override Android.App.Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
    {
        var view = LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_timespan, null)!;
        startPicker = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.startPicker)!;
        endPicker = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.endPicker)!;
        var limitRangeToggle = view.FindViewById<MaterialSwitch>(Resource.Id.limitRangeToggle)!;
        limitRangeToggle.Checked = Settings.LimitDateRange;
        // Click is used, and by the time it fires Checked already holds the toggled state.
        limitRangeToggle.Click += (_, _) =>
        {
            Settings.LimitDateRange = limitRangeToggle.Checked;
            callback?.DateRangeChanged();
            SetPickerTexts();
        };
        durationPickerBtn = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.durationPicker)!;
        // Menu items follow the order of timespanOptions, so the clicked position indexes that
        // list directly.
        durationPickerBtn.SetSimpleItems([.. timespanOptions.Select(x => Localized.L(x.Item2))]);
        durationPickerBtn.ItemClick += DurationPickerBtn_ItemClick;

        startPicker.Click += (_, _) =>
        {
            var dialog = MaterialDatePicker.Builder.DatePicker()
                 .SetTitleText(Resource.String.startDate)!
                 .SetSelection(Settings.CustomTimeSpanStart.ToAndroidMillis())!
                 .SetCalendarConstraints(Helper.GetDatePickerConstraints(limitRangeToggle.Checked))!
                 .Build();
            dialog.AddOnPositiveButtonClickListener(new DatePickerResultListener((date, _) =>
            {
                Settings.AnalyticsTimespan = GraphTimeSpan.Custom;
                Settings.CustomTimeSpanStart = date;
                // Pulls the end forward: with a range of the 10th to the 12th, choosing the 15th
                // as start makes both the 15th.
                if (date > Settings.CustomTimeSpanEnd)
                {
                    Settings.CustomTimeSpanEnd = Settings.CustomTimeSpanStart;
                }
                SetPickerTexts();
                callback?.DateRangeChanged();
            }));
            dialog.Show(ChildFragmentManager, dialog.ToString());
        };
        endPicker.Click += (_, _) =>
        {
            var dialog = MaterialDatePicker.Builder.DatePicker()
                 .SetTitleText(Resource.String.endDate)!
                 .SetSelection(Settings.CustomTimeSpanEnd.ToAndroidMillis())!
                 .SetCalendarConstraints(Helper.GetDatePickerConstraints(limitRangeToggle.Checked))!
                 .Build();
            dialog.AddOnPositiveButtonClickListener(new DatePickerResultListener((date, _) =>
            {
                Settings.AnalyticsTimespan = GraphTimeSpan.Custom;
                Settings.CustomTimeSpanEnd = date;
                // Mirrors the start picker: an end before the start moves the start onto the end.
                if (Settings.CustomTimeSpanStart > date)
                {
                    Settings.CustomTimeSpanStart = Settings.CustomTimeSpanEnd;
                }
                SetPickerTexts();
                callback?.DateRangeChanged();
            }));
            // The child fragment manager of this dialog hosts the picker.
            dialog.Show(ChildFragmentManager, dialog.ToString());
        };
        SetPickerTexts();
        return new MaterialAlertDialogBuilder(Activity)
            .SetTitle(Resource.String.timespan)!
            .SetView(view)
            .SetPositiveButton(Resource.String.apply)
            .Create()!;
    }

    private void DurationPickerBtn_ItemClick(object? sender, AdapterView.ItemClickEventArgs e)
    {
        Settings.AnalyticsTimespan = timespanOptions[e.Position].Item1;
        // AdaptTimeSpan runs before the texts are set and the host is notified, so both see the
        // dates it leaves in Settings.
        AnalyticsHelper.AdaptTimeSpan();
        SetPickerTexts();
        callback?.DateRangeChanged();
    }

    private void SetPickerTexts()
    {
        startPicker.Text = Helper.FormatDate(Settings.CustomTimeSpanStart);
        endPicker.Text = Helper.FormatDate(Settings.CustomTimeSpanEnd);
        // The false argument keeps the field from filtering and opening its dropdown. For any span
        // other than Custom, Find must locate it in timespanOptions, or the null-forgiving access
        // throws.
        durationPickerBtn.SetText(Localized.L(Settings.AnalyticsTimespan == GraphTimeSpan.Custom ?
            Resource.String.customTimespan :
            timespanOptions.Find(x => x.Item1 == Settings.AnalyticsTimespan)!.Item2), false);
    }

    /// <summary>
    /// The callback is looked up again on each use and is null when the activity is not
    /// MainActivity or its current fragment does not implement IDateRangeChanged.
    /// </summary>
    private IDateRangeChanged? callback => (Activity as MainActivity)?.CurrentFragment as IDateRangeChanged;

    /// <summary>
    /// Item1 is the span and Item2 is its string resource; the list order sets the menu positions.
    /// </summary>
    private static readonly List<Tuple<GraphTimeSpan, int>> timespanOptions =
    [
        Tuple.Create(GraphTimeSpan.Today, Resource.String.today),
        Tuple.Create(GraphTimeSpan.Yesterday, Resource.String.yesterday),
        Tuple.Create(GraphTimeSpan.ThisWeek, Resource.String.thisWeek),
        Tuple.Create(GraphTimeSpan.LastWeek, Resource.String.lastWeek),
        Tuple.Create(GraphTimeSpan.ThisMonth, Resource.String.thisMonth),
        Tuple.Create(GraphTimeSpan.LastMonth, Resource.String.lastMonth),
        Tuple.Create(GraphTimeSpan.ThisQuarter, Resource.String.thisQuarter),
        Tuple.Create(GraphTimeSpan.LastQuarter, Resource.String.lastQuarter),
        Tuple.Create(GraphTimeSpan.ThisYear, Resource.String.thisYear),
        Tuple.Create(GraphTimeSpan.LastYear, Resource.String.lastYear),
        Tuple.Create(GraphTimeSpan._7Days, Resource.String._7Days),
        Tuple.Create(GraphTimeSpan._14Days, Resource.String._14Days),
        Tuple.Create(GraphTimeSpan._30Days, Resource.String._30Days),
        Tuple.Create(GraphTimeSpan._12Months, Resource.String._12Months),
        Tuple.Create(GraphTimeSpan.Total, Resource.String.totalTimespan)
    ];
    /// <summary>
    /// These fields are assigned only in OnCreateDialog, so SetPickerTexts must not run before it.
    /// </summary>
    private MaterialAutoCompleteTextView startPicker = default!,
        endPicker = default!,
        durationPickerBtn = default!;
}
