// Stands in for AndroidX.ViewPager.Widget: ViewPager asks its PagerAdapter for every page
// (InstantiateItem, which may add the page view or return one the pager already holds) and keeps
// the current page; changing it raises PageSelected.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    [Register("androidx/viewpager/widget/ViewPager")]
    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        readonly List<Java.Lang.Object> pages = new();
        int current;

        public ViewPager(Context context) : base(context) { }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                pages.Clear();
                current = 0;
                adapter = value;
                for (int i = 0; i < (value?.Count ?? 0); i++)
                    pages.Add(value.InstantiateItem(this, i));
            }
        }

        public int CurrentItem
        {
            get => current;
            set => SetCurrentItem(value, true);
        }

        /// <summary>
        /// smoothScroll is ignored and the page changes at once; the real pager animates the change
        /// when it is true.
        /// </summary>
        void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count <= 0)
                return;
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            if (item == current)
                return;
            current = item;
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        public class PageSelectedEventArgs(int position) : EventArgs
        {
            public int Position => position;
        }
    }

    [Register("androidx/viewpager/widget/PagerAdapter")]
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            => throw new NotSupportedException("Required method instantiateItem was not overridden");

        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
    }
}
