// Stands in for SkiaSharp.Views.Android: a view that is drawn with SkiaSharp. When the view is
// drawn it raises PaintSurface on a raster SKSurface of its size (real SkiaSharp), in dp units
// when IgnorePixelScaling is set; the pixels become the view's drawing.
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace SkiaSharp.Views.Android
{
    public class SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) : EventArgs
    {
        public SKSurface Surface { get; } = surface;
        public SKImageInfo Info { get; } = info;
    }

    public class SKCanvasView : global::Android.Views.View
    {
        public SKCanvasView(Context context) : base(context)
        {
        }

        public SKCanvasView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool IgnorePixelScaling { get; set; }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (Width <= 0 || Height <= 0)
                return;
            var info = new SKImageInfo(Width, Height, SKColorType.Rgba8888, SKAlphaType.Premul);
            using var surface = SKSurface.Create(info);
            float density = Resources.DisplayMetrics.Density;
            if (IgnorePixelScaling)
            {
                surface.Canvas.Scale(density);
                info = info.WithSize((int)(Width / density), (int)(Height / density));
            }
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            surface.Canvas.Flush();
            using var image = surface.Snapshot();
            using var pixels = SKBitmap.FromImage(image);
            var colors = pixels.Pixels;
            for (int i = 0; i < colors.Length && i < canvas.Bitmap.pixels.Length; i++)
                canvas.Bitmap.pixels[i] = (int)(uint)colors[i];
        }
    }
}
