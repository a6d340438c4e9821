// The stand-in servers for the app's remote services, one ASP.NET Core program:
//     dotnet run --project stubs/Servers -- PORT DATA_DIR
// It prints the DEVICE_HOSTS value that sends the services' hosts to it. One file per service
// (SignIn for OAuth 2, Dropbox, GoogleDrive, Graph, Places, Licence); each keeps its data in DATA_DIR,
// which gets the files of sample/ it lacks.
using System.Text.Json.Nodes;
using Servers;

if (args.Length < 2 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: dotnet run --project stubs/Servers -- PORT DATA_DIR");
    return 2;
}
var data = Directory.CreateDirectory(args[1]).FullName;
foreach (var sample in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "sample")))
    if (!File.Exists(Path.Combine(data, Path.GetFileName(sample))))
        File.Copy(sample, Path.Combine(data, Path.GetFileName(sample)));

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{context.Request.Method} {context.Request.Path} {context.Response.StatusCode}");
});

SignIn.Load(data);
Dropbox.Map(app, data);
GoogleDrive.Map(app, data);
Graph.Map(app, data);
Places.Map(app, data);
Licence.Map(app);

string[] hosts = [.. Dropbox.Hosts, .. GoogleDrive.Hosts, .. Graph.Hosts, .. Places.Hosts, .. Licence.Hosts];
Console.WriteLine("DEVICE_HOSTS=" + string.Join(",", hosts.Select(h => $"{h}=http://127.0.0.1:{port}")));
app.Run();
return 0;

namespace Servers
{
    static class Http
    {
        /// <summary>A JSON reply with the node's own key names.</summary>
        public static IResult Json(JsonNode node, int status = 200) => Results.Content(node?.ToJsonString() ?? "null", "application/json", null, status);

        /// <summary>The body as JSON whatever its Content-Type (an empty body is null).</summary>
        public static async Task<JsonNode> ReadJson(HttpRequest request)
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            return text.Trim().Length == 0 ? null : JsonNode.Parse(text);
        }

        public static async Task<byte[]> ReadBytes(HttpRequest request)
        {
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            return buffer.ToArray();
        }

        /// <summary>A JSON file of DATA_DIR (null when it is missing).</summary>
        public static JsonNode ReadFile(string data, string name) => File.Exists(Path.Combine(data, name)) ? JsonNode.Parse(File.ReadAllText(Path.Combine(data, name))) : null;
    }
}
