/*
 * Declares a disposable contract that reads purchasable and purchased subscriptions as
 * observables, while persisting purchased ones and deleting subscription types run synchronously.
 */
using System;
using System.Collections.Generic;
using DorleVan.Models.Subscriptions;

namespace DorleVan.Contracts.Repositories
{
    public interface ISubscriptionsRepository : IDisposable
    {
        IObservable<IEnumerable<PurchasableSubscription>> GetPurchasableSubscriptions();

        IObservable<IEnumerable<PurchasedSubscription>> GetPurchasedSubscriptions();

        void PersistPurchasedSubscriptions(IList<PurchasedSubscription> subscriptions);

        void DeleteAllSubscriptionTypes();
    }
}
