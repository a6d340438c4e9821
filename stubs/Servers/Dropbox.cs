// Stands in for Dropbox (www.dropbox.com, api.dropbox.com, api.dropboxapi.com, content.dropboxapi.com):
// OAuth 2 sign-in (SignIn), and API v2's users/get_current_account, files/get_metadata, files/upload
// (mode add or overwrite, client_modified kept) and files/download. The account's files are kept in
// DATA_DIR/dropbox under their lower-case paths; a file's client_modified is its modified time there.
// The account is DATA_DIR/account.json. Errors come in Dropbox's shape (error_summary, error).
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Servers
{
    static class Dropbox
    {
        public static readonly string[] Hosts = ["www.dropbox.com", "api.dropbox.com", "api.dropboxapi.com", "content.dropboxapi.com"];

        public static void Map(WebApplication app, string data)
        {
            var signIn = new SignIn("dropbox", TimeSpan.FromHours(4), false);
            var root = Directory.CreateDirectory(Path.Combine(data, "dropbox")).FullName;
            app.MapGet("/oauth2/authorize", signIn.Authorize);
            app.MapPost("/oauth2/token", signIn.Token);

            app.MapPost("/2/users/get_current_account", (HttpRequest request) =>
            {
                if (signIn.Refuse(request) is { } refused)
                    return Unauthorized(refused);
                var account = Http.ReadFile(data, "account.json");
                return Http.Json(new JsonObject
                {
                    ["name"] = new JsonObject { ["display_name"] = account?["name"]?.GetValue<string>() },
                    ["email"] = account?["email"]?.GetValue<string>(),
                });
            });

            app.MapPost("/2/files/get_metadata", async (HttpRequest request) =>
            {
                if (signIn.Refuse(request) is { } refused)
                    return Unauthorized(refused);
                var path = (await Http.ReadJson(request))?["path"]?.GetValue<string>();
                if (Local(root, path) is not { } local)
                    return PathError("path", "malformed_path");
                return File.Exists(local) ? Http.Json(Metadata(local, path))
                    : Directory.Exists(local) ? Http.Json(new JsonObject { [".tag"] = "folder", ["name"] = Path.GetFileName(local), ["path_lower"] = path.ToLowerInvariant(), ["path_display"] = path })
                    : PathError("path", "not_found");
            });

            app.MapPost("/2/files/upload", async (HttpRequest request) =>
            {
                if (signIn.Refuse(request) is { } refused)
                    return Unauthorized(refused);
                var args = Arg(request);
                var path = args?["path"]?.GetValue<string>();
                string mode = args?["mode"]?.GetValue<string>() ?? "add", clientModified = args?["client_modified"]?.GetValue<string>();
                if (Local(root, path) is not { } local || path.EndsWith('/'))
                    return PathError("path", "malformed_path");
                // Only add and overwrite are taken here; Dropbox also has an update mode tied to a
                // revision, which this stub refuses.
                if (mode is not ("add" or "overwrite"))
                    return Results.Content($"Error in call to API function \"files/upload\": unknown mode \"{mode}\"", "text/plain", null, 400);
                // Dropbox's files/upload refuses content over 150 MiB; this stub takes any size.
                var content = await Http.ReadBytes(request);
                if (Directory.Exists(local) || (mode == "add" && File.Exists(local)))
                    return PathError("path", "conflict");
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                await File.WriteAllBytesAsync(local, content);
                File.SetLastWriteTimeUtc(local, clientModified == null ? DateTime.UtcNow : DateTime.Parse(clientModified, null, System.Globalization.DateTimeStyles.AdjustToUniversal));
                return Http.Json(Metadata(local, path));
            });

            app.MapPost("/2/files/download", (HttpRequest request, HttpResponse response) =>
            {
                if (signIn.Refuse(request) is { } refused)
                    return Unauthorized(refused);
                var path = Arg(request)?["path"]?.GetValue<string>();
                if (Local(root, path) is not { } local)
                    return PathError("path", "malformed_path");
                if (!File.Exists(local))
                    return PathError("path", "not_found");
                response.Headers["Dropbox-API-Result"] = Metadata(local, path).ToJsonString();
                return Results.Bytes(File.ReadAllBytes(local), "application/octet-stream");
            });
        }

        /// <summary>The call's argument: the Dropbox-API-Arg header or the arg query parameter.</summary>
        static JsonNode Arg(HttpRequest request)
        {
            string arg = request.Headers["Dropbox-API-Arg"];
            arg ??= request.Query["arg"];
            return arg == null ? null : JsonNode.Parse(arg);
        }

        /// <summary>The file's place in the data folder; null for a path that is not absolute or leaves it.</summary>
        static string Local(string root, string path)
        {
            if (path == null || !path.StartsWith('/') || path.Split('/').Any(s => s is "." or ".."))
                return null;
            return Path.Combine(root, path.TrimStart('/').ToLowerInvariant());
        }

        static JsonObject Metadata(string local, string path)
        {
            var content = File.ReadAllBytes(local);
            // Dropbox's file metadata also carries id, rev and server_modified; this stub gives
            // none of them.
            return new JsonObject
            {
                [".tag"] = "file",
                ["name"] = Path.GetFileName(path),
                ["path_lower"] = path.ToLowerInvariant(),
                ["path_display"] = path,
                ["client_modified"] = File.GetLastWriteTimeUtc(local).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["size"] = content.Length,
                ["content_hash"] = ContentHash(content),
            };
        }

        /// <summary>Dropbox's content hash: SHA-256 over the SHA-256 of each 4 MiB block.</summary>
        static string ContentHash(byte[] content)
        {
            var blocks = Enumerable.Range(0, (content.Length + (4 << 20) - 1) >> 22).SelectMany(i => SHA256.HashData(content.AsSpan(i << 22, Math.Min(4 << 20, content.Length - (i << 22))))).ToArray();
            return Convert.ToHexStringLower(SHA256.HashData(blocks));
        }

        static IResult PathError(string tag, string reason) => Http.Json(new JsonObject
        {
            ["error_summary"] = $"{tag}/{reason}/..",
            ["error"] = new JsonObject { [".tag"] = tag, [tag] = new JsonObject { [".tag"] = reason } },
        }, 409);

        static IResult Unauthorized(string refused) => Http.Json(new JsonObject
        {
            ["error_summary"] = $"{refused}_access_token/..",
            ["error"] = new JsonObject { [".tag"] = $"{refused}_access_token" },
        }, 401);
    }
}
