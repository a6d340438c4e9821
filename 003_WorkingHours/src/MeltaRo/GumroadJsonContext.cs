using Android.Content;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace MeltaRo
{
    [JsonSerializable(typeof(GumroadLicense), GenerationMode = JsonSourceGenerationMode.Metadata)]
    internal sealed partial class GumroadJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
    }
}
