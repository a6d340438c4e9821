// What reaches the app from outside it: intents and links from other apps and the launcher, broadcasts
// from other apps and the system, the other apps installed (kept in DEVICE_DIR/packages) and what the
// app sends them (printed), the home button and the launcher icon, the document picker's answer, and
// the scheduler: jobs run on request (persisted ones kept in DEVICE_DIR/jobs), alarms fire when due.
using Android.App;
using Android.App.Job;
using Android.Content;
using Uri = Android.Net.Uri;

namespace Device
{
    public static partial class Device
    {
        static readonly object kept = new();
        static (string Dir, Dictionary<string, string[]> Apps) installed;

        /// <summary>The other apps the user installed, by package, with the actions their activities and receivers take.</summary>
        static Dictionary<string, string[]> Installed
        {
            get
            {
                var file = Path.Combine(Dir, "packages");
                if (installed.Dir != Dir)
                    installed = (Dir, File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                        .Where(w => w.Length > 0).ToDictionary(w => w[0], w => w[1..]) : new());
                return installed.Apps;
            }
        }

        /// <summary>Whether the package is installed: the app's own or one the user installed.</summary>
        public static bool IsInstalled(string package)
        {
            lock (kept)
                return package == PackageName || Installed.ContainsKey(package);
        }

        /// <summary>The user installs another app whose activities and receivers take the actions; it stays installed.</summary>
        public static void Install(string package, string[] actions)
        {
            lock (kept)
            {
                Installed[package] = actions;
                File.WriteAllLines(Path.Combine(Folder(""), "packages"), Installed.Select(p => string.Join(' ', p.Value.Prepend(p.Key))));
            }
            Print("installed: " + package);
        }

        /// <summary>The installed other app an activity intent goes to: the package it names, else one that takes its
        /// action when no activity of the app does; null when it is for the app or no app takes it.</summary>
        static string OtherApp(Intent intent)
        {
            var package = intent.Component?.PackageName ?? intent.Package;
            if (package == PackageName || package == null && ResolveComponent(intent) != null)
                return null;
            lock (kept)
                return Installed.FirstOrDefault(p => (package == null || p.Key == package) && (intent.Component != null || p.Value.Contains(intent.Action))).Key;
        }

        /// <summary>Prints an intent that leaves the app: where to, its action, data and extras.</summary>
        static void PrintIntent(string to, Intent intent) => Print($"{to}: {intent.Action}" + (intent.DataString is { } data ? " " + data : "")
            + (intent.Extras is { } e && e.Size() > 0 ? " {" + string.Join(", ", e.map.Select(p => p.Key + "=" + (p.Value is int[] a ? "[" + string.Join(",", a) + "]" : p.Value))) + "}" : ""));

        /// <summary>KEY=VALUE words as string extras.</summary>
        static Intent PutExtras(Intent intent, IEnumerable<string> words)
        {
            foreach (var w in words)
            {
                int eq = w.IndexOf('=');
                if (eq <= 0)
                    throw new CommandException("not KEY=VALUE: " + w);
                intent.PutExtra(w[..eq], w[(eq + 1)..]);
            }
            return intent;
        }

        static string[] Words(string text) => text?.Split(' ', StringSplitOptions.RemoveEmptyEntries) ?? [];

        /// <summary>Another app or the launcher starts an activity in a new task: the action, an activity of the app
        /// (optional) and string extras.</summary>
        static void IntentCommand(string action, string rest)
        {
            var words = Words(rest);
            var intent = new Intent(action).AddFlags(ActivityFlags.NewTask);
            if (words.FirstOrDefault() is { } name && !name.Contains('='))
            {
                var c = Components.FirstOrDefault(c => c.Activity != null && (c.Type.Name == name || c.Type.FullName == name)) ?? throw new CommandException("no activity " + name);
                intent.SetComponent(c.Name);
                words = words[1..];
            }
            StartFromOutside(PutExtras(intent, words));
        }

        /// <summary>A link tapped in another app: a VIEW intent with BROWSABLE.</summary>
        static void OpenCommand(string uri) =>
            StartFromOutside(new Intent(Intent.ActionView, Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable).AddFlags(ActivityFlags.NewTask));

