/*
 * Switch preference whose title may wrap onto several lines. After the base class binds the row,
 * it finds the standard title view and turns off single-line mode. If no TextView has that id, the
 * null-conditional call skips the change.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Support.V7.Preferences;

namespace MeltaRo
{
    [Register("meltaro.TwoLineSwitchPreference")]
    public class TwoLineSwitchPreference : SwitchPreferenceCompat
    {
        public TwoLineSwitchPreference(Context context) : base(context)
        {
        }

        public TwoLineSwitchPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TwoLineSwitchPreference(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            base.OnBindViewHolder(holder);
            (holder.FindViewById(Android.Resource.Id.Title) as TextView)?.SetSingleLine(false);
        }
    }
}
