using System.Text.Json.Serialization;

namespace MeltaRo
{
    [JsonSerializable(typeof(WebDavCredentials), GenerationMode = JsonSourceGenerationMode.Metadata)]
    internal sealed partial class WebDavJsonContext : JsonSerializerContext
    {
    }
}
