using Android.App;
using Android.Gms.Ads;
using Android.Views;
using Android.Widget;
using Xamarin.Google.UserMesssagingPlatform;
using MeltaRo;

namespace WorkingHours;

/// <summary>
/// Provides helper methods for loading adaptive AdMob banners with consent handling.
/// </summary>
internal static class AdMob
{
    /// <summary>
    /// Ensures consent is available before loading an adaptive ad and invoking the callback.
    /// </summary>
    /// <param name="activity">Owning activity.</param>
    /// <param name="container"><see cref="FrameLayout"/> that contains the ad.</param>
    /// <param name="adUnitId">Ad unit identifier.</param>
    /// <param name="callback">Invoked with the loaded <see cref="AdView"/>.</param>
    public static void LoadAd(Activity activity, FrameLayout container, string adUnitId, Action<AdView> callback)
    {
        // When consent already allows ad requests, the banner is built right away and no consent
        // request is made.
        if (UserMessagingPlatform.GetConsentInformation(activity).CanRequestAds())
        {
            callback(CreateAdView(container, adUnitId));
            return;
        }

        // Otherwise the callback runs only after the consent form is dismissed with ads allowed;
        // if the update fails or ads stay disallowed, no ad view is created.
        var consentInfo = new ConsentInfo(activity, () =>
        {
            callback(CreateAdView(container, adUnitId));
        });

        consentInfo.RequestUpdate();
    }

    /// <summary>
    /// Builds and loads an adaptive banner for the provided container.
    /// </summary>
    /// <param name="container">Target container for the ad view.</param>
    /// <param name="adUnitId">Ad unit identifier.</param>
    /// <returns>Loaded <see cref="AdView"/> instance.</returns>
    private static AdView CreateAdView(FrameLayout container, string adUnitId)
    {
        // The banner size is computed for the current orientation, and its height is used below to
        // reserve space in the container.
        var sizes = AdSize.GetCurrentOrientationAnchoredAdaptiveBannerAdSize(container.Context, -1);
        var adView = new AdView(container.Context)
        {
            AdUnitId = adUnitId,
            AdSize = sizes
        };

        // Old ad views are removed first, so each call leaves only the new banner in the
        // container.
        ResetAdContainer(container, Tools.DpToPxRounded(sizes.Height));
        container.AddView(adView);
        adView.LoadAd(new AdRequest.Builder().Build());

        return adView;
    }

    /// <summary>
    /// Cleans up ad views from the container and sets the minimum height.
    /// </summary>
    /// <param name="container">Container holding ad views.</param>
    /// <param name="minHeight">Minimum pixel height.</param>
    public static void ResetAdContainer(FrameLayout container, int minHeight)
    {
        // ChildCount is read on every pass, and i-- after RemoveViewAt makes the child that moved
        // into slot i get checked too.
        for (int i = 0; i < container.ChildCount; i++)
        {
            // Each AdView is destroyed before it is removed, so nothing detached keeps loading.
            View child = container.GetChildAt(i);
            (child as AdView)?.Destroy();
            if (child is AdView)
            {
                container.RemoveViewAt(i--);
            }
            else if (child is TextView textView)
            {
                // Non-ad text views are shown only while a positive height is reserved; passing 0
                // hides them.
                textView.Visibility = (minHeight > 0).SetVisible();
            }
        }

        container.SetMinimumHeight(minHeight);
    }

    /// <summary>
    /// Handles consent updates for AdMob, including UMP availability and consent acquisition.
    /// </summary>
    private sealed class ConsentInfo(Activity activity, Action callback) :
        Java.Lang.Object,
        IConsentInformationOnConsentInfoUpdateSuccessListener,
        IConsentInformationOnConsentInfoUpdateFailureListener,
        IConsentFormOnConsentFormDismissedListener
    {
        // Activity used for consent SDK calls and lifecycle binding.
        private readonly Activity activity = activity;
        // Success callback executed when consent is collected or already available.
        private readonly Action callback = callback;

        /// <summary>
        /// Triggers ad initialization after consent form dismissal when consent is available.
        /// </summary>
        /// <param name="formError">Optional UMP form error.</param>
        public void OnConsentFormDismissed(FormError formError)
        {
            // If ads are still not allowed after dismissal, the callback is skipped and the
            // container stays empty.
            if (UserMessagingPlatform.GetConsentInformation(activity).CanRequestAds())
            {
                callback();
            }
        }

        /// <summary>
        /// Handles consent-info update failures.
        /// </summary>
        /// <param name="formError">UMP update error details.</param>
        public void OnConsentInfoUpdateFailure(FormError formError)
        {
        }

        /// <summary>
        /// Displays a consent form when required after a successful consent-info update.
        /// </summary>
        public void OnConsentInfoUpdateSuccess()
        {
            // Passing this as the dismissal listener sends the outcome to OnConsentFormDismissed;
            // the form is shown only when consent requires it.
            UserMessagingPlatform.LoadAndShowConsentFormIfRequired(activity, this);
        }

        /// <summary>
        /// Requests consent information for the current UI consent framework.
        /// </summary>
        public void RequestUpdate()
        {
            var parameters = new ConsentRequestParameters.Builder();

            // The same instance handles both success and failure; deriving from Java.Lang.Object
            // lets it be passed as a Java listener.
            UserMessagingPlatform.GetConsentInformation(activity).RequestConsentInfoUpdate(activity, parameters.Build(), this, this);
        }
    }
}
