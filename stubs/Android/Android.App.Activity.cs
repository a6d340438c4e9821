// Stands in for Android.App.Activity: a screen of the app, created and driven by the device's
// activity manager (Device.Activities): its lifecycle, content view, intents, results and permissions.
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Activity : ContextThemeWrapper
    {
        Window window;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal bool started, resumed;

        public Activity() : base(null, 0)
        {
        }

        protected Activity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public bool IsTaskRoot => global::Device.Device.IsTaskRoot(this);
        public string Title { get; set; }
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public Window Window => window ??= new(this);

        /// <summary>The window's content frame (android.R.id.content) that holds the content view.</summary>
        FrameLayout Content => Window.Content;

        public virtual void SetContentView(int layoutResID)
        {
            Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Content, true);
        }

        public virtual void SetContentView(View view)
        {
            Content.RemoveAllViews();
            Content.AddView(view);
        }

        public virtual View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>The view of the window that has the focus, or null.</summary>
        public View CurrentFocus => Focused(Window.DecorView);

        static View Focused(View v) => v.IsFocused ? v
            : v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).Select(i => Focused(g.GetChildAt(i))).FirstOrDefault(f => f != null) : null;

        public override void StartActivity(Intent intent) => StartActivityForResult(intent, -1);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => global::Device.Device.StartActivity(intent, this, requestCode);

        public virtual void Finish()
        {
            IsFinishing = true;
            global::Device.Device.Finish(this);
        }

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data) => (this.resultCode, resultData) = (resultCode, data);

        public void RunOnUiThread(Action action)
        {
            if (global::Device.Device.Main.IsCurrent)
                action();
            else
                global::Device.Device.Main.Post(action);
        }

        public virtual void Recreate() => global::Device.Device.Recreate(this);

        /// <summary>This device draws no transitions, so there is nothing to override.</summary>
        public virtual void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        public void RequestPermissions(string[] permissions, int requestCode) => global::Device.Device.RequestPermissions(this, permissions, requestCode);

        public virtual bool ShouldShowRequestPermissionRationale(string permission) => global::Device.Device.ShouldShowRationale(permission);

        void Dispatch(Action<Application.IActivityLifecycleCallbacks> call)
        {
            var app = global::Device.Device.Application;
            if (app == null)
                return;
            Application.IActivityLifecycleCallbacks[] callbacks;
            lock (app.lifecycleCallbacks)
                callbacks = app.lifecycleCallbacks.ToArray();
            foreach (var c in callbacks)
                call(c);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) => Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnRestart() { }
        protected virtual void OnResume() => Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnSaveInstanceState(Bundle outState) => Dispatch(c => c.OnActivitySaveInstanceState(this, outState));
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();

        // The device's activity manager drives the lifecycle through these.
        internal void Attach(Context baseContext, Intent intent)
        {
            AttachBaseContext(baseContext);
            Intent = intent;
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart(bool restart)
        {
            if (restart)
                OnRestart();
            OnStart();
            started = true;
        }
        internal void PerformResume() { OnResume(); resumed = true; }
        internal void PerformPause() { resumed = false; OnPause(); }
        internal void PerformStop() { started = false; OnStop(); }
        internal void PerformDestroy() { IsDestroyed = true; OnDestroy(); }
        internal void PerformSaveInstanceState(Bundle state) => OnSaveInstanceState(state);
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}
