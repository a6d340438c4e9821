using Xunit;
using static WorkingHours.Tests.AppDevice;

namespace WorkingHours.Tests;

/// <summary>
/// Cloud sync: job 15 (two device directories sync their units through Dropbox, served by the
/// stand-in servers of stubs/Servers), then the rules of the sync status and of the merge.
/// </summary>
public class SyncTests
{
    /// <summary>The user leaves the app, which syncs on leaving; the next device starts once that sync is done.</summary>
    static void Leave()
    {
        Run("home");
        Device.Device.Main.Invoke(() => SyncManager.Sync(false, true, forceSync: true)).Wait();
    }

    static List<DateTime> Starts() => Device.Device.Main.Invoke(() => DatabaseHelper.Db.Table<WorkUnit>().Select(x => x.Start).OrderBy(x => x).ToList());

    [Fact]
    public void TwoDevicesSyncTheirUnitsThroughDropbox()
    {
        using var servers = new StubServers();
        var first = AppDevice.StartFresh();
        Run("tap startFab");
        Thread.Sleep(1000);
        Run("tap stopFab", "nav", "menu settings", "item tabs 2", "item list 0", "choose 1");
        AppDevice.WaitFor(() => Settings.SyncedTimestampCloud_Dropbox != DateTimeOffset.MinValue);
        Assert.Equal("alex@example.com", Settings.CloudUser);
        Assert.StartsWith("https://www.dropbox.com/oauth2/authorize?", Assert.Single(Device.Device.BrowserUrls));
        // Reset login keeps Dropbox chosen; the next sync signs in again.
        Run("item list 2");
        Assert.Equal((SyncMode.Dropbox, null), (Settings.SyncMode, Settings.CloudUser));
        Run("item list 1");
        AppDevice.WaitFor(() => Settings.CloudUser != null);
        Assert.Equal(2, Device.Device.BrowserUrls.Count);
        Leave();

        // The second device signs in, merges its unit into the first one's database and uploads.
        // Cloud times are kept to the second and within 2 seconds count as unchanged, so its
        // upload comes over 3 seconds after the first one's.
        AppDevice.StartFresh();
        Run("tap startFab");
        Thread.Sleep(3000);
        Run("tap stopFab", "nav", "menu settings", "item tabs 2", "item list 0", "choose 1");
        AppDevice.WaitFor(() => Settings.SyncedTimestampCloud_Dropbox != DateTimeOffset.MinValue);
        var both = Starts();
        Assert.Equal(2, both.Count);
        Leave();

        // The first device downloads it at start.
        AppDevice.Start(first);
        AppDevice.WaitFor(() => DatabaseHelper.Db.Table<WorkUnit>().Count() == 2);
        Device.Device.Main.WaitIdle();
        Assert.Equal(both, Starts());
        Assert.Equal(2, Device.Device.Screen().Split('\n').Count(x => x.Contains(": No task | ")));
        Leave();
    }

    [Fact]
    public void SyncStatusUploadsNewLocalDataDownloadsNewCloudDataAndElseDoesNothing()
    {
        AppDevice.Start(AppDevice.NewDir());
        var local = File.GetLastWriteTimeUtc(App.DatabasePath);
        var synced = DateTimeOffset.UtcNow.AddDays(-1);
        var offset = TimeSpan.FromSeconds(30);
        // The cloud and local changes in seconds since the last sync (null: no cloud file).
        SyncAction Action(int? cloud, int localChange) =>
            new SyncStatus().UpdateSyncStatus(cloud is { } c ? synced.AddSeconds(c) : null, offset, local.AddSeconds(-localChange), synced).SyncAction;

        Assert.Equal(SyncAction.Upload, Action(null, 0));
        Assert.Equal(SyncAction.Download, Action(3, 0));
        Assert.Equal(SyncAction.Download, Action(-3, 60));
        Assert.Equal(SyncAction.Upload, Action(2, 3));
        Assert.Equal(SyncAction.None, Action(2, -2));
        Assert.Equal(local + offset, new SyncStatus().UpdateSyncStatus(null, offset, local, synced).AdjustedDbLastWriteTime);
    }

    static WorkUnit Add(int hour, string description) => Device.Device.Main.Invoke(() =>
        DatabaseHelper.AddUpdateWorkUnit(WorkUnit.CreateNew(DateTime.Today.AddHours(hour), DateTime.Today.AddHours(hour).AddMinutes(30), TimeSpan.FromMinutes(30), description: description)));

    [Fact]
    public async Task ApplyNewDatabaseMergesLocalUnitsIntoTheDownloadedOne()
    {
        // The other device: a review and a unit of its own, ids 1 and 2.
        AppDevice.Start(AppDevice.NewDir());
        Add(8, "Review");
        Add(9, "Theirs");
        var downloaded = DatabaseHelper.GetCompressedDatabaseData();

        // This device: the same review with a longer description (id 1), and another unit with id 2.
        AppDevice.Start(AppDevice.NewDir());
        Add(8, "Review with the client");
        Assert.Equal(2, Add(10, "Mine").WorkUnitId);

        Assert.True(await DatabaseHelper.ApplyNewDatabase(new MemoryStream(downloaded), merge: true));
        var units = DatabaseHelper.Db.Table<WorkUnit>().OrderBy(x => x.Start).ToList();
        Assert.Equal(["Review with the client", "Theirs", "Mine"], units.Select(x => x.Description));
        Assert.Equal([1, 2, 3], units.Select(x => x.WorkUnitId));

        // Without a merge the downloaded database replaces the local one.
        Assert.False(await DatabaseHelper.ApplyNewDatabase(new MemoryStream(downloaded)));
        Assert.Equal(["Review", "Theirs"], DatabaseHelper.Db.Table<WorkUnit>().OrderBy(x => x.Start).Select(x => x.Description));
    }
}
