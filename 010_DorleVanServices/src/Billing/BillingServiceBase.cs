/*
 * Wraps the Plugin.InAppBilling client so that purchases, product lookups and receipt checks run
 * as Rx observables, each one bracketed by a billing connection and disconnection. A purchase buys
 * the item, builds a receipt from the result, verifies it with the endpoints service, and only
 * then finalizes the transaction. Each successful verification is also pushed to a shared subject,
 * which callers observe through VerifiedReceiptSignals. Subclasses supply the restore logic and
 * can report when it ends through the restore subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using DorleVan.Contracts.Services.Billing;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models.Billing;
using DorleVan.Models.Subscriptions;
using Xamarin.Essentials;
using static Plugin.InAppBilling.ItemType;

namespace DorleVan.Services.Billing
{
    public abstract class BillingServiceBase : IBillingService
    {
        protected readonly IInAppBilling _billing;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        /// <summary>
        /// Both single-purchase and subscription verification feed this subject. It is a plain
        /// Subject, so a subscriber that arrives late never sees receipts verified before it
        /// subscribed.
        /// </summary>
        private readonly ISubject<(PurchaseReceipt Receipt, ItemType ReceiptType)> _verifiedReceiptSubject;
        private readonly ISubject<RestoreResult> _finishedRestoreSubject;

        protected BillingServiceBase(IInAppBilling billing, IPMXEndpointsService tordeniaEndpointsService)
        {
            _billing = billing;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _verifiedReceiptSubject = new Subject<(PurchaseReceipt Receipt, ItemType ReceiptType)>();
            _finishedRestoreSubject = new Subject<RestoreResult>();
        }

        public IObservable<Unit> PurchaseSingleProduct(string productId)
        {
            return RunBillingTask(
                () => PurchaseSingleProductAsync(productId)
            );
        }

        /// <summary>
        /// Verification comes before finalizing. If the verify observable errors, the await throws
        /// and FinalizePurchaseAsync is never reached, so the transaction is left unfinalized.
        /// </summary>
        private async Task<Unit> PurchaseSingleProductAsync(string productId)
        {
            var purchaseResult = await _billing.PurchaseAsync(productId, InAppPurchase);
            var receipt = CreatePurchaseReceipt(purchaseResult);
            await VerifySinglePurchaseReceipt(receipt);
            await _billing.FinalizePurchaseAsync(purchaseResult.TransactionIdentifier);
            return Unit.Default;
        }

        private static PurchaseReceipt CreatePurchaseReceipt(InAppBillingPurchase purchase)
        {
            // On iOS the purchase token is sent as the receipt data; on every other platform the
            // original JSON of the purchase is sent instead.
            return new PurchaseReceipt(
                DeviceInfo.Platform == DevicePlatform.iOS ? purchase.PurchaseToken : purchase.OriginalJson,
                purchase.Signature,
                purchase.ProductId,
                purchase.TransactionIdentifier,
                false
            );
        }

        protected IObservable<Unit> VerifySinglePurchaseReceipt(PurchaseReceipt receipt)
        {
            return _tordeniaEndpointsService
                .VerifySinglePurchaseReceipt(new PurchaseReceiptContainer(receipt))
                .Do(_ => _verifiedReceiptSubject.OnNext((receipt, InAppPurchase)));
        }

        /// <summary>
        /// taskSelector runs only after Connect emits, and it runs again for each new subscription.
        /// Finally disconnects when the stream completes, errors or is disposed.
        /// </summary>
        protected IObservable<T> RunBillingTask<T>(Func<Task<T>> taskSelector)
        {
            return Connect()
                .SelectMany(_ => taskSelector().ToObservable())
                .Finally(Disconnect);
        }

        private IObservable<Unit> Connect()
        {
            return _billing
                .ConnectAsync(true)
                .ToObservable()
                .WhereIsTrue()
                .ToSignal();
        }

        private void Disconnect()
        {
            _billing.DisconnectAsync();
        }

        public IObservable<IList<PurchasedSubscription>> PurchaseSubscription(string productId)
        {
            return RunBillingTask(
                () => PurchaseSubscriptionAsync(productId)
            );
        }

        private async Task<IList<PurchasedSubscription>> PurchaseSubscriptionAsync(string productId)
        {
            var purchaseResult = await _billing.PurchaseAsync(productId, Subscription);
            var receipt = CreatePurchaseReceipt(purchaseResult);
            // Awaiting the observable yields the subscription list that the verification endpoint
            // produced, which then becomes this method's result.
            var purchasedSubscriptions = await VerifySubscriptionReceipt(receipt);
            await _billing.FinalizePurchaseAsync(purchaseResult.TransactionIdentifier);
            return purchasedSubscriptions;
        }

        protected IObservable<IList<PurchasedSubscription>> VerifySubscriptionReceipt(PurchaseReceipt receipt)
        {
            return _tordeniaEndpointsService
                .VerifySubscriptionReceipt(new PurchaseReceiptContainer(receipt))
                .Do(_ => _verifiedReceiptSubject.OnNext((receipt, Subscription)))
                .Select(x => x.Subscriptions);
        }

        public IObservable<string> GetProductPrice(string productId)
        {
            return GetProducts(InAppPurchase, productId)
                .Select(x => x?.FirstOrDefault())
                .Select(x => x?.LocalizedPrice ?? throw new InAppBillingPurchaseException(PurchaseError.InvalidProduct));
        }

        private IObservable<IEnumerable<InAppBillingProduct>> GetProducts(ItemType itemType, params string[] productIds)
        {
            return Connect()
                .SelectMany(_ => _billing.GetProductInfoAsync(itemType, productIds))
                .Finally(Disconnect);
        }

        public IObservable<IEnumerable<PurchasableSubscription>> GetPurchasableSubscriptions(
            params string[] productIds)
        {
            return GetProducts(Subscription, productIds)
                .WhereHasItems()
                .Select(products =>
                    products.Where(x => productIds.Any(productId => string.Equals(productId, x.ProductId)))
                        .Select(x => new PurchasableSubscription(x.Name, x.LocalizedPrice, x.ProductId, null))
                )
                .DefaultIfEmpty(Enumerable.Empty<PurchasableSubscription>())
                .FirstAsync();
        }

        public IObservable<(PurchaseReceipt Receipt, ItemType ReceiptType)> VerifiedReceiptSignals =>
            _verifiedReceiptSubject.AsObservable();

        public IObservable<RestoreResult> FinishedRestoreSignals => _finishedRestoreSubject.AsObservable();

        protected abstract IObservable<RestoreResult> RestorePurchasesImpl();

        private void OnFinishedRestore(Exception exception)
        {
            // The result carries null as its first value and the given exception as its second.
            _finishedRestoreSubject.OnNext(new RestoreResult(null, exception));
        }
    }
}
