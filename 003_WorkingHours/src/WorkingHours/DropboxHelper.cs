/*
 * Runs a two-way sync of the local database file with Dropbox, using OAuth with PKCE and a token
 * store kept under UserName in SecureStorage. Sync gets a token through GetAccessToken, reads the
 * remote file's metadata via GetRemoteFile and GetSyncStatus, and then uploads, downloads or does
 * nothing. It re-enters itself to chain a merge-download before an upload, or an upload after a
 * merge-download. SendRequest carries every authenticated API call and turns non-success responses
 * into SyncException<DropboxError>, which Sync's catch blocks map to re-login, a single retry or
 * user feedback.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using static MeltaRo.Tools;

namespace WorkingHours;

static partial class DropboxHelper
{
	/// <summary>
	/// Returns true when the chosen action finished, and false when it failed, was declined, or
	/// needs interaction while running in the background. The retry flag allows one extra attempt
	/// after token errors, so a second token failure ends with false instead of recursing forever.
	/// </summary>
	public static async Task<bool> Sync(SyncFeedbackHost feedbackHost, SyncAction syncAction = SyncAction.None, bool merge = false, SyncStatus? syncStatus = null, bool retry = false)
	{
		try
		{
			// Get access token
			var cancelToken = feedbackHost.CancelToken;
			// Passing retry as isRefresh forces a token refresh on the retried call, even if the
			// stored token has not yet reached its expiry margin.
			var accessToken = await GetAccessToken(retry, null, null, cancelToken);
			if (accessToken is null)
			{
				// We can't authenticate in background; user interaction is required
				if (feedbackHost.FromBackground)
				{
					return false;
				}

				// Authenticate with PKCE
				var verifierBytes = new byte[128];
				RandomNumberGenerator.Create().GetBytes(verifierBytes);
				// 128 random bytes give 172 base64 characters, or 171 after trimming padding.
				// Converting to the URL-safe alphabet and cutting to 128 characters yields a
				// verifier of the maximum length PKCE allows.
				var codeVerifier = Convert.ToBase64String(verifierBytes).TrimEnd('=').Replace('+', '-').Replace('/', '_')[..128];

				var sha256 = SHA256.HashData(Encoding.UTF8.GetBytes(codeVerifier));
				var codeChallenge = Convert.ToBase64String(sha256).TrimEnd('=').Replace('+', '-').Replace('/', '_');

				var uri = "https://www.dropbox.com/oauth2/authorize?response_type=code" +
						$"&client_id={AppKey}" +
						$"&redirect_uri={WebUtility.UrlEncode(CallbackUrl)}" +
						"&token_access_type=offline" +
						$"&scope={WebUtility.UrlEncode("account_info.read files.content.read files.content.write")}" +
						"&code_challenge_method=S256&code_challenge=" + codeChallenge;

				var auth = await MeltaRo.UnifiedAuth.AuthenticateAsync(uri, CallbackUrl, cancelToken);

				var exchangeCode = auth["code"];
				if (exchangeCode is not null)
				{
					accessToken = await GetAccessToken(false, exchangeCode, codeVerifier, cancelToken);
				}
				else if (auth["error"] == "access_denied")
				{
					//The user cancelled the auth flow
					throw new MeltaRo.SyncUserCancelException();
				}
				else if (auth.Url is not null)
				{
					// A callback arrived without a code and with an error other than
					// access_denied, so the provider's error text is surfaced.
					throw new Exception(auth["error"] + ": " + auth["error_description"]);
				}
				else
				{
					// With no callback URL the flow ended without any result, and sync stops
					// quietly.
					return false;
				}
			}

			// Log into account
			if (Settings.CloudUser is null)
			{
				using var accountResponse = await SendRequest("https://api.dropboxapi.com/2/users/get_current_account",
					accessToken!, cancelToken);
				// The account email is fetched only once, while no cloud user is stored.
				var account = await accountResponse.Content.ReadFromJsonAsync(DropboxJsonContext.Default.DropboxAccount, cancelToken)!;
				SyncManager.TrySetCloudUser(account!.email);
			}

			// Cancellation is checked between network steps so a cancelled sync stops before the
			// next request.
			cancelToken.ThrowIfCancellationRequested();

			// Download database info
			var status = syncStatus ?? await GetSyncStatus(accessToken!, cancelToken);

			cancelToken.ThrowIfCancellationRequested();

			// Check what needs to be done
			if (syncAction is not SyncAction.Download &&
				(syncAction is SyncAction.Upload || status.SyncAction is SyncAction.Upload))
			{
				// A remote timestamp more than 2 seconds away from the last synced cloud timestamp
				// means the remote file changed elsewhere. For example, remote 10:00:05 against
				// synced 10:00:02 gives 3 s, so the remote file is merged in first. That download
				// re-uploads with merge true, which skips this check and prevents a loop.
				if (!merge && status.RemoteModified is { } remoteModified && (remoteModified - Settings.SyncedTimestampCloud_Dropbox).Duration() > TimeSpan.FromSeconds(2))
				{
					return await Sync(feedbackHost, SyncAction.Download, true, status);
				}

				// Upload database
				var data = DatabaseHelper.GetCompressedDatabaseData(cancelToken);
				// The "s" format gives yyyy-MM-ddTHH:mm:ss without fractions, and the appended Z
				// marks it as UTC for client_modified.
				var modified = $"{status.AdjustedDbLastWriteTime:s}Z";
				// The same bytes go to the main file and to a dated backup in parallel. Only the
				// main file carries client_modified, and a second upload on the same day
				// overwrites that day's backup.
				foreach (var response in await Task.WhenAll(
					UploadFileAsync(accessToken!, FileName, data, cancelToken, modified),
					UploadFileAsync(accessToken!, BackupFileName, data, cancelToken)
				))
					response.Dispose();

				// Update local settings
				feedbackHost.UploadFinished(merge, status, "syncedDatabaseTimestampDropbox", "syncedDatabaseTimestampCloudDropbox");
			}
			else if (syncAction is SyncAction.Download ||
				(syncAction is not SyncAction.Upload && status.SyncAction is SyncAction.Download))
			{
				// Take large time difference as full merge
				merge |= (status.DbLastWriteTime - Settings.SyncedTimestamp_Dropbox).Duration() > TimeSpan.FromSeconds(2);

				// Download database
				var args = JsonSerializer.Serialize(new DropboxArgs { path = FileName }, DropboxJsonContext.Default.DropboxArgs);
				// Before downloading, merge is also switched on when the local file's write time
				// has drifted more than 2 seconds from the last synced time.
				using var downloadResponse = await SendRequest("https://content.dropboxapi.com/2/files/download?arg=" +
					WebUtility.UrlEncode(args), accessToken!, cancelToken);
				using var stream = await downloadResponse.Content.ReadAsStreamAsync(cancelToken);

				// ApplyNewDatabase returning true means the result must be pushed back. The write
				// time is refreshed first so the upload uses the merged file's time.
				if (await DatabaseHelper.ApplyNewDatabase(stream, merge, cancelToken))
				{
					// Database was newer or equal; sync again with upload
					status.DbLastWriteTime = File.GetLastWriteTimeUtc(App.DatabasePath);
					return await Sync(feedbackHost, SyncAction.Upload, true, status);
				}

				// Update local settings
				Settings.SyncedTimestamp_Dropbox = File.GetLastWriteTimeUtc(App.DatabasePath);
				Settings.SyncedTimestampCloud_Dropbox = status.RemoteModified!.Value;
				feedbackHost.DownloadFinished();
			}
			else
			{
				feedbackHost.NoActionFinished();
			}
		}

		// invalid_grant:   Code or refresh token no longer valid --> Re-authenticate
		// invalid_request: Code or refresh token no longer valid --> Re-authenticate
		// invalid_access_token: Missing scope in token --> Re-authenticate
		catch (Exception ex) when (ex is OAuthException { Response.error: "invalid_grant" or "invalid_request" })
		{
			// A rejected code or refresh token clears the stored login, so the retry starts a full
			// authorization unless sync runs in the background.
			SyncManager.ResetLogin(UserName);
			return retry is false && await Sync(feedbackHost, retry: true);
		}
		catch (Exception ex) when (ex is SyncException<DropboxError> { Error.error_summary: { } error })
		{
			// An expired token is retried with a forced refresh. An invalid token also clears the
			// login first, so the retry re-authorizes instead of refreshing.
			if (retry is false && (error.StartsWith("invalid_access_token") || error.StartsWith("expired_access_token")))
			{
				if (error.StartsWith("invalid_access_token"))
				{
					SyncManager.ResetLogin(UserName);
				}

				return await Sync(feedbackHost, retry: true);
			}

			if (error.StartsWith("path/insufficient_space"))
			{
				SyncManager.ShowInsufficientSpaceDialog(feedbackHost);
				return false;
			}

			SyncManager.HandleSyncException(feedbackHost, ex);
			return false;
		}
		catch (Exception ex)
		{
			SyncManager.HandleSyncException(feedbackHost, ex);
			return false;
		}

		return true;
	}

	/// <summary>
	/// The upload arguments travel JSON-encoded in the arg query parameter, while the body is the
	/// raw file bytes. The caller owns and disposes the returned response.
	/// </summary>
	static Task<HttpResponseMessage> UploadFileAsync(string accessToken, string fileName, byte[] data, CancellationToken cancelToken, string? modified = null)
	{
		var args = JsonSerializer.Serialize(new DropboxArgs
		{
			path = fileName,
			mode = "overwrite",
			client_modified = modified
		}, DropboxJsonContext.Default.DropboxArgs);
		var content = new ByteArrayContent(data);
		content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
		return SendRequest("https://content.dropboxapi.com/2/files/upload?arg=" + WebUtility.UrlEncode(args),
			accessToken, cancelToken, content);
	}

	const string fileNameBase = "data";
	/// <summary>static not const due to AOTs</summary>
	static readonly string FileName = $"/{fileNameBase}_v{App.MajorVersion}.wh";
	/// <summary>
	/// Evaluated on every use, so the backup name follows the current date.
	/// </summary>
	static string BackupFileName => $"/backup_{DateTime.Today:yyyy-MM-dd}_v{App.MajorVersion}.wh";
	const string Folder = "/";

	public const string UserName = "Dropbox2";
	public const string AppKey = "your-dropbox-app-key";
	const string CallbackUrl = "db-" + AppKey + "://dropbox_callback/";
}

static partial class DropboxHelper // API
{
	/// <summary>
	/// Has three paths: exchange an authorization code (exchangeToken given), return the stored
	/// token, or refresh it. A stored token is reused only while more than 6 minutes remain, so one
	/// expiring in 5 minutes is refreshed. It returns null when nothing is stored or no refresh
	/// token exists.
	/// </summary>
	static async Task<string?> GetAccessToken(bool isRefresh, string? exchangeToken, string? codeVerifier, CancellationToken cancelToken)
	{
		// Use stored token
		if (exchangeToken is null)
		{
			var authSettings = SecureStorage.Get(UserName);
			if (authSettings is null)
			{
				return null;
			}

			var storedResponse = JsonSerializer.Deserialize(authSettings, DropboxJsonContext.Default.DropboxOAuthResponse)!;

			if (isRefresh is false)
			{
				// Return existing access token
				if (storedResponse.expires_at > DateTime.UtcNow.AddMinutes(6))
				{
					return storedResponse.access_token;
				}

				// Refresh token
				isRefresh = true;
			}

			// The stored refresh token becomes the value sent in the refresh grant.
			if ((exchangeToken = storedResponse.refresh_token) is null)
			{
				return null;
			}
		}

		// Retrieve/refresh token
		var d = new Dictionary<string, string>
		{
			["grant_type"] = isRefresh ? "refresh_token" : "authorization_code",
			["client_id"] = AppKey,
			[isRefresh ? "refresh_token" : "code"] = exchangeToken
		};

		if (codeVerifier is not null)
		{
			// PKCE without client secret
			d["code_verifier"] = codeVerifier;
		}

		using var response = await Tools.HttpClient.PostAsync("https://api.dropbox.com/oauth2/token", new FormUrlEncodedContent(d), cancelToken).ConfigureAwait(false);
		var authResponse = (await response.Content.ReadFromJsonAsync(DropboxJsonContext.Default.DropboxOAuthResponse, cancelToken).ConfigureAwait(false))!;
		authResponse.ThrowIfAccessTokenMissing();

		if (isRefresh is true)
		{
			// Keep refresh token
			authResponse.refresh_token = exchangeToken;
		}

		authResponse.expires_at = DateTime.UtcNow.AddSeconds(authResponse.expires_in);

		var authSettingsJson = JsonSerializer.Serialize(authResponse, DropboxJsonContext.Default.DropboxOAuthResponse);
		SecureStorage.Set(UserName, authSettingsJson);

		return authResponse.access_token;
	}

	static async Task<HttpResponseMessage> SendRequest(string url, string accessToken, CancellationToken cancelToken, HttpContent? content = null)
	{
		using var requestMessage = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
		requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
		if (content is null)
		{
			// Calls without arguments still send an empty body. Its default Content-Type is
			// swapped for an empty header value.
			requestMessage.Content = new StringContent("");
			requestMessage.Content.Headers.Remove("Content-Type");
			requestMessage.Content.Headers.TryAddWithoutValidation("Content-Type", "");
		}

		var response = await Tools.HttpClient.SendAsync(requestMessage, cancelToken).ConfigureAwait(false);
		if (response.IsSuccessStatusCode)
		{
			return response;
		}

		// Any non-success status becomes a SyncException whose parsed DropboxError drives the
		// catch filters in Sync.
		throw await SyncException<DropboxError>.FromResponse(response, DropboxJsonContext.Default.DropboxError, cancelToken).ConfigureAwait(false);
	}

	static async Task<SyncStatus> GetSyncStatus(string accessToken, CancellationToken cancelToken)
	{
		// The metadata request and the network time lookup run together; clockOffset feeds the status
		// comparison.
		var (file, clockOffset) = await SyncManager.GetFileAndNtp(GetRemoteFile(accessToken, cancelToken), cancelToken).ConfigureAwait(false);
		// A missing remote file gives a null client_modified, which UpdateSyncStatus receives
		// alongside the clock offset and both stored timestamps.
		return new SyncStatus().UpdateSyncStatus(file?.client_modified, clockOffset, Settings.SyncedTimestamp_Dropbox, Settings.SyncedTimestampCloud_Dropbox);
	}

	static async Task<DropboxMetadata?> GetRemoteFile(string accessToken, CancellationToken cancelToken)
	{
		try
		{
			var content = JsonContent.Create(new DropboxArgs { path = FileName }, DropboxJsonContext.Default.DropboxArgs);
			using var response = await SendRequest("https://api.dropboxapi.com/2/files/get_metadata", accessToken, cancelToken, content).ConfigureAwait(false)!;
			return await response.Content.ReadFromJsonAsync(DropboxJsonContext.Default.DropboxMetadata, cancelToken).ConfigureAwait(false);
		}
		catch (SyncException<DropboxError> ex) when (ex.Error.error_summary.StartsWith("path/not_found"))
		{
			// A path/not_found error means nothing has been uploaded yet, so it is reported as no
			// file rather than as a failure.
			return null;
		}
	}
}
