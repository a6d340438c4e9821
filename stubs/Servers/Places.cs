// Stands in for Google's Places API (New) v1 (places.googleapis.com): places:autocomplete (every word of
// the input starts a word of a place's name or address; places inside the location bias's circle
// first, then by distance from its centre; at most 5) and places/{id} (the fields of X-Goog-FieldMask:
// id, displayName, formattedAddress, location). The places are DATA_DIR/places.json. A request needs
// an X-Goog-Api-Key. Errors come in Google's shape (error.code, message, status).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servers
{
    static class Places
    {
        public static readonly string[] Hosts = ["places.googleapis.com"];

        public static void Map(WebApplication app, string data)
        {
            app.MapPost("/v1/places:autocomplete", async (HttpRequest request) =>
            {
                if (string.IsNullOrEmpty(request.Headers["X-Goog-Api-Key"]))
                    return Error(403, "PERMISSION_DENIED", "The request is missing a valid API key.");
                var body = await Http.ReadJson(request);
                var input = body?["input"]?.GetValue<string>();
                if (string.IsNullOrWhiteSpace(input))
                    return Error(400, "INVALID_ARGUMENT", "input must not be empty.");
                var circle = body["locationBias"]?["circle"];
                double? lat = circle?["center"]?["latitude"]?.GetValue<double>(), lon = circle?["center"]?["longitude"]?.GetValue<double>();
                var radius = circle?["radius"]?.GetValue<double>() ?? 0;
                var terms = Words(input);
                var found = All(data)
                    .Where(p => Words($"{p["name"]} {p["address"]}") is var words && terms.All(t => words.Any(w => w.StartsWith(t))))
                    .Select(p => (Place: p, Distance: lat == null ? 0 : Distance(lat.Value, lon.Value, p)))
                    .OrderBy(p => lat != null && p.Distance > radius)
                    .ThenBy(p => p.Distance)
                    .Take(5)
                    .Select(p => (JsonNode)new JsonObject
                    {
                        ["placePrediction"] = new JsonObject
                        {
                            ["place"] = "places/" + p.Place["id"],
                            ["placeId"] = p.Place["id"]?.DeepClone(),
                            ["text"] = new JsonObject { ["text"] = $"{p.Place["name"]}, {p.Place["address"]}" },
                            ["structuredFormat"] = new JsonObject
                            {
                                ["mainText"] = new JsonObject { ["text"] = p.Place["name"]?.DeepClone() },
                                ["secondaryText"] = new JsonObject { ["text"] = p.Place["address"]?.DeepClone() },
                            },
                        },
                    });
                return Http.Json(new JsonObject { ["suggestions"] = new JsonArray(found.ToArray()) });
            });

            app.MapGet("/v1/places/{id}", (string id, HttpRequest request) =>
            {
                if (string.IsNullOrEmpty(request.Headers["X-Goog-Api-Key"]))
                    return Error(403, "PERMISSION_DENIED", "The request is missing a valid API key.");
                string mask = request.Headers["X-Goog-FieldMask"];
                mask ??= request.Query["fields"];
                if (string.IsNullOrEmpty(mask))
                    return Error(400, "INVALID_ARGUMENT", "FieldMask is a required parameter.");
                if (All(data).FirstOrDefault(p => p["id"]?.GetValue<string>() == id) is not { } place)
                    return Error(404, "NOT_FOUND", $"Place '{id}' was not found.");
                var all = new JsonObject
                {
                    ["id"] = id,
                    ["displayName"] = new JsonObject { ["text"] = place["name"]?.DeepClone() },
                    ["formattedAddress"] = place["address"]?.DeepClone(),
                    ["location"] = place["location"]?.DeepClone(),
                };
                var fields = mask.Split(',', StringSplitOptions.TrimEntries);
                var reply = new JsonObject();
                foreach (var (key, value) in all)
                    if (fields.Contains("*") || fields.Contains(key))
                        reply[key] = value?.DeepClone();
                return Http.Json(reply);
            });
        }

        static List<JsonNode> All(string data) => Http.ReadFile(data, "places.json")?.AsArray().ToList() ?? [];

        static string[] Words(string text) => Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(w => w.Length > 0).ToArray();

        /// <summary>Metres between a point and the place, on a sphere of the earth's mean radius.</summary>
        static double Distance(double lat, double lon, JsonNode place)
        {
            double Rad(double d) => d * Math.PI / 180;
            double lat2 = place["location"]["latitude"].GetValue<double>(), lon2 = place["location"]["longitude"].GetValue<double>();
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat) / 2), 2) + Math.Cos(Rad(lat)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon) / 2), 2);
            return 2 * 6371008.8 * Math.Asin(Math.Sqrt(a));
        }

        static IResult Error(int code, string status, string message) => Http.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message, ["status"] = status } }, code);
    }
}
