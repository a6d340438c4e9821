namespace WorkingHours;

/// <summary>
/// Token endpoint reply. An error reply lands in the same shape, so a missing access token throws
/// with the server's error.
/// </summary>
internal class OAuthResponse
{
	public string? access_token { get; set; }
	public string? refresh_token { get; set; }
	public int expires_in { get; set; }
	/// <summary>
	/// Not sent by the server: set from expires_in and stored with the token.
	/// </summary>
	public DateTime expires_at { get; set; }
	public string? error { get; set; }
	public string? error_description { get; set; }

	public void ThrowIfAccessTokenMissing()
	{
		if (string.IsNullOrEmpty(access_token))
			throw new OAuthException(this);
	}
}

internal sealed class OAuthException(OAuthResponse response) : Exception($"{response.error}: {response.error_description}")
{
	public OAuthResponse Response { get; } = response;
}
