/*
 * Custom view that draws a work day as a strip of rounded bars, one per timeline item, scaled to
 * the canvas width. SetWorkDay replaces the items and requests a redraw.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using MeltaRo;

namespace WorkingHours;

[Register("workinghours.TimelineView")]
internal sealed class TimelineView : View
{
    private List<WorkDayTimelineItem> data = new();

    public TimelineView(Context context, IAttributeSet attrs) : base(context, attrs) { }

    protected override void OnDraw(Canvas canvas)
    {
        var w = (float)canvas.Width;
        foreach (var item in data)
        {
            // On a 1000 px canvas, Start 0.25 and Width 0.1 give a bar from 250 to 350 px, twice
            // the corner radius tall.
            var x = w * item.Start;
            var paint = new Paint
            {
                Color = item.Color.ToPlatformColor()
            };
            canvas.DrawRoundRect(x, 0, x + w * item.Width, cornerRadius * 2, cornerRadius, cornerRadius, paint);
        }
    }

    public void SetWorkDay(WorkDay workDay)
    {
        data = workDay.GetTimeline();
        Invalidate();
    }

    private static float cornerRadius = Tools.DpToPx(4);
}
