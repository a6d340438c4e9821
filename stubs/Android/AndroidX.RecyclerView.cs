// Stands in for AndroidX.RecyclerView.Widget: RecyclerView with its adapter, view holders, recycled
// view pool, layout managers (LinearLayoutManager, and the base for the app's own), item decorations
// and ItemTouchHelper. A layout pass asks the adapter for every item and holds all item views as
// children; it runs at once when the adapter, the layout manager or the data changes.
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    [Register("androidx/recyclerview/widget/RecyclerView")]
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        internal readonly List<ItemDecoration> decorations = new();
        readonly Dictionary<View, ViewHolder> holders = new();
        readonly Recycler recycler;
        Adapter adapter;
        LayoutManager layout;
        bool inLayout, suppressed, deferred, ownPool = true;

        public RecyclerView(Context context) : this(context, null) { }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            recycler = new Recycler(this);
            if (attrs?.GetAttributeValue(LayoutInflater.AppNs, "layoutManager") is { Length: > 0 } name)
            {
                name = name[0] == '.' ? context.PackageName + name : name.Contains('.') ? name : "androidx.recyclerview.widget." + name;
                var type = global::Device.Device.JavaType(name) ?? throw new InvalidOperationException("Unable to find LayoutManager " + name);
                SetLayoutManager((LayoutManager)Activator.CreateInstance(type, context, attrs, 0, 0));
            }
        }

        /// <summary>
        /// Never read here; the real recycler uses it to skip asking its parent for a new layout
        /// when items change.
        /// </summary>
        public bool HasFixedSize { get; set; }

        public Adapter GetAdapter() => adapter;

        /// <summary>A new adapter: the held views go back to the pool through the old one; an own pool is emptied, as its views may not fit.</summary>
        public void SetAdapter(Adapter adapter)
        {
            SwapAdapter(adapter, true);
            if (ownPool)
                recycler.Pool.Clear();
        }

        /// <summary>An adapter of the same view types: the held views go back to the pool, which the new adapter reuses.</summary>
        public void SwapAdapter(Adapter adapter, bool removeAndRecycleExistingViews)
        {
            this.adapter?.observers.Remove(this);
            RecycleAll();
            this.adapter = adapter;
            adapter?.observers.Add(this);
            RequestLayout();
        }

        void RecycleAll()
        {
            foreach (var holder in holders.Values.ToList())
                Recycle(holder);
        }

        public LayoutManager GetLayoutManager() => layout;

        public void SetLayoutManager(LayoutManager layout)
        {
            RecycleAll();
            if (this.layout != null)
                this.layout.recyclerView = null;
            this.layout = layout;
            if (layout != null)
                layout.recyclerView = this;
            RequestLayout();
        }

        /// <summary>A pool shared with other recyclers (of the same view types).</summary>
        public void SetRecycledViewPool(RecycledViewPool pool)
        {
            recycler.Pool = pool ?? new RecycledViewPool();
            ownPool = pool == null;
        }

        public void AddItemDecoration(ItemDecoration decor)
        {
            decorations.Add(decor);
            RequestLayout();
        }

        public ViewHolder GetChildViewHolder(View child) => holders.TryGetValue(child, out var h) ? h
            : throw new ArgumentException("View " + child + " is not a direct child of " + this);

        public int GetChildAdapterPosition(View child) => holders.TryGetValue(child, out var h) ? h.BindingAdapterPosition : NoPosition;

        /// <summary>The child's frame with its decoration insets and margins around it.</summary>
        public void GetDecoratedBoundsWithMargins(View view, Rect outBounds)
        {
            var insets = holders.TryGetValue(view, out var h) ? h.decorInsets : new Rect();
            var lp = view.LayoutParameters as MarginLayoutParams;
            outBounds.Set(view.Left - insets.Left - (lp?.LeftMargin ?? 0), view.Top - insets.Top - (lp?.TopMargin ?? 0),
                view.Right + insets.Right + (lp?.RightMargin ?? 0), view.Bottom + insets.Bottom + (lp?.BottomMargin ?? 0));
        }

        public void ScrollToPosition(int position)
        {
            if (!suppressed)
                layout?.ScrollToPosition(position);
        }

        /// <summary>
        /// Jumps at once; the real recycler animates the scroll through its layout manager.
        /// </summary>
        public void SmoothScrollToPosition(int position) => ScrollToPosition(position);

        /// <summary>While suppressed, layout requests wait until the suppression ends.</summary>
        public void SuppressLayout(bool suppress)
        {
            suppressed = suppress;
            if (!suppress && deferred)
                RequestLayout();
        }

        /// <summary>Lays the items out again (at once: this device has no frames to wait for); while suppressed, at the
        /// device's next traversal, when the parent lays the recycler out.</summary>
        internal void RequestLayout()
        {
            if (suppressed || inLayout)
            {
                deferred = true;
                if (suppressed)
                    global::Device.Device.RequestTraversal();
                return;
            }
            LayOutItems();
        }

        /// <summary>The parent lays the recycler out: a waiting request or a new size lays out the items, suppressed or not.</summary>
        internal void OnParentLayout(bool resized)
        {
            if ((deferred || resized) && !inLayout)
                LayOutItems();
        }

        void LayOutItems()
        {
            deferred = false;
            if (layout == null || adapter == null)
                return;
            inLayout = true;
            try
            {
                layout.OnLayoutChildren(recycler, new State(this));
                foreach (var holder in recycler.Scrap)
                    Recycle(holder);
                recycler.Scrap.Clear();
            }
            finally
            {
                inLayout = false;
            }
            if (deferred)
                RequestLayout();
        }

        /// <summary>A holder for the position: the attached one if still valid, else one from the pool or a new one, bound.</summary>
        internal ViewHolder HolderFor(int position)
        {
            int type = adapter.GetItemViewType(position);
            var holder = recycler.Scrap.FirstOrDefault(h => h.position == position && h.ItemViewType == type && !h.removed);
            if (holder != null)
                recycler.Scrap.Remove(holder);
            else
            {
                holder = recycler.Pool.Get(type) ?? adapter.CreateViewHolder(this, type);
                holder.needsBind = true;
            }
            holder.owner = this;
            holder.position = position;
            if (holder.needsBind)
            {
                holder.needsBind = holder.invalid = false;
                adapter.OnBindViewHolder(holder, position);
            }
            var lp = holder.ItemView.LayoutParameters;
            if (lp is not LayoutParams)
                holder.ItemView.LayoutParameters = lp == null ? layout.GenerateDefaultLayoutParams() : layout.GenerateLayoutParams(lp);
            holders[holder.ItemView] = holder;
            return holder;
        }

        internal void Recycle(ViewHolder holder)
        {
            if (holder.ItemView.Parent == this)
                RemoveView(holder.ItemView);
            holders.Remove(holder.ItemView);
            holder.owner = null;
            holder.position = NoPosition;
            holder.removed = holder.invalid = false;
            holder.needsBind = true;
            adapter?.OnViewRecycled(holder);
            recycler.Pool.Put(holder);
        }

        internal void Detach(ViewHolder holder)
        {
            RemoveView(holder.ItemView);
            if (holder.removed || holder.invalid)
                Recycle(holder);
            else
                recycler.Scrap.Add(holder);
        }

        protected override void OnDraw(Canvas c)
        {
            foreach (var decor in decorations)
                decor.OnDraw(c, this, new State(this));
        }

        internal IEnumerable<ViewHolder> Attached => Enumerable.Range(0, ChildCount).Select(i => holders[GetChildAt(i)]);

        internal ViewHolder HolderAt(int position) => holders.Values.FirstOrDefault(h => h.position == position && !h.removed);

        /// <summary>Applies an adapter change to the held holders' positions, then lays out again.</summary>
        internal void OnChanged(Action<ViewHolder> change)
        {
            foreach (var holder in holders.Values.Concat(recycler.Scrap))
                change(holder);
            RequestLayout();
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> observers = new();

            protected Adapter() { }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;

            /// <summary>Called when a holder goes back to the pool; the argument is the ViewHolder.</summary>
            public virtual void OnViewRecycled(Java.Lang.Object holder) { }

            internal ViewHolder CreateViewHolder(ViewGroup parent, int viewType)
            {
                var holder = OnCreateViewHolder(parent, viewType);
                if (holder.ItemView.Parent != null)
                    throw new InvalidOperationException("ViewHolder views must not be attached when created. Ensure that you are not passing 'true' to the attachToRoot parameter of LayoutInflater.inflate(..., boolean attachToRoot)");
                holder.ItemViewType = viewType;
                return holder;
            }

            void Notify(Action<ViewHolder> change)
            {
                foreach (var rv in observers.ToList())
                    rv.OnChanged(change);
            }

            public void NotifyDataSetChanged() => Notify(h => h.invalid = h.needsBind = true);

            public void NotifyItemChanged(int position) => NotifyItemRangeChanged(position, 1);

            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Notify(h =>
            {
                if (h.position >= positionStart && h.position < positionStart + itemCount)
                    h.needsBind = true;
            });

            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Notify(h =>
            {
                if (h.position >= positionStart)
                    h.position += itemCount;
            });

            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Notify(h =>
            {
                if (h.position >= positionStart + itemCount)
                    h.position -= itemCount;
                else if (h.position >= positionStart)
                    h.removed = true;
            });

            public void NotifyItemMoved(int fromPosition, int toPosition) => Notify(h =>
            {
                if (h.removed)
                    return;
                if (h.position == fromPosition)
                    h.position = toPosition;
                else if (fromPosition < toPosition && h.position > fromPosition && h.position <= toPosition)
                    h.position--;
                else if (fromPosition > toPosition && h.position >= toPosition && h.position < fromPosition)
                    h.position++;
            });
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal RecyclerView owner;
            internal int position = NoPosition;
            internal bool needsBind = true, removed, invalid;
            internal Rect decorInsets = new();

            protected ViewHolder(View itemView) => ItemView = itemView ?? throw new ArgumentException("itemView may not be null");

            public View ItemView { get; }
            public int ItemViewType { get; internal set; }

            /// <summary>The position in the adapter, NoPosition while not bound to one (recycled, removed or waiting for a rebind after a data set change).</summary>
            public int BindingAdapterPosition => owner == null || removed || invalid ? NoPosition : position;

        }

        public class RecycledViewPool : Java.Lang.Object
        {
            readonly Dictionary<int, (int Max, Stack<ViewHolder> Holders)> scrap = new();

            public void SetMaxRecycledViews(int viewType, int max)
            {
                var holders = Of(viewType).Holders;
                scrap[viewType] = (max, holders);
                while (holders.Count > max)
                    holders.Pop();
            }

            internal void Clear()
            {
                foreach (var s in scrap.Values)
                    s.Holders.Clear();
            }

            (int Max, Stack<ViewHolder> Holders) Of(int viewType) => scrap.TryGetValue(viewType, out var s) ? s : scrap[viewType] = (5, new());

            internal ViewHolder Get(int viewType) => Of(viewType).Holders.TryPop(out var h) ? h : null;

            internal void Put(ViewHolder holder)
            {
                var (max, holders) = Of(holder.ItemViewType);
                if (holders.Count < max)
                    holders.Push(holder);
            }
        }

        public sealed class Recycler : Java.Lang.Object
        {
            readonly RecyclerView rv;

            internal Recycler(RecyclerView rv) => this.rv = rv;

            internal List<ViewHolder> Scrap { get; } = new();
            internal RecycledViewPool Pool { get; set; } = new();

            /// <summary>The view for the adapter position, bound to it.</summary>
            public View GetViewForPosition(int position)
            {
                if (position < 0 || position >= rv.adapter.ItemCount)
                    throw new IndexOutOfRangeException("Invalid item position " + position + "(" + position + "). Item count:" + rv.adapter.ItemCount);
                return rv.HolderFor(position).ItemView;
            }
        }

        public class State : Java.Lang.Object
        {
            readonly RecyclerView rv;

            internal State(RecyclerView rv) => this.rv = rv;

            public int ItemCount => rv.adapter?.ItemCount ?? 0;
            /// <summary>
            /// Always false, as there is no pre-layout pass here; the real recycler runs one for
            /// predictive item animations.
            /// </summary>
            public bool IsPreLayout => false;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) => outRect.Set(0, 0, 0, 0);

            public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
        }

        /// <summary>Places and measures the recycler's children; subclasses lay them out in OnLayoutChildren.</summary>
        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView recyclerView;

            public abstract LayoutParams GenerateDefaultLayoutParams();

            internal LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams lp)
            {
                var result = new LayoutParams(lp.Width, lp.Height);
                if (lp is MarginLayoutParams m)
                    result.SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
                return result;
            }

            /// <summary>
            /// LinearLayoutManager does not override this here, so it stays false, while the real
            /// one returns true.
            /// </summary>
            public virtual bool AutoMeasureEnabled => false;

            public virtual void OnLayoutChildren(Recycler recycler, State state) { }

            internal virtual void ScrollToPosition(int position) { }

            public int Width => recyclerView?.Width ?? 0;
            internal int Height => recyclerView?.Height ?? 0;
            public int LayoutDirection => (int)(recyclerView?.LayoutDirection ?? Android.Views.LayoutDirection.Ltr);

            public void AddView(View child) => recyclerView.AddView(child);

            /// <summary>Takes every child off; valid holders wait in the scrap for their position, the rest go to the pool.</summary>
            public void DetachAndScrapAttachedViews(Recycler recycler)
            {
                foreach (var holder in recyclerView.Attached.ToList())
                    recyclerView.Detach(holder);
            }

            /// <summary>Measures the child in the recycler's width, less padding, margins, decoration insets and the space used.</summary>
            public void MeasureChildWithMargins(View child, int widthUsed, int heightUsed)
            {
                var rv = recyclerView;
                var holder = rv.GetChildViewHolder(child);
                var insets = new Rect();
                foreach (var decor in rv.decorations)
                {
                    var r = new Rect();
                    decor.GetItemOffsets(r, child, rv, new State(rv));
                    insets.Set(insets.Left + r.Left, insets.Top + r.Top, insets.Right + r.Right, insets.Bottom + r.Bottom);
                }
                holder.decorInsets = insets;
                var lp = (MarginLayoutParams)child.LayoutParameters;
                int Spec(int size, int used, int lpSize) => lpSize >= 0 ? View.MeasureSpec.MakeMeasureSpec(lpSize, MeasureSpecMode.Exactly)
                    : View.MeasureSpec.MakeMeasureSpec(Math.Max(0, size - used), lpSize == ViewGroup.LayoutParams.MatchParent ? MeasureSpecMode.Exactly : MeasureSpecMode.Unspecified);
                child.Measure(
                    Spec(Width, rv.PaddingLeft + rv.PaddingRight + lp.LeftMargin + lp.RightMargin + insets.Left + insets.Right + widthUsed, lp.Width),
                    Spec(Height, rv.PaddingTop + rv.PaddingBottom + lp.TopMargin + lp.BottomMargin + insets.Top + insets.Bottom + heightUsed, lp.Height));
            }

            Rect Insets(View child) => recyclerView.GetChildViewHolder(child).decorInsets;

            public int GetDecoratedMeasuredWidth(View child) => child.MeasuredWidth + Insets(child).Left + Insets(child).Right;

            public int GetDecoratedMeasuredHeight(View child) => child.MeasuredHeight + Insets(child).Top + Insets(child).Bottom;

            /// <summary>Places the child in the given frame, which includes its decoration insets.</summary>
            public void LayoutDecorated(View child, int left, int top, int right, int bottom)
            {
                var i = Insets(child);
                child.Layout(left + i.Left, top + i.Top, right - i.Right, bottom - i.Bottom);
            }
        }
    }

    /// <summary>Lays the items out in one row or column, first to last.</summary>
    [Register("androidx/recyclerview/widget/LinearLayoutManager")]
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        /// <summary>The constructor a layout's app:layoutManager attribute uses.</summary>
        public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : this(context, attrs.GetAttributeValue(Android.Views.LayoutInflater.AndroidNs, "orientation") == "horizontal" ? Horizontal : Vertical,
                attrs.GetAttributeBooleanValue(Android.Views.LayoutInflater.AppNs, "reverseLayout", false)) { }

        internal int Orientation { get; }
        internal bool ReverseLayout { get; }
        public bool RecycleChildrenOnDetach { get; set; }

        /// <summary>The position last scrolled to, shown first; NoPosition before any scroll.</summary>
        internal int scrolledTo = RecyclerView.NoPosition;

        /// <summary>
        /// The real LinearLayoutManager gives wrap_content both ways; here the cross axis matches
        /// the parent.
        /// </summary>
        public override RecyclerView.LayoutParams GenerateDefaultLayoutParams() => Orientation == Horizontal
            ? new(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
            : new(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        public override void OnLayoutChildren(RecyclerView.Recycler recycler, RecyclerView.State state)
        {
            DetachAndScrapAttachedViews(recycler);
            int offset = 0;
            // Every item is laid out, on screen or not, and nothing scrolls; the real manager lays
            // out only the items that fit the visible area.
            for (int i = 0; i < state.ItemCount; i++)
            {
                var view = recycler.GetViewForPosition(ReverseLayout ? state.ItemCount - 1 - i : i);
                AddView(view);
                MeasureChildWithMargins(view, 0, 0);
                int w = GetDecoratedMeasuredWidth(view), h = GetDecoratedMeasuredHeight(view);
                if (Orientation == Horizontal)
                    LayoutDecorated(view, offset, 0, offset += w, h);
                else
                    LayoutDecorated(view, 0, offset, w, offset += h);
            }
        }

        internal override void ScrollToPosition(int position) => ScrollToPositionWithOffset(position, 0);

        /// <summary>
        /// Only records the position, with no scroll or layout, and ignores offset; the real
        /// manager scrolls the item to that offset.
        /// </summary>
        public void ScrollToPositionWithOffset(int position, int offset) => scrolledTo = position;
    }

    /// <summary>Dragging a recycler's items, as its callback allows: a drag starts with StartDrag; the device
    /// ends it by dropping the item at a position (Drop).</summary>
    [Register("androidx/recyclerview/widget/ItemTouchHelper")]
    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Up = 1, Down = 2;

        readonly Callback callback;
        RecyclerView recyclerView;
        RecyclerView.ViewHolder selected;

        public ItemTouchHelper(Callback callback) => this.callback = callback;

        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            if (this.recyclerView == recyclerView)
                return;
            this.recyclerView?.decorations.Remove(this);
            this.recyclerView = recyclerView;
            recyclerView?.AddItemDecoration(this);
        }

        /// <summary>Starts dragging the holder, when the callback allows dragging it.</summary>
        public virtual void StartDrag(RecyclerView.ViewHolder viewHolder)
        {
            if (recyclerView == null || viewHolder.owner != recyclerView || (callback.GetMovementFlags(recyclerView, viewHolder) >> 16 & 0xff) == 0)
                return;
            selected = viewHolder;
        }

        /// <summary>The device's drop: the dragged item passes each item up to the position (OnMove for each,
        /// as long as the callback accepts), then is released. False when no drag is going on.</summary>
        internal bool Drop(int position)
        {
            var holder = selected;
            if (holder == null)
                return false;
            for (int at; (at = holder.BindingAdapterPosition) != position && at != RecyclerView.NoPosition;)
            {
                var target = recyclerView.HolderAt(at + Math.Sign(position - at));
                if (target == null || !callback.OnMove(recyclerView, holder, target) || holder.BindingAdapterPosition == at)
                    break;
            }
            selected = null;
            return true;
        }

        public abstract class Callback : Java.Lang.Object
        {
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (swipeFlags | dragFlags) | swipeFlags << 8 | dragFlags << 16;

            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            /// <summary>
            /// Never called here, as this helper has no swiping; the real helper calls it once a
            /// swipe dismisses the item.
            /// </summary>
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            /// <summary>
            /// Not read here, so no drag starts on a long press; the real helper starts one when
            /// this is true.
            /// </summary>
            public virtual bool IsLongPressDragEnabled => true;
        }
    }
}
