/*
 * Home screen timer widget. The provider builds either a compact play/pause/stop layout or a
 * larger layout with the current timer and a list of tasks, depending on widget width. List rows
 * come from GetViewForTask. On API 31+ they are passed directly as a collection; on older versions
 * they come through StackWidgetService and its factory. Row buttons carry fill-in intents that are
 * merged into one broadcast template for NotificationTimerReceiver.
 */
using Android.Appwidget;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.Core.App;
using MeltaRo;
using Android.Graphics;
using Google.Android.Material.Color;

namespace WorkingHours;

[BroadcastReceiver(Exported = false)]
[IntentFilter(["android.appwidget.action.APPWIDGET_UPDATE"])]
[MetaData("android.appwidget.provider", Resource = "@xml/widget_info")]
internal class TimerControlWidget : AppWidgetProvider
{
    public override void OnUpdate(Context? context, AppWidgetManager? appWidgetManager, int[]? appWidgetIds)
    {
        foreach (var appWidgetId in appWidgetIds!)
        {
            var opts = appWidgetManager!.GetAppWidgetOptions(appWidgetId);
            // Before API 31 the list is backed by StackWidgetService, so its factory is told to
            // reload through OnDataSetChanged. On 31+ the items are rebuilt inside
            // BuildRemoteViews.
            if (!OperatingSystem.IsAndroidVersionAtLeast(31))
                appWidgetManager.NotifyAppWidgetViewDataChanged(appWidgetId, Resource.Id.timerListView);
            appWidgetManager.UpdateAppWidget(appWidgetId, BuildRemoteViews(context!, opts!));
        }
        base.OnUpdate(context, appWidgetManager, appWidgetIds);
    }

    public override void OnAppWidgetOptionsChanged(Context? context, AppWidgetManager? appWidgetManager, int appWidgetId, Bundle? newOptions)
    {
        base.OnAppWidgetOptionsChanged(context, appWidgetManager, appWidgetId, newOptions);
        // Resizing changes the width options that BuildRemoteViews reads, so the widgets are
        // refreshed through Helper.UpdateWidgets.
        Helper.UpdateWidgets();
    }

    private static RemoteViews BuildRemoteViews(Context ctx, Bundle options)
    {
        // Portrait uses the minimum width option and landscape uses the maximum. Below 180 dp the
        // 1x1 layout is chosen; for example, a 150 dp portrait width gives the compact buttons.
        var minCellWidthDp = ctx.Resources!.Configuration!.Orientation == Android.Content.Res.Orientation.Portrait ?
            options.GetInt(AppWidgetManager.OptionAppwidgetMinWidth) : options.GetInt(AppWidgetManager.OptionAppwidgetMaxWidth);
        if (minCellWidthDp < 180)
        {
            var small = new RemoteViews(ctx.PackageName, Resource.Layout.widget_timer_1x1);
            // Play and pause are mutually exclusive, and stop depends only on IsWatchActive. Each
            // button gets a broadcast only when it is visible.
            bool isRunning = DataManager.Current.IsWatchRunning;
            var isWatchActive = DataManager.Current.IsWatchActive;
            small.SetViewVisibility(Resource.Id.btnPause, Tools.SetVisible(isRunning));
            small.SetViewVisibility(Resource.Id.btnPlay, Tools.SetVisible(!isRunning));
            small.SetViewVisibility(Resource.Id.btnStop, Tools.SetVisible(isWatchActive));
            if (isRunning)
                small.SetOnClickPendingIntent(Resource.Id.btnPause, NotificationTimerReceiver.GetPendingIntent(ctx, "pause"));
            else
                small.SetOnClickPendingIntent(Resource.Id.btnPlay, NotificationTimerReceiver.GetPendingIntent(ctx, "start"));
            if (isWatchActive)
                small.SetOnClickPendingIntent(Resource.Id.btnStop, NotificationTimerReceiver.GetPendingIntent(ctx, "stop"));
            return small;
        }
        else
        {
            var large = new RemoteViews(ctx.PackageName, Resource.Layout.widget_timer_2x2);

            // On API 31+ the template must be mutable so that each row's fill-in intent (action
            // and projectId) can be merged into it.
            var flags = OperatingSystem.IsAndroidVersionAtLeast(31) ? PendingIntentFlags.Mutable : 0;
            var intent = PendingIntent.GetBroadcast(ctx, 1, new Intent(ctx, typeof(NotificationTimerReceiver)), flags);
            large.SetPendingIntentTemplate(Resource.Id.timerListView, intent);

            if (OperatingSystem.IsAndroidVersionAtLeast(31))
            {
                // Stable ids use ProjectId, matching GetItemId in the factory used on older
                // versions.
                var builder = new RemoteViews.RemoteCollectionItems.Builder().SetHasStableIds(true);
                var visibleTasks = DatabaseHelper.VisibleProjects;
                foreach (var task in visibleTasks)
                    builder.AddItem(task.ProjectId, GetViewForTask(ctx, task));
                large.SetRemoteAdapter(Resource.Id.timerListView, builder.Build());
            }
            else
            {
                large.SetRemoteAdapter(Resource.Id.timerListView, new Intent(ctx, typeof(StackWidgetService)));
            }

            if (DataManager.Current.IsWatchActive)
            {
                var timerProject = DataManager.CurrentTimerUnit!.Project;
                // The chronometer base is back-dated by the unit's recorded duration, so a unit
                // with 10 minutes shows 10:00 straight away. It ticks only while the watch is
                // running.
                var timerBase = SystemClock.ElapsedRealtime() - (long)DataManager.CurrentTimerUnit.DurationWithTimerRaw.TotalMilliseconds;
                large.SetChronometer(Resource.Id.timer, timerBase, null, DataManager.Current.IsWatchRunning);
                // The timer text and background take the accent roles derived from the project's
                // color.
                var colors = MaterialColors.GetColorRoles((int)timerProject.PlatformColor, false);
                large.SetTextColor(Resource.Id.timer, new Android.Graphics.Color(colors.OnAccent));
                large.SetInt(Resource.Id.timer, "setBackgroundColor", colors.Accent);

                // Tapping the timer opens the unit's detail screen, with the main screen beneath
                // it in the back stack.
                large.SetOnClickPendingIntent(Resource.Id.timer, MainActivity.GetStackBuilder(ctx)
                    .AddNextIntent(WorkUnitActivity.GetIntent(ctx, DataManager.CurrentTimerUnit.WorkUnitId))
                    .GetPendingIntent(0, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable));
            }
            else
            {
                // Without an active timer, the chronometer is stopped, shows a placeholder and
                // loses its tap action.
                large.SetChronometer(Resource.Id.timer, 0, null, false);
                large.SetTextViewText(Resource.Id.timer, "--:--");
                large.SetTextColor(Resource.Id.timer, Android.Graphics.Color.White);
                large.SetInt(Resource.Id.timer, "setBackgroundColor", (int)Android.Graphics.Color.Transparent);
                large.SetOnClickPendingIntent(Resource.Id.timer, null);
            }

            return large;
        }
    }

