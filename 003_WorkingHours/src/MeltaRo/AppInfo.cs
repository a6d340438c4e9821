using Android.Content;

namespace MeltaRo;

internal static class AppInfo
{
	public static string Name => Application.Context.ApplicationInfo!.LoadLabel(Application.Context.PackageManager!);

	/// <summary>
	/// The version name of the app's manifest.
	/// </summary>
	public static string VersionString => Application.Context.PackageManager!.GetPackageInfo(Application.Context.PackageName!, 0)!.VersionName!;

	/// <summary>
	/// Opens the system's page of this app.
	/// </summary>
	public static void ShowSettingsUI(Context? context = null)
		=> (context ?? Application.Context).StartActivity(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", Android.Net.Uri.Parse("package:" + Application.Context.PackageName)).AddFlags(ActivityFlags.NewTask));
}
