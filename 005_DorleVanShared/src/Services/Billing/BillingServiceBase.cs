/*
 * Shared billing flow that wraps each store operation in a connect/disconnect pair and exposes the
 * operations as observables. Purchases go from the store, to a receipt, to server-side
 * verification, and are finalized only after verification. Two hot subjects carry verified
 * receipts and restore results out to listeners, and a subscriber only sees signals emitted after
 * it subscribed. Subclasses supply the platform-specific restore logic and can reuse the
 * verification and connection helpers.
 */
using Microsoft.Maui.Devices;
using Plugin.InAppBilling;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.Shared.Services.TORDENIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace DorleVan.Shared.Services.Billing;

public abstract class BillingServiceBase : IBillingService
{
    /// <summary>
    /// Protected so subclasses can make their own store calls, for example while restoring.
    /// </summary>
    protected readonly IInAppBilling _billing;

    private readonly IPMXEndpointsService _tordeniaEndpointsService;

    private readonly ISubject<(PurchaseReceipt receipt, ItemType itemType)> _verifiedReceiptSubject;

    private readonly ISubject<RestoreResult> _finishedRestoreSubject;

    protected BillingServiceBase(IInAppBilling billing, IPMXEndpointsService tordeniaEndpointsService)
    {
        _billing = billing;
        _tordeniaEndpointsService = tordeniaEndpointsService;

        _verifiedReceiptSubject = new Subject<(PurchaseReceipt receipt, ItemType itemType)>();
        _finishedRestoreSubject = new Subject<RestoreResult>();
    }

    public IObservable<Unit> PurchaseSingleProduct(string productId)
    {
        // Nothing runs until the observable is subscribed. Each subscription opens its own
        // connection and starts a new purchase.
        return RunBillingTask(() => PurchaseSingleProductAsync(productId));
    }

    private async Task<Unit> PurchaseSingleProductAsync(string productId)
    {
        var transaction = await _billing.PurchaseAsync(productId, ItemType.InAppPurchase);

        var receipt = CreatePurchaseReceipt(transaction);

        // Awaiting the observable yields its last value, so a verification error or an empty
        // result throws here and the purchase is not finalized.
        await VerifySinglePurchaseReceipt(receipt).GetAwaiter();

        // Finalizing comes last, so a purchase is acknowledged only after the server has accepted
        // its receipt.
        await _billing.FinalizePurchaseAsync(transaction.TransactionIdentifier);

        return Unit.Default;
    }

    private static PurchaseReceipt CreatePurchaseReceipt(InAppBillingPurchase purchase)
    {
        // iOS receipts send the purchase token, while other platforms send the original JSON,
        // which the signature accompanies.
        var data = DeviceInfo.Platform == DevicePlatform.iOS
            ? purchase.PurchaseToken
            : purchase.OriginalJson;

        return new PurchaseReceipt(
            data,
            signature: purchase.Signature,
            productId: purchase.ProductId,
            transactionId: purchase.TransactionIdentifier);
    }

    protected IObservable<Unit> VerifySinglePurchaseReceipt(PurchaseReceipt receipt)
    {
        return _tordeniaEndpointsService
            .VerifySinglePurchaseReceipt(new PurchaseReceiptContainer(receipt))
            .Do(_ =>
                _verifiedReceiptSubject.OnNext((receipt, ItemType.InAppPurchase))
            );
    }

    protected IObservable<T> RunBillingTask<T>(Func<Task<T>> taskSelector)
    {
        // The task factory runs inside SelectMany, so the store operation starts only after
        // Connect has emitted. Finally disconnects when the sequence completes, errors or is
        // disposed.
        return Connect()
            .SelectMany(_ => taskSelector().ToObservable())
            .Finally(Disconnect);
    }

    private IObservable<Unit> Connect()
    {
        return _billing.ConnectAsync().ToObservable().WhereIsTrue().ToSignal();
    }

