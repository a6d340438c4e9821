// The device's frames: a traversal lays out the windows of the task (activities and their dialogs) at
// the screen's size, as Android's view root does after a layout request. A view's size is its layout
// params' size, else (match_parent, wrap_content, a weighted 0dp) its parent's inside less margins; a
// LinearLayout stacks its children along its orientation; a RecyclerView lays out its items itself,
// also while its layout is suppressed, when its parent lays it out. A view that asked to be drawn
// (Invalidate), or whose drawing no longer fits, is drawn once it has a size; its drawing is kept.
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Device
{
    public static partial class Device
    {
        static bool traversalPosted;

        /// <summary>Asks for a traversal on the next pass of the main loop.</summary>
        internal static void RequestTraversal()
        {
            lock (stack)
            {
                if (traversalPosted)
                    return;
                traversalPosted = true;
            }
            Main.Post(Traverse);
        }

        /// <summary>Lays out the task's windows now (on the main thread).</summary>
        internal static void Traverse()
        {
            lock (stack)
                traversalPosted = false;
            var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
            foreach (var root in Snapshot().Select(r => r.Instance?.Window.DecorView).Concat(Dialogs.Select(d => d.Window.DecorView)).Where(v => v != null))
                LayOut(root, 0, 0, metrics.WidthPixels, metrics.HeightPixels);
        }

        static void LayOut(View view, int left, int top, int width, int height)
        {
            bool changed = view.Width != width || view.Height != height;
            view.Layout(left, top, left + width, top + height);
            if ((view.dirty || changed && view.drawing != null) && view.Visibility == ViewStates.Visible && width > 0 && height > 0)
                view.Draw();
            if (view is RecyclerView recycler)
            {
                recycler.OnParentLayout(changed);
                for (int i = 0; i < recycler.ChildCount; i++)
                {
                    var item = recycler.GetChildAt(i);
                    LayOut(item, item.Left, item.Top, item.Width, item.Height);
                }
                return;
            }
            if (view is not ViewGroup group)
                return;
            var linear = view as LinearLayout;
            int x = view.PaddingLeft, y = view.PaddingTop;
            int innerWidth = Math.Max(0, width - view.PaddingLeft - view.PaddingRight), innerHeight = Math.Max(0, height - view.PaddingTop - view.PaddingBottom);
            for (int i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                    continue;
                var lp = child.LayoutParameters;
                var m = lp as ViewGroup.MarginLayoutParams;
                bool weighted = lp is LinearLayout.LayoutParams { Weight: > 0 };
                int Size(int? size, int inside) => size is > 0 || size == 0 && !weighted ? size.Value : Math.Max(0, inside);
                int w = Size(lp?.Width, innerWidth - (m?.LeftMargin ?? 0) - (m?.RightMargin ?? 0));
                int h = Size(lp?.Height, innerHeight - (m?.TopMargin ?? 0) - (m?.BottomMargin ?? 0));
                LayOut(child, x + (m?.LeftMargin ?? 0), y + (m?.TopMargin ?? 0), w, h);
                if (linear?.Orientation == Orientation.Vertical)
                    y += h + (m?.TopMargin ?? 0) + (m?.BottomMargin ?? 0);
                else if (linear != null)
                    x += w + (m?.LeftMargin ?? 0) + (m?.RightMargin ?? 0);
            }
        }

        /// <summary>Writes the view's last drawing as a PNG file.</summary>
        static void WritePng(View view, string path)
        {
            var drawing = view.drawing ?? throw new CommandException(IdName(view.Id) + " has not been drawn");
            using var bitmap = new SkiaSharp.SKBitmap(drawing.Width, drawing.Height);
            bitmap.Pixels = drawing.pixels.Select(p => new SkiaSharp.SKColor((uint)p)).ToArray();
            using var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(path, data.ToArray());
            Print($"png: {path} ({drawing.Width}x{drawing.Height})");
        }
    }
}
