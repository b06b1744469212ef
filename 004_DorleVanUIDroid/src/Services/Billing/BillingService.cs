/*
 * Restores Android store purchases by turning each one into a signed-data JSON receipt and passing
 * it to the base class verifiers. One-time in-app purchases are verified first, then
 * subscriptions, and only the subscription list from the verification step ends up in the
 * RestoreResult. Empty purchase lists short-circuit to a neutral value so the chain keeps going.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models.Billing;
using DorleVan.Models.Subscriptions;
using DorleVan.Services.Billing;

namespace DorleVan.UI.Droid.Services.Billing
{
    public sealed class BillingService : BillingServiceBase
    {
        public BillingService(IInAppBilling billing = null, IPMXEndpointsService tordeniaEndpointsService = null)
            : base(billing, tordeniaEndpointsService)
        {
        }

        /// <summary>
        /// SelectMany runs the subscription restore only after the single-purchase step emits, so
        /// an error there stops the whole restore; ToTask completes with the final RestoreResult.
        /// </summary>
        protected override IObservable<RestoreResult> RestorePurchasesImpl() =>
            RunBillingTask(async () =>
                await RestoreSinglePurchases()
                    .SelectMany(_ => RestoreSubscriptionPurchases())
                    .Select(x => new RestoreResult(x))
                    .ToTask());

        private IObservable<Unit> RestoreSinglePurchases() =>
            _billing.GetPurchasesAsync(ItemType.InAppPurchase)
                .ToObservable()
                .Select(x => x.ToList())
                .SelectMany(x => x.Any() ? VerifySinglePurchases(x) : Observables.Unit);

        /// <summary>
        /// Each receipt is verified through SelectMany; LastAsync waits for all of them and keeps
        /// only the final emission.
        /// </summary>
        private IObservable<Unit> VerifySinglePurchases(IEnumerable<InAppBillingPurchase> purchases) =>
            purchases.ToObservable()
                .Select(ExtractPurchaseReceipt)
                .SelectMany(VerifySinglePurchaseReceipt)
                .LastAsync();

        private static PurchaseReceipt ExtractPurchaseReceipt(InAppBillingPurchase purchase) =>
            new(new AndroidPurchaseSignedData(purchase).ToJson());

        private IObservable<IList<PurchasedSubscription>> RestoreSubscriptionPurchases() =>
            _billing.GetPurchasesAsync(ItemType.Subscription)
                .ToObservable()
                .Select(x => x.ToList())
                .SelectMany(x =>
                    x.Any()
                        ? VerifySubscriptionPurchases(x)
                        : Observable.Return(new List<PurchasedSubscription>()));

        /// <summary>
        /// Returns the list emitted by the last verification to finish, not a merge of every
        /// verification's list.
        /// </summary>
        private IObservable<IList<PurchasedSubscription>> VerifySubscriptionPurchases(
            IEnumerable<InAppBillingPurchase> purchases) => purchases.ToObservable()
            .Select(ExtractPurchaseReceipt)
            .SelectMany(VerifySubscriptionReceipt)
            .LastAsync();

        private sealed class AndroidPurchaseSignedData
        {
            public AndroidPurchaseSignedData(InAppBillingPurchase purchase)
            {
                PackageName = AppInfo.PackageName;
                ProductId = purchase.ProductId;
                PurchaseToken = purchase.PurchaseToken;
                // Stored as Unix milliseconds, e.g. one second past the epoch becomes 1000.
                PurchaseTime = new DateTimeOffset(purchase.TransactionDateUtc).ToUnixTimeMilliseconds();
            }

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
}
