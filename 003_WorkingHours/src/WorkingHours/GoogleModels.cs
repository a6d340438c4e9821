namespace WorkingHours;

// Property names are the JSON keys.

internal sealed class GoogleAbout
{
    public GoogleUser user { get; set; }
}

internal sealed class GoogleUser
{
    public string emailAddress { get; set; }
}

internal sealed class GoogleFileList
{
    public List<GFile> files { get; set; }
}

/// <summary>
/// Both the metadata sent with an upload and the file described in a reply; unset members are
/// left out when written.
/// </summary>
internal sealed class GFile
{
    public string? id { get; set; }
    public string? name { get; set; }
    public string? mimeType { get; set; }
    public List<string>? parents { get; set; }
    public Dictionary<string, string>? properties { get; set; }
}

internal sealed class GoogleError
{
    public GoogleRequestError error { get; set; }
}

internal sealed class SingleError
{
    public string reason { get; set; }
}

internal sealed class GoogleOAuthResponse : OAuthResponse
{
}
