// The device's resource table: the ids of the app's generated Resource class mapped to names, and
// the resource files that the build copied beside the app (Resources/values, layout, menu, xml ...).
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Device
{
    public sealed class ResourceTable
    {
        readonly Dictionary<int, (string Type, string Name)> names = new();
        readonly Dictionary<(string Type, string Name), int> ids = new();
        readonly Dictionary<(string Type, string Name), XElement> values = new();
        string root;

        public static readonly ResourceTable Empty = new();

        /// <summary>aapt's type names for the nested classes of Resource that do not just lower-case.</summary>
        static readonly Dictionary<string, string> typeNames = new()
        {
            ["Attribute"] = "attr", ["Dimension"] = "dimen", ["Boolean"] = "bool", ["Animation"] = "anim",
        };

        public static ResourceTable Load(Assembly app, string root)
        {
            var table = new ResourceTable { root = root };
            var resource = app.GetType("Resource") ?? app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.IsClass);
            foreach (var nested in resource?.GetNestedTypes() ?? [])
            {
                var type = typeNames.TryGetValue(nested.Name, out var t) ? t : nested.Name.ToLowerInvariant();
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.FieldType != typeof(int))
                        continue;
                    int id = (int)field.GetValue(null)!;
                    table.names.TryAdd(id, (type, field.Name));
                    table.ids[(type, field.Name)] = id;
                }
            }
            foreach (var file in Directory.Exists(root) ? Directory.GetFiles(root, "*.xml", SearchOption.AllDirectories) : [])
            {
                // Only folders named exactly values are read, so qualified ones such as
                // values-night or a locale folder are ignored, where Android picks among them by
                // the device's configuration.
                if (Path.GetFileName(Path.GetDirectoryName(file)) != "values")
                    continue;
                foreach (var e in XDocument.Load(file).Root!.Elements())
                {
                    var name = (string)e.Attribute("name");
                    if (name == null)
                        continue;
                    var type = e.Name.LocalName switch
                    {
                        "item" => (string)e.Attribute("type") ?? "item",
                        "string-array" or "integer-array" or "array" => "array",
                        "declare-styleable" => "styleable",
                        var other => other,
                    };
                    table.values[(type, name.Replace('.', '_'))] = e;
                }
            }
            return table;
        }

        public string Name(int id) => names.TryGetValue(id, out var n) ? n.Name : null;

        public string TypeOf(int id) => names.TryGetValue(id, out var n) ? n.Type : null;

        /// <summary>The id of a resource by type and name, 0 when there is none (as getIdentifier answers).</summary>
        public int Id(string type, string name) => name != null && ids.TryGetValue((type, name.Replace('.', '_')), out var id) ? id : 0;

        /// <summary>The id of a reference such as "@string/app_name" or "@+id/text"; 0 when unknown.</summary>
        public int Id(string reference)
        {
            if (reference == null || reference.Length < 2 || (reference[0] != '@' && reference[0] != '?'))
                return 0;
            var body = reference.TrimStart('@', '?', '+');
            int colon = body.IndexOf(':');
            if (colon >= 0)
                body = body[(colon + 1)..];
            int slash = body.IndexOf('/');
            return slash < 0 ? Id("attr", body) : Id(body[..slash], body[(slash + 1)..]);
        }

        public XElement Value(int id) => names.TryGetValue(id, out var n) && values.TryGetValue(n, out var e) ? e : null;

        public XElement Value(string type, string name) => values.TryGetValue((type, name.Replace('.', '_')), out var e) ? e : null;

        public string GetString(int id)
        {
            var e = Value(id) ?? throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            return Text(e);
        }

        public string[] GetStringArray(int id)
        {
            var e = Value(id) ?? throw new Android.Content.Res.Resources.NotFoundException("Array resource ID #0x" + id.ToString("x"));
            return e.Elements("item").Select(Text).ToArray();
        }

        /// <summary>The text of a value element, with references followed and Android's escapes undone.</summary>
        public string Text(XElement e)
        {
            var raw = e.Value;
            if (raw.StartsWith('@') && Id(raw) is int id and not 0 && Value(id) is { } target)
                return Text(target);
            return Unescape(raw);
        }

        /// <summary>Android's string rules: quotes keep whitespace, otherwise runs of it collapse; backslash escapes.</summary>
        public static string Unescape(string raw)
        {
            var sb = new StringBuilder();
            bool quoted = false, space = false;
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c == '"') { quoted = !quoted; continue; }
                if (!quoted && char.IsWhiteSpace(c)) { space = true; continue; }
                if (space && sb.Length > 0) sb.Append(' ');
                space = false;
                if (c == '\\' && i + 1 < raw.Length)
                {
                    c = raw[++i];
                    switch (c)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u' when i + 4 < raw.Length:
                            sb.Append((char)Convert.ToInt32(raw.Substring(i + 1, 4), 16));
                            i += 4;
                            break;
                        default: sb.Append(c); break;
                    }
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>The file of a file resource (layout, menu, xml, raw, drawable ...), or null.</summary>
        public string FilePath(int id)
        {
            if (!names.TryGetValue(id, out var n) || !Directory.Exists(root))
                return null;
            // The shortest matching folder wins, so the unqualified one is taken over layout-land
            // and the like, where Android chooses by configuration.
            return Directory.GetDirectories(root, n.Type + "*")
                .OrderBy(d => d.Length)
                .SelectMany(d => Directory.GetFiles(d, n.Name + ".*"))
                .FirstOrDefault();
        }
    }
}
