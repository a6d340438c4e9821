using System.Text.Json;
using System.Text.Json.Serialization;

namespace WorkingHours;

[JsonSourceGenerationOptions(
    GenerationMode = JsonSourceGenerationMode.Metadata,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
    NumberHandling = JsonNumberHandling.AllowReadingFromString)]
[JsonSerializable(typeof(GoogleAbout))]
[JsonSerializable(typeof(GoogleFileList))]
[JsonSerializable(typeof(GoogleOAuthResponse))]
[JsonSerializable(typeof(GoogleError))]
[JsonSerializable(typeof(GFile))]
internal sealed partial class GoogleJsonContext : JsonSerializerContext
{
}
