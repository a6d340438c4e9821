using System.Text.Json.Serialization;

namespace MeltaRo;

[JsonSerializable(typeof(MixpanelItem[]))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(double))]
[JsonSerializable(typeof(long))]
[JsonSerializable(typeof(float))]
[JsonSourceGenerationOptions(
    GenerationMode = JsonSourceGenerationMode.Metadata)]
internal sealed partial class TelemetryJsonContext : JsonSerializerContext
{
}
