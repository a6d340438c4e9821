// Stands in for AndroidX.DrawerLayout.Widget: DrawerLayout, content with a drawer (the child with
// android:layout_gravity start or end) that is shown only while open.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
    [Register("androidx/drawerlayout/widget/DrawerLayout")]
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal bool IsOpen { get; private set; }

        IEnumerable<View> Drawers => Enumerable.Range(0, ChildCount).Select(GetChildAt).Where(c => c.LayoutParameters is LayoutParams { Gravity: not 0 });

        /// <summary>
        /// Shows every drawer, start and end; AndroidX opens only the one at the start.
        /// </summary>
        public void Open() => SetOpen(true);

        public void Close() => SetOpen(false);

        void SetOpen(bool open)
        {
            IsOpen = open;
            foreach (var drawer in Drawers)
                drawer.Visibility = open ? ViewStates.Visible : ViewStates.Invisible;
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (@params is LayoutParams { Gravity: not 0 } && !IsOpen)
                child.Visibility = ViewStates.Invisible;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
                => Gravity = attrs.GetAttributeValue(LayoutInflater.AndroidNs, "layout_gravity") switch
                {
                    "start" => 0x800003,
                    "end" => 0x800005,
                    "left" => 3,
                    "right" => 5,
                    _ => 0,
                };

            internal int Gravity { get; }
        }
    }
}
