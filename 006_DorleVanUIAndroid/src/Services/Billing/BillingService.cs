/*
 * Restores Android store purchases by sending them to the base class for verification. In-app
 * purchases are fetched and verified first, then subscriptions, and the subscription list that
 * comes last becomes the RestoreResult. Each purchase is turned into a JSON receipt of package
 * name, product id, token and purchase time, and the receipt is flagged as a restore.
 */
using Newtonsoft.Json;

namespace DorleVan.UI.Android.Services.Billing;

public sealed class BillingService : BillingServiceBase
{
    public BillingService(IInAppBilling billing = null, IPMXEndpointsService tordeniaEndpointsService = null)
        : base(billing, tordeniaEndpointsService)
    {
    }

    protected override IObservable<RestoreResult> RestorePurchasesImpl()
    {
        // SelectMany chains the two steps, so subscriptions are queried only after the
        // single-purchase step emits its value. An error in the first step ends the whole task.
        return RunBillingTask(() => RestoreSinglePurchases()
            .SelectMany(_ => RestoreSubscriptionPurchases())
            .Select(x => new RestoreResult(x))
            .ToTask());
    }

    private IObservable<Unit> RestoreSinglePurchases()
    {
        return _billing.GetPurchasesAsync(ItemType.InAppPurchase).ToObservable()
            .Select(x => x.ToList())
            .SelectMany(x => x.Any()
                ? VerifySinglePurchases(x)
                : Observables.Unit);
    }

    private IObservable<Unit> VerifySinglePurchases(IEnumerable<InAppBillingPurchase> purchases)
    {
        // Verifications run through SelectMany, and LastAsync completes with only the final
        // emitted value. For an empty sequence it would error, which the Any check in the caller
        // prevents.
        return purchases
            .ToObservable()
            .Select(ExtractPurchaseReceipt)
            .SelectMany(VerifySinglePurchaseReceipt)
            .LastAsync();
    }

    private static PurchaseReceipt ExtractPurchaseReceipt(InAppBillingPurchase purchase)
    {
        var signedData = new AndroidPurchaseSignedData(purchase).ToJson();
        return new PurchaseReceipt(signedData, isRestore: true);
    }

    private IObservable<IList<PurchasedSubscription>> RestoreSubscriptionPurchases()
    {
        return _billing.GetPurchasesAsync(ItemType.Subscription).ToObservable()
            .Select(x => x.ToList())
            .SelectMany(x => x.Any()
                ? VerifySubscriptionPurchases(x)
                : Observable.Return(new List<PurchasedSubscription>()));
    }

    private IObservable<IList<PurchasedSubscription>> VerifySubscriptionPurchases(IEnumerable<InAppBillingPurchase> purchases)
    {
        // As with single purchases, the RestoreResult carries whichever verification's list is
        // emitted last.
        return purchases
            .ToObservable()
            .Select(ExtractPurchaseReceipt)
            .SelectMany(VerifySubscriptionReceipt)
            .LastAsync();
    }

    private sealed class AndroidPurchaseSignedData
    {
        public AndroidPurchaseSignedData(InAppBillingPurchase purchase)
        {
            PackageName = AppInfo.PackageName;
            ProductId = purchase.ProductId;
            PurchaseToken = purchase.PurchaseToken;
            // The UTC transaction time becomes Unix milliseconds; one second after the epoch
            // becomes 1000.
            PurchaseTime = new DateTimeOffset(purchase.TransactionDateUtc).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// The JsonProperty names fix the camelCase keys of the receipt JSON that ToJson produces.
        /// </summary>
        [JsonProperty("packageName")]
        public string PackageName { get; }

        [JsonProperty("productId")]
        public string ProductId { get; }

        [JsonProperty("purchaseToken")]
        public string PurchaseToken { get; }

        [JsonProperty("purchaseTime")]
        public long PurchaseTime { get; }

        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
