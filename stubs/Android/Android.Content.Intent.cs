// Stands in for Android.Content.Intent, IntentFilter (with Android's matching rules) and
// ActivityFlags: what the device resolves activities, receivers and services by.
using Android.OS;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        IncludeStoppedPackages = 0x20,
        ClearTask = 0x8000,
        NoAnimation = 0x10000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionTimezoneChanged = "android.intent.action.TIMEZONE_CHANGED";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        Bundle extras;
        List<string> categories;

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public Intent(string action, Uri uri) : this(action) => Data = uri;

        public Intent(Context packageContext, Type type) => Component = new ComponentName(packageContext, Java.Lang.Class.FromType(type));

        public Intent(Intent o)
        {
            (Action, Data, Type, Flags, Component, Package) = (o.Action, o.Data, o.Type, o.Flags, o.Component, o.Package);
            categories = o.categories?.ToList();
            extras = o.extras == null ? null : new Bundle(o.extras);
        }

        /// <summary>The system's chooser ("share with") for the target intent.</summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public string Action { get; private set; }
        public Uri Data { get; private set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public ComponentName Component { get; private set; }
        public string Package { get; private set; }
        public ICollection<string> Categories => categories;
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Uri data) { Data = data; Type = null; return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }

        public Intent AddCategory(string category)
        {
            (categories ??= new()).Add(category);
            return this;
        }

        Intent Put(string name, object value)
        {
            (extras ??= new()).Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, int[] value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutExtras(Bundle extras)
        {
            (this.extras ??= new()).PutAll(extras);
            return this;
        }

        public Intent PutExtras(Intent src) => src.extras == null ? this : PutExtras(src.extras);

        public bool HasExtra(string name) => extras?.ContainsKey(name) == true;
        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras?.GetInt(name, defaultValue) ?? defaultValue;
        public long GetLongExtra(string name, long defaultValue) => extras?.GetLong(name, defaultValue) ?? defaultValue;
        public int[] GetIntArrayExtra(string name) => extras?.GetIntArray(name);
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);

        public Java.Lang.Object GetParcelableExtra(string name, Java.Lang.Class clazz) =>
            GetParcelableExtra(name) is { } v && clazz.Type.IsInstanceOfType(v) ? v : null;

        /// <summary>The activity the device would start for this intent, or null.</summary>
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm) => global::Device.Device.ResolveActivity(this);

        /// <summary>Intent.filterEquals: the same action, data, type, package, component and categories.</summary>
        internal bool FilterEquals(Intent o) => o != null && Action == o.Action && Equals(Data, o.Data) && Type == o.Type && Package == o.Package
            && Equals(Component, o.Component) && (categories ?? []).ToHashSet().SetEquals(o.categories ?? []);

        /// <summary>Intent.fillIn: the other intent's action, data and categories where this has none; its extras added.</summary>
        internal void FillIn(Intent other)
        {
            // Package is not filled in here; Android's fillIn also takes the other intent's
            // package when this one has none.
            Action ??= other.Action;
            if (Data == null && Type == null)
                (Data, Type) = (other.Data, other.Type);
            categories ??= other.categories?.ToList();
            if (other.extras != null)
                PutExtras(other.extras);
        }

        public override string ToString() => "Intent { " + string.Join(" ", new[]
        {
            Action == null ? null : "act=" + Action,
            categories == null ? null : "cat=[" + string.Join(",", categories) + "]",
            Data == null ? null : "dat=" + Data,
            Type == null ? null : "typ=" + Type,
            Flags == 0 ? null : "flg=0x" + ((int)Flags).ToString("x"),
            Package == null ? null : "pkg=" + Package,
            Component == null ? null : "cmp=" + Component.ShortClassName,
            extras == null ? null : "(has extras)",
        }.Where(s => s != null)) + " }";
    }

    /// <summary>What an activity, receiver or service accepts: actions, categories and data.</summary>
    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> actions = new(), categories = new(), schemes = new(), hosts = new(), paths = new(), pathPrefixes = new(), types = new();

        public IntentFilter()
        {
        }

        public IntentFilter(string action) => AddAction(action);

        public void AddAction(string action) => actions.Add(action);
        public void AddCategory(string category) => categories.Add(category);

        internal static IntentFilter From(Android.App.IntentFilterAttribute a)
        {
            var f = new IntentFilter();
            f.actions.AddRange(a.Actions ?? []);
            f.categories.AddRange(a.Categories ?? []);
            f.schemes.AddRange((a.DataSchemes ?? []).Append(a.DataScheme).OfType<string>());
            f.hosts.AddRange(new[] { a.DataHost }.OfType<string>());
            f.paths.AddRange(new[] { a.DataPath }.OfType<string>());
            f.pathPrefixes.AddRange(new[] { a.DataPathPrefix }.OfType<string>());
            f.types.AddRange((a.DataMimeTypes ?? []).Append(a.DataMimeType).OfType<string>());
            return f;
        }

        /// <summary>IntentFilter.match; activities resolve as if the intent had the default category.</summary>
        internal bool Match(Intent intent, bool defaultCategory)
        {
            if (intent.Action == null ? actions.Count == 0 : !actions.Contains(intent.Action))
                return false;
            var wanted = (intent.Categories ?? []).Concat(defaultCategory ? [Intent.CategoryDefault] : []);
            if (!wanted.All(categories.Contains))
                return false;
            var data = intent.Data;
            var scheme = data?.Scheme ?? "";
            if (schemes.Count > 0)
            {
                if (!schemes.Contains(scheme))
                    return false;
                if (hosts.Count > 0)
                {
                    // A host starting with "*." only matches as written here; Android treats it as
                    // a domain suffix. Ports are not checked.
                    if (!hosts.Any(h => h == "*" || string.Equals(h, data.Host, StringComparison.OrdinalIgnoreCase)))
                        return false;
                    if (paths.Count + pathPrefixes.Count > 0 && !(paths.Contains(data.Path) || pathPrefixes.Any(p => data.Path?.StartsWith(p) == true)))
                        return false;
                }
            }
            else if (types.Count == 0 ? data != null : scheme is not ("" or "content" or "file"))
                return false;
            if (types.Count == 0)
                return intent.Type == null;
            // Types are compared ignoring case in this stub; Android's MIME type matching is
            // case-sensitive.
            return intent.Type is { } t && types.Any(p => p == "*/*" || string.Equals(p, t, StringComparison.OrdinalIgnoreCase)
                || (p.EndsWith("/*") && t.StartsWith(p[..^1], StringComparison.OrdinalIgnoreCase)));
        }
    }
}
