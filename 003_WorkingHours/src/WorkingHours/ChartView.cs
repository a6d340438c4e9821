using Android.Content;
using Android.Runtime;
using SkiaSharp.Views.Android;
using Android.Views;
using MeltaRo;
using Android.Util;

namespace WorkingHours;

/// <summary>
/// <see cref="SKCanvasView"/> to draw an analytics <see cref="Chart"/> on.
/// </summary>
[Register("workinghours.ChartView")]
sealed class ChartView : SKCanvasView, View.IOnLongClickListener
{
   /// <summary>
   /// Creates a new instance of <see cref="ChartView"/>.
   /// </summary>
   public ChartView(Context? context, IAttributeSet? attributes) : base(context, attributes)
   {
      // Pointer X is divided by display density in OnTouchEvent, so it uses the same units as this
      // unscaled canvas.
      this.IgnorePixelScaling = true;
      this.PaintSurface += this.OnPaintCanvas;
      this.HapticFeedbackEnabled = false;
      this.SetOnLongClickListener(this);
   }

   /// <inheritdoc />
   public override bool OnTouchEvent(MotionEvent? e)
   {
      // Up or Cancel sets -1, the same as the initial pointerX, meaning no finger is down.
      bool stop = e?.ActionMasked == MotionEventActions.Up || e?.ActionMasked == MotionEventActions.Cancel;
      if (stop)
         this.UpdateMouseLocation(-1);
      else
         this.UpdateMouseLocation((e?.GetX() ?? -1f) / Tools.DisplayDensity);

      return base.OnTouchEvent(e);
   }

   /// <inheritdoc />
   public bool OnLongClick(View? v)
   {
      // After a long press the parent may no longer intercept, so later moves keep reaching this
      // view.
      this.Parent?.RequestDisallowInterceptTouchEvent(true);
      return true;
   }

   /// <summary>
   /// Sets the data for the chart.
   /// </summary>
   /// <param name="data"><see cref="AnalyticsInfo"/>s used to set up the chart.</param>
   public void SetChart(List<AnalyticsInfo> data)
   {
      this.chart = new Chart(AnalyticsHelper.GetData(data));
      this.Invalidate();
   }

   /// <summary>
   /// Updates theme colors of the chart.
   /// </summary>
   public void UpdateTheme()
   {
      this.chart?.UpdateTheme();
      this.Invalidate();
   }

   /// <summary>
   /// The <see cref="Chart"/> to draw.
   /// </summary>
   private Chart? chart;
   private float pointerX = -1f;

   private void OnPaintCanvas(object? sender, SKPaintSurfaceEventArgs e)
   {
      e.Surface.Canvas.Clear();
      this.chart?.Draw(e.Surface.Canvas, e.Info.Width, e.Info.Height, this.pointerX);
   }

   private void UpdateMouseLocation(float x)
   {
      // Moves under one unit are ignored, so tiny jitters do not trigger a redraw.
      if (Math.Abs(this.pointerX - x) < 1)
         return;

      this.pointerX = x;
      this.Invalidate();
   }
}
