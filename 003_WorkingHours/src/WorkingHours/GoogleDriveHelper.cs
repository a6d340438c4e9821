/*
 * Synchronizes the local database with one data file in a WorkingHours folder on Google Drive,
 * through Drive's REST API. Sync first gets an access token, either from secure storage, by
 * refreshing it, or by redeeming a sign-in code. It then builds a status from the remote file
 * listing and uploads, downloads or does nothing. Uploads write the main file and a dated backup
 * in parallel. Downloads hand the stream to DatabaseHelper, and if a merge changed local data,
 * Sync calls itself again to upload. Every Drive call goes through SendRequest, which adds the
 * bearer token and turns failed responses into SyncException.
 */
using System.Collections.Immutable;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using MeltaRo;
using SyncException = MeltaRo.SyncException<WorkingHours.GoogleError>;
#nullable enable

namespace WorkingHours;

static class GoogleDriveHelper
{
    /// <summary>
    /// Includes the database version, so GetRelevantFiles only matches files of this version.
    /// </summary>
    static string FileName = $"data_v{DatabaseHelper.Version}.wh";
    /// <summary>
    /// Computed on every access, so there is one backup per calendar day and version; on a new day
    /// no match is found and UpdateFile creates a fresh file.
    /// </summary>
    static string BackupFileName => $"backup_{DateTime.Today:yyyy-MM-dd}_v{DatabaseHelper.Version}.wh";

    /// <summary>
    /// Key of the stored OAuth response in SecureStorage, also passed to SyncManager.ResetLogin.
    /// </summary>
    public const string UserName = "GoogleDrive";
    public static string RedirectUri = "com.googleusercontent.apps.your-client-id:/oauth2redirect";

    /// <summary>
    /// Custom Drive property holding the local database write time in round-trip format;
    /// GetSyncStatus reads it as the remote modification time instead of Drive's own timestamp.
    /// </summary>
    private const string ModifiedDateCustomProperty = "myModifiedDate";
    private const string UrlRoot = "https://www.googleapis.com/drive/v3";

    public const string ClientId = "YOUR_CLIENT_ID";
    public const string ClientSecret = null;

