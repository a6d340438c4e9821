using System.Buffers.Binary;
using System.Net.Sockets;
using WorkingHours.Sync;

namespace WorkingHours;

/// <summary>
/// The value is the entry's index in the sync-mode list preference.
/// </summary>
public enum SyncMode { Disabled, Dropbox, GoogleDrive, WebDAV }

public enum SyncAction { None, Upload, Download }

/// <summary>
/// Runs the sync of the chosen provider. One sync runs at a time: an automatic one started
/// meanwhile is skipped, a forced one waits for it.
/// </summary>
internal static class SyncManager
{
	static readonly SemaphoreSlim running = new(1, 1);
	static readonly string[] logins = [DropboxHelper.UserName, GoogleDriveHelper.UserName, WebDavHelper.UserName];

	/// <summary>
	/// fromBackground is false only while the app is in front; otherwise no sign-in page can open.
	/// </summary>
	public static async Task<SyncResult> Sync(bool showError = true, bool? fromBackground = false, bool forceSync = false)
	{
		if (Settings.SyncMode == SyncMode.Disabled || !await running.WaitAsync(forceSync ? Timeout.Infinite : 0))
			return SyncResult.NoData;

		try
		{
			var host = new SyncFeedbackHost(showError, fromBackground ?? true);
			await (Settings.SyncMode switch
			{
				SyncMode.Dropbox => DropboxHelper.Sync(host),
				SyncMode.GoogleDrive => GoogleDriveHelper.Sync(host),
				SyncMode.WebDAV => WebDavHelper.Sync(host),
				_ => Task.FromResult(false),
			});
			return host.Result;
		}
		finally
		{
			running.Release();
		}
	}

	public static void TrySetCloudUser(string? user) => Settings.CloudUser = user;

	public static void ResetLogin(string userName)
	{
		SecureStorage.Remove(userName);
		Settings.CloudUser = null;
	}

	public static void ClearCachedAuthToken()
	{
		foreach (var login in logins)
			SecureStorage.Remove(login);
		Settings.CloudUser = null;
	}

	public static bool CanClearCachedAuthToken() => logins.Any(x => SecureStorage.Get(x) != null);

	public static void ShowInsufficientSpaceDialog(SyncFeedbackHost host)
	{
		if (!host.FromBackground)
			MainThread.BeginInvokeOnMainThread(() => Tools.ShowInfoDialog("The cloud storage is full. Free up space there, then sync again.", "Cloud sync"));
	}

	/// <summary>
	/// A sign-in the user cancelled is no error.
	/// </summary>
	public static void HandleSyncException(SyncFeedbackHost host, Exception ex)
	{
		if (ex is SyncUserCancelException or OperationCanceledException)
			return;

		Mixpanel.LogException(ex, true, new());
		if (host.ShowError)
			MainThread.BeginInvokeOnMainThread(() => Tools.ShowToast(ex.Message));
	}

	/// <summary>
	/// The file request and a network time lookup run together; the second value is the device
	/// clock's offset from network time (zero when the lookup fails).
	/// </summary>
	public static async Task<(T, TimeSpan)> GetFileAndNtp<T>(Task<T> fileTask, CancellationToken cancelToken)
	{
		var offset = GetClockOffset(cancelToken);
		return (await fileTask.ConfigureAwait(false), await offset.ConfigureAwait(false));
	}

	/// <summary>
	/// SNTP: the server's transmit time against the middle of the round trip.
	/// </summary>
	static async Task<TimeSpan> GetClockOffset(CancellationToken cancelToken)
	{
		try
		{
			using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
			cts.CancelAfter(3000);
			using var socket = new Socket(SocketType.Dgram, ProtocolType.Udp);
			await socket.ConnectAsync("pool.ntp.org", 123, cts.Token).ConfigureAwait(false);
			var packet = new byte[48];
			packet[0] = 0x1B; // version 3, client
			var sent = DateTime.UtcNow;
			await socket.SendAsync(packet, cts.Token).ConfigureAwait(false);
			await socket.ReceiveAsync(packet, cts.Token).ConfigureAwait(false);
			var received = DateTime.UtcNow;
			var seconds = BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(40)) + BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(44)) / 4294967296.0;
			return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds) - (sent + (received - sent) / 2);
		}
		catch (Exception)
		{
			return TimeSpan.Zero;
		}
	}
}

/// <summary>
/// One sync run: what it may show and how it ended. A background run cannot sign in.
/// </summary>
internal sealed class SyncFeedbackHost(bool showError, bool fromBackground)
{
	public bool ShowError { get; } = showError;
	public bool FromBackground { get; } = fromBackground;
	/// <summary>
	/// A sync that hangs must not hold off every later one.
	/// </summary>
	public CancellationToken CancelToken { get; } = new CancellationTokenSource(TimeSpan.FromMinutes(10)).Token;
	public SyncResult Result { get; private set; } = SyncResult.Failed;

	/// <summary>
	/// Keeps the local and the uploaded modified time under the provider's keys; after a merge the
	/// local database was replaced as well.
	/// </summary>
	public void UploadFinished(bool merge, SyncStatus status, string localTimestampKey, string cloudTimestampKey)
	{
		SettingsHelper.SetSetting(localTimestampKey, status.DbLastWriteTime);
		SettingsHelper.SetSetting(cloudTimestampKey, new DateTimeOffset(status.AdjustedDbLastWriteTime));
		if (merge)
			DownloadFinished();
		else
			Result = SyncResult.NoData;
	}

	/// <summary>
	/// The database file was replaced, so everything reloads from it.
	/// </summary>
	public void DownloadFinished()
	{
		Result = SyncResult.NewData;
		MainThread.BeginInvokeOnMainThread(App.Restart);
	}

	public void NoActionFinished() => Result = SyncResult.NoData;
}

/// <summary>
/// Compares the remote and local modified times with those of the last sync; up to 2 seconds of
/// difference count as unchanged.
/// </summary>
internal class SyncStatus
{
	TimeSpan clockOffset;

	public SyncAction SyncAction { get; set; }
	public DateTimeOffset? RemoteModified { get; set; }
	public DateTime DbLastWriteTime { get; set; }
	/// <summary>
	/// The local write time in network time; this is what goes to the cloud as modified time.
	/// </summary>
	public DateTime AdjustedDbLastWriteTime => DbLastWriteTime + clockOffset;

	public SyncStatus UpdateSyncStatus(DateTimeOffset? remoteModified, TimeSpan clockOffset, DateTime syncedLocal, DateTimeOffset syncedCloud)
	{
		RemoteModified = remoteModified;
		this.clockOffset = clockOffset;
		DbLastWriteTime = File.GetLastWriteTimeUtc(App.DatabasePath);
		var tolerance = TimeSpan.FromSeconds(2);
		SyncAction = remoteModified is not { } remote ? SyncAction.Upload
			: (remote - syncedCloud).Duration() > tolerance ? SyncAction.Download
			: (DbLastWriteTime - syncedLocal).Duration() > tolerance ? SyncAction.Upload
			: SyncAction.None;
		return this;
	}
}
