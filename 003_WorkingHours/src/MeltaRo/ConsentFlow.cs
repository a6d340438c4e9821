/*
 * Asks the User Messaging Platform to load a consent form, with this one object taking the load
 * success, load failure and dismissal callbacks. Load failures are only logged. A loaded form is
 * shown over the activity that Tools.RunningActivity holds at that moment. On dismissal, that
 * activity is asked to load its ad if it implements IAdBannerActivity.
 */
using Android.App;
using Xamarin.Google.UserMesssagingPlatform;
using static Xamarin.Google.UserMesssagingPlatform.UserMessagingPlatform;

namespace MeltaRo;

sealed class ConsentFlow : Java.Lang.Object, IConsentFormOnConsentFormDismissedListener, IOnConsentFormLoadSuccessListener, IOnConsentFormLoadFailureListener
{
    public void Launch(Activity activity)
    {
        UserMessagingPlatform.LoadConsentForm(activity, this, this);
    }

    public void OnConsentFormLoadFailure(FormError formError)
    {
        Tools.LogDebug(formError);
    }

    public void OnConsentFormLoadSuccess(IConsentForm consentForm)
    {
        // If no activity is running when loading finishes, the form is not shown, so the dismissal
        // callback never runs and no ad load is triggered.
        if (Tools.RunningActivity is Activity activity)
        {
            consentForm.Show(activity, this);
        }
    }

    public void OnConsentFormDismissed(FormError formError)
    {
        // The formError argument is ignored, so a dismissal with an error still leads to an ad
        // load attempt.
        if (Tools.RunningActivity is IAdBannerActivity activity)
        {
            activity.TryLoadAd();
        }
    }
}
