// Stands in for AndroidX.Core: the compat helpers over the framework (ContextCompat, ServiceCompat,
// ViewCompat and window insets, which are zero on this device), NotificationCompat (builds the
// framework's Notification), FileProvider (content URIs for the files under its configured paths),
// ColorUtils, Insets and Pair.
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Core.App
{
    public sealed class NotificationCompat
    {
        NotificationCompat() { }

        /// <summary>Builds the framework's notification for the channel.</summary>
        [Register("androidx/core/app/NotificationCompat$Builder")]
        public class Builder(Context context, string channelId) : Java.Lang.Object
        {
            readonly Notification.Builder builder = new(context, channelId);

            public Builder SetContentTitle(string title) { builder.SetContentTitle(title); return this; }
            public Builder SetContentText(string text) { builder.SetContentText(text); return this; }
            public Builder SetSmallIcon(int icon) { builder.SetSmallIcon(icon); return this; }
            public Builder SetLargeIcon(Bitmap icon) { builder.SetLargeIcon(icon); return this; }
            public Builder SetColor(int argb) { builder.SetColor(argb); return this; }
            public Builder SetContentIntent(PendingIntent intent) { builder.SetContentIntent(intent); return this; }
            public Builder SetAutoCancel(bool autoCancel) { builder.SetAutoCancel(autoCancel); return this; }
            public Builder SetTimeoutAfter(long durationMs) { builder.SetTimeoutAfter(durationMs); return this; }

            public Builder AddAction(Action action)
            {
                builder.AddAction(new Notification.Action.Builder(action.Icon == 0 ? null : Icon.CreateWithResource(context, action.Icon), action.Title, action.ActionIntent).Build());
                return this;
            }

            public Notification Build() => builder.Build();
        }

        [Register("androidx/core/app/NotificationCompat$Action")]
        public class Action(int icon, string title, PendingIntent intent) : Java.Lang.Object
        {
            internal int Icon => icon;
            internal string Title => title;
            internal PendingIntent ActionIntent => intent;
        }
    }

    public static class ServiceCompat
    {
        /// <summary>Makes the service a foreground one; the service type is passed from Android 10 on.</summary>
        public static void StartForeground(Service service, int id, Notification notification, int foregroundServiceType)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                service.StartForeground(id, notification, (ForegroundService)foregroundServiceType);
            else
                service.StartForeground(id, notification);
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);

        /// <summary>
        /// No theme is passed, so theme attributes in the drawable stay unresolved; AndroidX draws
        /// it with the context's theme.
        /// </summary>
        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id, null);

        /// <summary>A foreground service from Android 8 on, a plain one before.</summary>
        public static void StartForegroundService(Context context, Intent intent)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                context.StartForegroundService(intent);
            else
                context.StartService(intent);
        }
    }

    /// <summary>A content provider for the app's files under the roots of its android.support.FILE_PROVIDER_PATHS
    /// meta-data: a file's URI is content://AUTHORITY/ROOT-NAME/RELATIVE-PATH.</summary>
    [Register("androidx/core/content/FileProvider")]
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var provider = global::Device.Device.App?.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ContentProviderAttribute>()?.Authorities?.Contains(authority) == true)
                ?? throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var paths = provider.GetCustomAttributes<MetaDataAttribute>().FirstOrDefault(m => m.Name == "android.support.FILE_PROVIDER_PATHS")?.Resource
                ?? throw new Java.Lang.IllegalArgumentException("Missing android.support.FILE_PROVIDER_PATHS meta-data");
            var xml = global::Device.Device.Resources.FilePath(global::Device.Device.Resources.Id(paths)) ?? throw new Java.Lang.IllegalArgumentException("Missing " + paths);
            var path = Path.GetFullPath(file.AbsolutePath);
            var root = XDocument.Load(xml).Root!.Elements().Select(e =>
            {
                // Only root-path, files-path and cache-path are known here; the external roots
                // AndroidX accepts are skipped, so files under them find no root.
                var dir = e.Name.LocalName switch
                {
                    "root-path" => "/",
                    "files-path" => context.FilesDir.AbsolutePath,
                    "cache-path" => context.CacheDir.AbsolutePath,
                    _ => null,
                };
                return (Name: (string)e.Attribute("name"), Dir: dir == null ? null : Path.GetFullPath(Path.Combine(dir, (string)e.Attribute("path") ?? ".")).TrimEnd('/'));
            }).Where(r => r.Dir != null && (path + "/").StartsWith(r.Dir + "/")).OrderByDescending(r => r.Dir.Length).FirstOrDefault();
            if (root.Dir == null)
                throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + path);
            return Android.Net.Uri.Parse("content://" + authority + "/" + Android.Net.Uri.Encode(root.Name) + "/" + Android.Net.Uri.Encode(path[root.Dir.Length..].TrimStart('/'), "/"));
        }
    }
}

