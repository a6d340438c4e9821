/*
 * Declares a System.Text.Json source-generated context, in metadata mode, for two Google purchase
 * payloads. Properties are named exactly like the JSON keys, since no naming policy is set.
 * AllowReadingFromString lets the numeric fields arrive as quoted strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MeltaRo;

[JsonSourceGenerationOptions(
    GenerationMode = JsonSourceGenerationMode.Metadata,
    NumberHandling = JsonNumberHandling.AllowReadingFromString)]
[JsonSerializable(typeof(GoogleBillingJson))]
[JsonSerializable(typeof(PlayProductPurchase))]
internal sealed partial class GoogleBillingJsonContext : JsonSerializerContext
{
}

internal sealed class GoogleBillingJson
{
    public long purchaseTime { get; set; }
    public string? orderId { get; set; }
    public string? packageName { get; set; }
    public string? productId { get; set; }
    public string? purchaseToken { get; set; }
}

internal sealed class PlayProductPurchase
{
    /// <summary>
    /// An int, so a state sent as a quoted number such as "0" still parses because of the context's
    /// number handling.
    /// </summary>
    public int purchaseState { get; set; }
    public long purchaseTimeMillis { get; set; }
}
