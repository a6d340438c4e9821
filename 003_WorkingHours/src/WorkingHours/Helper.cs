/*
 * Connects the app's timer data to Android. It turns the watch state held by DataManager into the
 * ongoing timer notification, launcher shortcuts, widget refreshes and toasts, and it builds the
 * focus-session progress notification. It also shows the startup dialogs and prompts, formats
 * durations, wages, dates and weeks, and checks editor input before saving tasks and tags through
 * DatabaseHelper. Most state lives in Settings and DataManager. The class itself keeps only the
 * shared NotificationManager, a nag flag for the current process and date bounds fixed when the
 * type is first used. After a watch change, ReflectWatchChanges refreshes the shortcuts and then
 * calls UpdatePlatformSpecifics.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.DatePicker;
using Google.Android.Material.Dialog;
using MeltaRo;
using MeltaRo.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Android.Util;

namespace WorkingHours
{
    static class Helper
    {
        /// <summary>
        /// TryAddTask passes this request code to StartActivityForResult, so a result handler can
        /// tell the task editor's result apart from others.
        /// </summary>
        public const int CREATE_TASK_REQUEST_CODE = 27743;
        public const int LOCATION_SETTINGS = 8234;
        /// <summary>
        /// EnsureNotificationChannel creates a channel only when its id is missing. Importance and
        /// vibration set at creation therefore stay with that id.
        /// </summary>
        public const string TIMER_NOTIFICATION_CHANNEL_ID = "my_notification_channel";
        public const string POMODORO_NOTIFICATION_CHANNEL_ID = "pomodoro_channel";
        public const string POMODORO_PROGRESS_NOTIFICATION_CHANNEL_ID = "pomodoro_progress_channel";
        /// <summary>
        /// Separate ids let the timer and focus notifications be posted, replaced and cancelled
        /// independently. Calling Notify again with the same id replaces the earlier notification.
        /// </summary>
        public const int TIMER_NOTIFICATION_ID = 1;
        public const int POMODORO_NOTIFICATION_ID = 2;
        public const int POMODORO_PROGRESS_NOTIFICATION_ID = 3;
        /// <summary>
        /// CheckWhatsNew compares this value with Settings.LastStartupPromptId. It shows the
        /// release dialog only while this value is larger and then stores it, so raising the value
        /// shows the dialog once.
        /// </summary>
        public const int StartupPromptId = 49;
        /// <summary>
        /// Read once from the application context when the class is first used, and shared by every
        /// notification method here.
        /// </summary>
        public static NotificationManager NotificationManager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
        /// <summary>
        /// Set on the first CheckNags call and never reset, so at most one nag is considered per
        /// process.
        /// </summary>
        static bool nagShown;
        /// <summary>
        /// Computed once, when the type initializes, as fifty years either side of that day.
        /// GetDatePickerConstraints uses these bounds when no range limit is requested.
        /// </summary>
        public static DateTime MinDate = DateTime.Today.AddYears(-50);
        public static DateTime MaxDate = DateTime.Today.AddYears(50);
        /// <summary>
        /// Formats one fixed sample duration with each format from 0 to 7 in order. Index i
        /// previews what FormatTimeSpan shows when Settings.TimeSpanFormat is i. The localized
        /// labels are fixed when the class first loads.
        /// </summary>
        public static string[] TimeSpanOptions = Enumerable.Range(0, 8).Select(x => FormatTimeSpan(TimeSpan.FromHours(10.5515), x)).ToArray();

        /// <summary>
        /// Theme 2 follows the night flag in the current system configuration, theme 1 is dark and
        /// any other value is light. UpdateTheme maps the same values to the AppCompat night mode.
        /// </summary>
        public static bool IsDarkTheme
        {
            get
            {
                if (Settings.Theme == 2)
                {
                    return Android.App.Application.Context.Resources.Configuration.UiMode.HasFlag(UiMode.NightYes);
                }
                return Settings.Theme == 1;
            }
        }
        /// <summary>
        /// Shows at most one dialog per call, tried in this order. First come the release notes,
        /// when StartupPromptId is newer than the stored id. Next comes the blocked-background
        /// warning, when enabled and the last recorded background run is more than six hours old.
        /// Otherwise the backup prompt runs, and it has its own 30-day limit.
        /// </summary>
        public static void CheckWhatsNew(Activity activity)
        {
            if (StartupPromptId > Settings.LastStartupPromptId)
            {
                // The id is stored before the dialog appears, so the notes do not repeat.
                // SetCancelable(false) keeps the dialog open until its button is pressed.
                Settings.LastStartupPromptId = StartupPromptId;
                string title = "What's new in version " + AppInfo.VersionString + "?";
                string text = @"• You can now hide tags (just like tasks)
• New tag type to adjust your hourly rate
• Working time adjustment tags can now also be set up as ""variable"" (instead of specifying a fixed value)
• Added more ""variable"" options to add, subtract, multiply or divide custom values with tags
• Using adjustment tags, durations & earnings can now also be negative (e.g. to reduce your overtime)
• Several small bugfixes and improvements";

                new MaterialAlertDialogBuilder(activity).SetTitle(title).SetMessage(text).SetCancelable(false)
                .SetPositiveButton("Cool!", (_, _) => { }).Show();
            }
            else if (Settings.ShowBlockedBackgroundTaskWarning && DateTimeOffset.UtcNow - Settings.LastBackgroundTaskExecution > TimeSpan.FromHours(6))
            {
                // Resetting the timestamp here makes the warning reappear at most every six hours.
                // The neutral button turns the warning off permanently.
                Settings.LastBackgroundTaskExecution = DateTimeOffset.UtcNow;
                new MaterialAlertDialogBuilder(activity).SetTitle(Resource.String.Android_BackgroundTasksBlockedTitle).SetMessage(Resource.String.Android_BackgroundTasksBlockedBody)
                    .SetPositiveButton(Resource.String.Android_BackgroundTasksBlockedDisable, (_, _) => Tools.LaunchBatteryOptimizationIntent(activity)).SetNegativeButton(Resource.String.Android_BackgroundTasksBlockedDismiss)
                    .SetNeutralButton(Resource.String.Android_BackgroundTasksBlockedIgnore, (_, _) => Settings.ShowBlockedBackgroundTaskWarning = false)
                    .Show();
            }
            else
            {
                ShowBackupPromptIfNeeded();
            }
        }
        /// <summary>
        /// Rebuilds the whole set of launcher shortcuts on a background task. "add" is always
        /// included, then "pause" while running or "start" otherwise, and "stop" while active.
        /// SetDynamicShortcuts replaces the earlier set, so outdated entries disappear.
        /// </summary>
        static void UpdateShortcuts()
        {
            Task.Run(() =>
            {
                var context = Android.App.Application.Context;
                // The add shortcut launches a two-intent back stack: the main screen, then the
                // work unit editor. Pressing back from the editor returns to the main screen.
                var shortcuts = new List<ShortcutInfo>()
                {
                    new ShortcutInfo.Builder(context, "add") .SetShortLabel(Localized.L(Resource.String.Icu_Add))
                    .SetIcon(Icon.CreateWithResource(context, Resource.Drawable.notification_start)).SetIntents(TaskStackBuilder.Create(context)
                    .AddNextIntent(MainActivity.GetIntent(context, "foo")).AddNextIntent(new Intent(context, typeof(WorkUnitActivity)).SetAction("foo"))
                    .GetIntents().ToArray())
                    .Build()
                };
                if (DataManager.Current.IsWatchRunning)
                {
                    shortcuts.Add(new ShortcutInfo.Builder(context, "pause").SetShortLabel(Localized.L(Resource.String.Button_PauseWatch))
                    .SetIcon(Icon.CreateWithResource(context, Resource.Drawable.round_pause_white_36))
                    .SetIntent(new Intent(context, typeof(ShortcutActivity)).SetFlags(ActivityFlags.ClearTask).SetAction("pause"))
                    .Build());
                }
                else
                {
                    shortcuts.Add(new ShortcutInfo.Builder(context, "start").SetShortLabel(Localized.L(Resource.String.Button_StartWatch))
                    .SetIcon(Icon.CreateWithResource(context, Resource.Drawable.round_play_arrow_white_36))
                    .SetIntent(new Intent(context, typeof(ShortcutActivity)).SetFlags(ActivityFlags.ClearTask).SetAction("start"))
                    .Build());
                }
                if (DataManager.Current.IsWatchActive)
                {
                    shortcuts.Add(new ShortcutInfo.Builder(context, "stop").SetShortLabel(Localized.L(Resource.String.Button_StopWatch))
                    .SetIcon(Icon.CreateWithResource(context, Resource.Drawable.round_stop_white_36))
                    .SetIntent(new Intent(context, typeof(ShortcutActivity)).SetFlags(ActivityFlags.ClearTask).SetAction("stop"))
                    .Build());
                }
                var manager = (ShortcutManager)context.GetSystemService(Context.ShortcutService);
                manager.SetDynamicShortcuts(shortcuts);
            });
        }
        /// <summary>
        /// When ShowTaskSelectionPopup holds, lists the visible projects with menu ids equal to
        /// their ProjectId, plus one entry with id -1 that opens task creation instead of starting
        /// the watch. Otherwise it starts or resumes the watch directly, without a project choice.
        /// </summary>
        public static void ShowTaskSelection(View anchor)
        {
            if (ShowTaskSelectionPopup)
            {
                var popup = new AndroidX.AppCompat.Widget.PopupMenu(anchor.Context, anchor);
                popup.SetForceShowIcon(true);
                foreach (var project in DatabaseHelper.VisibleProjects)
                {
                    popup.Menu.Add(0, project.ProjectId, 0, project.Name).SetCircleIcon(project.PlatformColor);
                }
                popup.Menu.Add(0, -1, 0, Resource.String.WorkUnit_AddTask).SetIcon(Resource.Drawable.twotone_add_24);
                popup.MenuItemClick += (_, e) =>
                {
                    if (e.Item.ItemId == -1)
                        Helper.TryAddTask();
                    else
                        DataManager.Current.StartWatch(projectId: e.Item.ItemId);
                };
                popup.Show();
            }
            else
            {
                DataManager.Current.StartWatch();
            }
        }
        public static Notification BuildPomodoroNotification(FocusSessionManager mgr)
        {
            var item = mgr.CurrentPomodoro;
            // Breaks get no number. For a session, its list index is divided by 2 when breaks are
            // interleaved and by 1 when the break length is zero. Example with breaks, for the
            // list session, break, session: the second session has index 2, so 2 / 2 + 1 = 2.
            // Without breaks, index 2 gives 3.
            int counter = item.Type == PomodoroItemType.Break ? 0 : (mgr.Pomodoros.IndexOf(item) / (Settings.PomodoroBreakLengthMinutes == 0 ? 1 : 2)) + 1;
            var title = Localized.L(item.Type == PomodoroItemType.Pomodoro ? Resource.String.Pomodoro_Pomodoro : Resource.String.Break) + (item.Type == PomodoroItemType.Pomodoro ? $" ({counter}/{Settings.PomodoroSessionCount - (item.Type == PomodoroItemType.Pomodoro ? 0 : 1)})" : "");
            // The progress bar uses the current item's total and elapsed seconds. The notification
            // is ongoing, shows no timestamp and opens the main screen with the "pomodoro" action.
            var builder = new Notification.Builder(Android.App.Application.Context, POMODORO_PROGRESS_NOTIFICATION_CHANNEL_ID).SetContentIntent(GetLaunchIntent(Android.App.Application.Context, "pomodoro")).SetContentTitle(title).SetSubText(Localized.L(Resource.String.Pomodoro_Pomodoro))
            .SetShowWhen(false).SetOngoing(true).SetContentText(item.RemainingDurationString).SetProgress(item.DurationSeconds, item.RelativeProgressSeconds, false);
            var notificationInfo = mgr.GetNotificationInfo(item);
            // Continue is added only while the manager waits for the user. Request codes 0 and 1
            // keep the two broadcast PendingIntents apart.
            if (mgr.AwaitingUserInteraction)
            {
                builder.AddAction(new Notification.Action.Builder(null, notificationInfo.ContinueButtonText, GetPendingIntent(0, "continueSession")).Build());
            }
            builder.AddAction(new Notification.Action.Builder(null, Localized.L(Resource.String.Action_Cancel), GetPendingIntent(1, "cancelSession")).Build());
            // From API 36 on, with at most ten items, each item becomes one colored segment. A
            // segment's length is the item's duration in seconds and its id is the list index, and
            // the style's progress comes from the current item's ProgressSeconds. Older systems
            // and longer lists keep the plain progress bar with the timer-off icon.
            if (OperatingSystem.IsAndroidVersionAtLeast(36) && mgr.Pomodoros.Count <= 10) // https://developer.android.com/about/versions/16/features/progress-centric-notifications
            {
                var breakSegmentColor = Tools.GetColor("#F29A3A");
                var sessionSegmentColor = Tools.GetColor("#5875F7");
                var style = new Notification.ProgressStyle();
                foreach (var (index, pomodoro) in mgr.Pomodoros.Index())
                {
                    var segment = new Notification.ProgressStyle.Segment(pomodoro.DurationSeconds).SetId(index).SetColor(pomodoro.Type == PomodoroItemType.Break ? breakSegmentColor : sessionSegmentColor);
                    style.AddProgressSegment(segment);
                }
                builder.SetSmallIcon(mgr.CurrentPomodoro.Type == PomodoroItemType.Break ? Resource.Drawable.notification_pomodoro_break : Resource.Drawable.notification_pomodoro_session);
                builder.SetShortCriticalText(item.RemainingDurationString);
                builder.SetStyle(style.SetProgress(mgr.CurrentPomodoro.ProgressSeconds));
                // Extra key read by the system as a request to promote this ongoing notification.
                builder.Extras.PutBoolean("android.requestPromotedOngoing", true);
            }
            else
            {
                builder.SetSmallIcon(Resource.Drawable.notification_timer_off);
            }
            return builder.Build();

        }
        /// <summary>
        /// Builds the MainActivity back stack for the given action and wraps it as an immutable
        /// PendingIntent with request code 2.
        /// </summary>
        public static PendingIntent GetLaunchIntent(Context ctx, string action = null)
        {
            return MainActivity.GetStackBuilder(ctx, action).GetPendingIntent(2, PendingIntentFlags.Immutable);
        }
        /// <summary>
        /// The notification id doubles as the PendingIntent request code. The broadcast goes to
        /// NotificationPublisher with the given action string.
        /// </summary>
        public static PendingIntent GetPendingIntent(int notificationId, string action)
        {
            var intent = new Intent(Android.App.Application.Context, typeof(NotificationPublisher)).SetAction(action);
            return PendingIntent.GetBroadcast(Android.App.Application.Context, notificationId, intent, PendingIntentFlags.Immutable);
        }
        /// <summary>
        /// Records the refresh time first, because CheckDayChange compares it with today. When
        /// ShouldCancelNotification holds, the method only cancels the timer notification.
        /// Otherwise it builds a custom view, with control buttons and two chronometers while a
        /// timer is active or a single start label while idle. It posts the view under
        /// TIMER_NOTIFICATION_ID, replacing the previous notification.
        /// </summary>
        public static void SetupNotifications()
        {
            Settings.LastNotificationRefresh = DateTimeOffset.UtcNow;
            if (ShouldCancelNotification)
            {
                NotificationManager.Cancel(TIMER_NOTIFICATION_ID);
                return;
            }
            EnsureNotificationChannel(TIMER_NOTIFICATION_CHANNEL_ID, Resource.String.Timer);
            bool isRunning = DataManager.Current.IsWatchRunning;
            bool isActive = DataManager.Current.IsWatchActive;
            var context = Android.App.Application.Context;
            var remoteViews = new RemoteViews(context.PackageName, Resource.Layout.TimerNotification);
            remoteViews.SetViewVisibility(Resource.Id.notificationShownStartButton, isActive.SetVisible());
            remoteViews.SetViewVisibility(Resource.Id.notificationShownPauseButton, isActive.SetVisible());
            remoteViews.SetViewVisibility(Resource.Id.notificationHiddenStart, (!isActive).SetVisible());
            remoteViews.SetViewVisibility(Resource.Id.notificationShownStopButton, isActive.SetVisible());
            remoteViews.SetViewVisibility(Resource.Id.notificationShownPause, isRunning.SetVisible());
            remoteViews.SetViewVisibility(Resource.Id.notificationShownPlay, (!isRunning).SetVisible());
            if (isActive)
            {
                remoteViews.SetOnClickPendingIntent(Resource.Id.notificationShownStopButton, NotificationTimerReceiver.GetPendingIntent(context, "stop"));
                // A chronometer shows the time elapsed since its base, so subtracting the logged
                // duration from the boot clock makes it start at that duration. Example: 90 logged
                // minutes put the base 5,400,000 ms in the past, so it shows 1:30:00. It keeps
                // counting only while running.
                remoteViews.SetChronometer(Resource.Id.notificationShownTasksTimer, Android.OS.SystemClock.ElapsedRealtime() - (long)DataManager.CurrentTimerUnit.DurationWithTimerRaw.TotalMilliseconds, null, isRunning);
                remoteViews.SetChronometer(Resource.Id.notificationShownDayTimer, Android.OS.SystemClock.ElapsedRealtime() - (long)DataManager.GetDurationToday().TotalMilliseconds, null, isRunning);
            }
            else
            {
                // The idle label is empty while running. It shows the plain start text when
                // nothing was logged today, and otherwise the start text filled with today's
                // formatted total.
                var day = isRunning ? TimeSpan.Zero : DataManager.GetDurationToday();
                var title = isRunning ? "" : day == TimeSpan.Zero ? Localized.L(Resource.String.StartTimer) : string.Format(Localized.L(Resource.String.StartTimerTimeSpan), FormatTimeSpan(day));
                remoteViews.SetTextViewText(Resource.Id.notificationHiddenStart, title);
            }
            // Only the visible one of pause and play gets a click intent, matching the visibility
            // set above.
            if (isRunning)
            {
                remoteViews.SetOnClickPendingIntent(Resource.Id.notificationShownPause, NotificationTimerReceiver.GetPendingIntent(context, "pause"));
            }
            else
            {
                remoteViews.SetOnClickPendingIntent(Resource.Id.notificationShownPlay, NotificationTimerReceiver.GetPendingIntent(context, "start"));
            }
            // The sub text and accent color come from the timer unit's project, or from the
            // default project when there is no timer unit.
            var task = DataManager.CurrentTimerUnit?.Project ?? DatabaseHelper.GetDefaultProject();
            NotificationManager.Notify(TIMER_NOTIFICATION_ID,
                new Notification.Builder(context, TIMER_NOTIFICATION_CHANNEL_ID).SetContentIntent(GetLaunchIntent(context))
                .SetSmallIcon(isActive ? isRunning ? Resource.Drawable.notification_timer_on : Resource.Drawable.notification_timer_pause : Resource.Drawable.notification_timer_off).
                SetStyle(new Notification.DecoratedCustomViewStyle()).SetShowWhen(false).SetCustomContentView(remoteViews).SetSubText(task.Name).SetColor((int)task.PlatformColor).Build());
        }
        public static void TintDrawable(this Android.Widget.Button button, string color)
        {
            button.CompoundDrawableTintList = color.GetColor().ToColorStateList();
        }
        public static void EnsurePomodoroNotificationChannel()
        {
            EnsureNotificationChannel(POMODORO_NOTIFICATION_CHANNEL_ID, Resource.String.Pomodoro_Pomodoro);
        }
        public static void EnsurePomodoroProgressNotificationChannel()
        {
            EnsureNotificationChannel(POMODORO_PROGRESS_NOTIFICATION_CHANNEL_ID, Resource.String.Pomodoro_Pomodoro);
        }
        /// <summary>
        /// Does nothing when the channel already exists, so importance and vibration apply only at
        /// first creation. The focus alert channel gets high importance and a vibration pattern of
        /// alternating wait and vibrate milliseconds, starting with a wait. Every channel created
        /// here has no sound.
        /// </summary>
        static void EnsureNotificationChannel(string channelId, int nameId)
        {
            if (NotificationManager.GetNotificationChannel(channelId) != null)
            {
                return;
            }
            var importance = channelId == POMODORO_NOTIFICATION_CHANNEL_ID ? NotificationImportance.High : NotificationImportance.Default;
            var channel = new NotificationChannel(channelId, Localized.L(nameId), importance);
            if (channelId == POMODORO_NOTIFICATION_CHANNEL_ID)
            {
                channel.SetVibrationPattern([0, 300, 150, 150, 150, 150]);
            }
            channel.SetSound(null, null);
            NotificationManager.CreateNotificationChannel(channel);
        }
        /// <summary>
        /// Asks every placed TimerControlWidget to redraw by sending the standard widget update
        /// broadcast with all of their ids.
        /// </summary>
        public static void UpdateWidgets()
        {
            var context = Android.App.Application.Context;
            var me = new ComponentName(context, Java.Lang.Class.FromType(typeof(TimerControlWidget)));
            var widgetIds = AppWidgetManager.GetInstance(context).GetAppWidgetIds(me);
            context.SendBroadcast(new Intent(context, typeof(TimerControlWidget)).SetAction(AppWidgetManager.ActionAppwidgetUpdate).PutExtra("appWidgetIds", widgetIds));
        }

        /// <summary>
        /// A custom-value tag first asks for a value in a dialog and is added to the given units
        /// only when the dialog's callback fires. Other tags are added at once.
        /// </summary>
        public static void AddTag(List<WorkUnit> workUnits, Tag tag, AndroidX.Fragment.App.FragmentManager fragManager)
        {
            if (tag.IsCustomValueTag)
            {
                var dialog = AddCustomValueDialog.GetInstance(tag, (val) =>
                {
                    DatabaseHelper.AddToWorkUnits(tag, workUnits, val);
                });
                dialog.ShowAllowStateLoss(fragManager, "customVal");
            }
            else
            {
                DatabaseHelper.AddToWorkUnits(tag, workUnits);
            }
        }
        /// <summary>
        /// Theme 0 forces light, theme 1 forces dark and any other value follows the system.
        /// </summary>
        public static void UpdateTheme()
        {
            var mode = AppCompatDelegate.ModeNightFollowSystem;
            if (Settings.Theme == 0)
            {
                mode = AppCompatDelegate.ModeNightNo;
            }
            else if (Settings.Theme == 1)
            {
                mode = AppCompatDelegate.ModeNightYes;
            }
            AppCompatDelegate.DefaultNightMode = mode;
        }
        /// <summary>
        /// Without the pro flag, five or more tasks block creation and show the upgrade prompt
        /// instead. Otherwise the task editor opens for a result; with no running activity, nothing
        /// opens.
        /// </summary>
        public static void TryAddTask()
        {
            if (IapHelper.IsProVersion == false && DatabaseHelper.Projects.Count >= 5)
            {
                IapHelper.ShowMaxTasksPrompt();
                return;
            }
            Tools.RunningActivity?.StartActivityForResult(new Intent(Tools.RunningActivity, typeof(TaskActivity)), CREATE_TASK_REQUEST_CODE);
        }
        public static void SetCircleIcon(this IMenuItem menuItem, Android.Graphics.Color color)
        {
            menuItem.SetIcon(Resource.Drawable.round_lens_24).SetIconTintList(color.ToColorStateList());
        }
        public static void SetCircleIcon(this ImageView imageView, Android.Graphics.Color color)
        {
            imageView.SetImageResource(Resource.Drawable.round_lens_24);
            imageView.SetColorFilter(color);
        }
        /// <summary>
        /// .NET counts Sunday as 0, while the calendar constants used by the picker count Sunday as
        /// 1, hence the +1. With limitRange, the picker spans only the dates that have work units;
        /// otherwise it uses the fixed bounds of fifty years either side.
        /// </summary>
        public static CalendarConstraints GetDatePickerConstraints(bool limitRange)
        {
            var constraints = new CalendarConstraints.Builder().SetFirstDayOfWeek((int)Settings.FirstDayOfWeek + 1)
                .SetStart(Tools.ToAndroidMillis(limitRange ? DatabaseHelper.GetMinWorkUnitDate() : MinDate))
                .SetEnd(Tools.ToAndroidMillis(limitRange ? DatabaseHelper.GetMaxWorkUnitDate() : MaxDate));
            return constraints.Build();
        }
        public static string DefaultCurrencySymbol
        {
            get { return System.Globalization.RegionInfo.CurrentRegion.CurrencySymbol; }
        }
        /// <summary>
        /// A new list is built on every read, so each label reflects the language at call time.
        /// Each entry pairs a sort type with its localized label.
        /// </summary>
        public static List<Tuple<SortType, string>> SortOptions
        {
            get
            {
                return new List<Tuple<SortType, string>>()
                {
                    Tuple.Create(SortType.NameAscending, Localized.L("Sort_AtoZ")),
                    Tuple.Create(SortType.NameDescending, Localized.L("Sort_ZtoA")),
                    Tuple.Create(SortType.DateAscending, Localized.L("Sort_OldToNew")),
                    Tuple.Create(SortType.DateDescending, Localized.L("Sort_NewToOld")),
                    Tuple.Create(SortType.MostRecentlyUsed, Localized.L("Sort_MostRecentlyUsed")),
                    Tuple.Create(SortType.Color, Localized.L("Color")),
                    Tuple.Create(SortType.Visibility, Localized.L("Sort_Visibility")),
                    Tuple.Create(SortType.Custom, Localized.L("Chart_Custom"))
                };
            }
        }
        public static TimeSpan MinTimeSpan(this TimeSpan v1, TimeSpan v2)
        {
            return v1 < v2 ? v1 : v2;
        }
        public static TimeSpan MaxTimeSpan(TimeSpan v1, TimeSpan v2)
        {
            return v1 > v2 ? v1 : v2;
        }
        public static DateTime MinDateTime(DateTime v1, DateTime v2)
        {
            return v1 < v2 ? v1 : v2;
        }
        public static DateTime MaxDateTime(DateTime v1, DateTime v2)
        {
            return v1 > v2 ? v1 : v2;
        }
        /// <summary>
        /// In formats 0 to 5, a negative span prints as a minus followed by the absolute value.
        /// Formats 6 and 7 keep the sign inside the number. Unknown formats fall back to
        /// TimeSpan.ToString.
        /// </summary>
        public static string FormatTimeSpan(this TimeSpan ts, int? formatOverride = null)
        {
            var format = formatOverride ?? Settings.TimeSpanFormat;
            switch (format)
            {
                case 0: // Hours, Minutes and Seconds, hide seconds if not needed
                case 1: // Hours, Minutes and Seconds, show seconds always
                {
                    var list = new List<string>();
                    if (ts < TimeSpan.Zero)
                    {
                        list.Add("-");
                        ts = ts.Duration();
                    }
                    // Hours come from TotalHours cut to an integer, so spans longer than a day do
                    // not wrap: 26 h 5 min prints 26 hours, not 2. Example for 1 h 30 min 5 s:
                    // format 0 prints only the hour and minute parts, while format 1 adds the 5
                    // seconds.
                    if (ts.TotalHours >= 1)
                        list.Add((int)ts.TotalHours + " " + Localized.L("HoursAbbreviation"));
                    if (ts.Minutes > 0)
                        list.Add(ts.Minutes + " " + Localized.L("MinutesAbbreviation"));
                    // A seconds part appears when nothing else was added, so 45 s, or zero, still
                    // prints seconds. In format 1 it also appears whenever the seconds are
                    // nonzero.
                    if (list.Count == 0 || (format == 1 && ts.Seconds > 0))
                        list.Add(ts.Seconds + " " + Localized.L("SecondsAbbreviation"));
                    return string.Join(' ', list);
                }
                case 2: // Hours, Minutes and Seconds, hide seconds if not needed (compact)
                case 3: // Hours, Minutes and Seconds, show seconds always (compact)
                {
                    var list = new List<string>();
                    if (ts < TimeSpan.Zero)
                    {
                        list.Add("-");
                        ts = ts.Duration();
                    }
                    // Same rules as above with fixed letters. For 1 h 30 min 5 s, format 2 gives
                    // "1h 30m" and format 3 gives "1h 30m 5s". A negative span becomes "- 1h 30m",
                    // because the minus is its own joined item.
                    if (ts.TotalHours >= 1)
                        list.Add((int)ts.TotalHours + "h");
                    if (ts.Minutes > 0)
                        list.Add(ts.Minutes + "m");
                    if (list.Count == 0 || (format == 3 && ts.Seconds > 0))
                        list.Add(ts.Seconds + "s");
                    return string.Join(' ', list);
                }
                case 4: // Hour:Minute
                case 5: // Hour:Minute:Second
                {
                    // Example: 26 h 5 min gives "26:05" in format 4 and "26:05:00" in format 5.
                    // Minus five minutes gives "-00:05".
                    var prefix = ts < TimeSpan.Zero ? "-" : "";
                    if (format is 4 or 5)
                        ts = ts.Duration();
                    return format switch
                    {
                        4 => $"{prefix}{(int)ts.TotalHours:00}:{ts.Minutes:00}",
                        5 => $"{prefix}{(int)ts.TotalHours:00}:{ts.Minutes:00}:{ts.Seconds:00}",
                        _ => ts.ToString(),
                    };
                }
                case 6: // Hours in Decimal Notation
                {
                    // "0.0#" keeps one or two decimals, using the culture's decimal separator. 1 h
                    // 30 min gives "1.5", 1 h 15 min gives "1.25" and 2 h gives "2.0".
                    return ts.TotalHours.ToString("0.0#", Tools.CurrentCulture);
                }
                case 7: // Total Minutes
                {
                    // "N0" rounds to whole minutes with group separators. 1 h 30 min 40 s is 90.67
                    // minutes, so it prints 91 plus the minutes abbreviation.
                    return ts.TotalMinutes.ToString("N0", Tools.CurrentCulture) + " " + Localized.L("MinutesAbbreviation");
                }
                default:
                {
                    return ts.ToString();
                }
            }
        }
        /// <summary>
        /// Returns empty text when the list has items, and the filter message when a filter hides
        /// everything. Otherwise the localized text needs at least three '|'-separated parts. The
        /// play icon goes between the first two, and a full-width plus sign goes between the second
        /// and third.
        /// </summary>
        public static string GetNoWorkUnitsText(string playIcon)
        {
            if (ListManager.List.Count > 0) return "";
            if (ListManager.FilterActive) return Localized.L("NoItemInFilter");
            var list = Localized.L("NoWorkUnits").Split('|');
            return $"{list[0]}{playIcon}{list[1]}＋{list[2]}";
        }
        public static string GetNoTagsText()
        {
            // The localized text needs at least two '|'-separated parts, and the full-width plus
            // sign goes between them.
            var list = Localized.L("NoTags").Split('|');
            return list[0] + "＋" + list[1];
        }
        /// <summary>
        /// Asks only when a running timer's unit is over ten hours long and the app was closed
        /// between four hours and seven days ago. Confirming stops the watch at the local closing
        /// time. The message adds the date when the closing day was not today.
        /// </summary>
        public static void CheckRunningTimer()
        {
            if(DataManager.Current.IsWatchRunning && DataManager.CurrentTimerUnit != null && DataManager.CurrentTimerUnit.DurationWithTimer > TimeSpan.FromHours(10) && DateTime.UtcNow - Settings.AppClosedTime < TimeSpan.FromDays(7) && DateTime.UtcNow - Settings.AppClosedTime > TimeSpan.FromHours(4))
            {
                var closedTime = Settings.AppClosedTime.ToLocalTime();
                var timeString = FormatTime(closedTime) + (closedTime.Date != DateTime.Today ? " (" + FormatDate(closedTime) + ")" : "");
                Tools.ShowDialog(Localized.L("Action_Stop"), Localized.L("Cancel"), string.Format(Localized.L("TimerStillRunningBody"), timeString), Localized.L("TimerStillRunning"), () => {
                    DataManager.Current.StopWatch(time: closedTime, saveNavigationState: true);
                });
            }
        }
        /// <summary>
        /// Sums the wages per project currency and joins the non-zero sums with commas. Groups that
        /// sum to zero drop out, because FormatWage returns empty text for them.
        /// </summary>
        public static string GetWageSumFormatted(IEnumerable<WorkUnit> workUnits)
        {
            return string.Join(", ",
                workUnits.GroupBy(x => x.Project.Currency).Select(x => FormatWage(x.Sum(y => y.Wage), x.Key)).Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// Collects the distinct currencies of entries that earned something, from either work
        /// units or chart data, and drops an empty currency. Example: two currencies are joined as
        /// "A/B", and no currency at all gives the current region's symbol.
        /// </summary>
        public static string GetCurrency(IEnumerable<object> listEntries)
        {
            List<string> currencies = [];
            if (listEntries is IEnumerable<WorkUnit> workUnits)
            {
                currencies = [.. workUnits.Where(x => x.Wage > 0).Select(x => x.Project.Currency).Distinct()];
            }
            else if (listEntries is IEnumerable<DiagramData> diagramData)
            {
                currencies = [.. diagramData.Where(x => x.AnalyticsInfo.Currency != null && x.Days.Sum(y => y.Earnings) > 0).Select(x => x.AnalyticsInfo.Currency).Distinct()];
            }
            currencies.Remove("");
            return currencies.Count == 0 ? DefaultCurrencySymbol : string.Join('/', currencies);
        }
        public static string FormatWage(double wage, string currency, bool allowZeroWage = false, string format = null)
        {
            if (wage == 0 && !allowZeroWage)
            {
                return "";
            }
            // Works on a clone, so setting the currency symbol leaves the shared culture
            // unchanged. Zero gives empty text unless allowZeroWage is set. The default format
            // "C2" shows two decimals.
            System.Globalization.CultureInfo currFmt = (System.Globalization.CultureInfo)Tools.CurrentCulture.Clone();
            currFmt.NumberFormat.CurrencySymbol = currency;
            return wage.ToString(format ?? "C2", currFmt);
        }
        public static string FormatTime(this DateTime ts)
        {
            // DateTime.MinValue prints the localized "now" text instead of a time.
            return ts == DateTime.MinValue ? Localized.L("Now") : Tools.ToShortTimeStringFixed(ts);
        }
        public static string FormatDateWithWeekday(this DateTime dt)
        {
            return Tools.GetAbbreviatedDayName(dt) + ", " + FormatDate(dt.Date);
        }
        public static string FormatDate(DateTime dt)
        {
            return Tools.ToMediumDateStringFixed(dt);
        }
        public static bool TryParseTagTaskValue(string str, out double val)
        {
            return Tools.TryParse(str, true, out val);
        }
        /// <summary>
        /// Steps back to the configured first day of the week and drops the time of day. Example
        /// with Monday first: Wednesday gives (7 + 3 − 1) % 7 = 2 days back, and Sunday gives (7 +
        /// 0 − 1) % 7 = 6 days back. The +7 keeps the remainder non-negative.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime dt)
        {
            return dt.AddDays(-1 * ((7 + (dt.DayOfWeek - Settings.FirstDayOfWeek)) % 7)).Date;
        }
        /// <summary>
        /// Derives start, pause or stop from the watch state and refreshes the shortcuts. It shows
        /// a toast only when allowNotifications is set and the app is not open, then updates the
        /// notification, widgets and sorting.
        /// </summary>
        public static void ReflectWatchChanges(WorkUnit changedUnit = null, bool allowNotifications = true)
        {
            var watchAction = DataManager.Current.IsWatchRunning ? WatchAction.Start : DataManager.Current.IsPaused ? WatchAction.Pause : WatchAction.Stop;
            UpdateShortcuts();
            if (allowNotifications && !Tools.IsAppOpen)
            {
                if (watchAction == WatchAction.Start)
                {
                    Tools.ShowToast(Localized.L("WorkStarted"));
                }
                else if (watchAction == WatchAction.Pause)
                {
                    Tools.ShowToast(Localized.L("WorkPaused"));
                }
                else if (watchAction == WatchAction.Stop)
                {
                    Tools.ShowToast(Localized.L("WorkStopped"));
                }
            }
            UpdatePlatformSpecifics();
        }
        /// <summary>
        /// Most-recently-used sorting depends on what was just used. When that sort is active,
        /// tasks and tags are therefore re-sorted after each watch change.
        /// </summary>
        public static void UpdatePlatformSpecifics()
        {
            SetupNotifications();
            UpdateWidgets();
            if (DatabaseHelper.TaskSorting == SortType.MostRecentlyUsed)
            {
                DatabaseHelper.SortTasks();
            }
            if (DatabaseHelper.TagSorting == SortType.MostRecentlyUsed)
            {
                DatabaseHelper.SortTags();
            }
        }
        /// <summary>
        /// Checks the prompts in a fixed order and shows at most the first match. The review prompt
        /// needs five starts and five days, the cross-platform prompt nine starts and the more-apps
        /// prompt 25 starts. The unasked review needs 14 starts and 14 days.
        /// </summary>
        public static void CheckNags()
        {
            if (nagShown) return;
            nagShown = true;
            var installationDays = InstallationDateHelper.DaysSinceInstallation;
            if (Settings.StartupCount >= 5 && installationDays >= 5 && !Settings.ReviewPromptShown && !Settings.RatingGiven)
            {
                Tools.ShowReviewPrompt(installationDays);
            }
            else if (!Settings.CrossPlatformPromptShown && Settings.StartupCount >= 9)
            {
                // The flag is stored before the sync check, so when sync is on this prompt is
                // skipped for good rather than postponed.
                Settings.CrossPlatformPromptShown = true;
                if (Settings.SyncMode == SyncMode.Disabled)
                {
                    Tools.ShowDialog(Localized.L("LetMeSee"), Localized.L("NotNow"), Localized.L("Android_UWPPromptBody"), Localized.L("Android_UWPPromptHeader"), CrossPlatformLinkClicked);
                }
            }
            else if (!Settings.MoreAppsShown && Settings.StartupCount >= 25)
            {
                Tools.ShowMoreAppsPrompt();
            }
            else if (!Settings.UnaskedReviewPromptShown && !Settings.RatingGiven && Settings.StartupCount >= 14 && installationDays >= 14)
            {
                Tools.ShowUnaskedReviewPrompt();
            }
        }
        /// <summary>
        /// Shows only when sync is disabled and the last prompt is at least 30 days old. The time
        /// is stored before the dialog appears, so dismissing it also waits 30 days. Confirming
        /// opens the settings with the "sync" action.
        /// </summary>
        private static void ShowBackupPromptIfNeeded()
        {
            if (DateTimeOffset.UtcNow - Settings.LastBackupPromptShown < TimeSpan.FromDays(30) || Settings.SyncMode != SyncMode.Disabled)
            {
                return;
            }
            Settings.LastBackupPromptShown = DateTimeOffset.UtcNow;
            Tools.ShowDialog(Localized.L("EnableCloudSync"), Localized.L("NotNow"), Localized.L("BackupPromptMessage"), Localized.L("Attention"), () => {
                var activity = Tools.RunningActivity;
                activity?.StartActivity(new Intent(activity, typeof(SettingsActivity)).SetAction("sync"));
            }, null, null, DialogDestructive.Cancel);
        }
        /// <summary>
        /// Records the click in Settings before the page is opened.
        /// </summary>
        public static void CrossPlatformLinkClicked()
        {
            Settings.CrossPromoLinkClicked = true;
            Tools.LaunchUri("https://timetracker.example");
        }
        /// <summary>
        /// Custom-value tags are left out because adding them needs a value entered through
        /// AddTag's dialog. Tags already on the task are excluded by id.
        /// </summary>
        public static IEnumerable<Tag> TagsToAddToTask(Project task)
        {
            return DatabaseHelper.VisibleTags.ExceptBy(task.Tags, x => x.TagId).Where(x => !x.IsCustomValueTag);
        }
        /// <summary>
        /// Unknown values fall back to one minute in both directions, so this method and
        /// MinutesToRoundingGranularity round-trip only for the listed sizes.
        /// </summary>
        public static int RoundingGranularityToMinutes(RoundingGranularity roundingGranularity)
        {
            return roundingGranularity switch
            {
                RoundingGranularity._1Min => 1,
                RoundingGranularity._5Min => 5,
                RoundingGranularity._6Min => 6,
                RoundingGranularity._10Min => 10,
                RoundingGranularity._12Min => 12,
                RoundingGranularity._15Min => 15,
                RoundingGranularity._30Min => 30,
                RoundingGranularity._60Min => 60,
                _ => 1,
            };
        }
        public static int MinutesToRoundingGranularity(int minutes)
        {
            return minutes switch
            {
                1 => (int)RoundingGranularity._1Min,
                5 => (int)RoundingGranularity._5Min,
                6 => (int)RoundingGranularity._6Min,
                10 => (int)RoundingGranularity._10Min,
                12 => (int)RoundingGranularity._12Min,
                15 => (int)RoundingGranularity._15Min,
                30 => (int)RoundingGranularity._30Min,
                60 => (int)RoundingGranularity._60Min,
                _ => (int)RoundingGranularity._1Min,
            };
        }
        /// <summary>
        /// roundTo must be positive. Example, 47 min rounded to 15: Up gives ceil(3.13) × 15 = 60,
        /// while Nearest and Down give 45. Nearest uses Math.Round's default round-half-to-even
        /// rule, so 37.5 min is 2.5 → 2 → 30 min, while 52.5 min is 3.5 → 4 → 60 min.
        /// </summary>
        public static TimeSpan RoundDurationToMinutes(TimeSpan duration, int roundTo, RoundingType roundingType)
        {
            return roundingType switch
            {
                RoundingType.Up => TimeSpan.FromMinutes(Math.Ceiling(duration.TotalMinutes / roundTo) * roundTo),
                RoundingType.Nearest => TimeSpan.FromMinutes(Math.Round(duration.TotalMinutes / roundTo) * roundTo),
                RoundingType.Down => TimeSpan.FromMinutes(Math.Floor(duration.TotalMinutes / roundTo) * roundTo),
                _ => duration,
            };
        }
        /// <summary>
        /// Switches task sorting to Custom and rewrites the sort indexes in one transaction. It
        /// assumes each item's sort index equals its list position. Example, moving 1 to 3: item 1
        /// gets index 3, and items 2 and 3 shift to 1 and 2. The in-memory list moves only
        /// afterwards, because the loops read positions from the unmoved list.
        /// </summary>
        public static void MoveTaskInList(int fromPosition, int toPosition)
        {
            var items = DatabaseHelper.Projects;
            DatabaseHelper.RunInTransaction(() =>
            {
                DatabaseHelper.UpdateTaskSorting(SortType.Custom);
                DatabaseHelper.SetTaskSortIndex(items[fromPosition], toPosition);
                if (fromPosition < toPosition)
                {
                    for (int i = fromPosition + 1; i <= toPosition; i++)
                    {
                        DatabaseHelper.SetTaskSortIndex(items[i], i - 1);
                    }
                }
                else
                {
                    for (int i = fromPosition - 1; i >= toPosition; i--)
                    {
                        DatabaseHelper.SetTaskSortIndex(items[i], i + 1);
                    }
                }
            });
            items.Move(fromPosition, toPosition);
        }
        /// <summary>
        /// Same algorithm as MoveTaskInList, applied to tags and tag sorting.
        /// </summary>
        public static void MoveTagInList(int fromPosition, int toPosition)
        {
            var items = DatabaseHelper.Tags;
            DatabaseHelper.RunInTransaction(() =>
            {
                DatabaseHelper.UpdateTagSorting(SortType.Custom);
                DatabaseHelper.SetTagSortIndex(items[fromPosition], toPosition);
                if (fromPosition < toPosition)
                {
                    for (int i = fromPosition + 1; i <= toPosition; i++)
                    {
                        DatabaseHelper.SetTagSortIndex(items[i], i - 1);
                    }
                }
                else
                {
                    for (int i = fromPosition - 1; i >= toPosition; i--)
                    {
                        DatabaseHelper.SetTagSortIndex(items[i], i + 1);
                    }
                }
            });
            items.Move(fromPosition, toPosition);
        }
        /// <summary>
        /// While paused, starting the watch resumes it without offering a choice. The popup also
        /// needs the setting turned on and more than one visible project.
        /// </summary>
        public static bool ShowTaskSelectionPopup
        {
            get { return !DataManager.Current.IsPaused && Settings.ShowTaskSelection && DatabaseHelper.VisibleProjects.Count() > 1; }
        }
        public static void ConfirmDelete(string body, Action callback)
        {
            Tools.ConfirmDelete(Localized.L("Delete"), body, Localized.L("Attention"), callback);
        }
        public static void ConfirmImport(Action callback)
        {
            Tools.ShowDialog(Localized.L("Continue"), Localized.L("Cancel"), Localized.L("ReplaceDatabaseConfirmation"), Localized.L("AreYouSure"), callback);
        }
        /// <summary>
        /// Confirming resets the database and then shows a success toast.
        /// </summary>
        public static void ShowResetDatabasePrompt()
        {
            Tools.ConfirmDelete(Localized.L("Reset"), Localized.L("DeleteDatabaseConfirmation"), Localized.L("AreYouSure"), () => {
                DatabaseHelper.ResetDatabase();
                Tools.ShowToast(Localized.L("ResetSuccess"));
            });
        }
        /// <summary>
        /// The toast and the restart follow only if applying the new database completes without
        /// throwing.
        /// </summary>
        public static async Task ImportDatabase(Stream inputStream)
        {
            await DatabaseHelper.ApplyNewDatabase(inputStream, false, default);
            Tools.ShowToast(Localized.L("ImportSuccess"));
            App.Restart();
        }
        /// <summary>
        /// The idle label shows today's total, and some notification modes depend on the weekday.
        /// The notification is therefore rebuilt when the last refresh fell on an earlier local
        /// day.
        /// </summary>
        public static void CheckDayChange()
        {
            var lastChange = Settings.LastNotificationRefresh.ToLocalTime();
            if (lastChange.Date != DateTime.Today)
            {
                SetupNotifications();
            }
        }
        public static bool ShouldCancelNotification
        {
            get
            {
                // Never always hides it. OnWeekdays hides on weekends. OnWorkdays hides until
                // something was worked today or the watch runs. WhenActive hides while no timer is
                // active. Any other value always shows the notification.
                return Settings.NotificationMode switch
                {
                    "Never" => true,
                    "OnWeekdays" => DateTime.Today.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday,
                    "OnWorkdays" => !DataManager.Current.IsWatchRunning && !DataManager.HasWorkedToday,
                    "WhenActive" => !DataManager.Current.IsWatchActive,
                    _ => false,
                };
            }
        }

        /// <summary>
        /// Returns without saving when the task object is stored but no longer in the project list,
        /// or when an existing task has no changes. New tasks always get saved. The tag comparison
        /// is order-sensitive.
        /// </summary>
        public static void TrySaveTask(Project task, string name, string details, string hourlyRate, string newColor, string currency, bool defaultTask, bool hidden, bool lumpSum, List<Tag> initialTags, System.Action callback = null)
        {
            if (task.ExistsInDatabase && !DatabaseHelper.Projects.Contains(task)) return;
            // A negative parsed rate is stored as 0.
            _ = TryParseTagTaskValue(hourlyRate, out double hourly);
            hourly = System.Math.Max(hourly, 0);
            var changed = task.Color != newColor || defaultTask != task.IsDefaultProject || task.Name != name || task.Currency != currency || task.HourlyRate != hourly || task.Details != details
                || task.Hidden != hidden || task.IsLumpSum != lumpSum || !System.Linq.Enumerable.SequenceEqual(initialTags, task.Tags);
            if (task.ExistsInDatabase && !changed) return;
            // A task cannot be hidden while the running timer unit belongs to it; in that case the
            // flag is stored as false.
            task.Hidden = hidden && DataManager.CurrentTimerUnit?.Project != task;
            task.Name = name;
            task.Details = details ?? "";
            task.Currency = currency;
            task.HourlyRate = hourly;
            task.IsLumpSum = lumpSum;
            task.Color = newColor;
            DatabaseHelper.AddUpdateProject(task);
            // Marks this task as the default through the setting. Both the old and the new default
            // then raise IsDefaultProject change notices.
            if (defaultTask && !task.IsDefaultProject)
            {
                var oldDefaultTask = DatabaseHelper.GetDefaultProject();
                DatabaseHelper.UpdateSetting(nameof(Settings.DefaultProjectId), task.ProjectId.ToString());
                oldDefaultTask.NotifyChanged(nameof(oldDefaultTask.IsDefaultProject));
                task.NotifyChanged(nameof(task.IsDefaultProject));
            }
            callback?.Invoke();
        }
        /// <summary>
        /// Takes the single stored adjustment value from the field that fits the tag type and
        /// combines the type and subtype into one code. It saves only when the tag is new or
        /// something differs.
        /// </summary>
        public static void TrySaveTag(Tag tag, TagType type, int adjustmentType, string title, string details, string color, bool autoAssign, bool hidden, int overtimeType, int roundingType, int customValueType, int roundingGranularity, TimeSpan workTimeAdjustment, string earningsAdjustment, string overtimeAdjustment, List<Project> initialTasks, System.Action callback = null)
        {
            if (tag.ExistsInDatabase && !DatabaseHelper.Tags.Contains(tag)) return;
            _ = TryParseTagTaskValue(earningsAdjustment, out double earnings);
            _ = TryParseTagTaskValue(overtimeAdjustment, out double overtime);

            double adjustmentValue = 0;
            if (type == TagType.AdjustWorkTime)
            {
                // Adjustment types 0 to 2 store the duration in minutes, so 1 h 30 min gives 90.
                // Higher types read the number typed in the earnings field.
                if (adjustmentType < 3) // fixed value options
                {
                    adjustmentValue = workTimeAdjustment.TotalMinutes;
                }
                else // variable value options
                {
                    adjustmentValue = earnings;
                }
            }
            else if (type is TagType.AdjustEarnings or TagType.AdjustHourlyRate)
                adjustmentValue = earnings;
            else if (type == TagType.Overtime)
                adjustmentValue = overtime;
            else if (type == TagType.RoundWorkTime)
                adjustmentValue = RoundingGranularityToMinutes((RoundingGranularity)roundingGranularity);

            // Picks the subtype that fits the main type: the overtime, rounding or custom-value
            // kind, or otherwise the adjustment type.
            int newType = Tag.ConvertToType((int)type, type == TagType.Overtime ? overtimeType : type == TagType.RoundWorkTime ? roundingType : type == TagType.CustomValue ? customValueType : adjustmentType);
            var changed = tag.Color != color || newType != tag.Type || hidden != tag.Hidden || title != tag.Value || details != tag.Details || adjustmentValue != tag.AdjustmentValue
                || tag.AutoAssign != autoAssign || !System.Linq.Enumerable.SequenceEqual(initialTasks, tag.Projects);
            // && binds tighter than ||, so a negative value aborts the save even for new or
            // changed tags.
            if (tag.ExistsInDatabase && !changed || adjustmentValue < 0)
                return;

            // This runs after the change check. A zero entered with adjustment type 4 is therefore
            // compared as 0 but stored as 1.
            if ((type is TagType.AdjustEarnings or TagType.AdjustHourlyRate or TagType.AdjustWorkTime) && adjustmentValue == 0 && adjustmentType == 4)
            {
                adjustmentValue = 1;
            }

            tag.Value = title;
            tag.Details = details ?? "";
            tag.AdjustmentValue = adjustmentValue;
            tag.Type = newType;
            tag.Color = color;
            tag.AutoAssign = autoAssign;
            tag.Hidden = hidden;
            DatabaseHelper.AddUpdateTag(tag);
            callback?.Invoke();
        }
        /// <summary>
        /// Linear scan that returns the first matching index, or -1 when nothing matches.
        /// </summary>
        public static int FindIndex<T>(this IList<T> collection, Func<T, bool> predicate)
        {
            for (int i = 0; i < collection.Count; ++i)
            {
                if (predicate(collection[i])) return i;
            }
            return -1;
        }
        /// <summary>
        /// When the stored export tag is no longer in the list, resets the setting to -1 and
        /// returns index 0.
        /// </summary>
        public static int GetExportTagIndex(List<Tag> tags)
        {
            int position = tags.FindIndex(x => x.TagId == Settings.ExportTagId);
            if (position == -1)
            {
                Settings.ExportTagId = -1;
                return 0;
            }
            return position;
        }

        /// <summary>
        /// The warning appears only when no export tag was set before and a non-zero index is
        /// picked; its confirm button runs the callback. In every other case the callback runs at
        /// once.
        /// </summary>
        public static void ExportTagChanged(int selectedIndex, Action callback)
        {
            if (Settings.ExportTagId != -1 || selectedIndex == 0)
            {
                callback();
            }
            else
            {
                Tools.ConfirmDelete(Localized.L("Ok"), Localized.L("TagAfterExportWarning"), Localized.L("Attention"), callback);
            }
        }
    }
}
