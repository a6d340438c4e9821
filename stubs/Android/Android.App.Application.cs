// Stands in for Android.App.Application: the app's process-wide context, created by the device
// when the app starts (see Device.Start), with the activity lifecycle callbacks.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Application fallback;
        internal readonly List<IActivityLifecycleCallbacks> lifecycleCallbacks = new();

        public Application() : base(null)
        {
        }

        protected Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        /// <summary>The running app's Application; a plain one before the device has started the app.</summary>
        public static Context Context => (Context)global::Device.Device.Application ?? (fallback ??= new Application());

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (lifecycleCallbacks)
                lifecycleCallbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (lifecycleCallbacks)
                lifecycleCallbacks.Remove(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }
}
