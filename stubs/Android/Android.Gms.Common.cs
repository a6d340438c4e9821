// Stands in for Play services' common API errors (Android.Gms.Common.Apis): the exception a
// failed Play services call throws, and its resolvable kind that can ask the user to fix it.
using Android.App;
using Android.Content;

namespace Android.Gms.Common.Apis
{
    public class ApiException(int statusCode, string message = null) : Java.Lang.Exception(statusCode + ": " + message)
    {
        public int StatusCode { get; } = statusCode;
    }

    /// <summary>A failure the user can resolve on a screen the intent opens (e.g. turning location on).</summary>
    public class ResolvableApiException(int statusCode, Intent resolution, string message = null) : ApiException(statusCode, message)
    {
        public void StartResolutionForResult(Activity activity, int requestCode) => activity.StartActivityForResult(resolution, requestCode);
    }
}
