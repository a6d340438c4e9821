/*
 * Adapter that lists strings as radio buttons with the item at selectedPosition checked. Every
 * item id is -1.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace WorkingHours
{
    public class TimeSpanAdapter : ArrayAdapter<string>
    {
        readonly string[] objects;
        readonly Context context;
        readonly int layout_id;
        readonly int selectedPosition;

        public TimeSpanAdapter(Context context, int layout_id, int selectedPosition, string[] objects)
            : base(context, layout_id, objects)
        {
            this.objects = objects;
            this.context = context;
            this.layout_id = layout_id;
            this.selectedPosition = selectedPosition;
        }

        public override long GetItemId(int position)
        {
            return -1;
        }

        public override View GetView(int position, View view, ViewGroup parent)
        {
            return GetView(position, view, parent, layout_id);
        }

        public View GetView(int position, View view, ViewGroup parent, int resId)
        {
            // A layout is inflated only when no view is recycled, and its root must be a
            // RadioButton. Checked is set on every call, so with selectedPosition 2 only the third
            // row is checked, even in a reused view. resId affects only newly inflated views.
            view = view ?? LayoutInflater.FromContext(context).Inflate(resId, parent, false);
            ((view as RadioButton)).Text = objects[position];
            ((view as RadioButton)).Checked = position == selectedPosition;
            return view;
        }
    }
}
