// Stands in for Android.App.Activity: a screen of the app, created and driven by the device.
namespace Android.App
{
    public class Activity : Android.Content.ContextWrapper
    {
        public Activity() : base(null)
        {
        }

        protected Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }
}
