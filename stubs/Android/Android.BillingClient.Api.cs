// Stands in for Play Billing (Android.BillingClient.Api). The device's store offers no product
// and the user owns none: product queries come back empty, purchase queries return only what a
// test put in Device.Billing.Owned, and a purchase flow ends with the user cancelling it.
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        ServiceDisconnected = -1,
        Ok = 0,
        UserCancelled = 1,
        ItemNotOwned = 8,
    }

    public enum PurchaseState
    {
        Purchased = 1,
        Pending = 2,
    }

    public sealed class BillingResult(BillingResponseCode responseCode) : Java.Lang.Object
    {
        public BillingResponseCode ResponseCode { get; } = responseCode;
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases);
    }

    public interface IBillingClientStateListener
    {
        void OnBillingServiceDisconnected();
        void OnBillingSetupFinished(BillingResult result);
    }

    public sealed class BillingClient : Java.Lang.Object
    {
        IPurchasesUpdatedListener listener;

        BillingClient()
        {
        }

        public static Builder NewBuilder(Context context) => new();

        public bool IsReady { get; private set; }

        public void StartConnection(IBillingClientStateListener listener) => global::Device.Device.Main.Post(() =>
        {
            IsReady = true;
            listener.OnBillingSetupFinished(new(BillingResponseCode.Ok));
        });

        public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams queryParams)
        {
            lock (global::Device.Billing.Owned)
                return Task.FromResult(new QueryPurchasesResult(Result(), global::Device.Billing.Owned.Where(o => o.ProductType == queryParams.productType).Select(o => o.Purchase).ToList()));
        }

        public Task<QueryProductDetailsResult> QueryProductDetailsAsync(QueryProductDetailsParams queryParams)
            => Task.FromResult(new QueryProductDetailsResult(Result(), new List<ProductDetails>()));

        /// <summary>Opens the store's purchase screen, which the user leaves without buying.</summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams flowParams)
        {
            var result = Result();
            if (result.ResponseCode == BillingResponseCode.Ok)
                global::Device.Device.Main.Post(() => listener?.OnPurchasesUpdated(new(BillingResponseCode.UserCancelled), null));
            return result;
        }

        public Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams acknowledgeParams)
        {
            // Only the token is looked up: acknowledging leaves the purchase's JSON unchanged, so
            // IsAcknowledged keeps the value the test gave it.
            lock (global::Device.Billing.Owned)
                return Task.FromResult(!IsReady ? Result() : new BillingResult(global::Device.Billing.Owned.Any(o => o.Purchase.PurchaseToken == acknowledgeParams.purchaseToken) ? BillingResponseCode.Ok : BillingResponseCode.ItemNotOwned));
        }

        BillingResult Result() => new(IsReady ? BillingResponseCode.Ok : BillingResponseCode.ServiceDisconnected);

        public static class ProductType
        {
            public const string Inapp = "inapp";
            public const string Subs = "subs";
        }

        public sealed class Builder : Java.Lang.Object
        {
            IPurchasesUpdatedListener listener;

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                this.listener = listener;
                return this;
            }

            public Builder EnablePendingPurchases() => this;

            /// <summary>
            /// This stub builds without a listener and without pending purchases enabled; Play
            /// Billing's builder throws when either is missing.
            /// </summary>
            public BillingClient Build() => new() { listener = listener };
        }
    }

    public sealed class QueryPurchasesResult(BillingResult result, IList<Purchase> purchases)
    {
        public BillingResult Result { get; } = result;
        public IList<Purchase> Purchases { get; } = purchases;
    }

    public sealed class QueryProductDetailsResult(BillingResult result, IList<ProductDetails> productDetails)
    {
        public BillingResult Result { get; } = result;
        public IList<ProductDetails> ProductDetails { get; } = productDetails;
    }

    /// <summary>A purchase as the store signs it: its JSON and the signature of that JSON.</summary>
    public sealed class Purchase(string jsonPurchaseInfo, string signature) : Java.Lang.Object
    {
        readonly JsonObject json = JsonNode.Parse(jsonPurchaseInfo).AsObject();

        public string OriginalJson { get; } = jsonPurchaseInfo;
        public string Signature { get; } = signature;
        public string PurchaseToken => (string)(json["purchaseToken"] ?? json["token"]);
        public bool IsAcknowledged => (bool?)json["acknowledged"] ?? true;
        public PurchaseState PurchaseState => (int?)json["purchaseState"] == 4 ? PurchaseState.Pending : PurchaseState.Purchased;
    }

    /// <summary>A product as the store describes it; the device's store offers none.</summary>
    public sealed class ProductDetails : Java.Lang.Object
    {
        readonly OneTimePurchaseOfferDetails oneTime = null;
        readonly IList<SubscriptionOfferDetails> subscriptionOffers = null;

        ProductDetails()
        {
        }

        public OneTimePurchaseOfferDetails GetOneTimePurchaseOfferDetails() => oneTime;
        public IList<SubscriptionOfferDetails> GetSubscriptionOfferDetails() => subscriptionOffers;

        public sealed class OneTimePurchaseOfferDetails
        {
            public string FormattedPrice { get; init; }
        }

        public sealed class SubscriptionOfferDetails
        {
            public string OfferToken { get; init; }
            public PricingPhases PricingPhases { get; init; }
        }

        public sealed class PricingPhases
        {
            public IList<PricingPhase> PricingPhaseList { get; init; }
        }

        public sealed class PricingPhase
        {
            public string FormattedPrice { get; init; }
        }
    }

    public sealed class QueryPurchasesParams
    {
        internal string productType;

        public static Builder NewBuilder() => new();

        public sealed class Builder
        {
            readonly QueryPurchasesParams p = new();
            public Builder SetProductType(string productType) { p.productType = productType; return this; }
            public QueryPurchasesParams Build() => p;
        }
    }

    public sealed class QueryProductDetailsParams
    {
        internal IList<Product> products;

        public static Builder NewBuilder() => new();

        public sealed class Builder
        {
            readonly QueryProductDetailsParams p = new();
            public Builder SetProductList(IList<Product> productList) { p.products = productList; return this; }
            public QueryProductDetailsParams Build() => p;
        }

        public sealed class Product
        {
            internal string productId, productType;

            public static Builder NewBuilder() => new();

            public sealed class Builder
            {
                readonly Product p = new();
                public Builder SetProductId(string productId) { p.productId = productId; return this; }
                public Builder SetProductType(string productType) { p.productType = productType; return this; }
                public Product Build() => p;
            }
        }
    }

    public sealed class BillingFlowParams
    {
        internal IList<ProductDetailsParams> products;

        public static Builder NewBuilder() => new();

        public sealed class Builder
        {
            readonly BillingFlowParams p = new();
            public Builder SetProductDetailsParamsList(IList<ProductDetailsParams> productDetailsParamsList) { p.products = productDetailsParamsList; return this; }
            public BillingFlowParams Build() => p;
        }

        public sealed class ProductDetailsParams
        {
            internal ProductDetails details;
            internal string offerToken;

            public static Builder NewBuilder() => new();

            public sealed class Builder
            {
                readonly ProductDetailsParams p = new();
                public Builder SetProductDetails(ProductDetails productDetails) { p.details = productDetails; return this; }
                public Builder SetOfferToken(string offerToken) { p.offerToken = offerToken; return this; }
                public ProductDetailsParams Build() => p;
            }
        }
    }

    public sealed class AcknowledgePurchaseParams
    {
        internal string purchaseToken;

        public static Builder NewBuilder() => new();

        public sealed class Builder
        {
            readonly AcknowledgePurchaseParams p = new();
            public Builder SetPurchaseToken(string purchaseToken) { p.purchaseToken = purchaseToken; return this; }
            public AcknowledgePurchaseParams Build() => p;
        }
    }
}

namespace Device
{
    /// <summary>The device's store account. It owns nothing; only a test's own call may add a purchase.</summary>
    public static class Billing
    {
        public static List<(string ProductType, Android.BillingClient.Api.Purchase Purchase)> Owned { get; } = new();
    }
}
