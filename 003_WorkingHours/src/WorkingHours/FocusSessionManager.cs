/*
 * Runs a cycle of alternating focus and break items whose ends are offsets in seconds from one
 * stored start time, Settings.PomodoroStarted, which is zero when idle. Together with the saved
 * item index, it lets Init rebuild the items and restore progress after a restart. Start records
 * that time and sets alarms, and a one-second timer then calls CheckProgress. CheckProgress
 * measures elapsed time, advances items, mirrors them onto DataManager's watch when syncing is on
 * and posts notifications. Without auto-start each item halts at its end until ContinueTimer; Stop
 * clears the stored state, cancels alarms and calls Init again.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using System.Collections.ObjectModel;
using Android.Media;
using Color = Android.Graphics.Color;
using System.Timers;
using System.Threading.Tasks;
using MeltaRo;
using Android.OS;

namespace WorkingHours;

/// <summary>
/// PomodoroTimer logic
/// </summary>
internal sealed class FocusSessionManager : ObservableBase
{
    /// <summary>
    /// Indicates, whether Pomodoro feature is active
    /// </summary>
    public bool IsActive => Settings.PomodoroStarted != 0;

    /// <summary>
    /// Indicates, whether Player is in Pomodoro session
    /// </summary>
    public bool PomodoroActive => IsActive && CurrentPomodoro.Type == PomodoroItemType.Pomodoro;

    /// <summary>
    /// Indicates, whether Player is in Pomodoro break
    /// </summary>
    public bool BreakActive => IsActive && CurrentPomodoro.Type == PomodoroItemType.Break;

    public bool IsStopped => !IsActive;

    public string ContinueText => GetNotificationInfo(CurrentPomodoro).ContinueButtonText;

    /// <summary>
    /// True when CheckProgress has held progress at exactly the item's end to wait for the user;
    /// Init then leaves the timer off, and ContinueTimer may proceed.
    /// </summary>
    public bool AwaitingUserInteraction => CurrentPomodoro.ProgressSeconds == CurrentPomodoro.MaximumSeconds;

    public ObservableCollection<PomodoroItem> Pomodoros { get; set; } = new ObservableCollection<PomodoroItem>();

    public PomodoroItem CurrentPomodoro { get; set; }

    public NotificationManager NotificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
    Android.App.AlarmManager AlarmManager = (Android.App.AlarmManager)Application.Context.GetSystemService(Context.AlarmService);

    SoundPool soundPool;
    int soundId;

    static FocusSessionManager Instance;

    /// <summary>
    /// Gets the singleton instance of the FocusSessionManager
    /// </summary>
    public static FocusSessionManager Current => Instance ??= new FocusSessionManager();

    System.Timers.Timer timer = new System.Timers.Timer(1000);


    public FocusSessionManager()
    {
        timer.Elapsed += (s, e) =>
        {
            // System.Timers raises Elapsed on a pool thread each second, so CheckProgress, which
            // updates bound items and notifications, is passed through Tools.RunOnUiThread.
            Tools.RunOnUiThread(() => { CheckProgress(); });
        };

        Init();
    }

    /// <summary>
    /// Builds the Pomodoro items and restores the current state
    /// </summary>
    public void Init()
    {
        // Init runs again on every Stop, so the pool and its alert sample are made only once.
        if(soundPool == null)
        {
            soundPool = new SoundPool.Builder().Build();

            soundId = soundPool.Load(Application.Context, Resource.Raw.alert, 1);
        }

        // calculate pomodoro slicing
        int start = 0;
        int end = 0;
        int delta = 0;

        if (Settings.PomodoroStarted > 0)
        {
            // Seconds since the stored start, used to restore progress after a restart; it stays 0
            // when no cycle runs.
            delta = (int)(DateTimeOffset.Now.ToUnixTimeSeconds() - Settings.PomodoroStarted);
        }

        Pomodoros.Clear();
        // Builds count*2-1 alternating slots with cumulative ends: 2 sessions of 25 minutes with
        // 5-minute breaks end at 1500, 1800 and 3300 seconds. With 0-minute breaks the break slot
        // is skipped, giving 1500 and 3000.
        for (int i = 0; i < Settings.PomodoroSessionCount * 2 - 1; i++)
        {
            var type = i % 2 == 0 ? PomodoroItemType.Pomodoro : PomodoroItemType.Break;
            if (type == PomodoroItemType.Break && Settings.PomodoroBreakLengthMinutes == 0)
            {
                continue;
            }

            end += (int)((type == PomodoroItemType.Pomodoro ? Settings.PomodoroLengthMinutes : Settings.PomodoroBreakLengthMinutes) * 60);

            // When the loop index is past the saved index, the item gets its own start as progress
            // and reads as not begun. The rest get the elapsed delta, on the same cycle-relative
            // scale that CheckProgress uses.
            Pomodoros.Add(
                new PomodoroItem(
                    type,
                    start,
                    end,
                    Settings.PomodoroCurrentIndex < i ? start : delta));

            start = end;
        }

        

       

        CurrentPomodoro = Pomodoros[Settings.PomodoroCurrentIndex];

        RaisePropertyChanged("");
        CheckProgress();
        if (Settings.PomodoroStarted != 0)
        {
            FocusSessionService.StartForegroundService();

            if (!AwaitingUserInteraction)
            {
                timer.Start();
            }
        }
    }

    public void EnsureCorrectState()
    {
        if (IsActive && !DataManager.Current.IsWatchActive)
        {
            Stop(true);
        }
    }

    /// <summary>
    /// Starts the Pomodoro session.
    /// </summary>
    public void Start()
    {
        Settings.PomodoroStarted = DateTimeOffset.Now.ToUnixTimeSeconds();

        Helper.EnsurePomodoroProgressNotificationChannel();
        Helper.EnsurePomodoroNotificationChannel();

        FocusSessionService.StartForegroundService();

        // With auto-start, items advance unattended, so every end alarm is set now; otherwise only
        // the current one is set, and ContinueTimer sets each next one.
        if (Settings.PomodoroAutoStart)
        {
            foreach (var item in Pomodoros)
            {
                ScheduleNotification(item);
            }
        }
        else
        {
            ScheduleNotification(CurrentPomodoro);
        }

        CheckProgress();
        RaisePropertyChanged("");
        timer.Start();
    }

    /// <summary>
    /// Continues with the next item after the user confirmed it
    /// </summary>
    public void ContinueTimer()
    {
        if(!AwaitingUserInteraction)
        {
            return;
        }

        // The start is moved back just past the current item's end, so CheckProgress moves on to
        // the next item, whose progress starts from zero.
        Settings.PomodoroStarted = DateTimeOffset.Now.ToUnixTimeSeconds() - CurrentPomodoro.MaximumSeconds - 1;

        // Passing true skips the halt branch, so the item advances even without auto-start.
        CheckProgress(true);
        timer.Start();
        NotificationManager.Cancel(Helper.POMODORO_NOTIFICATION_ID);
        ScheduleNotification(CurrentPomodoro);
    }

    /// <summary>
    /// Stops the pomodoro session.
    /// </summary>
    public void Stop(bool syncTimers = true, DateTime? time = null, bool clearNotifications = true)
    {
        // Kept because the alarm times cancelled below were computed from it before it is zeroed.
        var started = Settings.PomodoroStarted;
        if (started == 0)
        {
            return;
        }

        // The stored state is cleared before Init so the rebuild starts from index 0 with no
        // progress, and before the timer stops, so that stopping does not stop this session again.
        Settings.PomodoroStarted = 0;
        Settings.PomodoroCurrentIndex = 0;
        if (Settings.PomodoroSyncWithTimer && syncTimers)
        {
            DataManager.Current.StopWatch(isLocationStop: false, isInBackground: true, time: time);
        }

        if (clearNotifications)
        {
            NotificationManager.Cancel(Helper.POMODORO_NOTIFICATION_ID); // cancel notification
            for (int i = 0; i < Pomodoros.Count; i++) // cancel scheduled notifications
            {
                // Rebuilds the arguments ScheduleNotification used for item i: code 2+i and the
                // time string. For example, start 1000 and end 1500 give 2497000.
                AlarmManager.Cancel(Helper.GetPendingIntent(2 + i, $"{(started + Pomodoros[i].MaximumSeconds - 3) * 1000}"));
            }
        }

        FocusSessionService.StartForegroundService();


        timer.Stop();
        Init();
    }

    /// <summary>
    /// Measures progress, may halt or advance the current item, refreshes the progress notification
    /// and, near an item's end, queues its alert. _continue forces the advance past a halt.
    /// </summary>
    private void CheckProgress(bool _continue = false)
    {
        if(Settings.PomodoroStarted == 0)
        {
            return;
        }

        // Seconds since the cycle's start, truncated and compared with the item's cumulative end:
        // 1523.8 seconds after the start it reads 1523.
        CurrentPomodoro.ProgressSeconds = (int)((DateTimeOffset.Now.ToUnixTimeMilliseconds() / 1000d) - Settings.PomodoroStarted);


        // pause if next Pomodoro is scheduled
        if (CurrentPomodoro.ProgressSeconds > CurrentPomodoro.MaximumSeconds && !_continue && Settings.PomodoroCurrentIndex < Pomodoros.Count - 1)
        {
            // Without auto-start, progress is held at the end and ticking stops. Since progress
            // then only equals the end, the advance below waits for ContinueTimer. The last item
            // never halts here.
            if (!Settings.PomodoroAutoStart)
            {
                // pause player
                CurrentPomodoro.ProgressSeconds = CurrentPomodoro.MaximumSeconds;
                RaisePropertyChanged("AwaitingUserInteraction");
                timer.Stop();
            }
            
        }

        CurrentPomodoro.RaisePropertyChanged("ProgressSeconds");
        CurrentPomodoro.RaisePropertyChanged("RemainingDurationString");
        NotificationManager.Notify(Helper.POMODORO_PROGRESS_NOTIFICATION_ID, Helper.BuildPomodoroNotification(this));

        if (CurrentPomodoro.ProgressSeconds > CurrentPomodoro.MaximumSeconds)
        {
            // The item's exact end in local time, so watch changes and the final stop are dated at
            // the boundary rather than at the later tick.
            var time = DateTimeOffset.FromUnixTimeSeconds(Settings.PomodoroStarted).AddSeconds(CurrentPomodoro.MaximumSeconds).ToLocalTime().DateTime;

            if (++Settings.PomodoroCurrentIndex < Pomodoros.Count)
            {
                CurrentPomodoro = Pomodoros[Settings.PomodoroCurrentIndex];

                if (Settings.PomodoroSyncWithTimer)
                {
                    if (CurrentPomodoro.Type == PomodoroItemType.Pomodoro && !DataManager.Current.IsWatchRunning)
                    {
                        DataManager.Current.StartWatch(time: time);
                    }
                    else if (CurrentPomodoro.Type == PomodoroItemType.Break && !DataManager.Current.IsPaused)
                    {
                        DataManager.Current.PauseWatch(time);
                    }
                }

                RaisePropertyChanged("");
                // Recursion catches up several ended items. With auto-start, ends at 1500, 1800
                // and 3300, and 2000 seconds elapsed, index 0 moves to 1, then to 2, where
                // counting continues.
                CheckProgress();
                return;
            }
            else
            {
                // After the last item the notifications are kept, so its completion alert stays
                // visible.
                Stop(time: time, clearNotifications: false);
            }
        }
        else if (!(CurrentPomodoro.AlertScheduled) && CurrentPomodoro.ProgressSeconds + 2 > CurrentPomodoro.MaximumSeconds)
        {
            // The alert is queued once, about two seconds ahead; the flag stops later ticks from
            // queuing it again.
            var item = CurrentPomodoro;
            
            item.AlertScheduled = true;
            var info = GetNotificationInfo(item);

            Task.Run(async () =>
            {
                // Waits out the remaining seconds so the alert lands on the boundary; with none
                // left it posts at once.
                var delta = item.MaximumSeconds - item.ProgressSeconds;

                if (delta > 0)
                {
                    await Task.Delay(TimeSpan.FromSeconds(delta)).ConfigureAwait(false);
                }


                Helper.EnsurePomodoroNotificationChannel();

                // Times out after 20 seconds only when the cycle is complete or auto-starting,
                // since otherwise the user still has to press Continue.
                var notification = new AndroidX.Core.App.NotificationCompat.Builder(Application.Context, Helper.POMODORO_NOTIFICATION_CHANNEL_ID)
                           .SetContentIntent(Helper.GetLaunchIntent(Application.Context, "pomodoro"))
                           .SetColor(Tools.GetColor("#5875F7"))
                           .SetSmallIcon(Resource.Drawable.baseline_timer_24)
                           .SetTimeoutAfter(info.NotificationId == "complete" || Settings.PomodoroAutoStart ? 20 * 1000 : 0)
                           .SetContentTitle(info.Heading)
                           .SetContentText(info.Text)
                           .SetAutoCancel(true);

                notification.SetLargeIcon(Tools.GetBitmap(info.NotificationId switch
                {
                    "complete" => Resource.Drawable.victory,
                    "break" => Resource.Drawable.coffee,
                    "pomodoro" => Resource.Drawable.meditation,
                    _ => throw new NotImplementedException()
                }));

                // The final alert has no actions; otherwise Cancel shows, and Continue shows only
                // in manual mode. Action codes 0 and 1 stay apart from the alarm codes, which
                // start at 2.
                if (info.NotificationId != "complete")
                {
                    if(!Settings.PomodoroAutoStart)
                    {
                        notification.AddAction(new AndroidX.Core.App.NotificationCompat.Action(0, info.ContinueButtonText, Helper.GetPendingIntent(0, "continueSession")));
                    }

                    notification.AddAction(new AndroidX.Core.App.NotificationCompat.Action(0, App.GetString(Resource.String.cancel), Helper.GetPendingIntent(1, "cancelSession")));
                }

                NotificationManager.Notify(Helper.POMODORO_NOTIFICATION_ID, notification.Build());



                if (Settings.PomodoroNotificationSound != 0)
                {
                    PlaySoundAlert();
                }
            });
        }
    }

    /// <summary>
    /// Schedule notification for specified Pomodoro item
    /// </summary>
    public void ScheduleNotification(PomodoroItem item)
    {
        // Unix milliseconds: a start of 1000 and an item end of 1500 give (1000+1500-3)*1000 =
        // 2497000.
        long timeInMillis = (Settings.PomodoroStarted + item.MaximumSeconds - 3) * 1000; // -3 seconds to create delay between alert and actual event

        var intent = Helper.GetPendingIntent(2 + Pomodoros.IndexOf(item), $"{timeInMillis}");


        AlarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, timeInMillis, intent);
    }

    /// <summary>
    /// Play a sound
    /// </summary>
    public void PlaySoundAlert()
    {
        soundPool.Play(soundId, 1, 1, 0, 0, 1);
    }


    /// <summary>
    /// The heading names what finished, and the text and id name what follows. After a focus item
    /// the next is a break only if breaks have a length, and the last list item gives id complete.
    /// </summary>
    public PomodoroNotification GetNotificationInfo(PomodoroItem item)
    {
        var nextType = item.Type == PomodoroItemType.Pomodoro && Settings.PomodoroBreakLengthMinutes > 0 ? PomodoroItemType.Break : PomodoroItemType.Pomodoro; // if we have breaks
        var isLast = Pomodoros.Last() == item;

        return new PomodoroNotification
        {
            Heading = App.GetString(item.Type == PomodoroItemType.Break ? "Pomodoro_BreakFinished" : "Pomodoro_PomodoroFinished"),
            Text = App.GetString(isLast ? "Pomodoro_AllFinished" : (nextType == PomodoroItemType.Break ? "Pomodoro_BreakNext" : "Pomodoro_PomodoroNext")),
            NotificationId = isLast ? "complete" : (nextType == PomodoroItemType.Break ? "break" : "pomodoro"),
            NextItemType = nextType
        };
    }
}
