// The device's activity manager: the task's back stack of activity records, launched from intents
// (explicit class or intent filters; launch modes, ClearTop, SingleTop, ClearTask, NoHistory),
// the lifecycle of each activity, results, runtime permissions, the open dialogs, and the device's
// own apps (browser, calendar, settings, the document picker) and the other apps installed (Outside.cs)
// for intents no activity of the app takes.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Device
{
    public static partial class Device
    {
        sealed class Record(Intent intent, Component component)
        {
            public Intent Intent = intent;
            public readonly Component Component = component;
            public Activity Instance;
            public Activity Caller;
            public int RequestCode = -1;
            public readonly List<(int Code, Result Result, Intent Data)> Results = new();

            public bool SingleTop => Component.Activity.LaunchMode == LaunchMode.SingleTop || Intent.Flags.HasFlag(ActivityFlags.SingleTop);
            /// <summary>
            /// The stub treats an activity as translucent when its theme's name contains
            /// "Translucent". Android decides this from the theme's windowIsTranslucent attribute,
            /// whatever the theme is called.
            /// </summary>
            public bool Translucent => Component.Activity.Theme?.Contains("Translucent") == true;
        }

        static readonly List<Record> stack = new();
        static readonly List<Dialog> dialogs = new();
        static (string Dir, HashSet<string> Set) granted;
        static readonly HashSet<string> deniedOnce = new();
        /// <summary>
        /// Only these declared permissions wait for the user's answer here; every other declared
        /// permission counts as granted. On Android, every dangerous permission needs the user's
        /// grant, camera and contacts among them.
        /// </summary>
        static readonly string[] runtimePermissions =
        [
            "android.permission.READ_CALENDAR", "android.permission.WRITE_CALENDAR", "android.permission.ACCESS_FINE_LOCATION",
            "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_BACKGROUND_LOCATION", "android.permission.POST_NOTIFICATIONS",
        ];

        /// <summary>The http(s) URLs the device's browser was asked to open.</summary>
        public static readonly List<string> BrowserUrls = new();

        /// <summary>Permissions the user denies when the app asks; every other declared one is granted.</summary>
        public static readonly HashSet<string> DenyPermissions = new();

        /// <summary>The document picker's request (get content or create document) waiting for the user's answer (PickFile).</summary>
        public static Intent PendingPick { get; private set; }
        static (Activity Caller, int RequestCode) pick;

        public static Activity Top { get { lock (stack) return stack.LastOrDefault()?.Instance; } }

        /// <summary>The task's activities, bottom first.</summary>
        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.Select(r => r.Instance).Where(a => a != null).ToList(); } }

        /// <summary>The open dialogs on the screen (those over the top activity), the top one last.</summary>
        public static IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                var top = Top;
                lock (dialogs)
                    return dialogs.Where(d => ActivityOf(d.Context) is var a && (a == null || a == top)).ToList();
            }
        }

        /// <summary>Opens a MainLauncher activity as the launcher's icon does: by class name, MainActivity by default.</summary>
        public static Activity Launch(string name = null)
        {
            var c = Components.Where(c => c.Activity is { MainLauncher: true } && (name == null || c.Type.Name == name || c.Type.FullName == name))
                .OrderByDescending(c => c.Type.Name == "MainActivity").FirstOrDefault() ?? throw new ActivityNotFoundException("No launcher activity " + name);
            StartActivity(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetComponent(c.Name).SetFlags(ActivityFlags.NewTask), null, -1);
            Main.Invoke(() => { });
            return Top;
        }

        /// <summary>The back key: the open picker is cancelled, else the top dialog gets it, else the top activity
        /// (on the home screen it does nothing).</summary>
        public static void Back() => Main.Invoke(() =>
        {
            if (PendingPick != null)
                PickFile(null);
            else if (Top is not { started: true })
                return;
            else if (Dialogs.LastOrDefault() is { } d)
                d.OnBackPressed();
            else
                Top?.OnBackPressed();
        });

        internal static void AddDialog(Dialog d)
        {
            lock (dialogs)
                dialogs.Add(d);
        }

        internal static void RemoveDialog(Dialog d)
        {
            lock (dialogs)
                dialogs.Remove(d);
        }

        static string SystemApp(Intent i) => i.Action switch
        {
            Intent.ActionView when i.Data?.Scheme is "http" or "https" => "browser",
            Intent.ActionView when i.Data?.Authority == "com.android.calendar" => "calendar",
            { } a when a.StartsWith("android.settings.") => "settings",
            Intent.ActionGetContent or Intent.ActionCreateDocument or "android.intent.action.OPEN_DOCUMENT" => "files",
            Intent.ActionChooser => "share",
            _ => null,
        };

        static Component ResolveComponent(Intent intent)
        {
            if (intent.Component != null)
                return Find(intent.Component, typeof(ActivityAttribute)) ?? throw new ActivityNotFoundException(
                    $"Unable to find explicit activity class {intent.Component}; have you declared this activity in your AndroidManifest.xml?");
            if (intent.Package != null && intent.Package != PackageName)
                return null;
            return Components.FirstOrDefault(c => c.Activity != null && c.Filters.Any(f => f.Match(intent, true)));
        }

        internal static ComponentName ResolveActivity(Intent intent)
        {
            try
            {
                return ResolveComponent(intent)?.Name ?? (SystemApp(intent) is { } app ? new("com.android." + app, app) : null);
            }
            catch (ActivityNotFoundException)
            {
                return null;
            }
        }

        /// <summary>Resolves now (throwing ActivityNotFoundException) and launches on the main thread, as Android does.</summary>
        internal static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            if (OtherApp(intent) is { } other)
            {
                PrintIntent("activity to " + other, intent);
                return;
            }
            var c = ResolveComponent(intent);
            // The browser, settings and share chooser only print here, and the top activity stays
            // resumed. On Android, the browser or settings screen covers the task and stops the
            // app's activity.
            if (c == null && SystemApp(intent) is { } app)
            {
                Print($"{app}: " + app switch
                {
                    "files" => $"{intent.Action} {intent.Type} {intent.GetStringExtra(Intent.ExtraTitle)}".TrimEnd(),
                    "share" => $"{intent.GetStringExtra(Intent.ExtraTitle)} {intent.GetParcelableExtra(Intent.ExtraIntent)}",
                    "calendar" => ViewEvent(intent.Data),
                    _ => intent.DataString ?? intent.Action,
                });
                if (app == "browser")
                {
                    lock (BrowserUrls)
                        BrowserUrls.Add(intent.DataString);
                    if (System.Uri.TryCreate(intent.DataString, UriKind.Absolute, out var uri))
                        Load(uri);
                }
                if (app == "files")
                    Main.Post(() => OpenPicker(new Intent(intent), caller, requestCode));
                return;
            }
            if (c == null)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            var r = new Record(new Intent(intent), c) { Caller = caller, RequestCode = requestCode };
            Main.Post(() => Launch(r, false));
        }

        /// <summary>Starts a stack of activities: the last one is shown, the ones below are created when the user returns to them.</summary>
        internal static void StartActivities(Intent[] intents)
        {
            var records = intents.Select(i => new Record(new Intent(i), ResolveComponent(i) ?? throw new ActivityNotFoundException("No Activity found to handle " + i))).ToList();
            Main.Post(() =>
            {
                for (int i = 0; i < records.Count; i++)
                    Launch(records[i], i < records.Count - 1);
            });
        }

        /// <summary>The picker covers the task: the top activity pauses and stops until the user answers.</summary>
        static void OpenPicker(Intent intent, Activity caller, int requestCode)
        {
            (PendingPick, pick) = (intent, (caller, requestCode));
            if (TopRecord?.Instance is { } t)
            {
                if (t.resumed)
                    t.PerformPause();
                if (t.started)
                    t.PerformStop();
            }
        }

        /// <summary>The user answers the picker with a file's path (null cancels); the caller gets the file's content URI.
        /// Creating a document makes the file.</summary>
        public static void PickFile(string path) => Main.Invoke(() =>
        {
            var intent = PendingPick;
            if (intent == null)
                return;
            PendingPick = null;
            if (path != null && intent.Action == Intent.ActionCreateDocument && !File.Exists(path))
                File.WriteAllBytes(path, []);
            if (RecordOf(pick.Caller) is { } r && pick.RequestCode >= 0)
                r.Results.Add((pick.RequestCode, path == null ? Result.Canceled : Result.Ok, path == null ? null : new Intent().SetData(DocumentUri(path))));
            ShowTop();
        });

        static Record TopRecord { get { lock (stack) return stack.LastOrDefault(); } }

        static Record RecordOf(Activity a)
        {
            lock (stack)
                return a == null ? null : stack.FirstOrDefault(r => r.Instance == a);
        }

        static List<Record> Snapshot()
        {
            lock (stack)
                return stack.ToList();
        }

        static void Launch(Record r, bool lazy)
        {
            var flags = r.Intent.Flags;
            var mode = r.Component.Activity.LaunchMode;
            if (flags.HasFlag(ActivityFlags.NewTask | ActivityFlags.ClearTask))
                foreach (var old in Snapshot().AsEnumerable().Reverse())
                    Destroy(old);
            var existing = Snapshot().LastOrDefault(x => x.Component == r.Component);
            // SingleInstance is handled like SingleTask, inside this one task's stack. On Android,
            // a singleInstance activity runs alone in a task of its own.
            if (existing != null && (mode is LaunchMode.SingleTask or LaunchMode.SingleInstance || flags.HasFlag(ActivityFlags.ClearTop)))
            {
                foreach (var above in Snapshot().SkipWhile(x => x != existing).Skip(1).Reverse())
                    Destroy(above);
                if (mode != LaunchMode.Multiple || flags.HasFlag(ActivityFlags.SingleTop))
                {
                    NewIntent(existing, r.Intent);
                    return;
                }
                Destroy(existing);
            }
            else if (TopRecord is { } t && t.Component == r.Component && r.SingleTop)
            {
                NewIntent(t, r.Intent);
                return;
            }
            var below = Snapshot().LastOrDefault(x => x.Instance != null);
            lock (stack)
                stack.Add(r);
            if (lazy)
                return;
            if (below?.Instance is { resumed: true } b)
                b.PerformPause();
            if (!Create(r, null))
                return;
            r.Instance.PerformStart(false);
            r.Instance.PerformResume();
            if (below?.Instance is { started: true } s && !r.Translucent)
            {
                s.PerformStop();
                if (below.Component.Activity.NoHistory)
                    Destroy(below);
            }
        }

        /// <summary>Makes the activity and runs OnCreate; one that finished in OnCreate is destroyed at once.</summary>
        static bool Create(Record r, Bundle state)
        {
            var a = (Activity)Activator.CreateInstance(r.Component.Type, true);
            r.Instance = a;
            a.Attach(Application, r.Intent);
            var info = r.Component.Activity;
            a.Title = Label(info.Label ?? ApplicationDeclaration?.Label);
            if (Resources.Id((info.Theme ?? ApplicationDeclaration?.Theme)?.Replace('.', '_')) is var theme and not 0)
                a.SetTheme(theme);
            a.PerformCreate(state);
            if (!a.IsFinishing)
                return true;
            Destroy(r);
            ShowTop();
            return false;
        }

        /// <summary>A manifest label: a string resource reference resolved, else the text itself.</summary>
        internal static string Label(string label) => label != null && Resources.Id(label) is var id and not 0 ? Resources.GetString(id) : label;

        static void NewIntent(Record r, Intent intent)
        {
            if (r.Instance == null)
            {
                r.Intent = intent;
                ShowTop();
                return;
            }
            bool resumed = r.Instance.resumed;
            if (resumed)
                r.Instance.PerformPause();
            r.Instance.PerformNewIntent(intent);
            if (r == TopRecord)
                ShowTop();
        }

        /// <summary>Brings the top record to the resumed state, creating it if it was never shown; delivers its pending results first.</summary>
        static void ShowTop()
        {
            var r = TopRecord;
            if (r == null)
                return;
            bool restart = r.Instance != null;
            if (r.Instance == null && !Create(r, null))
                return;
            var a = r.Instance;
            if (!a.started)
                a.PerformStart(restart);
            foreach (var (code, result, data) in r.Results.ToList())
                a.PerformActivityResult(code, result, data);
            r.Results.Clear();
            if (!a.resumed)
                a.PerformResume();
        }

        /// <summary>Takes the record off the stack and gives its result to the caller, which gets it when resumed.</summary>
        static void Remove(Record r)
        {
            lock (stack)
                stack.Remove(r);
            if (r.RequestCode >= 0 && r.Instance != null && RecordOf(r.Caller) is { } caller)
                caller.Results.Add((r.RequestCode, r.Instance.resultCode, r.Instance.resultData));
            r.RequestCode = -1;
        }

        /// <summary>Removes the record and takes its activity through pause and stop to destroyed.</summary>
        static void Destroy(Record r)
        {
            Remove(r);
            var a = r.Instance;
            if (a == null || a.IsDestroyed)
                return;
            if (a.resumed)
                a.PerformPause();
            if (a.started)
                a.PerformStop();
            a.PerformDestroy();
            lock (dialogs)
                dialogs.RemoveAll(d => ActivityOf(d.Context) == a);
        }

        static Activity ActivityOf(Context c)
        {
            while (c is ContextWrapper w and not Activity)
                c = w.BaseContext;
            return c as Activity;
        }

        internal static void Finish(Activity a) => Main.Post(() =>
        {
            var r = RecordOf(a);
            if (r == null)
                return;
            bool top = r == TopRecord;
            if (top && a.resumed)
                a.PerformPause();
            Remove(r);
            if (top)
                ShowTop();
            Destroy(r);
        });

        internal static void Recreate(Activity a) => Main.Post(() =>
        {
            var r = RecordOf(a);
            if (r == null)
                return;
            var state = new Bundle();
            a.PerformSaveInstanceState(state);
            var pages = Pagers(a.Window.DecorView).ToDictionary(p => p.Id, p => p.CurrentItem);
            bool started = a.started, resumed = a.resumed;
            if (resumed)
                a.PerformPause();
            if (started)
                a.PerformStop();
            a.PerformDestroy();
            lock (dialogs)
                dialogs.RemoveAll(d => ActivityOf(d.Context) == a);
            if (!Create(r, state))
                return;
            if (started)
                r.Instance.PerformStart(false);
            foreach (var pager in Pagers(r.Instance.Window.DecorView))
                if (pages.TryGetValue(pager.Id, out int page))
                    pager.CurrentItem = page;
            if (resumed)
                r.Instance.PerformResume();
        });

        /// <summary>The pagers with an id, whose current page the view hierarchy's state keeps.</summary>
        static IEnumerable<AndroidX.ViewPager2.Widget.ViewPager2> Pagers(Android.Views.View view) => view switch
        {
            AndroidX.ViewPager2.Widget.ViewPager2 { Id: > 0 } p => [p],
            Android.Views.ViewGroup g => Enumerable.Range(0, g.ChildCount).SelectMany(i => Pagers(g.GetChildAt(i))),
            _ => [],
        };

        internal static bool IsTaskRoot(Activity a)
        {
            lock (stack)
                return stack.Count > 0 && stack[0].Instance == a;
        }

        static HashSet<string> Granted
        {
            get
            {
                var file = Path.Combine(Dir, "permissions");
                if (granted.Dir != Dir)
                    granted = (Dir, File.Exists(file) ? File.ReadAllLines(file).ToHashSet() : new());
                return granted.Set;
            }
        }

        internal static Permission CheckPermission(string permission)
        {
            lock (deniedOnce)
                return DeclaredPermissions.Contains(permission) && (!runtimePermissions.Contains(permission) || Granted.Contains(permission))
                    ? Permission.Granted : Permission.Denied;
        }

        /// <summary>The user answers the permission dialog: granted unless in DenyPermissions (or not declared); grants persist.</summary>
        internal static void RequestPermissions(Activity a, string[] permissions, int requestCode) => Main.Post(() =>
        {
            var results = permissions.Select(p =>
            {
                if (CheckPermission(p) == Permission.Granted)
                    return Permission.Granted;
                bool grant = DeclaredPermissions.Contains(p) && !DenyPermissions.Contains(p);
                lock (deniedOnce)
                {
                    if (grant && Granted.Add(p))
                        File.WriteAllLines(Path.Combine(Directory.CreateDirectory(Dir).FullName, "permissions"), Granted);
                    else if (!grant)
                        deniedOnce.Add(p);
                }
                Print($"permission: {p} {(grant ? "granted" : "denied")}");
                return grant ? Permission.Granted : Permission.Denied;
            }).ToArray();
            a.OnRequestPermissionsResult(requestCode, permissions, results);
        });

        internal static bool ShouldShowRationale(string permission)
        {
            lock (deniedOnce)
                return deniedOnce.Contains(permission) && CheckPermission(permission) != Permission.Granted;
        }
    }
}
