// Stands in for Android.Content: Context (the app's handle on the device: its files, resources,
// preferences), ContextWrapper, and SharedPreferences with its editor and listener.
using Android.Content.Res;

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

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => global::Device.SharedPreferences.Get(name);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext) => BaseContext = baseContext;

        protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public Context BaseContext { get; private set; }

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
}

namespace Android.Content.Res
{
    /// <summary>The app's resources, answered from the device's resource table.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new();

        public string GetString(int id) => global::Device.Device.Resources.GetString(id);

        public string GetString(int id, params object[] formatArgs) => global::Device.JavaFormat.Format(GetString(id), formatArgs);

        public string[] GetStringArray(int id) => global::Device.Device.Resources.GetStringArray(id);

        /// <summary>The id of a named resource, 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) => global::Device.Device.Resources.Id(defType, name);

        public class NotFoundException(string message) : Exception(message);
    }
}
