namespace MeltaRo;

/// <summary>
/// The parameters of a redirect URL's query and fragment; a missing one is null.
/// </summary>
internal sealed class AuthResult
{
	readonly Dictionary<string, string> parameters = new();

	public AuthResult(string? url)
	{
		Url = url;
		foreach (var pair in url?.Split('?', '#').Skip(1).SelectMany(x => x.Split('&', StringSplitOptions.RemoveEmptyEntries)) ?? [])
		{
			var parts = pair.Split('=', 2);
			parameters[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
		}
	}

	public string? Url { get; }

	public string? this[string key] => parameters.GetValueOrDefault(key);
}
