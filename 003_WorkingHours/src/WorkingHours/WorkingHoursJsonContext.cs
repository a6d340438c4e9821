using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace WorkingHours
{
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Metadata)]
    [JsonSerializable(typeof(Invoice))]
    [JsonSerializable(typeof(HashSet<string>))]
    internal sealed partial class WorkingHoursJsonContext : JsonSerializerContext
    {
    }
}
