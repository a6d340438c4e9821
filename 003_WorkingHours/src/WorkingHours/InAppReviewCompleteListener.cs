/*
 * Handles the end of a Play Core review request. On success, the returned ReviewInfo launches the
 * in-app review flow on the given activity. In either case, the app records that the prompt was
 * shown.
 */
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using AndroidX.Preference;

namespace WorkingHours
{
    internal sealed class InAppReviewCompleteListener(Xamarin.Google.Android.Play.Core.Review.IReviewManager manager, Android.App.Activity activity) : Java.Lang.Object, Xamarin.Google.Android.Play.Core.Tasks.IOnCompleteListener
    {
        private readonly Xamarin.Google.Android.Play.Core.Review.IReviewManager reviewManager = manager;
        private readonly Android.App.Activity hostActivity = activity;

        public void OnComplete(Xamarin.Google.Android.Play.Core.Tasks.Task task)
        {
            // GetResult needs the Java class to convert to, so the result is requested as
            // ReviewInfo and cast before the flow is launched.
            if (task.IsSuccessful)
                reviewManager.LaunchReviewFlow(hostActivity, (Xamarin.Google.Android.Play.Core.Review.ReviewInfo)task.GetResult(Java.Lang.Class.FromType(typeof(Xamarin.Google.Android.Play.Core.Review.ReviewInfo))));
            // Sits outside the if, so a failed request also marks the prompt as shown.
            Settings.UnaskedReviewPromptShown = true;
        }
    }
}
