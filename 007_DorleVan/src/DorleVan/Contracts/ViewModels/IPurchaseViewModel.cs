/*
 * Contract for the purchase screen: a single-product purchase command with its price, lists of
 * purchasable and purchased subscriptions, and a separate progress flag for each list.
 * Subscriptions are bought through PurchaseSubscription, which returns a Unit stream for the given
 * type instead of a command.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Models.Subscriptions;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IPurchaseViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        bool ShowsSinglePurchaseButton { get; }
        bool ShowsProgressIndicatorPurchasables { get; }
        bool ShowsProgressIndicatorPurchased { get; }
        bool ShowsNoPurchasedSubscriptionsView { get; }
        bool ShowsDisclaimer { get; }

        string SingleProductPrice { get; }

        IEnumerable<PurchasableSubscription> PurchasableSubscriptions { get; }
        IEnumerable<PurchasedSubscription> PurchasedSubscriptions { get; }

        ReactiveCommand<Unit, Unit> PurchaseSingleProductCommand { get; }

        IObservable<Unit> PurchaseSubscription(SubscriptionType subscriptionType);
    }
}
