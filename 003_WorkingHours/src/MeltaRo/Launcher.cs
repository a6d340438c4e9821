/*
 * Opens a URI string in an app that handles the view action.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Uri = Android.Net.Uri;

namespace MeltaRo;

static class Launcher
{
    public static void OpenUrl(string uri)
    {
        // NormalizeScheme lowercases the scheme, so "HTTP" matches "http" handlers.
        Uri url = Uri.Parse(uri).NormalizeScheme();
        // NewTask is needed to start an activity from a non-activity context.
        Application.Context.StartActivity(new Intent(Intent.ActionView, url)
            .SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop));
    }
}
