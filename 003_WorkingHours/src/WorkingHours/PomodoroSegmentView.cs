/*
 * Draws one Pomodoro segment as a card sized from Item and filled with the accent colour up to the
 * current progress. Item must be set before the view is measured or drawn.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.CardView.Widget;
using Xamarin.Essentials;

namespace WorkingHours
{
    [Register("zenvafen.workinghours.PomodoroSegmentView")]
    public class PomodoroSegmentView : CardView
    {
        public PomodoroSegmentView(Context context) : base(context)
        {
        }

        public PomodoroSegmentView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PomodoroSegmentView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public PomodoroItem Item { get; set; }
        Paint foregroundPaint = new Paint() { Color = Helper.AccentColor.ToPlatformColor() };

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Item sizes are in dp. A width of 100 at density 2 gives exactly 200 px, whatever the
            // parent asks for.
            int newWidthMeasureSpec = MeasureSpec.MakeMeasureSpec((int)(Item.Width * this.Resources.DisplayMetrics.Density), MeasureSpecMode.Exactly);
            int newHeightMeasureSpec = MeasureSpec.MakeMeasureSpec((int)(Item.Height * this.Resources.DisplayMetrics.Density), MeasureSpecMode.Exactly);

            base.OnMeasure(newWidthMeasureSpec, newHeightMeasureSpec);
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (Item.ProgressSeconds <= Item.MinimumSeconds)
                return;

            if (Item.ProgressSeconds >= Item.MaximumSeconds)
            {
                canvas.DrawRect(new RectF(0, 0, canvas.Width, canvas.Height), foregroundPaint);
            }
            else
            {
                // For example, take a width of 200 px, a height of 16, Minimum 0, and 150 s of
                // progress in a 5-minute segment. Then lineX = 200 × 150 / 300 = 100, the
                // rectangle ends at 92, and the circle of radius 8 rounds it back out to 100.
                float lineX = (float)(canvas.Width * (Item.ProgressSeconds - Item.MinimumSeconds) / (Item.DurationMinutes * 60d));
                float radius = canvas.Height / 2f;
                canvas.DrawRect(new RectF(0, 0, lineX - radius, canvas.Height), foregroundPaint);
                canvas.DrawCircle(lineX - radius, canvas.Height / 2, radius, foregroundPaint);
            }
        }
    }
}
