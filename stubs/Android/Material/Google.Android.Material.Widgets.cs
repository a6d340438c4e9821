// Stands in for Material's top app bar (Google.Android.Material.AppBar) and switch
// (Google.Android.Material.MaterialSwitch): AppCompat's toolbar and switch in Material's style.
using Android.Content;
using Android.Util;

namespace Google.Android.Material.AppBar
{
    public class MaterialToolbar : AndroidX.AppCompat.Widget.Toolbar
    {
        public MaterialToolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.MaterialSwitch
{
    public class MaterialSwitch : AndroidX.AppCompat.Widget.SwitchCompat
    {
        public MaterialSwitch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
