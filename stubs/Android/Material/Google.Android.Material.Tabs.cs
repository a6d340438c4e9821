// Stands in for Material's tabs (Google.Android.Material.Tabs): a row of tabs (text and icon, each
// a view the device's user can tap) of which one is selected, raising TabSelected; set up from a
// ViewPager's pages or, by TabLayoutMediator, from a ViewPager2's, kept in step with the pager.
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using AndroidX.ViewPager2.Widget;

namespace Google.Android.Material.Tabs
{
    public class TabLayout : FrameLayout
    {
        readonly List<Tab> tabs = new();
        readonly LinearLayout strip;
        Tab selected;

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) => AddView(strip = new LinearLayout(context));

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        /// <summary>Raised with the tab selected, for the pager the tabs follow.</summary>
        internal event Action<Tab> Selected;

        public int TabCount => tabs.Count;
        public int SelectedTabPosition => selected?.Position ?? -1;

        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        public Tab NewTab() => new(this);

        public void AddTab(Tab tab) => AddTab(tab, tabs.Count == 0);

        public void AddTab(Tab tab, bool setSelected)
        {
            tabs.Add(tab);
            strip.AddView(tab.view);
            if (setSelected)
                SelectTab(tab);
        }

        public void RemoveAllTabs()
        {
            tabs.Clear();
            strip.RemoveAllViews();
            selected = null;
        }

        public void SelectTab(Tab tab)
        {
            if (tab == null || tab == selected)
                return;
            selected = tab;
            Selected?.Invoke(tab);
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        /// <summary>A tab for each of the pager's pages, titled by its adapter; the selected tab and the current page follow each other.</summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            RemoveAllTabs();
            for (int i = 0; i < (viewPager.Adapter?.Count ?? 0); i++)
                AddTab(NewTab().SetText(viewPager.Adapter.GetPageTitleFormatted(i)?.ToString()), false);
            SelectTab(GetTabAt(viewPager.CurrentItem));
            Selected += tab => viewPager.CurrentItem = tab.Position;
            viewPager.PageSelected += (_, e) => SelectTab(GetTabAt(e.Position));
        }

        public sealed class Tab : Java.Lang.Object
        {
            readonly TabLayout parent;
            internal readonly global::Android.Widget.TextView view;

            internal Tab(TabLayout parent)
            {
                this.parent = parent;
                view = new global::Android.Widget.TextView(parent.Context) { Clickable = true };
                view.Click += (_, _) => Select();
            }

            public string Text => view.Text;
            public Drawable Icon { get; private set; }
            public int Position => parent.tabs.IndexOf(this);

            public Tab SetText(string text)
            {
                view.Text = text;
                return this;
            }

            public Tab SetIcon(int resId)
            {
                Icon = resId == 0 ? null : parent.Resources.GetDrawable(resId, null);
                return this;
            }

            public void Select() => parent.SelectTab(this);
        }

        public class TabSelectedEventArgs(Tab tab) : EventArgs
        {
            public Tab Tab { get; } = tab;
        }
    }

    /// <summary>Keeps a TabLayout in step with a ViewPager2: a tab per page, configured by the strategy.</summary>
    public sealed class TabLayoutMediator(TabLayout tabLayout, ViewPager2 viewPager, TabLayoutMediator.ITabConfigurationStrategy tabConfigurationStrategy) : Java.Lang.Object
    {
        public void Attach()
        {
            tabLayout.RemoveAllTabs();
            for (int i = 0; i < (viewPager.Adapter?.ItemCount ?? 0); i++)
            {
                var tab = tabLayout.NewTab();
                tabConfigurationStrategy.OnConfigureTab(tab, i);
                tabLayout.AddTab(tab, false);
            }
            tabLayout.SelectTab(tabLayout.GetTabAt(Math.Min(viewPager.CurrentItem, tabLayout.TabCount - 1)));
            tabLayout.Selected += tab => viewPager.CurrentItem = tab.Position;
            viewPager.RegisterOnPageChangeCallback(new PageChanged(tabLayout));
        }

        sealed class PageChanged(TabLayout tabLayout) : ViewPager2.OnPageChangeCallback
        {
            public override void OnPageSelected(int position) => tabLayout.SelectTab(tabLayout.GetTabAt(position));
        }

        public interface ITabConfigurationStrategy
        {
            void OnConfigureTab(TabLayout.Tab tab, int position);
        }
    }
}
