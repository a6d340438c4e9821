// Stands in for Material's progress indicators (Google.Android.Material.ProgressIndicator): progress
// bars with a track of a thickness, a gap between indicator and track and a stop indicator.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Google.Android.Material.ProgressIndicator
{
    public abstract class BaseProgressIndicator : ProgressBar
    {
        protected BaseProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>In pixels.</summary>
        public int TrackThickness { get; set; }

        /// <summary>An indeterminate indicator shows that work goes on, not how much of it is done.</summary>
        public bool Indeterminate { get; set; }
    }

    public class LinearProgressIndicator : BaseProgressIndicator
    {
        public LinearProgressIndicator(Context context) : this(context, null)
        {
        }

        public LinearProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int IndicatorTrackGapSize { get; set; }
        public int TrackStopIndicatorSize { get; set; }
    }

    public class CircularProgressIndicator : BaseProgressIndicator
    {
        public CircularProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
