using System.Text.Json.Serialization;

namespace WorkingHours
{
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Metadata, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault)]
    [JsonSerializable(typeof(ICloudUploadRequest))]
    [JsonSerializable(typeof(ICloudModifyRequest))]
    [JsonSerializable(typeof(ICloudResponse))]
    [JsonSerializable(typeof(UploadAssetResponse))]
    [JsonSerializable(typeof(ICloudFetchRequest))]
    [JsonSerializable(typeof(ICloudAssetResponse))]
    [JsonSerializable(typeof(ICloudError))]
    internal sealed partial class ICloudJsonContext : JsonSerializerContext
    {
    }
}