        static void StartFromOutside(Intent intent)
        {
            try
            {
                if (ResolveComponent(intent) is { Exported: false } c)
                    throw new CommandException(c.Type.Name + " is not exported: no other app can start it");
                StartActivity(intent, null, -1);
            }
            catch (ActivityNotFoundException e)
            {
                throw new CommandException(e.Message);
            }
        }

        /// <summary>Another app or the system sends a broadcast with string extras.</summary>
        static void BroadcastCommand(string action, string rest) => SendBroadcast(PutExtras(new Intent(action), Words(rest)));

        /// <summary>The home button: the app's activities pause and stop without finishing; the home screen shows.</summary>
        public static void Home() => Main.Invoke(() =>
        {
            foreach (var a in Activities.Reverse())
            {
                if (a.resumed)
                    a.PerformPause();
                if (a.started)
                    a.PerformStop();
            }
        });

        /// <summary>The launcher's icon: the app's task comes back as it was; with no task, or another activity named,
        /// the activity starts (Launch).</summary>
        static void LaunchCommand(string name)
        {
            var root = Snapshot().FirstOrDefault();
            if (root != null && (name == null || root.Component.Type.Name == name || root.Component.Type.FullName == name))
                Main.Invoke(ShowTop);
            else
            {
                try
                {
                    Launch(name);
                }
                catch (ActivityNotFoundException e)
                {
                    throw new CommandException(e.Message);
                }
            }
        }

        /// <summary>The user answers the open document picker with a path, or "cancel".</summary>
        static void PickCommand(string answer)
        {
            var intent = PendingPick ?? throw new CommandException("no file picker is open");
            var path = answer == "cancel" ? null : Path.GetFullPath(answer);
            if (path != null && intent.Action != Intent.ActionCreateDocument && !File.Exists(path))
                throw new CommandException("no file " + path);
            if (path != null && !Directory.Exists(Path.GetDirectoryName(path)))
                throw new CommandException("no folder " + Path.GetDirectoryName(path));
            PickFile(path);
        }

        /// <summary>The scheduler runs the job now, as when its constraints are met.</summary>
        static void JobCommand(int id)
        {
            JobInfo job;
            lock (Jobs)
                Jobs.TryGetValue(id, out job);
            if (job == null)
                throw new CommandException("no job " + id);
            Print($"job {id}: {job.Service.ClassName}");
            RunJob(id);
        }

        /// <summary>Keeps the persisted jobs in the device directory, as the scheduler keeps them across reboots.</summary>
        internal static void SaveJobs()
        {
            lock (Jobs)
                File.WriteAllLines(Path.Combine(Folder(""), "jobs"), Jobs.Values.Where(j => j.IsPersisted)
                    .Select(j => $"{j.Id} {j.Service.ClassName} {j.IntervalMillis} {(int)j.NetworkType}"));
        }

        /// <summary>The persisted jobs come back when the device starts.</summary>
        static void LoadJobs()
        {
            var file = Path.Combine(Dir, "jobs");
            if (!File.Exists(file))
                return;
            lock (Jobs)
                foreach (var w in File.ReadAllLines(file).Select(Words).Where(w => w.Length == 4))
                    Jobs[int.Parse(w[0])] = new JobInfo.Builder(int.Parse(w[0]), new ComponentName(PackageName, w[1])).SetPeriodic(long.Parse(w[2]))
                        .SetRequiredNetworkType((NetworkType)int.Parse(w[3])).SetPersisted(true).Build();
        }

        /// <summary>Fires the alarm when it is due while the device runs, unless it was cancelled or replaced.</summary>
        internal static void WatchAlarm(Alarm alarm) => Main.Post(() =>
        {
            lock (Alarms)
                if (!Alarms.Contains(alarm))
                    return;
            if (alarm.When > DateTimeOffset.UtcNow)
                WatchAlarm(alarm);
            else
                FireAlarms(DateTimeOffset.UtcNow);
        }, (long)Math.Ceiling(Math.Max(0, (alarm.When - DateTimeOffset.UtcNow).TotalMilliseconds)));
    }
}
