/*
 * Plain data shapes for JSON: an autocomplete request with typed input, session token, language
 * code and optional circular location bias; a response listing suggestions with an id and main and
 * secondary text; and a details response holding one coordinate. The serializer context sets no
 * naming policy, so the lowercase names are the JSON keys.
 */
namespace WorkingHours;

// ── Autocomplete request ──────────────────────────────────────────────────────

public sealed class GooglePlacesRequest
{
    public string? input { get; set; }

    public string? sessionToken { get; set; }

    public string? languageCode { get; set; }

    public GooglePlacesLocationBias? locationBias { get; set; }
}

public sealed class GooglePlacesLocationBias
{
    public GooglePlacesCircle? circle { get; set; }
}

public sealed class GooglePlacesCircle
{
    public GooglePlacesLocation? center { get; set; }

    /// <summary>
    /// Not nullable, so an unset circle serializes a radius of 0.
    /// </summary>
    public double radius { get; set; }
}

public sealed class GooglePlacesLocation
{
    public double latitude { get; set; }

    public double longitude { get; set; }
}

// ── Autocomplete response ─────────────────────────────────────────────────────

public sealed class GooglePlacesAutocompleteResponse
{
    public List<GooglePlacesSuggestion>? suggestions { get; set; }
}

public sealed class GooglePlacesSuggestion
{
    /// <summary>
    /// Null when that suggestion's JSON lacks this key, so check before reading placeId.
    /// </summary>
    public GooglePlacePrediction? placePrediction { get; set; }
}

public sealed class GooglePlacePrediction
{
    public string? placeId { get; set; }

    public GooglePlacesStructuredFormat? structuredFormat { get; set; }
}

public sealed class GooglePlacesStructuredFormat
{
    public GooglePlacesText? mainText { get; set; }

    public GooglePlacesText? secondaryText { get; set; }
}

public sealed class GooglePlacesText
{
    public string? text { get; set; }
}

// ── Place Details response ────────────────────────────────────────────────────

public sealed class GooglePlacesDetailsResponse
{
    /// <summary>
    /// Same type as the request's circle center.
    /// </summary>
    public GooglePlacesLocation? location { get; set; }
}
