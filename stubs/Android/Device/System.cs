// The device's system: the services Context.GetSystemService hands out, broadcasts to the app's
// receivers (and what it sends other packages, printed), its started services and scheduled jobs, the
// notification shade, alarms, home-screen widgets, the location, NFC tags, and the documents and content providers of content URIs.
using Android.App;
using Android.App.Job;
using Android.Appwidget;
using Android.Content;
using Android.Database;
using Android.Locations;
using Android.Nfc;
using Android.OS;
using Android.Widget;
using Uri = Android.Net.Uri;

namespace Device
{
    public static partial class Device
    {
        const string DocumentsAuthority = "com.android.externalstorage.documents";
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new();
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new();
        static readonly Dictionary<Type, Service> services = new();
        static readonly Dictionary<int, JobService> runningJobs = new();
        static int lastStartId;

        /// <summary>The posted notifications by id.</summary>
        public static readonly Dictionary<int, Notification> Notifications = new();
        public static bool NotificationsEnabled { get; set; } = true;

        public sealed record Alarm(AlarmType Type, DateTimeOffset When, PendingIntent Operation);
        public static readonly List<Alarm> Alarms = new();

        /// <summary>The scheduled jobs by id.</summary>
        public static readonly Dictionary<int, JobInfo> Jobs = new();

        public sealed class Widget(int id, ComponentName provider, Bundle options)
        {
            public int Id => id;
            public ComponentName Provider => provider;
            public Bundle Options => options;
            public RemoteViews Views { get; internal set; }

            /// <summary>Collection views whose data the app said changed.</summary>
            public HashSet<int> ChangedViews { get; } = new();
        }

        public static readonly List<Widget> Widgets = new();

        public static Location Location { get; private set; }
        public static bool LocationEnabled { get; set; } = true;
        public static bool NfcEnabled { get; set; } = true;

        /// <summary>Content providers by authority: they answer ContentResolver.Query (no provider: null, as on Android).</summary>
        public static readonly Dictionary<string, Func<Uri, string[], string, string[], string, ICursor>> Providers = new() { [CalendarAuthority] = QueryCalendar };

        internal static Java.Lang.Object SystemService(string name)
        {
            lock (systemServices)
            {
                if (!systemServices.TryGetValue(name, out var s))
                {
                    s = name switch
                    {
                        Context.AlarmService => new AlarmManager(),
                        Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        Context.JobSchedulerService => new JobScheduler(),
                        Context.LocationService => new LocationManager(),
                        Context.NotificationService => new NotificationManager(),
                        Context.PowerService => new PowerManager(),
                        Context.ShortcutService => new Android.Content.PM.ShortcutManager(),
                        Context.VibratorService => new Vibrator(),
                        Context.VibratorManagerService => new VibratorManager((Vibrator)SystemService(Context.VibratorService)),
                        _ => null,
                    };
                    if (s != null)
                        systemServices[name] = s;
                }
                return s;
            }
        }

        internal static Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add((receiver, filter));
            return null;
        }

        /// <summary>Delivers on the main thread to the named receiver, else to the manifest and registered receivers whose filter matches;
        /// one addressed to another package prints.</summary>
        internal static void SendBroadcast(Intent intent)
        {
            intent = new Intent(intent);
            if ((intent.Component?.PackageName ?? intent.Package) is { } other && other != PackageName)
            {
                PrintIntent("broadcast to " + other, intent);
                return;
            }
            var targets = new List<Func<BroadcastReceiver>>();
            if (intent.Package == null || intent.Package == PackageName)
            {
                IEnumerable<Component> manifest = intent.Component != null
                    ? [Find(intent.Component, typeof(BroadcastReceiverAttribute))]
                    : Components.Where(c => c.Info is BroadcastReceiverAttribute && c.Filters.Any(f => f.Match(intent, false)));
                foreach (var c in manifest.OfType<Component>())
                    targets.Add(() => (BroadcastReceiver)Activator.CreateInstance(c.Type, true));
                if (intent.Component == null)
                    lock (receivers)
                        foreach (var r in receivers.Where(r => r.Filter.Match(intent, false)))
                            targets.Add(() => r.Receiver);
            }
            foreach (var target in targets)
                Main.Post(() => target().OnReceive(Application, intent));
        }

