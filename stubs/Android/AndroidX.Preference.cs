// Stands in for AndroidX.Preference: preference screens read from Resources/xml, shown by
// PreferenceFragmentCompat as a list of rows (title, summary, widget) the device can tap. Values
// persist under their key in the default SharedPreferences; a change is offered to PreferenceChange
// (which may veto it) before it is stored.
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace AndroidX.Preference
{
    [Register("androidx/preference/Preference")]
    public class Preference : Java.Lang.Object
    {
        string title, summary;
        bool enabled = true, visible = true;
        internal readonly string defaultValue;
        internal PreferenceManager manager;

        public Preference(Context context) : this(context, null) { }

        public Preference(Context context, IAttributeSet attrs)
        {
            Context = context;
            if (attrs == null)
                return;
            Key = Attr(attrs, "key");
            title = Text(Attr(attrs, "title"));
            summary = Text(Attr(attrs, "summary"));
            defaultValue = Text(Attr(attrs, "defaultValue"));
        }

        /// <summary>An attribute in the android or the app namespace (AndroidX reads both).</summary>
        internal static string Attr(IAttributeSet attrs, string name) => attrs.GetAttributeValue(LayoutInflater.AndroidNs, name) ?? attrs.GetAttributeValue(LayoutInflater.AppNs, name);

        /// <summary>A text or value attribute, with a resource reference followed.</summary>
        internal static string Text(string value) => value != null && value.StartsWith('@') && global::Device.Device.Resources.Value(LayoutInflater.ResId(value)) is { } e
            ? global::Device.Device.Resources.Text(e) : LayoutInflater.Text(value);

        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;
        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        public Context Context { get; }
        internal string Key { get; }
        public int WidgetLayoutResource { get; set; }

        internal string Title { get => title; set => Set(ref title, value); }

        public void SetTitle(int titleResId) => Title = Context.GetString(titleResId);

        public string Summary { get => summary; set => Set(ref summary, value); }
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public bool Visible { get => visible; set => Set(ref visible, value); }

        void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            NotifyChanged();
        }

        internal ISharedPreferences SharedPreferences => manager?.SharedPreferences;

        bool ShouldPersist => manager != null && !string.IsNullOrEmpty(Key);

        /// <summary>Offers the new value to PreferenceChange; false when a handler vetoes it (Handled = false).</summary>
        public bool CallChangeListener(Java.Lang.Object newValue)
        {
            if (PreferenceChange == null)
                return true;
            var e = new PreferenceChangeEventArgs(true, newValue);
            PreferenceChange(this, e);
            return e.Handled;
        }

        protected bool PersistString(string value)
        {
            if (!ShouldPersist)
                return false;
            SharedPreferences.Edit().PutString(Key, value).Apply();
            return true;
        }

        protected string GetPersistedString(string defaultReturnValue) => ShouldPersist ? SharedPreferences.GetString(Key, defaultReturnValue) : defaultReturnValue;

        protected bool PersistBoolean(bool value)
        {
            if (!ShouldPersist)
                return false;
            SharedPreferences.Edit().PutBoolean(Key, value).Apply();
            return true;
        }

        protected bool GetPersistedBoolean(bool defaultReturnValue) => ShouldPersist ? SharedPreferences.GetBoolean(Key, defaultReturnValue) : defaultReturnValue;

        /// <summary>Shows the change on screen: the rows are bound again.</summary>
        protected virtual void NotifyChanged() => manager?.adapter?.Refresh();

        /// <summary>The default value of android:defaultValue as this preference keeps it.</summary>
        internal virtual Java.Lang.Object DefaultValue(string value) => value;

        /// <summary>Sets the starting value: the stored one when there is one (default null), else the default.</summary>
        internal virtual void OnSetInitialValue(Java.Lang.Object defaultValue) { }

        internal virtual void AttachToHierarchy(PreferenceManager manager)
        {
            this.manager = manager;
            if (ShouldPersist && SharedPreferences.Contains(Key))
                OnSetInitialValue(null);
            else if (defaultValue != null)
                OnSetInitialValue(DefaultValue(defaultValue));
        }

        /// <summary>Called when the preference's screen is shown.</summary>
        public virtual void OnAttached() { }

        /// <summary>Fills the row: title, summary, enabled state; a tap on it clicks the preference.</summary>
        public virtual void OnBindViewHolder(PreferenceViewHolder holder)
        {
            holder.title.Text = Title;
            holder.title.Visibility = string.IsNullOrEmpty(Title) ? ViewStates.Gone : ViewStates.Visible;
            holder.summary.Text = Summary;
            holder.summary.Visibility = string.IsNullOrEmpty(Summary) ? ViewStates.Gone : ViewStates.Visible;
            SetEnabled(holder.ItemView, Enabled);
            holder.preference = this;
        }

        static void SetEnabled(View view, bool enabled)
        {
            view.Enabled = enabled;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    SetEnabled(group.GetChildAt(i), enabled);
        }

        protected virtual void OnClick() { }

        /// <summary>A tap on the row: nothing when disabled; else OnClick, then PreferenceClick.</summary>
        internal void PerformClick()
        {
            if (!Enabled)
                return;
            OnClick();
            // In this stub a tap reaches only OnClick and PreferenceClick. AndroidX also skips
            // non-selectable preferences, then passes the click to the fragment's
            // OnPreferenceTreeClick and starts the preference's Intent, unless a click listener
            // reports it handled.
            PreferenceClick?.Invoke(this, new PreferenceClickEventArgs());
        }

        /// <summary>The value offered; a handler vetoes it with Handled = false.</summary>
        public class PreferenceChangeEventArgs(bool handled, Java.Lang.Object newValue) : EventArgs
        {
            public bool Handled { get; set; } = handled;
            public Java.Lang.Object NewValue => newValue;
        }

        public class PreferenceClickEventArgs : EventArgs
        {
        }
    }

    [Register("androidx/preference/PreferenceGroup")]
    public abstract class PreferenceGroup : Preference
    {
        internal readonly List<Preference> children = new();

        protected PreferenceGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal void AddPreference(Preference preference)
        {
            children.Add(preference);
            if (manager != null)
                preference.AttachToHierarchy(manager);
            NotifyChanged();
        }

        internal override void AttachToHierarchy(PreferenceManager manager)
        {
            base.AttachToHierarchy(manager);
            foreach (var child in children)
                child.AttachToHierarchy(manager);
        }

        public override void OnAttached()
        {
            base.OnAttached();
            foreach (var child in children)
                child.OnAttached();
        }

        internal Preference Find(string key)
        {
            // Only direct children are searched, and the group's own key is never matched in this
            // stub, unlike AndroidX, whose FindPreference also returns the group itself and
            // searches nested groups.
            foreach (var child in children)
                if (child.Key == key)
                    return child;
            return null;
        }

        /// <summary>The rows on screen: the visible children.</summary>
        internal IEnumerable<Preference> Rows() => children.Where(c => c.Visible);
    }

    [Register("androidx/preference/PreferenceScreen")]
    public sealed class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>A preference with an on/off state, kept as a boolean; a tap toggles it.</summary>
    [Register("androidx/preference/TwoStatePreference")]
    public abstract class TwoStatePreference : Preference
    {
        bool isChecked, set;

        protected TwoStatePreference(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                bool changed = isChecked != value;
                if (changed || !set)
                {
                    isChecked = value;
                    set = true;
                    PersistBoolean(value);
                    if (changed)
                        NotifyChanged();
                }
            }
        }

        internal override Java.Lang.Object DefaultValue(string value) => value == "true";

        internal override void OnSetInitialValue(Java.Lang.Object defaultValue) => Checked = GetPersistedBoolean(defaultValue != null && (bool)defaultValue);

        protected override void OnClick()
        {
            base.OnClick();
            bool newValue = !Checked;
            if (CallChangeListener(newValue))
                Checked = newValue;
        }

        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            base.OnBindViewHolder(holder);
            if (holder.widget is CompoundButton button)
                button.Checked = Checked;
        }
    }

    [Register("androidx/preference/SwitchPreferenceCompat")]
    public class SwitchPreferenceCompat : TwoStatePreference
    {
        public SwitchPreferenceCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    [Register("androidx/preference/DialogPreference")]
    public abstract class DialogPreference : Preference
    {
        protected DialogPreference(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal string DialogTitle { get; private set; }

        public void SetDialogTitle(int dialogTitleResId) => DialogTitle = Context.GetString(dialogTitleResId);
    }

    /// <summary>A choice of one entry, kept as the entry's value (a string); a tap opens the list of entries.</summary>
    [Register("androidx/preference/ListPreference")]
    public class ListPreference : DialogPreference
    {
        string[] entries = [], entryValues = [];
        string value;
        bool set;

        public ListPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs == null)
                return;
            if (Attr(attrs, "entries") is { } e)
                entries = global::Device.Device.Resources.GetStringArray(LayoutInflater.ResId(e));
            if (Attr(attrs, "entryValues") is { } v)
                entryValues = global::Device.Device.Resources.GetStringArray(LayoutInflater.ResId(v));
        }

        public void SetEntries(string[] entries) => this.entries = entries;

        public void SetEntryValues(string[] entryValues) => this.entryValues = entryValues;

        internal string Value
        {
            get => value;
            set
            {
                bool changed = this.value != value;
                if (changed || !set)
                {
                    this.value = value;
                    set = true;
                    PersistString(value);
                    if (changed)
                        NotifyChanged();
                }
            }
        }

        internal string Entry => Array.IndexOf(entryValues, value) is var i and >= 0 && i < entries.Length ? entries[i] : null;

        public void SetValueIndex(int index) => Value = entryValues[index];

        internal override void OnSetInitialValue(Java.Lang.Object defaultValue) => Value = GetPersistedString((string)defaultValue);

        /// <summary>Opens the list of entries, the current one checked; picking one offers its value to
        /// PreferenceChange and keeps it unless vetoed.</summary>
        protected override void OnClick()
        {
            base.OnClick();
            // This stub builds the dialog itself. AndroidX instead hands the preference to the
            // fragment's OnDisplayPreferenceDialog, which shows a list dialog fragment.
            new AndroidX.AppCompat.App.AlertDialog.Builder(Context)
                .SetTitle(DialogTitle ?? Title)
                .SetSingleChoiceItems(entries, Array.IndexOf(entryValues, value), (s, e) =>
                {
                    ((Android.App.Dialog)s).Dismiss();
                    var newValue = entryValues[e.Which];
                    if (CallChangeListener(newValue))
                        Value = newValue;
                })
                .SetNegativeButton(Android.Resource.String.Cancel, (s, e) => { })
                .Show();
        }
    }

    /// <summary>The row of one preference.</summary>
    public class PreferenceViewHolder : RecyclerView.Widget.RecyclerView.ViewHolder
    {
        internal readonly TextView title, summary;
        internal readonly View widget;
        internal Preference preference;

        internal PreferenceViewHolder(View itemView, TextView title, TextView summary, View widget) : base(itemView)
        {
            this.title = title;
            this.summary = summary;
            this.widget = widget;
        }

        public View FindViewById(int id) => ItemView.FindViewById(id);
    }

    /// <summary>Keeps a screen's preferences and the SharedPreferences their values live in.</summary>
    public class PreferenceManager : Java.Lang.Object
    {
        internal PreferenceGroupAdapter adapter;

        internal PreferenceManager(Context context) => Context = context;

        internal Context Context { get; }
        internal ISharedPreferences SharedPreferences => GetDefaultSharedPreferences(Context);
        internal PreferenceScreen PreferenceScreen { get; set; }

        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => global::Device.SharedPreferences.Get(global::Device.Device.PackageName + "_preferences");

        /// <summary>Reads a preference screen resource into root (a new screen when null).</summary>
        internal PreferenceScreen Inflate(int resId, PreferenceScreen root)
        {
            var file = global::Device.Device.Resources.FilePath(resId) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resId.ToString("x"));
            var top = XDocument.Load(file).Root!;
            if (root == null)
            {
                root = (PreferenceScreen)Create(top);
                root.AttachToHierarchy(this);
            }
            Children(top, root);
            return root;
        }

        void Children(XElement parent, PreferenceGroup group)
        {
            foreach (var e in parent.Elements())
                group.AddPreference(Create(e));
        }

        /// <summary>The element's preference, made by its class name (bare names are androidx.preference ones) with (Context, IAttributeSet).</summary>
        Preference Create(XElement e)
        {
            var name = e.Name.LocalName.Contains('.') ? e.Name.LocalName : "androidx.preference." + e.Name.LocalName;
            var type = global::Device.Device.JavaType(name) ?? throw new InflateException("Error inflating class " + name);
            return (Preference)Activator.CreateInstance(type, Context, new PreferenceAttributes(e));
        }

        sealed class PreferenceAttributes(XElement e) : Java.Lang.Object, IAttributeSet
        {
            readonly XAttribute[] attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
            public int AttributeCount => attributes.Length;
            public string GetAttributeName(int index) => attributes[index].Name.LocalName;
            public string GetAttributeValue(int index) => attributes[index].Value;
            public string GetAttributeValue(string namespaceURI, string name) => (string)e.Attribute(XName.Get(name, namespaceURI ?? ""));
            public int GetAttributeResourceValue(string namespaceURI, string attribute, int defaultValue)
                => GetAttributeValue(namespaceURI, attribute) is { } v && LayoutInflater.ResId(v) is var id and not 0 ? id : defaultValue;
            public bool GetAttributeBooleanValue(string namespaceURI, string attribute, bool defaultValue)
                => GetAttributeValue(namespaceURI, attribute) is { } v ? v == "true" : defaultValue;
        }
    }

    /// <summary>The rows of a screen: one per visible preference, each a title and summary with the preference's widget.</summary>
    internal sealed class PreferenceGroupAdapter(PreferenceScreen screen) : RecyclerView.Widget.RecyclerView.Adapter
    {
        readonly List<(Type Kind, int Widget)> types = new();
        /// <summary>
        /// Only the screen's direct visible children become rows here, unlike AndroidX, whose
        /// adapter also flattens the preferences of nested groups such as categories into rows.
        /// </summary>
        List<Preference> rows = screen.Rows().ToList();

        public override int ItemCount => rows.Count;

        internal void Refresh()
        {
            rows = screen.Rows().ToList();
            NotifyDataSetChanged();
        }

        public override int GetItemViewType(int position)
        {
            var p = rows[position];
            var type = (p is TwoStatePreference ? typeof(TwoStatePreference) : typeof(Preference), p.WidgetLayoutResource);
            if (!types.Contains(type))
                types.Add(type);
            return types.IndexOf(type);
        }

        public override RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var (kind, widgetLayout) = types[viewType];
            var context = parent.Context;
            var title = new TextView(context);
            var row = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            var texts = new LinearLayout(context) { Orientation = Orientation.Vertical };
            var summary = new TextView(context);
            texts.AddView(title);
            texts.AddView(summary);
            row.AddView(texts);
            View widget = kind == typeof(TwoStatePreference) ? new AppCompat.Widget.SwitchCompat(context) : null;
            if (widget != null)
            {
                widget.Clickable = widget.Focusable = false;
                row.AddView(widget);
            }
            else if (widgetLayout != 0)
            {
                var frame = new LinearLayout(context);
                LayoutInflater.From(context).Inflate(widgetLayout, frame, true);
                row.AddView(frame);
            }
            var holder = new PreferenceViewHolder(row, title, summary, widget);
            row.Click += (_, _) => holder.preference?.PerformClick();
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.Widget.RecyclerView.ViewHolder holder, int position) => rows[position].OnBindViewHolder((PreferenceViewHolder)holder);
    }

    /// <summary>A fragment that shows a preference screen as a list of rows.</summary>
    [Register("androidx/preference/PreferenceFragmentCompat")]
    public abstract class PreferenceFragmentCompat : Fragment.App.Fragment
    {
        internal PreferenceManager PreferenceManager { get; private set; }
        internal PreferenceScreen PreferenceScreen => PreferenceManager?.PreferenceScreen;

        /// <summary>The list the rows are shown in (a RecyclerView).</summary>
        public RecyclerView.Widget.RecyclerView ListView { get; private set; }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            PreferenceManager = new PreferenceManager(RequireContext());
            OnCreatePreferences(savedInstanceState, Arguments?.GetString("androidx.preference.PreferenceFragmentCompat.PREFERENCE_ROOT"));
        }

        public void AddPreferencesFromResource(int preferencesResId) => PreferenceManager.PreferenceScreen = PreferenceManager.Inflate(preferencesResId, PreferenceScreen);

        public Preference FindPreference(string key) => PreferenceScreen?.Find(key);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ListView = new RecyclerView.Widget.RecyclerView(inflater.Context) { Id = Android.Resource.Id.List };
            ListView.SetLayoutManager(new LinearLayoutManager(inflater.Context));
            return ListView;
        }

        /// <summary>Binds the screen to the list, then tells its preferences they are attached.</summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (PreferenceScreen == null)
                return;
            ListView.SetAdapter(PreferenceManager.adapter = new PreferenceGroupAdapter(PreferenceScreen));
            PreferenceScreen.OnAttached();
        }

        public override void OnDestroyView()
        {
            ListView.SetAdapter(PreferenceManager.adapter = null);
            ListView = null;
            base.OnDestroyView();
        }
    }
}
