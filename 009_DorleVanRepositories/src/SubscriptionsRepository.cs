/*
 * Keeps two profile-filtered lists read from the local realm, subscription types and purchased
 * subscriptions, and serves them as observables. The constructor wires up both lists. Each one
 * combines a realm query's change stream with the current product, keeps the items whose ProfileId
 * matches, and publishes the result through a ToPropertyEx-backed property.
 * GetPurchasableSubscriptions sends the cached types' IAP product ids to the billing service and
 * attaches the matching type to each answer. GetPurchasedSubscriptions re-emits the purchased list
 * with each item's type looked up in the realm. Dispose stops both list subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Billing;
using DorleVan.Models.Products;
using DorleVan.Models.Subscriptions;
using DorleVan.Utility.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Concurrency;
using Genesis.Logging;
using Realms;

namespace DorleVan.Repositories
{
    public sealed class SubscriptionsRepository : ReactiveObject, ISubscriptionsRepository, IDisposable
    {
        private readonly RealmProvider _realmProvider;
        private readonly IBillingService _billingService;
        private readonly IProductsRepository _productsRepository;
        /// <summary>
        /// The scheduler that opens the realm and reads its objects, since the realm instance and
        /// its objects are used only on that scheduler.
        /// </summary>
        private readonly IScheduler _realmScheduler;
        private readonly CompositeDisposable _disposables;

        /// <summary>
        /// Starts as an empty list rather than null, so GetPurchasableSubscriptions can run before
        /// the realm first emits.
        /// </summary>
        [ObservableAsProperty] private IList<SubscriptionType> CurrentSubscriptionTypes { get; }
        [ObservableAsProperty] private IList<PurchasedSubscription> CurrentPurchasedSubscriptions { get; }

        public SubscriptionsRepository(RealmProvider realmProvider, IBillingService billingService, IProductsRepository productsRepository, IScheduler realmScheduler)
        {
            _realmProvider = realmProvider;
            _billingService = billingService;
            _productsRepository = productsRepository;
            _realmScheduler = realmScheduler;
            _disposables = new CompositeDisposable();

            InitCurrentSubscriptionTypesProperty();
            InitCurrentPurchasedSubscriptionsProperty();
        }

        /// <summary>
        /// Defer delays the _realmProvider call until subscription, and SubscribeOn moves that
        /// subscription onto the realm scheduler. StartWith(null) lets CombineLatest emit before
        /// any product exists. While the product is null, the filter lets types from every profile
        /// through.
        /// </summary>
        private void InitCurrentSubscriptionTypesProperty() =>
            Observable.Defer(() =>
                _realmProvider().All<SubscriptionType>()
                    .AsObservable()
                    .CombineLatest(_productsRepository.GetCurrentProduct().StartWith(null as Product).ObserveOn(_realmScheduler), (types, product) =>
                        types.Where(x => product == null || x.ProfileId == product.ProfileId).ToCopiedList()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentSubscriptionTypes, new List<SubscriptionType>())
                .DisposeWith(_disposables);

        /// <summary>
        /// Follows the same pattern as the types list. Each change to either the purchased rows or
        /// the current product produces a freshly filtered list.
        /// </summary>
        private void InitCurrentPurchasedSubscriptionsProperty() =>
            Observable.Defer(() =>
                    _realmProvider().All<PurchasedSubscription>()
                        .AsObservable()
                        .CombineLatest(_productsRepository.GetCurrentProduct().StartWith(null as Product).ObserveOn(_realmScheduler), (subscriptions, product) =>
                            subscriptions.Where(x => product == null || x.ProfileId == product.ProfileId).ToCopiedList()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentPurchasedSubscriptions, new List<PurchasedSubscription>())
                .DisposeWith(_disposables);

        /// <summary>
        /// CurrentSubscriptionTypes is read when the method is called and read again inside Select.
        /// Types without an IapProductId are skipped. First throws if the billing service returns
        /// an id that no cached type carries. The result is ordered by the type's Position.
        /// </summary>
        public IObservable<IEnumerable<PurchasableSubscription>> GetPurchasableSubscriptions() =>
            _billingService.GetPurchasableSubscriptions(CurrentSubscriptionTypes.Select(s => s.IapProductId).WhereNotNull().ToArray())
                .Select(purchasableSubscriptions =>
                    purchasableSubscriptions.Select(x => x.WithSubscriptionType(CurrentSubscriptionTypes.First(y=> y.IapProductId == x.IapProductId))).OrderBy(x => x.SubscriptionType.Position));

        /// <summary>
        /// Each new purchased list is processed on the realm scheduler. Items with a null or empty
        /// Title are dropped, and the rest are ordered by Position. An empty cache still yields an
        /// empty sequence because ToList emits on completion.
        /// </summary>
        public IObservable<IEnumerable<PurchasedSubscription>> GetPurchasedSubscriptions() => 
            this.WhenAnyValue(x => x.CurrentPurchasedSubscriptions)
                .ObserveOn(_realmScheduler)
                .SelectMany((IList<PurchasedSubscription> subs) => subs.ToObservable()
                    .Do(AddSubscriptionType)
                    .Where((PurchasedSubscription x) => !string.IsNullOrEmpty(x.Title))
                    .ToList()
                    .Select((IList<PurchasedSubscription> x) => x.OrderBy(y => y.Position)));

        /// <summary>
        /// Looks up the type by SubscriptionTypeId. If no type has that id, SubscriptionType
        /// becomes null. This mutates the objects held in the cached list.
        /// </summary>
        private void AddSubscriptionType(PurchasedSubscription subscription) =>
            subscription.SubscriptionType = _realmProvider().Find<SubscriptionType>(subscription.SubscriptionTypeId)?.CreateCopy();

        public void PersistPurchasedSubscriptions(IList<PurchasedSubscription> subscriptions)
        {
            var realm = _realmProvider();
            // If anything throws before Commit, disposing the uncommitted transaction discards the
            // writes.
            using var transaction = realm.BeginWrite();
            realm.AddRange(subscriptions, true);
            transaction.Commit();
            // Refresh after Commit moves this realm instance to the new version, so the
            // All<PurchasedSubscription> stream behind the cache sees the write.
            realm.Refresh();
        }

        /// <summary>
        /// Opens no write transaction of its own, so it must run inside one on the realm that the
        /// provider returns.
        /// </summary>
        public void DeleteSubscriptionTypes(long profileId)
        {
            var realm = _realmProvider();
            realm.RemoveRange(realm.All<SubscriptionType>().Where(x => x.ProfileId == profileId));
        }

        public void Dispose() => 
            _disposables.Dispose();
    }
}
