// Stands in for AndroidX.Activity: ComponentActivity with its back dispatcher (back goes to the
// enabled callbacks, last added first, else the activity's own back) and its activity results
// (launchers with contracts: permissions through the device's permission state, activities
// through StartActivityForResult, file pickers answered later by a path the user gives).
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;

namespace AndroidX.Activity
{
    [Register("androidx/activity/ComponentActivity")]
    public class ComponentActivity : Android.App.Activity
    {
        OnBackPressedDispatcher dispatcher;
        readonly Dictionary<int, (ActivityResultContract Contract, IActivityResultCallback Callback)> results = new();

        public ComponentActivity() { }

        protected ComponentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public OnBackPressedDispatcher OnBackPressedDispatcher => dispatcher ??= new(() => base.OnBackPressed());

        public override void OnBackPressed() => OnBackPressedDispatcher.OnBackPressed();

        /// <summary>A launcher for the contract; its result goes to the callback. Allowed until the activity is started.</summary>
        public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback)
        {
            if (started)
                throw new Java.Lang.IllegalStateException("LifecycleOwner " + this + " is attempting to register while current state is STARTED. LifecycleOwners must call register before they are STARTED.");
            return Register(contract, callback);
        }

        internal ActivityResultLauncher Register(ActivityResultContract contract, IActivityResultCallback callback)
        {
            int requestCode = 0x10000 + results.Count;
            results[requestCode] = (contract, callback);
            return new Launcher(this, requestCode, contract);
        }

        /// <summary>Runs a launch: a known answer at once (posted), a permission request to the device, an intent as an activity for result.</summary>
        internal void Launch(int requestCode, ActivityResultContract contract, Java.Lang.Object input)
        {
            if (contract.GetSynchronousResult(this, input) is { } known)
            {
                global::Device.Device.Main.Post(() => results[requestCode].Callback.OnActivityResult(known));
                return;
            }
            var intent = contract.CreateIntent(this, input);
            if (intent.Action == ActivityResultContracts.RequestPermission.ActionRequestPermissions)
                RequestPermissions([intent.GetStringExtra(ActivityResultContracts.RequestPermission.ExtraPermissions)], requestCode);
            else
                StartActivityForResult(intent, requestCode);
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            if (results.TryGetValue(requestCode, out var r))
                r.Callback.OnActivityResult(r.Contract.ParseResult((int)resultCode, data));
            else
                base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (!results.TryGetValue(requestCode, out var r))
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                return;
            }
            var data = new Intent().PutExtra(ActivityResultContracts.RequestPermission.ExtraPermissionGrantResults, grantResults.Select(g => (int)g).ToArray());
            r.Callback.OnActivityResult(r.Contract.ParseResult((int)Android.App.Result.Ok, data));
        }

        sealed class Launcher(ComponentActivity activity, int requestCode, ActivityResultContract contract) : ActivityResultLauncher
        {
            public override void Launch(Java.Lang.Object input) => activity.Launch(requestCode, contract, input);
        }
    }

    /// <summary>The activity's back handling: the last added enabled callback gets back, else the fallback (the activity's own back: finish).</summary>
    [Register("androidx/activity/OnBackPressedDispatcher")]
    public sealed class OnBackPressedDispatcher : Java.Lang.Object
    {
        readonly Action fallback;
        internal readonly List<OnBackPressedCallback> callbacks = new();

        internal OnBackPressedDispatcher(Action fallback) => this.fallback = fallback;

        /// <summary>The callback stays while the owner (the activity, which holds this dispatcher) lives.</summary>
        public void AddCallback(Java.Lang.Object owner, OnBackPressedCallback onBackPressedCallback) => callbacks.Add(onBackPressedCallback);

        public void OnBackPressed()
        {
            var callback = callbacks.LastOrDefault(c => c.Enabled);
            if (callback != null)
                callback.HandleOnBackPressed();
            else
                fallback();
        }
    }

    [Register("androidx/activity/OnBackPressedCallback")]
    public abstract class OnBackPressedCallback : Java.Lang.Object
    {
        protected OnBackPressedCallback(bool enabled) => Enabled = enabled;

        public bool Enabled { get; set; }

        public abstract void HandleOnBackPressed();
    }

    /// <summary>Draws the activity behind the system bars; this device has none, so insets stay zero.</summary>
    public static class EdgeToEdge
    {
        public static void Enable(ComponentActivity activity) { }
    }
}

