// The device's browser, the system app for http(s) addresses no app activity filters: it prints the
// address, loads it through the host table (Hosts) off the main thread and follows its redirects; a
// redirect to an address an app activity filters (a sign-in callback scheme) goes to that activity as
// a VIEW intent, as a browser hands it over. An address whose host has no entry is only printed.
using Android.Content;

namespace Device
{
    public static partial class Device
    {
        static readonly HttpClient browser = new(new Xamarin.Android.Net.AndroidMessageHandler { AllowAutoRedirect = false });

        /// <summary>The user opens an address in the browser (typed, or a link followed): a web page loads, an app's address goes to the app.</summary>
        public static void Browse(string url)
        {
            if (!System.Uri.TryCreate(url, UriKind.Absolute, out var uri))
                throw new CommandException("not an address: " + url);
            Print("browser: " + url);
            if (uri.Scheme is "http" or "https")
            {
                lock (BrowserUrls)
                    BrowserUrls.Add(url);
                Load(uri);
            }
            else
                HandOver(url);
        }

        /// <summary>Loads the page off the main thread; redirects are followed until a page, an app's address or a host with no entry.</summary>
        static void Load(System.Uri uri)
        {
            if (ReferenceEquals(Hosts.Rewrite(uri), uri))
                return;
            Task.Run(async () =>
            {
                for (int hop = 0; hop < 20; hop++)
                {
                    string location;
                    try
                    {
                        using var response = await browser.GetAsync(uri);
                        if ((int)response.StatusCode is < 300 or >= 400 || !response.Headers.NonValidated.TryGetValues("Location", out var values))
                        {
                            var text = (await response.Content.ReadAsStringAsync()).ReplaceLineEndings(" ");
                            Print($"browser: {(int)response.StatusCode} {response.ReasonPhrase} {text[..Math.Min(text.Length, 200)]}".TrimEnd());
                            return;
                        }
                        location = values.ToString();
                    }
                    catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
                    {
                        Print($"browser: {uri.Host}: {e.Message}");
                        return;
                    }
                    var target = System.Uri.TryCreate(location, UriKind.Absolute, out _) ? location : new System.Uri(uri, location).AbsoluteUri;
                    var next = new System.Uri(target);
                    Print("browser: → " + target);
                    if (next.Scheme is not ("http" or "https") || AppActivity(target) != null)
                    {
                        HandOver(target);
                        return;
                    }
                    if (ReferenceEquals(Hosts.Rewrite(next), next))
                        return;
                    uri = next;
                }
                Print("browser: too many redirects");
            });
        }

        static Intent ViewIntent(string url) => new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)).AddCategory(Intent.CategoryBrowsable).AddFlags(ActivityFlags.NewTask);

        static Component AppActivity(string url) => ResolveComponent(ViewIntent(url));

        /// <summary>Hands the address to the app activity that filters it, on the main thread.</summary>
        static void HandOver(string url) => Main.Post(() =>
        {
            if (AppActivity(url) == null)
                Print("browser: no app opens " + url);
            else
                StartActivity(ViewIntent(url), null, -1);
        });
    }
}
