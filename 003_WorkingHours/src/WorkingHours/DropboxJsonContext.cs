using System.Text.Json.Serialization;

namespace WorkingHours
{
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Metadata, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault)]
    [JsonSerializable(typeof(DropboxAccount))]
    [JsonSerializable(typeof(DropboxMetadata))]
    [JsonSerializable(typeof(DropboxArgs))]
    [JsonSerializable(typeof(DropboxOAuthResponse))]
    [JsonSerializable(typeof(DropboxError))]
    internal sealed partial class DropboxJsonContext : JsonSerializerContext
    {
    }
}
