using System.Text.Json.Serialization;

namespace WorkingHours;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(GoogleAbout))]
[JsonSerializable(typeof(GoogleFileList))]
[JsonSerializable(typeof(GoogleOAuthResponse))]
[JsonSerializable(typeof(GoogleError))]
[JsonSerializable(typeof(GFile))]
partial class GoogleJsonContext : JsonSerializerContext
{
}
