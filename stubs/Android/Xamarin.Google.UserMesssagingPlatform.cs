// Stands in for Google's User Messaging Platform (Xamarin.Google.UserMesssagingPlatform): on the
// device no consent is required, so ads may be requested, an update succeeds and no form shows.
using Android.App;
using Android.Content;

namespace Xamarin.Google.UserMesssagingPlatform
{
    public sealed class FormError : Java.Lang.Object
    {
        internal FormError()
        {
        }
    }

    public interface IConsentInformationOnConsentInfoUpdateSuccessListener
    {
        void OnConsentInfoUpdateSuccess();
    }

    public interface IConsentInformationOnConsentInfoUpdateFailureListener
    {
        void OnConsentInfoUpdateFailure(FormError formError);
    }

    public interface IConsentFormOnConsentFormDismissedListener
    {
        void OnConsentFormDismissed(FormError formError);
    }

    public sealed class ConsentRequestParameters : Java.Lang.Object
    {
        ConsentRequestParameters()
        {
        }

        public sealed class Builder : Java.Lang.Object
        {
            public ConsentRequestParameters Build() => new();
        }
    }

    public interface IConsentInformation
    {
        bool CanRequestAds();
        void RequestConsentInfoUpdate(Activity activity, ConsentRequestParameters parameters, IConsentInformationOnConsentInfoUpdateSuccessListener onSuccess, IConsentInformationOnConsentInfoUpdateFailureListener onFailure);
    }

    public interface IConsentForm
    {
        void Show(Activity activity, IConsentFormOnConsentFormDismissedListener listener);
    }

    public static class UserMessagingPlatform
    {
        public interface IOnConsentFormLoadSuccessListener
        {
            void OnConsentFormLoadSuccess(IConsentForm consentForm);
        }

        public interface IOnConsentFormLoadFailureListener
        {
            void OnConsentFormLoadFailure(FormError formError);
        }

        /// <summary>The form loads; shown, it asks nothing (no consent is required) and is dismissed at once.</summary>
        public static void LoadConsentForm(Context context, IOnConsentFormLoadSuccessListener onSuccess, IOnConsentFormLoadFailureListener onFailure)
            => global::Device.Device.Main.Post(() => onSuccess.OnConsentFormLoadSuccess(new ConsentForm()));

        sealed class ConsentForm : Java.Lang.Object, IConsentForm
        {
            public void Show(Activity activity, IConsentFormOnConsentFormDismissedListener listener)
                => global::Device.Device.Main.Post(() => listener.OnConsentFormDismissed(null));
        }

        static readonly ConsentInformation information = new();

        public static IConsentInformation GetConsentInformation(Context context) => information;

        /// <summary>No form is required, so the listener hears at once that none was shown (no error).</summary>
        public static void LoadAndShowConsentFormIfRequired(Activity activity, IConsentFormOnConsentFormDismissedListener listener)
            => global::Device.Device.Main.Post(() => listener.OnConsentFormDismissed(null));

        sealed class ConsentInformation : Java.Lang.Object, IConsentInformation
        {
            /// <summary>
            /// Always true here; UMP's answer depends on the consent status the last update
            /// gathered.
            /// </summary>
            public bool CanRequestAds() => true;

            /// <summary>
            /// The failure listener is never called; UMP's calls it when the update cannot be
            /// fetched.
            /// </summary>
            public void RequestConsentInfoUpdate(Activity activity, ConsentRequestParameters parameters, IConsentInformationOnConsentInfoUpdateSuccessListener onSuccess, IConsentInformationOnConsentInfoUpdateFailureListener onFailure)
                => global::Device.Device.Main.Post(onSuccess.OnConsentInfoUpdateSuccess);
        }
    }
}
