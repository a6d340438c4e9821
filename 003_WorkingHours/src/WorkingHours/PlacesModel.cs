/*
 * Data classes shaped like the JSON bodies of the Places autocomplete request and response and the
 * place-details response. A source-generated serializer context, used by GeofenceActivity with
 * JsonContent.Create and ReadFromJsonAsync, handles them. Lowercase property names are the JSON
 * field names as written. Matching is case-insensitive, and numbers may also arrive as NaN or
 * Infinity literals.
 */
using MeltaRo;
using System.Text.Json.Serialization;

namespace WorkingHours;

/// <summary>
/// Bias circle; radius is in metres, computed from the visible map area.
/// </summary>
public sealed class GooglePlacesCircle
{
	public GooglePlacesLocation? center { get; set; }
	public double radius { get; set; }
}

public sealed class GooglePlacesLocationBias
{
	public GooglePlacesCircle? circle { get; set; }
}

public sealed class GooglePlacesRequest
{
	public string? input { get; set; }
	public string? sessionToken { get; set; }
	public string? languageCode { get; set; }
	public GooglePlacesLocationBias? locationBias { get; set; }
}

public sealed class GooglePlacePrediction
{
	public string? placeId { get; set; }
	public GooglePlacesStructuredFormat? structuredFormat { get; set; }
}

/// <summary>
/// suggestions is null when the response has none; the caller substitutes an empty list.
/// </summary>
public sealed class GooglePlacesAutocompleteResponse
{
	public List<GooglePlacesSuggestion>? suggestions { get; set; }
}

public sealed class GooglePlacesText
{
	public string? text { get; set; }
}

public sealed class GooglePlacesStructuredFormat
{
	public GooglePlacesText? mainText { get; set; }
	public GooglePlacesText? secondaryText { get; set; }
}

public sealed class GooglePlacesSuggestion
{
	public GooglePlacePrediction? placePrediction { get; set; }
}

public sealed class GooglePlacesLocation
{
	public double latitude { get; set; }
	public double longitude { get; set; }
}

/// <summary>
/// Only location is requested, through the field mask on the details call.
/// </summary>
public sealed class GooglePlacesDetailsResponse
{
	public GooglePlacesLocation? location { get; set; }
}

[JsonSourceGenerationOptions(PropertyNameCaseInsensitive = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(GooglePlacesRequest))]
[JsonSerializable(typeof(GooglePlacesAutocompleteResponse))]
[JsonSerializable(typeof(GooglePlacesDetailsResponse))]
partial class PlacesJsonContext : JsonSerializerContext;
