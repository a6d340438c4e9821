using Android.Content;

namespace WorkingHours;

/// <summary>
/// Lends the files in the app's cache, such as an export, to the app they are shared with.
/// </summary>
[ContentProvider(new[] { Authority }, Exported = false, GrantUriPermissions = true)]
[MetaData("android.support.FILE_PROVIDER_PATHS", Resource = "@xml/file_paths")]
internal sealed class MyFileProvider : AndroidX.Core.Content.FileProvider
{
    const string Authority = "zenvafen.workinghours.fileprovider";

    public static Android.Net.Uri GetUriForPath(string path) => GetUriForFile(Application.Context, Authority, new Java.IO.File(path))!;
}
