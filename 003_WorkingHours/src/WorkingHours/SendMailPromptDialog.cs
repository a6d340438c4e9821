/*
 * Support menu with six buttons, all routed to Btn_Click, which closes the dialog and then acts on
 * the button's id. Forum, FAQ, feature request and bug report open web pages, rate calls
 * GoToAppUpdates, and contact starts a feedback mail. The builder's single button, labelled
 * cancel, only closes the dialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;
using Android.Widget;
using Google.Android.Material.Dialog;
using MeltaRo;

namespace WorkingHours
{
    public class SendMailPromptDialog : AndroidX.Fragment.App.DialogFragment
    {
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var layout = LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_sendmail, null);
            layout.FindViewById<Button>(Resource.Id.btnForum).Click += Btn_Click;
            layout.FindViewById<Button>(Resource.Id.btnFAQ).Click += Btn_Click;
            layout.FindViewById<Button>(Resource.Id.btnFeature).Click += Btn_Click;
            layout.FindViewById<Button>(Resource.Id.btnBug).Click += Btn_Click;
            layout.FindViewById<Button>(Resource.Id.btnRate).Click += Btn_Click;
            layout.FindViewById<Button>(Resource.Id.btnContactDev).Click += Btn_Click;

            return new MaterialAlertDialogBuilder(Activity)
                .SetBackgroundInsetTop(0)
                .SetBackgroundInsetBottom(0)
                .SetTitle(Resource.String.sendmail_title)
                .SetPositiveButton(Resource.String.cancel, (b, c) => {})
                .SetView(layout)
                .Create();
        }

        void Btn_Click(object sender, EventArgs e)
        {
            // sender is the button that was tapped, since every button shares this handler.
            var b = sender as Button;
            // Closing first means the dialog is gone before the launched page or mail opens.
            DismissAllowingStateLoss();
            if (b.Id == Resource.Id.btnForum)
            {
                Tools.LaunchUri("https://apps.example/community?app=WorkingHours");
            }
            else if (b.Id == Resource.Id.btnFAQ)
            {
                Tools.LaunchUri("https://apps.example/faq?app=WorkingHours");
            }
            else if (b.Id == Resource.Id.btnFeature)
            {
                Tools.LaunchUri("https://apps.example/feedback?app=WorkingHours");
            }
            else if (b.Id == Resource.Id.btnBug)
            {
                Tools.LaunchUri("https://apps.example/reportbug?app=WorkingHours");
            }
            else if (b.Id == Resource.Id.btnRate)
            {
                // Rating goes through GoToAppUpdates rather than the review view used on the about
                // screen.
                Tools.GoToAppUpdates();
            }
            else if (b.Id == Resource.Id.btnContactDev)
            {
                // The subject names the platform and appends Tools.AppVersion after "v".
                Tools.SendMail("Feedback WorkingHours (Android - v" + Tools.AppVersion + ")");
            }
        }
    }
}