namespace AndroidX.Activity.Result
{
    [Register("androidx/activity/result/ActivityResult")]
    public sealed class ActivityResult(int resultCode, Intent data) : Java.Lang.Object
    {
        public int ResultCode => resultCode;
        public Intent Data => data;

        public override string ToString() => "ActivityResult{resultCode=" + (resultCode == -1 ? "RESULT_OK" : resultCode == 0 ? "RESULT_CANCELED" : resultCode) + ", data=" + data + "}";
    }

    [Register("androidx/activity/result/ActivityResultLauncher")]
    public abstract class ActivityResultLauncher : Java.Lang.Object
    {
        public abstract void Launch(Java.Lang.Object input);
    }

    [Register("androidx/activity/result/ActivityResultCallback")]
    public interface IActivityResultCallback : IJavaObject
    {
        void OnActivityResult(Java.Lang.Object result);
    }
}

namespace AndroidX.Activity.Result.Contract
{
    /// <summary>How a launch is made into an intent and its result read back.</summary>
    [Register("androidx/activity/result/contract/ActivityResultContract")]
    public abstract class ActivityResultContract : Java.Lang.Object
    {
        public abstract Intent CreateIntent(Context context, Java.Lang.Object input);

        public abstract Java.Lang.Object ParseResult(int resultCode, Intent intent);

        /// <summary>The result when it is known without launching anything; null otherwise.</summary>
        internal virtual Java.Lang.Object GetSynchronousResult(Context context, Java.Lang.Object input) => null;
    }

    public sealed class ActivityResultContracts
    {
        ActivityResultContracts() { }

        /// <summary>Asks for one permission; the result is a Java.Lang.Boolean, true when granted.</summary>
        public sealed class RequestPermission : ActivityResultContract
        {
            internal const string ActionRequestPermissions = "androidx.activity.result.contract.action.REQUEST_PERMISSIONS";
            internal const string ExtraPermissions = "androidx.activity.result.contract.extra.PERMISSIONS";
            internal const string ExtraPermissionGrantResults = "androidx.activity.result.contract.extra.PERMISSION_GRANT_RESULTS";

            public override Intent CreateIntent(Context context, Java.Lang.Object input)
                => new Intent(ActionRequestPermissions).PutExtra(ExtraPermissions, input.ToString());

            public override Java.Lang.Object ParseResult(int resultCode, Intent intent)
            {
                var grants = resultCode == (int)Android.App.Result.Ok ? intent?.GetIntArrayExtra(ExtraPermissionGrantResults) : null;
                return grants != null && grants.Any(g => g == (int)Permission.Granted);
            }

            internal override Java.Lang.Object GetSynchronousResult(Context context, Java.Lang.Object input)
                => context.CheckSelfPermission(input.ToString()) == Permission.Granted ? (Java.Lang.Object)true : null;
        }

        /// <summary>Starts the intent for a result; the result is an ActivityResult.</summary>
        public sealed class StartActivityForResult : ActivityResultContract
        {
            public override Intent CreateIntent(Context context, Java.Lang.Object input) => (Intent)input;

            public override Java.Lang.Object ParseResult(int resultCode, Intent intent) => new ActivityResult(resultCode, intent);
        }

        /// <summary>Lets the user pick content of a MIME type ("*/*"); the result is its Android.Net.Uri, null when cancelled.</summary>
        public class GetContent : ActivityResultContract
        {
            public override Intent CreateIntent(Context context, Java.Lang.Object input)
                => new Intent(Intent.ActionGetContent).AddCategory(Intent.CategoryOpenable).SetType(input.ToString());

            public override Java.Lang.Object ParseResult(int resultCode, Intent intent) => resultCode == (int)Android.App.Result.Ok ? intent?.Data : null;
        }
    }
}
