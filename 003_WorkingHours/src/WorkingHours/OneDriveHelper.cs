using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace WorkingHours;

/// <summary>
/// Microsoft account sign-in through the browser (authorization code flow of a public client) and
/// Graph requests with the token.
/// </summary>
internal static class OneDriveHelper
{
	const string ClientId = "your-client-id";
	const string RedirectUri = "msal" + ClientId + "://auth";
	const string Authority = "https://login.microsoftonline.com/common/oauth2/v2.0/";

	/// <summary>
	/// Null when the user cancelled; the token is stored under vaultId.
	/// </summary>
	public static async Task<GraphAuthResult?> AuthenticateAsync(string scope, string vaultId)
	{
		scope += " offline_access";
		var auth = await UnifiedAuth.AuthenticateAsync($"{Authority}authorize?client_id={ClientId}&response_type=code&redirect_uri={WebUtility.UrlEncode(RedirectUri)}&scope={WebUtility.UrlEncode(scope)}", RedirectUri, default).ConfigureAwait(false);
		if (auth["code"] is { } code)
			return await GetAccessToken(new GraphAuthResult { scope = scope }, code, vaultId).ConfigureAwait(false);
		if (auth.Url is null || auth["error"] == "access_denied")
			return null;
		throw new Exception($"{auth["error"]}: {auth["error_description"]}");
	}

	/// <summary>
	/// Redeems the code, or without one refreshes the credentials; null when the server refuses.
	/// </summary>
	public static async Task<GraphAuthResult?> GetAccessToken(GraphAuthResult credentials, string? code, string vaultId)
	{
		var form = new Dictionary<string, string>
		{
			["client_id"] = ClientId,
			["scope"] = credentials.scope,
			["grant_type"] = code is null ? "refresh_token" : "authorization_code",
			[code is null ? "refresh_token" : "code"] = code ?? credentials.refresh_token,
		};
		if (code is not null)
			form["redirect_uri"] = RedirectUri;

		using var response = await Tools.HttpClient.PostAsync(Authority + "token", new FormUrlEncodedContent(form)).ConfigureAwait(false);
		var result = await response.Content.ReadFromJsonAsync(OneDriveJsonContext.Default.GraphAuthResult).ConfigureAwait(false);
		if (string.IsNullOrEmpty(result?.access_token))
			return null;

		result.expires_on = DateTime.UtcNow.AddSeconds(result.expires_in);
		// A refresh reply may leave the refresh token out; the one used stays valid then.
		result.refresh_token ??= credentials.refresh_token;
		SecureStorage.Set(vaultId, JsonSerializer.Serialize(result, OneDriveJsonContext.Default.GraphAuthResult));
		return result;
	}

	/// <summary>
	/// Throttled (429) or unavailable (503) requests are retried after the wait the server asks
	/// for; other failures throw SyncException&lt;OneDriveError&gt;.
	/// </summary>
	public static async Task<HttpResponseMessage> SendRequest(HttpMethod method, string url, string? accessToken, HttpContent? content = null, int maxRetryCount = 3)
	{
		for (var attempt = 0; ; attempt++)
		{
			var request = new HttpRequestMessage(method, url) { Content = content };
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
			var response = await Tools.HttpClient.SendAsync(request).ConfigureAwait(false);
			if (response.IsSuccessStatusCode)
				return response;

			if (attempt < maxRetryCount && response.StatusCode is HttpStatusCode.TooManyRequests or HttpStatusCode.ServiceUnavailable)
			{
				var wait = response.Headers.RetryAfter?.Delta ?? TimeSpan.FromSeconds(2 << attempt);
				response.Dispose();
				await Task.Delay(wait).ConfigureAwait(false);
				continue;
			}

			throw await SyncException<OneDriveError>.FromResponse(response, OneDriveJsonContext.Default.OneDriveError, default).ConfigureAwait(false);
		}
	}
}
