// Stands in for Android.Appwidget: the home-screen widgets the user placed (Device.AddWidget) with
// their options and the RemoteViews the app last gave each, and the provider broadcasts.
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Android.Appwidget
{
    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ActionAppwidgetOptionsChanged = "android.appwidget.action.APPWIDGET_UPDATE_OPTIONS";
        public const string ExtraAppwidgetId = "appWidgetId";
        public const string ExtraAppwidgetIds = "appWidgetIds";
        public const string ExtraAppwidgetOptions = "appWidgetOptions";
        public const string OptionAppwidgetMinWidth = "appWidgetMinWidth";
        public const string OptionAppwidgetMaxWidth = "appWidgetMaxWidth";

        internal static readonly AppWidgetManager Instance = new();

        AppWidgetManager()
        {
        }

        public static AppWidgetManager GetInstance(Context context) => Instance;

        static global::Device.Device.Widget Find(int id)
        {
            lock (global::Device.Device.Widgets)
                return global::Device.Device.Widgets.FirstOrDefault(w => w.Id == id);
        }

        public int[] GetAppWidgetIds(ComponentName provider)
        {
            lock (global::Device.Device.Widgets)
                return global::Device.Device.Widgets.Where(w => w.Provider.Equals(provider)).Select(w => w.Id).ToArray();
        }

        public Bundle GetAppWidgetOptions(int appWidgetId) => Find(appWidgetId) is { } w ? new Bundle(w.Options) : new Bundle();

        public void UpdateAppWidget(int appWidgetId, RemoteViews views)
        {
            if (Find(appWidgetId) is { } w)
                w.Views = views;
        }

        /// <summary>Tells the host that a collection view's data changed; the widget keeps the view id until it re-reads.</summary>
        public void NotifyAppWidgetViewDataChanged(int appWidgetId, int viewId)
        {
            if (Find(appWidgetId) is { } w)
                lock (w.ChangedViews)
                    w.ChangedViews.Add(viewId);
        }
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var manager = AppWidgetManager.GetInstance(context);
            // Only the update and options broadcasts reach a callback here; Android's provider
            // also dispatches deleted, enabled, disabled and restored.
            if (intent.Action == AppWidgetManager.ActionAppwidgetUpdate && intent.GetIntArrayExtra(AppWidgetManager.ExtraAppwidgetIds) is { Length: > 0 } ids)
                OnUpdate(context, manager, ids);
            else if (intent.Action == AppWidgetManager.ActionAppwidgetOptionsChanged && intent.HasExtra(AppWidgetManager.ExtraAppwidgetId))
            {
                int id = intent.GetIntExtra(AppWidgetManager.ExtraAppwidgetId, 0);
                // The options come from the manager's stored copy in this stub; Android passes the
                // options extra carried by the intent.
                OnAppWidgetOptionsChanged(context, manager, id, manager.GetAppWidgetOptions(id));
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }

        public virtual void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions) { }
    }
}
