// Stands in for Material's text view (Google.Android.Material.TextView).
using Android.Content;
using Android.Util;

namespace Google.Android.Material.TextView
{
    public class MaterialTextView : global::Android.Widget.TextView
    {
        public MaterialTextView(Context context) : base(context)
        {
        }

        public MaterialTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
