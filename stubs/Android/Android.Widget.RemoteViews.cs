// Stands in for Android.Widget.RemoteViews (a layout and the actions to apply to its views, as
// widgets and notifications send them) and RemoteViewsService with its views factory.
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    public class RemoteViews : Java.Lang.Object
    {
        readonly List<(int Id, Action<View, Context> Apply)> actions = new();
        readonly Dictionary<int, PendingIntent> templates = new();
        readonly Dictionary<int, Intent> adapterIntents = new();
        PendingIntent fillInTemplate;

        /// <summary>The factory of a bound RemoteViewsService for a collection's intent; the widget host sets it.</summary>
        internal static Func<Intent, RemoteViewsService.IRemoteViewsFactory> FactoryFor;

        public RemoteViews(string packageName, int layoutId)
        {
            Package = packageName;
            LayoutId = layoutId;
        }

        public string Package { get; }
        public int LayoutId { get; }

        void Add(int viewId, Action<View, Context> apply) => actions.Add((viewId, apply));

        public void SetTextViewText(int viewId, string text) => Add(viewId, (v, _) => ((TextView)v).Text = text);

        public void SetTextColor(int viewId, Color color) => Add(viewId, (v, _) => ((TextView)v).SetTextColor(color));

        public void SetViewVisibility(int viewId, ViewStates visibility) => Add(viewId, (v, _) => v.Visibility = visibility);

        public void SetChronometer(int viewId, long @base, string format, bool started) => Add(viewId, (v, _) =>
        {
            var c = (Chronometer)v;
            c.Base = @base;
            c.Format = format;
            if (started)
                c.Start();
            else
                c.Stop();
        });

        public void SetInt(int viewId, string methodName, int value) => Add(viewId, (v, _) => Call(v, methodName, value));

        public void SetColorStateList(int viewId, string methodName, ColorStateList value) => Add(viewId, (v, _) => Call(v, methodName, value));

        /// <summary>A click sends the intent; null leaves the view without one.</summary>
        public void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent) => Add(viewId, (v, _) =>
        {
            if (pendingIntent != null)
                v.Click += (_, _) => pendingIntent.Send();
        });

        /// <summary>In a collection's row: a click sends the collection's template with this intent filled in.</summary>
        public void SetOnClickFillInIntent(int viewId, Intent fillInIntent)
            => Add(viewId, (v, c) => { var template = fillInTemplate; v.Click += (_, _) => template?.Send(c, 0, fillInIntent); });

        public void SetPendingIntentTemplate(int viewId, PendingIntent pendingIntentTemplate) => templates[viewId] = pendingIntentTemplate;

        /// <summary>The collection's rows come from the RemoteViewsService the intent names.</summary>
        public void SetRemoteAdapter(int viewId, Intent intent)
        {
            adapterIntents[viewId] = intent;
            Add(viewId, (v, c) => ((ListView)v).Adapter = new Rows(c, this, viewId, () =>
            {
                var factory = FactoryFor?.Invoke(intent);
                return factory == null ? [] : Enumerable.Range(0, factory.Count).Select(i => (factory.GetItemId(i), factory.GetViewAt(i))).ToArray();
            }));
        }

        /// <summary>The intent of the RemoteViewsService that fills the collection view, or null.</summary>
        internal Intent AdapterIntent(int viewId) => adapterIntents.GetValueOrDefault(viewId);

        public void SetRemoteAdapter(int viewId, RemoteCollectionItems items)
            => Add(viewId, (v, c) => ((ListView)v).Adapter = new Rows(c, this, viewId, () => items.items.ToArray()));

        /// <summary>Inflates the layout and applies the actions in order; an action on a view the layout lacks is skipped.</summary>
        public View Apply(Context context, ViewGroup parent)
        {
            var root = LayoutInflater.From(context).Inflate(LayoutId, parent, false);
            foreach (var (id, apply) in actions)
                if (root.FindViewById(id) is { } view)
                    apply(view, context);
            return root;
        }

        /// <summary>Calls a view's setter by its Java name (setBackgroundColor -> SetBackgroundColor or the BackgroundColor property).</summary>
        static void Call(View v, string methodName, object value)
        {
            var name = char.ToUpperInvariant(methodName[0]) + methodName[1..];
            if (v.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 1) is { } method)
                method.Invoke(v, [method.GetParameters()[0].ParameterType == typeof(Color) && value is int argb ? new Color(argb) : value]);
            else if (name.StartsWith("Set") && v.GetType().GetProperty(name[3..]) is { CanWrite: true } property)
                property.SetValue(v, value);
            else
                throw new InvalidOperationException($"view: {v.GetType().FullName} can't use method with RemoteViews: {methodName}({value?.GetType().Name})");
        }

        /// <summary>A collection's rows, each a RemoteViews applied; their fill-in clicks use the collection's template.</summary>
        sealed class Rows(Context context, RemoteViews owner, int viewId, Func<(long Id, RemoteViews Views)[]> load) : BaseAdapter
        {
            (long Id, RemoteViews Views)[] items;

            (long Id, RemoteViews Views)[] Items => items ??= load();

            public override int Count => Items.Length;
            public override Java.Lang.Object GetItem(int position) => Items[position].Views;
            public override long GetItemId(int position) => Items[position].Id;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var views = Items[position].Views;
                views.fillInTemplate = owner.templates.GetValueOrDefault(viewId);
                return views.Apply(context, parent);
            }

            public override void NotifyDataSetChanged()
            {
                items = null;
                base.NotifyDataSetChanged();
            }
        }

        /// <summary>A collection's rows given inline.</summary>
        public sealed class RemoteCollectionItems : Java.Lang.Object
        {
            internal readonly List<(long Id, RemoteViews Views)> items = new();

            public int ItemCount => items.Count;
            public bool HasStableIds { get; private set; }
            public long GetItemId(int position) => items[position].Id;
            public RemoteViews GetItemView(int position) => items[position].Views;

            public sealed class Builder : Java.Lang.Object
            {
                readonly RemoteCollectionItems built = new();

                public Builder AddItem(long id, RemoteViews view)
                {
                    built.items.Add((id, view));
                    return this;
                }

                public Builder SetHasStableIds(bool hasStableIds)
                {
                    built.HasStableIds = hasStableIds;
                    return this;
                }

                public RemoteCollectionItems Build() => built;
            }
        }
    }

    /// <summary>A service that hands a widget's collection view the factory of its rows.</summary>
    public abstract class RemoteViewsService : Service
    {
        public abstract IRemoteViewsFactory OnGetViewFactory(Intent intent);

        /// <summary>Makes the factory for the intent and runs its OnCreate; the binder carries it to the widget host.</summary>
        public override IBinder OnBind(Intent intent)
        {
            var factory = OnGetViewFactory(intent);
            factory.OnCreate();
            return new FactoryBinder(factory);
        }

        internal sealed class FactoryBinder(IRemoteViewsFactory factory) : Binder
        {
            public IRemoteViewsFactory Factory => factory;
        }

        public interface IRemoteViewsFactory : IJavaObject
        {
            int Count { get; }
            bool HasStableIds { get; }
            RemoteViews LoadingView { get; }
            int ViewTypeCount { get; }
            long GetItemId(int position);
            RemoteViews GetViewAt(int position);
            void OnCreate();
            void OnDataSetChanged();
            void OnDestroy();
        }
    }
}
