using Xunit;

// The device and the app's statics are one per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorkingHours.Tests;

/// <summary>
/// The app on the stand-in device, each test in a device directory of its own.
/// </summary>
static class AppDevice
{
    public static string NewDir() => Directory.CreateTempSubdirectory("device-").FullName;

    /// <summary>Carries out the commands one after the other, as typed into the start program.</summary>
    public static void Run(params string[] commands)
    {
        foreach (var command in commands)
            Device.Device.Run(command);
    }

    public static string Screen() => Device.Device.Screen();

    /// <summary>A task of that name, saved through the app's own DatabaseHelper.</summary>
    public static Project NewTask(string name) => Device.Device.Main.Invoke(() =>
    {
        var task = Project.CreateNew();
        task.Name = name;
        DatabaseHelper.AddUpdateProject(task);
        return task;
    });

    /// <summary>
    /// Ends the previous run and starts the app in <paramref name="dir"/> as the launcher does: the
    /// Application, then MainActivity. The app's statics are reloaded through its own means; those
    /// a new process starts with are set as it would.
    /// </summary>
    public static void Start(string dir)
    {
        Device.Device.Reset();
        MainActivity.IsStartup = true;
        IapHelper.IsProVersion = null;
        MeltaRo.Tools.LastPickerTime = default;
        DatabaseHelper.ClearConnection();
        Device.Device.Dir = dir;
        App.DatabasePath = Path.Combine(Device.Device.Folder("files"), "data.db");
        Device.Device.Start(typeof(App).Assembly);
        Device.Device.Main.Invoke(DatabaseHelper.Reset);
        // A new process holds no appointments of an earlier device: they are loaded again.
        Device.Device.Main.Invoke(CalendarHelper.Reload);
        Device.Device.Launch();
        Device.Device.Main.WaitIdle();
        // MainActivity's first-start work, which ends by clearing IsStartup, is done before a next Start.
        WaitFor(() => !MainActivity.IsStartup);
    }

    /// <summary>Waits until the condition holds on the main thread, the app's async work included.</summary>
    public static void WaitFor(Func<bool> condition, int timeoutSeconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
        while (!Device.Device.Main.Invoke(condition))
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting for the device");
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Starts the app in a new device directory and closes what the first start shows: the pro
    /// version sheet (back) over the what's-new dialog (its positive button).
    /// </summary>
    public static string StartFresh()
    {
        var dir = NewDir();
        Start(dir);
        WaitFor(() => Device.Device.Dialogs.Count == 2, 30);
        Device.Device.Run("back");
        Device.Device.Run("dialog positive");
        Assert.Empty(Device.Device.Dialogs);
        return dir;
    }
}
