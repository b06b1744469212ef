/*
 * Declares in-app billing as Rx observables: purchase and restore calls for single products and
 * subscriptions, price and subscription lookups, and two long-lived signal streams for verified
 * receipts and finished restores.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using Plugin.InAppBilling.Abstractions;
using DorleVan.Models.Billing;
using DorleVan.Models.Subscriptions;

namespace DorleVan.Contracts.Services.Billing
{
    public interface IBillingService
    {
        IObservable<(PurchaseReceipt receipt, ItemType purchaseType)> VerifiedReceiptSignals { get; }

        /// <summary>
        /// Pairs the ItemType with an Exception, so a finished restore hands its error to
        /// subscribers as a value rather than ending the stream.
        /// </summary>
        IObservable<(ItemType purchaseType, Exception e)> FinishedRestoreSignals { get; }


        IObservable<Unit> PurchaseSingleProduct(string productId);

        IObservable<IList<PurchasedSubscription>> PurchaseSubscription(string productId);


        IObservable<Unit> RestoreSinglePurchases();

        IObservable<IList<PurchasedSubscription>> RestoreSubscriptions();


        IObservable<string> GetProductPrice(string productId);

        IObservable<IEnumerable<PurchasableSubscription>> GetPurchasableSubscriptions(params string[] productIds);
    }
}
