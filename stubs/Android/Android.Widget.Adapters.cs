// Stands in for the adapter views of Android.Widget: adapters (BaseAdapter, ArrayAdapter), ListView,
// whose rows are the views its adapter gives (asked again on each data change, after the change is
// posted, as a layout pass would), and AutoCompleteTextView with its drop-down list.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface IFilterable : IJavaObject
    {
        Filter Filter { get; }
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        /// <summary>Raised by NotifyDataSetChanged, for the views that show the adapter.</summary>
        internal event Action Changed;

        public BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>Shows each item's ToString in a row inflated from a layout: the row itself, or its text view with the given id.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        readonly int resource, fieldId;
        internal System.Collections.IList objects;

        internal ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects)
        {
            Context = context;
            this.resource = resource;
            fieldId = textViewResourceId;
            this.objects = objects;
        }

        public Context Context { get; }
        public override int Count => objects.Count;
        public override Java.Lang.Object GetItem(int position) => objects[position] as Java.Lang.Object ?? new Java.Lang.String(objects[position]?.ToString());
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(resource, parent, false);
            var text = fieldId == 0
                ? view as TextView ?? throw new IllegalStateException("ArrayAdapter requires the resource ID to be a TextView")
                : view.FindViewById(fieldId) as TextView ?? throw new IllegalStateException("Failed to find view with ID " + (global::Device.Device.Resources.Name(fieldId) ?? fieldId.ToString("x")) + " in item layout");
            text.Text = objects[position]?.ToString();
            return view;
        }
    }

    /// <summary>An ArrayAdapter over a list (which it changes) or an array (whose size is fixed). Its filter
    /// shows the items whose text, or a word of it, starts with the typed prefix.</summary>
    public class ArrayAdapter<T> : ArrayAdapter, IFilterable
    {
        IList<T> original;
        Filter filter;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<T>()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource, textViewResourceId, new List<T>()) { }
        public ArrayAdapter(Context context, int resource, T[] objects) : this(context, resource, 0, objects) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : this(context, resource, textViewResourceId, (IList<T>)objects) { }
        public ArrayAdapter(Context context, int resource, IList<T> objects) : this(context, resource, 0, objects) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, (System.Collections.IList)objects) { }

        /// <summary>Where changes go: the full list while a filter shows part of it.</summary>
        IList<T> Items => original ?? (IList<T>)objects;

        public new T GetItem(int position) => (T)objects[position];

        public void Add(T item) => Change(() => Items.Add(item));

        public void AddAll(ICollection<T> collection) => Change(() => { foreach (var item in collection) Items.Add(item); });

        public void Insert(T item, int index) => Change(() => Items.Insert(index, item));

        public void Remove(T item) => Change(() => Items.Remove(item));

        public void Clear() => Change(() => Items.Clear());

        public virtual Filter Filter => filter ??= new ArrayFilter(this);

        void Change(Action change)
        {
            lock (objects)
                change();
            NotifyDataSetChanged();
        }

        sealed class ArrayFilter(ArrayAdapter<T> owner) : Filter
        {
            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                List<T> all;
                lock (owner.objects)
                    all = new(owner.original ??= new List<T>((IList<T>)owner.objects));
                var prefix = constraint?.ToString().ToLowerInvariant();
                var values = string.IsNullOrEmpty(prefix) ? all
                    : all.Where(v => (v?.ToString().ToLowerInvariant() ?? "") is var s && (s.StartsWith(prefix) || s.Split(' ').Any(w => w.StartsWith(prefix)))).ToList();
                return new FilterResults { values = values, Count = values.Count };
            }

            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                owner.objects = results.values;
                owner.NotifyDataSetChanged();
            }
        }
    }

    /// <summary>Filters an adapter's items by a constraint (typed text): on a worker thread, then publishes on the main thread.</summary>
    public abstract class Filter : Java.Lang.Object
    {
        protected abstract FilterResults PerformFiltering(ICharSequence constraint);
        protected abstract void PublishResults(ICharSequence constraint, FilterResults results);

        public void InvokeFilter(ICharSequence constraint, IFilterListener listener) => Task.Run(() =>
        {
            FilterResults results = null;
            try
            {
                results = PerformFiltering(constraint);
            }
            catch (System.Exception e)
            {
                global::Device.Device.Print("W/Filter: An exception occured during performFiltering()! " + e.Message);
            }
            global::Device.Device.Main.Post(() =>
            {
                PublishResults(constraint, results);
                listener?.OnFilterComplete(results?.Count ?? -1);
            });
        });

        public class FilterResults : Java.Lang.Object
        {
            internal System.Collections.IList values;
            public int Count { get; set; }
        }

        public interface IFilterListener : IJavaObject
        {
            void OnFilterComplete(int count);
        }
    }

    /// <summary>A view whose children are the rows of its adapter; a click on a row raises ItemClick.</summary>
    public abstract class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal abstract IAdapter RawAdapter { get; }

        /// <summary>A click on the row at the position, as a tap on it does; false when nobody listens.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        public class ItemClickEventArgs(AdapterView parent, View view, int position, long id) : EventArgs
        {
            public AdapterView Parent => parent;
            public View View => view;
            public int Position => position;
            public long Id => id;
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public abstract T Adapter { get; set; }

        internal override IAdapter RawAdapter => Adapter;
    }

    public class ListView : AdapterView<IListAdapter>
    {
        IListAdapter adapter;
        bool pending;

        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public override IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                    old.Changed -= RequestRows;
                adapter = value;
                if (value is BaseAdapter b)
                    b.Changed += RequestRows;
                RequestRows();
            }
        }

        /// <summary>Asks for the rows again on the next pass of the main loop, as a layout pass would.</summary>
        void RequestRows()
        {
            if (pending)
                return;
            pending = true;
            Post(Rows);
        }

        /// <summary>Makes the children the adapter's rows, handing each old row back to be reused.</summary>
        internal void Rows()
        {
            pending = false;
            var old = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToArray();
            RemoveAllViews();
            for (int i = 0; i < (adapter?.Count ?? 0); i++)
                AddView(adapter.GetView(i, i < old.Length ? old[i] : null, this));
        }
    }

    /// <summary>A text field with a drop-down of its adapter's items: typed text (when focused) filters
    /// them and shows the drop-down; picking the item at ListSelection (PerformCompletion) replaces the
    /// text and raises ItemClick.</summary>
    public class AutoCompleteTextView : EditText, Filter.IFilterListener
    {
        IListAdapter adapter;
        ListView dropDown;
        bool blockCompletion;

        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                    old.Changed -= DataChanged;
                adapter = value;
                if (value is BaseAdapter b)
                    b.Changed += DataChanged;
                if (dropDown != null)
                    dropDown.Adapter = value;
            }
        }

        public int Threshold { get; set; } = 2;
        public int ListSelection { get; set; } = -1;
        public bool IsPopupShowing => dropDown != null;
        bool EnoughToFilter => Text.Length >= Threshold;

        /// <summary>The drop-down's list while it shows, else null.</summary>
        internal ListView DropDownList => dropDown;

        public virtual void ShowDropDown() => dropDown ??= new ListView(Context) { Adapter = adapter };

        public virtual void DismissDropDown()
        {
            dropDown = null;
            ListSelection = -1;
        }

        /// <summary>Sets the text; with filter false it is not filtered.</summary>
        public void SetText(string text, bool filter)
        {
            blockCompletion = !filter;
            Text = text;
            blockCompletion = false;
        }

        protected override void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
            base.OnTextChanged(text, start, lengthBefore, lengthAfter);
            if (blockCompletion)
                return;
            if (EnoughToFilter)
                (adapter as IFilterable)?.Filter.InvokeFilter(text, this);
            else
            {
                DismissDropDown();
                (adapter as IFilterable)?.Filter.InvokeFilter(null, null);
            }
        }

        public void OnFilterComplete(int count) => UpdateDropDown(count);

        void DataChanged() => Post(() => UpdateDropDown(adapter?.Count ?? 0));

        void UpdateDropDown(int count)
        {
            if (count > 0 && EnoughToFilter)
            {
                if (IsFocused)
                    ShowDropDown();
            }
            else
                DismissDropDown();
        }

        /// <summary>Completes with the drop-down's item at ListSelection, then closes the drop-down.</summary>
        public void PerformCompletion()
        {
            int position = ListSelection;
            if (dropDown != null && position >= 0 && position < adapter.Count)
            {
                blockCompletion = true;
                Text = adapter.GetItem(position)?.ToString();
                blockCompletion = false;
                dropDown.Rows();
                ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(dropDown, dropDown.GetChildAt(position), position, adapter.GetItemId(position)));
            }
            DismissDropDown();
        }
    }
}
