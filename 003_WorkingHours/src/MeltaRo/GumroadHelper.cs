using System.Net.Http.Json;

namespace MeltaRo;

/// <summary>
/// Licence keys sold on Gumroad. Pro is stored only for a key the licence API confirms for this
/// product, on a purchase not refunded, charged back or ended.
/// </summary>
internal static class GumroadHelper
{
	public static GumroadProduct Product { get; set; }

	public static async Task CheckLicense(string? licenseKey)
	{
		try
		{
			using var response = await Tools.HttpClient.PostAsync("https://api.store.example/v2/licenses/verify", new FormUrlEncodedContent(new Dictionary<string, string>
			{
				["product_id"] = Product.Product_Id,
				["license_key"] = licenseKey?.Trim() ?? "",
			}));
			var license = await response.Content.ReadFromJsonAsync(GumroadJsonContext.Default.GumroadLicense);
			if (license is { success: true, purchase: { refunded: false, chargebacked: false, subscription_ended_at: null, subscription_cancelled_at: null, subscription_failed_at: null } })
			{
				SettingsHelper.SetSetting(Tools.ProVersionSettingsKey, true);
				await GoogleBillingHelper.OnPurchasesChanged();
			}
			else
				Tools.ShowToast(license?.message ?? "The license key is not valid.");
		}
		catch (Exception ex)
		{
			Tools.ShowToast(ex.Message);
		}
	}
}
