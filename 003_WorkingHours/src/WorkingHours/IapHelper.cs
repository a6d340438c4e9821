/*
 * Holds the cached Pro license state and the dialogs that point users to the Pro version. A null
 * IsProVersion means the state has not been determined yet.
 */
using MeltaRo;

namespace WorkingHours;

internal static class IapHelper
{
    public static bool? IsProVersion { get; set; } = null;
    public static bool HasSubscription { get; set; }

    /// <summary>
    /// Without forceLoad, a known state is kept. A stored Pro flag wins outright. Otherwise the
    /// trial result is set before the store queries are awaited. A one-time purchase then stores
    /// Pro and changes notifications from Never to OnWorkdays. A monthly subscription sets Pro
    /// without storing it. With neither, the trial result stands.
    /// </summary>
    public static async Task ReloadLicense(bool forceLoad = false)
    {
        if (!forceLoad)
        {
            if (IsProVersion != null)
                return;
        }

        IsProVersion = Settings.IsProVersion;
        if (Settings.IsProVersion)
            return;

        IsProVersion = App.InTrialPhase;

        if (await GoogleBillingHelper.Instance.HasDurablePurchase().ConfigureAwait(false) == true)
        {
            IsProVersion = Settings.IsProVersion = true;
            if (Settings.NotificationMode == "Never")
                Settings.NotificationMode = "OnWorkdays";
            return;
        }

        if (await GoogleBillingHelper.Instance.HasSubscriptionPurchase("pro_version_monthly").ConfigureAwait(false) == true)
        {
            IsProVersion = HasSubscription = true;
            return;
        }

        IsProVersion = App.InTrialPhase;
    }

    /// <summary>
    /// Does nothing without a running activity. Declining can load an ad on MainActivity when
    /// showAd is true.
    /// </summary>
    public static void ShowProFeaturePrompt(bool showAd = true)
    {
        var activity = Tools.RunningActivity;
        if (activity == null)
            return;

        new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(activity)
            .SetTitle(Resource.String.unlockProVersion)
            .SetMessage(Resource.String.thisFeatureIsExclusiveToProVersion)
            .SetPositiveButton(Resource.String.ok, (_, _) => ProVersionDialog.Show(false))
            .SetNegativeButton(Resource.String.maybeLater, (_, _) =>
            {
                if (showAd)
                    (activity as MainActivity)?.TryLoadAd();
            })
            .Show();
    }

    public static void ShowMaxTasksPrompt()
    {
        var activity = Tools.RunningActivity;
        if (activity == null)
            return;

        Tools.SetNegativeButton(new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(activity)
            .SetTitle(Resource.String.maxTasksTitle)
            .SetMessage(Resource.String.maxTasksMessage)
            .SetPositiveButton(Resource.String.ok, (_, _) => ProVersionDialog.Show(false)), Resource.String.maybeLater)
            .Show();
    }
}
