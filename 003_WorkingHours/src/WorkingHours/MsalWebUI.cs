/*
 * Lets MSAL run its interactive sign-in through the app's UnifiedAuth flow. The authorization URI
 * is opened on the main thread with the redirect as a string, and the resulting redirect URI goes
 * back to MSAL.
 */
using System;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using MeltaRo;
using Xamarin.Essentials;

namespace WorkingHours
{
    public class MsalWebUI : ICustomWebUi
    {
        public Task<Uri> AcquireAuthorizationCodeAsync(Uri authUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            return MainThread.InvokeOnMainThreadAsync(() => { return  UnifiedAuth.AuthenticateAsync(authUri, redirectUri.ToString()); });
        }
    }
}
