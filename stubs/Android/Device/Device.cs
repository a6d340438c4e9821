// The stand-in device (namespace Device): it plays the host's part for the app. It holds the device
// directory (DEVICE_DIR, default ./device), the app's assembly and resources, and the main thread,
// and it creates the app's [Application] class and runs its OnCreate, as Android does when the app
// starts.
using System.Reflection;
using System.Xml.Linq;

namespace Device
{
    public static partial class Device
    {
        static string dir;
        static MainLoop main;
        static string packageName;

        /// <summary>The device directory; it persists between runs like a phone keeps an app's data.</summary>
        public static string Dir
        {
            get => dir ??= Path.GetFullPath(Environment.GetEnvironmentVariable("DEVICE_DIR") is { Length: > 0 } d ? d : "device");
            set => dir = value == null ? null : Path.GetFullPath(value);
        }

        /// <summary>A folder under the device directory, created on first use.</summary>
        public static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Dir, name)).FullName;

        /// <summary>The app's assembly, handed to the device by the host.</summary>
        public static Assembly App { get; private set; }

        public static MainLoop Main => main ??= new MainLoop();

        public static ResourceTable Resources { get; private set; } = ResourceTable.Empty;

        /// <summary>The package name from the app's AndroidManifest.xml, copied beside the app.</summary>
        public static string PackageName => packageName ??= XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root!.Attribute("package")!.Value;

        /// <summary>The running Application, once the device has started the app.</summary>
        public static Android.App.Application Application { get; internal set; }

        /// <summary>Exceptions that reached the main loop uncaught; on a phone each would end the app.</summary>
        public static List<Exception> Crashes { get; } = new();

        public static event Action<string> Output = Console.WriteLine;

        public static void Print(string line) => Output?.Invoke(line);

        internal static void ReportCrash(Exception e)
        {
            lock (Crashes)
                Crashes.Add(e);
            Print("FATAL EXCEPTION: " + e);
        }

        /// <summary>Loads the app's resources; the app is not started.</summary>
        public static void Load(Assembly app)
        {
            App = app;
            Resources = ResourceTable.Load(app, Path.Combine(AppContext.BaseDirectory, "Resources"));
        }

        /// <summary>
        /// Ends the running app (its activities through to destroyed, its services) and forgets what the
        /// device kept for it (dialogs, receivers, notifications, alarms, jobs, widgets, toasts), as a
        /// fresh phone before the next Start.
        /// </summary>
        public static void Reset() => Main.Invoke(() =>
        {
            List<Record> records;
            lock (stack)
                records = stack.AsEnumerable().Reverse().ToList();
            records.ForEach(Destroy);
            foreach (var service in Services)
                service.OnDestroy();
            lock (dialogs)
                dialogs.Clear();
            lock (services)
                services.Clear();
            receivers.Clear();
            runningJobs.Clear();
            systemServices.Clear();
            Notifications.Clear();
            Alarms.Clear();
            Jobs.Clear();
            Widgets.Clear();
            factories.Clear();
            BrowserUrls.Clear();
            Toasts.Clear();
            Popups.Clear();
            finger = default;
            Crashes.Clear();
            Application = null;
        });

        /// <summary>Creates the app's [Application] class on the main thread and runs its OnCreate.</summary>
        public static Android.App.Application Start(Assembly app)
        {
            Load(app);
            LoadJobs();
            return Main.Invoke(() =>
            {
                var type = app.GetTypes().FirstOrDefault(t => t.IsDefined(typeof(Android.App.ApplicationAttribute), false)) ?? typeof(Android.App.Application);
                var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, [typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership)]);
                var application = (Android.App.Application)(ctor != null
                    ? ctor.Invoke([Java.Lang.Object.NewHandle(), Android.Runtime.JniHandleOwnership.DoNotTransfer])
                    : Activator.CreateInstance(type, true));
                Application = application;
                application.OnCreate();
                return application;
            });
        }
    }
}
