// The device's home screen and notification shade: the posted notifications (listed, their content,
// actions and custom views tapped), the widgets the user placed (drawn from their RemoteViews, with
// collections filled by the RemoteViewsService they name, as the launcher binds it) and the app's
// dynamic shortcuts, which the launcher keeps in DEVICE_DIR/shortcuts.json.
using System.Text;
using System.Text.Json.Nodes;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Uri = Android.Net.Uri;

namespace Device
{
    public static partial class Device
    {
        static readonly List<(Intent Intent, RemoteViewsService.IRemoteViewsFactory Factory)> factories = new();
        static (string Dir, List<ShortcutInfo> List) shortcuts;

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<RemoteViews, View> applied = new();

        /// <summary>The views of a notification or widget, applied once per update, as the shade and the launcher do
        /// (a stopped chronometer keeps the time it showed).</summary>
        static View Applied(RemoteViews views) => applied.GetValue(views, v => v.Apply(Application, null));

        /// <summary>The notification shade: each notification's id, title and text, the views of its custom layout and its actions.</summary>
        static void NotificationsCommand() => Print(Main.Invoke(() =>
        {
            var sb = new StringBuilder("== notifications ==\n");
            List<KeyValuePair<int, Notification>> posted;
            lock (Notifications)
                posted = Notifications.OrderBy(p => p.Key).ToList();
            foreach (var (id, n) in posted)
            {
                sb.Append($"{id}: {n.Title} - {n.Text}\n");
                if (n.ContentView != null)
                    Describe(Applied(n.ContentView), sb, "  ");
                foreach (var a in n.Actions)
                    sb.Append($"  action: \"{a.Title}\"\n");
            }
            return sb.ToString().TrimEnd('\n');
        }));

        /// <summary>The user taps a notification: its content, an action by title, or a view of its custom layout by id.</summary>
        static void TapNotification(int id, string target)
        {
            Notification n;
            lock (Notifications)
                Notifications.TryGetValue(id, out n);
            if (n == null)
                throw new CommandException("no notification " + id);
            if (target == null)
            {
                (n.ContentIntent ?? throw new CommandException($"notification {id} opens nothing")).Send();
                if (n.Flags.HasFlag(NotificationFlags.AutoCancel))
                    lock (Notifications)
                        Notifications.Remove(id);
            }
            else if (n.Actions.FirstOrDefault(a => string.Equals(a.Title, target, StringComparison.OrdinalIgnoreCase)) is { } action)
                action.ActionIntent.Send();
            else
            {
                int viewId = IdOf(target);
                var view = viewId == 0 || n.ContentView == null ? null : Shown(Applied(n.ContentView)).FirstOrDefault(v => v.Id == viewId);
                Visible(view ?? throw new CommandException($"notification {id} has no {target}")).PerformClick();
            }
        }

        /// <summary>Binds the RemoteViewsService the intent names and keeps its factory, which loads its data when new
        /// (OnDataSetChanged), as the widget host does; null when the app has no such service.</summary>
        static RemoteViewsService.IRemoteViewsFactory Factory(Intent intent)
        {
            lock (factories)
                if (factories.FirstOrDefault(f => f.Intent.FilterEquals(intent)).Factory is { } bound)
                    return bound;
            if (Find(intent.Component, typeof(ServiceAttribute)) is not { } c)
                return null;
            var service = (Service)Activator.CreateInstance(c.Type, true);
            service.Attach(Application);
            service.OnCreate();
            var factory = ((RemoteViewsService.FactoryBinder)service.OnBind(intent)).Factory;
            factory.OnDataSetChanged();
            lock (factories)
                factories.Add((new Intent(intent), factory));
            return factory;
        }

        /// <summary>The widget as the launcher draws it: its RemoteViews applied, collections filled by their factories,
        /// which first re-read their data where the app said it changed.</summary>
        static View Render(Widget w)
        {
            RemoteViews.FactoryFor = Factory;
            int[] changed;
            lock (w.ChangedViews)
            {
                changed = w.ChangedViews.ToArray();
                w.ChangedViews.Clear();
            }
            if (w.Views == null)
                return null;
            foreach (var id in changed)
                if (w.Views.AdapterIntent(id) is { } intent)
                    lock (factories)
                        factories.FirstOrDefault(f => f.Intent.FilterEquals(intent)).Factory?.OnDataSetChanged();
            var root = Applied(w.Views);
            void Fill(View v)
            {
                if (v is ListView list)
                    list.Rows();
                else if (v is ViewGroup g)
                    for (int i = 0; i < g.ChildCount; i++)
                        Fill(g.GetChildAt(i));
            }
            Fill(root);
            return root;
        }

        /// <summary>The home screen: the widgets the user placed.</summary>
        static void DescribeHome(StringBuilder sb)
        {
            sb.Append("== home screen ==\n");
            List<Widget> placed;
            lock (Widgets)
                placed = Widgets.ToList();
            foreach (var w in placed)
            {
                sb.Append($"widget {w.Id}: {w.Provider.ClassName.Split('.')[^1]} {w.Options.GetInt(AppWidgetManager.OptionAppwidgetMinWidth)} dp\n");
                Describe(Render(w), sb, "  ");
            }
        }

