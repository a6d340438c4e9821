/*
 * Receives browser redirects after sign-in, hands the redirect intent to
 * AuthorizationManagementActivity.OnCallback and closes at once. NoHistory keeps it out of the
 * back stack.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using MeltaRo;

namespace WorkingHours;

/// <summary>
/// Exported so the browser can launch it. Each filter matches one redirect scheme, and the first
/// also requires the host auth.
/// </summary>
[Activity(NoHistory = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Exported = true)]
[IntentFilter([Intent.ActionView],
    Categories = [Intent.CategoryDefault, Intent.CategoryBrowsable],
    DataScheme = "msalyour-client-id",
    DataHost = "auth")]
[IntentFilter([Intent.ActionView],
    Categories = [Intent.CategoryDefault, Intent.CategoryBrowsable],
    DataScheme = "db-your-dropbox-app-key")]
[IntentFilter([Intent.ActionView],
    Categories = [Intent.CategoryDefault, Intent.CategoryBrowsable],
    DataScheme = "com.googleusercontent.apps.your-client-id")]
[IntentFilter([Intent.ActionView],
    Categories = [Intent.CategoryDefault, Intent.CategoryBrowsable],
    DataScheme = "cloudkit-icloud.zenvafen.workinghours")]
internal class WebAuthenticationCallbackActivity : Activity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        AuthorizationManagementActivity.OnCallback(Intent!);
        Finish();
    }
}
