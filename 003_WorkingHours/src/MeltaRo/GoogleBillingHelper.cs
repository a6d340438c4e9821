using Android.BillingClient.Api;
using System.Security.Cryptography;
using System.Text;

namespace MeltaRo;

/// <summary>
/// Google Play purchases. A purchase counts only when the app's public key verifies its signature;
/// new ones are acknowledged. A null answer means the store could not be asked.
/// </summary>
internal sealed class GoogleBillingHelper : Java.Lang.Object, IPurchasesUpdatedListener, IBillingClientStateListener
{
	/// <summary>
	/// Set when a verified one-time purchase was seen, so that its later refund can be noticed.
	/// </summary>
	const string PurchaseTokenKey = "iapPurchaseToken";

	public static GoogleBillingHelper Instance { get; private set; }
	public static bool ShowGumroadOption { get; set; }
	public static event EventHandler DismissDialog;
	internal static Func<Task> OnPurchasesChanged { get; private set; }

	readonly string publicKey, durableProductId;
	readonly BillingClient client;
	TaskCompletionSource<bool>? connection;

	GoogleBillingHelper(string publicKey, string durableProductId)
	{
		this.publicKey = publicKey;
		this.durableProductId = durableProductId;
		client = BillingClient.NewBuilder(Application.Context).SetListener(this).EnablePendingPurchases().Build();
	}

	public static void Init(string base64PublicKey, string durableProductId, Func<Task> onPurchasesChanged)
	{
		Instance = new(base64PublicKey, durableProductId);
		OnPurchasesChanged = onPurchasesChanged;
	}

	public Task<bool?> HasDurablePurchase() => HasPurchase(BillingClient.ProductType.Inapp, durableProductId);

	public Task<bool?> HasSubscriptionPurchase(string productId) => HasPurchase(BillingClient.ProductType.Subs, productId);

	public Task<ProductDetails?> LoadDurableIap() => LoadProduct(BillingClient.ProductType.Inapp, durableProductId);

	public Task<ProductDetails?> LoadSubscription(string productId) => LoadProduct(BillingClient.ProductType.Subs, productId);

	/// <summary>
	/// Opens the store's purchase sheet; the outcome arrives in OnPurchasesUpdated.
	/// </summary>
	public async Task PurchaseIap(Activity activity, ProductDetails details)
	{
		if (!await Connect())
			return;

		var product = BillingFlowParams.ProductDetailsParams.NewBuilder().SetProductDetails(details);
		if (details.GetSubscriptionOfferDetails()?.FirstOrDefault() is { } offer)
			product.SetOfferToken(offer.OfferToken);
		client.LaunchBillingFlow(activity, BillingFlowParams.NewBuilder().SetProductDetailsParamsList([product.Build()]).Build());
	}

	/// <summary>
	/// A one-time purchase seen before and no longer owned was refunded or revoked: pro goes.
	/// </summary>
	public static async void CheckVoidedIap()
	{
		if (await Instance.HasDurablePurchase() == false && SettingsHelper.HasSetting(PurchaseTokenKey))
		{
			SettingsHelper.SetSetting(Tools.ProVersionSettingsKey, false);
			await OnPurchasesChanged();
		}
	}

	public async void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases)
	{
		if (result.ResponseCode != BillingResponseCode.Ok || purchases == null)
			return;

		foreach (var purchase in purchases)
		{
			if (await Check(purchase) != null)
			{
				await OnPurchasesChanged();
				DismissDialog?.Invoke(this, new PurchasesUpdatedEventArgs { IsBought = true });
			}
		}
	}

	public void OnBillingSetupFinished(BillingResult result) => connection?.TrySetResult(result.ResponseCode == BillingResponseCode.Ok);

	public void OnBillingServiceDisconnected()
	{
		connection?.TrySetResult(false);
		connection = null;
	}

	/// <summary>
	/// Connects on first use and again after a failed or lost connection.
	/// </summary>
	Task<bool> Connect()
	{
		if (connection is null or { Task: { IsCompleted: true, Result: false } })
		{
			connection = new(TaskCreationOptions.RunContinuationsAsynchronously);
			client.StartConnection(this);
		}
		return connection.Task;
	}

	async Task<bool?> HasPurchase(string productType, string productId)
	{
		if (!await Connect())
			return null;

		var result = await client.QueryPurchasesAsync(QueryPurchasesParams.NewBuilder().SetProductType(productType).Build());
		if (result.Result.ResponseCode != BillingResponseCode.Ok)
			return null;

		foreach (var purchase in result.Purchases)
		{
			if ((await Check(purchase))?.productId == productId)
				return true;
		}
		return false;
	}

	async Task<ProductDetails?> LoadProduct(string productType, string productId)
	{
		if (!await Connect())
			return null;

		var product = QueryProductDetailsParams.Product.NewBuilder().SetProductId(productId).SetProductType(productType).Build();
		var result = await client.QueryProductDetailsAsync(QueryProductDetailsParams.NewBuilder().SetProductList([product]).Build());
		return result.ProductDetails?.FirstOrDefault();
	}

	/// <summary>
	/// The data of a paid purchase with a valid signature, acknowledged if it was not yet; null for
	/// any other.
	/// </summary>
	async Task<GoogleBillingJson?> Check(Purchase purchase)
	{
		if (purchase.PurchaseState != PurchaseState.Purchased || !IsSignatureValid(purchase))
			return null;

		var data = JsonSerializer.Deserialize(purchase.OriginalJson, GoogleBillingJsonContext.Default.GoogleBillingJson);
		if (!purchase.IsAcknowledged)
			await client.AcknowledgePurchaseAsync(AcknowledgePurchaseParams.NewBuilder().SetPurchaseToken(data.purchaseToken).Build());
		if (data.productId == durableProductId)
			SettingsHelper.SetSetting(PurchaseTokenKey, data.purchaseToken);
		return data;
	}

	/// <summary>
	/// Play signs the purchase JSON with SHA1withRSA; the key is base64 X.509.
	/// </summary>
	bool IsSignatureValid(Purchase purchase)
	{
		try
		{
			using var rsa = RSA.Create();
			rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
			return rsa.VerifyData(Encoding.UTF8.GetBytes(purchase.OriginalJson), Convert.FromBase64String(purchase.Signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
		}
		catch (Exception)
		{
			return false;
		}
	}
}