    /// <summary>
    /// Builds one list row. isOnTask compares the current timer unit's project with this task, so
    /// only that row can show stop, the timer and pause. Each button's fill-in intent carries the
    /// projectId and an action of pause, start or stop.
    /// </summary>
    public static RemoteViews GetViewForTask(Context ctx, Project task)
    {
        var isOnTask = DataManager.CurrentTimerUnit?.ProjectId == task.ProjectId;
        var isRunning = isOnTask && DataManager.Current.IsWatchRunning;
        var isActive = isOnTask && DataManager.Current.IsWatchActive;
        var item = new RemoteViews(ctx.PackageName, Resource.Layout.widget_timer_2x2_item);
        item.SetViewVisibility(Resource.Id.btnPause, Tools.SetVisible(isRunning));
        item.SetViewVisibility(Resource.Id.btnPlay, Tools.SetVisible(!isRunning));
        item.SetViewVisibility(Resource.Id.btnStop, Tools.SetVisible(isActive));
        item.SetViewVisibility(Resource.Id.timer, Tools.SetVisible(isActive));
        item.SetTextViewText(Resource.Id.title, task.Name);
        // Color state lists through RemoteViews need API 31. Older versions set a plain background
        // color instead.
        if (OperatingSystem.IsAndroidVersionAtLeast(31))
            item.SetColorStateList(Resource.Id.rlytColorTreshold, "setBackgroundTintList", task.PlatformColor.ToColorStateList());
        else
            item.SetInt(Resource.Id.rlytColorTreshold, "setBackgroundColor", (int)task.PlatformColor);
        if (isRunning)
            item.SetOnClickFillInIntent(Resource.Id.btnPause, new Intent().PutExtra("projectId", task.ProjectId).SetAction("pause"));
        else
            item.SetOnClickFillInIntent(Resource.Id.btnPlay, new Intent().PutExtra("projectId", task.ProjectId).SetAction("start"));
        if (isActive)
            item.SetOnClickFillInIntent(Resource.Id.btnStop, new Intent().PutExtra("projectId", task.ProjectId).SetAction("stop"));
        // Tapping the row sends the action show only for the task being timed. Other rows send a
        // null action.
        item.SetOnClickFillInIntent(Resource.Id.rlytWhole, new Intent().SetAction(isOnTask ? "show" : null));
        return item;
    }
}

[Service(Permission = "android.permission.BIND_REMOTEVIEWS")]
internal class StackWidgetService : RemoteViewsService
{
    public override IRemoteViewsFactory? OnGetViewFactory(Intent? intent)
    {
        return new StackRemoteViewsFactory();
    }
}

/// <summary>
/// Backs the task list before API 31. OnDataSetChanged copies the visible projects into a snapshot,
/// which Count, GetItemId and GetViewAt then index.
/// </summary>
internal class StackRemoteViewsFactory : Java.Lang.Object, RemoteViewsService.IRemoteViewsFactory
{
    private List<Project> tasks = new();

    public int Count => tasks.Count;

    public bool HasStableIds => true;

    /// <summary>
    /// Returning null lets the default loading view be used.
    /// </summary>
    public RemoteViews LoadingView => null!;

    public int ViewTypeCount => 1;

    public long GetItemId(int position)
    {
        return tasks[position].ProjectId;
    }

    public RemoteViews GetViewAt(int position)
    {
        return TimerControlWidget.GetViewForTask(Application.Context, tasks[position]);
    }

    public void OnCreate()
    {
    }

    public void OnDestroy()
    {
    }

    public void OnDataSetChanged()
    {
        tasks = DatabaseHelper.VisibleProjects.ToList();
    }
}
