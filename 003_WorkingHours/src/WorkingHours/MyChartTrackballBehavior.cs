/*
 * Trackball for the analytics chart that groups all points into one label box, with a background
 * matching the theme. Before the labels show, each point's text is replaced by its series name and
 * value, drawn in that series' colour.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Runtime;
using Com.Syncfusion.Charts;
using Xamarin.Essentials;

namespace WorkingHours
{
    public class MyChartTrackballBehavior : ChartTrackballBehavior
    {
        public MyChartTrackballBehavior()
        {
            this.LabelDisplayMode = TrackballLabelDisplayMode.GroupAllPoints;
            this.LabelStyle.BackgroundColor = Helper.IsDarkTheme ? Color.Black : Color.White;
            this.LineStyle.StrokeColor = Helper.ForegroundColor;
        }

        protected override void OnLabelsGenerated(List<ChartPointInfo> chartPointsInfo)
        {
            chartPointsInfo.ForEach(x =>
            {
                // Every point is taken as DayData with its AnalyticsInfo. For example, 1.5 hours
                // becomes a span of 1 hour 30 minutes before formatting.
                var data = x.ChartDataPoint as DayData;
                // Duration shows hours as a time span, and Revenue shows earnings. A missing
                // currency falls back to the trackball currency.
                x.Label = data.AnalyticsInfo.Name + ": " + (Settings.AnalyticsDataType == DataType.Duration ?
                    Helper.FormatTimeSpan(TimeSpan.FromHours(data.Hours)) :
                    Helper.FormatWage(data.Earnings, data.AnalyticsInfo.Currency ?? AnalyticsHelper.TrackballCurrency));
                x.LabelStyle.TextColor = data.AnalyticsInfo.Color.ToPlatformColor();
            });
            base.OnLabelsGenerated(chartPointsInfo);
        }

    }
}
