/*
 * Performs the authorization-code step of Google sign-in. It opens the request URL through
 * UnifiedAuth on the main thread and reads the code from the returned redirect's query values. A
 * denied or cancelled sign-in surfaces as OperationCanceledException with message UserCancel, and
 * any other failure as an exception, so callers receive either a code or a throw.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Http;
using MeltaRo;
using Xamarin.Essentials;

namespace WorkingHours
{
    public class GoogleCodeReceiver : ICodeReceiver
    {
        public string RedirectUri
        {
            get
            {
				// For client id abc this is com.googleusercontent.apps.abc:/oauth2redirect.
				return "com.googleusercontent.apps." + clientId + ":/oauth2redirect";
			}
        }

		private string clientId;
		private object uihost;

		public GoogleCodeReceiver(string clientId, object uihost)
        {
			this.clientId = clientId;
            this.uihost = uihost;
		}

        public async System.Threading.Tasks.Task<Google.Apis.Auth.OAuth2.Responses.AuthorizationCodeResponseUrl> ReceiveCodeAsync(Google.Apis.Auth.OAuth2.Requests.AuthorizationCodeRequestUrl url, System.Threading.CancellationToken taskCancellationToken)
        {
            if(uihost == null)
            {
                throw new System.Exception("no ui for auth");
            }

            // Polls once a second until the current activity's type name no longer ends in
            // SplashActivity, and only then opens the sign-in UI.
            while(Xamarin.Essentials.Platform.CurrentActivity.GetType().ToString().EndsWith("SplashActivity"))
            {
                await System.Threading.Tasks.Task.Delay(1000);
            }

            try
            {
                var result = new WebAuthenticatorResult(await MainThread.InvokeOnMainThreadAsync(() => { return UnifiedAuth.AuthenticateAsync(url.Build(), RedirectUri); }).ConfigureAwait(false));
                var code = result.Get("code");

                if (code is not null)
                {
                    return new Google.Apis.Auth.OAuth2.Responses.AuthorizationCodeResponseUrl { Code = code };
                }
                else
                {
                    var error = result.Get("error");

                    if (error is not null)
                    {
                        // access_denied counts as a user cancel; other errors report
                        // error_description, or the error code when there is none.
                        if (error == "access_denied")
                        {
                            throw new OperationCanceledException("UserCancel");
                        }

                        throw new System.Exception(result.Get("error_description") ?? error);
                    }
                }
            } 
            catch (TaskCanceledException)
            {
                throw new OperationCanceledException("UserCancel");
            }


            // Reached when the reply carries neither a code nor an error.
            throw new System.Exception("...");
        }
    }
}
