using Android.Content;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MeltaRo
{
    [JsonSerializable(typeof(GoogleBillingJson))]
    [JsonSerializable(typeof(PlayProductPurchase))]
    [JsonSourceGenerationOptions(
        GenerationMode = JsonSourceGenerationMode.Metadata,
        NumberHandling = JsonNumberHandling.AllowReadingFromString)]
    internal sealed partial class GoogleBillingJsonContext : JsonSerializerContext
    {
    }
}
