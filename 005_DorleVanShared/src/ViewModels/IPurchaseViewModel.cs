/*
 * Defines the contract for the purchase screen. It exposes separate progress flags for purchasable
 * and purchased items, an empty-state flag, a disclaimer flag, a single product price, and both
 * subscription lists. Purchases run through two commands and a method.
 */
using DorleVan.Shared.Models.Subscriptions;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IPurchaseViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public bool ShowsSinglePurchaseButton { get; }

    public bool ShowsProgressIndicatorPurchasables { get; }

    public bool ShowsProgressIndicatorPurchased { get; }

    /// <summary>
    /// Shown when no purchased subscriptions exist, separate from ShowsProgressIndicatorPurchased.
    /// </summary>
    public bool ShowsNoPurchasedSubscriptionsView { get; }

    public bool ShowsSubscriptionsDisclaimer { get; }

    public string? SingleProductPrice { get; }

    public IEnumerable<PurchasableSubscription> PurchasableSubscriptions { get; }

    public IEnumerable<PurchasedSubscription> PurchasedSubscriptions { get; }

    public ReactiveCommand<Unit, Unit> PurchaseSingleProductCommand { get; }

    public ReactiveCommand<Unit, Unit> ManageSubscriptionsCommand { get; }

    /// <summary>
    /// Unlike the commands, this is a method that takes the SubscriptionType and returns an
    /// IObservable&lt;Unit&gt; for the caller to observe.
    /// </summary>
    public IObservable<Unit> PurchaseSubscription(SubscriptionType subscriptionType);
}