        internal static ComponentName StartService(Intent intent)
        {
            if (intent.Component == null)
                throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);
            var c = Find(intent.Component, typeof(ServiceAttribute));
            if (c == null)
                return null;
            intent = new Intent(intent);
            Main.Post(() =>
            {
                Service s;
                lock (services)
                    services.TryGetValue(c.Type, out s);
                if (s == null)
                {
                    s = (Service)Activator.CreateInstance(c.Type, true);
                    s.Attach(Application);
                    lock (services)
                        services[c.Type] = s;
                    s.OnCreate();
                }
                s.OnStartCommand(intent, 0, Interlocked.Increment(ref lastStartId));
            });
            return c.Name;
        }

        /// <summary>The running services.</summary>
        public static IReadOnlyList<Service> Services { get { lock (services) return services.Values.ToList(); } }

        internal static void StopService(Service s) => Main.Post(() =>
        {
            lock (services)
                if (s == null || !services.Remove(s.GetType(), out var running) || running != s)
                    return;
            s.OnDestroy();
        });

        /// <summary>Runs a scheduled job now, as the scheduler does when its constraints are met; false when there is no such job.</summary>
        public static bool RunJob(int jobId)
        {
            JobInfo job;
            lock (Jobs)
                if (!Jobs.TryGetValue(jobId, out job))
                    return false;
            var c = Find(job.Service, typeof(ServiceAttribute)) ?? throw new Java.Lang.IllegalArgumentException("No such service " + job.Service);
            Main.Post(() =>
            {
                var s = (JobService)Activator.CreateInstance(c.Type, true);
                s.Attach(Application);
                s.OnCreate();
                lock (runningJobs)
                    runningJobs[jobId] = s;
                if (!s.OnStartJob(new JobParameters(jobId)))
                    EndJob(jobId, false);
            });
            return true;
        }

        internal static void JobFinished(JobService service, JobParameters parameters, bool reschedule) => Main.Post(() => EndJob(parameters.JobId, reschedule));

        static void EndJob(int jobId, bool reschedule)
        {
            JobService s;
            lock (runningJobs)
                if (!runningJobs.Remove(jobId, out s))
                    return;
            lock (Jobs)
                if (!reschedule && Jobs.TryGetValue(jobId, out var job) && !job.IsPeriodic && Jobs.Remove(jobId) && job.IsPersisted)
                    SaveJobs();
            s.OnDestroy();
        }

        /// <summary>Fires the alarms due by the given time (all of them by default), earliest first; returns how many.</summary>
        public static int FireAlarms(DateTimeOffset? until = null)
        {
            List<Alarm> due;
            lock (Alarms)
            {
                due = Alarms.Where(a => until == null || a.When <= until).OrderBy(a => a.When).ToList();
                Alarms.RemoveAll(due.Contains);
            }
            foreach (var a in due)
            {
                Print("alarm: " + a.Operation);
                a.Operation.Send();
            }
            return due.Count;
        }

        /// <summary>The user places a widget of the provider on the home screen (width in dp); it gets its first update. Returns its id.</summary>
        public static int AddWidget(Type provider, int widthDp = 110)
        {
            Widget w;
            lock (Widgets)
                Widgets.Add(w = new Widget(Widgets.Count + 1, new ComponentName(PackageName, provider.FullName), new Bundle()));
            w.Options.PutInt(AppWidgetManager.OptionAppwidgetMinWidth, widthDp);
            w.Options.PutInt(AppWidgetManager.OptionAppwidgetMaxWidth, widthDp);
            SendBroadcast(new Intent(AppWidgetManager.ActionAppwidgetUpdate).SetComponent(w.Provider).PutExtra(AppWidgetManager.ExtraAppwidgetIds, new[] { w.Id }));
            return w.Id;
        }

        /// <summary>The device's position changes (the user moves); location listeners and geofences hear of it.</summary>
        public static void SetLocation(double latitude, double longitude, float accuracy = 10)
        {
            Location = new Location(LocationManager.GpsProvider) { Latitude = latitude, Longitude = longitude, Accuracy = accuracy };
            Geofences.Moved(Location);
            var manager = (LocationManager)SystemService(Context.LocationService);
            Main.Post(() =>
            {
                ILocationListener[] listeners;
                lock (manager.listeners)
                    listeners = manager.listeners.ToArray();
                foreach (var l in listeners)
                    l.OnLocationChanged(new Location(LocationManager.GpsProvider) { Latitude = latitude, Longitude = longitude, Accuracy = accuracy });
            });
        }

        /// <summary>The user holds an NFC tag to the device: it goes to the activity with foreground dispatch, else to the
        /// activity (or device app) its first record resolves to. Returns the tag, whose message the app may write.</summary>
        public static Tag TapNfc(NdefMessage message, bool writable = true) => TapNfc(new Tag(message, writable));

        /// <summary>The user holds this tag to the device (again), with what is on it now.</summary>
        public static Tag TapNfc(Tag tag)
        {
            var message = tag.Message;
            if (!NfcEnabled)
                return tag;
            var nfc = NfcAdapter.Instance;
            var intent = new Intent(message == null ? NfcAdapter.ActionTagDiscovered : NfcAdapter.ActionNdefDiscovered).PutExtra(NfcAdapter.ExtraTag, tag);
            if (nfc.dispatchActivity is { resumed: true } a && a == Top)
            {
                nfc.dispatchIntent.Send(Application, 0, intent);
                return tag;
            }
            if (message?.GetRecords() is [var first, ..])
            {
                if (first.ToMimeType() is { } mime)
                    intent.SetType(mime);
                else if (first.ToUri() is { } uri)
                    intent.SetData(uri);
            }
            intent.AddFlags(ActivityFlags.NewTask);
            if (ResolveActivity(intent) == null)
                intent.SetAction(NfcAdapter.ActionTagDiscovered).SetData(null);
            if (ResolveActivity(intent) != null)
                StartActivity(intent, null, -1);
            return tag;
        }

        /// <summary>The content URI of a file the user picks, as the device's document picker hands it to the app.</summary>
        public static Uri DocumentUri(string path) => Uri.Parse("content://" + DocumentsAuthority + "/document/" + Uri.Encode(Path.GetFullPath(path)));

        /// <summary>The file of a file: or document URI, or null.</summary>
        public static string DocumentPath(Uri uri) => uri?.Scheme switch
        {
            "file" => uri.Path,
            "content" when uri.Authority == DocumentsAuthority && uri.PathSegments is ["document", var path] => path,
            _ => null,
        };

        internal static ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            uri.Authority != null && Providers.TryGetValue(uri.Authority, out var provider) ? provider(uri, projection, selection, selectionArgs, sortOrder) : null;
    }
}
