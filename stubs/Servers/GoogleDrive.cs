// Stands in for Google Drive API v3 and Google's OAuth 2 sign-in (accounts.google.com,
// oauth2.googleapis.com, www.googleapis.com): about (fields=user), files.list with a q query (name,
// mimeType, trashed, 'ID' in parents; and, or, not, parentheses) and partial replies (fields),
// files.create of metadata (folders), multipart and media uploads (POST new, PATCH existing: metadata
// such as properties merged, content replaced), metadata PATCH and alt=media downloads. The user's
// drive is DATA_DIR/google: files.json holds the files' metadata, each file's content is a file named
// by its id. The user is DATA_DIR/account.json. Errors come in Google's shape (error.code, errors).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Servers
{
    static class GoogleDrive
    {
        public static readonly string[] Hosts = ["accounts.google.com", "oauth2.googleapis.com", "www.googleapis.com"];
        const string Folder = "application/vnd.google-apps.folder";

        public static void Map(WebApplication app, string data)
        {
            var signIn = new SignIn("google", TimeSpan.FromSeconds(3599), false);
            var drive = new Drive(Directory.CreateDirectory(Path.Combine(data, "google")).FullName);
            app.MapGet("/o/oauth2/v2/auth", signIn.Authorize);
            app.MapPost("/token", signIn.Token);

            // Every API call needs the user's access token.
            app.Use(async (context, next) =>
            {
                if (context.Request.Path.StartsWithSegments("/drive/v3") || context.Request.Path.StartsWithSegments("/upload/drive/v3"))
                    if (signIn.Refuse(context.Request) != null)
                    {
                        await Error(401, "authError", "Request had invalid authentication credentials.", "Authorization").ExecuteAsync(context);
                        return;
                    }
                await next();
            });

            app.MapGet("/drive/v3/about", (HttpRequest request) =>
            {
                if (string.IsNullOrEmpty(request.Query["fields"]))
                    return Error(400, "required", "The 'fields' parameter is required for this method.", "fields");
                var account = Http.ReadFile(data, "account.json");
                var about = new JsonObject
                {
                    ["kind"] = "drive#about",
                    ["user"] = new JsonObject { ["kind"] = "drive#user", ["displayName"] = account?["name"]?.GetValue<string>(), ["me"] = true, ["emailAddress"] = account?["email"]?.GetValue<string>() },
                };
                return Http.Json(Fields(about, request.Query["fields"]));
            });

            app.MapGet("/drive/v3/files", (HttpRequest request) =>
            {
                Func<JsonObject, bool> match;
                try
                {
                    match = new Query(request.Query["q"].ToString(), drive.RootId).Parse();
                }
                catch (FormatException)
                {
                    return Error(400, "invalid", "Invalid Value", "q");
                }
                // Drive returns at most 100 files a page by default, with nextPageToken for the
                // rest; this stub returns every match at once and ignores pageSize and pageToken.
                var list = new JsonObject { ["kind"] = "drive#fileList", ["incompleteSearch"] = false, ["files"] = new JsonArray(drive.Files().Where(match).Select(f => f.DeepClone()).ToArray()) };
                return Http.Json(Fields(list, request.Query["fields"], "kind,incompleteSearch,files(kind,id,name,mimeType)"));
            });

            app.MapPost("/drive/v3/files", async (HttpRequest request) =>
                Http.Json(Fields(drive.Create(await Http.ReadJson(request) as JsonObject ?? new(), null), request.Query["fields"], FileFields)));

            app.MapGet("/drive/v3/files/{id}", (string id, HttpRequest request) =>
                drive.Find(id) is not { } file ? NotFound(id)
                : request.Query["alt"] == "media" ? Results.Bytes(drive.Content(file), "application/octet-stream")
                : Http.Json(Fields(file.DeepClone(), request.Query["fields"], FileFields)));

            // Drive moves a file through the addParents and removeParents query parameters; this
            // stub ignores them, so parents never change.
            app.MapPatch("/drive/v3/files/{id}", async (string id, HttpRequest request) =>
                drive.Update(id, await Http.ReadJson(request) as JsonObject, null) is { } file ? Http.Json(Fields(file, request.Query["fields"], FileFields)) : NotFound(id));

            app.MapPost("/upload/drive/v3/files", async (HttpRequest request) =>
            {
                var (metadata, content) = await Upload(request);
                return Http.Json(Fields(drive.Create(metadata ?? new(), content), request.Query["fields"], FileFields));
            });

            app.MapPatch("/upload/drive/v3/files/{id}", async (string id, HttpRequest request) =>
            {
                var (metadata, content) = await Upload(request);
                return drive.Update(id, metadata, content) is { } file ? Http.Json(Fields(file, request.Query["fields"], FileFields)) : NotFound(id);
            });
        }

        const string FileFields = "kind,id,name,mimeType";

        /// <summary>An upload's metadata and content: uploadType=media is the content alone, multipart (multipart/related) the metadata part then the content part.</summary>
        static async Task<(JsonObject Metadata, byte[] Content)> Upload(HttpRequest request)
        {
            // Every uploadType but multipart, resumable included, is read as the bare content;
            // Drive opens a resumable session for resumable instead.
            if (request.Query["uploadType"] != "multipart")
                return (null, await Http.ReadBytes(request));
            var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value;
            var reader = new MultipartReader(boundary, request.Body);
            var metadata = JsonNode.Parse(await new StreamReader((await reader.ReadNextSectionAsync()).Body).ReadToEndAsync()) as JsonObject;
            using var content = new MemoryStream();
            await (await reader.ReadNextSectionAsync()).Body.CopyToAsync(content);
            return (metadata, content.ToArray());
        }

        /// <summary>A partial reply: only the fields named (a(b,c) selects in a nested object or in each element of a list); none given, the defaults.</summary>
        static JsonNode Fields(JsonNode node, string fields, string defaults = null)
        {
            fields = string.IsNullOrEmpty(fields) ? defaults : fields;
            if (fields == null || fields == "*" || node is not JsonObject obj)
                return node is JsonArray array ? new JsonArray(array.Select(e => Fields(e?.DeepClone(), fields)).ToArray()) : node;
            var result = new JsonObject();
            // Drive also takes a/b for a nested field; here that selects a and b as two top-level
            // fields.
            foreach (Match m in Regex.Matches(fields, @"(\w+)(?:\(((?:[^()]|\((?<d>)|\)(?<-d>))*)\))?"))
                if (obj[m.Groups[1].Value] is { } value)
                    result[m.Groups[1].Value] = m.Groups[2].Success ? Fields(value.DeepClone(), m.Groups[2].Value) : value.DeepClone();
            return result;
        }

        static IResult NotFound(string id) => Error(404, "notFound", $"File not found: {id}.", "fileId");

        static IResult Error(int code, string reason, string message, string location) => Http.Json(new JsonObject
        {
            ["error"] = new JsonObject
            {
                ["code"] = code,
                ["message"] = message,
                ["errors"] = new JsonArray(new JsonObject { ["message"] = message, ["domain"] = "global", ["reason"] = reason, ["location"] = location, ["locationType"] = location == "Authorization" ? "header" : "parameter" }),
            },
        }, code);

        /// <summary>The drive: the files' metadata in files.json, the root folder (the one with no parents) made on first use.</summary>
        sealed class Drive
        {
            readonly string dir, index;
            readonly JsonArray files;

            public Drive(string dir)
            {
                this.dir = dir;
                index = Path.Combine(dir, "files.json");
                files = File.Exists(index) ? JsonNode.Parse(File.ReadAllText(index)).AsArray() : new JsonArray();
                if (!files.Any(f => f["parents"] == null))
                    Add(new JsonObject { ["name"] = "My Drive", ["mimeType"] = Folder });
            }

            public string RootId { get { lock (files) return files.First(f => f["parents"] == null)["id"].GetValue<string>(); } }

            /// <summary>The files and folders in the drive (not its root folder).</summary>
            public List<JsonObject> Files() { lock (files) return files.Where(f => f["parents"] != null).Select(f => f.AsObject()).ToList(); }

            public JsonObject Find(string id) { lock (files) return files.FirstOrDefault(f => f["id"].GetValue<string>() == id)?.AsObject(); }

            public byte[] Content(JsonObject file) => File.Exists(Path.Combine(dir, file["id"].GetValue<string>())) ? File.ReadAllBytes(Path.Combine(dir, file["id"].GetValue<string>())) : [];

            JsonObject Add(JsonObject file)
            {
                var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                file["kind"] = "drive#file";
                file["id"] = Guid.NewGuid().ToString("N");
                file["trashed"] = false;
                file["createdTime"] = now;
                file["modifiedTime"] = now;
                lock (files)
                {
                    files.Add(file);
                    Save();
                }
                return file;
            }

            void Save() => File.WriteAllText(index, files.ToJsonString());

            /// <summary>A new file from the metadata sent (name, mimeType, parents with 'root' for the root folder, properties) and its content.</summary>
            public JsonNode Create(JsonObject metadata, byte[] content)
            {
                var file = new JsonObject
                {
                    ["name"] = metadata["name"]?.GetValue<string>() ?? "Untitled",
                    ["mimeType"] = metadata["mimeType"]?.GetValue<string>() ?? "application/octet-stream",
                    ["parents"] = new JsonArray((metadata["parents"]?.AsArray().Select(p => p.GetValue<string>()) ?? ["root"]).Select(p => (JsonNode)(p == "root" ? RootId : p)).ToArray()),
                    ["properties"] = Properties(new JsonObject(), metadata["properties"] as JsonObject),
                };
                file = Add(file);
                if (content != null)
                    File.WriteAllBytes(Path.Combine(dir, file["id"].GetValue<string>()), content);
                return file.DeepClone();
            }

            /// <summary>Changes the name, trashed and properties sent (a property set to null is removed) and replaces the content when one is sent; null for no such file.</summary>
            public JsonNode Update(string id, JsonObject metadata, byte[] content)
            {
                lock (files)
                {
                    var file = Find(id);
                    if (file == null)
                        return null;
                    if (metadata?["name"] is { } name)
                        file["name"] = name.GetValue<string>();
                    if (metadata?["trashed"] is { } trashed)
                        file["trashed"] = trashed.GetValue<bool>();
                    file["properties"] = Properties(file["properties"]?.DeepClone() as JsonObject ?? new(), metadata?["properties"] as JsonObject);
                    if (content != null)
                        File.WriteAllBytes(Path.Combine(dir, id), content);
                    file["modifiedTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                    Save();
                    return file.DeepClone();
                }
            }

            static JsonObject Properties(JsonObject properties, JsonObject changes)
            {
                foreach (var (key, value) in changes ?? [])
                    if (value == null)
                        properties.Remove(key);
                    else
                        properties[key] = value.ToString();
                return properties;
            }
        }

        /// <summary>A files.list query: name and mimeType (=, !=, contains), trashed (=, !=), 'ID' in parents; and, or, not, parentheses.</summary>
        sealed class Query(string text, string rootId)
        {
            readonly List<string> tokens = Regex.Matches(text, @"'(?:\\.|[^'\\])*'|!=|[=()]|[A-Za-z]+|\S").Select(m => m.Value).ToList();
            int at;

            public Func<JsonObject, bool> Parse()
            {
                if (tokens.Count == 0)
                    return _ => true;
                var match = Or();
                return at == tokens.Count ? match : throw new FormatException();
            }

            string Next => at < tokens.Count ? tokens[at] : throw new FormatException();

            bool Take(string token)
            {
                if (at < tokens.Count && string.Equals(tokens[at], token, StringComparison.OrdinalIgnoreCase))
                {
                    at++;
                    return true;
                }
                return false;
            }

            Func<JsonObject, bool> Or()
            {
                var left = And();
                while (Take("or"))
                {
                    var (a, b) = (left, And());
                    left = f => a(f) || b(f);
                }
                return left;
            }

            Func<JsonObject, bool> And()
            {
                var left = Unary();
                while (Take("and"))
                {
                    var (a, b) = (left, Unary());
                    left = f => a(f) && b(f);
                }
                return left;
            }

            Func<JsonObject, bool> Unary()
            {
                if (Take("not"))
                {
                    var inner = Unary();
                    return f => !inner(f);
                }
                if (Take("("))
                {
                    var inner = Or();
                    return Take(")") ? inner : throw new FormatException();
                }
                if (Next.StartsWith('\''))
                {
                    var id = Text(tokens[at++]);
                    id = id == "root" ? rootId : id;
                    return Take("in") && Take("parents") ? f => f["parents"]?.AsArray().Any(p => p.GetValue<string>() == id) == true : throw new FormatException();
                }
                var field = tokens[at++];
                var op = Next;
                at++;
                var value = Next;
                at++;
                if (field == "trashed" && value is "true" or "false" && op is "=" or "!=")
                    return f => (f["trashed"]?.GetValue<bool>() == (value == "true")) == (op == "=");
                if (field is not ("name" or "mimeType") || !value.StartsWith('\''))
                    throw new FormatException();
                var text = Text(value);
                return op switch
                {
                    "=" => f => f[field]?.GetValue<string>() == text,
                    "!=" => f => f[field]?.GetValue<string>() != text,
                    "contains" => f => f[field]?.GetValue<string>().Contains(text, StringComparison.OrdinalIgnoreCase) == true,
                    _ => throw new FormatException(),
                };
            }

            static string Text(string quoted) => Regex.Replace(quoted[1..^1], @"\\(.)", "$1");
        }
    }
}
