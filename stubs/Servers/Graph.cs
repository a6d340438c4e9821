// Stands in for Microsoft's sign-in (login.microsoftonline.com, OAuth 2 v2.0 endpoints) and Microsoft
// Graph v1.0 (graph.microsoft.com): me/calendars, me/calendars/{id}/calendarView (startDateTime and
// endDateTime required; $filter isAllDay eq true|false, $select, $top) and $batch of such GET requests
// (at most 20). The user's calendars and their events are DATA_DIR/calendars.json. Errors come in
// Graph's shape (error.code, error.message).
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servers
{
    static class Graph
    {
        public static readonly string[] Hosts = ["login.microsoftonline.com", "graph.microsoft.com"];

        public static void Map(WebApplication app, string data)
        {
            var signIn = new SignIn("microsoft", TimeSpan.FromSeconds(3599), true);
            app.MapGet("/{tenant}/oauth2/v2.0/authorize", (HttpRequest request) => signIn.Authorize(request));
            app.MapPost("/{tenant}/oauth2/v2.0/token", (HttpRequest request) => signIn.Token(request));

            app.MapPost("/v1.0/$batch", async (HttpRequest request) =>
            {
                if (signIn.Refuse(request) is { } refused)
                    return Unauthorized(refused);
                var requests = (await Http.ReadJson(request))?["requests"]?.AsArray();
                if (requests == null || requests.Count is 0 or > 20)
                    return Http.Json(Error("BadRequest", "A batch holds 1 to 20 requests."), 400);
                var calendars = Calendars(data);
                var responses = new JsonArray();
                foreach (var r in requests)
                {
                    var (status, body) = Run(calendars, r["method"]?.GetValue<string>() ?? "GET", r["url"]?.GetValue<string>() ?? "");
                    responses.Add(new JsonObject { ["id"] = r["id"]?.DeepClone(), ["status"] = status, ["headers"] = new JsonObject { ["Content-Type"] = "application/json" }, ["body"] = body });
                }
                return Http.Json(new JsonObject { ["responses"] = responses });
            });

            app.MapGet("/v1.0/{**path}", (string path, HttpRequest request) =>
            {
                if (signIn.Refuse(request) is { } refused)
                    return Unauthorized(refused);
                var (status, body) = Run(Calendars(data), "GET", "/" + path + request.QueryString.Value);
                return Http.Json(body, status);
            });
        }

        static JsonArray Calendars(string data) => Http.ReadFile(data, "calendars.json")?["calendars"]?.AsArray() ?? [];

        /// <summary>One request (path and query relative to /v1.0) on the calendars.</summary>
        static (int, JsonNode) Run(JsonArray calendars, string method, string url)
        {
            int q = url.IndexOf('?');
            var segments = (q < 0 ? url : url[..q]).Trim('/').Split('/');
            var query = (q < 0 ? "" : url[(q + 1)..]).Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "", StringComparer.OrdinalIgnoreCase);
            bool Is(params string[] names) => segments.Length == names.Length && names.Select((n, i) => n == null || n.Equals(segments[i], StringComparison.OrdinalIgnoreCase)).All(x => x);
            if (method != "GET")
                return (405, Error("Request_BadRequest", $"{method} is not supported here."));
            if (Is("me", "calendars"))
                return (200, new JsonObject { ["value"] = new JsonArray(calendars.Select(c => Select(Calendar(c), query.GetValueOrDefault("$select"))).ToArray()) });
            if (!Is("me", "calendars", null, "calendarView"))
                return (400, Error("BadRequest", $"Resource not found for the segment '{segments.Last()}'."));
            var calendar = calendars.FirstOrDefault(c => c["id"]?.GetValue<string>() == segments[2]);
            if (calendar == null)
                return (404, Error("ErrorItemNotFound", "The specified object was not found in the store."));
            if (!DateTimeOffset.TryParse(query.GetValueOrDefault("startDateTime"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var from)
                || !DateTimeOffset.TryParse(query.GetValueOrDefault("endDateTime"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var to))
                return (400, Error("ErrorInvalidParameter", "This request requires a time window specified by the query string parameters StartDateTime and EndDateTime."));
            bool? allDay = null;
            if (query.GetValueOrDefault("$filter") is { } filter)
            {
                var m = Regex.Match(filter.Trim(), @"^isAllDay eq (true|false)$");
                if (!m.Success)
                    return (400, Error("ErrorInvalidUrlQueryFilter", "The query filter contains one or more invalid nodes."));
                allDay = m.Groups[1].Value == "true";
            }
            // Graph returns 10 events a page by default, with @odata.nextLink for the rest; this
            // stub returns every event in the window unless $top is given.
            var events = (calendar["events"]?.AsArray() ?? [])
                .Select(e => (Event: e, Start: DateTimeOffset.Parse(e["start"].GetValue<string>(), CultureInfo.InvariantCulture), End: DateTimeOffset.Parse(e["end"].GetValue<string>(), CultureInfo.InvariantCulture)))
                .Where(e => e.Start < to && e.End > from && (allDay == null || (e.Event["isAllDay"]?.GetValue<bool>() ?? false) == allDay))
                .OrderBy(e => e.Start)
                .Take(int.TryParse(query.GetValueOrDefault("$top"), out var top) ? top : int.MaxValue)
                .Select(e => Select(new JsonObject
                {
                    ["id"] = e.Event["id"]?.DeepClone(),
                    ["subject"] = e.Event["subject"]?.DeepClone(),
                    ["body"] = new JsonObject { ["contentType"] = "text", ["content"] = e.Event["body"]?.DeepClone() ?? "" },
                    ["start"] = Time(e.Start),
                    ["end"] = Time(e.End),
                    ["isAllDay"] = e.Event["isAllDay"]?.GetValue<bool>() ?? false,
                }, query.GetValueOrDefault("$select")));
            return (200, new JsonObject { ["value"] = new JsonArray(events.ToArray()) });
        }

        static JsonObject Calendar(JsonNode c) => new()
        {
            ["id"] = c["id"]?.DeepClone(),
            ["name"] = c["name"]?.DeepClone(),
            ["hexColor"] = c["hexColor"]?.DeepClone() ?? "",
            ["owner"] = c["owner"]?.DeepClone(),
        };

        /// <summary>
        /// Always UTC; this stub ignores the Prefer: outlook.timezone header, which Graph uses to
        /// choose the time zone of start and end.
        /// </summary>
        static JsonObject Time(DateTimeOffset t) => new() { ["dateTime"] = t.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture), ["timeZone"] = "UTC" };

        /// <summary>$select: the id and the properties named (any case).</summary>
        static JsonObject Select(JsonObject item, string select)
        {
            if (string.IsNullOrEmpty(select))
                return item;
            var names = select.Split(',', StringSplitOptions.TrimEntries);
            foreach (var key in item.Select(p => p.Key).ToList())
                if (key != "id" && !names.Contains(key, StringComparer.OrdinalIgnoreCase))
                    item.Remove(key);
            return item;
        }

        static JsonObject Error(string code, string message) => new() { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };

        static IResult Unauthorized(string refused) => Http.Json(Error("InvalidAuthenticationToken", refused == "expired" ? "Lifetime validation failed, the token is expired." : "Access token validation failure."), 401);
    }
}
