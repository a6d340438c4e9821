// Stands in for Xamarin.Android.Net.AndroidMessageHandler, the platform's HTTP handler: a real
// handler that first sends each request through the device's host table (Device.Hosts), so that
// stand-in servers on this machine answer for remote services.
namespace Xamarin.Android.Net
{
    public class AndroidMessageHandler : HttpClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri;
            request.RequestUri = global::Device.Hosts.Rewrite(uri);
            try
            {
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                request.RequestUri = uri;
            }
        }
    }
}

namespace Device
{
    /// <summary>The device's host table: DEVICE_HOSTS=host=http://127.0.0.1:PORT,host2=... .</summary>
    public static class Hosts
    {
        /// <summary>The address with its scheme, host and port replaced by the table's entry for its host, if any.</summary>
        public static Uri Rewrite(Uri uri)
        {
            if (uri is not { IsAbsoluteUri: true })
                return uri;
            foreach (var entry in (Environment.GetEnvironmentVariable("DEVICE_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0 && string.Equals(entry[..eq], uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    var to = new Uri(entry[(eq + 1)..]);
                    return new UriBuilder(uri) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri;
                }
            }
            return uri;
        }
    }
}
