using System.Xml.Linq;

namespace WorkingHours.Sync;

/// <summary>
/// Syncs with a folder on a WebDAV server, the way the Dropbox and Google Drive helpers do. The
/// database's modified time is kept in a custom property of the remote file.
/// </summary>
static class WebDavHelper
{
	public const string UserName = "WebDAV";
	const string Folder = "WorkingHours/";
	const string SyncedKey = "syncedDatabaseTimestampWebDAV";
	const string SyncedCloudKey = "syncedDatabaseTimestampCloudWebDAV";
	static readonly XName ModifiedProperty = XName.Get("myModifiedDate", "urn:workinghours");
	static readonly XName LastModified = XName.Get("getlastmodified", "DAV:");

	static string FileName => $"{Folder}data_v{DatabaseHelper.Version}.wh";
	static string BackupFileName => $"{Folder}backup_{DateTime.Today:yyyy-MM-dd}_v{DatabaseHelper.Version}.wh";
	static DateTime SyncedTimestamp => SettingsHelper.GetSetting<DateTime>(SyncedKey);
	static DateTimeOffset SyncedTimestampCloud => SettingsHelper.GetSetting<DateTimeOffset>(SyncedCloudKey);

	public static async Task<bool> Sync(SyncFeedbackHost feedbackHost, SyncAction syncAction = SyncAction.None, bool merge = false, WebDavSyncStatus? syncStatus = null, bool retry = false)
	{
		try
		{
			var cancelToken = feedbackHost.CancelToken;
			var credentials = SecureStorage.Get(UserName) is { } stored ? JsonSerializer.Deserialize(stored, WebDavJsonContext.Default.WebDavCredentials) : null;
			if (credentials == null)
			{
				// Asking for the server and login needs a screen.
				if (feedbackHost.FromBackground || (credentials = await WebDAV.GetCredentials(cancelToken)) == null)
					return false;
			}

			using var client = new WebDavClient(credentials);
			var status = syncStatus ?? await GetSyncStatus(client, cancelToken);

			// The server answered, so the login is kept for the next syncs.
			SecureStorage.Set(UserName, JsonSerializer.Serialize(credentials, WebDavJsonContext.Default.WebDavCredentials));
			if (Settings.CloudUser == null)
				SyncManager.TrySetCloudUser(credentials.Username);

			cancelToken.ThrowIfCancellationRequested();

			if (syncAction is not SyncAction.Download && (syncAction is SyncAction.Upload || status.SyncAction is SyncAction.Upload))
			{
				// A remote file changed since the last sync is merged in first.
				if (!merge && status.RemoteModified is { } remoteModified && (remoteModified - SyncedTimestampCloud).Duration() > TimeSpan.FromSeconds(2))
					return await Sync(feedbackHost, SyncAction.Download, true, status);

				var data = DatabaseHelper.GetCompressedDatabaseData(cancelToken);
				await client.EnsureFolderCreated(Folder, cancelToken);
				await Task.WhenAll(client.PutFile(FileName, data, cancelToken), client.PutFile(BackupFileName, data, cancelToken));

				var props = await client.Proppatch(FileName, new() { [ModifiedProperty] = status.AdjustedDbLastWriteTime.ToString("o") }, cancelToken);
				if (props.FirstOrDefault(x => !x.IsSuccessful) is { } failed)
					throw new SyncWebDavException($"The server did not keep the property {failed.Name.LocalName} ({failed.StatusCode}).", failed.StatusCode);

				feedbackHost.UploadFinished(merge, status, SyncedKey, SyncedCloudKey);
			}
			else if (syncAction is SyncAction.Download || status.SyncAction is SyncAction.Download)
			{
				// Local changes since the last sync are merged into the downloaded database.
				merge = merge || (status.DbLastWriteTime - SyncedTimestamp).Duration() > TimeSpan.FromSeconds(2);

				await using (var stream = await client.GetFileAsStream(FileName, cancelToken))
				{
					if (await DatabaseHelper.ApplyNewDatabase(stream, merge, cancelToken))
					{
						status.DbLastWriteTime = File.GetLastWriteTimeUtc(App.DatabasePath);
						return await Sync(feedbackHost, SyncAction.Upload, true, status);
					}
				}

				SettingsHelper.SetSetting(SyncedKey, File.GetLastWriteTimeUtc(App.DatabasePath));
				SettingsHelper.SetSetting(SyncedCloudKey, status.RemoteModified!.Value);
				feedbackHost.DownloadFinished();
			}
			else
				feedbackHost.NoActionFinished();

			return true;
		}
		catch (Exception ex)
		{
			// Refused login: it is asked for again, once.
			if (ex is WebDavException { StatusCode: HttpStatusCode.Unauthorized })
			{
				SyncManager.ResetLogin(UserName);
				if (!retry)
					return await Sync(feedbackHost, retry: true);
			}
			else if (ex is WebDavException { StatusCode: HttpStatusCode.InsufficientStorage })
				SyncManager.ShowInsufficientSpaceDialog(feedbackHost);
			else
				SyncManager.HandleSyncException(feedbackHost, ex);

			return false;
		}
	}

	/// <summary>
	/// A remote file without the custom property (not written by this app) counts with the
	/// server's modified time.
	/// </summary>
	static async Task<WebDavSyncStatus> GetSyncStatus(WebDavClient client, CancellationToken cancelToken)
	{
		var (file, clockOffset) = await SyncManager.GetFileAndNtp(client.GetResource(FileName, [ModifiedProperty, LastModified], cancelToken), cancelToken);
		DateTimeOffset? remoteModified = file == null ? null
			: file.Properties.Find(x => x.Name == ModifiedProperty) is { } property ? DateTimeOffset.ParseExact(property.Value, "o", null)
			: file.LastModifiedDate;
		var status = new WebDavSyncStatus { RemoteFile = file };
		status.UpdateSyncStatus(remoteModified, clockOffset, SyncedTimestamp, SyncedTimestampCloud);
		return status;
	}
}