    private void Disconnect()
    {
        // The returned task is not awaited, so this returns before the disconnect finishes.
        _billing.DisconnectAsync();
    }

    public IObservable<IList<PurchasedSubscription>> PurchaseSubscription(string productId)
    {
        return RunBillingTask(() => PurchaseSubscriptionAsync(productId));
    }

    private async Task<IList<PurchasedSubscription>> PurchaseSubscriptionAsync(string productId)
    {
        var transaction = await _billing.PurchaseAsync(productId, ItemType.Subscription);

        var receipt = CreatePurchaseReceipt(transaction);

        // Awaiting yields the last subscription list the endpoint emitted. A failure throws and
        // skips finalizing.
        var subscriptions = await VerifySubscriptionReceipt(receipt);

        await _billing.FinalizePurchaseAsync(transaction.TransactionIdentifier);

        return subscriptions;
    }

    protected IObservable<IList<PurchasedSubscription>> VerifySubscriptionReceipt(PurchaseReceipt receipt)
    {
        return _tordeniaEndpointsService
            .VerifySubscriptionReceipt(new PurchaseReceiptContainer(receipt))
            .Do(_ =>
                _verifiedReceiptSubject.OnNext((receipt, ItemType.Subscription))
            )
            .Select(x => x.Subscriptions);
    }

    public IObservable<string> GetProductPrice(string productId)
    {
        return GetProducts(ItemType.InAppPurchase, productId)
            .Select(x => x?.FirstOrDefault())
            .Select(x => x?.LocalizedPrice ?? throw new InAppBillingPurchaseException(PurchaseError.DeveloperError));
    }

    private IObservable<IEnumerable<InAppBillingProduct>> GetProducts(ItemType itemType, params string[] productIds)
    {
        return Connect()
            .SelectMany(_ => _billing.GetProductInfoAsync(itemType, productIds))
            .Finally(Disconnect);
    }

    public IObservable<IEnumerable<PurchasableSubscription>> GetPurchasableSubscriptions(params string[] productIds)
    {
        // Only products whose id exactly matches a requested id are kept, using an ordinal,
        // case-sensitive comparison. DefaultIfEmpty then turns a result with nothing passed into
        // one empty sequence, and FirstAsync completes after a single emission.
        return GetProducts(ItemType.Subscription, productIds)
            .WhereHasItems()
            .Select(products => products
                .Where(x => productIds.Any(productId => string.Equals(productId, x.ProductId)))
                .Select(x => new PurchasableSubscription(x.Name, x.LocalizedPrice, x.ProductId)))
            .DefaultIfEmpty(Enumerable.Empty<PurchasableSubscription>())
            .FirstAsync();
    }

    public IObservable<(PurchaseReceipt receipt, ItemType itemType)> VerifiedReceiptSignals
        => _verifiedReceiptSubject.AsObservable();

    public IObservable<RestoreResult> FinishedRestoreSignals
        => _finishedRestoreSubject.AsObservable();

    /// <summary>
    /// Every result also goes to FinishedRestoreSignals; a failure comes back as a result carrying
    /// the exception.
    /// </summary>
    public IObservable<RestoreResult> RestorePurchases()
    {
        return RestorePurchasesImpl()
            .Do(x => _finishedRestoreSubject.OnNext(x))
            .Catch<RestoreResult, Exception>(e =>
            {
                // The failure goes to the restore listeners before being returned to the caller as
                // a normal value, so subscribers to this call never see an error.
                OnError(e);
                return Observable.Return(new RestoreResult(null, e));
            });
    }

    /// <summary>
    /// Subclasses implement the platform restore here. Their results and errors are routed through
    /// RestorePurchases.
    /// </summary>
    protected abstract IObservable<RestoreResult> RestorePurchasesImpl();

    private void OnError(Exception e)
    {
        _finishedRestoreSubject.OnNext(new RestoreResult(null, e));
    }
}
