/*
 * Shows an analytics screen: a chart, a checkable legend, three toggle groups for data source,
 * value type and chart style, and a date-range field with previous and next buttons. Every change
 * ends in RedrawChart, whose two flags decide whether the source list is reloaded from
 * AnalyticsHelper and whether the sums and legend are rebuilt before the chart is drawn. Toggle
 * choices are written to Settings, so a recreated view starts from them. The time-span dialog and
 * the legend adapter call back into this fragment through DateRangeChanged and OnItemClick.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Button;
using Google.Android.Material.TextField;
using MeltaRo;

namespace WorkingHours;

internal sealed class AnalyticsFragment :
    AndroidX.Fragment.App.Fragment,
    IDateRangeChanged,
    RecyclerViewClickListener
{
    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Android.OS.Bundle? savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.fragment_analytics, container, false);
        // Side and bottom insets become padding, while the top padding is forced to zero.
        view!.SetWindowInsetsListener((v, insets) =>
        {
            v.SetPadding(insets.Left, 0, insets.Right, insets.Bottom);
        });
        chart = view.FindViewById<ChartView>(Resource.Id.chart)!;
        legend = view.FindViewById<RecyclerView>(Resource.Id.legend)!;
        legend.SetAdapter(new CheckableTaskAdapter(this));

        // Each group's initial selection is set before its CheckedChange handler is attached, so
        // restoring it from Settings does not trigger a redraw.
        view.FindViewById<MaterialButtonToggleGroup>(Resource.Id.dataSourceCaption)!.Check(
            Settings.AnalyticsDataSource == DataSource.Tasks ? Resource.Id.projectsBtn : Resource.Id.customersBtn);
        // Only one button per group is subscribed, and e.P1 is its new checked state, so false
        // maps to the other option.
        view.FindViewById<MaterialButton>(Resource.Id.projectsBtn)!.CheckedChange += (_, e) =>
        {
            Settings.AnalyticsDataSource = e.P1 ? DataSource.Tasks : DataSource.Tags;
            // A new source needs a reload and new sums.
            RedrawChart(true, true);
        };
        view.FindViewById<MaterialButtonToggleGroup>(Resource.Id.dataTypeCaption)!.Check(
            Settings.AnalyticsDataType == DataType.Duration ? Resource.Id.hoursBtn : Resource.Id.moneyBtn);
        view.FindViewById<MaterialButton>(Resource.Id.hoursBtn)!.CheckedChange += (_, e) =>
        {
            Settings.AnalyticsDataType = e.P1 ? DataType.Duration : DataType.Revenue;
            // Duration and revenue come from the cached dataSource, so only the sums are
            // recomputed.
            RedrawChart(false, true);
        };
        view.FindViewById<MaterialButtonToggleGroup>(Resource.Id.chartTypeCaption)!.Check(
            Settings.AnalyticsChartType == ChartType.Bars ? Resource.Id.barBtn : Resource.Id.cakeBtn);
        view.FindViewById<MaterialButton>(Resource.Id.barBtn)!.CheckedChange += (_, e) =>
        {
            Settings.AnalyticsChartType = e.P1 ? ChartType.Bars : ChartType.Lines;
            // A style change reuses activeData as it is.
            RedrawChart(false, false);
        };
        dateRangePicker = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.dateRangePicker)!;
        dateRangePicker.Click += (_, _) =>
        {
            new TimeSpanDialog().ShowAllowStateLoss(ChildFragmentManager, "timespan");
        };
        previousBtn = view.FindViewById<Android.Widget.Button>(Resource.Id.previousBtn)!;
        previousBtn.Click += (_, _) =>
        {
            // The interval is shifted in Settings first, and DateRangeChanged then reloads
            // everything for it.
            AnalyticsHelper.JumpToNextPreviousInterval(-1);
            DateRangeChanged();
        };
        nextBtn = view.FindViewById<Android.Widget.Button>(Resource.Id.nextBtn)!;
        nextBtn.Click += (_, _) =>
        {
            AnalyticsHelper.JumpToNextPreviousInterval(1);
            DateRangeChanged();
        };

        // Runs before the first DateRangeChanged, so the first redraw reads the interval in the
        // state AdaptTimeSpan leaves in Settings.
        AnalyticsHelper.AdaptTimeSpan();
        DateRangeChanged();
        return view;
    }

    public override void OnDestroy()
    {
        legend.SetAdapter(null);
        base.OnDestroy();
    }

    public void OnItemClick(RecyclerView.ViewHolder viewHolder, int position)
    {
        var checkBox = viewHolder.ItemView!.FindViewById<Android.Widget.CheckBox>(Resource.Id.checkBox)!;
        // The selection flag is flipped on the data item and the checkbox is set directly, so the
        // clicked row is not rebound.
        var item = activeData![position];
        checkBox.Checked = item.IsSelected = !item.IsSelected;

        AnalyticsHelper.UpdateTotalProjectSum(activeData!);
        (legend.GetAdapter() as CheckableTaskAdapter)!.NotifyItemChanged(activeData!.Count - 1);
        RedrawChart(false, false);
    }

    public void DateRangeChanged()
    {
        RedrawChart(true, true);
    }

    /// <summary>
    /// A call with refreshDataSource false needs dataSource loaded by an earlier call, which the
    /// first DateRangeChanged in OnCreateView provides.
    /// </summary>
    private void RedrawChart(bool refreshDataSource, bool updateProjectSums)
    {
        if (refreshDataSource)
        {
            dataSource = AnalyticsHelper.GetDataSourceForAnalytics();
        }
        if (updateProjectSums)
        {
            activeData = AnalyticsHelper.UpdateProjectsSum(dataSource!);
            (legend.GetAdapter() as CheckableTaskAdapter)!.UpdateData(activeData);
        }
        dateRangePicker.Text = AnalyticsHelper.GetCurrentIntervalText();
        // With the limit on, previous is enabled only while the earliest work-unit date lies
        // before the range start; if both fall on the same day, it is disabled.
        previousBtn.Enabled = !Settings.LimitDateRange || minDate < Settings.CustomTimeSpanStart;
        nextBtn.Enabled = !Settings.LimitDateRange || maxDate > Settings.CustomTimeSpanEnd;
        chart.SetChart(activeData!);
    }

    /// <summary>
    /// Both bounds are read once, when the fragment is constructed, and are not refreshed later.
    /// </summary>
    private readonly DateTime minDate = DatabaseHelper.GetMinWorkUnitDate();
    private readonly DateTime maxDate = DatabaseHelper.GetMaxWorkUnitDate();
    private List<AnalyticsInfo>? dataSource = default!;
    private List<AnalyticsInfo>? activeData = default!;
    private RecyclerView legend = default!;
    private ChartView chart = default!;
    private Google.Android.Material.TextField.MaterialAutoCompleteTextView dateRangePicker = default!;
    private Android.Widget.Button nextBtn = default!, previousBtn = default!;
}
