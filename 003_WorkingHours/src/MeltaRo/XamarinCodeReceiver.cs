/*
 * Obtains an OAuth authorization code for the Google API client by running a Xamarin.Auth browser
 * flow. ReceiveCodeAsync builds an authenticator and keeps it in the static Authenticator, so the
 * redirect activity can feed the result back. It then starts the authenticator's UI and waits
 * until the Completed or Error handler releases it. Finally it brings the original activity back
 * to the front and returns the code and state, or throws AuthException with the error message.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Plugin.CurrentActivity;
using WorkingHours;
using Activity = Android.App.Activity;
using Xamarin.Auth;

namespace MeltaRo
{
    public class XamarinCodeReceiver : ICodeReceiver
    {
        public static OAuth2Authenticator Authenticator { get; internal set; }

        private readonly string clientId;
        private readonly string permission;
        private readonly string clientSecret;
        private Activity activity;

        /// <summary>
        /// Built from clientId; for example, "abc" gives
        /// "com.googleusercontent.apps.abc:/oauth2redirect". The redirect activity is matched on
        /// this scheme and path.
        /// </summary>
        public string RedirectUri => "com.googleusercontent.apps." + clientId + ":/oauth2redirect";

        public XamarinCodeReceiver(string clientId, string clientSecret, string permission, Activity activity)
        {
            this.activity = activity;
            CustomTabsConfiguration.CustomTabsClosingMessage = null;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.permission = permission;
        }

        public async Task<AuthorizationCodeResponseUrl> ReceiveCodeAsync(AuthorizationCodeRequestUrl url, CancellationToken taskCancellationToken)
        {
            // Released by either the Error or Completed handler; the method waits on it until the
            // redirect arrives or the caller cancels.
            using var sema = new SemaphoreSlim(0);

            // Reported when the flow ends with no code, or when the Chrome check below stops it;
            // the Error handler replaces it with the error's message.
            var errorMsg = "UserCancel";

            if (activity == null) throw new AuthException("no ui for auth");

            // When called from the splash screen, the method waits two seconds and then uses
            // whatever activity is current for the UI and for the final restart.
            if (activity.GetType().ToString().EndsWith("SplashActivity"))
            {
                await Task.Delay(2000);
                activity = CrossCurrentActivity.Current.Activity;
            }

            // When this returns true, the flow is abandoned with the "UserCancel" message before
            // any authenticator is built.
            if (Tools.ShowChromeAlertIfNeeded(activity))
                throw new AuthException(errorMsg);

            AuthorizationCodeResponseUrl authResponseUrl = null;

            // Authenticator is replaced on every call, so only the latest flow receives redirects.
            Authenticator = new OAuth2Authenticator(
                clientId + ".apps.googleusercontent.com", // Client ID
                clientSecret,
                permission, // Scope
                new Uri("https://accounts.google.com/o/oauth2/v2/auth"), // Authorize URL
                new Uri(RedirectUri),
                new Uri("https://accounts.google.com/o/oauth2/token"), // Access Token URL
                null, true);

            Authenticator.Error += (s, e) =>
            {
                errorMsg = e.Message;
                Tools.SafeRelease(sema);
            };

            Authenticator.Completed += (s, e) =>
            {
                // Only a response carrying both code and state counts; otherwise authResponseUrl
                // stays null and the error path below throws.
                if (e.IsAuthenticated && e.Account.Properties.ContainsKey("code") && e.Account.Properties.ContainsKey("state"))
                {
                    authResponseUrl = new AuthorizationCodeResponseUrl
                    {
                        Code = e.Account.Properties["code"],
                        State = e.Account.Properties["state"]
                    };
                }
                Tools.SafeRelease(sema);
            };
            activity.StartActivity(Authenticator.GetUI(activity));

            // Cancellation makes WaitAsync throw OperationCanceledException, so the activity
            // restart and the result check below are skipped.
            await sema.WaitAsync(taskCancellationToken);

            // Restarts the original activity type with SingleTop and ClearTop so it returns above
            // the sign-in screen.
            CrossCurrentActivity.Current.Activity.StartActivity(new Intent(activity, activity.GetType()).SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop));

            if (authResponseUrl == null)
                throw new AuthException(errorMsg);
            return authResponseUrl;
        }
    }
}
