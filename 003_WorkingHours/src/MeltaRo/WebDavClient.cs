/*
 * Talks to a WebDAV server over one HttpClient, which takes its base address and credentials from
 * the constructor; the constructor also copies the raw credentials into static properties of
 * WebDAV. Every request passes through Send, which returns only success responses and turns any
 * other status into WebDavException. GetResource catches a 404 from it and EnsureFolderCreated a
 * 405. Propfind and Proppatch build their XML bodies with XElement and read the multistatus reply
 * through MultiStatusParser into WebDavResource and WebDavPropertyStatus objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace MeltaRo
{
    public sealed class WebDavClient : IDisposable
    {
        private HttpClient httpClient;

        public WebDavClient(WebDavCredentials credentials)
        {
            // Stored before any normalisation or validation, so the raw values are kept even if
            // the Uri below fails to parse.
            WebDAV.LastWebDAVUrl= credentials.URL;
            WebDAV.LastWebDAVUserName= credentials.Username;
            WebDAV.LastWebDAVPassword= credentials.Password;

            string webDavUri = credentials.URL.Trim();
            if (!webDavUri.StartsWith("http"))
                webDavUri = "https://" + webDavUri;
            if (!webDavUri.EndsWith('/'))
                webDavUri += "/";

            // PreAuthenticate lets later requests send the credentials without waiting for another
            // challenge. Because disposeHandler is true below, disposing httpClient also disposes
            // this handler.
            var handler = new SocketsHttpHandler
            {
                PreAuthenticate = true,
                AutomaticDecompression = DecompressionMethods.All,
                Credentials = new NetworkCredential(userName: credentials.Username, password: credentials.Password),
            };

            httpClient = new(handler: handler, disposeHandler: true)
            {
                BaseAddress = new(uriString: webDavUri),
            };
        }

        /// <summary>
        /// Returns the response undisposed on success; the caller owns it. Any non-success status
        /// disposes it and throws, including 404 and 405, which some callers expect.
        /// </summary>
        private async Task<HttpResponseMessage> Send(string requestUri, HttpMethod method, HttpContent content = null, List<KeyValuePair<string, string>> headers = null, CancellationToken cancellationToken = default)
        {
            // Disposing the request also disposes its content, so content handed to Send,
            // including PutFile's, is used only once.
            using var request = new HttpRequestMessage(method, requestUri)
            {
                Content = content,
            };

            headers?.ForEach(x => request.Headers.Add(x.Key, x.Value));

            var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
                return response;
            response.Dispose();
            throw new WebDavException(response, request.RequestUri.AbsoluteUri, method);
        }

        public async Task<WebDavResource> GetResource(string requestUri, IReadOnlyCollection<XName> customProperties, CancellationToken cancellationToken = default)
        {
            try
            {
                // Takes the first response element of the multistatus. An empty reply or a 404
                // yields null, and any other error propagates.
                return (await Propfind(requestUri, customProperties, cancellationToken).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (WebDavException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public async Task<IReadOnlyCollection<WebDavResource>> Propfind(string requestUri, IReadOnlyCollection<XName> customProperties, CancellationToken cancellationToken = default)
        {
            // Each requested name becomes an empty element inside DAV:prop; a null collection
            // throws here.
            var propElement = new XElement("{DAV:}prop");
            foreach (var item in customProperties)
            {
                propElement.Add(new XElement(item));
            }

            // The xmlns:D attribute makes the serializer write DAV: elements with the D prefix,
            // e.g. <D:propfind xmlns:D="DAV:"><D:prop>…</D:prop></D:propfind>.
            var content = new XElement(XName.Get("propfind", "DAV:"),
                                        new XAttribute(XNamespace.Xmlns + "D", "DAV:"),
                                            propElement);

            // A null encoding makes StringContent use UTF-8, which matches the declaration.
            var contentStr = new StringContent(MultiStatusParser.ToStringWithDeclaration(new XDocument(new XDeclaration("1.0", "utf-8", null), content)), encoding: null, "application/xml");

            // Depth 1 asks for the resource and its immediate members, so a collection can yield
            // several WebDavResource entries.
            using var response = await Send(requestUri, new HttpMethod("PROPFIND"), content: contentStr, new() { new("Depth", "1") }, cancellationToken).ConfigureAwait(false);

            return (await GetResponses(response, cancellationToken).ConfigureAwait(false))
                .Select(x =>
                {
                    // A response without an href throws NullReferenceException, which fails the
                    // whole call.
                    var result = new WebDavResource
                    {
                        Href = MultiStatusParser.LocalNameElement(x, "href")!.Value,
                    };

                    foreach (var item in MultiStatusParser.LocalNameElements(x, "propstat"))
                    {
                        var statusCode = MultiStatusParser.GetStatusCodeFromPropstat(item);
                        // Only 2xx propstat blocks are read, so properties the server reports as
                        // not found or forbidden are left out.
                        if (statusCode is >= 200 and <= 299)
                        {
                            foreach (var prop in MultiStatusParser.LocalNameElements(item, "prop").SelectMany(y => y.Elements()))
                            {
                                // Every property is kept with its text value, and the two DAV:
                                // properties below are also parsed into typed fields.
                                result.Properties.Add(new(prop.Name, prop.Value));

                                // getlastmodified must match the RFC 1123 pattern "r"; any other
                                // format throws FormatException and fails the whole Propfind.
                                if (prop.Name == XName.Get("getlastmodified", "DAV:"))
                                    result.LastModifiedDate = DateTimeOffset.ParseExact(prop.Value, "r", null);
                                else if (prop.Name == XName.Get("resourcetype", "DAV:"))
                                    result.IsCollection = MultiStatusParser.LocalNameElement(prop, "collection") != null;
                            }
                        }
                    }

                    return result;
                })
                .ToList();
        }

        public async Task<IReadOnlyCollection<WebDavPropertyStatus>> Proppatch(string requestUri, Dictionary<XName, string> propertiesToSet, CancellationToken cancellationToken = default)
        {
            var content = new XElement(
                XName.Get("propertyupdate", "DAV:"),
                new XAttribute(XNamespace.Xmlns + "D", "DAV:"),
                new XElement(
                    XName.Get("set", "DAV:"),
                    new XElement(
                        XName.Get("prop", "DAV:"),
                        propertiesToSet.Select(prop =>
                        {
                            var elem = new XElement(prop.Key);
                            // Wrapping the value in a dummy element parses it as an XML fragment,
                            // so it may carry child elements, and plain text stays text. A value
                            // that is not well-formed XML, such as one with a lone '&', throws
                            // XmlException.
                            elem.ReplaceNodes(XElement.Parse("<dummy>" + prop.Value + "</dummy>").Nodes());
                            return elem;
                        }).ToArray())));

            var contentStr = new StringContent(MultiStatusParser.ToStringWithDeclaration(new XDocument(new XDeclaration("1.0", "utf-8", null), content)), encoding: null, "application/xml");

            using var response = await Send(requestUri, new HttpMethod("PROPPATCH"), content: contentStr, cancellationToken: cancellationToken).ConfigureAwait(false);

            // Flattens response, propstat and prop, pairing each property with the status of its
            // propstat. One 200 block with two properties and one 403 block with one property give
            // three entries.
            return (await GetResponses(response, cancellationToken).ConfigureAwait(false))
                .SelectMany(elem => MultiStatusParser.LocalNameElements(elem, "propstat")
                    .SelectMany(x => MultiStatusParser.LocalNameElements(x, "prop").SelectMany(p => p.Elements()), (x, p) => new { Prop = p, StatusCode = MultiStatusParser.GetStatusCodeFromPropstat(x) }))
                .Select(x => new WebDavPropertyStatus(x.Prop.Name, x.StatusCode))
                .ToList();
        }

        private static async Task<IEnumerable<XElement>> GetResponses(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            // XDocument.Load reads the whole stream, so the returned elements stay usable after
            // the stream and response are disposed.
            using var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);

            return MultiStatusParser.LocalNameElements(XDocument.Load(responseStream).Root, "response");
        }

        /// <summary>
        /// WebDAV servers answer MKCOL on an existing resource with 405, which counts as success
        /// here. Other failures, such as a missing parent, still throw, so each call creates only
        /// one level.
        /// </summary>
        public async Task EnsureFolderCreated(string folderPath, CancellationToken cancellationToken)
        {
            try
            {
                (await Send(folderPath, new HttpMethod("MKCOL"), cancellationToken: cancellationToken).ConfigureAwait(false)).Dispose();
            }
            catch (WebDavException ex) when (ex.StatusCode == HttpStatusCode.MethodNotAllowed)
            {
            }
        }

        public async Task<Stream> GetFileAsStream(string requestUri, CancellationToken cancellationToken = default)
        {
            // The response is not disposed here; the caller owns the returned stream and must
            // dispose it.
            var response = await Send(requestUri, HttpMethod.Get, cancellationToken: cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<byte[]> GetFileAsBytes(string requestUri, CancellationToken cancellationToken = default)
        {
            // Buffers the whole body in memory before the using disposes the response.
            using var response = await Send(requestUri, HttpMethod.Get, cancellationToken: cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Any non-success status, including 404, throws; a successful response is disposed unread.
        /// </summary>
        public async Task Delete(string requestUri, CancellationToken cancellationToken = default) => (await Send(requestUri, HttpMethod.Delete, cancellationToken: cancellationToken).ConfigureAwait(false)).Dispose();

        public Task PutFile(string requestUri, byte[] data, CancellationToken cancellationToken = default) => PutFile(requestUri, new ByteArrayContent(data), cancellationToken);

        public async Task PutFile(string requestUri, HttpContent content, CancellationToken cancellationToken = default)
        {
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            using var response = await Send(requestUri, HttpMethod.Put, content, cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        public void Dispose() => httpClient?.Dispose();
    }

    public sealed class WebDavResource
    {
        public string Href { get; set; }

        public bool IsCollection { get; set; }

        public DateTimeOffset LastModifiedDate { get; set; }

        /// <summary>
        /// Holds every 2xx property as raw text, including getlastmodified and resourcetype, which
        /// are also parsed into the fields above.
        /// </summary>
        public List<WebDavProperty> Properties { get; } = [];
    }

    public sealed class WebDavProperty(XName name, string value)
    {
        public XName Name { get; } = name;

        public string Value { get; } = value;
    }

    public sealed class WebDavPropertyStatus(XName name, int statusCode)
    {
        public XName Name { get; } = name;

        public int StatusCode { get; } = statusCode;

        public bool IsSuccessful => StatusCode >= 200 && StatusCode <= 299;
    }
}
