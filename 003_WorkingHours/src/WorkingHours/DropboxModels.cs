namespace WorkingHours;

// Property names are the JSON keys.

internal sealed class DropboxAccount
{
	public string email { get; set; }
}

internal sealed class DropboxMetadata
{
	/// <summary>
	/// DateTimeOffset keeps the timestamp's offset.
	/// </summary>
	public DateTimeOffset client_modified { get; set; }
}

internal sealed class DropboxArgs
{
	public string path { get; set; }
	/// <summary>
	/// Optional arguments are nullable.
	/// </summary>
	public string? mode { get; set; }
	public string? client_modified { get; set; }
}

internal sealed class DropboxOAuthResponse : OAuthResponse
{
}

internal sealed class DropboxError
{
	public string error_summary { get; set; }
}
