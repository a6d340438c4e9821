using System.Text.Json.Serialization;

namespace WorkingHours;

[JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Metadata)]
[JsonSerializable(typeof(GooglePlacesRequest))]
[JsonSerializable(typeof(GooglePlacesAutocompleteResponse))]
[JsonSerializable(typeof(GooglePlacesDetailsResponse))]
internal sealed partial class PlacesJsonContext : JsonSerializerContext
{
}
