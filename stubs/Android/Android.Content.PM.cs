// Stands in for Android.Content.PM: the package manager (the app and the other apps the user installed),
// permission results, foreground service types and launcher shortcuts.
using Android.Graphics.Drawables;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ForegroundService
    {
        TypeSpecialUse = 0x40000000,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        /// <summary>The app's label from its [Application] attribute.</summary>
        public string LoadLabel(PackageManager pm) => global::Device.Device.Label(global::Device.Device.ApplicationDeclaration?.Label) ?? global::Device.Device.PackageName;
    }

    /// <summary>The device's packages: the app's own, read from its manifest, and the other apps the user installed
    /// (Device.Install), whose versions the device does not know.</summary>
    public sealed class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new();

        PackageManager()
        {
        }

        public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, PackageInfoFlags.Of(flags));

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != global::Device.Device.PackageName)
                return global::Device.Device.IsInstalled(packageName) ? new() : throw new NameNotFoundException(packageName);
            var m = global::Device.Device.ManifestElement;
            return new() { VersionName = m.Attribute(global::Device.Device.AndroidNs + "versionName")?.Value };
        }

        /// <summary>The device is a phone with none of the optional system features (such as ChromeOS's).</summary>
        public bool HasSystemFeature(string featureName) => false;

        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            PackageInfoFlags(long value) => Value = value;

            public long Value { get; }

            public static PackageInfoFlags Of(long value) => new(value);
        }

        public class NameNotFoundException(string name) : Java.Lang.Exception(name);
    }

    public sealed class ShortcutInfo : Java.Lang.Object
    {
        ShortcutInfo()
        {
        }

        public string Id { get; private set; }
        public string ShortLabel { get; private set; }
        internal Icon Icon { get; private set; }
        public Intent[] Intents { get; private set; }

        public sealed class Builder(Context context, string id) : Java.Lang.Object
        {
            readonly ShortcutInfo info = new() { Id = id };

            public Builder SetShortLabel(string shortLabel) { info.ShortLabel = shortLabel; return this; }
            public Builder SetIcon(Icon icon) { info.Icon = icon; return this; }
            public Builder SetIntent(Intent intent) => SetIntents([intent]);
            public Builder SetIntents(Intent[] intents) { info.Intents = intents; return this; }
            public ShortcutInfo Build() => info;
        }
    }

    /// <summary>Keeps the app's dynamic shortcuts for the device's launcher, which keeps them in the device directory.</summary>
    public sealed class ShortcutManager : Java.Lang.Object
    {
        internal ShortcutManager()
        {
        }

        public IList<ShortcutInfo> DynamicShortcuts => global::Device.Device.Shortcuts;

        public bool SetDynamicShortcuts(IList<ShortcutInfo> shortcutInfoList)
        {
            global::Device.Device.Shortcuts = shortcutInfoList.ToList();
            return true;
        }
    }
}
