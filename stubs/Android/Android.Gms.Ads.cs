// Stands in for Google Mobile Ads (Android.Gms.Ads): banner views that load nothing, since the
// device has no ad network; they keep their unit id and size and hold no content.
using Android.Content;
using Android.Views;

namespace Android.Gms.Ads
{
    public sealed class AdSize : Java.Lang.Object
    {
        public const int FullWidth = -1;

        public AdSize(int width, int height) => (Width, Height) = (width, height);

        /// <summary>Width and height in dp.</summary>
        public int Width { get; }
        public int Height { get; }

        /// <summary>An anchored banner of the width (FullWidth: the screen's): a standard banner's aspect,
        /// at least 50 dp and at most 90 dp or 15% of the screen's height.</summary>
        public static AdSize GetCurrentOrientationAnchoredAdaptiveBannerAdSize(Context context, int width)
        {
            var metrics = context.Resources.DisplayMetrics;
            if (width == FullWidth)
                width = (int)(metrics.WidthPixels / metrics.Density);
            float max = Math.Min(90, metrics.HeightPixels / metrics.Density * 0.15f);
            return new(width, (int)Math.Clamp(width * 50 / 320f, 50, Math.Max(50, max)));
        }
    }

    public sealed class AdRequest : Java.Lang.Object
    {
        AdRequest()
        {
        }

        public sealed class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new();
        }
    }

    public class AdView : ViewGroup
    {
        public AdView(Context context) : base(context)
        {
        }

        public string AdUnitId { get; set; }
        public AdSize AdSize { get; set; }

        /// <summary>Asks the ad network for an ad; the device has none, so the banner stays empty.</summary>
        public void LoadAd(AdRequest request)
        {
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public void Destroy() => RemoveAllViews();
    }
}
