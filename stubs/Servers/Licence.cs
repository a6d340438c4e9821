// Stands in for the licence server GumroadHelper asks (api.store.example, POST v2/licenses/verify with
// product_id and license_key): it knows no licence, so it always refuses, as the service answers a key
// it does not know (404, success false and a message).
using System.Text.Json.Nodes;

namespace Servers
{
    static class Licence
    {
        public static readonly string[] Hosts = ["api.store.example"];

        public static void Map(WebApplication app) => app.MapPost("/v2/licenses/verify", () =>
            Http.Json(new JsonObject { ["success"] = false, ["message"] = "That license does not exist for the provided product." }, 404));
    }
}
