using MeltaRo;

namespace WorkingHours;

[Application(Label = "WorkingHours", Icon = "@mipmap/ic_launcher", Theme = "@style/AppTheme", AllowBackup = false, SupportsRtl = true),
MetaData("com.google.android.geo.API_KEY", Value = "YOUR_GOOGLE_MAPS_API_KEY"),
MetaData("com.google.android.gms.version", Value = "@integer/google_play_services_version"),
MetaData("com.google.android.gms.ads.APPLICATION_ID", Value = "YOUR_ADMOB_APPLICATION_ID"),
MetaData("com.google.android.gms.ads.DELAY_APP_MEASUREMENT_INIT", Value = "true")]
sealed partial class App : Application, Application.IActivityLifecycleCallbacks
{
    /// <summary>
    /// Required by IActivityLifecycleCallbacks; destroy, pause and resume events are ignored.
    /// </summary>
    public void OnActivityDestroyed(Activity activity)
    {
    }

    public void OnActivityPaused(Activity activity)
    {
    }

    public void OnActivityResumed(Activity activity)
    {
    }

    /// <summary>
    /// Nothing is written to outState, so this hook saves no state.
    /// </summary>
    public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
    {
    }
}
