// Stands in for Material's navigation drawer content (Google.Android.Material.Navigation): a menu
// (app:menu or InflateMenu) under header views (app:headerLayout or InflateHeaderView); picking an
// item raises NavigationItemSelected, and one item at a time shows as checked.
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Views.LayoutInflater;

namespace Google.Android.Material.Navigation
{
    public class NavigationView : FrameLayout
    {
        readonly LinearLayout headers;
        readonly MenuBuilder menu;

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            AddView(headers = new LinearLayout(context) { Orientation = Orientation.Vertical });
            menu = new MenuBuilder(context) { Callback = Select };
            if (attrs?.GetAttributeResourceValue(AppNs, "headerLayout", 0) is int header and not 0)
                InflateHeaderView(header);
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public IMenu Menu => menu;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, menu);

        public View InflateHeaderView(int res)
        {
            var view = From(Context).Inflate(res, headers, false);
            headers.AddView(view);
            return view;
        }

        public View GetHeaderView(int index) => headers.GetChildAt(index);

        /// <summary>Shows the item as the checked one (the others unchecked).</summary>
        public void SetCheckedItem(int id)
        {
            if (menu.FindItem(id) is not { } item)
                return;
            foreach (var other in Items(menu))
                other.SetChecked(false);
            item.SetCheckable(true).SetChecked(true);
        }

        /// <summary>An item picked (the device picks one with Menu.PerformIdentifierAction): the listener decides whether it shows as checked.</summary>
        bool Select(IMenuItem item)
        {
            var e = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, e);
            if (e.Handled && !item.HasSubMenu)
                SetCheckedItem(item.ItemId);
            return e.Handled;
        }

        static IEnumerable<IMenuItem> Items(IMenu menu) => Enumerable.Range(0, menu.Size()).Select(menu.GetItem)
            .SelectMany(i => i.HasSubMenu ? Items(i.SubMenu).Prepend(i) : [i]);

        public class NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) : EventArgs
        {
            public bool Handled { get; set; } = handled;
            public IMenuItem MenuItem { get; } = menuItem;
        }
    }
}
