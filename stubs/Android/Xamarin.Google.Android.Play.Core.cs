// Stands in for Play Core's in-app review (Xamarin.Google.Android.Play.Core): the review flow
// completes at once with no UI, and Play Core's own Task completes already done.
using Android.App;
using Android.Content;

namespace Xamarin.Google.Android.Play.Core.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    /// <summary>A finished asynchronous operation; its listeners are called on the main thread.</summary>
    public sealed class Task : Java.Lang.Object
    {
        readonly Java.Lang.Object result;

        internal Task(Java.Lang.Object result) => this.result = result;

        public bool IsComplete => true;
        public bool IsSuccessful => true;

        public Java.Lang.Object GetResult(Java.Lang.Class exceptionType) => result;

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            global::Device.Device.Main.Post(() => listener.OnComplete(this));
            return this;
        }
    }
}

namespace Xamarin.Google.Android.Play.Core.Review
{
    using Xamarin.Google.Android.Play.Core.Tasks;

    public sealed class ReviewInfo : Java.Lang.Object
    {
        internal ReviewInfo()
        {
        }
    }

    public interface IReviewManager
    {
        Task RequestReviewFlow();
        Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo);
    }

    public static class ReviewManagerFactory
    {
        public static IReviewManager Create(Context context) => new global::Google.Android.Play.Core.Review.ReviewManager();
    }
}

namespace Google.Android.Play.Core.Review
{
    using Xamarin.Google.Android.Play.Core.Review;
    using Xamarin.Google.Android.Play.Core.Tasks;

    /// <summary>The device's review manager: the review flow shows no UI here and completes at once.</summary>
    sealed class ReviewManager : Java.Lang.Object, IReviewManager
    {
        public Task RequestReviewFlow() => new(new ReviewInfo());
        public Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo) => new(null);
    }
}
