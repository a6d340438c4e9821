/*
 * Receives browsable VIEW intents on the declared msal scheme and auth host, letting MSAL's
 * browser sign-in return its redirect to the app.
 */
using Android.App;
using Android.Content;
using Microsoft.Identity.Client;

namespace WorkingHours
{
    [Activity]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataHost = "auth",
        DataScheme = "msal00000000-0000-0000-0000-000000000000")]
    public class MsalActivity : BrowserTabActivity
    {
    }
}
