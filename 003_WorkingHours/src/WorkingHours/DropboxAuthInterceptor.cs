/*
 * Activity that receives the browser redirect after Dropbox sign-in and hands its result to
 * DropboxHelper.Authenticator. The parameters after '#' in the URI are form-decoded and passed on
 * as a success. Any exception, including missing intent data or a null authenticator, is reported
 * as an error instead. Finish and NoHistory keep it off the back stack.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using MeltaRo;
using Android.Support.V4.App;
using Xamarin.Auth;

namespace WorkingHours
{
    [Activity(Label = "DropboxAuthInterceptor", NoHistory = true, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
        DataSchemes = new[] { "db-YOUR_DROPBOX_APP_KEY" },
        DataPath = "//dropbox_callback"
        )]
    public class DropboxAuthInterceptor : FragmentActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            try
            {
                DropboxHelper.Authenticator.OnSucceeded("N/A", WebEx.FormDecode(new Uri(Intent.Data.ToString()).Fragment.TrimStart('#')));
            }
            catch (Exception e)
            {
                DropboxHelper.Authenticator?.OnError(e);
            }
            Finish();
        }
    }
}
