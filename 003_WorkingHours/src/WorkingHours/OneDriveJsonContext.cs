using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace WorkingHours
{
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Metadata, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault, NumberHandling = JsonNumberHandling.AllowReadingFromString)]
    [JsonSerializable(typeof(DriveItemCreateUploadSessionRequestBody))]
    [JsonSerializable(typeof(DriveItem))]
    [JsonSerializable(typeof(UploadSession))]
    [JsonSerializable(typeof(ListResponse<MicrosoftCalendar>))]
    [JsonSerializable(typeof(BatchRequestRoot))]
    [JsonSerializable(typeof(BatchResponseRoot<MicrosoftEvent>))]
    [JsonSerializable(typeof(Dictionary<String, Object>))]
    [JsonSerializable(typeof(GraphAuthResult))]
    [JsonSerializable(typeof(OneDriveError))]
    internal sealed partial class OneDriveJsonContext : JsonSerializerContext
    {
    }
}
