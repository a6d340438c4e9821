// Stands in for AndroidX.ViewPager2: ViewPager2 shows its adapter's pages in a horizontal
// RecyclerView (so it asks the adapter for every page) and keeps the current one; a
// FragmentStateAdapter's pages are fragments, added to the activity's fragment manager with the
// tag "f" + item id, their views put into the pages; the current page's fragment is resumed, the
// others started.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using RV = AndroidX.RecyclerView.Widget;

namespace AndroidX.ViewPager2.Widget
{
    [Register("androidx/viewpager2/widget/ViewPager2")]
    public sealed class ViewPager2 : ViewGroup
    {
        readonly RV.RecyclerView recyclerView;
        readonly List<OnPageChangeCallback> callbacks = new();
        int current;

        public ViewPager2(Context context) : this(context, null) { }

        public ViewPager2(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            recyclerView = new RV.RecyclerView(context);
            recyclerView.SetLayoutManager(new RV.LinearLayoutManager(context, RV.LinearLayoutManager.Horizontal, false));
            AddView(recyclerView);
        }

        public RV.RecyclerView.Adapter Adapter
        {
            get => recyclerView.GetAdapter();
            set
            {
                current = 0;
                if (value is AndroidX.ViewPager2.Adapter.FragmentStateAdapter pages)
                    pages.pager = this;
                recyclerView.SetAdapter(value);
            }
        }

        public int CurrentItem
        {
            get => current;
            set => SetCurrentItem(value, true);
        }

        void SetCurrentItem(int item, bool smoothScroll)
        {
            int count = Adapter?.ItemCount ?? 0;
            if (count <= 0)
                return;
            item = Math.Max(0, Math.Min(item, count - 1));
            if (item == current)
                return;
            current = item;
            (Adapter as AndroidX.ViewPager2.Adapter.FragmentStateAdapter)?.UpdateMaxLifecycle();
            foreach (var c in callbacks.ToList())
                c.OnPageSelected(item);
        }

        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => callbacks.Add(callback);

        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageSelected(int position) { }
        }
    }
}

namespace AndroidX.ViewPager2.Adapter
{
    /// <summary>Pages that are fragments: each page is a frame that holds the fragment's view.</summary>
    [Register("androidx/viewpager2/adapter/FragmentStateAdapter")]
    public abstract class FragmentStateAdapter : RV.RecyclerView.Adapter
    {
        readonly FragmentManager manager;
        readonly Dictionary<long, Fragment.App.Fragment> fragments = new();
        internal Widget.ViewPager2 pager;

        protected FragmentStateAdapter(FragmentActivity fragmentActivity) => manager = fragmentActivity.SupportFragmentManager;

        public abstract Fragment.App.Fragment CreateFragment(int position);

        public override RV.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            => new PageHolder(new FrameLayout(parent.Context) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) });

        /// <summary>The page's fragment (made once per position) is added, and its view put into the page.</summary>
        public override void OnBindViewHolder(RV.RecyclerView.ViewHolder holder, int position)
        {
            var frame = (FrameLayout)holder.ItemView;
            frame.RemoveAllViews();
            if (fragments.TryGetValue(position, out var fragment))
            {
                fragment.container = frame;
                if (fragment.View is { } view)
                {
                    (view.Parent as ViewGroup)?.RemoveView(view);
                    frame.AddView(view);
                }
                return;
            }
            fragments[position] = fragment = CreateFragment(position);
            fragment.maxState = position == (pager?.CurrentItem ?? 0) ? Fragment.App.Fragment.Resumed : Fragment.App.Fragment.Started;
            fragment.container = frame;
            manager.BeginTransaction().Add(fragment, "f" + position).CommitNowAllowingStateLoss();
        }

        /// <summary>Only the current page's fragment is resumed.</summary>
        internal void UpdateMaxLifecycle()
        {
            foreach (var (position, fragment) in fragments)
            {
                fragment.maxState = position == pager.CurrentItem ? Fragment.App.Fragment.Resumed : Fragment.App.Fragment.Started;
                if (fragment.IsAdded)
                    fragment.MoveTo(Math.Min(fragment.manager.state, fragment.maxState));
            }
        }

        sealed class PageHolder(View itemView) : RV.RecyclerView.ViewHolder(itemView);
    }
}
