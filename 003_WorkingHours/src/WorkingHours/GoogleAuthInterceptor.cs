/*
 * Activity that receives the OAuth redirect and passes its decoded query parameters to
 * XamarinCodeReceiver.Authenticator as a success. The authenticator's Completed handler then takes
 * the code and state from them. An exception is sent to OnError, which is skipped when no
 * authenticator exists, and the activity finishes at once either way.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Auth;
using MeltaRo;
using Android.Support.V4.App;

namespace WorkingHours
{
    [Activity(Label = "GoogleAuthInterceptor", NoHistory = true, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
        DataSchemes = new[] { "com.googleusercontent.apps.YOUR_GOOGLE_CLIENT_ID" },
        DataPath = "/oauth2redirect"
        )]
    public class GoogleAuthInterceptor : FragmentActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            try
            {
                // The query string is decoded here, whereas the Dropbox redirect carries its data
                // in the fragment.
                XamarinCodeReceiver.Authenticator.OnSucceeded("N/A", WebEx.FormDecode(new Uri(Intent.Data.ToString()).Query));
            }
            catch (Exception e)
            {
                XamarinCodeReceiver.Authenticator?.OnError(e);
            }
            Finish();
        }
    }
}
