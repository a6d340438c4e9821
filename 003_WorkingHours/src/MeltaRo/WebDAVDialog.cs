/*
 * Asks for a WebDAV URL, user name and password, prefilled from the last values kept by WebDAV,
 * and reports the result through tcs, which the caller sets before showing the dialog. OK
 * completes it with the typed credentials. Cancel, and any other way the dialog goes away,
 * completes it with null.
 */
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Google.Android.Material.TextField;
using Android.Content;
using AndroidX.AppCompat.App;
using System;
using Google.Android.Material.Dialog;

namespace MeltaRo
{
    public class WebDAVDialog : AndroidX.Fragment.App.DialogFragment
    {
        /// <summary>
        /// Null only for an instance Android recreates on restore; such an instance has no caller
        /// waiting and dismisses itself.
        /// </summary>
        public TaskCompletionSource<WebDavCredentials> tcs;

        public override void SetupDialog(Dialog dialog, int style)
        {
            base.SetupDialog(dialog, style);

            if (this.tcs == null)
                this.DismissAllowingStateLoss();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Runs however the fragment ends. After OK or Cancel this call is ignored; otherwise
            // the caller receives null here.
            InvokeCallback(null);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (this.tcs == null)
                return base.OnCreateDialog(savedInstanceState);

            var layout = LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_webdav, null);
            var urlBox = layout.FindViewById<TextInputEditText>(Resource.Id.edit_url);
            var usernameBox = layout.FindViewById<TextInputEditText>(Resource.Id.edit_username);
            var passwordBox = layout.FindViewById<TextInputEditText>(Resource.Id.edit_password);
            urlBox.Text = WebDAV.LastWebDAVUrl;
            usernameBox.Text = WebDAV.LastWebDAVUserName;
            passwordBox.Text = WebDAV.LastWebDAVPassword;
            // Back presses and outside taps cannot close it, so it ends only through a button or
            // with the fragment.
            this.Cancelable = false;

            return new MaterialAlertDialogBuilder(Activity)
                .SetBackgroundInsetTop(0)
                .SetBackgroundInsetBottom(0)
                .SetTitle("WebDAV")
                .SetView(layout)
                .SetNeutralButton(Resource.String.help, (se, ev) => Tools.LaunchUri("https://apps.example/faq?app=workinghours&topic=sync"))
                .SetNegativeButton(Resource.String.cancel, (se, ev) =>
                {
                    InvokeCallback(null);
                })
                .SetPositiveButton(Resource.String.ok, (sw, ev) =>
                {
                    // The text is passed as typed, so empty boxes give empty strings.
                    InvokeCallback(new WebDavCredentials()
                    {
                        URL = urlBox.Text,
                        Username = usernameBox.Text,
                        Password = passwordBox.Text
                    });
                }).Create();
        }

        /// <summary>
        /// Only the first result counts, so a button press followed by OnDestroy reports once.
        /// </summary>
        void InvokeCallback(WebDavCredentials result)
        {
            this.tcs?.TrySetResult(result);
        }
    }
}