    /// <summary>
    /// Returns true when a pass finished, including when nothing needed doing, and false when it
    /// was abandoned or failed. syncAction forces a direction, merge makes a download merge instead
    /// of replace, syncStatus reuses the status of an earlier pass, and retry lets the auth-error
    /// retries run only once.
    /// </summary>
    public static async Task<bool> Sync(SyncFeedbackHost feedbackHost, SyncAction syncAction = SyncAction.None, bool merge = false, GoogleDriveSyncStatus? syncStatus = null, bool retry = false)
    {
        try
        {
            var cancelToken = feedbackHost.CancelToken;
            var accessToken = await GetAccessToken(retry, null, cancelToken);
            if (accessToken == null)
            {
                // A background sync cannot show the sign-in page, so it gives up quietly.
                if (feedbackHost.FromBackground)
                    return false;

                // Offline access with prompt=consent asks Google for a refresh token; the
                // drive.file scope limits access to files the app itself creates.
                var authResult = await UnifiedAuth.AuthenticateAsync($"https://accounts.google.com/o/oauth2/v2/auth?access_type=offline&prompt=consent&response_type=code&client_id={ClientId}.apps.googleusercontent.com&redirect_uri={WebUtility.UrlEncode(RedirectUri)}&scope={WebUtility.UrlEncode("https://www.googleapis.com/auth/drive.file")}", RedirectUri, cancelToken);
                var authCode = authResult["code"];

                // With no code, no error and no redirect URL, the sign-in was closed and is
                // treated as a quiet failure.
                if (authCode != null)
                    accessToken = await GetAccessToken(false, authCode, cancelToken);
                else if (authResult["error"] == "access_denied")
                    throw new SyncUserCancelException();
                else if (authResult.Url != null)
                    throw new Exception($"{authResult["error"]}: {authResult["error_description"]}");
                else
                    return false;
            }

            // The account email is fetched only while no cloud user is recorded.
            if (Settings.CloudUser == null)
            {
                var about = await SendRequest<GoogleAbout>(HttpMethod.Get, $"{UrlRoot}/about?fields=user", accessToken, GoogleJsonContext.Default.GoogleAbout, cancelToken);
                SyncManager.TrySetCloudUser(about.user.emailAddress);
            }

            cancelToken.ThrowIfCancellationRequested();

            // A status passed in from the previous pass skips the folder lookup and file listing.
            var status = syncStatus ?? await GetSyncStatus(accessToken, cancelToken) as GoogleDriveSyncStatus;

            cancelToken.ThrowIfCancellationRequested();

            // A forced Download overrides everything; otherwise a forced Upload or a status that
            // calls for upload takes this branch.
            if (syncAction is not SyncAction.Download && (syncAction is SyncAction.Upload || status!.SyncAction is SyncAction.Upload))
            {
                // If the remote file moved more than 2 seconds from the last synced cloud time
                // (e.g. 10:00:05 against 10:00:01), it is downloaded and merged first instead of
                // being overwritten; merge=true keeps that pass from coming back here.
                if (!merge && status.RemoteModified is { } remoteModified && (remoteModified - Settings.SyncedTimestampCloud_GoogleDrive).Duration() > TimeSpan.FromSeconds(2))
                    return await Sync(feedbackHost, SyncAction.Download, merge: true, status);

                // The same compressed bytes go to both the main file and the backup.
                var dbData = DatabaseHelper.GetCompressedDatabaseData(cancelToken);

                // Both uploads run concurrently and their responses are disposed. Only the main
                // file carries the write-time property. The backup passes no properties, so once
                // it exists it is replaced by a plain media upload.
                foreach (var response in await Task.WhenAll([
                    UpdateFile(accessToken, status.RemoteFile!, new() { [ModifiedDateCustomProperty] = status.AdjustedDbLastWriteTime.ToString("o") }, dbData, FileName, status.FolderId, cancelToken),
                    UpdateFile(accessToken, status.RemoteBackupFile, null, dbData, BackupFileName, status.FolderId, cancelToken)]))
                    response.Dispose();

                feedbackHost.UploadFinished(merge, status, "syncedDatabaseTimestampGoogleDrive", "syncedDatabaseTimestampCloudGoogleDrive");
            }
            else if (syncAction is SyncAction.Download || status!.SyncAction is SyncAction.Download)
            {
                // A local database more than 2 seconds past its last synced time is merged rather
                // than replaced, so local edits are kept.
                merge = merge || (status.DbLastWriteTime - Settings.SyncedTimestamp_GoogleDrive).Duration() > TimeSpan.FromSeconds(2);

                var downloadUrl = $"{UrlRoot}/files/{status.RemoteFile!.id}?alt=media";
                using var downloadResponse = await SendRequest(HttpMethod.Get, downloadUrl, accessToken, cancelToken);
                await using var stream = await downloadResponse.Content.ReadAsStreamAsync(cancelToken);
                // True means the merge changed the local database: its new write time goes into
                // the status and the result is uploaded in a second pass.
                var applyResult = await DatabaseHelper.ApplyNewDatabase(stream, merge, cancelToken);
                if (applyResult)
                {
                    status.DbLastWriteTime = File.GetLastWriteTimeUtc(App.DatabasePath);
                    return await Sync(feedbackHost, SyncAction.Upload, true, status);
                }

                // These are the two values the 2-second checks above compare against, so storing
                // them marks the current state as synced.
                Settings.SyncedTimestamp_GoogleDrive = File.GetLastWriteTimeUtc(App.DatabasePath);
                Settings.SyncedTimestampCloud_GoogleDrive = status.RemoteModified!.Value;
                feedbackHost.DownloadFinished();
            }
            else
                feedbackHost.NoActionFinished();

            return true;
        }
        catch (Exception ex)
        {
            // A rejected or malformed grant resets the stored login, and on a first attempt the
            // sync restarts from authentication.
            if (ex is OAuthException { Response.error: "invalid_grant" or "invalid_request" })
            {
                SyncManager.ResetLogin(UserName);
                if (!retry)
                    return await Sync(feedbackHost, retry: true);
            }
            else if (ex is SyncException { Error.error.code: 401 } && !retry)
                return await Sync(feedbackHost, retry: true);
            else if (ex is SyncException { Error.error.errors: { } errors } && errors.Any(x => x.reason == "storageQuotaExceeded"))
                SyncManager.ShowInsufficientSpaceDialog(feedbackHost);
            else
                SyncManager.HandleSyncException(feedbackHost, ex);

            // A second auth failure also ends here, returning false without further handling.
            return false;
        }
    }

    /// <summary>
    /// POSTs a new file when file is null and PATCHes it otherwise. Multipart sends JSON metadata
    /// followed by the bytes. For example, a new file gets multipart with name and parent, the main
    /// file always gets multipart because it passes properties, and an existing backup gets media.
    /// </summary>
    static Task<HttpResponseMessage> UpdateFile(string accessToken, GFile? file, Dictionary<string, string>? props, byte[] data, string fileName, string? parentId, CancellationToken cancelToken)
    {
        HttpContent content = new ByteArrayContent(data);
        content.Headers.ContentType = new("application/x-binary");

        var uploadType = props == null && file != null ? "media" : "multipart";
        if (uploadType == "multipart")
        {
            JsonContent fileContent;
            if (file == null)
                fileContent = JsonContent.Create(new GFile { name = fileName, parents = [parentId!], properties = props }, GoogleJsonContext.Default.GFile);
            else
                fileContent = JsonContent.Create(new GFile { properties = props }, GoogleJsonContext.Default.GFile);

            content = new MultipartContent("related") { fileContent, content };
        }

        // The empty fields parameter asks Drive to return no file fields in the response.
        var url = $"https://www.googleapis.com/upload/drive/v3/files{(file == null ? "" : $"/{file.id}")}?uploadType={uploadType}&fields=";

        return SendRequest(file == null ? HttpMethod.Post : HttpMethod.Patch, url, accessToken, cancelToken, content);
    }

    /// <summary>
    /// Lists the non-trashed main file and today's backup in the folder, with id, name and custom
    /// properties.
    /// </summary>
    static Task<GoogleFileList> GetRelevantFiles(string accessToken, string folderId, CancellationToken cancelToken)
    {
        var query = WebUtility.UrlEncode($"(name='{FileName}' or name='{BackupFileName}') and trashed=false and '{folderId}' in parents");
        var url = $"{UrlRoot}/files?fields=files(id,name,properties)&q={query}";
        return SendRequest(HttpMethod.Get, url, accessToken, GoogleJsonContext.Default.GoogleFileList, cancelToken);
    }

    /// <summary>
    /// Looks for a WorkingHours folder at the Drive root and creates it when none is found; if
    /// several match, the first listed is used.
    /// </summary>
    static async Task<string> GetWorkingHoursFolderId(string accessToken, CancellationToken cancelToken)
    {
        const string query = $"name='WorkingHours' and mimeType='application/vnd.google-apps.folder' and trashed=false and 'root' in parents";

        var url = $"{UrlRoot}/files?fields=files(id)&q={WebUtility.UrlEncode(query)}";
        var workingHoursFolder = (await SendRequest(HttpMethod.Get, url, accessToken, GoogleJsonContext.Default.GoogleFileList, cancelToken).ConfigureAwait(false)).files.FirstOrDefault();
        if (workingHoursFolder == null)
        {
            var payload = JsonContent.Create<GFile>(new() { name = "WorkingHours", mimeType = "application/vnd.google-apps.folder", parents = ["root"] }, GoogleJsonContext.Default.GFile);
            workingHoursFolder = await SendRequest(HttpMethod.Post, $"{UrlRoot}/files", accessToken, GoogleJsonContext.Default.GFile, cancelToken, payload).ConfigureAwait(false);
        }

        return workingHoursFolder.id;
    }

    /// <summary>
    /// UpdateSyncStatus compares the remote property time, the clock offset and the last synced
    /// timestamps to choose the action.
    /// </summary>
    static async Task<SyncStatus> GetSyncStatus(string accessToken, CancellationToken cancelToken)
    {
        var folderId = await GetWorkingHoursFolderId(accessToken, cancelToken).ConfigureAwait(false);

        // The file listing runs together with a time lookup; the returned clock offset feeds the status
        // comparison.
        var (filesList, clockOffset) = await SyncManager.GetFileAndNtp(GetRelevantFiles(accessToken, folderId, cancelToken), cancelToken).ConfigureAwait(false);
        var remoteFile = filesList.files.Find(x => x.name == FileName);
        var remoteBackupFile = filesList.files.Find(x => x.name == BackupFileName);

        DateTimeOffset? remoteModified = null;
        if (remoteFile != null)
        {
            // The main file is expected to carry the custom property; First throws if it is
            // absent.
            var dbLastWriteTimeStr = remoteFile.properties!.First(x => x.Key == ModifiedDateCustomProperty).Value;
            remoteModified = DateTimeOffset.ParseExact(dbLastWriteTimeStr, "o", null);
        }

        return new GoogleDriveSyncStatus { FolderId = folderId, RemoteFile = remoteFile, RemoteBackupFile = remoteBackupFile }
            .UpdateSyncStatus(remoteModified, clockOffset, Settings.SyncedTimestamp_GoogleDrive, Settings.SyncedTimestampCloud_GoogleDrive);
    }

    /// <summary>
    /// Returns the stored token while it stays valid for more than 6 more minutes, otherwise
    /// refreshes it with the stored refresh token. With exchangeToken set and isRefresh false, it
    /// redeems a sign-in code. Returns null only when nothing is stored, and saves each new
    /// response back to SecureStorage.
    /// </summary>
    static async Task<string?> GetAccessToken(bool isRefresh, string? exchangeToken, CancellationToken cancelToken)
    {
        GoogleOAuthResponse? authResponse;
        if (exchangeToken == null)
        {
            var secureAuthResponse = SecureStorage.Get(UserName);
            if (secureAuthResponse == null)
                return null;

            authResponse = JsonSerializer.Deserialize(secureAuthResponse, GoogleJsonContext.Default.GoogleOAuthResponse);
            // isRefresh forces a refresh even for an unexpired token, as on the retry after a 401.
            if (!isRefresh && authResponse!.expires_at > DateTime.UtcNow.AddMinutes(6))
                return authResponse.access_token;

            isRefresh = true;
            exchangeToken = authResponse!.refresh_token;
        }

        Dictionary<string, string?> content = new()
        {
            ["grant_type"] = isRefresh ? "refresh_token" : "authorization_code",
            ["client_id"] = ClientId,
            ["client_secret"] = ClientSecret,
            [isRefresh ? "refresh_token" : "code"] = exchangeToken,
        };

        // redirect_uri is sent only for the code exchange and must match the one used at sign-in.
        if (!isRefresh)
            content["redirect_uri"] = RedirectUri;

        using var response = await Tools.HttpClient.PostAsync("https://oauth2.googleapis.com/token", new FormUrlEncodedContent(content), cancelToken).ConfigureAwait(false);

        authResponse = await response.Content.ReadFromJsonAsync(GoogleJsonContext.Default.GoogleOAuthResponse, cancelToken).ConfigureAwait(false);
        authResponse!.ThrowIfAccessTokenMissing();
        // Refresh responses may omit the refresh token, so the one just used is kept for the next
        // refresh.
        if (isRefresh)
            authResponse.refresh_token = exchangeToken;

        // expires_in counts seconds from now, e.g. 3599 gives an expiry about an hour ahead;
        // storing an absolute time lets the 6-minute check run later.
        authResponse.expires_at = DateTime.UtcNow.AddSeconds(authResponse.expires_in);
        SecureStorage.Set(UserName, JsonSerializer.Serialize(authResponse, GoogleJsonContext.Default.GoogleOAuthResponse));

        return authResponse.access_token;
    }

    /// <summary>
    /// Deserializes the body of a successful response; failures were already thrown by the overload
    /// below.
    /// </summary>
    static async Task<T?> SendRequest<T>(HttpMethod method, string url, string accessToken, JsonTypeInfo<T> typeInfo, CancellationToken cancelToken, HttpContent? content = null)
    {
        using var response = await SendRequest(method, url, accessToken, cancelToken, content).ConfigureAwait(false);

        return await response.Content.ReadFromJsonAsync(typeInfo, cancelToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the response undisposed on success, so the caller owns it. Any non-success status
    /// becomes a SyncException carrying the parsed Google error, which Sync inspects for 401 and
    /// quota errors.
    /// </summary>
    static async Task<HttpResponseMessage> SendRequest(HttpMethod method, string url, string accessToken, CancellationToken cancelToken, HttpContent? content = null)
    {
        using var requestMessage = new HttpRequestMessage(method, url) { Content = content };
        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        var response = await Tools.HttpClient.SendAsync(requestMessage, cancelToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
            return response;

        throw await SyncException.FromResponse(response, GoogleJsonContext.Default.GoogleError, cancelToken).ConfigureAwait(false);
    }
}
