namespace WorkingHours;

public enum AppointmentType { System, Outlook }

// Microsoft Graph shapes; property names are the JSON keys.

internal sealed class GraphAuthResult
{
	public string access_token { get; set; }
	public string refresh_token { get; set; }
	public string scope { get; set; }
	public int expires_in { get; set; }
	/// <summary>
	/// Not sent by the server: set from expires_in and stored with the token.
	/// </summary>
	public DateTime expires_on { get; set; }
}

internal sealed class OneDriveError
{
	public GraphError? error { get; set; }
}

internal sealed class GraphError
{
	public string code { get; set; }
	public string message { get; set; }
}

internal sealed class ListResponse<T>
{
	public List<T> value { get; set; }
}

internal sealed class MicrosoftCalendar
{
	public string id { get; set; }
	public string name { get; set; }
	public string? hexColor { get; set; }
	public EmailAddress? owner { get; set; }
}

internal sealed class EmailAddress
{
	public string? name { get; set; }
}

internal sealed class BatchRequestRoot
{
	public List<BatchRequest> requests { get; set; }
}

internal sealed class BatchRequest
{
	public string id { get; set; }
	public string method { get; set; }
	public string url { get; set; }
	public Dictionary<string, string> headers { get; set; }
}

internal sealed class BatchResponseRoot<T>
{
	public List<BatchResponse<T>> responses { get; set; }
}

/// <summary>
/// Graph sends the request's id back as a string; the context reads it as a number.
/// </summary>
internal sealed class BatchResponse<T>
{
	public int id { get; set; }
	public ListResponse<T> body { get; set; }
}

internal sealed class MicrosoftEvent
{
	public string id { get; set; }
	public string? subject { get; set; }
	public ItemBody body { get; set; }
	public DateTimeTimeZone start { get; set; }
	public DateTimeTimeZone end { get; set; }
}

internal sealed class ItemBody
{
	public string content { get; set; }
}

internal sealed class DateTimeTimeZone
{
	public string dateTime { get; set; }
}

internal sealed class DriveItem
{
	public string id { get; set; }
	public string name { get; set; }
}

internal sealed class UploadSession
{
	public string uploadUrl { get; set; }
}

internal sealed class DriveItemCreateUploadSessionRequestBody
{
	public Dictionary<string, object> item { get; set; }
}