        /// <summary>The user goes to the home screen and places the app's widget, at a width in dp.</summary>
        static void AddWidgetCommand(int widthDp)
        {
            var provider = Components.FirstOrDefault(c => typeof(AppWidgetProvider).IsAssignableFrom(c.Type)) ?? throw new CommandException("the app has no widget");
            Home();
            AddWidget(provider.Type, widthDp);
        }

        /// <summary>The user taps a view of a widget on the home screen, or of one of its collection's rows.</summary>
        static void TapWidget(string[] words)
        {
            if (words.Length is < 2 or > 3)
                throw new CommandException("widget tap ID VIEW [ROW]");
            int id = Number(words[0]);
            string view = words[1];
            int? row = words.Length > 2 ? Number(words[2]) : null;
            Widget w;
            lock (Widgets)
                w = Widgets.FirstOrDefault(x => x.Id == id) ?? throw new CommandException("no widget " + id);
            Home();
            var root = Render(w) ?? throw new CommandException($"widget {id} shows nothing");
            if (row is { } n)
                root = (FirstOf<AdapterView>(root) ?? throw new CommandException($"widget {id} has no list")).GetChildAt(n) ?? throw new CommandException($"widget {id} has no row {n}");
            int viewId = IdOf(view);
            Visible((viewId == 0 ? null : Shown(root).FirstOrDefault(v => v.Id == viewId)) ?? throw new CommandException($"{view} is not on widget {id}")).PerformClick();
        }

        /// <summary>The app's dynamic shortcuts, as the launcher keeps them.</summary>
        internal static List<ShortcutInfo> Shortcuts
        {
            get
            {
                lock (kept)
                {
                    var file = Path.Combine(Dir, "shortcuts.json");
                    if (shortcuts.Dir != Dir)
                        shortcuts = (Dir, !File.Exists(file) ? new() : JsonNode.Parse(File.ReadAllText(file))!.AsArray().Select(s =>
                            new ShortcutInfo.Builder(null, (string)s["id"]).SetShortLabel((string)s["label"]).SetIntents(s["intents"]!.AsArray().Select(ReadIntent).ToArray()).Build()).ToList());
                    return shortcuts.List.ToList();
                }
            }
            set
            {
                lock (kept)
                {
                    shortcuts = (Dir, value.ToList());
                    File.WriteAllText(Path.Combine(Folder(""), "shortcuts.json"), new JsonArray(value.Select(s => (JsonNode)new JsonObject
                    {
                        ["id"] = s.Id,
                        ["label"] = s.ShortLabel,
                        ["intents"] = new JsonArray(s.Intents.Select(WriteIntent).ToArray()),
                    }).ToArray()).ToJsonString());
                }
            }
        }

        /// <summary>An intent as the launcher keeps it; extras of the kinds a persistable bundle holds.</summary>
        static JsonNode WriteIntent(Intent i)
        {
            var extras = new JsonObject();
            foreach (var (key, value) in i.Extras?.map ?? [])
                if (value is string or int or long or bool or int[])
                    extras[key] = new JsonArray(value.GetType().Name, System.Text.Json.JsonSerializer.SerializeToNode(value));
            return new JsonObject
            {
                ["action"] = i.Action,
                ["data"] = i.DataString,
                ["type"] = i.Type,
                ["flags"] = (int)i.Flags,
                ["component"] = i.Component?.ClassName,
                ["package"] = i.Package,
                ["categories"] = i.Categories == null ? null : new JsonArray(i.Categories.Select(c => (JsonNode)c).ToArray()),
                ["extras"] = extras,
            };
        }

        static Intent ReadIntent(JsonNode j)
        {
            var i = new Intent((string)j["action"]).SetFlags((ActivityFlags)(int)j["flags"]).SetPackage((string)j["package"]);
            if ((string)j["data"] is { } data)
                i.SetData(Uri.Parse(data));
            else if ((string)j["type"] is { } type)
                i.SetType(type);
            if ((string)j["component"] is { } component)
                i.SetComponent(new ComponentName(PackageName, component));
            foreach (var c in j["categories"]?.AsArray() ?? [])
                i.AddCategory((string)c);
            var extras = new Android.OS.Bundle();
            foreach (var (key, e) in j["extras"]!.AsObject())
                extras.Put(key, (string)e![0] switch
                {
                    "String" => (object)(string)e[1],
                    "Int32" => (int)e[1],
                    "Int64" => (long)e[1],
                    "Boolean" => (bool)e[1],
                    _ => e[1]!.AsArray().Select(x => (int)x).ToArray(),
                });
            if (extras.Size() > 0)
                i.PutExtras(extras);
            return i;
        }

        /// <summary>The launcher's list of the app's shortcuts (a long press on its icon).</summary>
        static void ShortcutsCommand() => Print("shortcuts: " + string.Join(", ", Shortcuts.Select(s => $"{s.Id} \"{s.ShortLabel}\"")));

        /// <summary>The user picks a shortcut: its intents start, the first in a new task, as the launcher starts them.</summary>
        static void ShortcutCommand(string id)
        {
            var s = Shortcuts.FirstOrDefault(s => s.Id == id) ?? throw new CommandException("no shortcut " + id);
            var intents = s.Intents.Select(i => new Intent(i)).ToArray();
            intents[0].AddFlags(ActivityFlags.NewTask);
            StartActivities(intents);
        }
    }
}
