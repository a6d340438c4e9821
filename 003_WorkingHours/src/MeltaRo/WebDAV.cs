/*
 * Parses WebDAV multistatus XML and asks the user for server credentials through a dialog
 * fragment. GetCredentials hands the dialog a TaskCompletionSource and awaits it, while
 * cancellation dismisses the dialog. WebDavException turns a failed response into a readable
 * message.
 */
using AndroidX.Fragment.App;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;

namespace MeltaRo;

internal static class MultiStatusParser {
    /// <summary>
    /// Takes the text between the first and second spaces of the status line, so "HTTP/1.1 404 Not
    /// Found" yields 404.
    /// </summary>
    public static int GetStatusCodeFromPropstat(XElement propstat) {
        string statusString = propstat.LocalNameElement("status").Value;

        int start = statusString.IndexOf(' ');
        int end = statusString.IndexOf(' ', start + 1);

        return int.Parse(statusString.AsSpan()[(start + 1)..end]);
    }

    public static string ToStringWithDeclaration(this XDocument doc) => doc.Declaration?.ToString() + "\n" + doc;
    /// <summary>
    /// Matches on local name only, ignoring namespace and case, and yields null when no child
    /// matches.
    /// </summary>
    public static XElement LocalNameElement(this XElement parent, string localName) => parent.Elements().FirstOrDefault(e => e.Name.LocalName.Equals(localName, StringComparison.OrdinalIgnoreCase));
    public static IEnumerable<XElement> LocalNameElements(this XElement parent, string localName) => parent.Elements().Where(e => e.Name.LocalName.Equals(localName, StringComparison.OrdinalIgnoreCase));
}

public static class WebDAV {
    public static string LastWebDAVUrl = "";
    public static string LastWebDAVUserName = "";
    public static string LastWebDAVPassword = "";

    public static void LaunchSyncFAQ() => Tools.LaunchUri($"https://apps.example/faq?app={AppInfo.Name}&topic=sync");

    public static async Task<WebDavCredentials> GetCredentials(CancellationToken cancelToken) {
        var tcs = new TaskCompletionSource<WebDavCredentials>();

        cancelToken.ThrowIfCancellationRequested();

        // With no running FragmentActivity, no dialog is shown and the caller gets null.
        if (Tools.RunningActivity is not FragmentActivity activity)
            return null;
        var dialog = new WebDAVDialog() { tcs = tcs };

        // Passing true runs the dismissal on the captured synchronization context; the
        // registration ends when this method returns.
        using var ctr = cancelToken.Register(dialog.DismissAllowingStateLoss, true);

        // CommitNow adds the dialog synchronously, before the wait on its result begins.
        activity.SupportFragmentManager.BeginTransaction()
                .Add(dialog, "webdav")
                .CommitNow();

        return await tcs.Task.ConfigureAwait(false);
    }
}

public sealed class WebDavException(HttpResponseMessage response, string requestUri, HttpMethod method) : Exception {
    public HttpStatusCode StatusCode { get; } = response.StatusCode;

    /// <summary>
    /// For example, "Server returned 404 NotFound for GET /file".
    /// </summary>
    public override string Message => $"Server returned {(int)StatusCode} {StatusCode} for {method} {requestUri}";
}

public sealed class WebDavCredentials {
    public string URL { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
}
