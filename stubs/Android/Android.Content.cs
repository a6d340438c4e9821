// Stands in for Android.Content: Context (the app's handle on the device: its files, resources,
// preferences, system services, activities, broadcasts and services), ContextWrapper, components
// and receivers, the content resolver, dialog interfaces, and SharedPreferences.
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => global::Device.Device.PackageName;

        /// <summary>The app's private files: DEVICE_DIR/files.</summary>
        public virtual Java.IO.File FilesDir => new(global::Device.Device.Folder("files"));

        public virtual Java.IO.File CacheDir => new(global::Device.Device.Folder("cache"));

        public virtual Resources Resources => Resources.Instance;

        Resources.Theme theme;
        internal int themeResId;

        public virtual Resources.Theme Theme => theme ??= Resources.NewTheme();

        /// <summary>
        /// This only records the id; Android applies the style to the context's theme.
        /// </summary>
        public virtual void SetTheme(int resid) => themeResId = resid;

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params object[] formatArgs) => Resources.GetString(resId, formatArgs);

        /// <summary>
        /// The mode is ignored here, whereas Android throws SecurityException for WorldReadable or
        /// WorldWriteable in apps targeting API 24 or later.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => global::Device.SharedPreferences.Get(name);

        public const string AlarmService = "alarm";
        public const string InputMethodService = "input_method";
        public const string JobSchedulerService = "jobscheduler";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string ShortcutService = "shortcut";
        public const string VibratorService = "vibrator";
        public const string VibratorManagerService = "vibrator_manager";

        /// <summary>The device's system service of that name, or null.</summary>
        public virtual Java.Lang.Object GetSystemService(string name) => global::Device.Device.SystemService(name);

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual ApplicationInfo ApplicationInfo => new();

        public virtual Permission CheckSelfPermission(string permission) => global::Device.Device.CheckPermission(permission);

        public virtual void StartActivity(Intent intent) => global::Device.Device.StartActivity(intent, null, -1);

        public virtual void SendBroadcast(Intent intent) => global::Device.Device.SendBroadcast(intent);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => global::Device.Device.RegisterReceiver(receiver, filter);

        public virtual ComponentName StartService(Intent service) => global::Device.Device.StartService(service);

        /// <summary>
        /// This is the same as StartService here; Android fails the app when the service does not
        /// call StartForeground in time.
        /// </summary>
        public virtual ComponentName StartForegroundService(Intent service) => global::Device.Device.StartService(service);
    }

    /// <summary>
    /// This overrides nothing, so calls reach Context's own members here, whereas Android's
    /// ContextWrapper forwards each one to the base context.
    /// </summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext) => BaseContext = baseContext;

        protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public Context BaseContext { get; private set; }

        /// <summary>
        /// A second call replaces the base here; Android throws IllegalStateException when one is
        /// already set.
        /// </summary>
        protected void AttachBaseContext(Context baseContext) => BaseContext = baseContext;
    }

    [Flags]
    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
        MultiProcess = 4,
    }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        bool GetBoolean(string key, bool defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    /// <summary>Names an activity, service or receiver of a package.</summary>
    public sealed class ComponentName : Java.Lang.Object, IParcelable
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context pkg, Java.Lang.Class cls) : this(pkg.PackageName, cls.Name) => Type = cls.Type;

        internal Type Type { get; }
        public string PackageName { get; }
        public string ClassName { get; }
        public string ShortClassName => ClassName.StartsWith(PackageName + ".") ? ClassName[PackageName.Length..] : ClassName;

        public override bool Equals(object obj) => obj is ComponentName c && c.PackageName == PackageName && c.ClassName == ClassName;
        public override int GetHashCode() => HashCode.Combine(PackageName, ClassName);
        public override string ToString() => "ComponentInfo{" + PackageName + "/" + ClassName + "}";
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute(string[] authorities) : Attribute
    {
        public string[] Authorities => authorities;
        public bool Exported { get; set; }
        public bool GrantUriPermissions { get; set; }
        public string Name { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ActivityNotFoundException(string message) : Java.Lang.RuntimeException(message);

    /// <summary>The device's content providers: documents by path (Device.DocumentUri) and those in Device.Providers.</summary>
    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new();

        ContentResolver()
        {
        }

        public Stream OpenInputStream(Uri uri) => OpenAssetFileDescriptor(uri, "r").CreateInputStream();

        public Stream OpenOutputStream(Uri uri) => OpenAssetFileDescriptor(uri, "w").FileDescriptor.Stream;

        public AssetFileDescriptor OpenAssetFileDescriptor(Uri uri, string mode)
        {
            var path = global::Device.Device.DocumentPath(uri) ?? throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            var stream = Java.IO.FileInputStream.Open(path, mode.Contains('w') ? (mode.Contains('r') ? FileMode.OpenOrCreate : FileMode.Create) : FileMode.Open,
                mode.Contains('w') ? (mode.Contains('r') ? FileAccess.ReadWrite : FileAccess.Write) : FileAccess.Read);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(stream));
        }

        public Android.Database.ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            global::Device.Device.Query(uri, projection, selection, selectionArgs, sortOrder);
    }

    public static class ContentUris
    {
        public static Uri.Builder AppendId(Uri.Builder builder, long id) => builder.AppendPath(id.ToString());
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public interface IDialogInterfaceOnCancelListener : Android.Runtime.IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public class DialogClickEventArgs(int which) : EventArgs
    {
        public int Which { get; } = which;
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }
}

namespace Android.Content.Res
{
    /// <summary>An open file of a content provider.</summary>
    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fd) => FileDescriptor = fd;

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public Stream CreateInputStream() => FileDescriptor.Stream;

        public void Close() => FileDescriptor.Stream.Dispose();
    }
}
