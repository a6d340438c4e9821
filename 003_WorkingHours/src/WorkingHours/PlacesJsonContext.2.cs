using System.Text.Json.Serialization;

namespace WorkingHours;

[JsonSourceGenerationOptions(
    GenerationMode = JsonSourceGenerationMode.Metadata)]
[JsonSerializable(typeof(GooglePlacesAutocompleteResponse))]
[JsonSerializable(typeof(GooglePlacesDetailsResponse))]
[JsonSerializable(typeof(GooglePlacesRequest))]
internal sealed partial class PlacesJsonContext : JsonSerializerContext
{
}
