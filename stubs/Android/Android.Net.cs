// Stands in for Android.Net.Uri: an immutable URI reference parsed the way Android parses it
// (scheme, authority, path, query, fragment; opaque URIs such as "package:x" keep their text).
using System.Text;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
            int end = text.IndexOfAny(['/', '?', '#']);
            int colon = text.IndexOf(':');
            if (colon > 0 && (end < 0 || colon < end))
                Scheme = text[..colon];
            var rest = Scheme == null ? text : text[(colon + 1)..];
            int hash = rest.IndexOf('#');
            if (hash >= 0)
            {
                Fragment = Decode(rest[(hash + 1)..]);
                rest = rest[..hash];
            }
            IsOpaque = Scheme != null && !rest.StartsWith('/');
            if (IsOpaque)
                return;
            int q = rest.IndexOf('?');
            if (q >= 0)
            {
                EncodedQuery = rest[(q + 1)..];
                rest = rest[..q];
            }
            if (rest.StartsWith("//"))
            {
                int slash = rest.IndexOf('/', 2);
                Authority = Decode(slash < 0 ? rest[2..] : rest[2..slash]);
                rest = slash < 0 ? "" : rest[slash..];
            }
            EncodedPath = rest;
        }

        public static Uri Parse(string uriString) => new(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public static Uri FromFile(Java.IO.File file) => new Builder { scheme = "file", authority = "", path = Encode(file.AbsolutePath, "/") }.Build();

        public string Scheme { get; }
        public bool IsOpaque { get; }
        public string Authority { get; }
        public string EncodedPath { get; }
        public string EncodedQuery { get; }
        public string Fragment { get; }
        public string Path => EncodedPath == null ? null : Decode(EncodedPath);

        /// <summary>The host of the authority, without user info and port.</summary>
        public string Host
        {
            get
            {
                if (Authority == null)
                    return null;
                var host = Authority[(Authority.LastIndexOf('@') + 1)..];
                int port = host.LastIndexOf(':');
                return port >= 0 && !host.EndsWith(']') ? host[..port] : host;
            }
        }

        public IList<string> PathSegments => (EncodedPath ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Decode).ToList();

        /// <summary>The first value of the query parameter, decoded ('+' reads as a space), or null.</summary>
        public string GetQueryParameter(string key)
        {
            if (IsOpaque)
                throw new System.NotSupportedException("This isn't a hierarchical URI.");
            foreach (var pair in (EncodedQuery ?? "").Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (Decode(eq < 0 ? pair : pair[..eq]) == key)
                    return eq < 0 ? "" : Decode(pair[(eq + 1)..].Replace('+', ' '));
            }
            return null;
        }

        /// <summary>The same URI with its scheme in lower case, as RFC 3986 compares schemes.</summary>
        public Uri NormalizeScheme() => Scheme == null || Scheme == Scheme.ToLowerInvariant() ? this : new(Scheme.ToLowerInvariant() + text[Scheme.Length..]);

        public Builder BuildUpon() => new() { scheme = Scheme, authority = Authority, path = EncodedPath, query = EncodedQuery, opaque = IsOpaque ? text[(Scheme.Length + 1)..] : null };

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();

        static string Decode(string s) => System.Uri.UnescapeDataString(s);

        /// <summary>Percent-encodes all but unreserved characters and those in allow.</summary>
        internal static string Encode(string s, string allow = "")
        {
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (char.IsAsciiLetterOrDigit(c) || "_-!.~'()*".Contains(c) || allow.Contains(c))
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public sealed class Builder : Java.Lang.Object
        {
            internal string scheme, authority, path, query, opaque;

            public Builder AppendPath(string newSegment)
            {
                path = (path ?? "").TrimEnd('/') + "/" + Encode(newSegment);
                return this;
            }

            public Uri Build()
            {
                if (opaque != null)
                    return new(scheme + ":" + opaque);
                var sb = new StringBuilder();
                if (scheme != null)
                    sb.Append(scheme).Append(':');
                if (authority != null)
                    sb.Append("//").Append(Encode(authority, "@:[]"));
                if (!string.IsNullOrEmpty(path))
                    sb.Append(authority != null && !path.StartsWith('/') ? "/" : "").Append(path);
                if (query != null)
                    sb.Append('?').Append(query);
                return new(sb.ToString());
            }
        }
    }
}
