using System.Text.Json.Serialization.Metadata;

namespace MeltaRo;

/// <summary>
/// A failed request to a cloud provider. Error holds the provider's error body, or null when the
/// body is not its JSON; the message carries the status and the raw body.
/// </summary>
internal sealed class SyncException<T>(HttpStatusCode statusCode, string content, T? error) : Exception($"{(int)statusCode} {statusCode}: {content}") where T : class
{
	public T? Error { get; } = error;

	public static async Task<SyncException<T>> FromResponse(HttpResponseMessage response, JsonTypeInfo<T> typeInfo, CancellationToken cancelToken)
	{
		using (response)
		{
			var content = await response.Content.ReadAsStringAsync(cancelToken).ConfigureAwait(false);
			T? error = null;
			try
			{
				error = JsonSerializer.Deserialize(content, typeInfo);
			}
			catch (JsonException)
			{
			}
			return new(response.StatusCode, content, error);
		}
	}
}
