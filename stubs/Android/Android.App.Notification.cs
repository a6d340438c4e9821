// Stands in for the notifications and deferred intents of Android.App: Notification with its
// builder, channels and the NotificationManager (the device keeps the posted ones), PendingIntent,
// AlarmManager (the device keeps the alarms and fires them when due) and TaskStackBuilder.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;

namespace Android.App
{
    [Flags]
    public enum NotificationFlags
    {
        OngoingEvent = 2,
        AutoCancel = 16,
    }

    public class Notification : Java.Lang.Object, IParcelable
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";
        public const string ExtraSubText = "android.subText";

        public Bundle Extras { get; } = new();
        public PendingIntent ContentIntent { get; set; }
        public Action[] Actions { get; set; } = [];
        public string ChannelId { get; private set; }
        public int Icon { get; set; }
        public int Color { get; set; }
        public NotificationFlags Flags { get; set; }
        public RemoteViews ContentView { get; set; }
        public long TimeoutAfter { get; private set; }
        internal Style style;
        internal Bitmap largeIcon;
        internal string shortCriticalText;

        internal string Title => Extras.GetString(ExtraTitle) ?? Extras.GetString(ExtraSubText);
        internal string Text => Extras.GetString(ExtraText);

        public class Builder(Context context, string channelId) : Java.Lang.Object
        {
            readonly Notification n = new() { ChannelId = channelId };

            public Bundle Extras => n.Extras;

            public Builder SetContentTitle(string title) { n.Extras.PutString(ExtraTitle, title); return this; }
            public Builder SetContentText(string text) { n.Extras.PutString(ExtraText, text); return this; }
            public Builder SetSubText(string text) { n.Extras.PutString(ExtraSubText, text); return this; }
            public Builder SetSmallIcon(int icon) { n.Icon = icon; return this; }
            public Builder SetLargeIcon(Bitmap b) { n.largeIcon = b; return this; }
            public Builder SetColor(int argb) { n.Color = argb; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetShowWhen(bool show) { n.Extras.PutBoolean("android.showWhen", show); return this; }
            public Builder SetOngoing(bool ongoing) => Flag(NotificationFlags.OngoingEvent, ongoing);
            public Builder SetAutoCancel(bool autoCancel) => Flag(NotificationFlags.AutoCancel, autoCancel);
            public Builder SetTimeoutAfter(long durationMs) { n.TimeoutAfter = durationMs; return this; }
            public Builder SetCustomContentView(RemoteViews contentView) { n.ContentView = contentView; return this; }
            public Builder SetStyle(Style style) { n.style = style; return this; }
            public Builder SetShortCriticalText(string text) { n.shortCriticalText = text; return this; }
            public Builder AddAction(Action action) { n.Actions = [.. n.Actions, action]; return this; }

            public Builder SetProgress(int max, int progress, bool indeterminate)
            {
                n.Extras.PutInt("android.progressMax", max);
                n.Extras.PutInt("android.progress", progress);
                n.Extras.PutBoolean("android.progressIndeterminate", indeterminate);
                return this;
            }

            Builder Flag(NotificationFlags flag, bool on)
            {
                n.Flags = on ? n.Flags | flag : n.Flags & ~flag;
                return this;
            }

            public Notification Build() => n;
        }

        public class Action : Java.Lang.Object
        {
            public string Title { get; private set; }
            public PendingIntent ActionIntent { get; private set; }
            public Icon Icon { get; private set; }

            public class Builder(Icon icon, string title, PendingIntent intent) : Java.Lang.Object
            {
                public Action Build() => new() { Icon = icon, Title = title, ActionIntent = intent };
            }
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class DecoratedCustomViewStyle : Style
        {
        }

        public class ProgressStyle : Style
        {
            public List<Segment> Segments { get; } = new();
            public int Progress { get; private set; }

            public ProgressStyle AddProgressSegment(Segment segment) { Segments.Add(segment); return this; }
            public ProgressStyle SetProgress(int progress) { Progress = progress; return this; }

            public sealed class Segment(int length) : Java.Lang.Object
            {
                public int Length => length;
                public int Id { get; private set; }
                public int Color { get; private set; }

                public Segment SetId(int id) { Id = id; return this; }
                public Segment SetColor(int color) { Color = color; return this; }
            }
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
    }

    public class NotificationChannel(string id, string name, NotificationImportance importance) : Java.Lang.Object
    {
        public string Id => id;
        public string Name => name;
        public NotificationImportance Importance => importance;
        public Android.Net.Uri Sound { get; private set; }
        public long[] VibrationPattern { get; private set; }

        /// <summary>
        /// The audio attributes are dropped here; Android keeps them with the channel's sound.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
        public void SetVibrationPattern(long[] vibrationPattern) => VibrationPattern = vibrationPattern;
    }

    /// <summary>Posts to the device's notification shade (Device.Notifications) unless the user turned notifications
    /// off; a new or changed one prints "notification: TITLE - TEXT" (a custom view's subtext as its title), a cancelled one
    /// "notification cancelled: TITLE".</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new();

        internal NotificationManager()
        {
        }