namespace AndroidX.Core.Content.PM
{
    /// <summary>The namespace the app imports; it publishes its shortcuts with the framework's ShortcutManager.</summary>
    public static class ShortcutManagerCompat
    {
    }
}

namespace AndroidX.Core.Content.Resources
{
    /// <summary>The namespace the app imports; nothing of it is called.</summary>
    public static class ResourcesCompat
    {
    }
}

namespace AndroidX.Core.Graphics
{
    public static class ColorUtils
    {
        public static int SetAlphaComponent(int color, int alpha)
        {
            if (alpha < 0 || alpha > 255)
                throw new Java.Lang.IllegalArgumentException("alpha must be between 0 and 255.");
            return color & 0x00ffffff | alpha << 24;
        }

        /// <summary>The colour a ratio of the way from color1 to color2, channel by channel.</summary>
        public static int BlendARGB(int color1, int color2, float ratio)
        {
            float inverse = 1 - ratio;
            int Channel(int shift) => (int)((color1 >> shift & 0xff) * inverse + (color2 >> shift & 0xff) * ratio);
            return Channel(24) << 24 | Channel(16) << 16 | Channel(8) << 8 | Channel(0);
        }
    }

    [Register("androidx/core/graphics/Insets")]
    public sealed class Insets(int left, int top, int right, int bottom) : Java.Lang.Object
    {
        internal static readonly Insets None = new(0, 0, 0, 0);

        public int Left => left;
        public int Top => top;
        public int Right => right;
        public int Bottom => bottom;
    }
}

namespace AndroidX.Core.View
{
    public interface IOnApplyWindowInsetsListener : IJavaObject
    {
        WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets);
    }

    /// <summary>The insets of a window, by type; this device has no system bars, cutout or keyboard, so all are zero.</summary>
    [Register("androidx/core/view/WindowInsetsCompat")]
    public sealed class WindowInsetsCompat : Java.Lang.Object
    {
        public static readonly WindowInsetsCompat Consumed = new();

        WindowInsetsCompat() { }

        public static WindowInsetsCompat ToWindowInsetsCompat(WindowInsets insets, Android.Views.View view) => new();

        public Graphics.Insets GetInsets(int typeMask) => Graphics.Insets.None;

        internal WindowInsets ToWindowInsets() => new();

        public static class Type
        {
            public static int SystemBars() => 1 | 2 | 4;
            public static int Ime() => 8;
            public static int DisplayCutout() => 128;
        }
    }

    public static class ViewCompat
    {
        /// <summary>The listener gets the window's insets when they are dispatched to the view.</summary>
        public static void SetOnApplyWindowInsetsListener(Android.Views.View v, IOnApplyWindowInsetsListener listener)
            => v.SetOnApplyWindowInsetsListener(listener == null ? null : new Listener(listener));

        /// <summary>The insets of the view's window; null while it is in none.</summary>
        public static WindowInsetsCompat GetRootWindowInsets(Android.Views.View view) => view.Parent == null ? null : WindowInsetsCompat.ToWindowInsetsCompat(new WindowInsets(), view);

        sealed class Listener(IOnApplyWindowInsetsListener listener) : Java.Lang.Object, Android.Views.View.IOnApplyWindowInsetsListener
        {
            public WindowInsets OnApplyWindowInsets(Android.Views.View v, WindowInsets insets) => listener.OnApplyWindowInsets(v, WindowInsetsCompat.ToWindowInsetsCompat(insets, v)).ToWindowInsets();
        }
    }
}

namespace AndroidX.Core.Util
{
    [Register("androidx/core/util/Pair")]
    public class Pair(Java.Lang.Object first, Java.Lang.Object second) : Java.Lang.Object
    {
        public Java.Lang.Object First => first;
        public Java.Lang.Object Second => second;
    }
}