        /// <summary>
        /// The channel is not checked here; Android does not post a notification whose channel was
        /// never created.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            if (!global::Device.Device.NotificationsEnabled)
                return;
            Notification old;
            lock (global::Device.Device.Notifications)
            {
                global::Device.Device.Notifications.TryGetValue(id, out old);
                global::Device.Device.Notifications[id] = notification;
            }
            if (old == null || old.Title != notification.Title || old.Text != notification.Text)
                global::Device.Device.Print($"notification: {notification.Title} - {notification.Text}");
        }

        public void Cancel(int id)
        {
            Notification old;
            lock (global::Device.Device.Notifications)
                global::Device.Device.Notifications.Remove(id, out old);
            if (old != null)
                global::Device.Device.Print($"notification cancelled: {old.Title}");
        }

        public bool AreNotificationsEnabled() => global::Device.Device.NotificationsEnabled;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
                channels.TryAdd(channel.Id, channel);
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (channels)
                return channels.GetValueOrDefault(channelId);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x2000000,
        Immutable = 0x4000000,
        UpdateCurrent = 0x8000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000,
    }

    /// <summary>An intent the device sends later for the app. Equal requests (kind, request code and
    /// filter-equal intent) get the same PendingIntent, whose intent UpdateCurrent replaces.</summary>
    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        enum Kind { Activity, Broadcast }

        static readonly List<PendingIntent> all = new();
        readonly Kind kind;
        readonly int requestCode;
        Intent[] intents;
        PendingIntentFlags flags;

        PendingIntent(Kind kind, int requestCode) => (this.kind, this.requestCode) = (kind, requestCode);

        static PendingIntent Get(Kind kind, int requestCode, Intent[] intents, PendingIntentFlags flags)
        {
            lock (all)
            {
                var found = all.FirstOrDefault(p => p.kind == kind && p.requestCode == requestCode && p.intents[^1].FilterEquals(intents[^1]));
                if (found != null && flags.HasFlag(PendingIntentFlags.CancelCurrent))
                    all.Remove(found);
                else if (found != null && !flags.HasFlag(PendingIntentFlags.UpdateCurrent) || flags.HasFlag(PendingIntentFlags.NoCreate))
                    return found;
                if (found == null || flags.HasFlag(PendingIntentFlags.CancelCurrent))
                    all.Add(found = new(kind, requestCode));
                found.intents = intents.Select(i => new Intent(i)).ToArray();
                found.flags = flags;
                return found;
            }
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Activity, requestCode, [intent], flags);
        public static PendingIntent GetActivities(Context context, int requestCode, Intent[] intents, PendingIntentFlags flags) => Get(Kind.Activity, requestCode, intents, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Broadcast, requestCode, [intent], flags);

        public void Cancel()
        {
            lock (all)
                all.Remove(this);
        }

        public void Send() => Send(null, 0, null);

        /// <summary>Sends the intent; a mutable one takes the fill-in intent's missing parts and extras.</summary>
        public void Send(Context context, int code, Intent intent)
        {
            var list = intents.Select(i => new Intent(i)).ToArray();
            if (intent != null && !flags.HasFlag(PendingIntentFlags.Immutable))
                list[^1].FillIn(intent);
            if (flags.HasFlag(PendingIntentFlags.OneShot))
                Cancel();
            switch (kind)
            {
                case Kind.Activity:
                    list[0].AddFlags(ActivityFlags.NewTask);
                    global::Device.Device.StartActivities(list);
                    break;
                default:
                    global::Device.Device.SendBroadcast(list[0]);
                    break;
            }
        }

        public override string ToString() => $"PendingIntent{{{kind}: {intents[^1]}}}";
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3,
    }

    /// <summary>Keeps the app's alarms in Device.Alarms; the device fires each when due while it runs (or on request, Device.FireAlarms).</summary>
    public class AlarmManager : Java.Lang.Object
    {
        internal AlarmManager()
        {
        }

        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var when = type is AlarmType.Rtc or AlarmType.RtcWakeup
                ? DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis)
                : DateTimeOffset.UtcNow.AddMilliseconds(triggerAtMillis - SystemClock.ElapsedRealtime());
            var alarm = new global::Device.Device.Alarm(type, when, operation);
            lock (global::Device.Device.Alarms)
            {
                global::Device.Device.Alarms.RemoveAll(a => a.Operation == operation);
                global::Device.Device.Alarms.Add(alarm);
            }
            global::Device.Device.WatchAlarm(alarm);
        }

        public void Cancel(PendingIntent operation)
        {
            lock (global::Device.Device.Alarms)
                global::Device.Device.Alarms.RemoveAll(a => a.Operation == operation);
        }
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        readonly List<Intent> intents = new();

        TaskStackBuilder()
        {
        }

        public static TaskStackBuilder Create(Context context) => new();

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        /// <summary>Copies of the intents; the first one starts a new, cleared task.</summary>
        public Intent[] GetIntents()
        {
            var copies = intents.Select(i => new Intent(i)).ToArray();
            copies[0].AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            return copies;
        }

        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags) => PendingIntent.GetActivities(null, requestCode, GetIntents(), flags);

        public void StartActivities() => global::Device.Device.StartActivities(GetIntents());
    }
}
